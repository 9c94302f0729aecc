/*
 * Adds the contents of Dverger Automation's container network to Jatify's per-item chest count by
 * postfixing Jatify's InChests lookup. Setup finds the three methods by exact signature and binds
 * the two Dverger Automation ones to typed delegates, so each count avoids reflective invocation.
 * The postfix runs only for the local player and only while Jatify's own chest counting is off.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace DvergrAutomationJatifyPatch {
    // Jatify counts a recipe's materials in chests through its own lookup; this adds what
    // Dverger Automation's storage network holds to that count, counted by Dverger Automation's
    // own methods through delegates. Off when Jatify's own chest counting is on, which would
    // count the same chests.
    internal static class StorageCount {
        private static Func<Player, List<Container>> poolFor;
        private static Func<List<Container>, string, int> countAvailable;
        /// <summary>
        /// Latches to true after the first exception in the postfix and is never reset, so counting
        /// stays off for the rest of the session.
        /// </summary>
        private static bool failed;

        internal static bool Setup(Harmony harmony) {
            Type stock = AccessTools.TypeByName("Jatify.UI.Stock");
            Type network = AccessTools.TypeByName("DvergerAutomation.ContainerNetwork");
            Type patches = AccessTools.TypeByName("DvergerAutomation.CraftFromStoragePatches");
            // Exact parameter types are required, so an overload or a changed signature gives null
            // and Setup returns false before anything is patched.
            MethodInfo inChests = stock != null ? AccessTools.Method(stock, "InChests", new[] { typeof(Player), typeof(string) }) : null;
            MethodInfo poolFor = network != null ? AccessTools.Method(network, "PoolFor", new[] { typeof(Player) }) : null;
            MethodInfo countAvailable = patches != null ? AccessTools.Method(patches, "CountAvailable", new[] { typeof(List<Container>), typeof(string) }) : null;
            if (inChests == null || poolFor == null || countAvailable == null) return false;
            try {
                // MethodDelegate throws if the method can't be bound to this delegate shape. The
                // catch turns that into a warning and a false return.
                StorageCount.poolFor = AccessTools.MethodDelegate<Func<Player, List<Container>>>(poolFor);
                StorageCount.countAvailable = AccessTools.MethodDelegate<Func<List<Container>, string, int>>(countAvailable);
            } catch (Exception exception) {
                DvergrAutomationJatifyPatchPlugin.Log.LogWarning("Couldn't read Dverger Automation's storage: " + exception.Message);
                return false;
            }
            // A postfix runs after Jatify's own count, so the storage amount is added to whatever
            // Jatify already found.
            harmony.Patch(inChests, postfix: new HarmonyMethod(typeof(StorageCount), nameof(CountPostfix)));
            return true;
        }

        /// <summary>
        /// Harmony matches p and name to InChests' parameters by name, so these must keep the
        /// original's parameter names. Worked example: Jatify finds 3 of an item in chests and the
        /// network holds 10, so the recipe sees 13.
        /// </summary>
        private static void CountPostfix(Player p, string name, ref int __result) {
            // Only the local player gets the extra count, since the network is looked up through
            // the player passed in.
            if (failed || !DvergrAutomationJatifyPatchPlugin.StorageCounts.Value || p == null || p != Player.m_localPlayer) return;
            if (JatifyChests.JatifyCounts) return;
            try {
                List<Container> network = poolFor(p);
                // A null or empty network adds nothing and leaves Jatify's result untouched.
                if (network is { Count: > 0 }) __result += countAvailable(network, name);
            } catch (Exception exception) {
                // A throw here is a throw inside game code, so it's allowed to fail once and then
                // turns itself off rather than spamming the log on every frame it's asked for.
                failed = true;
                DvergrAutomationJatifyPatchPlugin.Log.LogWarning("Counting Dverger Automation's storage failed and is turned off: " + exception);
            }
        }
    }
}
