/*
 * Hooks hover handlers onto the local player's inventory grid once, the first time that grid
 * updates, and stores the grid in WHOPlugin for later use.
 */
using HarmonyLib;
using WeaponHolsterOverhaul.WHO.Utils;

namespace WeaponHolsterOverhaul.WHO.Patches
{
    [HarmonyPatch]
    class InventoryGridPatch
    {
        [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
        [HarmonyPostfix]
        public static void InventoryGridUpdateGui_Postfix(InventoryGrid __instance, Inventory ___m_inventory)
        {
            Player localPlayer = Player.m_localPlayer;
            // The setInventoryGrid flag makes this run once. Other inventories, such as
            // containers, are ignored, and so is the case where no local player exists.
            if (WHOPlugin.setInventoryGrid || ___m_inventory != localPlayer?.GetInventory())
            {
                return;
            }
            WHOPlugin.inventoryGrid = __instance;
            WHOPlugin.setInventoryGrid = true;
            // Only input handlers present under the grid root at this moment receive the handlers.
            UIInputHandler[] inputs = WHOPlugin.inventoryGrid.m_gridRoot.GetComponentsInChildren<UIInputHandler>();
            foreach (UIInputHandler input in inputs)
            {
                input.m_onPointerEnter += WHOHelper.OnPointerEnter;
                input.m_onPointerExit += WHOHelper.OnPointerExit;
            }
        }
    }
}
