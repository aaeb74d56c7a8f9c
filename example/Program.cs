/*
 * The start: it does the mod loader's and the game's part and no more. It builds the stand-in
 * game's scene, loads the plug-in and the sample add-on through the stand-in loader, then reads
 * one action a line from standard input:
 *   /text                   the player sends that chat line
 *   KEY [KEY…] [SECONDS]    hold these KeyCode names for one frame, or for SECONDS
 *   click N                 click the visible button numbered N
 *   (empty line)            let a moment pass
 * After each line it lets a quarter second pass, prints what the chat showed (the loader's log
 * prints as it goes), then the screen: the texts of every visible canvas, buttons numbered, the
 * focused one marked with >, and a status line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AtlyssCommandLib;
using BepInEx.Bootstrap;
using Tordaria.Modlist;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

var player = GameScene.Build();
// A tall character, so that the proportional camera shows.
player._pVisual._playerRaceModel._armatureTransform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
Chainloader.Load(typeof(CommandLibPlugin), typeof(ModlistPlugin), typeof(SampleAddon));
var chat = player._chatBehaviour;
int chatShown = 0;
var buttons = new List<Button>();
Host.Run(.25f);
Show();

string line;
while ((line = Console.ReadLine()) != null) {
    line = line.Trim();
    Console.WriteLine("> " + line);
    if (line.StartsWith("/")) {
        chat.TypeLine(line);
        Hold(new[] { KeyCode.Return }, 0f);
    }
    else if (line.StartsWith("click ")) {
        if (int.TryParse(line.Substring(6), out int number) && number >= 1 && number <= buttons.Count && buttons[number - 1] && buttons[number - 1].interactable) {
            Host.Hold(KeyCode.Mouse0); buttons[number - 1].onClick.Invoke(); Host.Step(); Host.Release(KeyCode.Mouse0);
        }
        else Console.WriteLine("No button " + line.Substring(6) + " to click.");
    }
    else if (line.Length > 0) {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        float seconds = 0f;
        if (float.TryParse(words[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out var held)) { seconds = held; words.RemoveAt(words.Count - 1); }
        var keys = new List<KeyCode>();
        foreach (var word in words)
            if (Enum.TryParse(word, true, out KeyCode key) && !int.TryParse(word, out _)) keys.Add(key);
            else Console.WriteLine("Unknown key " + word + ".");
        if (keys.Count == words.Count) Hold(keys.ToArray(), seconds);
    }
    Host.Run(.25f);
    Show();
}

/// <summary>Holds the keys for one frame, or for the seconds given, then releases them.</summary>
static void Hold(KeyCode[] keys, float seconds) {
    Host.Hold(keys);
    if (seconds > 0f) Host.Run(seconds); else Host.Step();
    Host.Release(keys);
}

void Show() {
    for (; chatShown < chat._chatMessages.Count; chatShown++) Console.WriteLine("[Chat] " + chat._chatMessages[chatShown]);
    buttons.Clear();
    foreach (var canvas in Object.FindObjectsOfType<Canvas>().Where(c => !c.transform.parent).OrderBy(c => c.sortingOrder)) {
        // Each text or button sits at the sum of the positions down to it; one line a height.
        var cells = new List<(float y, float x, string text)>();
        Walk(canvas.transform, Vector2.zero, cells);
        if (cells.Count == 0) continue;
        Console.WriteLine("+-- " + canvas.gameObject.name);
        foreach (var row in cells.GroupBy(c => Math.Round(c.y / 6)).OrderByDescending(g => g.Key))
            Console.WriteLine("| " + string.Join("   ", row.OrderBy(c => c.x).Select(c => c.text)));
    }
    var camera = CameraFunction._current; var lens = CameraCollision._current; var crate = SampleAddon.Crate;
    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Player at {0}, camera height {1:F2} distance {2:F2}, carrying {3}, crate at {4}",
        player.transform.position, camera.transform.position.y - player.transform.position.y, -lens.transform.localPosition.z,
        MoveApi.IsCarrying(crate) ? "the crate" : "nothing", crate.transform.position));
}

void Walk(Transform node, Vector2 at, List<(float, float, string)> cells) {
    if (!node.gameObject.activeSelf) return;
    if (node is RectTransform rect) at += rect.anchoredPosition;
    var button = node.GetComponent<Button>();
    if (button) {
        buttons.Add(button);
        var labels = button.GetComponentsInChildren<Text>();
        // Highlight gives the focused cell a dark caption.
        bool focused = labels.Any(t => t.color.r + t.color.g + t.color.b < .5f);
        string caption = string.Join(" ", labels.Select(t => t.text).Where(t => t.Length > 0));
        cells.Add((at.y, at.x, (focused ? ">" : "") + "[" + buttons.Count + " " + caption + (button.interactable ? "" : " (off)") + "]"));
        return;
    }
    var text = node.GetComponent<Text>();
    if (text && text.text.Length > 0) cells.Add((at.y, at.x, text.text));
    for (int i = 0; i < node.childCount; i++) Walk(node.GetChild(i), at, cells);
}
