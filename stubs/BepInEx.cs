// Stand-in for the mod loader's plugin types: no registry serves the loader, so this holds only
// what the plugin calls. The loader's part of the start (config folder, creating the plugin)
// is the host's: the example and the tests do it.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    // The game's executable that the plugin loads into.
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string processName)
        {
        }
    }

    public static class Paths
    {
        // The folder of config files; the host sets it before creating a plugin.
        public static string ConfigPath { get; set; }
    }

    // A plugin's base: its log source is named after the plugin, and its config file is
    // GUID.cfg in Paths.ConfigPath, both read from the subclass's BepInPlugin attribute.
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    // Prints each line to the console with its level and the source's name.
    public class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string name) => _name = name;

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level}: {_name}] {data}");
    }
}
