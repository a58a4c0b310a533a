using BepInEx.Logging;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public class ZhkHeroShot : Registered<ZhkHeroShot> { }

    /// <summary>
    /// Passes each hit that landed on the hero, and did not come from a status, to its ZhkHero.
    /// </summary>
    [HarmonyPatch(typeof(Health), "Damage", typeof(DamageInfo), typeof(bool))]
    internal static class Patch_ZhkHeroStruck
    {
        private static void Postfix(Health __instance, DamageInfo damage, bool __result)
        {
            try
            {
                if (!__result || damage == null || damage.m_isDamageFromStatus) return;
                ZhkHero hero = __instance.GetComponent<ZhkHero>();
                if (hero != null && __instance.gameObject == ModUtil.Hero()) hero.Struck(damage);
            }
            catch (System.Exception ex) { Plugin.Log.LogError("Zhekra hatchery: " + ex); }
        }
    }
}
