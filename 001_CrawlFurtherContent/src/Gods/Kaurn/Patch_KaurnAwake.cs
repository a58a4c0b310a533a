using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// Gives every mod kaurn object its unit component as it wakes.
    /// </summary>
    [HarmonyPatch(typeof(Player), "Awake")]
    internal static class Patch_KaurnAwake
    {
        private static void Postfix(Player __instance)
        {
            if (__instance == null || !__instance.gameObject.name.StartsWith("ModKrn")) return;
            if (__instance.GetComponent<KaurnUnit>() == null)
                __instance.gameObject.AddComponent<KaurnUnit>();
        }
    }
}
