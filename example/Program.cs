/*
 * The start: a console program that does the host's part. As BepInEx it loads ConditionalConfigSync,
 * Jatify UI and Dverger Automation, then the plug-in, with their config files in the folder given
 * (default ./BepInEx/config). As the game it makes the local player, chests linked to an
 * AutoSorter, a Hopper and one chest that isn't linked, then opens the AutoSorter's panel, the
 * Hopper's, and the crafting panel with the inventory, running frames, and prints what a player
 * would see. Edit the .cfg files and run it again to see a setting's effect.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using DvergerAutomation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DvergrAutomationJatifyPatch;

string configPath = args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config");
Chainloader.Start(configPath, typeof(ConditionalConfigSync.Plugin), typeof(Jatify.UI.Plugin), typeof(DvergerAutomation.Plugin), typeof(DvergrAutomationJatifyPatchPlugin));

string settings = Path.Combine(configPath, DvergrAutomationJatifyPatchPlugin.Guid + ".cfg");
Console.WriteLine($"\n{DvergrAutomationJatifyPatchPlugin.Name} settings in {settings}:");
foreach (string line in File.ReadAllLines(settings).Where(line => line.Contains(" = "))) Console.WriteLine("  " + line);
foreach (ConditionalConfigSync.ConfigSync sync in ConditionalConfigSync.ConfigSync.All) {
    Console.WriteLine($"ConditionalConfigSync: {sync.DisplayName} {sync.CurrentVersion} ({sync.Name}), locked by {sync.LockingEntry.Key}, syncs {string.Join(", ", sync.SyncedEntries.Select(entry => entry.Key))}");
}
Console.WriteLine($"Jatify UI: CraftFromChests = {Jatify.UI.Cfg.CraftFromChests.Value}, BuildFromChests = {Jatify.UI.Cfg.BuildFromChests.Value}");

// The world: 20 and 15 wood in the chests linked to the AutoSorter, 7 in a chest that isn't.
Player.m_localPlayer = new GameObject("Player", typeof(Player)).GetComponent<Player>();
Container Chest(string name, int wood, params Type[] parts) {
    Container chest = new GameObject(name, parts.Prepend(typeof(Container)).ToArray()).GetComponent<Container>();
    chest.GetInventory().AddItem("$item_wood", wood);
    return chest;
}
Container sorter = Chest("AutoSorter", 0, typeof(AutoSorter));
sorter.GetComponent<AutoSorter>().Linked.AddRange(new[] { Chest("Chest 1", 20), Chest("Chest 2", 15) });
Container hopper = Chest("Hopper", 0, typeof(Hopper));
Chest("Unlinked chest", 7);
Console.WriteLine($"A recipe that needs wood counts {Jatify.UI.Stock.InChests(Player.m_localPlayer, "$item_wood")} wood in chests (35 linked to the AutoSorter, 7 not).");

InventoryGui gui = new GameObject("InventoryGui", typeof(RectTransform), typeof(Canvas), typeof(InventoryGui)).GetComponent<InventoryGui>();
PlayerLoop.RunFrame();

string Where(Transform transform) {
    Vector3[] corners = new Vector3[4];
    ((RectTransform)transform).GetWorldCorners(corners);
    return $"x {corners[0].x:0} to {corners[2].x:0}, y {corners[0].y:0} to {corners[2].y:0}";
}
string Hex(Color colour) => "#" + string.Concat(new[] { colour.r, colour.g, colour.b, colour.a }.Select(part => ((int)Math.Round(part * 255)).ToString("X2")));
string Look(Transform button) {
    Transform face = button.Find("DAJP_Face");
    if (face == null) return $"its own look, label '{button.Find("Text").GetComponent<TMP_Text>().text}', colour {Hex(button.GetComponent<Image>().color)}";
    TMP_Text label = face.Find("T").GetComponent<TMP_Text>();
    return $"Jatify face, label '{label.text}' in {Hex(label.color)}, outline {Hex(face.GetComponent<Image>().color)}, fill {Hex(face.Find("fill").GetComponent<Image>().color)}";
}
void Buttons(string title, string filterName) {
    PlayerLoop.RunFrame();
    Transform deposit = gui.m_container.Find("DA_DepositAllButton"), filter = gui.m_container.Find(filterName);
    Console.WriteLine($"\n{title} panel:\n  [C] button:     {Where(filter)}, {Look(filter)}\n  deposit button: {Where(deposit)}, {Look(deposit)}");
}

gui.Show(sorter);
Buttons("AutoSorter's", "DA_DepositFilterButton");
Input.mousePosition = gui.m_container.Find("DA_DepositAllButton").TransformPoint(Vector3.zero);
PlayerLoop.RunFrame();
Console.WriteLine($"  with the mouse over the deposit button: {Look(gui.m_container.Find("DA_DepositAllButton"))}");
Input.mousePosition = Vector3.zero;
gui.Show(hopper);
Buttons("Hopper's", "DA_HopperTargetButton");

gui.Show(null);
PlayerLoop.RunFrame();
Transform topRow = gui.m_player.Find("jatify-top");
Console.WriteLine("\nInventory top row: " + string.Join(", ", Enumerable.Range(0, topRow.childCount).Select(i => (RectTransform)topRow.GetChild(i)).Select(control => $"{control.name} at x {control.anchoredPosition.x:0}")));
Transform storageSwitch = gui.m_crafting.Find("DA_CraftFromStorageToggle");
Console.WriteLine($"Crafting panel:\n  Repair button:  {Where(gui.m_repairButton.transform)}");
Console.WriteLine($"  storage switch: {Where(storageSwitch)}, {(storageSwitch.Find("DAJP_Face") != null ? "Jatify face" : "its own look")}, icon shown: {storageSwitch.Find("Image").gameObject.activeInHierarchy}");
Console.WriteLine($"  wooden plate behind the Craft tab shown: {gui.m_crafting.Find("DA_CraftFromStorageBackdrop").gameObject.activeSelf}");
