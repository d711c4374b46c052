/*
 * Hooks the inventory grid's GUI refresh so the local player's own grid is captured once and each
 * slot handler gets pointer enter and exit callbacks used for shield pairing.
 */
using HarmonyLib;

namespace WeaponHolsterOverhaul.Patches
{
    [HarmonyPatch]
    class InventoryGridPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
        public static void InventoryGridUpdateGui_Postfix(InventoryGrid __instance, Inventory ___m_inventory)
        {
            var player = Player.m_localPlayer;
            // Grids for other inventories, such as containers, are skipped, and the flag keeps
            // handlers from being added again on every refresh.
            if (WHOPlugin.setInventoryGrid || ___m_inventory != player?.GetInventory()) return;

            WHOPlugin.inventoryGrid = __instance;
            WHOPlugin.setInventoryGrid = true;

            var uiInputHandlers = WHOPlugin.inventoryGrid.m_gridRoot.GetComponentsInChildren<UIInputHandler>();

            foreach (var p in uiInputHandlers)
            {
                p.m_onPointerEnter += WHO.Utils.WHOHelper.OnPointerEnter;
                p.m_onPointerExit += WHO.Utils.WHOHelper.OnPointerExit;
            }
        }
    }
}
