using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    /// <summary>
    /// The public player-spawn event. Fires for every Player creation. Before that, any player
    /// object whose name starts with "Mod" gets a ModMonster if it has none yet.
    /// </summary>
    [HarmonyPatch(typeof(Player), "Awake")]
    internal static class Patch_PlayerAwake
    {
        private static void Postfix(Player __instance)
        {
            if (__instance == null)
                return;
            if (__instance.gameObject.name.StartsWith("Mod")
                && __instance.GetComponent<ModMonster>() == null)
                __instance.gameObject.AddComponent<ModMonster>();
            MonsterEvents.RaisePlayerAwake(__instance);
        }
    }
}
