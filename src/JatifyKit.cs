/*
 * Gives this mod a small reflected handle on Jatify UI's own drawing kit: its theme colours,
 * medium font, and the Box and Text builders that ButtonSkin uses. Init resolves everything once,
 * on the first read of Ready, and caches whether the required members were found. Colour looks up
 * the live theme on every call and falls back to the Fallback literals on any failure.
 */
using System;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DvergrAutomationJatifyPatch {
    // Theme colours. Colours come from the owning plugin's theme data, so a player's
    // customised theme applies here too; the literals are only the standard theme.
    internal static class Fallback {
        /// <summary>
        /// Each literal is the fallback for a theme key that ButtonSkin asks for: raised, line2,
        /// accent, accentSoft, dim, mute and text.
        /// </summary>
        internal static readonly Color Raised = new Color(0.16f, 0.17f, 0.19f);
        internal static readonly Color Line = new Color(1, 1, 1, 0.16f);
        internal static readonly Color GlassLine = new Color(1, 1, 1, 0.15f);
        internal static readonly Color GlassLineHover = new Color(1, 1, 1, 0.3f);
        internal static readonly Color Accent = new Color(0.13f, 0.84f, 0.49f);
        internal static readonly Color AccentSoft = new Color(0.13f, 0.84f, 0.49f, 0.14f);
        internal static readonly Color Dim = new Color(0.7f, 0.7f, 0.73f);
        internal static readonly Color Mute = new Color(0.5f, 0.5f, 0.54f);
        internal static readonly Color Text = new Color(0.92f, 0.93f, 0.93f);
    }

    // The few members of Jatify's own building kit this mod reaches for, found through the loaded
    // assemblies rather than a reference.
    internal static class JatifyKit {
        /// <summary>
        /// Corner radius passed to Jatify's Box for every button face.
        /// </summary>
        internal const float FaceRadius = 8f;
        /// <summary>
        /// Set before the lookup runs, so a failed or throwing lookup is never retried.
        /// </summary>
        private static bool tried;
        private static bool ready;
        private static FieldInfo pluginInstance;
        private static PropertyInfo themeData;
        private static MethodInfo box;
        private static MethodInfo text;
        private static FieldInfo fontMedium;

        internal static bool Ready { get { Init(); return ready; } }

        private static void Init() {
            if (tried) return;
            tried = true;
            try {
                Type plugin = AccessTools.TypeByName("Jatify.UI.Plugin");
                Type kit = AccessTools.TypeByName("Jatify.UI.Kit");
                Type fonts = AccessTools.TypeByName("Jatify.UI.Fonts");
                if (plugin == null || kit == null || fonts == null) return;
                pluginInstance = AccessTools.Field(plugin, "Instance");
                themeData = AccessTools.Property(plugin, "ThemeData");
                box = AccessTools.Method(kit, "Box", new[] { typeof(Transform), typeof(string), typeof(Color), typeof(Color), typeof(float) });
                text = AccessTools.Method(kit, "Text", new[] { typeof(Transform), typeof(string), typeof(string), typeof(TMP_FontAsset), typeof(float), typeof(Color) });
                fontMedium = AccessTools.Field(fonts, "Medium");
                // The medium font is not required for Ready. If it is missing, Medium returns null
                // and the text is created with that null font.
                ready = pluginInstance != null && themeData != null && box != null && text != null;
            } catch (Exception) { ready = false; }
        }

        internal static Color Colour(string name, Color fallback) {
            try {
                // Reads the plugin's static Instance, then its ThemeData property on that
                // instance. If Instance is null, data stays null and the fallback is used.
                object data = pluginInstance?.GetValue(null) is object instance ? themeData.GetValue(instance, null) : null;
                string hex = data != null ? AccessTools.Field(data.GetType(), name)?.GetValue(data) as string : null;
                // TryParseHtmlString needs the leading hash, so a bare "1A2B3C" is parsed as
                // "#1A2B3C". An empty value or one that fails to parse falls through to the
                // fallback.
                if (!string.IsNullOrEmpty(hex) && ColorUtility.TryParseHtmlString(hex.StartsWith("#") ? hex : "#" + hex, out Color colour)) return colour;
            } catch (Exception) { }
            return fallback;
        }

        internal static TMP_FontAsset Medium => fontMedium?.GetValue(null) as TMP_FontAsset;

        /// <summary>
        /// Callers must check Ready first, because with box unresolved this Invoke throws. The
        /// returned value's Item1 and Item2 fields are read as the outline and the fill.
        /// </summary>
        internal static Image Box(Transform parent, string name, Color fill, Color line, float radius, out Image fillImage) {
            fillImage = null;
            object result = box.Invoke(null, new object[] { parent, name, fill, line, radius });
            if (result == null) return null;
            fillImage = AccessTools.Field(result.GetType(), "Item2")?.GetValue(result) as Image;
            Image outline = AccessTools.Field(result.GetType(), "Item1")?.GetValue(result) as Image;
            // Both images are made non-raycast so the decoration never takes clicks meant for the
            // button under it.
            if (outline != null) outline.raycastTarget = false;
            if (fillImage != null) fillImage.raycastTarget = false;
            return outline;
        }

        internal static TextMeshProUGUI Text(Transform parent, string name, string value, TMP_FontAsset font, float size, Color colour) {
            // Returns null if Jatify's Text returns something other than a TextMeshProUGUI.
            return text.Invoke(null, new object[] { parent, name, value, font, size, colour }) as TextMeshProUGUI;
        }
    }
}
