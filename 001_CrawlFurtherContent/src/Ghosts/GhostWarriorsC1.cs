/*
 * Limits the Poltergeist: it is blocked in a powerup room and within 32 of the hero. Register adds
 * CancelBolt to the item damage hooks once. CancelBolt picks out hex bolts that hit the hero and
 * reports true for them only when their attacker is blocked. The Harmony patch makes
 * Attacks.CanAttack return false for a blocked Poltergeist, and both paths share the Blocked test.
 */
using BepInEx.Logging;
using CrawlFurther.Items;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Ghosts
{
    // A hex bolt fired by a Poltergeist at the hero deals no damage where
    // the Poltergeist is blocked.
    internal static class PoltergeistLimits
    {
        internal const float PointBlank = 32f;
        private static bool s_hooked;

        internal static void Register()
        {
            // The flag keeps the hook from being added twice when Register is called again.
            if (s_hooked) return;
            s_hooked = true;
            ItemRegistry.AddDamageHook(CancelBolt);
        }

        /// <summary>
        /// Matches by prefab name, so any body whose prefab name contains _ModPoltergeist counts.
        /// </summary>
        internal static bool IsPoltergeist(GameObject body)
            => body != null && ModUtil.PrefabName(body).Contains("_ModPoltergeist");

        // True in a powerup room or within point-blank range of the hero.
        internal static bool Blocked(GameObject ghost)
        {
            try
            {
                Room room = SystemLevel.GetCurrentRoom();
                // If the room lookup throws, the range test below still applies.
                if (room != null && room.m_isPowerupRoom) return true;
            }
            catch { }
            GameObject hero = ModUtil.Hero();
            if (hero == null || ghost == null) return false;
            Vector2 d = ghost.transform.position - hero.transform.position;
            // Compares squared distances against 1024. A ghost 30 from the hero gives 900, so it
            // is blocked.
            return d.sqrMagnitude < PointBlank * PointBlank;
        }

        private static bool CancelBolt(Health health, DamageInfo damage, GameObject attacker)
        {
            if (GhostPack.HexBolt == null || damage == null || damage.m_source == null
                || damage.m_source.m_source == null) return false;
            // Only damage to the hero whose source object has the hex bolt's prefab name is
            // considered. Everything else returns false.
            if (health == null || health.gameObject != ModUtil.Hero()) return false;
            if (ModUtil.PrefabName(damage.m_source.m_source) != GhostPack.HexBolt.name) return false;
            return Blocked(attacker);
        }
    }

    // A blocked Poltergeist cannot attack.
    [HarmonyPatch(typeof(Attacks), "CanAttack")]
    internal static class Patch_PoltergeistCanThrow
    {
        private static void Postfix(Attacks __instance, ref bool __result)
        {
            if (!__result || __instance == null) return;
            try
            {
                // The m_owner value can be a GameObject or a Component, and both are resolved to a
                // GameObject. Anything else gives null, which fails the Poltergeist check.
                object owner = R.Get<object>(__instance, "m_owner");
                GameObject ownerGo = owner is GameObject ? (GameObject)owner
                    : owner is Component ? ((Component)owner).gameObject : null;
                if (PoltergeistLimits.IsPoltergeist(ownerGo) && PoltergeistLimits.Blocked(ownerGo)) __result = false;
            }
            catch { }
        }
    }
}
