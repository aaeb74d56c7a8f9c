using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using Tordaria.Modlist;

namespace Modlist.Tests;

/// <summary>Menu and settings in the registry, a command, and a Blocked gate.</summary>
[BepInPlugin("test.sample", "Sybero's Sample", "1.2.3")]
public sealed class SampleAddon : BaseUnityPlugin {
    internal static int Menus, Settings;
    public string SyberoCommand => "sample";
    void Awake() { Menus = Settings = 0; ModlistApi.Register("test.sample", () => Menus++, () => Settings++); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool Blocked(Player player) => false;
}

/// <summary>Public opener methods, the settings one failing; a curly apostrophe in its name.</summary>
[BepInPlugin("test.public", "Sybero’s public opener", "2.0")]
public sealed class PublicAddon : BaseUnityPlugin {
    internal static int Menus;
    public string SyberoCommand => "pub";
    void Awake() => Menus = 0;
    public void OpenSyberoMenu() => Menus++;
    public void OpenTordaRiaettings() => throw new InvalidOperationException("broken settings");
}

/// <summary>No opener: its settings are ten action rows, its menu has none.</summary>
[BepInPlugin("test.actions", "Sybero's Actions", "3.0")]
public sealed class ActionsAddon : BaseUnityPlugin {
    internal static int Runs;
    public string SyberoCommand => "act";
    void Awake() => Runs = 0;
    public KeyValuePair<string, Action>[] SyberoActions(bool settings) => settings
        ? Enumerable.Range(0, 10).Select(i => new KeyValuePair<string, Action>("Row " + i + " ran " + Runs, () => Runs++)).ToArray() : null;
}

/// <summary>Settings hidden, a command name that is not valid, and no menu of its own.</summary>
[BepInPlugin("test.hidden", "Sybero's Hidden Gear", "4.0")]
public sealed class HiddenGearAddon : BaseUnityPlugin {
    public string SyberoCommand => "Hidden-Gear";
    public bool SyberoHideSettings => true;
    public void OpenSyberoMenu() { }
}

/// <summary>Takes the sample's command a second time, which the plug-in skips.</summary>
[BepInPlugin("test.copycat", "Sybero's Copycat", "5.0")]
public sealed class CopycatAddon : BaseUnityPlugin {
    internal static int Menus;
    public string SyberoCommand => "sample";
    void Awake() => Menus = 0;
    public void OpenSyberoMenu() => Menus++;
}

/// <summary>Not of the suite.</summary>
[BepInPlugin("test.other", "Another Mod", "1.0")]
public sealed class ForeignAddon : BaseUnityPlugin {
    public string SyberoCommand => "other";
}
