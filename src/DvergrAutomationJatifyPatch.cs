/*
 * Adds a settings layer between two inventory UI mods and wires them together once both are
 * loaded. Awake binds every setting first and, when ConditionalConfigSync is loaded, registers the
 * lock and the shared chest setting with it. Then it sets up three reflection bridges:
 * JatifyChests keeps Jatify's own take-from-chests settings off, StorageCount adds Dverger
 * Automation's storage to Jatify's ingredient count through a Harmony postfix, and JatifyKit
 * reaches Jatify's UI builders and theme colours. Finally it adds the DepositButtons component,
 * which every frame dresses the container's buttons through ButtonSkin and moves the deposit
 * button. Each bridge that fails to resolve only turns its own feature off and logs a warning.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace DvergrAutomationJatifyPatch
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(JatifyGuid, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(AutomationGuid, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(ConfigSyncGuid, BepInDependency.DependencyFlags.HardDependency)]
    public class DvergrAutomationJatifyPatchPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.drabevex.dvergrautomationjatifypatch";
        public const string Name = "Dvergr Automation Jatify Patch";
        public const string Version = "1.0.1";

        internal const string JatifyGuid = "jatify.ui";
        internal const string AutomationGuid = "MidngightsFX.DvergerAutomation";
        internal const string ConfigSyncGuid = "_shudnal.ConditionalConfigSync";

        internal static ManualLogSource Log;

        /// <summary>
        /// Set once in Awake from the loaded plugin list and checked before every ConfigSyncCompat
        /// call.
        /// </summary>
        internal static bool ConfigSyncAvailable;
        /// <summary>
        /// Registered as the locking entry rather than through BindShared.
        /// </summary>
        internal static ConfigEntry<bool> ConfigLocked;

        /// <summary>
        /// Of the settings below, only this one goes through BindShared; the four Jatify UI entries
        /// are plain local settings.
        /// </summary>
        internal static ConfigEntry<bool> TurnOffJatifyChests;
        internal static ConfigEntry<bool> StorageCounts;
        internal static ConfigEntry<bool> MoveDepositButton;
        internal static ConfigEntry<bool> StyleButtons;
        internal static ConfigEntry<bool> StyleStorageSwitch;

        void Awake()
        {
            Log = Logger;
            // Read before any binding, because BindShared consults it.
            ConfigSyncAvailable = Chainloader.PluginInfos.ContainsKey(ConfigSyncGuid);
            if (ConfigSyncAvailable)
            {
                // Must come before AddLockingConfigEntry and BindShared, which cast the object
                // this creates.
                ConfigSyncCompat.Initialize(Guid, Name, Version);
            }

            ConfigLocked = Config.Bind("General", "Lock Configuration", true,
                "If on, the configuration is locked and can be changed by server admins only. Requires ConditionalConfigSync.");

            if (ConfigSyncAvailable)
            {
                ConfigSyncCompat.AddLockingConfigEntry(ConfigLocked);
            }

            // Bound before JatifyChests.Setup, which reads its value and subscribes to its
            // SettingChanged.
            TurnOffJatifyChests = BindShared("Chests", "TurnOffJatifyChests", true,
                new ConfigDescription("Keeps Jatify UI's CraftFromChests and BuildFromChests switched off, so only Dverger Automation takes materials from storage. With both on, a craft could take its materials twice. Turning this off doesn't switch Jatify's settings back on; do that in Jatify's own config."));
            StorageCounts = Config.Bind("Jatify UI", "StorageCounts", true,
                "Count what the AutoSorter's linked chests and Hoppers hold in Jatify's recipe requirements, so a recipe you can make from storage shows as ready instead of missing materials.");
            MoveDepositButton = Config.Bind("Jatify UI", "MoveDepositButton", true,
                "Put the AutoSorter's and the Hopper's deposit button right under their [C] button.");
            StyleButtons = Config.Bind("Jatify UI", "StyleButtons", true,
                "Give the deposit and [C] buttons Jatify's look.");
            StyleStorageSwitch = Config.Bind("Jatify UI", "StyleStorageSwitch", true,
                "Show Dverger Automation's craft-from-storage switch as a Jatify button beside Repair, and hide the wooden plate it leaves behind the Craft tab.");

            // The settings above are bound even when a dependency is missing, so they still appear
            // in the config file.
            bool jatify = Chainloader.PluginInfos.ContainsKey(JatifyGuid);
            bool automation = Chainloader.PluginInfos.ContainsKey(AutomationGuid);
            if (!jatify || !automation)
            {
                // If Jatify UI is missing the message names Jatify UI, even when both are absent;
                // otherwise Dverger Automation must be the missing one.
                Log.LogInfo((jatify ? "Dverger Automation" : "Jatify UI") + " isn't installed; nothing to do.");
                return;
            }

            // Keyed by this plugin's GUID; only StorageCount patches through it.
            Harmony harmony = new Harmony(Guid);
            if (!JatifyChests.Setup())
            {
                Log.LogWarning("Jatify UI's chest settings have changed; TurnOffJatifyChests can't work.");
            }
            // Reading Ready runs JatifyKit's one-time lookup; a failure here is only logged, since
            // DepositButtons checks Ready again each frame and leaves the buttons undressed.
            if (!JatifyKit.Ready)
            {
                Log.LogWarning("Jatify UI has changed; the deposit buttons keep their own look.");
            }
            // On failure nothing is patched, so Jatify's count stays as it is.
            if (!StorageCount.Setup(harmony))
            {
                Log.LogWarning("Jatify UI or Dverger Automation has changed; StorageCounts is turned off.");
            }

            // Both components are added whatever the setup results above, and run for as long as
            // the plugin's GameObject lives.
            gameObject.AddComponent<DepositButtons>();
            gameObject.AddComponent<StorageSwitch>();
        }

        /// <summary>
        /// Binds like Config.Bind and also hands the entry to ConditionalConfigSync when it is
        /// loaded.
        /// </summary>
        ConfigEntry<T> BindShared<T>(string section, string key, T value, ConfigDescription description)
        {
            ConfigEntry<T> entry = Config.Bind(section, key, value, description);
            if (ConfigSyncAvailable)
            {
                ConfigSyncCompat.AddConfigEntry(entry);
            }
            return entry;
        }
    }

    // Jatify's own take-from-chests settings, kept switched off while TurnOffJatifyChests is on.
    internal static class JatifyChests
    {
        /// <summary>
        /// Jatify's own entries, found by reflection; both stay null when Setup fails, which
        /// JatifyCounts relies on.
        /// </summary>
        internal static ConfigEntry<bool> Craft;
        internal static ConfigEntry<bool> Build;

        internal static bool Setup()
        {
            // Looked up by full name; null when Jatify has no such type.
            Type cfg = AccessTools.TypeByName("Jatify.UI.Cfg");
            if (cfg == null)
            {
                return false;
            }
            // A missing field gives null through the null-conditional, and a field of another type
            // gives null through the as-cast.
            Craft = AccessTools.Field(cfg, "CraftFromChests")?.GetValue(null) as ConfigEntry<bool>;
            Build = AccessTools.Field(cfg, "BuildFromChests")?.GetValue(null) as ConfigEntry<bool>;
            if (Craft == null || Build == null)
            {
                return false;
            }
            // Any change to Jatify's two settings or to TurnOffJatifyChests re-runs Apply, so
            // switching either back on in Jatify's config is undone at once while
            // TurnOffJatifyChests is on.
            Craft.SettingChanged += (sender, args) => Apply();
            Build.SettingChanged += (sender, args) => Apply();
            DvergrAutomationJatifyPatchPlugin.TurnOffJatifyChests.SettingChanged += (sender, args) => Apply();
            // Applies the current state once, before any setting has changed.
            Apply();
            return true;
        }

        /// <summary>
        /// Writing false raises that entry's SettingChanged, which calls Apply again; the second
        /// pass finds it already false, so the recursion stops after one step.
        /// </summary>
        static void Apply()
        {
            // When off, Jatify's settings are left exactly as they are, not restored.
            if (!DvergrAutomationJatifyPatchPlugin.TurnOffJatifyChests.Value)
            {
                return;
            }
            if (Craft.Value)
            {
                Craft.Value = false;
                DvergrAutomationJatifyPatchPlugin.Log.LogInfo("Switched off Jatify UI's CraftFromChests; Dverger Automation crafts from storage instead.");
            }
            if (Build.Value)
            {
                Build.Value = false;
                DvergrAutomationJatifyPatchPlugin.Log.LogInfo("Switched off Jatify UI's BuildFromChests; Dverger Automation builds from storage instead.");
            }
        }

        /// <summary>
        /// True only when both entries were found and at least one is on; for example,
        /// TurnOffJatifyChests off and CraftFromChests switched on in Jatify gives true, and
        /// StorageCount then adds nothing.
        /// </summary>
        internal static bool JatifyCounts => Craft != null && Build != null && (Craft.Value || Build.Value);
    }

    // Adds what Dverger Automation's storage holds to Jatify's chest count.
    internal static class StorageCount
    {
        /// <summary>
        /// Bound once in Setup to Dverger Automation's methods so the postfix calls them without
        /// reflection.
        /// </summary>
        static Func<Player, List<Container>> poolFor;
        static Func<List<Container>, string, int> countAvailable;
        /// <summary>
        /// Set by the first exception in the postfix and never cleared, so counting stays off for
        /// the session.
        /// </summary>
        static bool failed;

        internal static bool Setup(Harmony harmony)
        {
            Type stock = AccessTools.TypeByName("Jatify.UI.Stock");
            Type network = AccessTools.TypeByName("DvergerAutomation.ContainerNetwork");
            Type craft = AccessTools.TypeByName("DvergerAutomation.CraftFromStoragePatches");
            // Each lookup short-circuits to null when its type is missing, and all three must
            // resolve before anything is bound.
            MethodInfo inChests = stock != null ? AccessTools.Method(stock, "InChests", new[] { typeof(Player), typeof(string) }) : null;
            MethodInfo poolFor = network != null ? AccessTools.Method(network, "PoolFor", new[] { typeof(Player) }) : null;
            MethodInfo countAvailable = craft != null ? AccessTools.Method(craft, "CountAvailable", new[] { typeof(List<Container>), typeof(string) }) : null;
            if (inChests == null || poolFor == null || countAvailable == null)
            {
                return false;
            }
            try
            {
                // Qualified with the class name because the locals above share these fields'
                // names.
                StorageCount.poolFor = AccessTools.MethodDelegate<Func<Player, List<Container>>>(poolFor);
                StorageCount.countAvailable = AccessTools.MethodDelegate<Func<List<Container>, string, int>>(countAvailable);
            }
            catch (Exception error)
            {
                DvergrAutomationJatifyPatchPlugin.Log.LogWarning("Couldn't read Dverger Automation's storage: " + error.Message);
                return false;
            }
            // Patched last, once both delegates exist, so the postfix never runs with a null
            // delegate.
            harmony.Patch(inChests, postfix: new HarmonyMethod(typeof(StorageCount), "CountPostfix"));
            return true;
        }

        /// <summary>
        /// Harmony fills p and name by matching the original method's parameter names, and __result
        /// is its return value, changed in place.
        /// </summary>
        static void CountPostfix(Player p, string name, ref int __result)
        {
            // Only the local player is counted, since the storage pool is looked up per player.
            if (failed || !DvergrAutomationJatifyPatchPlugin.StorageCounts.Value || p == null || p != Player.m_localPlayer)
            {
                return;
            }
            if (JatifyChests.JatifyCounts)
            {
                return; // Jatify counts chests itself; don't count twice
            }
            try
            {
                List<Container> pool = poolFor(p);
                // A null or empty pool adds nothing; for example, Jatify reporting 3 and the pool
                // holding 5 gives 8.
                if (pool != null && pool.Count > 0)
                {
                    __result += countAvailable(pool, name);
                }
            }
            catch (Exception error)
            {
                failed = true;
                DvergrAutomationJatifyPatchPlugin.Log.LogWarning("Counting Dverger Automation's storage failed and is turned off: " + error);
            }
        }
    }

    // Jatify's kit, reached by reflection: if any of it changes, the default colours are used instead.
    internal static class JatifyKit
    {
        /// <summary>
        /// Makes Init run once; after a failure ready stays false and the lookup is not retried.
        /// </summary>
        static bool tried;
        static bool ready;
        static FieldInfo pluginInstance;
        static PropertyInfo themeData;
        static MethodInfo box;
        static MethodInfo text;
        static FieldInfo fontMedium;

        /// <summary>
        /// Runs the lookup on first read and returns the cached result afterwards.
        /// </summary>
        internal static bool Ready
        {
            get { Init(); return ready; }
        }

        static void Init()
        {
            if (tried)
            {
                return;
            }
            tried = true;
            try
            {
                Type plugin = AccessTools.TypeByName("Jatify.UI.Plugin");
                Type kit = AccessTools.TypeByName("Jatify.UI.Kit");
                Type fonts = AccessTools.TypeByName("Jatify.UI.Fonts");
                if (plugin == null || kit == null || fonts == null)
                {
                    return;
                }
                pluginInstance = AccessTools.Field(plugin, "Instance");
                themeData = AccessTools.Property(plugin, "ThemeData");
                // Matched by exact parameter types, so any change to these signatures leaves the
                // method null and ready false.
                box = AccessTools.Method(kit, "Box", new[] { typeof(Transform), typeof(string), typeof(Color), typeof(Color), typeof(float) });
                text = AccessTools.Method(kit, "Text", new[] { typeof(Transform), typeof(string), typeof(string), typeof(TMPro.TMP_FontAsset), typeof(float), typeof(Color) });
                // Not part of ready; when it is missing, Medium returns null and Text receives a
                // null font.
                fontMedium = AccessTools.Field(fonts, "Medium");
                ready = pluginInstance != null && themeData != null && box != null && text != null;
            }
            catch (Exception)
            {
                ready = false;
            }
        }

        /// <summary>
        /// Reads a string field of that name from Jatify's current theme and parses it as HTML
        /// colour, adding a leading # when absent, so "abcdef" becomes "#abcdef"; a missing theme,
        /// a missing or empty field, an unparsable value or any exception gives the fallback.
        /// ButtonSkin calls this every frame, so the lookup is repeated each time.
        /// </summary>
        internal static Color Colour(string name, Color fallback)
        {
            try
            {
                object instance = pluginInstance?.GetValue(null);
                object theme = instance != null ? themeData.GetValue(instance, null) : null;
                // The field is looked up on the theme's runtime type, and a non-string value gives
                // null.
                string value = theme != null ? AccessTools.Field(theme.GetType(), name)?.GetValue(theme) as string : null;
                if (!string.IsNullOrEmpty(value) && ColorUtility.TryParseHtmlString(value.StartsWith("#") ? value : "#" + value, out Color colour))
                {
                    return colour;
                }
            }
            catch (Exception)
            {
                // fall through to the default
            }
            return fallback;
        }

        internal static TMPro.TMP_FontAsset Medium => fontMedium?.GetValue(null) as TMPro.TMP_FontAsset;

        /// <summary>
        /// Only valid while Ready is true, since box is null otherwise. Jatify's Box result is read
        /// through its Item1 and Item2 fields: Item1 is returned and Item2 goes out as the fill.
        /// Both have raycasts turned off so clicks reach the button's own image.
        /// </summary>
        internal static Image Box(Transform parent, string name, Color fill, Color line, float radius, out Image fillImage)
        {
            fillImage = null;
            object pair = box.Invoke(null, new object[] { parent, name, fill, line, radius });
            if (pair == null)
            {
                return null;
            }
            fillImage = AccessTools.Field(pair.GetType(), "Item2")?.GetValue(pair) as Image;
            Image line2 = AccessTools.Field(pair.GetType(), "Item1")?.GetValue(pair) as Image;
            if (line2 != null)
            {
                line2.raycastTarget = false;
            }
            if (fillImage != null)
            {
                fillImage.raycastTarget = false;
            }
            return line2;
        }

        /// <summary>
        /// Same precondition as Box; a result that isn't a TextMeshProUGUI comes back as null.
        /// </summary>
        internal static TMPro.TextMeshProUGUI Text(Transform parent, string name, string value, TMPro.TMP_FontAsset font, float size, Color colour)
        {
            return text.Invoke(null, new object[] { parent, name, value, font, size, colour }) as TMPro.TextMeshProUGUI;
        }
    }

    // One button's face: Jatify's box with its own caption, and the button's own face hidden.
    internal sealed class ButtonSkin
    {
        /// <summary>
        /// The button currently dressed, or null once released.
        /// </summary>
        internal Transform Target;
        /// <summary>
        /// A fixed caption; when empty, the button's own caption is mirrored instead.
        /// </summary>
        internal string Text;

        Image faceLine;
        Image faceFill;
        TMPro.TextMeshProUGUI faceText;
        Image buttonImage;
        /// <summary>
        /// These saved values are what Release puts back.
        /// </summary>
        Color buttonColour;
        TMPro.TMP_Text originalText;
        Vector3 originalTextScale;
        Behaviour textColour;
        Selectable.Transition originalTransition;
        float fontSize;

        /// <summary>
        /// False once the face has been destroyed, since Unity's null check then succeeds, so Skin
        /// takes the button again.
        /// </summary>
        internal bool Holds(Transform target)
        {
            return Target != null && Target == target && faceLine != null;
        }

        internal void Take(Transform target, float size)
        {
            // Restores any earlier button first, so taking the same button again is a clean
            // restore-and-reapply.
            Release();
            Target = target;
            fontSize = size;

            Button button = target.GetComponent<Button>();
            if (button != null)
            {
                // The button's own transition would recolour it.
                originalTransition = button.transition;
                button.transition = Selectable.Transition.None;
            }
            // The button's image stays as the click target, made clear.
            buttonImage = target.GetComponent<Image>();
            if (buttonImage != null)
            {
                buttonColour = buttonImage.color;
                // Fully transparent but still a raycast target, so the button keeps receiving
                // clicks.
                buttonImage.color = new Color(0f, 0f, 0f, 0f);
                buttonImage.raycastTarget = true;
            }
            // The game's own hover colouring would fight the highlight below.
            textColour = target.GetComponent("ButtonTextColor") as Behaviour;
            if (textColour != null)
            {
                textColour.enabled = false;
            }
            // Ours instead: the original caption keeps its layout but draws nowhere.
            originalText = target.GetComponentInChildren<TMPro.TMP_Text>(true);
            if (originalText != null)
            {
                originalTextScale = originalText.transform.localScale;
                // Zero scale keeps the caption's layout and text, which Label keeps reading, while
                // it draws nothing.
                originalText.transform.localScale = Vector3.zero;
            }

            // A null result throws on the next line; DepositButtons catches that and turns styling
            // off.
            faceLine = JatifyKit.Box(target, "DAJP_Face", JatifyKit.Colour("raised", new Color(0.16f, 0.17f, 0.19f)), JatifyKit.Colour("line2", new Color(1f, 1f, 1f, 0.16f)), 8f, out faceFill);
            RectTransform face = faceLine.rectTransform;
            face.anchorMin = Vector2.zero;
            face.anchorMax = Vector2.one;
            face.offsetMin = Vector2.zero;
            face.offsetMax = Vector2.zero;
            face.localScale = Vector3.one;
            // First sibling, so it draws behind the button's other children.
            face.SetAsFirstSibling();

            // The requested size is the ceiling; auto-sizing shrinks a long caption down to 9, so
            // the deposit button's 15 ranges from 15 to 9.
            faceText = JatifyKit.Text(face, "T", Label(), JatifyKit.Medium, fontSize, JatifyKit.Colour("dim", new Color(0.7f, 0.7f, 0.73f)));
            faceText.alignment = TMPro.TextAlignmentOptions.Center;
            faceText.richText = true;
            faceText.enableAutoSizing = true;
            faceText.fontSizeMin = 9f;
            faceText.fontSizeMax = fontSize;
            RectTransform fill = faceText.rectTransform;
            fill.anchorMin = Vector2.zero;
            fill.anchorMax = Vector2.one;
            // Leaves 6 units of padding on each side.
            fill.offsetMin = new Vector2(6f, 0f);
            fill.offsetMax = new Vector2(-6f, 0f);
        }

        string Label()
        {
            return !string.IsNullOrEmpty(Text) ? Text : (originalText != null ? originalText.text : "");
        }

        /// <summary>
        /// Called every frame by DepositButtons, because hover and interactable can change at any
        /// moment; the text is only written when it differs.
        /// </summary>
        internal void Update()
        {
            if (faceLine == null || Target == null)
            {
                return;
            }
            string label = Label();
            if (faceText.text != label)
            {
                faceText.text = label;
            }
            bool interactable = true;
            Button button = Target.GetComponent<Button>();
            if (button != null)
            {
                interactable = button.interactable;
            }
            // A disabled button never lights up, even under the pointer.
            bool lit = interactable && Hovered(Target);
            faceLine.color = lit ? JatifyKit.Colour("accent", new Color(0.13f, 0.84f, 0.49f)) : JatifyKit.Colour("line2", new Color(1f, 1f, 1f, 0.16f));
            if (faceFill != null)
            {
                faceFill.color = lit ? JatifyKit.Colour("accentSoft", new Color(0.13f, 0.84f, 0.49f, 0.14f)) : JatifyKit.Colour("raised", new Color(0.16f, 0.17f, 0.19f));
            }
            // Three states: disabled is muted, lit is white, and otherwise the theme's normal text
            // colour is used.
            faceText.color = !interactable ? JatifyKit.Colour("mute", new Color(0.5f, 0.5f, 0.54f)) : (lit ? Color.white : JatifyKit.Colour("text", new Color(0.92f, 0.93f, 0.93f)));
        }

        static bool Hovered(Transform target)
        {
            RectTransform rect = target as RectTransform;
            if (rect == null)
            {
                return false;
            }
            Canvas canvas = rect.GetComponentInParent<Canvas>();
            // Screen-space overlay canvases take a null camera, as RectTransformUtility expects;
            // other modes use the root canvas's camera.
            Camera camera = canvas != null && canvas.rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.worldCamera : null;
            return RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition, camera);
        }

        /// <summary>
        /// Puts back everything Take changed, but only while a target is held; destroying the face
        /// also removes its caption, which is its child. The references are cleared either way, and
        /// fontSize and originalTransition are simply overwritten by the next Take.
        /// </summary>
        internal void Release()
        {
            if (Target != null)
            {
                if (faceLine != null)
                {
                    UnityEngine.Object.Destroy(faceLine.gameObject);
                }
                if (originalText != null)
                {
                    originalText.transform.localScale = originalTextScale;
                }
                if (textColour != null)
                {
                    textColour.enabled = true;
                }
                if (buttonImage != null)
                {
                    buttonImage.color = buttonColour;
                }
                Button button = Target.GetComponent<Button>();
                if (button != null)
                {
                    button.transition = originalTransition;
                }
            }
            Target = null;
            faceLine = null;
            faceFill = null;
            faceText = null;
            originalText = null;
            textColour = null;
            buttonImage = null;
        }
    }

    // The AutoSorter's and the Hopper's deposit buttons: dressed in Jatify's look and placed under their filter button.
    internal sealed class DepositButtons : MonoBehaviour
    {
        /// <summary>
        /// Child names looked up directly under the container panel.
        /// </summary>
        const string Deposit = "DA_DepositAllButton";
        const string SorterFilter = "DA_DepositFilterButton";
        const string HopperFilter = "DA_HopperTargetButton";
        /// <summary>
        /// The gap, in the parent's local units, between the filter's bottom and the deposit
        /// button's top.
        /// </summary>
        const float Gap = 6f;

        /// <summary>
        /// The deposit button gets the fixed caption "D"; the two filter skins mirror their own
        /// captions.
        /// </summary>
        readonly ButtonSkin depositSkin = new ButtonSkin { Text = "D" };
        readonly ButtonSkin sorterSkin = new ButtonSkin();
        readonly ButtonSkin hopperSkin = new ButtonSkin();
        /// <summary>
        /// Reused by Bounds so no array is allocated each frame.
        /// </summary>
        readonly Vector3[] corners = new Vector3[4];

        bool failed;

        /// <summary>
        /// Any exception from Tick turns this component off for the session and releases every skin
        /// so the buttons get their own look back; a failure during that release is ignored.
        /// </summary>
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
            // While the inventory GUI or its container panel isn't showing, nothing changes and
            // the skins keep their state.
            InventoryGui gui = InventoryGui.instance;
            if (gui == null || gui.m_container == null || !gui.m_container.gameObject.activeInHierarchy)
            {
                return;
            }

            Transform container = gui.m_container;
            // An inactive button counts as absent.
            RectTransform deposit = Active(container, Deposit);
            RectTransform sorterFilter = Active(container, SorterFilter);
            RectTransform hopperFilter = Active(container, HopperFilter);
            // The sorter's filter wins when both are present.
            RectTransform filter = sorterFilter != null ? sorterFilter : hopperFilter;

            // Only dressed when Jatify's chest panel is there.
            bool style = DvergrAutomationJatifyPatchPlugin.StyleButtons.Value && JatifyKit.Ready && container.Find("jatify-chest") != null;
            Skin(depositSkin, deposit, style, 15f);
            Skin(sorterSkin, sorterFilter, style, 16f);
            Skin(hopperSkin, hopperFilter, style, 16f);

            // Both must share a parent, because PlaceUnder measures and moves in that parent's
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

        /// <summary>
        /// With style off any held button is released; an absent button leaves the skin untouched.
        /// A different or rebuilt button object is taken afresh, and the face is then refreshed
        /// every frame.
        /// </summary>
        static void Skin(ButtonSkin skin, RectTransform button, bool style, float size)
        {
            if (!style)
            {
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
            if (!skin.Holds(button))
            {
                skin.Take(button, size);
            }
            skin.Update();
        }

        /// <summary>
        /// Aligns the deposit button's right edge with the filter's and puts its top Gap below the
        /// filter's bottom. For example, filter min.y -40 and max.x 100 with deposit max.x 90 and
        /// max.y 10 give a move of (10, -40 - 6 - 10) = (10, -56).
        /// </summary>
        void PlaceUnder(RectTransform deposit, RectTransform filter)
        {
            Transform space = deposit.parent;
            Bounds(filter, space, out Vector2 filterMin, out Vector2 filterMax);
            Bounds(deposit, space, out Vector2 buttonMin, out Vector2 buttonMax);

            Vector2 move = new Vector2(filterMax.x - buttonMax.x, filterMin.y - Gap - buttonMax.y);
            // Squared length, so anything under half a unit counts as in place.
            if (move.sqrMagnitude < 0.25f)
            {
                return; // already there; saves another write every frame while the panel is open
            }
            // The bounds are measured in the parent's space, which is also the space localPosition
            // lives in, so the offset is added directly.
            deposit.localPosition += new Vector3(move.x, move.y, 0f);
        }

        /// <summary>
        /// Gives the axis-aligned box around the four world corners in space's local coordinates,
        /// so rotation and scale on either side are accounted for.
        /// </summary>
        void Bounds(RectTransform rect, Transform space, out Vector2 min, out Vector2 max)
        {
            rect.GetWorldCorners(corners);
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = space.InverseTransformPoint(corners[i]);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
        }
    }
}
