using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    /// <summary>Boss damage scaling, then item damage hooks, then a monster's plates may block the hero's hit.</summary>
    [HarmonyPatch(typeof(Health), "Damage", typeof(DamageInfo), typeof(bool))]
    internal static class Patch_HealthDamage
    {
        private static bool Prefix(Health __instance, DamageInfo damage, bool hitFriendly, ref bool __result, bool __runOriginal)
        {
            if (!__runOriginal)
                return false;
            if (damage == null || damage.m_source == null || damage.m_amount <= 0
                || !__instance.CanDamage(damage.m_source, hitFriendly))
                return true;

            // Damage dealt to the hero by a listed attacker is scaled by its multiplier.
            // m_isDamageFromStatus keeps status damage unscaled.
            GameObject bossHit = damage.m_source.m_sourceOwnerPlayer;
            if (bossHit != null && !damage.m_isDamageFromStatus
                && bossHit != __instance.gameObject && __instance.gameObject == Util.ModUtil.Hero())
            {
                float bossMult;
                if (MonsterFactory.DamageMult.TryGetValue(Util.ModUtil.PrefabName(bossHit), out bossMult))
                    damage.m_amount *= bossMult;
            }
            if (Items.ItemRegistry.RunDamageHooks(__instance, damage, bossHit))
            {
                __result = false;
                return false;
            }

            ModMonster mm = __instance.GetComponent<ModMonster>();
            if (mm == null || mm.Plates <= 0)
                return true;

            GameObject hero = Util.ModUtil.Hero();
            if (hero == null || damage.m_source.m_sourceOwnerPlayer != hero)
                return true;

            if (!mm.TryBlock(damage))
                return true;

            __result = false;
            return false;
        }
    }
}
