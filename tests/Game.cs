using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using DvergrAutomationJatifyPatch;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The tests share the stand-in scene, the plug-in's static settings and Harmony's patches.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    internal static class Game {
        internal static readonly Type[] AllMods = { typeof(ConditionalConfigSync.Plugin), typeof(Jatify.UI.Plugin), typeof(DvergerAutomation.Plugin) };
        internal static readonly string ConfigPath = Path.Combine(Path.GetTempPath(), "dajp-tests-" + Environment.ProcessId);
        internal const string Wood = "$item_wood";

        // Loads the mods given, then the plug-in, into an empty scene with new config files, as
        // BepInEx loads them at the game's start. The plug-in's patches from an earlier load are
        // taken off first, so that none runs twice.
        internal static DvergrAutomationJatifyPatchPlugin Load(params Type[] mods) {
            foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)) UnityEngine.Object.Destroy(root.gameObject);
            new Harmony(DvergrAutomationJatifyPatchPlugin.Guid).UnpatchAll(DvergrAutomationJatifyPatchPlugin.Guid);
            ConditionalConfigSync.ConfigSync.All.Clear();
            Input.mousePosition = Vector3.zero;
            if (Directory.Exists(ConfigPath)) Directory.Delete(ConfigPath, true);
            Chainloader.Start(ConfigPath, mods.Append(typeof(DvergrAutomationJatifyPatchPlugin)).ToArray());
            Player.m_localPlayer = new GameObject("Player", typeof(Player)).GetComponent<Player>();
            return (DvergrAutomationJatifyPatchPlugin)Chainloader.PluginInfos[DvergrAutomationJatifyPatchPlugin.Guid].Instance;
        }

        internal static Container Chest(int wood, params Type[] parts) {
            Container chest = new GameObject("Chest", parts.Prepend(typeof(Container)).ToArray()).GetComponent<Container>();
            chest.GetInventory().AddItem(Wood, wood);
            return chest;
        }

        // The inventory screen, opened with the container given or, with null, the crafting panel.
        internal static InventoryGui Open(Container container) {
            InventoryGui gui = new GameObject("InventoryGui", typeof(RectTransform), typeof(Canvas), typeof(InventoryGui)).GetComponent<InventoryGui>();
            gui.Show(container);
            PlayerLoop.RunFrame();
            return gui;
        }

        internal static Rect OnScreen(Transform transform) {
            Vector3[] corners = new Vector3[4];
            ((RectTransform)transform).GetWorldCorners(corners);
            return new Rect(corners[0], (Vector2)corners[2] - (Vector2)corners[0]);
        }

        internal static void PointAt(Transform transform) {
            Rect area = OnScreen(transform);
            Input.mousePosition = area.min + area.size * 0.5f;
        }
    }
}
