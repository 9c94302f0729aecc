using System.IO;
using DvergrAutomationJatifyPatch;
using Xunit;

namespace Tests {
    public class PluginTests {
        [Fact]
        public void LoadBindsTheSettingsAndAttachesTheComponentsOnlyWithBothMods() {
            DvergrAutomationJatifyPatchPlugin plugin = Game.Load(Game.AllMods);
            string settings = File.ReadAllText(Path.Combine(Game.ConfigPath, DvergrAutomationJatifyPatchPlugin.Guid + ".cfg"));
            foreach (string key in new[] { "Lock Configuration", "TurnOffJatifyChests", "StorageCounts", "MoveDepositButton", "StyleButtons", "StyleStorageSwitch", "HideRestockAndMerge" }) {
                Assert.Contains(key + " = True", settings);
            }
            Assert.NotNull(plugin.GetComponent<DepositButtons>());
            Assert.NotNull(plugin.GetComponent<StorageSwitch>());

            plugin = Game.Load(typeof(ConditionalConfigSync.Plugin), typeof(DvergerAutomation.Plugin));
            Assert.Contains("HideRestockAndMerge = True", File.ReadAllText(Path.Combine(Game.ConfigPath, DvergrAutomationJatifyPatchPlugin.Guid + ".cfg")));
            Assert.Null(plugin.GetComponent<DepositButtons>());
            Assert.Null(plugin.GetComponent<StorageSwitch>());
        }
    }
}
