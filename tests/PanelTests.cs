/*
 * Exercises the /modlist panel end to end. It covers the row listing and its order, and keyboard,
 * pad and mouse navigation. It also covers how each row's buttons open an add-on's screen,
 * per-add-on chat commands, and returning from child screens. Page styling and shortcut keys bound
 * by capture and saved to the config file are checked too. Screen text is compared as one string
 * with '|' between labels, and focus by the object name of the highlighted button.
 */
using System.IO;
using BepInEx;
using Tordaria.Modlist;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Modlist.Tests;

public class PanelTests {
    [Fact]
    public void ModlistCommandTogglesThePanelListingSuiteAddons() {
        World.Load(typeof(SampleAddon));
        World.Say("/modlist");
        var screen = World.Screen();
        // Name, version and command sit in adjacent labels, so the '|' separators pin their order.
        Assert.Contains("|Sample|1.2.3|/sample|", screen);
        Assert.Contains("Sybero's Modlist", screen);
        World.Say("/modlist");
        Assert.DoesNotContain("Sample", World.Screen());
    }

    [Fact]
    public void ListPutsItselfFirstSortsByNameAndLeavesOutHiddenTitlesAndOtherMods() {
        World.Load();
        Directory.CreateDirectory(Paths.ConfigPath);
        // The config lists sample in lower case and the modlist's own title. The assertions show
        // the match ignores case, and the modlist row still comes first.
        File.WriteAllText(Path.Combine(Paths.ConfigPath, ModlistPlugin.Id + ".cfg"), "[Main]\nHidden Titles = sample | Modlist\n");
        World.Reload(typeof(SampleAddon), typeof(PublicAddon), typeof(ActionsAddon), typeof(ForeignAddon));
        World.Say("/modlist");
        var screen = World.Screen();
        // After the modlist row, rows run by name, so Actions comes before public opener.
        Assert.True(screen.IndexOf("|Modlist|") < screen.IndexOf("|Actions|") && screen.IndexOf("|Actions|") < screen.IndexOf("|public opener|"));
        Assert.DoesNotContain("Sample", screen);
        Assert.DoesNotContain("Another Mod", screen);
    }

    [Fact]
    public void PanelNavigationMovesWrapsSkipsDisabledCellsAndRunsTheFocusedCell() {
        World.Load(typeof(SampleAddon), typeof(PublicAddon));
        World.Say("/modlist");
        Assert.Equal("M 1", World.Focused());
        World.Press(KeyCode.DownArrow); Assert.Equal("M 2", World.Focused());
        World.Press(KeyCode.D); Assert.Equal(" 2", World.Focused());
        World.Press(KeyCode.Tab); Assert.Equal("Close 3", World.Focused());
        World.Press(KeyCode.LeftShift, KeyCode.Tab); Assert.Equal(" 2", World.Focused());
        World.Press(KeyCode.W); Assert.Equal(" 1", World.Focused());
        World.Press(KeyCode.LeftShift, KeyCode.Tab); Assert.Equal("M 1", World.Focused());
        // Two more backward tabs from the first cell wrap round to the last cell, and two forward
        // tabs wrap back.
        World.Press(KeyCode.LeftShift, KeyCode.Tab); World.Press(KeyCode.LeftShift, KeyCode.Tab);
        Assert.Equal("Shortcut 4", World.Focused());
        World.Press(KeyCode.Tab); World.Press(KeyCode.Tab); Assert.Equal("M 1", World.Focused());
        World.Press(KeyCode.S);
        // The menu opens on Return's release, not while the key is held.
        Host.Hold(KeyCode.Return); Host.Run(.5f);
        Assert.Equal(0, SampleAddon.Menus);
        Host.Release(); Host.Run(.25f);
        Assert.Equal(1, SampleAddon.Menus);
        // Pad button 1 closes the panel and leaves no focused cell; button 0 runs the focused cell
        // as Return does.
        World.Say("/modlist"); World.Press(KeyCode.JoystickButton1);
        Assert.Null(World.Focused());
        World.Say("/modlist"); World.Press(KeyCode.S); World.Press(KeyCode.JoystickButton0);
        Assert.Equal(2, SampleAddon.Menus);
        World.Say("/modlist"); World.Click("M 2");
        Assert.Equal(3, SampleAddon.Menus);
    }

    [Fact]
    public void NavigationTargetWeighsRowsOverColumnsAndKeepsTheCellWithoutATarget() {
        Assert.Equal(3, ModlistPlugin.NavigationTarget(new[] { 0, 1, 2, 3 }, 1, 0, 1));
        var gapped = new[] { 0, 1, 2, 4, 5 };
        // Taking cell 3 out of the list changes the answer from 3 to 2, so the nearest remaining
        // cell is chosen.
        Assert.Equal(2, ModlistPlugin.NavigationTarget(gapped, 1, 0, 1));
        // When the move has no cell to go to, the current cell (2 here, 0 below) is returned
        // unchanged.
        Assert.Equal(2, ModlistPlugin.NavigationTarget(gapped, 2, 1, 0));
        Assert.Equal(0, ModlistPlugin.NavigationTarget(gapped, 0, 0, -1));
    }

    [Fact]
    public void RowsOpenFromTheRegistryElseAPublicMethodElseTheActionPage() {
        var player = World.Load(typeof(SampleAddon), typeof(PublicAddon), typeof(ActionsAddon), typeof(HiddenGearAddon));
        World.Say("/modlist");
        Assert.DoesNotContain(Object.FindObjectsOfType<Button>(), b => b.gameObject.name is "M 0" or " 0" or " 2");
        World.Click(" 4");
        Assert.Equal(1, SampleAddon.Settings);
        World.Say("/modlist"); World.Click("M 3");
        Assert.Equal(1, PublicAddon.Menus);
        World.Say("/modlist"); World.Click(" 3");
        // This row's screen fails to open, and the panel reports that in chat.
        Assert.Contains("The mod screen could not open.", player._chatBehaviour._chatMessages);
        World.Say("/modlist"); World.Click(" 1");
        // With nothing registered and no public method, the gear opens the built-in action page.
        Assert.Contains("Actions Settings", World.Screen());
    }

    [Fact]
    public void ActionPageRunsRowsAndGoesBackToTheAddonsRow() {
        World.Load(typeof(ActionsAddon));
        World.Say("/modlist"); World.Click(" 1");
        Assert.Contains("|Row 7 ran 0|", World.Screen());
        Assert.DoesNotContain("Row 8", World.Screen());
        // Return runs the focused first row, and its label updates to the new run count.
        World.Press(KeyCode.Return);
        Assert.Equal(1, ActionsAddon.Runs);
        Assert.Contains("|Row 0 ran 1|", World.Screen());
        // Esc leaves the page and puts focus back on the add-on's gear cell in the list.
        World.Press(KeyCode.Escape);
        Assert.Equal(" 1", World.Focused());
        World.Click("M 1");
        Assert.Contains("Use Settings for this mod's options.", World.Screen());
        World.Click("Back 0");
        Assert.Equal("M 1", World.Focused());
    }

    [Fact]
    public void AddonCommandsOpenTheMenuOrSettingsAndAnswerAnythingElseWithUsage() {
        Player player = null;
        // Loading CopycatAddon alongside must log no registration failure, and /sample still
        // reaches only SampleAddon.
        Assert.DoesNotContain("Could not register", World.Logged(() => player = World.Load(typeof(SampleAddon), typeof(HiddenGearAddon), typeof(CopycatAddon))));
        World.Say("/sample");
        Assert.Equal(1, SampleAddon.Menus);
        World.Say("/sample settings");
        Assert.Equal(1, SampleAddon.Settings);
        World.Say("/sample other");
        Assert.Contains("Use /sample or /sample settings.", player._chatBehaviour._chatMessages);
        Assert.Equal(0, CopycatAddon.Menus);
        World.Say("/Hidden-Gear");
        // The line goes out as ordinary chat under the player's name.
        Assert.Contains("Player: /Hidden-Gear", player._chatBehaviour._chatMessages);
    }

    [Fact]
    public void ReturnFromReopensOnTheRowUnlessACommandOpenedTheScreen() {
        World.Load(typeof(SampleAddon));
        World.Say("/modlist"); World.Click(" 1");
        // Passing true reopens the panel with focus on the row that opened the screen.
        ModlistApi.ReturnFrom("test.sample", true); Host.Run(.25f);
        Assert.Equal(" 1", World.Focused());
        World.Press(KeyCode.Escape);
        World.Say("/sample");
        Assert.Equal(1, SampleAddon.Menus);
        // Because /sample opened this screen, ReturnFrom leaves the panel closed.
        ModlistApi.ReturnFrom("test.sample", false); Host.Run(.25f);
        Assert.Null(World.Focused());
    }

    [Fact]
    public void ChildPagesTakeThePanelStyleAndShortcutButtons() {
        World.Load(typeof(SampleAddon));
        var panel = new GameObject("Page", typeof(RectTransform)).AddComponent<Image>();
        var backing = new GameObject("Backing", typeof(RectTransform)).transform as RectTransform;
        backing.SetParent(panel.transform, false);
        ModlistApi.StylePanel(panel.transform, true);
        Assert.Equal("Settings frame", panel.sprite.name);
        // The page becomes 494 high and its Backing child 470, 24 less.
        Assert.Equal(494f, panel.rectTransform.sizeDelta.y);
        Assert.Equal(470f, backing.sizeDelta.y);
        var label = new GameObject("Label", typeof(RectTransform)).AddComponent<Text>();
        var bind = ModlistApi.ConnectPageShortcut("test.sample", false, label, false);
        Assert.Equal("Shortcut: Unbound", label.text);
        // The returned action starts key capture; the next key pressed is bound and shown on the
        // label.
        bind();
        Assert.True(ModlistApi.CapturingShortcut());
        World.Press(KeyCode.F9);
        Assert.Equal("Shortcut: F9", label.text);
        Assert.False(ModlistApi.CapturingShortcut());
    }

    [Fact]
    public void ShortcutsBindByCaptureSaveAndOpenOnReleaseAfterARestart() {
        World.Load();
        Directory.CreateDirectory(Paths.ConfigPath);
        File.WriteAllText(Path.Combine(Paths.ConfigPath, ModlistPlugin.Id + ".cfg"), "[Menu Shortcuts]\ntest.sample.Menu = F7\n");
        World.Reload(typeof(SampleAddon));
        World.Say("/modlist"); World.Click("Shortcut 3");
        Assert.Contains("Press a key | Esc: cancel", World.Screen());
        World.Press(KeyCode.Escape);
        Assert.Contains("|Shortcut: Unbound|", World.Screen());
        World.Click("Shortcut 3"); World.Press(KeyCode.F7);
        // F7 is already taken by the preset binding in the config, so it is refused and capture
        // goes on.
        Assert.Contains("Already bound. Try another key.", World.Screen());
        World.Press(KeyCode.F6);
        Assert.Contains("|Shortcut: F6|", World.Screen());
        // The key is saved under the modlist's own id, not the sample add-on's.
        Assert.Contains("tordaria.modlist.Menu = F6", World.ConfigText());
        World.Click("Unbind 3");
        Assert.Contains("tordaria.modlist.Menu = None", World.ConfigText());
        World.Click("Shortcut 3"); World.Press(KeyCode.F6); World.Press(KeyCode.Escape);
        // The preset F7 opens the sample menu on release, not while held.
        Host.Hold(KeyCode.F7); Host.Run(.5f);
        Assert.Equal(0, SampleAddon.Menus);
        Host.Release(); Host.Step();
        Assert.Equal(1, SampleAddon.Menus);
        World.Reload(typeof(SampleAddon));
        // After the restart, the saved F6 still opens the panel.
        World.Press(KeyCode.F6);
        Assert.Contains("INSTALLED MODS", World.Screen());
    }
}
