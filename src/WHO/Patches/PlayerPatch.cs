using HarmonyLib;
namespace WeaponHolsterOverhaul.WHO.Patches
{
    [HarmonyPatch]
    class PlayerPatch
    {
        [HarmonyPatch(typeof(Player), nameof(Player.UseHotbarItem))]
        [HarmonyPrefix]
        public static bool PlayerUseHotbarItem_Prefix(Player __instance, int index)
        {
            ItemDrop.ItemData itemAt = __instance.GetInventory().GetItemAt(index - 1, 0);
            if (itemAt == null)
            {
                return true;
            }
            return !__instance.IsItemEquiped(itemAt) || !itemAt.IsWeapon() && itemAt.IsWeapon();
        }
    }
}
