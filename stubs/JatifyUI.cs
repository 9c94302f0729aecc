/*
 * Stand-in for Jatify UI (GUID jatify.ui), the mod that restyles the game's UI. It binds its two
 * chest settings, counts items in the chests it reaches (every container, while either setting is
 * on), draws with its Kit in its standard theme, and, once the inventory screen exists, adds its
 * chest panel, restyles the crafting panel's repair button and lays out the inventory's top row.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Jatify.UI {
    public static class Cfg {
        public static ConfigEntry<bool> CraftFromChests;
        public static ConfigEntry<bool> BuildFromChests;
    }

    public class Theme {
        public string raised = "#292B30", line2 = "#FFFFFF29", accent = "#21D67D", accentSoft = "#21D67D24";
        public string dim = "#B3B3BA", mute = "#80808A", text = "#EBEDED", glassLine = "#FFFFFF26";
    }

    public static class Fonts {
        public static TMP_FontAsset Medium;
    }

    [BepInPlugin("jatify.ui", "Jatify UI", "1.0.0")]
    public class Plugin : BaseUnityPlugin {
        public static Plugin Instance;
        public Theme ThemeData { get; } = new Theme();
        InventoryGui styled;

        void Awake() {
            Instance = this;
            Fonts.Medium = new TMP_FontAsset { name = "Medium" };
            Cfg.CraftFromChests = Config.Bind("Chests", "CraftFromChests", true, "Take crafting materials from nearby chests.");
            Cfg.BuildFromChests = Config.Bind("Chests", "BuildFromChests", true, "Take building materials from nearby chests.");
        }

        internal static Color Colour(string hex) { ColorUtility.TryParseHtmlString(hex, out Color colour); return colour; }

        void LateUpdate() {
            InventoryGui gui = InventoryGui.instance;
            if (gui == null || gui == styled) return;
            styled = gui;
            Ui.Rect("jatify-chest", gui.m_container, new Vector2(0, 1), Vector2.zero, new Vector2(570, 40), typeof(Image));
            // The repair button leaves its plate for the end of the crafting panel's tab row.
            gui.m_repairPanel.gameObject.SetActive(false);
            RectTransform repair = (RectTransform)gui.m_repairButton.transform;
            repair.SetParent(gui.m_crafting, false);
            repair.anchorMin = repair.anchorMax = repair.pivot = Vector2.one;
            repair.anchoredPosition = new Vector2(-4, -46);
            repair.sizeDelta = new Vector2(100, 30);
            Kit.Box(repair, "jatify-repair", Colour(ThemeData.raised), Colour(ThemeData.glassLine), 8).Item1.rectTransform.SetAsFirstSibling();
            InventoryStyle.Build(gui.m_player);
        }
    }

    public static class Kit {
        // An outline filling the parent, with the fill drawn one unit inside it. Nothing is drawn
        // here, so the corner radius only stands in the signature.
        public static (Image, Image) Box(Transform parent, string name, Color fill, Color line, float radius) {
            RectTransform outline = Ui.Stretch(Ui.Rect(name, parent, Vector2.zero, Vector2.zero, Vector2.zero, typeof(Image)));
            RectTransform inside = Ui.Stretch(Ui.Rect("fill", outline, Vector2.zero, Vector2.zero, Vector2.zero, typeof(Image)));
            inside.offsetMin = Vector2.one;
            inside.offsetMax = -Vector2.one;
            outline.GetComponent<Image>().color = line;
            inside.GetComponent<Image>().color = fill;
            return (outline.GetComponent<Image>(), inside.GetComponent<Image>());
        }

        public static TextMeshProUGUI Text(Transform parent, string name, string value, TMP_FontAsset font, float size, Color colour) {
            TextMeshProUGUI text = Ui.Stretch(Ui.Rect(name, parent, Vector2.zero, Vector2.zero, Vector2.zero, typeof(TextMeshProUGUI))).GetComponent<TextMeshProUGUI>();
            text.text = value;
            text.font = font;
            text.fontSize = size;
            text.color = colour;
            return text;
        }
    }

    public static class Stock {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int InChests(Player p, string name) {
            if (!Cfg.CraftFromChests.Value && !Cfg.BuildFromChests.Value) return 0;
            return Object.FindObjectsOfType<Container>().Sum(container => container.GetInventory().CountItems(name));
        }
    }

    public static class InventoryStyle {
        // The top row of the player's inventory: sorting, then Restock and Merge, then search.
        internal static void Build(RectTransform inventory) {
            RectTransform row = Ui.Rect("jatify-top", inventory, new Vector2(0, 1), new Vector2(0, 36), new Vector2(570, 32));
            float x = Action(row, 0, "Sort", "S", 60, 6);
            x = Action(row, x, "Restock", "R", 80, 6);
            x = Action(row, x, "Merge", "M", 70, 6);
            Action(row, x, "Search", "F", 160, 6);
        }

        // Lays out one button of the row at x and returns where the next one goes.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float Action(Transform row, float x, string label, string hotkey, float width, float gap) {
            RectTransform button = Ui.Button(label, row, new Vector2(0, 0.5f), new Vector2(x, 0), new Vector2(width, 30), label + " [" + hotkey + "]");
            Kit.Box(button, "face", Plugin.Colour(Plugin.Instance.ThemeData.raised), Plugin.Colour(Plugin.Instance.ThemeData.line2), 8).Item1.rectTransform.SetAsFirstSibling();
            return x + width + gap;
        }
    }
}
