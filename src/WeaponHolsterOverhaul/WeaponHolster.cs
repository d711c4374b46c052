/*
 * Holds one pairing of a trigger weapon with a sheathed weapon, plus the hotbar slot and grid
 * position it came from. ToString writes it out as "slot,x,y", and LoadFromArray rebuilds it from
 * that text.
 */
using System;
using System.Linq;

namespace WeaponHolsterOverhaul.WHO.Utils;

public class WeaponHolster {
    public ItemDrop.ItemData triggerWeapon;
    public ItemDrop.ItemData sheathedWeapon;

    public int invSlot;
    public int invPosX;
    public int invPosY;

    public bool invRemove;

    public static WeaponHolster LoadFromArray(string str)
    {
        // For "2,4,1" this gives slot 2 and grid position (4,1). Fewer than three fields or a
        // non-integer field throws.
        var split = str.Split(',');
        var holster = new WeaponHolster {
            invSlot = int.Parse(split[0]),
            invPosX = int.Parse(split[1]),
            invPosY = int.Parse(split[2]),
        };

        foreach (var weapon in
                 Player.m_localPlayer.GetInventory().GetAllItems()
                     .Where(item => item.m_gridPos.x == holster.invPosX && item.m_gridPos.y == holster.invPosY)) {
            holster.sheathedWeapon = weapon;
            holster.triggerWeapon = WHOHelper.SheathHotbarWeapons(holster.invSlot, weapon);
            break;
        }

        // Null when no inventory item sits at that position or SheathHotbarWeapons returned null.
        return holster.triggerWeapon == null || holster.sheathedWeapon == null ? null : holster;
    }
    public override string ToString()
    {
        return invRemove ? "" : $"{invSlot},{invPosX},{invPosY}";
    }
}
