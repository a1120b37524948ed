using System;
using System.Collections;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace PrideUIMod
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInProcess("Mycopunk.exe")]
    [MycoMod(null, ModFlags.IsClientOnlyMod)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "valtafen.prideui";
        public const string PluginName = "PrideUI";
        public const string PluginVersion = "1.0.1.0";

        internal static ManualLogSource Logger;

        // Brightness floor applied on top of whatever the flag declares. Keeps flag palettes
        // (black, tones) readable as a UI color without changing their hue.
        private const float MinBrightness = 0.45f;

        // Minimum seconds between UI color writes, so the UI color is not written every frame.
        // The crossfade between discrete colors makes the perceived motion continuous regardless.
        private const float RepaintInterval = 0.05f;

        // Fraction of each color's slot spent crossfading toward the next color. The remainder is
        // spent holding each color still, which is what lets the eye register every flag.
        private const float FadeFraction = 0.5f;

        // ---- config -----------------------------------------------------------------------------
        private static ConfigEntry<string> _flagConfig;
        private static ConfigEntry<string> _animateWhenConfig;
        private static ConfigEntry<float> _secondsPerColorConfig;
        private static float _secondsPerColor = 3f;
        private static bool _animateAlways;
        private static Color[] _sequence = PrideFlags.BuildSequence("Rainbow");
        private static bool _forceApply = true;

        // "Menus" freezes the cycle while playing — the HUD keeps whatever color it stopped on,
        // and no per-frame work or writes happen during gameplay. "Always" keeps cycling.
        private const string WhenMenus = "Menus";
        private const string WhenAlways = "Always";
        private static FileSystemWatcher _configWatcher;
        // The watcher runs on a worker thread, so it only flags the reload — it must not touch
        // Unity objects or the BepInEx config object itself. Update() applies it on the Unity
        // main thread instead.
        private static volatile bool _pendingConfigReload;

        // ---- state ------------------------------------------------------------------------------
        private static FieldInfo _uiColorField;
        private static float _phase;
        private static float _sinceTick;
        private static bool _driving;
        private static Color _vanillaColor;
        private static Color _lastWritten;
        private static bool _applyFailed;

        private void Awake()
        {
            Logger = base.Logger;
            Logger.LogInfo($"{PluginName} loading...");

            _flagConfig = Config.Bind("General", "Flag", "Rainbow",
                new ConfigDescription(
                    "Which flag's colors the UI cycles through.\n  All = run through every flag in order",
                    new AcceptableValueList<string>(PrideFlags.OptionNames())));

            _animateWhenConfig = Config.Bind("General", "AnimateWhen", WhenMenus,
                new ConfigDescription(
                    "Menus  = only animate while a menu is on screen (main menu, inventory,\n" +
                    "         pause, popups, quip wheel). Frozen during play — the HUD keeps\n" +
                    "         whatever color it stopped on and costs nothing.\n" +
                    "Always = keep cycling during gameplay too.",
                    new AcceptableValueList<string>(WhenMenus, WhenAlways)));

            _secondsPerColorConfig = Config.Bind("General", "SecondsPerColor", 3f,
                new ConfigDescription(
                    "Seconds each color gets, including the crossfade into the next one.\n" +
                    "Lower is faster.",
                    new AcceptableValueRange<float>(0.25f, 60f)));

            CacheConfig();
            _flagConfig.SettingChanged += (_, _) => CacheConfig();
            _animateWhenConfig.SettingChanged += (_, _) => CacheConfig();
            _secondsPerColorConfig.SettingChanged += (_, _) => CacheConfig();

            PruneOrphanedEntries();
            // The save writes the pruned config back at once, so the retired lines disappear from
            // disk on load.
            Config.Save();

            try
            {
                // Only this plugin's own file is watched. Create and rename events are included as
                // well as changes, so a file replaced by an editor is also noticed.
                _configWatcher = new FileSystemWatcher(Paths.ConfigPath, $"{PluginGUID}.cfg")
                {
                    NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size,
                    EnableRaisingEvents = true
                };
                _configWatcher.Changed += OnConfigFileChanged;
                _configWatcher.Created += OnConfigFileChanged;
                _configWatcher.Renamed += OnConfigFileChanged;
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Could not start config file watcher: {e.Message}");
            }

            // The raw UI color field, read through reflection to notice outside changes and to
            // know what to restore on unload.
            _uiColorField = typeof(Global).GetField("_uiColor",
                BindingFlags.Static | BindingFlags.NonPublic);
            if (_uiColorField == null)
                Logger.LogWarning("Global._uiColor not found — the vanilla UI color can't be restored on unload.");

            Logger.LogInfo($"{PluginName} loaded. Flag: {_flagConfig.Value}, animating: {_animateWhenConfig.Value}");
        }

        private void OnConfigFileChanged(object sender, FileSystemEventArgs e)
        {
            _pendingConfigReload = true;
        }

        // Re-reads program-owned fields from the config object. Runs on the main thread only.
        private static void CacheConfig()
        {
            _animateAlways = _animateWhenConfig.Value == WhenAlways;
            // The floor keeps the slot from dropping below the repaint interval and never reaches
            // zero, so CurrentColor's divisions and modulo stay defined even if the config value
            // falls outside the declared range.
            _secondsPerColor = Mathf.Max(RepaintInterval, _secondsPerColorConfig.Value);
            _sequence = PrideFlags.BuildSequence(_flagConfig.Value);
            // Forces one write on the next Update, even while frozen in Menus mode, so a new flag
            // or timing shows at once.
            _forceApply = true;
        }

        // Lines in the file that no Bind() claims, such as settings retired from earlier builds,
        // stay parked in OrphanedEntries, so they would linger in the config file. Clearing them
        // drops those lines on save.
        private void PruneOrphanedEntries()
        {
            try
            {
                PropertyInfo prop = typeof(ConfigFile).GetProperty("OrphanedEntries",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                // A missing property, a value that isn't a dictionary, or an empty one all mean
                // there is nothing to prune.
                if (!(prop?.GetValue(Config) is IDictionary orphans) || orphans.Count == 0)
                    return;
                Logger.LogInfo($"Dropping {orphans.Count} retired setting(s) from the config file.");
                orphans.Clear();
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Could not prune retired config entries: {e.Message}");
            }
        }

        // ---- cycle ------------------------------------------------------------------------------
        private void Update()
        {
            if (_pendingConfigReload)
            {
                // The flag is cleared before the reload, so a file change that arrives during the
                // reload still schedules another pass.
                _pendingConfigReload = false;
                Config.Reload(); // fires SettingChanged on this (main) thread → CacheConfig
            }

            // Freeze while playing (Menus mode), paying nothing per frame. The last written UI
            // color stays committed; unpausing resumes exactly where it stopped.
            if (_animateAlways || MenuVisible())
            {
                _phase += Time.unscaledDeltaTime;
                _sinceTick += Time.unscaledDeltaTime;
            }
            else if (!_forceApply)
            {
                return;
            }

            // Keep the writes sparse. _forceApply re-applies at once when the config changes,
            // without waiting out an interval tick.
            if (!_forceApply && _sinceTick < RepaintInterval) return;
            // Clearing the force flag and the tick together means a forced write also restarts the
            // repaint interval.
            _forceApply = false;
            _sinceTick = 0f;
            Apply(CurrentColor());
        }

        // Anything that puts a menu on screen. StartMenu.Instance covers the title/profile screen.
        private static bool MenuVisible()
        {
            if (PlayerInput.IsMenuEnabled) return true;
            // A non-null StartMenu instance alone counts as a menu being visible.
            if (StartMenu.Instance != null) return true;
            Menu menu = Menu.Instance;
            return menu != null && (menu.IsOpen || menu.IsClosing);
        }

        private static Color CurrentColor()
        {
            int count = _sequence.Length;
            // An empty sequence falls back to white rather than dividing by a zero-length cycle.
            if (count == 0) return Color.white;

            float slot = _secondsPerColor;          // each color's on-screen time, however many
            float total = slot * count;             // colors the flag has
            // Wrapping keeps the phase bounded so float precision holds over long sessions. With 3
            // s per color and 6 colors the cycle is 18 s, so a phase of 20 s becomes 2 s.
            if (_phase >= total) _phase %= total;

            float cursor = _phase / slot;
            // The clamp covers a phase that lands exactly on the cycle length after float
            // rounding, which would otherwise index one past the last color.
            int from = Mathf.Min((int)cursor, count - 1);
            Color current = _sequence[from];
            if (count == 1) return current;

            // Crossfade over the tail of each slot. Fading the whole slot instead would make the
            // cycle read as a continuous rainbow slide with no chance to register each flag.
            float fade = slot * FadeFraction;
            // Worked example with 3 s slots and a 0.5 fade: the color holds for 1.5 s, then over
            // the last 1.5 s it blends toward the next. At 2.25 s into the slot the blend factor
            // is (2.25 - 1.5) / 1.5 = 0.5.
            float into = _phase - from * slot;
            float holdFor = slot - fade;
            if (into <= holdFor) return current;

            // The modulo wraps the last color's fade back into the first, so the cycle loops with
            // no jump.
            return Color.Lerp(current, _sequence[(from + 1) % count], (into - holdFor) / fade);
        }

        // Keeps the hue, lifts anything darker than MinBrightness.
        private static Color Readable(Color c)
        {
            Color.RGBToHSV(c, out float h, out float s, out float v);
            // Colors already at or above the floor pass through unchanged, so light and white
            // stripes keep their exact values.
            if (v >= MinBrightness) return c;
            return Color.HSVToRGB(h, s, MinBrightness);
        }

        // One owner at a time: if something other than us changed the raw UI color, capture theirs
        // as the new vanilla so that is what gets put back on unload.
        private static void Apply(Color color)
        {
            Color raw = ReadRawUiColor();
            if (!_driving)
            {
                _vanillaColor = raw;
                _driving = true;
            }
            else if (raw != _lastWritten)
            {
                _vanillaColor = raw;
            }
            Color shown = Readable(color);
            // Alpha is forced opaque whatever the palette or the lerp produced.
            shown.a = 1f;
            SetUiColor(shown);
            _lastWritten = shown;
        }

        // Writes the UI color, logging only the first failure of a run of failures.
        private static void SetUiColor(Color color)
        {
            try
            {
                Global.UIColor = color;
                _applyFailed = false;
            }
            catch (Exception e)
            {
                // The flag resets on any successful write, so a later new run of failures is
                // logged again.
                if (!_applyFailed)
                {
                    _applyFailed = true;
                    Logger.LogError($"Failed to set UI color: {e}");
                }
            }
        }

        // The raw committed UI color via the reflected field when available.
        private static Color ReadRawUiColor()
        {
            // Without the reflected field there is no way to see outside changes, so the raw value
            // is taken to be our own last write. This never triggers a vanilla recapture while
            // driving.
            if (_uiColorField == null) return _lastWritten;
            return (Color)_uiColorField.GetValue(null);
        }

        private void OnDestroy()
        {
            // Hand the tint back to the game rather than leave everything on the
            // last color we happened to draw.
            if (_driving)
            {
                _driving = false;
                SetUiColor(_vanillaColor);
            }

            if (_configWatcher != null)
            {
                // Events are stopped before the handlers are detached and the watcher is disposed,
                // so no late callback sets the reload flag after teardown.
                _configWatcher.EnableRaisingEvents = false;
                _configWatcher.Changed -= OnConfigFileChanged;
                _configWatcher.Created -= OnConfigFileChanged;
                _configWatcher.Renamed -= OnConfigFileChanged;
                _configWatcher.Dispose();
                _configWatcher = null;
            }
        }
    }
}
