using System;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Weapons
{
    /// <summary>
    /// Gives every hero a <see cref="WeaponRuntime"/> when it wakes.
    /// </summary>
    [HarmonyPatch(typeof(Player), "Awake")]
    internal static class Patch_WeaponRuntimeAwake
    {
        private static void Postfix(Player __instance)
        {
            try
            {
                if (__instance != null && R.Get<bool>(__instance, "m_isHero")
                    && __instance.GetComponent<WeaponRuntime>() == null)
                    __instance.gameObject.AddComponent<WeaponRuntime>();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("WeaponRuntime awake: " + e);
            }
        }
    }

    // ===================================================================
    //  Guard
    //
    //  A hit on the hero from another character: with the guard up it is
    //  blocked outright; otherwise, once it lands, the hero's runtime is
    //  told who hurt it.
    // ===================================================================

    [HarmonyPatch(typeof(Health), "Damage",
                  new Type[] { typeof(DamageInfo), typeof(bool) })]
    internal static class Patch_WeaponHeroHit
    {
        private static GameObject Attacker(Health h, DamageInfo d, bool hitFriendly)
        {
            if (h == null || d == null || d.m_source == null || d.m_amount <= 0f
                || d.m_isDamageFromStatus)
                return null;

            // Only the hero's own health.
            GameObject hero = ModUtil.Hero();
            if (hero == null || h.gameObject != hero) return null;

            // Only a hit that names another character as its owner.
            GameObject attacker = d.m_source.m_sourceOwnerPlayer;
            return attacker != null && attacker != hero ? attacker : null;
        }

        [HarmonyPriority(Priority.Last)]
        private static bool Prefix(Health __instance, DamageInfo damage,
                                   bool hitFriendly, ref bool __result, bool __runOriginal)
        {
            if (!__runOriginal) return false;   // another prefix already blocked this hit
            try
            {
                GameObject attacker = Attacker(__instance, damage, hitFriendly);
                if (attacker == null || !__instance.CanDamage(damage.m_source, hitFriendly))
                    return true;

                WeaponRuntime rt = __instance.GetComponent<WeaponRuntime>();
                if (rt == null || !rt.GuardUp) return true;   // no guard up: take the hit

                rt.Block(attacker.GetComponent<Player>() != null ? attacker : null);
                __result = false;                             // handled: no damage
                return false;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Weapon guard: " + e);
                return true;
            }
        }

        private static void Postfix(Health __instance, DamageInfo damage,
                                    bool hitFriendly, bool __result)
        {
            try
            {
                if (!__result) return;                 // no hit: nothing happened
                GameObject attacker = Attacker(__instance, damage, hitFriendly);
                if (attacker == null) return;

                WeaponRuntime rt = __instance.GetComponent<WeaponRuntime>();
                if (rt != null) rt.OnHurt(attacker);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Weapon hero hit: " + e);
            }
        }
    }
}
