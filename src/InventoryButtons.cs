/*
 * Hides Jatify's Restock and Merge buttons by prefixing the reflected method that lays out one
 * inventory action button. A hidden button is skipped and hands back its input position unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace DvergrAutomationJatifyPatch {
    // Jatify's inventory top row has Restock and Merge buttons next to the sort controls.
    // They only move things between the backpack and storage, which is what Dverger
    // Automation does on its own, so they would be doing it twice.
    // The call that lays each button out is skipped for them and returns the position it was
    // given, so the next button takes their place.
    internal static class InventoryButtons {
        private const string StyleType = "Jatify.UI.InventoryStyle";
        private const string ActionMethod = "Action";
        /// <summary>
        /// The method is chosen by name and six parameters, then checked at these two indexes: the
        /// float position in and the string label.
        /// </summary>
        private const int ActionParameterCount = 6;
        private const int PositionParameter = 1;
        private const int LabelParameter = 2;

        private static readonly HashSet<string> Hidden = new() { "Restock", "Merge" };

        internal static bool Setup(Harmony harmony) {
            Type style = AccessTools.TypeByName(StyleType);
            MethodInfo action = style != null ? AccessTools.GetDeclaredMethods(style).FirstOrDefault(method => method.Name == ActionMethod && method.GetParameters().Length == ActionParameterCount) : null;
            // A changed return or parameter type makes Setup return false instead of patching a
            // method whose arguments would be misread.
            if (action == null || action.ReturnType != typeof(float)) return false;
            ParameterInfo[] parameters = action.GetParameters();
            if (parameters[PositionParameter].ParameterType != typeof(float) || parameters[LabelParameter].ParameterType != typeof(string)) return false;
            harmony.Patch(action, prefix: new HarmonyMethod(typeof(InventoryButtons), nameof(SkipHidden)));
            return true;
        }

        /// <summary>
        /// Harmony binds __1 and __2 to the original's arguments by index, and __result to its
        /// return value. Returning false skips the original. For example, Merge asked to lay out at
        /// position 120 returns 120, so the next button is laid out at 120.
        /// </summary>
        private static bool SkipHidden(float __1, string __2, ref float __result) {
            if (!DvergrAutomationJatifyPatchPlugin.HideInventoryButtons.Value || !Hidden.Contains(__2)) return true;
            __result = __1;
            return false;
        }
    }
}
