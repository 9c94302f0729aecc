/*
 * Shows Dverger Automation's craft-from-storage switch as a Jatify button in the row of Jatify's
 * repair button, and hides the wooden plate that Dverger Automation puts behind the switch. Read
 * every frame while the crafting panel is open: with StyleStorageSwitch off, or Jatify's repair
 * face gone, the switch gets back its own look and place and the plate shows again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DvergrAutomationJatifyPatch {
    internal sealed class StorageSwitch : MonoBehaviour {
        private const string Toggle = "DA_CraftFromStorageToggle";
        private const string Backdrop = "DA_CraftFromStorageBackdrop";
        private const string RepairFace = "jatify-repair";
        private const float Gap = 4f;

        private RectTransform held;
        private Transform plate;
        private Image faceLine;
        private Image buttonImage;
        private Color buttonColour;
        private Vector2 anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition;
        private bool failed;

        private void LateUpdate() {
            if (failed) return;
            try {
                Tick();
            } catch (Exception exception) {
                failed = true;
                DvergrAutomationJatifyPatchPlugin.Log.LogWarning("Styling Dverger Automation's storage switch failed and is turned off: " + exception);
                // The switch may have gone with the panel, so a second throw here is swallowed.
                try { Release(); } catch (Exception) { }
            }
        }

        private void Tick() {
            InventoryGui gui = InventoryGui.instance;
            if (gui == null || gui.m_crafting == null || !gui.m_crafting.gameObject.activeInHierarchy) return;
            RectTransform toggle = gui.m_crafting.Find(Toggle) as RectTransform;
            RectTransform repair = gui.m_repairButton != null ? gui.m_repairButton.transform as RectTransform : null;
            // Jatify's face on the repair button shows that Jatify has laid out the panel's top row.
            if (!DvergrAutomationJatifyPatchPlugin.StyleStorageSwitch.Value || !JatifyKit.Ready || toggle == null || repair == null || repair.Find(RepairFace) == null) {
                Release();
                return;
            }
            if (held != toggle || faceLine == null) Take(toggle, gui.m_crafting.Find(Backdrop));
            Place(toggle, repair);
            faceLine.color = ButtonSkin.Hovered(toggle) ? Fallback.GlassLineHover : JatifyKit.Colour("glassLine", Fallback.GlassLine);
        }

        private void Take(RectTransform toggle, Transform backdrop) {
            Release();
            held = toggle;
            anchorMin = toggle.anchorMin;
            anchorMax = toggle.anchorMax;
            pivot = toggle.pivot;
            sizeDelta = toggle.sizeDelta;
            anchoredPosition = toggle.anchoredPosition;
            // The button's own image goes clear but keeps taking the clicks; its icon stays on top.
            buttonImage = toggle.GetComponent<Image>();
            if (buttonImage != null) {
                buttonColour = buttonImage.color;
                buttonImage.color = Color.clear;
            }
            faceLine = ButtonSkin.Face(toggle, JatifyKit.Colour("glassLine", Fallback.GlassLine), out _);
            plate = backdrop;
            if (plate != null) plate.gameObject.SetActive(false);
        }

        // Dverger Automation seats the switch again each time the panel is shown, so this runs
        // every frame and writes only when the switch is out of place: on the repair button's
        // anchors and pivot, a square of the row's height, Gap units to the button's left.
        private static void Place(RectTransform toggle, RectTransform repair) {
            Rect row = repair.rect;
            Vector2 size = repair.sizeDelta + new Vector2(row.height - row.width, 0);
            Vector2 position = repair.anchoredPosition - new Vector2(repair.pivot.x * row.width + Gap + (1 - repair.pivot.x) * row.height, 0);
            if (toggle.anchorMin == repair.anchorMin && toggle.anchorMax == repair.anchorMax && toggle.pivot == repair.pivot && toggle.sizeDelta == size && toggle.anchoredPosition == position) return;
            toggle.anchorMin = repair.anchorMin;
            toggle.anchorMax = repair.anchorMax;
            toggle.pivot = repair.pivot;
            toggle.sizeDelta = size;
            toggle.anchoredPosition = position;
        }

        private void Release() {
            if (held != null) {
                if (faceLine != null) Destroy(faceLine.gameObject);
                if (buttonImage != null) buttonImage.color = buttonColour;
                held.anchorMin = anchorMin;
                held.anchorMax = anchorMax;
                held.pivot = pivot;
                held.sizeDelta = sizeDelta;
                held.anchoredPosition = anchoredPosition;
            }
            if (plate != null) plate.gameObject.SetActive(true);
            held = null;
            plate = null;
            faceLine = null;
            buttonImage = null;
        }
    }
}
