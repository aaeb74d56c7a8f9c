using System;
using System.IO;
using System.Linq;
using AtlyssCommandLib;
using BepInEx;
using BepInEx.Bootstrap;
using Tordaria.Modlist;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Modlist.Tests;

/// <summary>
/// The game's scene with the plug-in loaded through the stand-in loader, and the player's hands:
/// chat lines, key presses, clicks and what the screen shows.
/// </summary>
static class World {
    internal static Player Player;

    /// <summary>A fresh scene and config folder; the library, the plug-in, then the add-ons.</summary>
    internal static Player Load(params Type[] addons) {
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "modlist-tests", Guid.NewGuid().ToString("N"));
        return Reload(addons);
    }

    /// <summary>The same as Load, keeping the config folder: a restart of the game.</summary>
    internal static Player Reload(params Type[] addons) {
        Host.Reset();
        ModlistApi.Entries.Clear();
        Player = GameScene.Build();
        Chainloader.Load(new[] { typeof(CommandLibPlugin), typeof(ModlistPlugin) }.Concat(addons).ToArray());
        Host.Step();
        return Player;
    }

    /// <summary>What the loader's log printed while the action ran.</summary>
    internal static string Logged(Action action) {
        var log = new StringWriter(); Console.SetOut(log);
        try { action(); } finally { Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true }); }
        return log.ToString();
    }

    internal static string ConfigText() => File.ReadAllText(Path.Combine(Paths.ConfigPath, ModlistPlugin.Id + ".cfg"));

    /// <summary>Sends a chat line as the game does: Enter goes down, then comes up a frame later.</summary>
    internal static void Say(string line) {
        Player._chatBehaviour.TypeLine(line);
        Press(KeyCode.Return);
    }

    /// <summary>Holds the keys for one frame, then lets a quarter second pass.</summary>
    internal static void Press(params KeyCode[] keys) {
        Host.Hold(keys); Host.Step(); Host.Release(keys);
        Host.Run(.25f);
    }

    /// <summary>Every text on the active canvases, one string.</summary>
    internal static string Screen() => string.Join("|", Object.FindObjectsOfType<Canvas>()
        .SelectMany(c => c.GetComponentsInChildren<Text>()).Select(t => t.text));

    /// <summary>The object name of the focused cell ("M 1", " 1" for a gear, "Close 2"…).</summary>
    internal static string Focused() => Object.FindObjectsOfType<Button>()
        .Where(b => b.GetComponentsInChildren<Text>().Any(t => t.color.r < .2f)).Select(b => b.gameObject.name).SingleOrDefault();

    /// <summary>Clicks the button by its object name, the mouse button down for that frame.</summary>
    internal static void Click(string name) {
        var button = Object.FindObjectsOfType<Button>().Single(b => b.gameObject.name == name);
        Host.Hold(KeyCode.Mouse0); button.onClick.Invoke(); Host.Step(); Host.Release(KeyCode.Mouse0);
        Host.Run(.25f);
    }
}
