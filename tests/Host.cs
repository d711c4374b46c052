// The host's part for the tests: BepInEx loads the plug-in into the `main` scene, a local player spawns with
// a sword in hotbar slot 1, an axe in slot 2, a shield and a torch, and the inventory grid is shown. Each test unloads it again.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeaponHolsterOverhaul.Tests;

/// <summary>
/// Tests share static state and the config file, so the assembly runs them one at a time.
/// </summary>
public abstract class Host : IDisposable {
    protected static readonly string ConfigFile = Path.Combine(Paths.ConfigPath, "seltetor.WeaponHolsterOverhaul.cfg");
    protected readonly GameObject m_manager = new("BepInEx_Manager");
    protected Player m_player;
    protected InventoryGrid m_grid;
    protected ItemDrop.ItemData m_sword, m_axe, m_shield, m_torch;

    protected Host() {
        Directory.CreateDirectory(Paths.ConfigPath);
        // Each test starts from the default config.
        File.Delete(ConfigFile);
        SceneManager.LoadScene("main");
        m_manager.AddComponent<ThreadingHelper>();
        m_manager.AddComponent<WHOPlugin>();
        Spawn(new Dictionary<string, string>());
    }

    // The local player spawns with its saved texts and an inventory loaded as saved.
    protected void Spawn(Dictionary<string, string> savedTexts) {
        if (m_player != null) Object.Destroy(m_player.gameObject);
        m_player = new GameObject("Player").AddComponent<Player>();
        // Set before the grid gets its inventory, because the grid patch only hooks the local
        // player's inventory.
        Player.m_localPlayer = m_player;
        // A copy, so the new player doesn't share the dictionary of the one it replaces.
        m_player.m_knownTexts = new Dictionary<string, string>(savedTexts);
        m_sword = Item("Iron sword", ItemType.OneHandedWeapon, 0, 0);
        m_axe = Item("Bronze axe", ItemType.OneHandedWeapon, 1, 0);
        // The shield and the torch lie outside row 0, so they have no hotbar slot.
        m_shield = Item("Wood shield", ItemType.Shield, 3, 1);
        m_torch = Item("Torch", ItemType.Torch, 4, 1);
        m_player.OnSpawned();
        m_grid = new GameObject("InventoryGrid").AddComponent<InventoryGrid>();
        m_grid.m_gridRoot = new GameObject("Grid root");
        m_grid.UpdateInventory(m_player.GetInventory());
    }

    protected ItemDrop.ItemData Item(string name, ItemType type, int x, int y) {
        var item = new ItemDrop.ItemData();
        item.m_shared.m_name = name;
        item.m_shared.m_itemType = type;
        m_player.GetInventory().AddItem(item, x, y);
        return item;
    }

    protected void Frame(params KeyCode[] keys) => Input.RunFrame(m_manager, keys);

    // Points at the item in the inventory grid, presses the keys, and moves the pointer away.
    protected void PressOn(ItemDrop.ItemData item, params KeyCode[] keys) {
        // Slots run row by row: the shield at (3, 1) with width 8 is slot 11.
        var slot = m_grid.m_elements[item.m_gridPos.y * m_player.GetInventory().GetWidth() + item.m_gridPos.x];
        slot.OnPointerEnter();
        Frame(keys);
        slot.OnPointerExit();
    }

    /// <summary>
    /// Throws when no message has been shown.
    /// </summary>
    protected string LastMessage => MessageHud.m_messages[^1];

    protected void AssertShown(string rightHand, string leftHand, string rightBack, string leftBack) {
        var shown = m_player.m_visEquipment;
        Assert.Equal((rightHand, leftHand, rightBack, leftBack), (shown.m_rightItem, shown.m_leftItem, shown.m_rightBackItem, shown.m_leftBackItem));
    }

    public void Dispose() {
        Object.Destroy(m_player.gameObject);
        Object.Destroy(m_manager);
    }
}
