using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PrideUIMod
{
    // Palettes for the cycle. Each flag is an ordered list of colors; the cycle shows each color
    // for an equal slot and crossfades into the next.
    internal static class PrideFlags
    {
        internal sealed class Flag
        {
            public readonly string Name;
            public readonly Color[] Stripes;

            /// <summary>
            /// Stripe order follows the argument order, and that is the order the cycle shows the
            /// colors in.
            /// </summary>
            public Flag(string name, params string[] hex)
            {
                Name = name;
                Stripes = new Color[hex.Length];
                for (int i = 0; i < hex.Length; i++) Stripes[i] = FromHex(hex[i]);
            }
        }

        public const string AllOption = "All";

        /// <summary>Option names for the Flag setting: the named flags plus <see cref="AllOption"/>.</summary>
        public static string[] OptionNames()
        {
            // The extra slot at the end holds the All option, so it always comes after every named
            // flag in the dropdown.
            var options = new string[All.Length + 1];
            for (int i = 0; i < All.Length; i++) options[i] = All[i].Name;
            options[All.Length] = AllOption;
            return options;
        }

        /// <summary>Palette for the UI to cycle through: a named flag's colors, or the stripes of
        /// every flag end to end for <see cref="AllOption"/>. Anything unmatched gets the first
        /// flag, so a stale config entry can't silence the mod.</summary>
        public static Color[] BuildSequence(string option)
        {
            // The comparison is exact and case-sensitive. Any other spelling of All falls through
            // to the name lookup and then to the first flag.
            if (option == AllOption)
            {
                // Stripes of each flag in its own order, flags back to back (not interleaved):
                // color reads as belonging to a specific flag rather than being a blend of two.
                var all = new List<Color>();
                foreach (Flag flag in All)
                    all.AddRange(flag.Stripes);
                return all.ToArray();
            }

            foreach (Flag flag in All)
            {
                // The flag's own array is returned, not a copy, so callers must not modify the
                // returned colors.
                if (flag.Name == option) return flag.Stripes;
            }
            // An unmatched name gets the first flag's colors. This relies on All having at least
            // one entry.
            return All[0].Stripes;
        }

        // The first flag is the fallback; this order is what the Flag setting's dropdown shows.
        public static readonly Flag[] All =
        {
            new Flag("Rainbow",      "E40303", "FF8C00", "FFED00", "008026", "004DFF", "750787"),
            new Flag("Progress",     "E40303", "FF8C00", "FFED00", "008026", "004DFF", "750787",
                                     "000000", "613915", "5BCEFA", "F5A9B8", "FFFFFF"),
            new Flag("Transgender",  "5BCEFA", "F5A9B8", "FFFFFF"),
            new Flag("Bisexual",     "D60270", "9B4F96", "0038A8"),
            new Flag("Pansexual",    "FF218C", "FFD800", "21B1FF"),
            new Flag("Lesbian",      "D52D00", "EF7627", "FF9A56", "FFFFFF", "D162A4",
                                     "B55690", "A30262"),
            new Flag("Gay",          "078D70", "26CEAA", "98E8C1", "FFFFFF", "7BADE2",
                                     "5049CC", "3D1A78"),
            new Flag("Asexual",      "000000", "A3A3A3", "FFFFFF", "800080"),
            new Flag("Aromantic",    "3BA740", "A8D47A", "FFFFFF", "ABABAB", "000000"),
            new Flag("Aroace",       "E28C00", "ECCD00", "FFFFFF", "62AEDC", "203856"),
            new Flag("Nonbinary",    "FCF434", "FFFFFF", "9C59D1", "2C2C2C"),
            new Flag("Genderfluid",  "FF75A2", "FFFFFF", "BE18D6", "000000", "333EBD"),
            new Flag("Genderqueer",  "B57EDC", "FFFFFF", "4A8123"),
            new Flag("Agender",      "000000", "BCC4C7", "FFFFFF", "B7F684"),
            new Flag("Intersex",     "FFD800", "7902AA"),
        };

        private static Color FromHex(string hex)
        {
            // Each entry must be six hex digits with no prefix. Anything that can't be parsed
            // throws here while the static table is being initialized.
            int v = int.Parse(hex, NumberStyles.HexNumber);
            // Bits 16 to 23 become red, 8 to 15 green and 0 to 7 blue, each scaled to the 0 to 1
            // range. For example FF8C00 gives red 1, green 140/255 ≈ 0.549 and blue 0. Alpha keeps
            // the Color constructor's default of 1.
            return new Color(((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
        }
    }
}
