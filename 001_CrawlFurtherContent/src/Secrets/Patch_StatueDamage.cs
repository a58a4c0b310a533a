/*
 * Two prefixes on Health.Damage. The first multiplies outgoing non-status damage by Fierce when
 * the source owner's Lachrymosa brain is active and unseen. The second decides whether a hit on an
 * active Grotesque body reaches the original method at all.
 */
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Secrets
{
    // Damage dealt by the secret statues: the Lachrymosa hits harder while unseen.
    [HarmonyPatch(typeof(Health), "Damage", typeof(DamageInfo), typeof(bool))]
    internal static class Patch_StatueDamageOut
    {
        private static void Prefix(DamageInfo damage)
        {
            GameObject owner = damage != null && damage.m_source != null ? damage.m_source.m_sourceOwnerPlayer : null;
            StmLachBrain lach = owner != null ? owner.GetComponent<StmLachBrain>() : null;
            if (lach != null && lach.isActiveAndEnabled && lach.Unseen && !damage.m_isDamageFromStatus)
                damage.m_amount *= StmLachBrain.Fierce;
        }
    }

    // Damage taken by the secret statues: the Grotesque in stone takes no harm and stores the hit,
    // and its first killing blow crumbles it to rubble instead (no harm while rubble).
    [HarmonyPatch(typeof(Health), "Damage", typeof(DamageInfo), typeof(bool))]
    internal static class Patch_StatueDamageIn
    {
        private static bool Prefix(Health __instance, DamageInfo damage, bool hitFriendly, ref bool __result, bool __runOriginal)
        {
            // If an earlier prefix already cancelled the original, keep it skipped and do nothing
            // else.
            if (!__runOriginal) return false;
            StmGrotesqueBrain g = __instance.GetComponent<StmGrotesqueBrain>();
            if (g == null || !g.isActiveAndEnabled || damage == null || damage.m_source == null
                || damage.m_amount <= 0f || !__instance.IsAlive() || !__instance.CanDamage(damage.m_source, hitFriendly))
                return true;
            // In stone every hit is stored. Rubble swallows every hit. Otherwise only a lethal hit
            // that TryCrumble accepts is swallowed, and all other hits run the original.
            if (g.Stone)
            {
                GameObject by = damage.m_source.m_source;
                // A hit with no source object stores a point 10 units above the statue.
                g.Store(by != null ? (Vector2)by.transform.position : (Vector2)g.transform.position + new Vector2(0f, 10f));
            }
            else if (!g.Rubble && !(Lethal(__instance, damage) && g.TryCrumble()))
                return true;
            // Reports that no damage was dealt while the original is skipped.
            __result = false;
            return false;
        }

        /// <summary>
        /// Estimates lethality by applying the damage mod, then dividing by a positive final
        /// resistance. For example, 10 damage against resistance 2 gives 5, which is lethal at 5 or
        /// less current health.
        /// </summary>
        private static bool Lethal(Health h, DamageInfo d)
        {
            float amount = d.m_source.m_damageMod != null ? d.m_source.m_damageMod.Modify(d.m_amount) : d.m_amount;
            float resist = R.Get<float>(h, "m_damageResistanceFinal");
            if (resist > 0f) amount /= resist;
            return amount >= h.GetHealthCurrent();
        }
    }
}
