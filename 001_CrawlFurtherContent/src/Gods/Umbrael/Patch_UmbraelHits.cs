/*
 * A Harmony prefix lets behaviours on either side veto, rescale or observe a hit before
 * Health.Damage runs.
 */
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael
{
    // Routes hits between the hero and Umbrael creatures through their behaviours.
    [HarmonyPatch(typeof(Health), "Damage", new System.Type[] { typeof(DamageInfo), typeof(bool) })]
    internal static class Patch_UmbraelHits
    {
        [HarmonyPriority(Priority.High)]
        private static bool Prefix(Health __instance, DamageInfo damage, bool hitFriendly, ref bool __result, bool __runOriginal)
        {
            // If an earlier prefix already skipped the original, this one does nothing further.
            if (!__runOriginal) return false;
            // Empty, zero, sourceless and status damage pass through untouched.
            if (damage == null || damage.m_source == null || damage.m_amount <= 0f || damage.m_isDamageFromStatus) return true;
            GameObject hero = ModUtil.Hero();
            if (hero == null || !__instance.IsAlive() || !__instance.CanDamage(damage.m_source, hitFriendly)) return true;

            if (__instance.gameObject == hero)
            {
                GameObject owner = damage.m_source.m_sourceOwner;
                if (owner == null || owner == hero) return true;
                UmbraelBehaviour by = owner.GetComponent<UmbraelBehaviour>();
                // A held hit reports false and skips the original Damage.
                if (by != null && by.HoldHitOnHero(damage)) { __result = false; return false; }
                // Otherwise Brittle and the attacker's behaviour both see the hit before normal
                // damage applies.
                Brittle.Strike(hero, damage);
                if (by != null) by.OnHitHero(damage);
                return true;
            }

            UmbraelBehaviour target = __instance.GetComponent<UmbraelBehaviour>();
            if (target == null || !target.Alive || damage.m_source.m_sourceOwnerPlayer != hero) return true;
            if (target.BlockHeroHit(damage)) { __result = false; return false; }
            // The amount is scaled before the original runs; a scale of 0.5 turns 10 damage into
            // 5.
            damage.m_amount *= target.HeroHitScale(damage);
            target.OnHeroHit(damage);
            return true;
        }
    }
}
