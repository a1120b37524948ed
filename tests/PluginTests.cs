using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;
using static PrideUI.Tests.Host;

namespace PrideUI.Tests
{
    public class PluginTests
    {
        private static string Settings(string lines) => "[General]\n" + lines + "\n";

        [Fact]
        public void LoadWritesEveryDefaultSetting()
        {
            using var host = new Host();
            string file = File.ReadAllText(host.ConfigFile);
            Assert.Contains("\nFlag = Rainbow\n", file);
            Assert.Contains("\nAnimateWhen = Menus\n", file);
            Assert.Contains("\nSecondsPerColor = 3\n", file);
        }

        [Fact]
        public void LoadKeepsUserSettingsAndDropsRetiredOnes()
        {
            using var host = new Host(Settings("Flag = Gay\nFadeStyle = Smooth"));
            string file = File.ReadAllText(host.ConfigFile);
            Assert.Contains("\nFlag = Gay\n", file);
            Assert.DoesNotContain("FadeStyle", file);
        }

        [Fact]
        public void CycleHoldsFadesWrapsAndLiftsDarkColors()
        {
            using var host = new Host(Settings("Flag = Aroace"));
            host.Wait(1.5f);
            AssertUiColor("E28C00");
            // Half way through the fade, which takes the last half of the 3 s slot.
            host.Wait(0.75f);
            AssertUiColor(Color.Lerp(Hex("E28C00"), Hex("ECCD00"), 0.5f));
            // 203856 is darker than the floor: scaled up to it, which keeps hue and saturation.
            host.Wait(10.25f);
            Color dark = Hex("203856");
            float lift = 0.45f / dark.b;
            AssertUiColor(new Color(dark.r * lift, dark.g * lift, 0.45f));
            // The last color fades into the first, and the cycle starts again.
            host.Wait(1.75f);
            AssertUiColor(Color.Lerp(dark, Hex("E28C00"), 0.5f));
            host.Wait(1.25f);
            AssertUiColor("E28C00");
        }

        [Fact]
        public void SecondsPerColorOfZeroStillCycles()
        {
            // The slot is floored at the repaint interval (0.05 s), so the cycle never divides by
            // zero: 0.25 s is two and a half 0.1 s cycles, where the first color has faded into the
            // second.
            using var host = new Host(Settings("Flag = Intersex\nSecondsPerColor = 0"));
            host.Wait(0.25f);
            AssertUiColor("7902AA");
        }

        [Theory]
        // All: the flags end to end, each in its own order: Rainbow's 6 and Progress' 11 colors,
        // then Transgender's first, and so on to Intersex's last.
        [InlineData("All", 17, "5BCEFA")]
        [InlineData("All", 71, "7902AA")]
        // An unknown name gets the first flag's colors.
        [InlineData("Pirate", 6, "E40303")]
        public void FlagOptionGivesItsColors(string flag, int index, string hex)
        {
            using var host = new Host(Settings($"Flag = {flag}\nSecondsPerColor = 1"));
            host.Frame(0f);
            for (int i = 0; i < index; i++) host.Frame(1f);
            AssertUiColor(hex);
        }

        [Fact]
        public void MenusFreezesInPlayAndResumesWhereItStopped()
        {
            using var host = new Host();
            host.Wait(1f);
            AssertUiColor("E40303");
            StartMenu.Instance = null;
            host.Wait(10f);
            AssertUiColor("E40303");
            Menu.Instance.IsOpen = true;
            host.Wait(1.25f);
            AssertUiColor(Color.Lerp(Hex("E40303"), Hex("FF8C00"), 0.5f));
            Menu.Instance.IsOpen = false;
            host.Wait(5f);
            PlayerInput.IsMenuEnabled = true;
            host.Wait(0.75f);
            AssertUiColor("FF8C00");
            PlayerInput.IsMenuEnabled = false;
            Menu.Instance.IsClosing = true;
            host.Wait(3f);
            AssertUiColor("FFED00");
        }

        [Fact]
        public void AlwaysKeepsCyclingInPlay()
        {
            using var host = new Host(Settings("AnimateWhen = Always"));
            StartMenu.Instance = null;
            host.Wait(3.25f);
            AssertUiColor("FF8C00");
        }

        [Fact]
        public void EditingTheFileWhileRunningAppliesIt()
        {
            using var host = new Host();
            host.Wait(0.25f);
            AssertUiColor("E40303");
            File.WriteAllText(host.ConfigFile, File.ReadAllText(host.ConfigFile)
                .Replace("Flag = Rainbow", "Flag = Transgender"));
            // The watcher's event comes on another thread.
            var clock = Stopwatch.StartNew();
            while (Global.UIColor == Hex("E40303") && clock.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
                host.Frame(0f);
            }
            AssertUiColor("5BCEFA");
        }

        [Fact]
        public void UnloadGivesBackTheGamesColor()
        {
            using (var host = new Host())
            {
                host.Wait(0.25f);
                host.Send("OnDestroy");
                AssertUiColor(Vanilla);
            }
            // A color the game set itself while the plugin drove is the one given back.
            using (var host = new Host())
            {
                host.Wait(0.25f);
                Global.UIColor = Hex("112233");
                host.Wait(0.25f);
                host.Send("OnDestroy");
                AssertUiColor("112233");
            }
        }
    }
}
