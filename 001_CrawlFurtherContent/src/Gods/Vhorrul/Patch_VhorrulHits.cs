/*
 * A Harmony prefix on Health.Damage that lets these enemies' behaviours adjust hits. A hit on the
 * hero from a living enemy owner goes through that behaviour's OnHitHero; if the enemy is
 * anointed, the hit also sets the hero on fire and ignites wax within 16 units, at the cost of one
 * charge. A hit by the hero on such an enemy may be refused, rescaled and passed to OnHeroHit.
 */
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Routes hits between the hero and these enemies through their behaviour hooks.</summary>
    [HarmonyPatch(typeof(Health), "Damage", new[] { typeof(DamageInfo), typeof(bool) })]
    internal static class Patch_VhorrulHits
    {
        private static bool Prefix(Health __instance, DamageInfo damage, bool hitFriendly, ref bool __result, bool __runOriginal)
        {
            // If an earlier prefix already skipped the original, this one keeps it skipped.
            if (!__runOriginal) return false;
            // Zero damage and status ticks pass straight through, so burns do not spend anointing
            // charges.
            if (damage == null || damage.m_source == null || damage.m_amount <= 0f || damage.m_isDamageFromStatus) return true;
            var hero = ModUtil.Hero();
            if (hero == null) return true;
            var owner = damage.m_source.m_sourceOwnerPlayer;

            if (__instance.gameObject == hero)
            {
                var attacker = owner != null ? owner.GetComponent<VhorrulBehaviour>() : null;
                if (attacker == null || !attacker.Alive || !__instance.IsAlive() || !__instance.CanDamage(damage.m_source, hitFriendly))
                    return true;
                if (hero.GetComponent<VhHeroWatch>() == null) hero.AddComponent<VhHeroWatch>();
                attacker.OnHitHero(damage);
                if (attacker.Anointed > 0)
                {
                    damage.m_status = VhorrulFx.OnFire;
                    foreach (var p in Registered<WaxPuddleFx>.Snapshot())
                    {
                        if (p == null || !p.isActiveAndEnabled) continue;
                        if ((p.Pos - (Vector2)hero.transform.position).sqrMagnitude < 256f)   // within 16 units of the hero
                            p.Ignite(damage.m_source);
                    }
                    attacker.SetAnointed(attacker.Anointed - 1);
                }
                return true;
            }

            var target = __instance.GetComponent<VhorrulBehaviour>();
            if (target == null || owner != hero || !target.Alive || !__instance.CanDamage(damage.m_source, hitFriendly))
                return true;
            // Refusing makes Damage return false and skips the original, so no damage and no later
            // hooks apply.
            if (target.BlockHeroHit(damage)) { __result = false; return false; }
            // Scaling runs before OnHeroHit, so that hook sees the reduced amount.
            damage.m_amount *= target.HeroHitScale(damage);
            target.OnHeroHit(damage);
            return true;
        }
    }
}
