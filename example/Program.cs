// The host's part of the start: what the mod loader, the engine's frame loop and the game do
// around the plugin, driven by one command a line on standard input.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx;
using PrideUIMod;
using UnityEngine;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- CONFIG_DIR");
    return 2;
}

// The loader: the config folder, then the plugin; the engine sends Awake once.
Paths.ConfigPath = Path.GetFullPath(args[0]);
StartMenu.Instance = new StartMenu();
Menu.Instance = new Menu();
var plugin = new Plugin();
Send("Awake");

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    string command = words.Length > 0 ? words[0] : "";
    string arg = words.Length == 2 ? words[1] : null;
    if (command == "quit" && arg == null) break;
    if (command == "wait" && float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
    {
        // The engine's frame loop, 60 frames a second.
        for (int frame = 0; frame < Math.Round(seconds * 60); frame++)
        {
            Time.unscaledDeltaTime = 1f / 60f;
            Send("Update");
        }
    }
    else if ((command == "title" || command == "play" || command == "pause") && arg == null)
    {
        StartMenu.Instance = command == "title" ? new StartMenu() : null;
        Menu.Instance.IsOpen = command == "pause";
    }
    else if (command == "color" && arg?.Length == 6 &&
             int.TryParse(arg, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
    {
        // The game's settings screen sets its own UI color.
        Global.UIColor = new Color((rgb >> 16 & 0xFF) / 255f, (rgb >> 8 & 0xFF) / 255f, (rgb & 0xFF) / 255f);
    }
    else
    {
        Console.WriteLine("commands: wait SECONDS | title | play | pause | color RRGGBB | quit");
        continue;
    }
    PrintColor();
}

// Quitting (or the end of the input) destroys the plugin, as the engine does on unload.
Send("OnDestroy");
PrintColor();
return 0;

void Send(string message) =>
    typeof(Plugin).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);

static void PrintColor()
{
    Color c = Global.UIColor;
    int Byte(float channel) => (int)Math.Round(channel * 255);
    Console.WriteLine($"UI color: {Byte(c.r):X2}{Byte(c.g):X2}{Byte(c.b):X2}");
}
