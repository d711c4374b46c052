/*
 * Holds one pairing, a hotbar slot number and a shield's grid cell, and converts it to and from
 * the "slot,x,y" text saved for the player, finding the items in the local inventory when loading.
 */
using System.Linq;

namespace WeaponHolsterOverhaul.Utils
{
    public class PairedData
    {
        public ItemDrop.ItemData oneHandWeapon;
        public ItemDrop.ItemData shieldWeapon;

        public int invSlot;
        public int invPosX;
        public int invPosY;

        public bool invRemove;

        public static PairedData LoadFromArray(string str)
        {
            var p = str.Split(',');

            // Example: "3,2,1" gives hotbar slot 3 and shield cell (2,1); a record with fewer than
            // three parts or a non-numeric part throws.
            var pairedData = new PairedData { invSlot = int.Parse(p[0]), invPosX = int.Parse(p[1]), invPosY = int.Parse(p[2]) };

            foreach (var w in Player.m_localPlayer.GetInventory().GetAllItems().Where(item => item.m_gridPos.x == pairedData.invPosX && item.m_gridPos.y == pairedData.invPosY))
            {
                pairedData.shieldWeapon = w;
                // The lookup mode returns the one-handed weapon in that hotbar slot, or null.
                pairedData.oneHandWeapon = Helper.PairShieldToHotbarWeapons(pairedData.invSlot, w);
                break;
            }

            if (pairedData.oneHandWeapon == null || pairedData.shieldWeapon == null) return null;

            return pairedData;
        }

        public override string ToString()
        {
            // Removed pairings serialize as empty, so they drop out of the stored text.
            if (invRemove) return "";

            return string.Format("{0},{1},{2}", invSlot, invPosX, invPosY);
        }
    }
}
