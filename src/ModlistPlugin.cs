/*
 * Builds an overlay panel that lists the loaded BepInEx plugins whose names start with a shared
 * prefix. Each row shows a version, an optional chat command, and buttons that open that plugin's
 * menu or settings. An opener comes from a registry, from a public method, or from a fallback
 * action page built from the plugin's action list, and it is queued to run shortly after the
 * triggering key or button is let go. Harmony prefixes and postfixes on the game's input handlers
 * ask GameplayAllowed, which stays false while any of these is active: the panel, a queued screen,
 * a key capture, a held shortcut, or a child menu registered through SetMenuInput. It also stays
 * false for a short release window afterwards. Update serves shortcuts first, then the screen
 * queue, then a pending /modlist request, then panel navigation.
 */
using BepInEx;
using BepInEx.Configuration;
using AtlyssCommandLib.API;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tordaria.Modlist {
    [BepInPlugin(Id, "Sybero's Modlist", "0.1.26")]
    [BepInDependency("Soggy_Pancake.CommandLib", BepInDependency.DependencyFlags.HardDependency)]
    public sealed class ModlistPlugin : BaseUnityPlugin {
        /// <summary>
        /// Serves as the Harmony id and the config-key prefix, and marks this plugin's own row,
        /// which always sorts first and never opens a menu of its own.
        /// </summary>
        public const string Id = "tordaria.modlist";
        /// <summary>
        /// DisplayName removes exactly this prefix's length, so it may only be given plugins that
        /// already passed SuiteName.
        /// </summary>
        const string SuitePrefix = "Sybero's ";
        /// <summary>
        /// Highlight and ShortcutButtonView compare colors against Muted, Brown and Dim by
        /// equality, so these exact values also act as state markers.
        /// </summary>
        static readonly Color Paper = new Color(.99f, .92f, .81f), Dim = new Color(.62f, .59f, .55f), PanelColor = new Color(.16f, .12f, .095f),
                              Gold = new Color(1f, .77f, .37f), Focus = new Color(.78f, .54f, .26f), Brown = new Color(.41f, .30f, .20f), Muted = new Color(.23f, .20f, .17f);
        /// <summary>
        /// One button cell. Row and Column place it on the two-column grid that Move navigates.
        /// Enter stays null for disabled cells, which remain in items but are left out of routes.
        /// </summary>
        class Item { internal int Row, Column; internal Image Background; internal Text Label; internal Action Enter; }
        /// <summary>
        /// Static hooks reach the plugin through this field. While it is null, GameplayAllowed
        /// returns true and the static entry points do nothing.
        /// </summary>
        static ModlistPlugin instance;
        ConfigEntry<string> hiddenTitles;
        /// <summary>
        /// releaseInput and releaseUntil form the release window, which keeps gameplay blocked
        /// after a menu closes until the confirm, back and attack inputs are let go.
        /// </summary>
        bool releaseInput; Harmony harmony; GameObject root; Transform panel; Text status; Font font, symbolFont; Sprite panelArt, buttonArt;
        /// <summary>
        /// selected indexes routes, not items. requested and requestedAt hold a /modlist request
        /// that Update turns into Open. The prior fields store the cursor and event-system state
        /// that Close restores.
        /// </summary>
        int selected; bool visible, requested, priorVisible, priorNavigation; float requestedAt, releaseUntil; CursorLockMode priorCursor; Player owner;
        /// <summary>
        /// pendingScreen is a deferred opener. Update runs it no earlier than screenDue and drops
        /// it after screenExpiry, or if pendingOwner stops being the ready local player. oldPad
        /// keeps last frame's Pad bits so only new presses count.
        /// </summary>
        EventSystem eventSystem; GameObject priorSelection; int oldPad; Action pendingScreen; Player pendingOwner; float screenDue, screenExpiry; bool xinputMissing;
        /// <summary>
        /// capturing is the shortcut waiting for a new key; firing is the one whose key is held and
        /// opens on release. shortcutOrigin names the plugin a shortcut or command opened, so
        /// ReturnFrom for it ends quietly instead of reopening the panel. A non-null actionPage
        /// makes Open build the action page instead of the list.
        /// </summary>
        Shortcut capturing, firing; Text bindingCaption; string shortcutOrigin; float shortcutOriginUntil; BepInEx.PluginInfo actionPage; bool actionSettings; int actionRows;
        /// <summary>
        /// Pad polls this entry point. If the library or entry point is missing, Pad sets
        /// xinputMissing and skips the call from then on.
        /// </summary>
        [DllImport("xinput1_4.dll", EntryPoint = "XInputGetState")] static extern uint XInputGetState(uint index, out PadState state);
        /// <summary>
        /// Curly apostrophes are turned into ASCII ones before the case-insensitive prefix test, so
        /// either spelling counts as a member.
        /// </summary>
        static bool SuiteName(string name) { return !string.IsNullOrEmpty(name) && name.Replace('’', '\'').StartsWith(SuitePrefix, StringComparison.OrdinalIgnoreCase); }
        static string DisplayName(BepInEx.PluginInfo info) { return info.Metadata.Name.Substring(SuitePrefix.Length); }
        /// <summary>
        /// Returns live suite plugins, with this plugin first and the rest sorted by display name,
        /// ignoring case. Hidden titles are matched against the name without the prefix, and this
        /// plugin itself can never be hidden. Example: the setting "Foo | Bar" is trimmed into
        /// "Foo" and "Bar" and hides both.
        /// </summary>
        List<BepInEx.PluginInfo> LoadedSuite() {
            var hidden = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var title in hiddenTitles.Value.Split('|')) hidden.Add(title.Trim());
            var suite = new List<BepInEx.PluginInfo>();
            foreach (var info in BepInEx.Bootstrap.Chainloader.PluginInfos.Values)
                if (info != null && info.Instance && SuiteName(info.Metadata.Name) && (info.Metadata.GUID == Id || !hidden.Contains(DisplayName(info)))) suite.Add(info);
            suite.Sort((a, b) => {
                bool self = a.Metadata.GUID == Id, other = b.Metadata.GUID == Id;
                if (self != other) return self ? -1 : 1;
                return StringComparer.OrdinalIgnoreCase.Compare(DisplayName(a), DisplayName(b));
            });
            return suite;
        }
        /// <summary>
        /// Returns true only for the current local player, and only while gameplay is blocked, so
        /// hooks never change how remote players behave.
        /// </summary>
        static bool SuppressLocal(Player p) { return p && p == Player._mainPlayer && !GameplayAllowed(); }
        /// <summary>
        /// Child menus report opening and closing by id. Opening twice with one id adds it once.
        /// Closing starts the release window only if the id was registered, so unknown ids are
        /// ignored.
        /// </summary>
        internal static void SetMenuInput(string id, bool open) {
            if (!instance || string.IsNullOrEmpty(id)) return;
            if (open) instance.childInputs.Add(id);
            else if (instance.childInputs.Remove(id)) instance.BeginRelease();
        }
        /// <summary>
        /// Blocks gameplay for at least 0.15 seconds of unscaled time, and after that until
        /// AwaitRelease sees the watched inputs released.
        /// </summary>
        void BeginRelease() {
            releaseUntil = Time.unscaledTime + .15f;
            releaseInput = true;
        }
        /// <summary>
        /// Holds while the minimum time runs, then keeps holding while any of these is down: mouse
        /// button 0 or 1, either Enter key, a back input, joystick button 0, pad bit 4096, or the
        /// game's attack, block or recall key. Only when all are up does it clear releaseInput and
        /// return false.
        /// </summary>
        bool AwaitRelease() {
            if (!releaseInput) return false;
            if (Time.unscaledTime < releaseUntil) return true;
            var controls = InputControlManager.current;
            if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter) || BackHeld(Pad()) || Input.GetKey(KeyCode.JoystickButton0) || (Pad() & 4096) != 0) return true;
            if (controls && (Input.GetKey(controls._attack) || Input.GetKey(controls._block) || Input.GetKey(controls._recall))) return true;
            releaseInput = false;
            return false;
        }
        /// <summary>
        /// Every gameplay hook ends up here. Because it calls AwaitRelease, evaluating it can also
        /// close the release window as a side effect.
        /// </summary>
        internal static bool GameplayAllowed() { return !instance || (!instance.visible && instance.capturing == null && instance.firing == null && instance.pendingScreen == null && instance.childInputs.Count == 0 && !instance.AwaitRelease()); }
        /// <summary>
        /// Only the main player's own combat component is blocked. Other PlayerCombat instances, or
        /// a missing local player, always pass.
        /// </summary>
        static bool AllowLocalAttack(PlayerCombat __instance) {
            var p = Player._mainPlayer;
            return !p || p._pCombat != __instance || !SuppressLocal(p);
        }
        /// <summary>
        /// Escape, joystick button 1 and pad bit 8192 all count as back, held rather than newly
        /// pressed.
        /// </summary>
        static bool BackHeld(int pad) { return Input.GetKey(KeyCode.Escape) || Input.GetKey(KeyCode.JoystickButton1) || (pad & 8192) != 0; }
        /// <summary>
        /// Called when a child screen closes. If a shortcut or command opened that screen for this
        /// id, it only clears the origin and starts the release window. Otherwise it queues the
        /// panel to reopen after 0.15 seconds, expiring after 5, and focuses the row for id,
        /// preferring the menu or gear column that matches settings.
        /// </summary>
        internal static void ReturnFrom(string id, bool settings) {
            var hub = instance; var p = Player._mainPlayer;
            if (!hub || hub.visible || !Ready(p)) return;
            if (hub.shortcutOrigin == id) { hub.shortcutOrigin = null; hub.BeginRelease(); return; }
            // Clearing requested keeps Update's pending-request branch from opening a second copy
            // of the panel.
            hub.requested = false;
            hub.pendingOwner = p; hub.screenDue = Time.unscaledTime + .15f; hub.screenExpiry = Time.unscaledTime + 5f;
            hub.pendingScreen = () => {
                hub.Open(p);
                int row;
                if (!hub.rowIndexes.TryGetValue(id, out row)) return;
                int route = hub.routes.FindIndex(item => item.Row == row && item.Column == (settings ? 1 : 0));
                // If the matching column is disabled, focus falls back to any enabled cell on the
                // same row. If there is none, selection stays as Open set it.
                if (route < 0) route = hub.routes.FindIndex(item => item.Row == row);
                if (route >= 0) { hub.selected = route; hub.Highlight(); }
            };
        }
        /// <summary>
        /// Hooks are installed once, here. A hook whose target method is missing is skipped, so
        /// input blocking covers only the methods that were found.
        /// </summary>
        void Awake() {
            instance = this;
            hiddenTitles = Config.Bind("Main", "Hidden Titles", "", "Local-only titles to omit, separated by a vertical bar.");
            harmony = new Harmony(Id);
            // A failure in the camera helper is only logged, so the input hooks below are still
            // installed.
            try { ProportionalCamera.Install(); gameObject.AddComponent<FinalBodySizeSampler>(); }
            catch (Exception e) { Logger.LogWarning("Proportional camera unavailable: " + e); }
            // A postfix runs after the game has read its input, so zeroing the axes there cancels
            // movement for that frame.
            Patch(typeof(InputControlManager), "Handle_ControlInput", "ClearAxes", false);
            // Each listed method gets the Allow prefix at first priority, which skips the original
            // while gameplay is blocked.
            var locals = new object[][] {
                new object[]{typeof(CameraFunction), "Handle_CameraControl"}, new object[]{typeof(CameraCollision), "<LateUpdate>g__Handle_DistanceControl|13_0"},
                new object[]{typeof(ChatBehaviour), "<Client_HandleChatboxUpdate>g__Handle_ChatBoxControls|49_1"}, new object[]{typeof(TabMenu), "<Handle_TabMenuControl>g__Handle_HotKeyControl|39_0"},
                new object[]{typeof(PlayerTargeting), "<Client_EntityTargeting>g__Handle_TargetingInitControl|26_1"}, new object[]{typeof(PlayerCombat), "Client_Handle_QuickSwapWeaponControl"},
                new object[]{typeof(PlayerCombat), "Client_Handle_WeaponSheatheControl"}, new object[]{typeof(PlayerMove), "<Handle_DashControl>g__Handle_DashInput|112_1"},
                new object[]{typeof(PlayerCasting), "Client_SkillControl"}, new object[]{typeof(PlayerPvp), "Handle_LocalPvPControl"}, new object[]{typeof(PlayerMove), "<Handle_MovementControl>g__Handle_StrafeControl|95_1"},
                new object[]{typeof(PlayerCasting), "<Handle_ChannelCasting>g__Handle_HoldAndReleaseKeyCast|67_2"}, new object[]{typeof(PlayerCasting), "<Handle_ChannelCasting>g__Handle_CastInterruptInput|67_3"},
                new object[]{typeof(QuickItemActionBarGUI), "Update"}
            };
            foreach (var hook in locals) Patch((Type)hook[0], (string)hook[1], "Allow", true);
            // A postfix, so the chat update runs first and HideChatOverlay then hides what it
            // produced.
            Patch(typeof(ChatBehaviour), "Update", "HideChatOverlay", false);
            // AllowBool forces these boolean checks to report false while blocked instead of
            // skipping any behaviour.
            Patch(typeof(PlayerCombat), "<Client_Handle_CombatControl>g___canCombatControl|101_0", "AllowBool", true);
            Patch(typeof(PlayerMove), "<Handle_JumpControl>g___canJumpInput|102_0", "AllowBool", true);
            // The block and charge getters report false only for the local player's own combat
            // while blocked.
            Patch(typeof(PlayerCombat), "get_IsBlockInput", "AllowLocalCombatBool", true);
            Patch(typeof(PlayerCombat), "get_IsChargeAttackInput", "AllowLocalCombatBool", true);
            Patch(typeof(PlayerCombat), "Init_Attack", "AllowLocalAttack", true);
            // The game's UI handler is skipped only in a frame where Escape goes down while
            // gameplay is blocked or MoveApi.HoldingObject is set.
            Patch(typeof(InGameUI), "Handle_InGameUI", "AllowEscape", true);
            Patch(typeof(PlayerInteract), "Handle_InteractControl", "AllowInteract", true);
            // Only this bare command is registered here; per-plugin commands wait until Start, in
            // RegisterMenuCommands.
            CommandProvider.Root.RegisterCommand("modlist", "Open Sybero's Modlist.", Command, new CommandOptions(ChatCommandType.AtlyssCommand));
        }
        /// <summary>
        /// For every suite plugin that exposes a static bool Blocked(Player), a first-priority
        /// prefix makes it report blocked for the local player while this plugin blocks gameplay.
        /// </summary>
        void Start() {
            RegisterMenuCommands(); DiscoverShortcuts();
            foreach (var info in BepInEx.Bootstrap.Chainloader.PluginInfos.Values) {
                if (info == null || !info.Instance || !SuiteName(info.Metadata.Name)) continue;
                var type = info.Instance.GetType();
                var gate = AccessTools.Method(type, "Blocked", new[]{typeof(Player)});
                if (gate != null && gate.IsStatic && gate.ReturnType == typeof(bool)) Patch(type, "Blocked", "RespectMenuInOptionalInput", true);
            }
        }
        /// <summary>
        /// Harmony passes the first argument as __0. Returning false skips the original and leaves
        /// __result set to true.
        /// </summary>
        static bool RespectMenuInOptionalInput(Player __0, ref bool __result) {
            if (!SuppressLocal(__0)) return true;
            __result = true; return false;
        }
        /// <summary>
        /// Same rule as AllowLocalAttack, but for getters: while blocked, the original is skipped
        /// and false is returned.
        /// </summary>
        static bool AllowLocalCombatBool(PlayerCombat __instance, ref bool __result) {
            if (AllowLocalAttack(__instance)) return true;
            __result = false; return false;
        }
        /// <summary>
        /// before chooses a first-priority prefix, otherwise a postfix. A missing target is logged
        /// at debug level and a patching error as a warning, so one absent game method never stops
        /// the rest.
        /// </summary>
        void Patch(Type t, string method, string hook, bool before) {
            try {
                var target = AccessTools.Method(t, method);
                if (target == null) { Logger.LogDebug("Optional input hook missing: " + t.Name + "." + method); return; }
                var replacement = new HarmonyMethod(typeof(ModlistPlugin), hook);
                if (before) { replacement.priority = Priority.First; harmony.Patch(target, prefix: replacement); }
                else harmony.Patch(target, postfix: replacement);
            } catch (Exception e) { Logger.LogWarning("Input hook " + t.Name + "." + method + ": " + e.Message); }
        }
        /// <summary>
        /// Works only on the local player's chat while blocked. It hides an active chat bubble and
        /// makes every chat text group transparent except the game-logic group. The four-underscore
        /// parameter is Harmony's injection of the private field with that name.
        /// </summary>
        static void HideChatOverlay(ChatBehaviour __instance, GameObject ____chatBubbleObject) {
            var p = Player._mainPlayer;
            if (!SuppressLocal(p) || p._chatBehaviour != __instance || !__instance._chatAssets) return;
            if (____chatBubbleObject && ____chatBubbleObject.activeSelf) ____chatBubbleObject.SetActive(false);
            var assets = __instance._chatAssets;
            if (assets._chatTextGroups == null) return;
            foreach (var group in assets._chatTextGroups)
                if (group && group != assets._gameLogicGroup) group.alpha = 0f;
        }
        static bool Allow() { return GameplayAllowed(); }
        static bool AllowBool(ref bool __result) { if (Allow()) return true; __result = false; return false; }
        /// <summary>
        /// Returns true in any frame where Escape is not newly pressed, so the handler runs
        /// normally then.
        /// </summary>
        static bool AllowEscape() { return !Input.GetKeyDown(KeyCode.Escape) || (Allow() && !MoveApi.HoldingObject); }
        static bool AllowInteract() { return Allow() && !MoveApi.Claiming; }
        /// <summary>
        /// Zeroes both movement axes after the game has computed them, only while blocked.
        /// </summary>
        static void ClearAxes(InputControlManager __instance) { if (!Allow()) { __instance._horiz_input = 0f; __instance._vert_input = 0f; } }
        /// <summary>
        /// The local player counts as ready only when in game, fully loaded, not buffering and not
        /// hidden. Every open path checks this.
        /// </summary>
        static bool Ready(Player p) { return p && p._currentGameCondition == GameCondition.IN_GAME && p._currentPlayerCondition == PlayerCondition.LOADED && !p._bufferingStatus && !p._isHidden; }
        /// <summary>
        /// With no arguments, /modlist toggles the panel. If the panel is visible it closes.
        /// Otherwise a request is stored, which Update opens within 2 seconds once chat and Enter
        /// are released. Arguments go to RouteCommand for checking.
        /// </summary>
        bool Command(Caller c, string[] args) {
            if (args.Length == 0) {
                if (!Ready(Player._mainPlayer)) return true;
                // If the canvas was destroyed while visible stayed true, Close resets the state
                // first, so the next line records a fresh open request rather than a close.
                if (visible && !root) Close();
                requested = !visible; requestedAt = Time.unscaledTime;
                if (visible) Close();
                return true;
            }
            BepInEx.PluginInfo self;
            // If this plugin's own info cannot be found, the command is accepted and nothing
            // happens.
            return !BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(Id, out self) || RouteCommand(c, args, self, "modlist");
        }
        /// <summary>
        /// Close runs before unpatching, so the cursor and event-system state are restored while
        /// the instance still owns them.
        /// </summary>
        void OnDestroy() { ProportionalCamera.Shutdown(); MoveApi.Shutdown(); Close(); if (harmony != null) harmony.UnpatchSelf(); if (instance == this) instance = null; }
        /// <summary>
        /// Returns at once when already closed. Otherwise it starts the release window, restores
        /// navigation and cursor state, reselects the earlier object only if it is still active,
        /// and destroys the canvas and every row list.
        /// </summary>
        void Close() {
            if (!visible) return; visible = false;
            BeginRelease();
            if (eventSystem) { eventSystem.sendNavigationEvents = priorNavigation; if (priorSelection && priorSelection.activeInHierarchy) eventSystem.SetSelectedGameObject(priorSelection); }
            eventSystem = null; priorSelection = null;
            Cursor.lockState = priorCursor; Cursor.visible = priorVisible;
            if (root) { root.SetActive(false); Destroy(root); }
            root = null; owner = null; items.Clear(); routes.Clear(); actionPage = null;
        }
        /// <summary>
        /// Closes the panel and schedules opener to run after 0.15 seconds, expiring after 3.
        /// Clearing shortcutOrigin makes the child's ReturnFrom reopen the panel afterwards.
        /// </summary>
        void QueueScreen(Action opener) {
            shortcutOrigin = null;
            // owner is copied before Close, because Close sets it to null.
            pendingOwner = owner; Close();
            screenDue = Time.unscaledTime + .15f; screenExpiry = Time.unscaledTime + 3f; pendingScreen = opener;
        }
        void Update() {
            // While TickShortcuts is capturing, firing or opening, it takes the whole frame.
            if (TickShortcuts()) return;
            if (pendingScreen != null) {
                if (!Ready(pendingOwner) || Player._mainPlayer != pendingOwner || Time.unscaledTime >= screenExpiry) { pendingScreen = null; pendingOwner = null; return; }
                // Waits while chat is open, before screenDue, or while any confirm, back or mouse
                // input is held, so the press that queued the screen cannot carry into it.
                if (pendingOwner._inChat || Time.unscaledTime < screenDue || Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter) || Input.GetKey(KeyCode.JoystickButton0) || Input.GetMouseButton(0) || Input.GetMouseButton(1) || BackHeld(Pad()) || (Pad() & 4096) != 0) return;
                // The queue is cleared before the call, so a screen the opener queues itself is
                // not overwritten and a failing opener is not retried.
                var opener = pendingScreen; pendingScreen = null; pendingOwner = null;
                try { opener(); } catch (Exception e) { Logger.LogWarning("Could not open mod screen: " + e); if (Player._mainPlayer && Player._mainPlayer._chatBehaviour) Player._mainPlayer._chatBehaviour.Init_GameLogicMessage("The mod screen could not open."); }
                return;
            }
            if (!visible) {
                if (!requested) return;
                var p = Player._mainPlayer;
                // An unfulfilled request expires after 2 seconds, or as soon as the player is not
                // ready.
                if (!Ready(p) || Time.unscaledTime - requestedAt > 2f) { requested = false; return; }
                // /modlist is sent from chat with Enter, so opening waits until chat closes and
                // Enter is up; otherwise that press could activate the first row.
                if (p._inChat || Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter)) return;
                requested = false;
                try { Open(p); } catch (Exception e) { Logger.LogError(e); Close(); }
                return;
            }
            // The panel closes itself if the canvas is gone or the local player changed or is no
            // longer ready.
            if (!root || !Ready(owner) || owner != Player._mainPlayer) { Close(); return; }
            // pb holds only the bits newly set this frame. Example: raw 0b0101 with oldPad 0b0001
            // gives pb 0b0100.
            int raw = Pad(), pb = raw & ~oldPad; oldPad = raw;
            // Back on an action page returns to the list; on the list it closes the panel.
            if (Input.GetKeyDown(KeyCode.Escape) || (pb & 8192) != 0 || Input.GetKeyDown(KeyCode.JoystickButton1)) { if (actionPage != null) { BackFromActionPage(); return; } Close(); return; }
            if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W) || (pb & 1) != 0) Move(0, -1);
            else if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S) || (pb & 2) != 0) Move(0, 1);
            else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A) || (pb & 4) != 0) Move(-1, 0);
            else if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D) || (pb & 8) != 0) Move(1, 0);
            else if (Input.GetKeyDown(KeyCode.Tab)) { selected = (selected + ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) ? routes.Count - 1 : 1)) % routes.Count; Highlight(); }
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.JoystickButton0) || (pb & 4096) != 0) routes[selected].Enter();
        }
        void LateUpdate() {
            // MoveApi.Tick gets the current allow state every frame, whether or not the panel is
            // open.
            MoveApi.Tick(Allow());
            PaintShortcutButtons();
            // Re-applied each frame while visible, so the cursor stays free even if other code
            // locks it during the frame.
            if (visible) { Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }
        }
        void Move(int x, int y) {
            // Each cell is encoded as Row * 2 + Column for NavigationTarget.
            int[] cells = new int[routes.Count];
            for (int i = 0; i < routes.Count; i++) cells[i] = routes[i].Row * 2 + routes[i].Column;
            selected = NavigationTarget(cells, selected, x, y);
            Highlight();
        }
        /// <summary>
        /// A vertical move accepts any cell strictly above or below; a horizontal move accepts only
        /// cells on the same row in that direction. Distance weights rows four times more than
        /// columns. If no cell qualifies, selected comes back unchanged. Example: cells {0,1,2,3},
        /// selected 1, y = 1: cell 2 scores 5 and cell 3 scores 4, so it returns 3.
        /// </summary>
        internal static int NavigationTarget(int[] cells, int selected, int x, int y) {
            int row = cells[selected] / 2, column = cells[selected] % 2, target = selected, best = int.MaxValue;
            for (int i = 0; i < cells.Length; i++) {
                if (i == selected) continue;
                int r = cells[i] / 2 - row, c = cells[i] % 2 - column;
                // && binds tighter than ||, so each axis test is grouped with its own nonzero
                // check.
                if (y != 0 && r * y <= 0 || x != 0 && !(r == 0 && c * x > 0)) continue;
                int distance = Math.Abs(r) * 4 + Math.Abs(c);
                if (distance < best) { best = distance; target = i; }
            }
            return target;
        }
        void Highlight() {
            for (int i = 0; i < items.Count; i++) {
                var item = items[i];
                // Disabled cells get Muted and Dim, enabled ones Brown and Paper, and the selected
                // route Focus with a dark label.
                bool action = item.Enter != null, focused = action && routes[selected] == item;
                item.Background.color = focused ? Focus : (action ? Brown : Muted);
                item.Label.color = focused ? new Color(.1f, .07f, .04f) : (action ? Paper : Dim);
            }
        }
        /// <summary>
        /// Reads a field first, then a property, both possibly private. It returns null for a null
        /// object or when neither member exists.
        /// </summary>
        static object Member(object obj, string name) {
            if (obj == null) return null;
            var field = AccessTools.Field(obj.GetType(), name); if (field != null) return field.GetValue(obj);
            var prop = AccessTools.Property(obj.GetType(), name); return prop == null ? null : prop.GetValue(obj, null);
        }
        /// <summary>
        /// Borrows the font and button sprite from the game's video settings button, falling back
        /// to the built-in Arial font. The panel sprite is the largest image outside any
        /// Selectable, with a 1,000,000 bonus for stretched anchors.
        /// </summary>
        void FindSkin() {
            font = null; panelArt = buttonArt = null;
            var button = Member(SettingsManager._current, "_videoSettingsButton") as Component;
            if (button) {
                var b = button.GetComponent<Button>(); var img = b ? b.targetGraphic as Image : null; buttonArt = img ? img.sprite : null;
                var text = button.GetComponentInChildren<Text>(true); if (text) font = text.font;
            }
            if (!font) font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            var canvas = Member(SettingsManager._current, "_settingsMenuCanvas") as Component; float best = 0f;
            if (canvas) foreach (var image in canvas.GetComponentsInChildren<Image>(true)) if (image.sprite && !image.GetComponentInParent<Selectable>()) {
                // Example: a 64×64 sprite scores 4096, or 1,004,096 when its anchors span the
                // whole parent, since that span's sqrMagnitude of 2 exceeds 0.5.
                float score = image.sprite.rect.width * image.sprite.rect.height + ((image.rectTransform.anchorMax - image.rectTransform.anchorMin).sqrMagnitude > .5f ? 1000000f : 0f);
                if (score > best) { best = score; panelArt = image.sprite; }
            }
        }
        /// <summary>
        /// Saves the cursor and event-system state and turns off UI navigation, so arrow keys reach
        /// only Update. It then builds a screen-space canvas at sort order 330, scaled from
        /// 1280×720, holding either the action page or the plugin list.
        /// </summary>
        void Open(Player p) {
            owner = p; visible = true; priorCursor = Cursor.lockState; priorVisible = Cursor.visible;
            eventSystem = EventSystem.current;
            if (eventSystem) {
                priorNavigation = eventSystem.sendNavigationEvents; priorSelection = eventSystem.currentSelectedGameObject;
                eventSystem.sendNavigationEvents = false; eventSystem.SetSelectedGameObject(null);
            }
            // oldPad is seeded here, so a button already held when the panel opens does not count
            // as a new press.
            Cursor.lockState = CursorLockMode.None; Cursor.visible = true; oldPad = Pad(); FindSkin();
            root = new GameObject("Sybero's Modlist", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            var canvas = root.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 330;
            var scaler = root.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1280, 720); scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            // A transparent full-screen Image is a raycast target, so clicks stop at this canvas
            // instead of reaching UI drawn beneath it.
            var shield = Box(root.transform, "Input shield", 0, 0, 0, 0, null, Color.clear).rectTransform; shield.anchorMin = Vector2.zero; shield.anchorMax = Vector2.one; shield.offsetMin = shield.offsetMax = Vector2.zero;
            var image = Box(root.transform, "Modlist Panel", 0, 0, 482, 446, panelArt, panelArt ? new Color(.76f, .65f, .51f) : PanelColor);
            // Anchors and pivots the panel at the middle of the right edge, 18 units inward.
            image.rectTransform.anchorMin = image.rectTransform.anchorMax = image.rectTransform.pivot = new Vector2(1, .5f);
            image.rectTransform.anchoredPosition = new Vector2(-18, 0);
            panel = image.transform; Box(panel, "Backing", 0, 0, 458, 422, null, new Color(.09f, .068f, .048f, .88f));
            if (actionPage != null) { BuildActionPage(); return; }
            Label(panel, "Sybero's Modlist", 0, 185, 442, 34, 24, TextAnchor.MiddleCenter, Paper); Label(panel, "INSTALLED MODS", -132, 160, 180, 23, 12, TextAnchor.MiddleLeft, Gold); Label(panel, "VER.", -22, 160, 57, 23, 12, TextAnchor.MiddleLeft, Gold); Label(panel, "COMMAND", 75, 160, 122, 23, 12, TextAnchor.MiddleLeft, Gold);
            var suite = LoadedSuite(); rowIndexes.Clear();
            // Rows share 252 units, capped at 28 each. Example: 5 plugins get 28 units each, 12
            // plugins get 21.
            float rowHeight = Mathf.Min(28f, 252f / Mathf.Max(1, suite.Count));
            for (int i = 0; i < suite.Count; i++) {
                // rowIndexes lets ReturnFrom find a plugin's row by GUID when the panel reopens.
                var entry = suite[i]; string title = DisplayName(entry); rowIndexes[entry.Metadata.GUID] = i;
                float y = 136f - i * rowHeight;
                Box(panel, "Row " + i, 0, y, 442, rowHeight - 2, null, new Color(.31f, .22f, .15f, i % 2 == 0 ? .46f : .25f));
                Label(panel, title, -132, y, 174, rowHeight - 2, title.Length > 21 ? 12 : 15, TextAnchor.MiddleLeft, Color.white);
                Label(panel, entry.Metadata.Version.ToString(), -22, y, 57, rowHeight - 2, 12, TextAnchor.MiddleLeft, Color.white);
                string slash = CommandOf(entry);
                if (slash != null) { var command = Label(panel, "/" + slash, 84, y, 147, rowHeight - 2, 13, TextAnchor.MiddleLeft, Gold); command.resizeTextForBestFit = true; command.resizeTextMinSize = 10; command.resizeTextMaxSize = 13; }
                // The menu button takes column 0 and the gear column 1. A null opener leaves the
                // cell disabled, which is always the case on this plugin's own row.
                Add(i, 0, "M", 176, y, 32, Resolve(entry, false), rowHeight - 4); AddGear(i, 211, y, Resolve(entry, true), rowHeight - 4);
            }
            status = Label(panel, "", 0, -145, 442, 21, 13, TextAnchor.MiddleCenter, Paper);
            Label(panel, "WASD / D-pad: move   Enter / A: select   Esc / B: close", 0, -168, 442, 21, 12, TextAnchor.MiddleCenter, Paper);
            Add(suite.Count, 0, "Close", 0, -194, 90, Close, 24);
            selected = 0; Highlight();
            // The footer takes the row after Close, so vertical navigation reaches it last.
            MakeShortcutFooter(Id, panel, false, suite.Count + 1);
            Logger.LogInfo("Modlist opened. ATLYSS skin: " + (panelArt && buttonArt ? "native panel and buttons" : "native art partially unavailable; using fallback") + ".");
        }
        /// <summary>
        /// Wraps the opener so a click closes the panel and defers the screen through QueueScreen.
        /// A null opener stays null, which disables the cell.
        /// </summary>
        Action Resolve(BepInEx.PluginInfo info, bool settings) { var open = RawOpener(info, settings); return open == null ? null : () => QueueScreen(open); }
        /// <summary>
        /// Only a readable, non-indexed public bool instance property that returns true hides the
        /// gear. Any other shape counts as not hidden.
        /// </summary>
        static bool SettingsHidden(BepInEx.PluginInfo info) {
            var p = info.Instance.GetType().GetProperty("SyberoHideSettings", BindingFlags.Instance | BindingFlags.Public);
            return p != null && p.PropertyType == typeof(bool) && p.CanRead && p.GetIndexParameters().Length == 0 && (bool)p.GetValue(info.Instance, null);
        }
        /// <summary>
        /// Looks in order: nothing for this plugin or for hidden settings, then the
        /// ModlistApi.Entries slot (0 for menu, 1 for settings), then a public parameterless void
        /// instance method named for the column, then the fallback action page.
        /// </summary>
        Action RawOpener(BepInEx.PluginInfo info, bool settings) {
            if (info.Metadata.GUID == Id || settings && SettingsHidden(info)) return null;
            Action[] entry;
            if (ModlistApi.Entries.TryGetValue(info.Metadata.GUID, out entry) && entry[settings ? 1 : 0] != null) return entry[settings ? 1 : 0];
            var publicOpener = info.Instance.GetType().GetMethod(settings ? "OpenTordaRiaettings" : "OpenSyberoMenu", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            if (publicOpener != null && !publicOpener.ContainsGenericParameters && publicOpener.ReturnType == typeof(void)) return () => publicOpener.Invoke(info.Instance, null);
            return FallbackOpener(info, settings);
        }
        /// <summary>
        /// Every cell goes into items. Only cells with an action join routes and get a Button, so
        /// disabled cells are drawn but cannot be focused or clicked.
        /// </summary>
        void Add(int row, int col, string caption, float x, float y, float size, Action fn, float height = 24) {
            var image = Box(panel, caption + " " + row, x, y, size, height, buttonArt, Muted);
            var text = Label(image.transform, caption, 0, 0, size - 4, height, Mathf.Min(14, (int)height), TextAnchor.MiddleCenter, Dim);
            var item = new Item{Row=row, Column=col, Background=image, Label=text}; items.Add(item);
            if (fn == null) return;
            // status goes through Unity's null test because on an action page it may still point
            // to a label destroyed with an earlier panel.
            item.Enter = () => { try { fn(); } catch (Exception e) { Logger.LogWarning("Cannot open " + caption + ": " + e); if (status && visible) status.text = "This screen could not be opened."; } };
            routes.Add(item);
            var button = image.gameObject.AddComponent<Button>();
            // Transition and navigation are off, so only Highlight changes the look and only
            // Update moves focus.
            button.targetGraphic = image; button.transition = Selectable.Transition.None; button.navigation = new Navigation{mode=Navigation.Mode.None};
            // A click moves selection to the clicked cell before running it, so keyboard focus
            // follows the mouse.
            button.onClick.AddListener(() => { selected = routes.IndexOf(item); Highlight(); item.Enter(); });
        }
        static RectTransform Rect(Transform parent, string name, float x, float y, float w, float h) {
            // Anchor and pivot sit at the parent's center, so x and y are offsets from it.
            var go = new GameObject(name, typeof(RectTransform)); var r = (RectTransform)go.transform; r.SetParent(parent, false);
            r.anchorMin = r.anchorMax = r.pivot = new Vector2(.5f, .5f); r.anchoredPosition = new Vector2(x, y); r.sizeDelta = new Vector2(w, h); return r;
        }
        static Image Box(Transform parent, string name, float x, float y, float w, float h, Sprite art, Color tint) {
            // Sprites with a nonzero border are sliced, so the edges keep their size when
            // stretched.
            var image = Rect(parent, name, x, y, w, h).gameObject.AddComponent<Image>(); image.sprite = art; image.color = tint; if (art && art.border.sqrMagnitude > .01f) image.type = Image.Type.Sliced; return image;
        }
        Text Label(Transform parent, string value, float x, float y, float w, float h, int size, TextAnchor anchor, Color tint) {
            // Labels are not raycast targets, so they do not catch clicks meant for the button
            // behind them.
            var text = Rect(parent, "Label", x, y, w, h).gameObject.AddComponent<Text>(); text.font = font; text.text = value; text.fontSize = size; text.alignment = anchor; text.color = tint; text.raycastTarget = false; return text;
        }
        /// <summary>
        /// Reads the first of four controllers for which XInputGetState returns 0, and ignores the
        /// rest. Stick deflection beyond ±18000 sets bits 1, 2, 4 and 8, the same bits Update reads
        /// as up, down, left and right.
        /// </summary>
        int Pad() {
            if (xinputMissing) return 0;
            try { PadState state; for (uint i=0;i<4;i++) if (XInputGetState(i,out state)==0){int b=state.Buttons;if(state.LeftY>18000)b|=1;if(state.LeftY<-18000)b|=2;if(state.LeftX<-18000)b|=4;if(state.LeftX>18000)b|=8;return b;}}
            catch (DllNotFoundException) { xinputMissing = true; } catch (EntryPointNotFoundException) { xinputMissing = true; }
            return 0;
        }
        void PaintShortcutButtons() {
            // Walks backwards, so removing a view whose label was destroyed does not skip the next
            // one.
            for (int i = shortcutButtons.Count - 1; i >= 0; i--) {
                var button = shortcutButtons[i];
                if (!button.Label) shortcutButtons.RemoveAt(i);
                else if (button.Label.gameObject.activeInHierarchy) button.Paint();
            }
        }
        /// <summary>
        /// Also true for the whole frame in which a capture finished, because FinishCapture records
        /// that frame in quietFrame.
        /// </summary>
        internal static bool ShortcutCaptureActive { get { return instance && (instance.capturing != null || instance.quietFrame == Time.frameCount); } }
        /// <summary>
        /// Binds the config entry lazily under the key id plus ".Menu" or ".Settings", for example
        /// "tordaria.modlist.Menu", and caches it so each key is bound only once.
        /// </summary>
        Shortcut ShortcutFor(string id, bool settings) {
            string suffix = settings ? ".Settings" : ".Menu", key = id + suffix;
            Shortcut slot;
            if (!shortcuts.TryGetValue(key, out slot)) {
                slot = new Shortcut(id, settings, Config.Bind("Menu Shortcuts", key, KeyCode.None, "Keyboard shortcut. None is unbound."));
                shortcuts.Add(key, slot);
            }
            return slot;
        }
        Action ShortcutOpener(string id, bool settings) {
            // This plugin's menu shortcut opens the panel directly. Every other shortcut needs a
            // live suite plugin with an opener.
            if (id == Id && !settings) return () => Open(Player._mainPlayer);
            BepInEx.PluginInfo info;
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(id, out info) || info == null || !info.Instance || !SuiteName(info.Metadata.Name)) return null;
            return RawOpener(info, settings);
        }
        /// <summary>
        /// TickShortcuts only checks slots that already exist, so creating them at startup lets
        /// saved bindings work before any footer has been built.
        /// </summary>
        void DiscoverShortcuts() {
            ShortcutFor(Id, false);
            foreach (var info in LoadedSuite()) {
                string guid = info.Metadata.GUID;
                if (guid == Id) continue;
                if (RawOpener(info, false) != null) ShortcutFor(guid, false);
                if (RawOpener(info, true) != null) ShortcutFor(guid, true);
            }
        }
        /// <summary>
        /// Lets other pages use the same panel art and tint. With footer set, the panel grows from
        /// 446 to 494 units tall and the backing to 470, so the shortcut row at y -222 fits within
        /// the 247-unit half height.
        /// </summary>
        internal static void StylePage(Transform panel, bool footer) {
            if (!instance || !panel) return;
            var image = panel.GetComponent<Image>(); if (!image) return;
            var art = instance.SettingsPanelArt(); if (art) { image.sprite = art; image.type = art.border.sqrMagnitude > .01f ? Image.Type.Sliced : Image.Type.Simple; }
            image.color = image.sprite ? new Color(.76f,.65f,.51f) : PanelColor;
            if (!footer) return;
            var rect = image.rectTransform; rect.sizeDelta = new Vector2(482, 494);
            var backing = panel.Find("Backing") as RectTransform; if (backing) backing.sizeDelta = new Vector2(458, 470);
        }
        /// <summary>
        /// First picks the sprite of the largest image whose on-screen rect area exceeds 80000; a
        /// 400×200 image falls just short. If none qualifies, it falls back to FindSkin's scoring.
        /// </summary>
        Sprite SettingsPanelArt() {
            var manager = SettingsManager._current;
            if (!manager) return null;
            var field = AccessTools.Field(manager.GetType(), "_settingsMenuCanvas");
            var canvas = field == null ? null : field.GetValue(manager) as Component;
            if (!canvas) return null;
            Sprite best = null; float bestScore = 0f;
            // The settings page has a broad native panel plus narrow option rows.
            // Prefer that full-page panel over the first small editor image.
            foreach (var image in canvas.GetComponentsInChildren<Image>(true)) {
                float width = image.rectTransform.rect.width, height = image.rectTransform.rect.height, score = width * height;
                if (image.sprite && score > 80000f && score > bestScore) { best = image.sprite; bestScore = score; }
            }
            if (best) return best;
            foreach (var image in canvas.GetComponentsInChildren<Image>(true)) {
                if (!image.sprite || image.GetComponentInParent<Selectable>()) continue;
                var rect = image.rectTransform;
                float score = image.sprite.rect.width * image.sprite.rect.height + ((rect.anchorMax - rect.anchorMin).sqrMagnitude > .5f ? 1000000f : 0f);
                if (score > bestScore) { best = image.sprite; bestScore = score; }
            }
            return best;
        }
        internal static Action ConnectPageShortcut(string id, bool settings, Text label, bool unbind) {
            // With no instance or no label, it returns a no-op, so callers can always invoke the
            // result.
            return instance && label ? instance.ConnectShortcut(id, settings, label, unbind) : delegate { };
        }
        /// <summary>
        /// Creates a view that keeps the button enabled or disabled. The unbind action clears the
        /// key, ends a capture on the same slot, refreshes every caption and saves. The bind action
        /// registers label as a caption and starts capture, unless a capture or press is already in
        /// progress.
        /// </summary>
        Action ConnectShortcut(string id, bool settings, Text label, bool unbind) {
            Shortcut slot = ShortcutFor(id, settings);
            var shortcutButton = new ShortcutButtonView(slot, label, unbind);
            shortcutButtons.Add(shortcutButton); shortcutButton.Paint();
            if (unbind) {
                label.text = "Unbind";
                return () => { if (slot.Binding.Value == KeyCode.None) return; if (capturing == slot) FinishCapture(); slot.Binding.Value = KeyCode.None; RefreshCaptions(slot); PaintShortcutButtons(); Config.Save(); };
            }
            slot.Captions.RemoveAll(t => !t); slot.Captions.Add(label); label.text = ShortcutCaption("Shortcut", slot);
            // bindFrame makes TickShortcuts ignore keys during the frame of the click that started
            // the capture.
            return () => { if (capturing != null || firing != null) return; capturing = slot; bindingCaption = label; bindFrame = Time.frameCount; label.text = "Press a key | Esc: cancel"; };
        }
        /// <summary>
        /// bind and clear are declared before Add because the buttons need actions now, while the
        /// labels they connect to exist only after Add. The closures read the variables once they
        /// are assigned.
        /// </summary>
        void MakeShortcutFooter(string id, Transform parent, bool settings, int row) {
            StylePage(parent, true);
            Action bind = null, clear = null;
            Add(row, 0, "Shortcut", -82, -222, 238, () => bind(), 24);
            bind = ConnectShortcut(id, settings, items[items.Count - 1].Label, false);
            Add(row, 1, "Unbind", 115, -222, 136, () => clear(), 24);
            clear = ConnectShortcut(id, settings, items[items.Count - 1].Label, true);
            Highlight(); PaintShortcutButtons();
        }
        static void RefreshCaptions(Shortcut slot) { slot.Captions.RemoveAll(t => !t); foreach (var caption in slot.Captions) caption.text = ShortcutCaption("Shortcut", slot); }
        static string ShortcutCaption(string title, Shortcut key) { return title + ": " + (key == null ? "Not available" : key.Binding.Value == KeyCode.None ? "Unbound" : key.Binding.Value.ToString()); }
        /// <summary>
        /// Setting quietFrame and starting the release window stop the key that ended the capture
        /// from reaching gameplay or opening a shortcut.
        /// </summary>
        void FinishCapture() { var slot = capturing; bindingCaption = null; capturing = null; quietFrame = Time.frameCount; RefreshCaptions(slot); PaintShortcutButtons(); BeginRelease(); }
        static readonly KeyCode[] Keys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
        /// <summary>
        /// Besides None, Escape (cancel), both Enter keys and BackQuote, every value from Mouse0 up
        /// is excluded, which covers mouse and joystick codes in KeyCode order.
        /// </summary>
        static bool Bindable(KeyCode key) { return key != KeyCode.None && key != KeyCode.Escape && key != KeyCode.Return && key != KeyCode.KeypadEnter && key != KeyCode.BackQuote && key < KeyCode.Mouse0; }
        /// <summary>
        /// Returns true when it takes the frame, in which case Update does nothing else.
        /// </summary>
        bool TickShortcuts() {
            var p = Player._mainPlayer;
            // An origin set by a shortcut or command expires after its 2 or 3 second window,
            // unless the child has reported itself open.
            if (actionPage == null && shortcutOrigin != null && !childInputs.Contains(shortcutOrigin) && Time.unscaledTime > shortcutOriginUntil) shortcutOrigin = null;
            if (capturing != null) {
                // Capture is cancelled by a held back input, a destroyed caption, or the player no
                // longer being ready.
                if (!bindingCaption || !Ready(p) || BackHeld(Pad())) { FinishCapture(); return true; }
                if (Time.frameCount <= bindFrame) return true;
                if (Input.anyKeyDown) foreach (var key in Keys) if (Bindable(key) && Input.GetKeyDown(key)) {
                    bool taken = false;
                    // A key counts as taken only by another slot whose opener is currently
                    // available, so bindings of missing plugins do not block it.
                    foreach (var pair in shortcuts) if (pair.Value != capturing && pair.Value.Binding.Value == key && ShortcutOpener(pair.Value.Id, pair.Value.Settings) != null) { taken = true; break; }
                    if (taken) { bindingCaption.text = "Already bound. Try another key."; return true; }
                    capturing.Binding.Value = key; Config.Save(); FinishCapture(); return true;
                }
                return true;
            }
            // Shortcuts are off while typing, in the game's UI, with this panel or a child open,
            // with a screen queued, or while holding an object. Any half-finished press is
            // dropped.
            if (!Ready(p) || !Application.isFocused || p._inChat || p._inUI || visible || pendingScreen != null || childInputs.Count != 0 || MoveApi.HoldingObject || ChatBehaviour._current && ChatBehaviour._current._focusedInChat) { firing = null; return false; }
            // Open only after releasing a completed press.
            if (firing != null) {
                // Waiting for release keeps the shortcut key from passing into the screen it
                // opens.
                if (Input.GetKey(firing.Binding.Value)) return true;
                Shortcut slot = firing; firing = null;
                var open = ShortcutOpener(slot.Id, slot.Settings);
                if (open == null) { BeginRelease(); return true; }
                // The panel's own shortcut records no origin; other shortcuts do for 2 seconds, so
                // closing the child does not reopen the panel.
                shortcutOrigin = slot.Id == Id && !slot.Settings ? null : slot.Id; shortcutOriginUntil = Time.unscaledTime + 2f;
                try { open(); } catch (Exception e) { shortcutOrigin = null; Logger.LogWarning("Could not open shortcut: " + e); }
                return true;
            }
            // The first matching slot in dictionary order wins if several share a key.
            if (Input.anyKeyDown) foreach (var pair in shortcuts) {
                KeyCode key = pair.Value.Binding.Value;
                if (Bindable(key) && Input.GetKeyDown(key) && ShortcutOpener(pair.Value.Id, pair.Value.Settings) != null) { firing = pair.Value; return true; }
            }
            return false;
        }
        /// <summary>
        /// This plugin always has "modlist". Others need a public, readable, non-indexed string
        /// property holding 1 to 24 lowercase ASCII letters. Example: "mymod" passes; "my-mod" and
        /// "MyMod" give no command.
        /// </summary>
        static string CommandOf(BepInEx.PluginInfo info) {
            if (info.Metadata.GUID == Id) return "modlist";
            var p = info.Instance.GetType().GetProperty("SyberoCommand", BindingFlags.Instance | BindingFlags.Public);
            if (p == null || p.PropertyType != typeof(string) || !p.CanRead || p.GetIndexParameters().Length != 0) return null;
            var value = p.GetValue(info.Instance, null) as string;
            if (string.IsNullOrEmpty(value) || value.Length > 24) return null;
            foreach (char c in value) if (c < 'a' || c > 'z') return null;
            return value;
        }
        void RegisterMenuCommands() {
            foreach (var info in BepInEx.Bootstrap.Chainloader.PluginInfos.Values) {
                if (info == null || !info.Instance || info.Metadata.GUID == Id || !SuiteName(info.Metadata.Name)) continue;
                // registeredCommands ignores case, so a second plugin with the same command is
                // skipped rather than registered twice.
                string command = CommandOf(info); if (command == null || !registeredCommands.Add(command)) continue;
                try { CommandProvider.Root.RegisterCommand(command, "Open " + DisplayName(info) + " or its settings.", (caller, args) => RouteCommand(caller, args, info, command), new CommandOptions(ChatCommandType.AtlyssCommand)); }
                catch (Exception e) { Logger.LogWarning("Could not register /" + command + ": " + e.Message); }
            }
        }
        /// <summary>
        /// Ignores callers other than the local player, and ignores everything while a child menu
        /// is open. Only no arguments or the single word "settings" are accepted. The opener is
        /// queued with a 0.15 second delay and a 4 second expiry.
        /// </summary>
        bool RouteCommand(Caller c, string[] args, BepInEx.PluginInfo info, string command) {
            var p = Player._mainPlayer;
            if (!Ready(p) || c.player && c.player != p) return true;
            bool settings = args.Length == 1 && string.Equals(args[0], "settings", StringComparison.OrdinalIgnoreCase);
            if (args.Length != 0 && !settings) { AtlyssCommandLib.API.Utils.NotifyCaller(c, "Use /" + command + " or /" + command + " settings.", Color.white); return true; }
            if (childInputs.Count != 0) return true;
            var opener = RawOpener(info, settings); if (opener == null) return true;
            if (visible) Close();
            // The 3-second origin makes ReturnFrom from this screen end quietly rather than reopen
            // the panel.
            shortcutOrigin = info.Metadata.GUID; shortcutOriginUntil = Time.unscaledTime + 3f;
            pendingOwner = p; screenDue = Time.unscaledTime + .15f; screenExpiry = Time.unscaledTime + 4f; pendingScreen = opener;
            return true;
        }
        /// <summary>
        /// Offered only to plugins with a valid command. It sets actionPage, which makes Open build
        /// that plugin's action page.
        /// </summary>
        Action FallbackOpener(BepInEx.PluginInfo info, bool settings) {
            if (CommandOf(info) == null) return null;
            return () => { actionPage = info; actionSettings = settings; Open(Player._mainPlayer); };
        }
        /// <summary>
        /// The id and mode are read before Close, because Close clears actionPage. ReturnFrom then
        /// reopens the list focused on that plugin's row.
        /// </summary>
        void BackFromActionPage() { if (actionPage == null) { Close(); return; } string id = actionPage.Metadata.GUID; bool settings = actionSettings; Close(); ReturnFrom(id, settings); }
        /// <summary>
        /// Requires a public instance method taking one bool. A missing method or a result of
        /// another type gives null.
        /// </summary>
        KeyValuePair<string, Action>[] ActionsFor(BepInEx.PluginInfo info, bool settings) {
            var method = info.Instance.GetType().GetMethod("SyberoActions", BindingFlags.Instance | BindingFlags.Public, null, new[]{typeof(bool)}, null);
            return method == null ? null : method.Invoke(info.Instance, new object[]{settings}) as KeyValuePair<string, Action>[];
        }
        void BuildActionPage() {
            var info = actionPage; bool settings = actionSettings;
            var actions = ActionsFor(info, settings);
            // At most 8 action rows, spaced 35 units down from y 131, so the last sits at -114
            // above Back at -175.
            actionRows = actions == null ? 0 : Math.Min(actions.Length, 8);
            Label(panel, DisplayName(info) + (settings ? " Settings" : ""), 0, 185, 442, 34, 22, TextAnchor.MiddleCenter, Paper);
            if (actionRows == 0) Label(panel, settings ? "No additional options. Shortcuts are below." : "Use Settings for this mod's options.", 0, 35, 405, 45, 15, TextAnchor.MiddleCenter, Paper);
            for (int i = 0; i < actionRows; i++) {
                int key = i;
                // Actions are fetched again by index on every click, so the cell runs nothing if
                // the plugin's list has shrunk. Captions are then refreshed.
                Add(i, 0, actions[i].Key, 0, 131 - i * 35, 362, () => { var current = ActionsFor(info, settings); if (current != null && key < current.Length && current[key].Value != null) current[key].Value(); RefreshActionPage(); }, 30);
            }
            Add(actionRows, 0, "Back", 0, -175, 110, BackFromActionPage, 24);
            selected = 0; Highlight(); MakeShortcutFooter(info.Metadata.GUID, panel, settings, actionRows + 1);
        }
        /// <summary>
        /// Updates only captions; the number of rows stays as built.
        /// </summary>
        void RefreshActionPage() {
            if (actionPage == null) return;
            var actions = ActionsFor(actionPage, actionSettings); if (actions == null) return;
            foreach (var item in items) if (item.Row < actionRows && item.Row < actions.Length) item.Label.text = actions[item.Row].Key;
        }
        /// <summary>
        /// An empty-caption cell in column 1, with a gear glyph drawn over it that is dimmed when
        /// fn is null.
        /// </summary>
        void AddGear(int row, float x, float y, Action fn, float height) {
            Add(row, 1, "", x, y, 35, fn, height);
            var parent = items[items.Count - 1].Background.transform;
            var gear = Label(parent, "⚙", 0, 0, 30, height, 17, TextAnchor.MiddleCenter, fn == null ? Dim : Paper);
            if (!symbolFont) symbolFont = Font.CreateDynamicFontFromOSFont("Segoe UI Symbol", 18);
            if (symbolFont) gear.font = symbolFont;
        }
        /// <summary>
        /// Rebuilt by every Open of the list and read by ReturnFrom.
        /// </summary>
        readonly Dictionary<string, int> rowIndexes = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Ids of child menus currently open. Any entry blocks gameplay, shortcuts and routed
        /// commands.
        /// </summary>
        readonly HashSet<string> childInputs = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// items holds every cell drawn; routes holds only the focusable ones, in the order added.
        /// </summary>
        readonly List<Item> items = new List<Item>(), routes = new List<Item>();
        class Shortcut {
            internal readonly string Id; internal readonly bool Settings; internal readonly ConfigEntry<KeyCode> Binding; internal readonly List<Text> Captions = new List<Text>();
            internal Shortcut(string id, bool settings, ConfigEntry<KeyCode> binding) { Id = id; Settings = settings; Binding = binding; }
        }
        class ShortcutButtonView {
            internal readonly Shortcut Slot; internal readonly Text Label; internal readonly Image Background; internal readonly Button Button; internal readonly bool Unbind;
            internal ShortcutButtonView(Shortcut slot, Text label, bool unbind) { Slot = slot; Label = label; Unbind = unbind; var parent = label.transform.parent; Background = parent ? parent.GetComponent<Image>() : null; Button = parent ? parent.GetComponent<Button>() : null; }
            internal void Paint() {
                // An Unbind button is enabled only while a key is bound. Shortcut buttons are
                // always enabled.
                bool active = !Unbind || Slot.Binding.Value != KeyCode.None;
                if (Button && Button.interactable != active) Button.interactable = active;
                if (!active) { if (Background) Background.color = Muted; Label.color = Dim; return; }
                // Colors are restored only if they still show the disabled state, so Highlight's
                // focus colors are not overwritten.
                if (Background && Background.color == Muted) Background.color = Brown;
                if (Label.color == Dim) Label.color = Paper;
            }
        }
        readonly List<ShortcutButtonView> shortcutButtons = new List<ShortcutButtonView>();
        readonly Dictionary<string, Shortcut> shortcuts = new Dictionary<string, Shortcut>(StringComparer.Ordinal);
        /// <summary>
        /// Starting at -1 means no frame matches before the first capture.
        /// </summary>
        int bindFrame = -1, quietFrame = -1;
        readonly HashSet<string> registeredCommands = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Sequential layout mirrors XInput's state structure: packet number, button mask, two
        /// triggers, then four stick axes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)] struct PadState { internal uint Packet; internal ushort Buttons; internal byte LeftTrigger, RightTrigger; internal short LeftX, LeftY, RightX, RightY; }
    }
}
