/*
 * A sample add-on of the suite, as another author would write one: a menu page registered with
 * ModlistApi, settings left to the modlist's action page, and a crate that the player can carry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using Tordaria.Modlist;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The GUID names the Config file and this plug-in's PluginInfos entry, and the Name becomes the
/// Logger's source, so its lines print as [Info:Sybero's Sample].
/// </summary>
[BepInPlugin(Guid, "Sybero's Sample", "1.0.0")]
public sealed class SampleAddon : BaseUnityPlugin {
    const string Guid = "example.sample";
    /// <summary>
    /// Static so that the host's status line can read it; it stays null until the loader has added
    /// this plug-in and Awake has run.
    /// </summary>
    internal static GameObject Crate;
    /// <summary>
    /// The open menu's root, or null while it is closed; OpenMenu returns early while it is set, so
    /// a second open does nothing.
    /// </summary>
    GameObject page;
    /// <summary>
    /// Starts off on every load, since it is not bound to Config.
    /// </summary>
    bool tallCamera;

    public string SyberoCommand => "sample";

    void Awake() {
        ModlistApi.Register(Guid, OpenMenu, null);
        Crate = new GameObject("Crate");
        Crate.transform.position = new Vector3(0f, 0f, 4f);
        // The mesh holds only bounds: a unit box centred half a unit up, spanning y 0 to 1 above
        // the crate's spot at (0, 0, 4).
        Crate.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(new Vector3(0f, .5f, 0f), Vector3.one) };
        Crate.AddComponent<MeshRenderer>(); Crate.AddComponent<BoxCollider>();
    }

    /// <summary>
    /// The caption is rebuilt on each call, so the call after a toggle shows the new state; the
    /// lambda flips the field and passes the flipped value on.
    /// </summary>
    public KeyValuePair<string, Action>[] SyberoActions(bool settings) => settings
        ? new[] { new KeyValuePair<string, Action>("Proportional camera: " + (tallCamera ? "on" : "off"), () => ModlistApi.SetProportionalCamera(Guid, tallCamera = !tallCamera)) }
        : null;

    /// <summary>Its own rule: nothing is offered while the game's menu is open.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool Blocked(Player player) => player._inUI;

    void OpenMenu() {
        if (page) return;
        page = new GameObject("Sample Menu", typeof(RectTransform), typeof(Canvas));
        var panel = Part(page.transform, "Panel", 0f, 0f, 482f, 446f).AddComponent<Image>();
        Part(panel.transform, "Backing", 0f, 0f, 458f, 422f).AddComponent<Image>();
        Label(panel.transform, "Sybero's Sample", 185f);
        Label(panel.transform, "Walk to the crate and hold F to lift it.", 60f);
        Label(panel.transform, "Esc: close", -168f);
        // Centred 222 below the panel's middle, which puts it on the lower edge of the 446-high
        // panel.
        var button = Part(panel.transform, "Shortcut", 0f, -222f, 238f, 24f);
        button.AddComponent<Image>();
        var bind = ModlistApi.ConnectPageShortcut(Guid, false, Label(button.transform, "", 0f), false);
        button.AddComponent<Button>().onClick.AddListener(() => bind());
        ModlistApi.StylePanel(panel.transform, true);
        ModlistApi.SetMenuInput(Guid, true);
    }

    void Update() {
        // The page closes in a fixed order: it is destroyed, menu input is switched off, and then
        // ReturnFrom is called.
        if (page && Input.GetKeyDown(KeyCode.Escape) && !ModlistApi.CapturingShortcut()) {
            Destroy(page); page = null;
            ModlistApi.SetMenuInput(Guid, false);
            ModlistApi.ReturnFrom(Guid, false);
        }
        var player = Player._mainPlayer;
        // The crate is not offered while InGameUI has the game's menu open, since that sets _inUI.
        if (!player || !Crate || Blocked(player)) return;
        float distance = Vector3.Distance(player.transform.position, Crate.transform.position);
        // The offer is made again on each frame within 2.5 units: a player at the origin is 4 from
        // the crate and must walk 1.5 closer.
        if (distance < 2.5f) MoveApi.Offer(player, Crate, null, distance,
            () => Logger.LogInfo("The crate is heavy: hold F to lift it."),
            () => { Logger.LogInfo("Lifted the crate."); return true; },
            (position, rotation) => { Crate.transform.position = position; Crate.transform.rotation = rotation; Logger.LogInfo("Put the crate down at " + position + "."); return true; },
            () => Logger.LogInfo("Put the crate back."));
    }

    /// <summary>
    /// The position is an offset from the parent, and the host's screen sums these offsets down the
    /// hierarchy to place each row.
    /// </summary>
    static GameObject Part(Transform parent, string name, float x, float y, float width, float height) {
        var part = new GameObject(name, typeof(RectTransform)); var rect = (RectTransform)part.transform;
        rect.SetParent(parent, false); rect.anchoredPosition = new Vector2(x, y); rect.sizeDelta = new Vector2(width, height);
        return part;
    }

    static Text Label(Transform parent, string text, float y) {
        var label = Part(parent, "Label", 0f, y, 440f, 24f).AddComponent<Text>();
        label.text = text;
        return label;
    }
}
