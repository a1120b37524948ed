// Stand-in for the game's own types that the plugin uses: no registry serves the game, so this
// is plain state that the host (the example, the tests) sets as the game would.
using System;
using UnityEngine;

[Flags]
public enum ModFlags
{
    IsClientOnlyMod = 1
}

// Marks a mod for the game's mod list.
[AttributeUsage(AttributeTargets.Class)]
public class MycoModAttribute : Attribute
{
    public MycoModAttribute(string dependency, ModFlags flags)
    {
    }
}

public static class Global
{
    // The game's vanilla UI color, which no flag uses.
    private static Color _uiColor = new Color(0.2f, 0.8f, 0.6f);

    public static Color UIColor
    {
        get => _uiColor;
        set => _uiColor = value;
    }
}

public static class PlayerInput
{
    // True while the input is routed to a menu.
    public static bool IsMenuEnabled { get; set; }
}

// The title screen; its instance is there only while it shows.
public class StartMenu
{
    public static StartMenu Instance { get; set; }
}

// The in-game (pause) menu.
public class Menu
{
    public static Menu Instance { get; set; }
    public bool IsOpen { get; set; }
    public bool IsClosing { get; set; }
}
