/*
 * Wraps the ConditionalConfigSync calls behind methods that are never inlined, with the sync
 * object held as a plain object, so the ConfigSync type is only touched when one of these methods
 * actually runs.
 */
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using ConditionalConfigSync;

namespace DvergrAutomationJatifyPatch
{
    internal static class ConfigSyncCompat
    {
        /// <summary>
        /// Holds the ConfigSync made by Initialize; it stays null until then.
        /// </summary>
        static object configSync;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize(string guid, string name, string version)
        {
            ConfigSync sync = new ConfigSync(guid);
            sync.DisplayName = name;
            sync.CurrentVersion = version;
            sync.MinimumRequiredVersion = version;
            sync.ModRequired = true;
            configSync = sync;
        }

        /// <summary>
        /// Initialize must run first, or the cast yields null and this call throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddLockingConfigEntry(ConfigEntry<bool> entry)
        {
            ((ConfigSync)configSync).AddLockingConfigEntry(entry);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddConfigEntry<T>(ConfigEntry<T> entry)
        {
            ((ConfigSync)configSync).AddConfigEntry(entry);
        }
    }
}
