/*
 * Static facade that hands other add-ons' calls on to ModlistPlugin and ProportionalCamera, and
 * keeps only one piece of state of its own: a registry of menu and settings callbacks keyed by
 * plugin GUID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Tordaria.Modlist;

public static class ModlistApi
{
    /// <summary>
    /// Keys compare ordinally, so GUIDs that differ only in case are separate entries; each value
    /// holds the menu callback at index 0 and the settings callback at index 1.
    /// </summary>
    internal static readonly Dictionary<string, Action[]> Entries = new(StringComparer.Ordinal);

    public static void StylePanel(Transform panel, bool footer) => ModlistPlugin.StylePage(panel, footer);

    public static Action ConnectPageShortcut(string id, bool settings, Text label, bool unbind) =>
        ModlistPlugin.ConnectPageShortcut(id, settings, label, unbind);

    public static bool CapturingShortcut() => ModlistPlugin.ShortcutCaptureActive;

    public static void Register(string pluginGuid, Action openMenu, Action openSettings)
    {
        if (string.IsNullOrEmpty(pluginGuid)) throw new ArgumentException("Expected a BepInEx plugin GUID.", nameof(pluginGuid));
        // Registering the same GUID again replaces its callbacks instead of adding a second entry;
        // null callbacks are stored as given.
        Entries[pluginGuid] = new[] { openMenu, openSettings };
    }

    /// <summary>
    /// Removing a GUID that was never registered leaves the registry unchanged.
    /// </summary>
    public static void Unregister(string pluginGuid) => Entries.Remove(pluginGuid);
    public static void SetMenuInput(string pluginGuid, bool open) => ModlistPlugin.SetMenuInput(pluginGuid, open);
    public static void SetProportionalCamera(string pluginGuid, bool enabled) => ProportionalCamera.Set(pluginGuid, enabled);
    public static float LocalCameraBodySize(CameraFunction camera) => ProportionalCamera.LocalBodySize(camera);
    public static bool BlocksGameplay() => !ModlistPlugin.GameplayAllowed();
    public static void ReturnFrom(string pluginGuid, bool settings) => ModlistPlugin.ReturnFrom(pluginGuid, settings);
}
