/*
 * Harmony patches on the humanoid equip flow keep weapons on the local player's back or hip
 * instead of discarding them. The shared WHOPlugin fields carry state between patches: the
 * EquipItem prefix chooses between sheathing the held items and swapping in a holstered one. The
 * patched HideHandItems snapshots the hidden items and sets switching, so nested EquipItem calls
 * pass straight through. Its postfix then re-equips the snapshot, and the EquipItem postfix copies
 * the holster fields back into the hidden-item fields and refreshes visuals. The Pickup transpiler
 * removes one hidden-right-item read.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using UnityEngine;
using WeaponHolsterOverhaul.WHO.Utils;

namespace WeaponHolsterOverhaul.WHO.Patches
{
    [HarmonyPatch]
    class HumanoidPatch
    {
        [HarmonyTranspiler]
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.Pickup))]
        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var insts = new List<CodeInstruction>(instructions);
            // Only the first match is edited because of the break; with no match the method body
            // is returned unchanged.
            for (var i = 0; i < insts.Count; i++)
            {
                if (insts[i].opcode == OpCodes.Ldfld && insts[i].operand.ToString().EndsWith("m_hiddenRightItem"))
                {
                    // Moving the item from the holster to inventory causes issues with weapons being still type 19 for 1 frame
                    // It would attempt to drop a sheathed weapon that onwer doesn't have
                    insts[i - 1].opcode = OpCodes.Nop;
                    // The instructions are turned into Nop rather than removed, so the instruction
                    // count and any branch labels stay valid.
                    insts[i].opcode = OpCodes.Nop;
                    insts[i].operand = null;
                    insts[i + 1].opcode = OpCodes.Nop;
                    insts[i + 1].operand = null;
                    break;
                }
            }
            return insts.AsEnumerable();
        }
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
        public static class HumanoidEquipItemPatch
        {
            /// <summary>
            /// Both holster fields are seeded from the humanoid's hidden items on every player
            /// call, and the two flags are reset so that state from an earlier equip cannot leak
            /// in.
            /// </summary>
            public static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, ItemDrop.ItemData ___m_hiddenRightItem, ItemDrop.ItemData ___m_hiddenLeftItem)
            {
                if (__instance is not Player)
                {
                    return true;
                }
                // Set var at start and readjust during method
                WHOPlugin.leftHolster = ___m_hiddenLeftItem;
                WHOPlugin.rightHolster = ___m_hiddenRightItem;
                WHOPlugin.weaponSwitch = false;
                WHOPlugin.sheathWeapon = false;
                // Check items being equiped and see if valid items to move to holsters
                if (item == null || !item.IsWeapon() && item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Tool)
                {
                    // do nothing if equipping a piece of armor or other item types
                    return true;
                }
                // Sheathing is only decided when nothing is holstered yet and no HideHandItems
                // cycle is running.
                if (WHOPlugin.leftHolster == null && WHOPlugin.rightHolster == null && !WHOPlugin.switching)
                {
                    ItemDrop.ItemData rightItem = __instance.GetRightItem();
                    ItemDrop.ItemData leftItem = __instance.GetLeftItem();
                    // Check for weapons equiped
                    if (rightItem == null && leftItem == null)
                    {
                        return true;
                    }
                    // if switching is false and holsters are empty check weapon type to see if should sheath
                    switch (item.m_shared.m_itemType)
                    {
                        // These types take both hands or the tool slot, so any held item must be
                        // sheathed first.
                        case ItemDrop.ItemData.ItemType.Bow:
                        case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                        case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                        case ItemDrop.ItemData.ItemType.Tool:
                            WHOPlugin.sheathWeapon = true;
                            break;
                        default:
                            // A shield, or a torch while the right hand is busy, goes to the left
                            // hand. For example, equipping a sword while an axe is in the right
                            // hand sets sheathWeapon, but equipping a shield with the left hand
                            // empty does not.
                            bool equipRight = item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield &&
                                !(item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Torch && rightItem != null);
                            if (equipRight && rightItem != null || !equipRight && leftItem != null)
                            {
                                WHOPlugin.sheathWeapon = true;
                            }
                            break;
                    }
                }
                // The original runs for a plain equip that needs no sheathing and does not target
                // a holstered item, and always during a switching cycle.
                if (!WHOPlugin.sheathWeapon && item != WHOPlugin.leftHolster && item != WHOPlugin.rightHolster || WHOPlugin.switching)
                {
                    return true;
                }
                ItemDrop.ItemData currentRight = __instance.GetRightItem();
                // A tool in the right hand is unequipped rather than holstered.
                if (currentRight != null && currentRight.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Tool)
                {
                    __instance.UnequipItem(__instance.GetRightItem());
                }
                if (WHOPlugin.sheathWeapon)
                {
                    // since sheath weapon needed we need to hide item in hand
                    __instance.HideHandItems();
                    // The holster fields are refreshed from the local player after hiding, and the
                    // original is allowed to run and equip the new item.
                    Player localPlayer = Player.m_localPlayer;
                    // Update holsters as to recall the equip method
                    WHOPlugin.leftHolster = localPlayer.m_hiddenLeftItem;
                    WHOPlugin.rightHolster = localPlayer.m_hiddenRightItem;
                    WHOPlugin.sheathWeapon = false;
                    return true;
                }
                // No weapones are equiped but a holster is being used, must be swapping weapons
                WHOPlugin.weaponSwitch = true;
                // The original equip is skipped in every branch here. The extra flag is set only
                // when the left hand holds a one-handed item, no left holster exists, and the
                // right holster holds a one-handed item; the held left item is then kept for
                // re-attachment.
                if (__instance.GetLeftItem() == null || WHOHelper.IsTwoHanded(__instance.GetLeftItem()) || WHOPlugin.leftHolster != null || WHOPlugin.rightHolster == null || WHOHelper.IsTwoHanded(WHOPlugin.rightHolster))
                {
                    return false;
                }
                WHOPlugin.switchRightHolstered = true;
                WHOPlugin.attachLeftHolster = __instance.GetLeftItem();
                return false;
            }
            public static void Postfix(Humanoid __instance, ItemDrop.ItemData item, ref ItemDrop.ItemData ___m_hiddenRightItem, ref ItemDrop.ItemData ___m_hiddenLeftItem)
            {
                if (__instance is not Player)
                {
                    return;
                }
                // A holster swap is completed by calling the patched HideHandItems, whose postfix
                // re-equips the snapshot items.
                if (WHOPlugin.weaponSwitch && !WHOPlugin.switching)
                {
                    __instance.HideHandItems();
                    return;
                }
                Player localPlayer = Player.m_localPlayer;
                // If the equipped item has a registered holster entry, its sheathed weapon is
                // equipped into the left hand. weaponHolstered is set before the nested call so
                // that the nested postfix's cleanup does not clear the holster fields. The saved
                // values are restored afterwards, because the nested prefix overwrites them.
                if (WHOPlugin.weaponHolsters.TryGetValue(item, out WeaponHolster holster) && !holster.invRemove)
                {
                    ItemDrop.ItemData weapon = holster.sheathedWeapon;
                    if (weapon != localPlayer.GetLeftItem())
                    {
                        if (WHOPlugin.leftHolster == weapon)
                        {
                            WHOPlugin.leftHolster = null;
                        }
                        WHOPlugin.weaponHolstered = true;
                        ItemDrop.ItemData leftHolster = WHOPlugin.leftHolster;
                        ItemDrop.ItemData rightHolster = WHOPlugin.rightHolster;
                        __instance.EquipItem(weapon);
                        WHOPlugin.leftHolster = leftHolster;
                        WHOPlugin.rightHolster = rightHolster;
                    }
                }
                // The holster fields are written into the hidden-item fields, except when a
                // holstered item is equipped without the right-holster switch. They are always
                // written when sheathing.
                if (!((item == WHOPlugin.leftHolster || item == WHOPlugin.rightHolster) && !WHOPlugin.switchRightHolstered) || WHOPlugin.sheathWeapon)
                {
                    ___m_hiddenLeftItem = WHOPlugin.leftHolster;
                    ___m_hiddenRightItem = WHOPlugin.rightHolster;
                    if (localPlayer != null)
                    {
                        localPlayer.SetupVisEquipment(localPlayer.m_visEquipment, false);
                    }
                }
                if (!WHOPlugin.weaponHolstered)
                {
                    WHOPlugin.rightHolster = null;
                    WHOPlugin.leftHolster = null;
                }
                WHOPlugin.weaponHolstered = false;
            }
        }

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.HideHandItems))]
        public static class HumanoidHideHandItemsPatch
        {
            /// <summary>
            /// The hidden items are snapshotted before the original replaces them. switching makes
            /// the EquipItem calls in the postfix pass straight through the EquipItem prefix.
            /// </summary>
            public static bool Prefix(Humanoid __instance, ref ItemDrop.ItemData ___m_hiddenRightItem, ref ItemDrop.ItemData ___m_hiddenLeftItem)
            {
                ItemDrop.ItemData rightItem = __instance.GetRightItem();
                if (rightItem != null && rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Tool)
                {
                    __instance.UnequipItem(__instance.GetRightItem());
                }
                WHOPlugin.switchLeftHolster = ___m_hiddenLeftItem;
                WHOPlugin.switchRightHolster = ___m_hiddenRightItem;
                WHOPlugin.switching = true;
                return true;
            }
            public static void Postfix(Humanoid __instance, ref ItemDrop.ItemData ___m_hiddenLeftItem)
            {
                bool updateVis = false;
                // The switch state is cleared without re-equipping anything, so nothing is drawn
                // while swimming off the ground.
                if (__instance.IsSwiming() && !__instance.IsOnGround())
                {
                    // if swimming and not on ground, don't reequip holsters
                    WHOPlugin.switching = false;
                    WHOPlugin.switchRightHolster = null;
                    WHOPlugin.switchLeftHolster = null;
                    WHOPlugin.switchRightHolstered = false;
                    return;
                }
                if (WHOPlugin.switchLeftHolster != null)
                {
                    // Re-equipping the left snapshot before the right one means a right item
                    // equipped later takes precedence.
                    __instance.EquipItem(WHOPlugin.switchLeftHolster);
                    updateVis = true;
                }
                if (WHOPlugin.switchRightHolster != null)
                {
                    __instance.EquipItem(WHOPlugin.switchRightHolster);
                    updateVis = true;
                }
                // The kept left item is equipped again, and its hidden-left slot is emptied so it
                // is not also shown as holstered.
                if (WHOPlugin.switchRightHolstered)
                {
                    __instance.EquipItem(WHOPlugin.attachLeftHolster);
                    ___m_hiddenLeftItem = null;
                    WHOPlugin.switchRightHolstered = false;
                    updateVis = true;
                }
                WHOPlugin.switching = false;
                WHOPlugin.switchRightHolster = null;
                WHOPlugin.switchLeftHolster = null;
                // Visual equipment is rebuilt only when something was re-equipped.
                if (!updateVis)
                {
                    return;
                }
                Player localPlayer = Player.m_localPlayer;
                localPlayer.SetupVisEquipment(localPlayer.m_visEquipment, false);
            }
        }
    }
}
