/*
 * Harmony postfix on Player's Awake that gives certain statue prefabs their matching brain
 * component, picked by the prefab name ModUtil.PrefabName returns for the player's GameObject.
 */
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Secrets
{
    // Attaches the statue behaviors when a Player wakes.
    [HarmonyPatch(typeof(Player), "Awake")]
    internal static class Patch_StatueAwake
    {
        private static void Postfix(Player __instance)
        {
            // Skips a null instance so its gameObject is never read.
            if (__instance == null) return;
            GameObject go = __instance.gameObject;
            // Names with no case fall through untouched, so other players get no brain.
            switch (ModUtil.PrefabName(go))
            {
                case "ModStmGrotesque":
                    // Each case checks for the component first, so an object that already has the
                    // brain never gets a second one.
                    if (go.GetComponent<StmGrotesqueBrain>() == null) go.AddComponent<StmGrotesqueBrain>();
                    break;
                case "ModStmSixfold":
                    if (go.GetComponent<StmIdolBrain>() == null) go.AddComponent<StmIdolBrain>();
                    break;
                case "ModStmGambit":
                    if (go.GetComponent<StmGambitBrain>() == null) go.AddComponent<StmGambitBrain>();
                    break;
                case "ModStmCaryatid":
                    if (go.GetComponent<StmCaryatidBrain>() == null) go.AddComponent<StmCaryatidBrain>();
                    break;
                case "ModStmLachrymosa":
                    if (go.GetComponent<StmLachBrain>() == null) go.AddComponent<StmLachBrain>();
                    break;
            }
        }
    }
}
