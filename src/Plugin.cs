/*
 * Binds this mod's settings once at load, then, only when both Jatify UI and Dverger Automation
 * are loaded, wires up each feature against them. ConditionalConfigSync is optional: Awake checks
 * for it first, and every call into it goes through ConfigSyncCompat. Each feature's Setup returns
 * false when it can't find what it needs in the other mods, which is logged as a warning and
 * leaves only that feature inert. The settings live in static ConfigEntry fields that the feature
 * classes read while running, so the bindings must all exist before any Setup call.
 */
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using ConditionalConfigSync;
using HarmonyLib;

namespace DvergrAutomationJatifyPatch {
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(JatifyGuid, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(AutomationGuid, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(ConfigSyncGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class DvergrAutomationJatifyPatchPlugin : BaseUnityPlugin {
        public const string Guid = "com.drabevex.dvergrautomationjatifypatch";
        public const string Name = "Dvergr Automation Jatify Patch";
        public const string Version = "1.0.4";

        internal const string JatifyGuid = "jatify.ui";
        internal const string AutomationGuid = "MidngightsFX.DvergerAutomation";
        internal const string ConfigSyncGuid = "_shudnal.ConditionalConfigSync";

        internal static ManualLogSource Log;

        internal static bool ConfigSyncAvailable;

        internal static ConfigEntry<bool> ConfigLocked;

        internal static ConfigEntry<bool> TurnOffJatifyChests;
        internal static ConfigEntry<bool> StorageCounts;
        internal static ConfigEntry<bool> MoveDepositButton;
        internal static ConfigEntry<bool> StyleButtons;
        internal static ConfigEntry<bool> StyleStorageSwitch;
        internal static ConfigEntry<bool> HideInventoryButtons;

        private void Awake() {
            Log = Logger;
            // The soft dependency attributes make BepInEx load ConditionalConfigSync ahead of this
            // plugin when it is installed, so this lookup already sees it.
            ConfigSyncAvailable = Chainloader.PluginInfos.ContainsKey(ConfigSyncGuid);
            // The sync has to exist before any config entry is registered with it.
            if (ConfigSyncAvailable) ConfigSyncCompat.Initialize(Guid, Name, Version);

            // Bound directly rather than through BindShared, because it is registered below as the
            // locking entry instead of as an ordinary synced one.
            ConfigLocked = Config.Bind("General", "Lock Configuration", true,
                "If on, the configuration is locked and can be changed by server admins only. " +
                "Requires ConditionalConfigSync.");
            if (ConfigSyncAvailable) ConfigSyncCompat.AddLockingConfigEntry(ConfigLocked);
            // Only this entry goes through BindShared. The Jatify UI section below uses plain
            // Config.Bind, so those settings stay per client and are never synced.
            TurnOffJatifyChests = BindShared("Chests", "TurnOffJatifyChests", true, new ConfigDescription(
                "Keeps Jatify UI's CraftFromChests and BuildFromChests switched off, so only Dverger Automation " +
                "takes materials from storage. With both on, a craft could take its materials twice. Turning this " +
                "off doesn't switch Jatify's settings back on; do that in Jatify's own config."));

            StorageCounts = Config.Bind("Jatify UI", "StorageCounts", true,
                "Count what the AutoSorter's linked chests and Hoppers hold in Jatify's recipe requirements, " +
                "so a recipe you can make from storage shows as ready instead of missing materials.");
            MoveDepositButton = Config.Bind("Jatify UI", "MoveDepositButton", true,
                "Put the AutoSorter's and the Hopper's deposit button right under their [C] button.");
            StyleButtons = Config.Bind("Jatify UI", "StyleButtons", true,
                "Give the deposit and [C] buttons Jatify's look.");
            StyleStorageSwitch = Config.Bind("Jatify UI", "StyleStorageSwitch", true,
                "Show Dverger Automation's craft-from-storage switch as a Jatify button beside Repair, " +
                "and hide the wooden plate it leaves behind the Craft tab.");
            HideInventoryButtons = Config.Bind("Jatify UI", "HideRestockAndMerge", true,
                "Hide the Restock and Merge buttons at the top of Jatify's inventory, since Dverger Automation " +
                "handles your storage. Their hotkeys still work. Takes effect the next time the inventory is " +
                "built, usually after relogging.");

            // Returns here when either mod is missing, after every entry is bound, so the settings
            // still appear in the config file but nothing is patched or attached.
            bool jatify = Chainloader.PluginInfos.ContainsKey(JatifyGuid);
            bool automation = Chainloader.PluginInfos.ContainsKey(AutomationGuid);
            if (!jatify || !automation) return;
            Harmony harmony = new Harmony(Guid);
            // Needs no Harmony patch, since it only hooks the other mod's setting events.
            if (!JatifyChests.Setup()) Log.LogWarning("Jatify UI's chest settings have changed; TurnOffJatifyChests can't work.");
            // Reading Ready runs JatifyKit's one-time reflection lookup now. The result is cached,
            // so later callers get the same answer.
            if (!JatifyKit.Ready) Log.LogWarning("Jatify UI has changed; the deposit buttons keep their own look.");
            if (!StorageCount.Setup(harmony)) Log.LogWarning("Jatify UI or Dverger Automation has changed; StorageCounts is turned off.");
            if (!InventoryButtons.Setup(harmony)) Log.LogWarning("Jatify UI has changed; the Restock and Merge buttons can't be hidden.");
            // Both components are attached to the plugin's own game object and live as long as it
            // does.
            gameObject.AddComponent<DepositButtons>();
            gameObject.AddComponent<StorageSwitch>();
        }

        // Everything this mod syncs is declared the same way everywhere here, so a setting is
        // synced or it isn't, not both.
        private ConfigEntry<T> BindShared<T>(string section, string key, T value, ConfigDescription description) {
            ConfigEntry<T> entry = Config.Bind(section, key, value, description);
            // Without ConditionalConfigSync the entry stays an ordinary local setting with the
            // same section and key.
            if (ConfigSyncAvailable) ConfigSyncCompat.AddConfigEntry(entry);
            return entry;
        }
    }

    // Kept apart from the plugin class on purpose: it names types from the optional
    // ConditionalConfigSync assembly, so nothing in here is called unless that assembly is
    // confirmed present.
    internal static class ConfigSyncCompat {
        /// <summary>
        /// Typed as object so that the field itself never names ConfigSync. Each method below casts
        /// it back.
        /// </summary>
        private static object configSync;

        /// <summary>
        /// NoInlining keeps the ConfigSync references inside this body, so the JIT resolves them
        /// only when the method is actually called, not when Awake is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize(string guid, string name, string version) {
            // Must run once before either add method, because they cast this field and call into
            // it. Left null, those calls would throw a NullReferenceException.
            configSync = new ConfigSync(guid) { DisplayName = name, CurrentVersion = version, MinimumRequiredVersion = version, ModRequired = false, ModRequirementMode = ModRequirementMode.IfOnServer };
        }

        /// <summary>
        /// Registers the entry that decides whether the synced settings are locked for non-admins.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddLockingConfigEntry(ConfigEntry<bool> entry) {
            ((ConfigSync)configSync).AddLockingConfigEntry(entry);
        }

        /// <summary>
        /// Generic so that BindShared can pass entries of any value type straight through.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddConfigEntry<T>(ConfigEntry<T> entry) {
            ((ConfigSync)configSync).AddConfigEntry(entry);
        }
    }
}
