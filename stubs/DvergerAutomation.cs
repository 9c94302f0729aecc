/*
 * Stand-in for Dverger Automation (GUID MidngightsFX.DvergerAutomation), the mod whose AutoSorter
 * and Hoppers keep items in linked chests. It counts what the chests linked to AutoSorters hold,
 * adds its deposit and [C] buttons to the container panel, showing only the open container's own,
 * and adds its craft-from-storage switch, a copy of the repair button on a copy of its wooden
 * plate, to the crafting panel, seated above the repair button each time the panel is shown.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace DvergerAutomation {
    // Sits on a container and keeps the chests linked to it.
    public class AutoSorter : MonoBehaviour {
        public readonly List<Container> Linked = new();
    }

    public class Hopper : MonoBehaviour { }

    public static class ContainerNetwork {
        // Every chest is in range here, so a player's network is every AutoSorter's linked chests.
        public static List<Container> PoolFor(Player player) =>
            Object.FindObjectsOfType<AutoSorter>().SelectMany(sorter => sorter.Linked).Where(chest => chest != null).Distinct().ToList();
    }

    public static class CraftFromStoragePatches {
        public static int CountAvailable(List<Container> containers, string name) => containers.Sum(container => container.GetInventory().CountItems(name));
    }

    [BepInPlugin("MidngightsFX.DvergerAutomation", "Dverger Automation", "1.0.0")]
    public class Plugin : BaseUnityPlugin {
        static ConfigEntry<bool> craftFromStorage;
        InventoryGui built;
        RectTransform deposit, sorterFilter, hopperTarget, toggle, backdrop;
        bool craftingShown;

        void Awake() {
            craftFromStorage = Config.Bind("Crafting", "CraftFromStorage", true, "Craft and build with what the AutoSorter's linked chests hold.");
        }

        void LateUpdate() {
            InventoryGui gui = InventoryGui.instance;
            if (gui == null) return;
            if (gui != built) Build(gui);
            Container open = gui.m_currentContainer;
            bool sorter = open != null && open.GetComponent<AutoSorter>() != null;
            bool hopper = open != null && open.GetComponent<Hopper>() != null;
            deposit.gameObject.SetActive(sorter || hopper);
            sorterFilter.gameObject.SetActive(sorter);
            hopperTarget.gameObject.SetActive(hopper);
            toggle.Find("Image").GetComponent<Image>().color = craftFromStorage.Value ? Color.white : new Color(1, 1, 1, 0.3f);
            bool shown = gui.m_crafting.gameObject.activeInHierarchy;
            if (shown && !craftingShown) Seat((RectTransform)gui.m_repairButton.transform);
            craftingShown = shown;
        }

        void Build(InventoryGui gui) {
            built = gui;
            deposit = Ui.Button("DA_DepositAllButton", gui.m_container, Vector2.zero, new Vector2(10, 10), new Vector2(100, 30), "Deposit All");
            sorterFilter = Ui.Button("DA_DepositFilterButton", gui.m_container, Vector2.one, new Vector2(-10, -50), new Vector2(40, 30), "[C]");
            hopperTarget = Ui.Button("DA_HopperTargetButton", gui.m_container, Vector2.one, new Vector2(-60, -50), new Vector2(40, 30), "[C]");
            RectTransform repair = (RectTransform)gui.m_repairButton.transform;
            RectTransform plate = (RectTransform)gui.m_repairPanel;
            backdrop = Ui.Rect("DA_CraftFromStorageBackdrop", gui.m_crafting, plate.pivot, plate.anchoredPosition, plate.sizeDelta, typeof(Image));
            toggle = Ui.Button("DA_CraftFromStorageToggle", gui.m_crafting, repair.pivot, repair.anchoredPosition, repair.sizeDelta, "");
            Ui.Stretch(Ui.Rect("Image", toggle, Vector2.zero, Vector2.zero, Vector2.zero, typeof(Image)));
        }

        // 72 units above the repair button, on its anchors and pivot, with the plate behind it.
        void Seat(RectTransform repair) {
            foreach (RectTransform rect in new[] { backdrop, toggle }) {
                rect.anchorMin = repair.anchorMin;
                rect.anchorMax = repair.anchorMax;
                rect.pivot = repair.pivot;
                rect.anchoredPosition = repair.anchoredPosition + new Vector2(0, 72);
            }
        }
    }
}
