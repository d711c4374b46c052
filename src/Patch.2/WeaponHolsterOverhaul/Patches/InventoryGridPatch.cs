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
            if (Plugin.setInventoryGrid || ___m_inventory != player?.GetInventory()) return;

            Plugin.inventoryGrid = __instance;
            Plugin.setInventoryGrid = true;

            var uiInputHandlers = Plugin.inventoryGrid.m_gridRoot.GetComponentsInChildren<UIInputHandler>();

            foreach (var p in uiInputHandlers)
            {
                p.m_onPointerEnter += Utils.Helper.OnPointerEnter;
                p.m_onPointerExit += Utils.Helper.OnPointerExit;
            }
        }
    }
}
