using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    /// <summary>One hook, every ward: the wards weigh in on each hit they take (a loose skull blocks, the hero's
    /// hits are scaled), and the hits they land on the hero are scaled and reported to them.</summary>
    [HarmonyPatch(typeof(Health), "Damage", typeof(DamageInfo), typeof(bool))]
    internal static class Patch_OssHits
    {
        [HarmonyPriority(Priority.High)]
        private static bool Prefix(Health __instance, DamageInfo damage, bool hitFriendly, ref bool __result, bool __runOriginal)
        {
            if (!__runOriginal) return false;

            if (damage == null || damage.m_source == null || damage.m_amount <= 0f || damage.m_isDamageFromStatus) return true;

            if (!__instance.IsAlive() || !__instance.CanDamage(damage.m_source, hitFriendly)) return true;

            GameObject hero = ModUtil.Hero();
            GameObject attacker = damage.m_source.m_sourceOwnerPlayer;

            var taker = __instance.GetComponent<OssBehaviour>();

            if (taker != null && taker.Alive) // this body is one of ours: its wards weigh the blow in
            {
                if (hero != null && attacker == hero)
                {
                    if (taker.BlockHeroHit(damage)) { __result = false; return false; } // the ward takes no hit

                    damage.m_amount *= taker.HeroHitScale(damage);
                }

                taker.BeforeDamage(damage);
                return true;
            }

            // The hero, hit by one of ours: the dealer scales the blow
            if (hero != null && __instance.gameObject == hero && attacker != null)
            {
                var dealer = attacker.GetComponent<OssBehaviour>();
                if (dealer != null) damage.m_amount *= dealer.HitHeroScale(damage);
            }

            return true;
        }

        private static void Postfix(Health __instance, DamageInfo damage, bool __result)
        {
            if (!__result || damage == null || damage.m_source == null || damage.m_isDamageFromStatus) return;

            GameObject hero = ModUtil.Hero();
            GameObject attacker = damage.m_source.m_sourceOwnerPlayer;

            if (hero == null || attacker == null || __instance.gameObject != hero) return;

            var dealer = attacker.GetComponent<OssBehaviour>();
            if (dealer != null) dealer.OnHitHero(damage);
        }
    }
}
