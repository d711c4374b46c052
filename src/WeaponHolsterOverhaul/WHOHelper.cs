using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace WeaponHolsterOverhaul.WHO.Utils;

internal static class WHOHelper {
    /// <summary>
    /// Number keys 1–8 pair the hovered item with hotbar slots 1–8. Update only gets here while
    /// holsterOn is set.
    /// </summary>
    public static void SetControls()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            SheathHotbarWeapons(1);
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            SheathHotbarWeapons(2);
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            SheathHotbarWeapons(3);
        }

        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            SheathHotbarWeapons(4);
        }

        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            SheathHotbarWeapons(5);
        }

        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            SheathHotbarWeapons(6);
        }

        if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            SheathHotbarWeapons(7);
        }

        if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            SheathHotbarWeapons(8);
        }
    }
    
    /// <summary>
    /// Undoes every subscription made in HolsterInit and OnAction so that no handler outlives the
    /// plugin.
    /// </summary>
    public static void OnDeactivate() {
        if (WHOPlugin.inventoryGrid != null && WHOPlugin.inventoryGrid.m_gridRoot != null) {
            UIInputHandler[] uiInputHandlers = WHOPlugin.inventoryGrid.m_gridRoot.GetComponentsInChildren<UIInputHandler>();
            if (uiInputHandlers is not null) {
                foreach (UIInputHandler uiInputHandler in uiInputHandlers) {
                    uiInputHandler.m_onPointerEnter -= OnPointerEnter;
                    uiInputHandler.m_onPointerExit -= OnPointerExit;
                }
            }
        }

        Player player = Player.m_localPlayer;
        if (WHOPlugin.setPlayerInventory && player != null) {
            player.GetInventory().m_onChanged -= InvOnChanged;
        }

        WHOPlugin.OnCharacterRemove -= HolsterInit;
        WHOPlugin.OnCharacterDeactivate -= ResetHolster;
    }

    public static void OnAction() {
        WHOPlugin.OnCharacterRemove += HolsterInit;
        WHOPlugin.OnCharacterDeactivate += ResetHolster;
    }

    /// <summary>
    /// Rebuilds the pairings from the "WeaponSheath" string saved on the character. Entries are
    /// "slot,x,y" and are separated by ':'.
    /// </summary>
    public static void HolsterInit() {

        Player p = Player.m_localPlayer;

        // Nothing loads without a local player. The dictionary then keeps whatever it held before.
        if ((p == null) || (p.GetInventory() == null)) return;

        WHOPlugin.weaponHolsters.Clear();
        WHOPlugin.extraWeaponHolster.Clear();

        string load = p.GetString("WeaponSheath");
        if (!string.IsNullOrEmpty(load)) {
            // RemoveEmptyEntries drops the empty strings that removed pairings leave behind, as in
            // "2,4,3::5,1,2".
            var savedHolsters = load.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var save in savedHolsters) {
                var holster = WeaponHolster.LoadFromArray(save);
                // Entries whose items can't be found, or whose trigger is no longer one-handed,
                // are left out.
                if (holster is not null && holster.triggerWeapon != null) {
                    WHOPlugin.weaponHolsters.Add(holster.triggerWeapon, holster);
                }
            }
        }
        var inventory = p.GetInventory();
        inventory.m_onChanged += InvOnChanged;

        WHOPlugin.setPlayerInventory = true;
    }

    /// <summary>
    /// After any inventory change, flags each pairing whose trigger weapon left its hotbar slot or
    /// whose sheathed item moved from its saved grid cell. The save is rewritten only if something
    /// was flagged.
    /// </summary>
    private static void InvOnChanged()
    {
        Player localPlayer = Player.m_localPlayer;
        Inventory inventory = localPlayer?.GetInventory();
        if (inventory == null) return;
        bool pairRemoved = false;
        foreach (var weaponHolster in
                 from weaponHolster in WHOPlugin.weaponHolsters.Values
                 where !weaponHolster.invRemove
                 where (weaponHolster.triggerWeapon == null || weaponHolster.sheathedWeapon == null || inventory.GetItemAt(weaponHolster.invSlot - 1, 0) != weaponHolster.triggerWeapon) || (inventory.GetItemAt(weaponHolster.invPosX, weaponHolster.invPosY) != weaponHolster.sheathedWeapon)
                 select weaponHolster) {
            // A pairing that has already lost an item is dropped silently, without a message.
            if (weaponHolster.triggerWeapon != null && weaponHolster.sheathedWeapon != null) {
                localPlayer.Message(MessageHud.MessageType.Center, "<size=28><color=red>" + weaponHolster.triggerWeapon.m_shared.m_name + "</color> to <color=red>" + weaponHolster.sheathedWeapon.m_shared.m_name + "</color> pairing remove.</size>");
            }
            weaponHolster.invRemove = true;
            pairRemoved = true;
        }

        if (pairRemoved)
            StoreSheathedWeapon();
    }

    private static void ResetHolster()
    {
        WHOPlugin.setInventoryGrid = false;
        WHOPlugin.weaponHolsters.Clear();
    }

    /// <summary>
    /// Both helpers ignore the player argument and always use the local player's m_knownTexts.
    /// </summary>
    private static void SetString(this Player player, string key, string value) {
        Player p = Player.m_localPlayer;
        if (p == null) return;
        p.m_knownTexts[key] = value;
    }
    private static string GetString(this Player player, string key, string defaultValue = null) {
        Player p = Player.m_localPlayer;
        return p == null ? defaultValue : p.m_knownTexts.TryGetValue(key, out string val) ? val : defaultValue;
    }

    private static string ToConstructString<T>(this IEnumerable<T> p)
    {
        return string.Join(":", p);
    }
    public static void StoreSheathedWeapon()
    {
        var player = Player.m_localPlayer;
        // Flagged holsters turn into empty strings. So "1,3,2:" loses its trailing ':', while an
        // empty entry in the middle is skipped on load.
        SetString(player, "WeaponSheath", WHOPlugin.weaponHolsters.Values.ToConstructString().TrimEnd(':'));
    }

    public static bool IsTwoHanded(ItemDrop.ItemData item)
    {
        if (item == null) return false;
        return 
            item.m_shared.m_itemType switch {
                ItemDrop.ItemData.ItemType.Bow or
                ItemDrop.ItemData.ItemType.TwoHandedWeapon or
                ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft or
                ItemDrop.ItemData.ItemType.Tool => true,
                _ => false
            };
    }
    /// <summary>
    /// Slot is 1-based and maps to hotbar cell (slot-1, 0). Slot 3, for example, reads GetItemAt(2,
    /// 0).
    /// </summary>
    public static ItemDrop.ItemData SheathHotbarWeapons(int slot, ItemDrop.ItemData autoSheathWeapon = null)
    {
        // autoSheathWeapon is set when a save is being loaded. That path only checks and returns
        // the trigger weapon, with no message and no store.
        var holsterWeapon = autoSheathWeapon ?? WHOPlugin.weaponToSheath;
        if (holsterWeapon == null) return null;
        var p = Player.m_localPlayer;
        var triggerWeapon = p.GetInventory().GetItemAt(slot - 1, 0);

        // The trigger must be a one-handed weapon. Any other item, or an empty slot, refuses the
        // pairing.
        if (triggerWeapon == null || triggerWeapon.m_shared.m_itemType != ItemDrop.ItemData.ItemType.OneHandedWeapon) {
            if (autoSheathWeapon == null) {
                p.Message(MessageHud.MessageType.Center, "<size=28><color=red>" + WHOPlugin.weaponToSheath.m_shared.m_name + "</color> can only be paired to one-handed weapon.</size>");
            }
            return null;
        }

        if (autoSheathWeapon != null) {
            return triggerWeapon;
        }

        WeaponHolster weaponHolster = null;
        
        // Pairings are keyed by trigger weapon, so pairing a new item to the same trigger replaces
        // the old one.
        if (WHOPlugin.weaponHolsters.ContainsKey(triggerWeapon)) {
            weaponHolster = WHOPlugin.weaponHolsters[triggerWeapon];
        } else {
            weaponHolster = new WeaponHolster();
            WHOPlugin.weaponHolsters.Add(triggerWeapon, weaponHolster);
        }

        weaponHolster.triggerWeapon = triggerWeapon;
        weaponHolster.sheathedWeapon = holsterWeapon;
        // The sheathed item's grid cell is saved now. InvOnChanged drops the pairing if the item
        // moves later.
        weaponHolster.invPosX = holsterWeapon.m_gridPos.x;
        weaponHolster.invPosY = holsterWeapon.m_gridPos.y;
        weaponHolster.invSlot = slot;
        weaponHolster.invRemove = false;

        StoreSheathedWeapon();

        p.Message(MessageHud.MessageType.Center, "<size=28><color=red>" + WHOPlugin.weaponToSheath.m_shared.m_name + "</color> will be equipped with <color=red>" + triggerWeapon.m_shared.m_name + "</color>.</size>");
        return triggerWeapon;
    }
    /// <summary>
    /// Any hovered item becomes weaponToSheath, but only a torch or shield turns holsterOn on and
    /// enables the pairing keys.
    /// </summary>
    public static void OnPointerEnter(UIInputHandler obj) {
        Vector2i button = WHOPlugin.inventoryGrid.GetButtonPos(obj.gameObject);
        Player p = Player.m_localPlayer;
        WHOPlugin.weaponToSheath = p.GetInventory().GetItemAt(button.x, button.y);
        var iw = WHOPlugin.weaponToSheath;
        if (iw == null || (iw.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch && iw.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield)) return;
        WHOPlugin.holsterOn = true;
    }
    public static void OnPointerExit(UIInputHandler obj) {
        WHOPlugin.weaponToSheath = null;
        WHOPlugin.holsterOn = false;
    }
}
