using System.Linq;
using DvergerAutomation;
using DvergrAutomationJatifyPatch;
using Jatify.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests {
    // What the plug-in does to the panels of the inventory screen.
    public class PanelTests {
        /// <summary>
        /// The parse result is ignored, so a theme string without a leading '#' yields Color.clear,
        /// the value the stub sets before failing.
        /// </summary>
        private static Color Theme(string hex) { ColorUtility.TryParseHtmlString(hex, out Color colour); return colour; }
        /// <summary>
        /// Find returns null once the face has been taken off, so calling Label on an unstyled
        /// button throws a NullReferenceException rather than returning null.
        /// </summary>
        private static TMP_Text Label(Transform button) => button.Find("DAJP_Face/T").GetComponent<TMP_Text>();

        // Right edges lined up, the deposit button's top 6 units under the [C] button's bottom.
        private static Rect AssertDepositUnder(InventoryGui gui, string filterName) {
            Rect deposit = Game.OnScreen(gui.m_container.Find("DA_DepositAllButton"));
            Rect filter = Game.OnScreen(gui.m_container.Find(filterName));
            // The third argument rounds both values to 3 decimal places before comparing them. For
            // example, a filter bottom at y = 500 requires a deposit top at y = 494.
            Assert.Equal(filter.max.x, deposit.max.x, 3);
            Assert.Equal(filter.min.y - 6, deposit.max.y, 3);
            return deposit;
        }

        [Fact]
        public void TheDepositButtonSitsUnderTheOpenContainersFilterButton() {
            Game.Load(Game.AllMods);
            InventoryGui gui = Game.Open(Game.Chest(0, typeof(AutoSorter)));
            AssertDepositUnder(gui, "DA_DepositFilterButton");

            // The Hopper's [C] stands elsewhere; the button follows it.
            gui.Show(Game.Chest(0, typeof(Hopper)));
            PlayerLoop.RunFrame();
            Rect deposit = AssertDepositUnder(gui, "DA_HopperTargetButton");

            // With moving turned off, reopening an AutoSorter is expected to leave the button
            // where the Hopper layout last put it, not send it back to its own spot.
            DvergrAutomationJatifyPatchPlugin.MoveDepositButton.Value = false;
            gui.Show(Game.Chest(0, typeof(AutoSorter)));
            PlayerLoop.RunFrame();
            Assert.Equal(deposit, Game.OnScreen(gui.m_container.Find("DA_DepositAllButton")));
        }

        [Fact]
        public void TheDepositAndFilterButtonsWearJatifyFacesThatFollowTheirState() {
            Game.Load(Game.AllMods);
            InventoryGui gui = Game.Open(Game.Chest(0, typeof(AutoSorter)));
            Transform deposit = gui.m_container.Find("DA_DepositAllButton"), filter = gui.m_container.Find("DA_DepositFilterButton");
            Theme theme = Jatify.UI.Plugin.Instance.ThemeData;
            // Comparing tuples checks the text and the colour in one assertion.
            Assert.Equal(("D", Theme(theme.text)), (Label(deposit).text, Label(deposit).color));
            Assert.Equal(("[C]", Theme(theme.line2)), (Label(filter).text, filter.Find("DAJP_Face").GetComponent<Image>().color));
            // The button's own label is scaled to zero, so only the face's label shows.
            Assert.Equal(Vector3.zero, deposit.Find("Text").localScale);

            // The mouse is set to the centre of the filter button. Hover should turn its label
            // white and its face the accent colour, while the disabled deposit button takes the
            // mute colour.
            Game.PointAt(filter);
            deposit.GetComponent<Button>().interactable = false;
            PlayerLoop.RunFrame();
            Assert.Equal((Color.white, Theme(theme.accent)), (Label(filter).color, filter.Find("DAJP_Face").GetComponent<Image>().color));
            Assert.Equal(Theme(theme.mute), Label(deposit).color);

            // Turned off, each button gets its own look back; so it does without Jatify's chest panel.
            DvergrAutomationJatifyPatchPlugin.StyleButtons.Value = false;
            PlayerLoop.RunFrame();
            Assert.Null(deposit.Find("DAJP_Face"));
            Assert.Equal(Selectable.Transition.ColorTint, deposit.GetComponent<Button>().transition);
            Assert.Equal(Color.white, deposit.GetComponent<Image>().color);
            Assert.Equal(Vector3.one, deposit.Find("Text").localScale);
            Assert.True(deposit.GetComponent<ButtonTextColor>().enabled);
            DvergrAutomationJatifyPatchPlugin.StyleButtons.Value = true;
            PlayerLoop.RunFrame();
            Assert.NotNull(deposit.Find("DAJP_Face"));
            // Removing the jatify-chest object stands for Jatify running without its chest panel.
            Object.Destroy(gui.m_container.Find("jatify-chest").gameObject);
            PlayerLoop.RunFrame();
            Assert.Null(deposit.Find("DAJP_Face"));
        }

        [Fact]
        public void ThemeColoursAreReadWithOrWithoutAHashAndFallBackWhenUnreadable() {
            Game.Load(Game.AllMods);
            InventoryGui gui = Game.Open(Game.Chest(0, typeof(AutoSorter)));
            Transform deposit = gui.m_container.Find("DA_DepositAllButton");
            // A hex value with no '#' must still be read: FF8000 gives red 1, green 128/255 and
            // blue 0.
            Jatify.UI.Plugin.Instance.ThemeData.text = "FF8000";
            PlayerLoop.RunFrame();
            Assert.Equal(new Color(1, 128 / 255f, 0), Label(deposit).color);
            // "orange" is not hex, so the label falls back to the default text colour.
            Jatify.UI.Plugin.Instance.ThemeData.text = "orange";
            PlayerLoop.RunFrame();
            Assert.Equal(Fallback.Text, Label(deposit).color);
        }

        [Fact]
        public void TheStorageSwitchStandsAsAJatifyButtonBesideRepair() {
            Game.Load(Game.AllMods);
            InventoryGui gui = Game.Open(null);
            Transform storageSwitch = gui.m_crafting.Find("DA_CraftFromStorageToggle"), plate = gui.m_crafting.Find("DA_CraftFromStorageBackdrop");
            // The switch's own place in screen pixels, which it must return to once styling is
            // turned off.
            Rect own = new Rect(new Vector2(1456, 836), new Vector2(100, 30));
            Rect repair = Game.OnScreen(gui.m_repairButton.transform), placed = Game.OnScreen(storageSwitch);
            Assert.Equal(new Rect(new Vector2(repair.min.x - 4 - repair.height, repair.min.y), new Vector2(repair.height, repair.height)), placed);
            Assert.NotNull(storageSwitch.Find("DAJP_Face"));
            Assert.Equal(Color.clear, storageSwitch.GetComponent<Image>().color);
            // While the switch is styled, its wooden backing plate stays hidden. It is shown again
            // once styling is turned off.
            Assert.False(plate.gameObject.activeSelf);

            // Dverger Automation seats it again each time the panel is shown.
            gui.Hide();
            PlayerLoop.RunFrame();
            gui.Show(null);
            PlayerLoop.RunFrame();
            Assert.Equal(placed, Game.OnScreen(storageSwitch));
            Game.PointAt(storageSwitch);
            PlayerLoop.RunFrame();
            Assert.Equal(Fallback.GlassLineHover, storageSwitch.Find("DAJP_Face").GetComponent<Image>().color);

            DvergrAutomationJatifyPatchPlugin.StyleStorageSwitch.Value = false;
            PlayerLoop.RunFrame();
            Assert.Equal(own, Game.OnScreen(storageSwitch));
            Assert.Null(storageSwitch.Find("DAJP_Face"));
            Assert.Equal(Color.white, storageSwitch.GetComponent<Image>().color);
            Assert.True(plate.gameObject.activeSelf);
        }

        [Fact]
        public void TheInventoryTopRowIsLaidOutWithoutRestockAndMerge() {
            Game.Load(Game.AllMods);
            Transform row = Game.Open(null).m_player.Find("jatify-top");
            // With the default settings, only two children remain in the row, and Search is moved
            // to x = 66.
            Assert.Equal(2, row.childCount);
            Assert.Null(row.Find("Restock"));
            Assert.Equal(66, ((RectTransform)row.Find("Search")).anchoredPosition.x);

            // Loading again deletes the config files, so the setting starts from its default. It
            // is changed before Open so that the row is built with it turned off.
            Game.Load(Game.AllMods);
            DvergrAutomationJatifyPatchPlugin.HideInventoryButtons.Value = false;
            row = Game.Open(null).m_player.Find("jatify-top");
            Assert.Equal(new[] { "Sort", "Restock", "Merge", "Search" }, new[] { 0, 1, 2, 3 }.Select(i => row.GetChild(i).name));
        }
    }
}
