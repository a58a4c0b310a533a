/*
 * A Harmony prefix on Health.Damage. For a positive, direct hit dealt by the hero to a living
 * SylveneBehaviour that the source can damage, it multiplies the amount by HeroHitScale and the
 * knockback by KnockScale. It then calls OnHeroHit before the original method runs.
 */
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
    // the hero's hits on a SylveneBehaviour are scaled by it and reported to it
    [HarmonyPatch(typeof(Health), "Damage", new System.Type[] { typeof(DamageInfo), typeof(bool) })]
    static class Patch_SylveneHeroHits {
        static bool Prefix(Health __instance, DamageInfo damage, bool hitFriendly, bool __runOriginal) {
            // Respects an earlier prefix that already cancelled the call.
            if (!__runOriginal) return false;
            // Status ticks, zero damage and hits without a source pass through untouched.
            if (damage == null || damage.m_source == null || damage.m_amount <= 0 || damage.m_isDamageFromStatus) return true;
            var s = __instance.GetComponent<SylveneBehaviour>();
            if (s == null || !s.Alive) return true;
            var hero = Util.ModUtil.Hero();
            if (hero == null || damage.m_source.m_sourceOwnerPlayer != hero) return true;
            if (!__instance.IsAlive() || !__instance.CanDamage(damage.m_source, hitFriendly)) return true;
            damage.m_amount *= s.HeroHitScale(damage);
            damage.m_knockbackMultiplier *= s.KnockScale(damage);
            s.OnHeroHit(damage);
            // The original Damage always runs, with the scaled values.
            return true;
        }
    }
}
