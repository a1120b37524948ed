using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx;
using PrideUIMod;
using UnityEngine;
using Xunit;

// The plugin keeps its state in static fields, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrideUI.Tests
{
    // Does the host's part as the start does: a config folder of the test's own, the game on its
    // title screen with its vanilla UI color, the plugin created as the loader creates it, and its
    // engine messages sent by name.
    internal sealed class Host : IDisposable
    {
        public static readonly Color Vanilla = Global.UIColor;
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
        private readonly Plugin _plugin;

        // settings: the plugin's file as it stands before the load, if any.
        public Host(string settings = null)
        {
            Paths.ConfigPath = _dir;
            if (settings != null) File.WriteAllText(ConfigFile, settings);
            StartMenu.Instance = new StartMenu();
            Menu.Instance = new Menu();
            PlayerInput.IsMenuEnabled = false;
            Global.UIColor = Vanilla;
            // Each test's cycle starts at zero, as in a fresh game.
            foreach (string field in new[] { "_phase", "_sinceTick" })
                typeof(Plugin).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0f);
            _plugin = new Plugin();
            Send("Awake");
        }

        public string ConfigFile => Path.Combine(_dir, Plugin.PluginGUID + ".cfg");

        public void Send(string message) =>
            typeof(Plugin).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_plugin, null);

        public void Frame(float seconds)
        {
            Time.unscaledDeltaTime = seconds;
            Send("Update");
        }

        // Frames of 0.25 s: each one repaints, and the phase stays exact.
        public void Wait(float seconds)
        {
            for (float left = seconds; left > 0f; left -= 0.25f) Frame(0.25f);
        }

        public static Color Hex(string hex)
        {
            int v = int.Parse(hex, NumberStyles.HexNumber);
            return new Color((v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
        }

        public static void AssertUiColor(Color expected)
        {
            Color c = Global.UIColor;
            Assert.True(Math.Abs(c.r - expected.r) < 1e-4 && Math.Abs(c.g - expected.g) < 1e-4 &&
                        Math.Abs(c.b - expected.b) < 1e-4 && c.a == 1f,
                $"expected {expected.r} {expected.g} {expected.b} 1, got {c.r} {c.g} {c.b} {c.a}");
        }

        public static void AssertUiColor(string hex) => AssertUiColor(Hex(hex));

        public void Dispose()
        {
            Send("OnDestroy");
            Directory.Delete(_dir, true);
        }
    }
}
