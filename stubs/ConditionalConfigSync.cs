/*
 * Stand-in for ConditionalConfigSync, the optional mod that syncs a mod's settings from a server
 * to its clients. There is no server here: a ConfigSync keeps what it is given, its locking entry
 * and its synced entries, and ConfigSync.All lists every one made.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;

namespace ConditionalConfigSync {
    public enum ModRequirementMode { Always, IfOnServer }

    public class ConfigSync {
        public static readonly List<ConfigSync> All = new();

        public ConfigSync(string name) {
            Name = name;
            All.Add(this);
        }

        public string Name { get; }
        public string DisplayName { get; set; }
        public string CurrentVersion { get; set; }
        public string MinimumRequiredVersion { get; set; }
        public bool ModRequired { get; set; }
        public ModRequirementMode ModRequirementMode { get; set; }
        public ConfigEntryBase LockingEntry { get; private set; }
        public List<ConfigEntryBase> SyncedEntries { get; } = new();

        public void AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) { LockingEntry = lockingConfig; }
        public void AddConfigEntry<T>(ConfigEntry<T> configEntry) { SyncedEntries.Add(configEntry); }
    }

    [BepInPlugin("_shudnal.ConditionalConfigSync", "Conditional Config Sync", "1.0.0")]
    public class Plugin : BaseUnityPlugin { }
}
