/*
 * Keeps Jatify UI's two chest settings switched off while TurnOffJatifyChests is on. It finds them
 * by reflection and re-applies the rule whenever any of the three entries changes. StorageCount
 * reads JatifyCounts so it does not add storage on top of Jatify's own chest count.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;

namespace DvergrAutomationJatifyPatch {
    // Jatify UI's CraftFromChests and BuildFromChests let it take materials from nearby chests,
    // which Dverger Automation already does, so a craft could take its materials twice. This
    // keeps them switched off. Reflection rather than a reference, since the other mod can be
    // absent.
    internal static class JatifyChests {
        internal static ConfigEntry<bool> Craft;
        internal static ConfigEntry<bool> Build;

        internal static bool Setup() {
            Type type = AccessTools.TypeByName("Jatify.UI.Cfg");
            if (type == null) return false;
            // The fields are static, so GetValue takes null. If their type is anything other than
            // ConfigEntry<bool>, the as-cast gives null and Setup reports failure.
            Craft = AccessTools.Field(type, "CraftFromChests")?.GetValue(null) as ConfigEntry<bool>;
            Build = AccessTools.Field(type, "BuildFromChests")?.GetValue(null) as ConfigEntry<bool>;
            if (Craft == null || Build == null) return false;
            // Setting Value to false inside Apply fires SettingChanged again. On that second pass
            // both are already false, so Apply does nothing and there is no loop.
            Craft.SettingChanged += delegate { Apply(); };
            Build.SettingChanged += delegate { Apply(); };
            DvergrAutomationJatifyPatchPlugin.TurnOffJatifyChests.SettingChanged += delegate { Apply(); };
            // Covers values already loaded from Jatify's config file before these handlers
            // existed.
            Apply();
            return true;
        }

        private static void Apply() {
            // When the switch is off, the current values are left as they are. Nothing is
            // restored.
            if (!DvergrAutomationJatifyPatchPlugin.TurnOffJatifyChests.Value) return;
            if (Craft.Value) {
                Craft.Value = false;
                DvergrAutomationJatifyPatchPlugin.Log.LogInfo("Switched off Jatify UI's CraftFromChests; Dverger Automation crafts from storage instead.");
            }
            if (Build.Value) {
                Build.Value = false;
                DvergrAutomationJatifyPatchPlugin.Log.LogInfo("Switched off Jatify UI's BuildFromChests; Dverger Automation builds from storage instead.");
            }
        }

        // True while Jatify UI counts chest contents itself.
        internal static bool JatifyCounts {
            get {
                // The null checks make this false when Setup failed, so StorageCount still adds
                // storage in that case.
                return Craft != null && Build != null && (Craft.Value || Build.Value);
            }
        }
    }
}
