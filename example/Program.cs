// The host's part, played as BepInEx and Valheim would: loads WeaponHolsterOverhaul into the `main` scene,
// spawns a local player with a sword, an axe and a shield, presses a few keys, and prints what the game shows.
using System.IO;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;
using WeaponHolsterOverhaul;
using ItemType = ItemDrop.ItemData.ItemType;

Directory.CreateDirectory(Paths.ConfigPath);
SceneManager.LoadScene("main");
var manager = new GameObject("BepInEx_Manager");
manager.AddComponent<ThreadingHelper>();
manager.AddComponent<WHOPlugin>();
new GameObject("_ZNetScene").AddComponent<ZNetScene>();

var player = new GameObject("Player").AddComponent<Player>();
Player.m_localPlayer = player;
Item("Iron sword", ItemType.OneHandedWeapon, 0, 0);
Item("Bronze axe", ItemType.OneHandedWeapon, 1, 0);
Item("Wood shield", ItemType.Shield, 3, 1);
player.OnSpawned();
var grid = new GameObject("InventoryGrid").AddComponent<InventoryGrid>();
grid.m_gridRoot = new GameObject("Grid root");
grid.UpdateInventory(player.GetInventory());

System.Console.WriteLine("Pointing at the shield, pressing 1:");
grid.m_elements[1 * 8 + 3].OnPointerEnter();
Input.RunFrame(manager, KeyCode.Alpha1);
grid.m_elements[1 * 8 + 3].OnPointerExit();
player.UseHotbarItem(1);
Show("Hotbar 1");
player.UseHotbarItem(2);
Show("Hotbar 2");
Input.RunFrame(manager, KeyCode.BackQuote);
Show("Unequip key");
Object.Destroy(manager);

void Item(string name, ItemType type, int x, int y) {
    var item = new ItemDrop.ItemData();
    item.m_shared.m_name = name;
    item.m_shared.m_itemType = type;
    player.GetInventory().AddItem(item, x, y);
}

void Show(string step) {
    var shown = player.m_visEquipment;
    System.Console.WriteLine($"{step}: in hand [{shown.m_rightItem}] [{shown.m_leftItem}], on the back [{shown.m_rightBackItem}] [{shown.m_leftBackItem}]");
}
