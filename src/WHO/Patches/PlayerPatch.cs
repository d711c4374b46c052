/*
 * Intercepts hotbar use and forwards the local player's spawn and destroy events to WHOPlugin
 * callbacks, ignoring other players.
 */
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
            // The hotbar index is 1-based and maps to the first inventory row, so index 1 reads
            // grid cell (0, 0). An empty slot falls through to the original.
            ItemDrop.ItemData itemAt = __instance.GetInventory().GetItemAt(index - 1, 0);
            if (itemAt == null)
            {
                return true;
            }
            // The original use runs only when the slot's item is not already equipped; pressing
            // the key for an equipped item does nothing.
            return !__instance.IsItemEquiped(itemAt) || !itemAt.IsWeapon() && itemAt.IsWeapon();
        }
        [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
        [HarmonyPostfix]
        public static void PlayerOnSpawned_Postfix(Player __instance)
        {
            // The remove callback fires on each spawn of the local player, so handlers can reset
            // per-character state.
            if (__instance == Player.m_localPlayer)
            {
                WHOPlugin.OnCharacterRemove?.Invoke();
            }
        }
        [HarmonyPatch(typeof(Player), nameof(Player.OnDestroy))]
        [HarmonyPrefix]
        public static void PlayerOnDestroy_Prefix(Player __instance)
        {
            // This is a prefix, so the deactivate callback runs before the original destroy logic.
            if (__instance == Player.m_localPlayer)
            {
                WHOPlugin.OnCharacterDeactivate?.Invoke();
            }
        }
    }
}
