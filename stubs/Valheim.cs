/*
 * Stand-in for Valheim, the game that hosts the mods: the local player, containers with their
 * inventories, the inventory screen (InventoryGui) with its container, crafting and player
 * panels, and the buttons' ButtonTextColor. The panels hold only what the mods reach for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Player : MonoBehaviour {
    public static Player m_localPlayer;
}

public class Inventory {
    readonly Dictionary<string, int> items = new();
    public void AddItem(string name, int stack) { items[name] = CountItems(name) + stack; }
    public int CountItems(string name) => items.TryGetValue(name, out int count) ? count : 0;
}

public class Container : MonoBehaviour {
    readonly Inventory m_inventory = new();
    public Inventory GetInventory() => m_inventory;
}

// Colours a button's label by whether the button can be pressed.
public class ButtonTextColor : MonoBehaviour {
    void LateUpdate() {
        TMP_Text label = GetComponentInChildren<TMP_Text>(true);
        if (label != null) label.color = GetComponent<Button>().interactable ? Color.white : new Color(0.5f, 0.5f, 0.5f);
    }
}

// Add it to the root of an overlay canvas. Show(container) opens the inventory with that
// container's panel, Show(null) with the crafting panel.
public class InventoryGui : MonoBehaviour {
    public static InventoryGui instance;
    public RectTransform m_player;
    public RectTransform m_container;
    public RectTransform m_crafting;
    public Transform m_repairPanel;
    public Button m_repairButton;
    public Container m_currentContainer;

    void Awake() {
        instance = this;
        Vector2 middle = new Vector2(0.5f, 0.5f);
        m_player = Ui.Rect("Player", transform, middle, new Vector2(-300, 150), new Vector2(570, 300), typeof(Image));
        m_container = Ui.Rect("Container", transform, middle, new Vector2(-300, -200), new Vector2(570, 300), typeof(Image));
        m_crafting = Ui.Rect("Crafting", transform, middle, new Vector2(300, 0), new Vector2(600, 600), typeof(Image));
        // The repair button sits on its wooden plate at the crafting panel's top left.
        m_repairPanel = Ui.Rect("RepairSimple", m_crafting, new Vector2(0, 1), new Vector2(10, -10), new Vector2(64, 64), typeof(Image));
        RectTransform repair = Ui.Button("RepairButton", m_repairPanel, middle, Vector2.zero, new Vector2(48, 48), "");
        Ui.Stretch(Ui.Rect("Image", repair, middle, Vector2.zero, Vector2.zero, typeof(Image)));
        m_repairButton = repair.GetComponent<Button>();
        Hide();
    }

    public void Show(Container container) {
        m_currentContainer = container;
        m_player.gameObject.SetActive(true);
        m_container.gameObject.SetActive(container != null);
        m_crafting.gameObject.SetActive(container == null);
    }

    public void Hide() {
        Show(null);
        m_player.gameObject.SetActive(false);
        m_crafting.gameObject.SetActive(false);
    }
}

// Makes the stand-ins' UI objects; not part of the game.
internal static class Ui {
    internal static RectTransform Rect(string name, Transform parent, Vector2 anchor, Vector2 position, Vector2 size, params Type[] components) {
        RectTransform rect = (RectTransform)new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray()).transform;
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    internal static RectTransform Stretch(RectTransform rect) {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        return rect;
    }

    internal static RectTransform Button(string name, Transform parent, Vector2 anchor, Vector2 position, Vector2 size, string label) {
        RectTransform button = Rect(name, parent, anchor, position, size, typeof(Image), typeof(Button), typeof(ButtonTextColor));
        Stretch(Rect("Text", button, anchor, Vector2.zero, Vector2.zero, typeof(TextMeshProUGUI))).GetComponent<TMP_Text>().text = label;
        return button;
    }
}
