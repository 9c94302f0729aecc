/*
 * Tests load the patch plugin through the Game helper with all mods or only some of them. They
 * then check what it produced: the settings written to its config file, its components, its
 * Harmony patches, its ConfigSync registration and the wood counts from Stock.InChests. Each test
 * calls Game.Load before any assertion.
 */
using System.IO;
using System.Linq;
using ConditionalConfigSync;
using DvergerAutomation;
using DvergrAutomationJatifyPatch;
using HarmonyLib;
using Jatify.UI;
using UnityEngine;
using Xunit;

namespace Tests {
    // Loading, config sync, TurnOffJatifyChests and StorageCounts.
    public class PluginTests {
        /// <summary>
        /// The file is read again on every call, so each assertion sees the contents as last
        /// written.
        /// </summary>
        private static string Settings() => File.ReadAllText(Path.Combine(Game.ConfigPath, DvergrAutomationJatifyPatchPlugin.Guid + ".cfg"));

        [Fact]
        public void LoadBindsTheSettingsAndWiresUpOnlyWithBothMods() {
            DvergrAutomationJatifyPatchPlugin plugin = Game.Load(Game.AllMods);
            // With both mods loaded, all seven keys are written with their default value True.
            foreach (string key in new[] { "Lock Configuration", "TurnOffJatifyChests", "StorageCounts", "MoveDepositButton", "StyleButtons", "StyleStorageSwitch", "HideRestockAndMerge" }) {
                Assert.Contains(key + " = True", Settings());
            }
            Assert.NotNull(plugin.GetComponent<DepositButtons>());
            Assert.NotNull(plugin.GetComponent<StorageSwitch>());
            Assert.True(Harmony.HasAnyPatches(DvergrAutomationJatifyPatchPlugin.Guid));

            // Without Jatify.UI, the settings are still bound, but no components are added and no
            // patches are applied.
            plugin = Game.Load(typeof(ConditionalConfigSync.Plugin), typeof(DvergerAutomation.Plugin));
            Assert.Contains("HideRestockAndMerge = True", Settings());
            Assert.Null(plugin.GetComponent<DepositButtons>());
            Assert.Null(plugin.GetComponent<StorageSwitch>());
            Assert.False(Harmony.HasAnyPatches(DvergrAutomationJatifyPatchPlugin.Guid));
        }

        [Fact]
        public void ConfigSyncTakesTheLockAndTheOneSharedSettingOnlyWhenLoaded() {
            Game.Load(Game.AllMods);
            // Assert.Single checks that exactly one ConfigSync exists and returns it for the
            // checks that follow.
            ConfigSync sync = Assert.Single(ConfigSync.All);
            Assert.Equal((DvergrAutomationJatifyPatchPlugin.Guid, DvergrAutomationJatifyPatchPlugin.Name, DvergrAutomationJatifyPatchPlugin.Version), (sync.Name, sync.DisplayName, sync.CurrentVersion));
            Assert.Equal(ModRequirementMode.IfOnServer, sync.ModRequirementMode);
            Assert.Same(DvergrAutomationJatifyPatchPlugin.ConfigLocked, sync.LockingEntry);
            // Only TurnOffJatifyChests is synced from the server, so the other settings stay
            // local.
            Assert.Same(DvergrAutomationJatifyPatchPlugin.TurnOffJatifyChests, Assert.Single(sync.SyncedEntries));

            // Without ConditionalConfigSync in the loaded mods, no ConfigSync is created.
            Game.Load(typeof(Jatify.UI.Plugin), typeof(DvergerAutomation.Plugin));
            Assert.Empty(ConfigSync.All);
        }

        [Fact]
        public void JatifysChestSettingsAreKeptOffOnlyWhileTurnOffJatifyChestsIsOn() {
            Game.Load(Game.AllMods);
            Assert.False(Cfg.CraftFromChests.Value);
            Assert.False(Cfg.BuildFromChests.Value);
            // While TurnOffJatifyChests is on, writing true is reverted at once, so reading it
            // back gives false.
            Cfg.CraftFromChests.Value = true;
            Assert.False(Cfg.CraftFromChests.Value);
            Cfg.BuildFromChests.Value = true;
            Assert.False(Cfg.BuildFromChests.Value);

            // Turning the switch off does not restore Jatify's values; it only stops forcing them
            // off.
            DvergrAutomationJatifyPatchPlugin.TurnOffJatifyChests.Value = false;
            Assert.False(Cfg.CraftFromChests.Value);
            Cfg.CraftFromChests.Value = true;
            Assert.True(Cfg.CraftFromChests.Value);
        }

        [Fact]
        public void RecipesCountTheLocalPlayersStorageNetwork() {
            Game.Load(Game.AllMods);
            // The sorter chest holds 0 wood and is linked to a chest with 10, so the local
            // player's network has 10 wood. The chest with 3 is not linked.
            Game.Chest(0, typeof(AutoSorter)).GetComponent<AutoSorter>().Linked.Add(Game.Chest(10));
            Game.Chest(3);
            Assert.Equal(10, Stock.InChests(Player.m_localPlayer, Game.Wood));
            Assert.Equal(0, Stock.InChests(new GameObject("Other", typeof(Player)).GetComponent<Player>(), Game.Wood));

            // Jatify counting every chest itself gets nothing on top.
            DvergrAutomationJatifyPatchPlugin.TurnOffJatifyChests.Value = false;
            Cfg.CraftFromChests.Value = true;
            // Jatify itself counts 10 + 3 = 13, and the total stays 13 rather than 23.
            Assert.Equal(13, Stock.InChests(Player.m_localPlayer, Game.Wood));
        }

        /// <summary>
        /// This prefix makes CountAvailable throw, which simulates a failure inside storage
        /// counting.
        /// </summary>
        private static void Throw() => throw new System.InvalidOperationException("storage gone");

        [Fact]
        public void StorageCountingStaysOffAfterAFailure() {
            Game.Load(Game.AllMods);
            Game.Chest(0, typeof(AutoSorter)).GetComponent<AutoSorter>().Linked.Add(Game.Chest(10));
            Harmony breaker = new Harmony("tests.breaker");
            // Using a separate Harmony id lets the cleanup remove only this prefix.
            breaker.Patch(AccessTools.Method(typeof(CraftFromStoragePatches), nameof(CraftFromStoragePatches.CountAvailable)), prefix: new HarmonyMethod(typeof(PluginTests), nameof(Throw)));
            try {
                Assert.Equal(0, Stock.InChests(Player.m_localPlayer, Game.Wood));
                breaker.UnpatchAll(breaker.Id);
                // With the prefix removed, the count still stays 0, so a single failure disables
                // counting from then on.
                Assert.Equal(0, Stock.InChests(Player.m_localPlayer, Game.Wood));
            } finally {
                breaker.UnpatchAll(breaker.Id);
                // Clearing the private static failed flag stops later tests from inheriting the
                // disabled state.
                AccessTools.Field(typeof(StorageCount), "failed").SetValue(null, false);
            }
        }
    }
}
