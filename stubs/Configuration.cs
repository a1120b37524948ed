// Stand-in for the mod loader's config file types: no registry serves the loader, so this holds
// only what the plugin calls. The file is plain text: [Section] headers, # comment lines and
// Key = Value lines, values in the invariant culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        // Lines of the file that no Bind has claimed, by section and key. Save writes them back.
        private Dictionary<(string Section, string Key), string> OrphanedEntries { get; } =
            new Dictionary<(string Section, string Key), string>();

        // Every line of an existing file is parked until a Bind claims it.
        public ConfigFile(string path)
        {
            _path = path;
            if (File.Exists(path)) Read();
        }

        // The parked value when the file had one, else the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, description);
            if (OrphanedEntries.Remove((section, key), out string text)) entry.Text = text;
            _entries.Add(entry);
            return entry;
        }

        // Sets each bound entry that has a line in the file (raising its SettingChanged where the
        // value changes); the lines that no entry claims are parked again.
        public void Reload()
        {
            OrphanedEntries.Clear();
            Read();
        }

        private void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && eq > 0)
                {
                    string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
                    ConfigEntryBase entry = _entries.Find(e => e.Section == section && e.Key == key);
                    if (entry != null) entry.Text = value;
                    else OrphanedEntries[(section, key)] = value;
                }
            }
        }

        // Writes every bound entry under its description and choices, then the parked lines.
        public void Save()
        {
            var text = new StringBuilder();
            IEnumerable<string> sections = _entries.Select(e => e.Section)
                .Concat(OrphanedEntries.Keys.Select(k => k.Section)).Distinct();
            foreach (string section in sections)
            {
                text.AppendLine($"[{section}]");
                foreach (ConfigEntryBase entry in _entries.Where(e => e.Section == section))
                {
                    text.AppendLine();
                    foreach (string line in entry.Description.Description.Split('\n'))
                        text.AppendLine("# " + line);
                    text.AppendLine("# " + entry.Description.AcceptableValues);
                    text.AppendLine($"{entry.Key} = {entry.Text}");
                }
                foreach (var orphan in OrphanedEntries.Where(o => o.Key.Section == section))
                    text.AppendLine().AppendLine($"{orphan.Key.Key} = {orphan.Value}");
                text.AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(string section, string key, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        internal string Section { get; }
        internal string Key { get; }
        internal ConfigDescription Description { get; }

        // The value as the file holds it.
        internal abstract string Text { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(string section, string key, T value, ConfigDescription description)
            : base(section, key, description) => _value = value;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override string Text
        {
            get => Convert.ToString(_value, CultureInfo.InvariantCulture);
            set => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    // The choices are only shown in the saved file, never enforced.
    public class ConfigDescription
    {
        public ConfigDescription(string description, object acceptableValues)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        internal string Description { get; }
        internal object AcceptableValues { get; }
    }

    public class AcceptableValueList<T>
    {
        private readonly T[] _values;

        public AcceptableValueList(params T[] values) => _values = values;

        public override string ToString() => "Choices: " + string.Join(", ", _values);
    }

    public class AcceptableValueRange<T>
    {
        private readonly T _min, _max;

        public AcceptableValueRange(T min, T max)
        {
            _min = min;
            _max = max;
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "Range: {0} to {1}", _min, _max);
    }
}
