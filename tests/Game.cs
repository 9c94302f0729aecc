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

        // Loads the mods given, then the plug-in, into an empty scene with new config files, as
        // BepInEx loads them at the game's start. The plug-in's patches from an earlier load are
        // taken off first, so that none runs twice.
        internal static DvergrAutomationJatifyPatchPlugin Load(params Type[] mods) {
            foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)) UnityEngine.Object.Destroy(root.gameObject);
            new Harmony(DvergrAutomationJatifyPatchPlugin.Guid).UnpatchAll(DvergrAutomationJatifyPatchPlugin.Guid);
            ConditionalConfigSync.ConfigSync.All.Clear();
            if (Directory.Exists(ConfigPath)) Directory.Delete(ConfigPath, true);
            Chainloader.Start(ConfigPath, mods.Append(typeof(DvergrAutomationJatifyPatchPlugin)).ToArray());
            return (DvergrAutomationJatifyPatchPlugin)Chainloader.PluginInfos[DvergrAutomationJatifyPatchPlugin.Guid].Instance;
        }
    }
}
