/*
 * After the network scene wakes in the scene named "main", registers the pairing setup and reset
 * handlers on the character events.
 */
using HarmonyLib;
using UnityEngine.SceneManagement;

namespace WeaponHolsterOverhaul.Patches
{
    [HarmonyPatch(typeof(ZNetScene))]
    class ZNetScenePatch
    {
        [HarmonyPostfix]
        [HarmonyPatch("Awake")]
        public static void ZNetSceneAwake_Postfix(ZNetScene __instance)
        {
            if (SceneManager.GetActiveScene().name != "main") return;

            if (__instance == null) return;

            WHO.Utils.WHOHelper.OnAction();
        }
    }
}
