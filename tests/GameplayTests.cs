/*
 * Checks that an open modlist panel or child menu holds back only the local player's input. The
 * hold outlasts the panel until held keys come up or a short window passes. The last test unloads
 * the plug-in and expects the panel, the cursor state and its Harmony patches to be undone.
 */
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using Tordaria.Modlist;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Modlist.Tests;

public class GameplayTests {
    [Fact]
    public void OpenPanelHoldsBackTheLocalPlayersGameplayUntilTheReleaseWindowEnds() {
        var player = World.Load(typeof(SampleAddon));
        // A second player with its own combat component shows that only the local player is held
        // back.
        var other = new GameObject("Other player").AddComponent<Player>();
        other._pCombat = other.gameObject.AddComponent<PlayerCombat>();
        World.Say("/modlist");
        Assert.True(ModlistApi.BlocksGameplay());
        Assert.True(SampleAddon.Blocked(player));
        Assert.False(SampleAddon.Blocked(other));
        // Every held key, both mouse buttons included, must leave the local player's position,
        // casting, items, weapon slot, sheath and PvP state untouched.
        Host.Hold(KeyCode.W, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Z, KeyCode.P, KeyCode.Mouse0, KeyCode.Mouse1); Host.Run(.5f);
        Assert.Equal(0f, player.transform.position.z);
        Assert.Equal(0, player.GetComponent<PlayerCasting>()._skillsCast);
        Assert.Equal(0, Object.FindObjectsOfType<QuickItemActionBarGUI>().Single()._itemsUsed);
        Assert.Equal(0, player._pCombat._weaponSlot);
        Assert.False(player._pCombat._weaponSheathed || player.GetComponent<PlayerPvp>()._pvpEnabled);
        Assert.False(player._pCombat.IsBlockInput || player._pCombat.IsChargeAttackInput);
        Assert.True(other._pCombat.IsBlockInput && other._pCombat.IsChargeAttackInput);
        Host.Release();
        // Called directly, the attack starts for the other player but not for the held-back one.
        player._pCombat.Init_Attack(); other._pCombat.Init_Attack();
        Assert.Equal(0, player._pCombat._attackCount);
        Assert.Equal(1, other._pCombat._attackCount);
        var chat = player._chatBehaviour._chatAssets;
        // While the panel is open, the chat text is hidden and the game logic group stays visible.
        Assert.Equal(0f, chat._chatTextGroups[0].alpha);
        Assert.Equal(1f, chat._gameLogicGroup.alpha);
        // Esc closes the panel, not the game's menu; the held attack key keeps the window open.
        Host.Hold(KeyCode.Escape, KeyCode.Mouse0); Host.Step(); Host.Release(KeyCode.Escape); Host.Run(.3f);
        Assert.False(player._inUI);
        // The panel is closed, yet gameplay stays blocked while the mouse button is still down.
        Assert.True(ModlistApi.BlocksGameplay());
        Host.Release(); Host.Step();
        Assert.False(ModlistApi.BlocksGameplay());
        Assert.False(SampleAddon.Blocked(player));
        Host.Hold(KeyCode.W); Host.Run(.25f); Host.Release();
        Assert.True(player.transform.position.z > .5f);
        // With the panel gone, Esc reaches the game again and opens its menu.
        World.Press(KeyCode.Escape);
        Assert.True(player._inUI);
    }

    [Fact]
    public void ChildMenusBlockWhileOpenAndUnknownIdsChangeNothing() {
        World.Load();
        ModlistApi.SetMenuInput("test.page", false);
        Assert.False(ModlistApi.BlocksGameplay());
        ModlistApi.SetMenuInput("test.page", true);
        Assert.True(ModlistApi.BlocksGameplay());
        ModlistApi.SetMenuInput("test.page", false);
        // Clearing the flag does not unblock at once; the block lasts until 0.2 seconds pass.
        Assert.True(ModlistApi.BlocksGameplay());
        Host.Run(.2f);
        Assert.False(ModlistApi.BlocksGameplay());
    }

    [Fact]
    public void UnloadClosesThePanelRestoresTheCursorAndRemovesEveryPatch() {
        World.Load(typeof(SampleAddon));
        Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false;
        World.Say("/modlist");
        // Opening the panel frees the locked cursor, and unloading must restore the locked, hidden
        // state set before.
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Object.Destroy(Chainloader.PluginInfos[ModlistPlugin.Id].Instance); Host.Step();
        Assert.DoesNotContain("INSTALLED MODS", World.Screen());
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        // Any patch whose owner id starts with the plug-in id counts as left behind.
        Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Any(o => o.StartsWith(ModlistPlugin.Id)));
        Assert.False(ModlistApi.BlocksGameplay());
    }
}
