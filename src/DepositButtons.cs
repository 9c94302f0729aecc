using System;
using UnityEngine;

namespace DvergrAutomationJatifyPatch
{
    // The AutoSorter's and the Hopper's deposit buttons: dressed in Jatify's look and placed under their filter button.
    internal sealed class DepositButtons : MonoBehaviour
    {
        const string Deposit = "DA_DepositAllButton";
        const string SorterFilter = "DA_DepositFilterButton";
        const string HopperFilter = "DA_HopperTargetButton";
        const float Gap = 6f;

        /// <summary>
        /// The deposit button always shows the caption "D", not the text of its own label.
        /// </summary>
        readonly ButtonSkin depositSkin = new ButtonSkin { Text = "D" };
        readonly ButtonSkin sorterSkin = new ButtonSkin();
        readonly ButtonSkin hopperSkin = new ButtonSkin();
        readonly Vector3[] corners = new Vector3[4];

        bool failed;

        void LateUpdate()
        {
            if (failed)
            {
                return;
            }

            try
            {
                Tick();
            }
            catch (Exception error)
            {
                failed = true;
                DvergrAutomationJatifyPatchPlugin.Log.LogWarning("Placing Dverger Automation's deposit buttons failed and is turned off: " + error);
                // Releasing can throw too if the buttons were destroyed along with the panel, so
                // that error is swallowed after the first one is logged.
                try
                {
                    ReleaseAll();
                }
                catch (Exception)
                {
                    // already gone
                }
            }
        }

        void ReleaseAll()
        {
            depositSkin.Release();
            sorterSkin.Release();
            hopperSkin.Release();
        }

        void Tick()
        {
            InventoryGui gui = InventoryGui.instance;
            // The work runs only while the container panel is open; an earlier frame may have left
            // the buttons skinned.
            if (gui == null || gui.m_container == null || !gui.m_container.gameObject.activeInHierarchy)
            {
                return;
            }

            Transform container = gui.m_container;
            RectTransform deposit = Active(container, Deposit);
            RectTransform sorterFilter = Active(container, SorterFilter);
            RectTransform hopperFilter = Active(container, HopperFilter);
            // The AutoSorter's filter comes first; the Hopper's is only used when the sorter's
            // isn't active.
            RectTransform filter = sorterFilter != null ? sorterFilter : hopperFilter;

            // Only dressed when Jatify's chest panel is there.
            bool style = DvergrAutomationJatifyPatchPlugin.StyleButtons.Value && JatifyKit.Ready && container.Find("jatify-chest") != null;
            Skin(depositSkin, deposit, style, 15f);
            Skin(sorterSkin, sorterFilter, style, 16f);
            Skin(hopperSkin, hopperFilter, style, 16f);

            // Both buttons must share a parent, since the move is worked out in that parent's
            // local space.
            if (deposit != null && filter != null && DvergrAutomationJatifyPatchPlugin.MoveDepositButton.Value && deposit.parent == filter.parent)
            {
                PlaceUnder(deposit, filter);
            }
        }

        static RectTransform Active(Transform container, string name)
        {
            RectTransform t = container.Find(name) as RectTransform;
            return t != null && t.gameObject.activeSelf ? t : null;
        }

        static void Skin(ButtonSkin skin, RectTransform button, bool style, float size)
        {
            if (!style)
            {
                // Turning styling off gives back each button it holds, and a skin with nothing
                // held stays as it is.
                if (skin.Target != null)
                {
                    skin.Release();
                }
                return;
            }
            if (button == null)
            {
                return;
            }
            // A skin is only taken again when the button is a different object or its face has
            // been destroyed, so it is not rebuilt every frame.
            if (!skin.Holds(button))
            {
                skin.Take(button, size);
            }
            skin.Update();
        }

        void PlaceUnder(RectTransform deposit, RectTransform filter)
        {
            Transform space = deposit.parent;
            Bounds(filter, space, out Vector2 filterMin, out Vector2 filterMax);
            Bounds(deposit, space, out Vector2 buttonMin, out Vector2 buttonMax);

            // This lines up the right edges and puts the deposit button's top 6 units under the
            // filter's bottom; with the filter's bottom at y 40 and the button's top at y 20,
            // move.y is 40 - 6 - 20 = 14.
            Vector2 move = new Vector2(filterMax.x - buttonMax.x, filterMin.y - Gap - buttonMax.y);
            // 0.25 is the squared length, so any move under half a unit is skipped.
            if (move.sqrMagnitude < 0.25f)
            {
                return; // already there; saves another write every frame while the panel is open
            }
            deposit.localPosition += new Vector3(move.x, move.y, 0f);
        }

        void Bounds(RectTransform rect, Transform space, out Vector2 min, out Vector2 max)
        {
            // The world corners are taken into the parent's space, so the result holds under any
            // scale or rotation of the canvas.
            rect.GetWorldCorners(corners);
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            for (int i = 0; i < corners.Length; i++)
            {
                Vector3 p = space.InverseTransformPoint(corners[i]);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
        }
    }
}
