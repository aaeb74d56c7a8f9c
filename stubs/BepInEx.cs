/*
 * Stand-in for the BepInEx mod loader: plug-in attributes and base class, the chain loader's
 * PluginInfos, a config file kept at Paths.ConfigPath/<GUID>.cfg, and a log source that prints as
 * the loader's console does. Host control: Chainloader.Load, the loader's part of loading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public sealed class PluginInfo {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public static class Paths {
        public static string ConfigPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
    }

    /// <summary>Config and Logger are ready before Awake, named from the plug-in's attribute.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin() {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
            Logger = new ManualLogSource(metadata.Name);
        }
    }
}

namespace BepInEx.Bootstrap {
    public static class Chainloader {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
        /// <summary>
        /// Creates the loader's object and adds each plug-in type to it in the order given,
        /// recording its PluginInfo first and its instance once Awake has run.
        /// </summary>
        public static void Load(params Type[] plugins) {
            PluginInfos.Clear();
            var manager = new GameObject("BepInEx_Manager");
            foreach (var type in plugins) {
                var info = new PluginInfo { Metadata = type.GetCustomAttribute<BepInPlugin>() };
                PluginInfos[info.Metadata.GUID] = info;
                info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            }
        }
    }
}

namespace BepInEx.Configuration {
    public sealed class ConfigEntry<T> {
        public T Value { get; set; }
        internal ConfigEntry(T value) { Value = value; }
    }

    /// <summary>
    /// Reads the saved values when created and hands them to Bind; Save writes every value,
    /// including saved ones that nothing has bound this time.
    /// </summary>
    public sealed class ConfigFile {
        readonly string path;
        readonly SortedDictionary<string, SortedDictionary<string, string>> saved = new(StringComparer.Ordinal);
        /// <summary>Each bound entry, how to write its value, and its description.</summary>
        readonly Dictionary<(string, string), (object entry, Func<string> value, string description)> bound = new();

        public ConfigFile(string path) {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path)) {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains('=')) {
                    int split = line.IndexOf('=');
                    Section(section)[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
        }
        SortedDictionary<string, string> Section(string name) {
            if (!saved.TryGetValue(name, out var keys)) saved[name] = keys = new SortedDictionary<string, string>(StringComparer.Ordinal);
            return keys;
        }
        /// <summary>Binding a key again gives the same entry.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
            if (bound.TryGetValue((section, key), out var known)) return (ConfigEntry<T>)known.entry;
            var entry = new ConfigEntry<T>(defaultValue);
            if (Section(section).TryGetValue(key, out var text)) {
                try { entry.Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException) { }
            }
            bound[(section, key)] = (entry, () => Convert.ToString(entry.Value, CultureInfo.InvariantCulture), description);
            return entry;
        }
        public void Save() {
            foreach (var pair in bound) Section(pair.Key.Item1)[pair.Key.Item2] = pair.Value.value();
            var lines = new List<string>();
            foreach (var section in saved) {
                lines.Add("[" + section.Key + "]");
                foreach (var key in section.Value) {
                    if (bound.TryGetValue((section.Key, key.Key), out var known)) lines.Add("## " + known.description);
                    lines.Add(key.Key + " = " + key.Value);
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }
}

namespace BepInEx.Logging {
    public sealed class ManualLogSource {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        void Log(string level, object data) => Console.WriteLine("[" + level + ":" + SourceName + "] " + data);
        public void LogDebug(object data) => Log("Debug", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}
