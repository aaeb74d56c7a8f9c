/*
 * Stand-in for the chat command library: a registry of chat commands by name (ignoring case), and
 * the library's plug-in, which runs a registered command for a chat line "/name args…" that a
 * player sends, with a Caller for that player, in place of sending the line as chat.
 */
using System;
using System.Collections.Generic;
using AtlyssCommandLib.API;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace AtlyssCommandLib.API {
    public enum ChatCommandType { AtlyssCommand }

    public sealed class CommandOptions {
        public CommandOptions(ChatCommandType type) { }
    }

    public sealed class Caller {
        public Player player;
    }

    public sealed class CommandProvider {
        /// <summary>Starts empty each time the library's plug-in loads.</summary>
        public static CommandProvider Root { get; internal set; } = new();
        readonly Dictionary<string, Func<Caller, string[], bool>> commands = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>A name that is already taken throws.</summary>
        public void RegisterCommand(string name, string description, Func<Caller, string[], bool> callback, CommandOptions options) {
            if (commands.ContainsKey(name)) throw new InvalidOperationException("The command /" + name + " is already registered.");
            commands.Add(name, callback);
        }

        /// <summary>Runs the command a "/name args…" line names; false when it names none.</summary>
        internal bool Run(Caller caller, string line) {
            var words = line.Substring(1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !commands.TryGetValue(words[0], out var callback)) return false;
            callback(caller, words[1..]);
            return true;
        }
    }

    public static class Utils {
        /// <summary>Puts the text into the caller's chat.</summary>
        public static void NotifyCaller(Caller caller, string message, Color color) {
            if (caller.player && caller.player._chatBehaviour) caller.player._chatBehaviour.Init_GameLogicMessage(message);
            else Debug.Log(message);
        }
    }
}

namespace AtlyssCommandLib {
    [BepInPlugin("Soggy_Pancake.CommandLib", "CommandLib", "1.0.0")]
    public sealed class CommandLibPlugin : BaseUnityPlugin {
        Harmony harmony;
        void Awake() {
            CommandProvider.Root = new CommandProvider();
            harmony = new Harmony("Soggy_Pancake.CommandLib");
            harmony.Patch(AccessTools.Method(typeof(ChatBehaviour), nameof(ChatBehaviour.Send_ChatMessage)), prefix: new HarmonyMethod(typeof(CommandLibPlugin), nameof(RunCommand)));
        }
        void OnDestroy() => harmony.UnpatchSelf();
        /// <summary>A line that runs a command is not sent as chat.</summary>
        static bool RunCommand(ChatBehaviour __instance, string message) =>
            message == null || !message.StartsWith("/") || !CommandProvider.Root.Run(new Caller { player = __instance.GetComponent<Player>() }, message);
    }
}
