/*
 * Before the level handles a player's death, HeroHandover may replace the damage info. If it
 * throws, a warning is logged and the original damage is kept.
 */
using CrawlFurther.Gods;
using CrawlFurther.UI;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Heroes
{
    [HarmonyPatch(typeof(SystemLevel), "OnPlayerKilled")]
    internal static class Patch_HeroHandover
    {
        private static void Prefix(Player killed, ref DamageInfo damage)
        {
            try { damage = HeroHandover.Credited(killed, damage); }
            catch (System.Exception e) { FurtherCore.Log.LogWarning("Hero handover: " + e.Message); }
        }
    }
}
