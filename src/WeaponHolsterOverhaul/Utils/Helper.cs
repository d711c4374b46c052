/*
 * Keeps shield or torch to one-handed weapon pairings for the local player and saves them as text
 * in the player's known-texts dictionary under "WeaponPaired". OnAction subscribes PairingInit and
 * ResetPairing to character events, and PairingInit rebuilds Plugin.pairedDatas from the stored
 * text and starts watching inventory changes. Hovering a grid slot records its item in
 * Plugin.shieldToBePaired, and a number key from 1 to 8 then pairs that item with the weapon in
 * the matching hotbar slot. InvOnChanged flags pairings whose items moved or vanished and rewrites
 * the stored text, while OnDeactivate removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WeaponHolsterOverhaul.Utils
{
    internal static class Helper
    {
        /// <summary>
        /// Key n maps to hotbar slot n, which the called method reads as grid column n-1 of row 0;
        /// several keys pressed in one frame each run a pairing.
        /// </summary>
        public static void SetPairing()
        {
            if (Input.GetKeyDown(KeyCode.Alpha1)) PairShieldToHotbarWeapons(1);

            if (Input.GetKeyDown(KeyCode.Alpha2)) PairShieldToHotbarWeapons(2);

            if (Input.GetKeyDown(KeyCode.Alpha3)) PairShieldToHotbarWeapons(3);

            if (Input.GetKeyDown(KeyCode.Alpha4)) PairShieldToHotbarWeapons(4);

            if (Input.GetKeyDown(KeyCode.Alpha5)) PairShieldToHotbarWeapons(5);

            if (Input.GetKeyDown(KeyCode.Alpha6)) PairShieldToHotbarWeapons(6);

            if (Input.GetKeyDown(KeyCode.Alpha7)) PairShieldToHotbarWeapons(7);

            if (Input.GetKeyDown(KeyCode.Alpha8)) PairShieldToHotbarWeapons(8);
        }

        public static void OnDeactivate()
        {
            // The null checks let this run even when the grid was never captured.
            if (Plugin.inventoryGrid != null && Plugin.inventoryGrid.m_gridRoot != null)
            {
                var uiInputHandlers = Plugin.inventoryGrid.m_gridRoot.GetComponentsInChildren<UIInputHandler>();

                if (uiInputHandlers != null)
                {
                    foreach (var p in uiInputHandlers)
                    {
                        p.m_onPointerEnter -= OnPointerEnter;
                        p.m_onPointerExit -= OnPointerExit;
                    }
                }
            }

            var player = Player.m_localPlayer;
            // setPlayerInventory shows that PairingInit subscribed InvOnChanged to this inventory.
            if (Plugin.setPlayerInventory && player != null)
            {
                player.GetInventory().m_onChanged -= InvOnChanged;
            }

            Plugin.onCharacterAwake -= PairingInit;
            Plugin.onCharacterDeactivate -= ResetPairing;
        }

        public static void OnAction()
        {
            Plugin.onCharacterAwake += PairingInit;
            Plugin.onCharacterDeactivate += ResetPairing;
        }

        public static void PairingInit()
        {
            var player = Player.m_localPlayer;
            if (player == null || player.GetInventory() == null) return;

            // Clearing first means the dictionary holds only what the stored text yields after
            // each call.
            Plugin.pairedDatas.Clear();
            Plugin.otherPairs.Clear();

            var strData = player.GetString("WeaponPaired");
            if (!string.IsNullOrEmpty(strData))
            {
                // Example: "1,3,2::2,0,3" gives two records, because RemoveEmptyEntries drops the
                // empty piece left by a removed pairing.
                var arrayData = strData.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var data in arrayData)
                {
                    var pairedData = PairedData.LoadFromArray(data);
                    // LoadFromArray returns null when no item sits at the stored cell or the
                    // stored hotbar slot no longer holds a one-handed weapon.
                    if (pairedData == null || pairedData.oneHandWeapon == null) continue;

                    // Add throws if two stored records resolve to the same weapon, and a record
                    // that is not numeric throws from int.Parse inside LoadFromArray.
                    Plugin.pairedDatas.Add(pairedData.oneHandWeapon, pairedData);
                }
            }

            // From here on, each inventory change re-checks every stored pairing.
            player.GetInventory().m_onChanged += InvOnChanged;
            Plugin.setPlayerInventory = true;
        }

        private static void InvOnChanged()
        {
            var player = Player.m_localPlayer;
            var inventory = player?.GetInventory();
            if (inventory == null) return;

            var found = false;

            // A pairing counts as broken when either item is missing, when hotbar cell (invSlot -
            // 1, 0) holds another item, or when the saved shield cell holds another item; the
            // comparison is by reference, and entries already flagged are skipped.
            foreach (var pairs in Plugin.pairedDatas.Select(pairedData => pairedData.Value)
                .Where(value => value.invRemove == false && (value.oneHandWeapon == null ||
                                                             value.shieldWeapon == null ||
                                                             inventory.GetItemAt(value.invSlot - 1, 0) != value.oneHandWeapon ||
                                                             inventory.GetItemAt(value.invPosX, value.invPosY) != value.shieldWeapon)))
            {
                // The message needs both item names, so it is shown only when both items are still
                // known.
                if (pairs.oneHandWeapon != null && pairs.shieldWeapon != null)
                    player.Message(MessageHud.MessageType.Center, ("<size=" +
                                                                   28 +
                                                                   "><color=red>" +
                                                                   pairs.oneHandWeapon.m_shared.m_name +
                                                                   "</color> to <color=red>" +
                                                                   pairs.shieldWeapon.m_shared.m_name +
                                                                   "</color> pairing remove.</size>"));

                // Broken entries stay in the dictionary with this flag set and are written out as
                // empty strings.
                pairs.invRemove = true;
                found = true;
            }

            // The stored text is rewritten only when at least one pairing changed state.
            if (!found) return;

            StorePairedData();
        }

        private static void ResetPairing()
        {
            // Clearing this flag lets the grid patch capture the grid and attach its handlers
            // again on the next refresh.
            Plugin.setInventoryGrid = false;

            Plugin.pairedDatas.Clear();
        }

        private static void SetString(this Player player, string key, string value)
        {
            // Writes to the local player's known texts whichever player it is called on; with no
            // local player nothing is written.
            var local = Player.m_localPlayer;
            if (local == null) return;

            local.m_knownTexts[key] = value;
        }

        private static string GetString(this Player player,
            string key,
            string defaultValue = null)
        {
            var local = Player.m_localPlayer;
            if (local == null) return defaultValue;

            // Returns defaultValue when there is no local player or the key is absent.
            return !local.m_knownTexts.TryGetValue(key, out var value) ? defaultValue : value;
        }

        private static string ToConstructString<T>(this IEnumerable<T> p)
        {
            // Each element's ToString supplies one record, so pairings become "slot,x,y" and
            // removed ones become empty.
            return string.Join(":", p);
        }

        public static void StorePairedData()
        {
            var pairs = Plugin.pairedDatas.Values.ToList();

            // TrimEnd removes colons left at the end by removed pairings, and gaps in the middle
            // are dropped on load; for example, records "1,3,2" and "" join to "1,3,2:" and are
            // stored as "1,3,2".
            Player.m_localPlayer.SetString(
                "WeaponPaired",
                pairs.ToConstructString().TrimEnd(':'));
        }

        public static bool IsTwoHanded(ItemDrop.ItemData item)
        {
            // Bows, two-handed weapons and tools count as two-handed; null and every other item
            // type do not.
            if (item == null) return false;

            return item.m_shared.m_itemType switch
            {
                ItemDrop.ItemData.ItemType.Bow => true,
                ItemDrop.ItemData.ItemType.TwoHandedWeapon => true,
                ItemDrop.ItemData.ItemType.Tool => true,
                _ => false
            };
        }

        /// <summary>
        /// With weaponToBePaired given, it only checks that the hotbar slot holds a one-handed
        /// weapon and returns it, which LoadFromArray uses; without it, the hovered item is paired
        /// with that weapon and saved.
        /// </summary>
        public static ItemDrop.ItemData PairShieldToHotbarWeapons(int slot, ItemDrop.ItemData weaponToBePaired = null)
        {
            var shield = weaponToBePaired ?? Plugin.shieldToBePaired;
            if (shield == null) return null;

            var player = Player.m_localPlayer;
            var weapon = player.GetInventory().GetItemAt(slot - 1, 0);
            if (weapon == null || weapon.m_shared.m_itemType != ItemDrop.ItemData.ItemType.OneHandedWeapon)
            {
                // In lookup mode the message is suppressed, so restoring saved pairings stays
                // silent.
                if (weaponToBePaired == null)
                    player.Message(MessageHud.MessageType.Center, ("<size=" +
                                                                   28 +
                                                                   "><color=red>" +
                                                                   Plugin.shieldToBePaired.m_shared.m_name +
                                                                   "</color> can only be paired to one-handed weapon.</size>"));

                return null;
            }

            if (weaponToBePaired != null) return weapon;

            PairedData pairs = null;
            // Entries are keyed by weapon, so pairing a new item to an already paired weapon
            // overwrites that entry.
            if (Plugin.pairedDatas.ContainsKey(weapon))
            {
                pairs = Plugin.pairedDatas[weapon];
            }
            else
            {
                pairs = new PairedData();
                Plugin.pairedDatas.Add(weapon, pairs);
            }

            pairs.oneHandWeapon = weapon;
            pairs.shieldWeapon = shield;
            // The shield's grid cell is saved instead of the item, since LoadFromArray can only
            // find items again by position.
            pairs.invPosX = shield.m_gridPos.x;
            pairs.invPosY = shield.m_gridPos.y;
            pairs.invSlot = slot;
            // Pairing again revives an entry that was flagged as removed.
            pairs.invRemove = false;

            StorePairedData();

            player.Message(MessageHud.MessageType.Center, ("<size=" +
                                                           28 +
                                                           "><color=red>" +
                                                           Plugin.shieldToBePaired.m_shared.m_name +
                                                           "</color> will be equipped with <color=red>" +
                                                           weapon.m_shared.m_name +
                                                           "</color>.</size>"));

            return weapon;
        }

        public static void OnPointerEnter(UIInputHandler obj)
        {
            // Every hovered slot overwrites shieldToBePaired with its item, or null for an empty
            // cell; pairedOn is set only for shields and torches.
            var buttonPos = Plugin.inventoryGrid.GetButtonPos(obj.gameObject);
            Plugin.shieldToBePaired = Player.m_localPlayer.GetInventory()
                .GetItemAt(buttonPos.x, buttonPos.y);

            if (Plugin.shieldToBePaired?.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield &&
                Plugin.shieldToBePaired?.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch) return;

            Plugin.pairedOn = true;
        }

        public static void OnPointerExit(UIInputHandler obj)
        {
            // Clearing on exit means a number key pressed with nothing hovered pairs nothing,
            // because PairShieldToHotbarWeapons returns early on a null shield.
            Plugin.shieldToBePaired = null;
            Plugin.pairedOn = false;
        }
    }
}
