/*
 * Hooks the game's damage call so the god's creatures can react to the knight's own hits before
 * the damage is applied. Nearby guards are alerted first, so they answer even a hit that is later
 * blocked. The struck creature's behaviour may then block the hit, or scale its amount and react
 * through OnHeroHit before the original method runs.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    /// <summary>Routes the knight's own hits on the god's creatures: nearby guards answer, then the
    /// struck creature's behaviour may block the hit, scale it and react to it. Status damage is
    /// left alone.</summary>
    [HarmonyPatch(typeof(Health), "Damage", new System.Type[] { typeof(DamageInfo), typeof(bool) })]
    internal static class Patch_ZhkHeroHits
    {
        // High priority runs this prefix before normal-priority prefixes, so it sees the damage
        // before they do.
        [HarmonyPriority(Priority.High)]
        private static bool Prefix(Health __instance, DamageInfo damage, bool hitFriendly, ref bool __result, bool __runOriginal)
        {
            // When an earlier prefix has already skipped the original, returning false keeps it
            // skipped.
            if (!__runOriginal)
            {
                return false;
            }
            if (damage == null || damage.m_source == null || damage.m_amount <= 0f
                || damage.m_isDamageFromStatus)
            {
                return true;
            }
            ZhkBrain brain = __instance.GetComponent<ZhkBrain>();
            if (brain == null)
            {
                return true;
            }
            GameObject hero = ModUtil.Hero();
            if (hero == null || damage.m_source.m_sourceOwnerPlayer != hero)
            {
                return true;
            }
            // Hits the original method would refuse anyway, on dead or undamageable targets, are
            // left alone, so no guard answers them.
            if (!__instance.IsAlive() || !__instance.CanDamage(damage.m_source, hitFriendly))
            {
                return true;
            }
            NasuteBodyguard.KinStruck(brain);
            ZhkBehaviour behaviour = __instance.GetComponent<ZhkBehaviour>();
            if (behaviour == null || !behaviour.Alive)
            {
                return true;
            }
            if (behaviour.BlockHeroHit(damage))
            {
                // A blocked hit reports false to the caller and skips the original, so no damage
                // is applied.
                __result = false;
                return false;
            }
            // The scale is applied before the original runs, so it changes the damage taken: at a
            // scale of 1.25, a hit of 4 becomes 5.
            damage.m_amount *= behaviour.HeroHitScale(damage);
            behaviour.OnHeroHit(damage);
            return true;
        }
    }
}
