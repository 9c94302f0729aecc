/*
 * Stand-in for BepInEx, the mod loader that loads the plug-in into the game: the plug-in
 * attributes, BaseUnityPlugin with its Logger and Config, config files read and written the way
 * BepInEx writes them, and Chainloader.Start, which loads the given plug-ins in the order given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>
        /// This stub drops the dependency and its flags. BepInEx keeps them, loads dependencies
        /// first, and skips a plug-in whose hard dependency is missing.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public static class Paths {
        public static string ConfigPath { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour {
        protected BaseUnityPlugin() {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), metadata);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap {
    public class PluginInfo {
        public BepInPlugin Metadata;
        public BaseUnityPlugin Instance;
    }

    public static class Chainloader {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

        // Each plug-in is registered under its GUID, then made on a game object of its own, which
        // runs its Awake.
        public static void Start(string configPath, params Type[] plugins) {
            Paths.ConfigPath = configPath;
            Directory.CreateDirectory(configPath);
            PluginInfos.Clear();
            // This stub makes the plug-ins passed in, in that order. BepInEx finds them in its
            // plugins folder and orders them by dependency.
            foreach (Type type in plugins) {
                PluginInfo info = new PluginInfo { Metadata = type.GetCustomAttribute<BepInPlugin>() };
                PluginInfos[info.Metadata.GUID] = info;
                info.Instance = (BaseUnityPlugin)new GameObject(info.Metadata.Name).AddComponent(type);
            }
        }
    }
}

namespace BepInEx.Logging {
    public class ManualLogSource {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        void Log(string level, object data) { Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}"); }
    }
}

namespace BepInEx.Configuration {
    public class ConfigDescription {
        public ConfigDescription(string description) { Description = description; }
        public string Description { get; }
    }

    public abstract class ConfigEntryBase {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        internal abstract string Text(bool defaultValue);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase {
        readonly ConfigFile file;
        readonly T defaultValue;
        T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T value, T defaultValue, ConfigDescription description) {
            this.file = file;
            Section = section;
            Key = key;
            this.value = value;
            this.defaultValue = defaultValue;
            Description = description;
        }

        public event EventHandler SettingChanged;

        // A change is saved to the file, then announced.
        public T Value {
            get => value;
            set {
                if (Equals(this.value, value)) return;
                this.value = value;
                file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This stub writes a bool as True or False, where BepInEx writes true or false.
        /// </summary>
        internal override string Text(bool defaultValue) => TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(defaultValue ? this.defaultValue : value);
    }

    public class ConfigFile {
        readonly string path;
        readonly BepInPlugin owner;
        readonly Dictionary<(string, string), string> written = new();
        readonly List<ConfigEntryBase> entries = new();

        public ConfigFile(string path, BepInPlugin owner) {
            this.path = path;
            this.owner = owner;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(line => line.Trim())) {
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.IndexOf('=') is int equals and > 0) written[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));

        // A value already written in the file wins over the default; one that can't be read is
        // replaced by the default, as BepInEx does.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description) {
            T value = defaultValue;
            try {
                if (written.TryGetValue((section, key), out string text)) value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            } catch (Exception) { }
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, value, defaultValue, description);
            // Binding the same key twice adds a second entry here, while BepInEx returns the entry
            // already bound.
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// This stub drops lines whose key was never bound when it saves, while BepInEx writes them
        /// back.
        /// </summary>
        internal void Save() {
            using StreamWriter writer = new StreamWriter(path);
            writer.WriteLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}");
            writer.WriteLine($"## Plugin GUID: {owner.GUID}");
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(entry => entry.Section)) {
                writer.WriteLine($"\n[{section.Key}]");
                foreach (ConfigEntryBase entry in section) {
                    writer.WriteLine($"\n## {entry.Description.Description}");
                    writer.WriteLine($"# Default value: {entry.Text(true)}");
                    writer.WriteLine($"{entry.Key} = {entry.Text(false)}");
                }
            }
        }
    }
}
