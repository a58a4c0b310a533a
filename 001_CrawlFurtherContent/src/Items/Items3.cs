/*
 * Harmony hooks that pass game events to ItemPack3 and to a HeroPerks3 component on the hero. The
 * component is added when a hero Player wakes. On a hero change, timed effects are stripped and
 * the component is cleaned up. It is also told about kills of non-hero players, health pickups and
 * damage. All hooks except the Awake one catch and log exceptions, so a perk error does not stop
 * the game's own method. The damage prefix lets perks refuse hits on the hero, given a predicted
 * amount, and rewrite the amount of the hero's own direct hits.
 */
using System;
using System.Linq;
using CrawlFurther.Gods;
using CrawlFurther.Heroes;
using CrawlFurther.Util;
using CrawlFurther.Art;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Items
{
    /// <summary>
    /// Perk effects, hooked. One MonoBehaviour per hero.
    /// </summary>
    [HarmonyPatch(typeof(Player), "Awake")]
    internal static class Patch_Items3PlayerAwake
    {
        /// <summary>
        /// Adds the component only to heroes, read from the private m_isHero flag, and only if none
        /// is attached yet.
        /// </summary>
        private static void Postfix(Player __instance)
        {
            if (__instance != null && R.Get<bool>(__instance, "m_isHero") && __instance.GetComponent<HeroPerks3>() == null)
                __instance.gameObject.AddComponent<HeroPerks3>();
        }
    }

    /// <summary>
    /// On a hero change the timed perk effects are stripped and the hero's
    /// perk component is cleaned up.
    /// </summary>
    [HarmonyPatch(typeof(PlayerData), "OnHeroChange")]
    internal static class Patch_Items3HeroChange
    {
        private static void Postfix(PlayerData __instance)
        {
            try
            {
                if (__instance == null)
                    return;
                // Strips the timed effects from the player's game data even when no component is
                // attached to its GameObject.
                HeroPerks3.StripTimed(__instance.GameData);

                var go = __instance.GameObject;
                var c = go != null ? go.GetComponent<HeroPerks3>() : null;
                if (c != null)
                    c.Cleanup();
            }
            catch (Exception e) { Plugin.Log.LogWarning("Items3 hero change: " + e.Message); }
        }
    }

    /// <summary>Hands every collected powerup to the item pack.</summary>
    [HarmonyPatch(typeof(Powerup), "Collect", new[] { typeof(Powerup), typeof(PlayerData), typeof(bool), typeof(bool) })]
    internal static class Patch_Items3Collect
    {
        // Runs after each collect call, and ItemPack3 decides what the pickup does.
        private static void Postfix(Powerup powerupPrefab, PlayerData player)
        {
            try { ItemPack3.OnCollect(powerupPrefab, player); }
            catch (Exception e) { Plugin.Log.LogWarning("Items3 collect: " + e.Message); }
        }
    }

    /// <summary>
    /// The kill reward needs the dead player, so the hook is the kill
    /// notification the game already sends to the killer.
    /// </summary>
    [HarmonyPatch(typeof(PlayerData), "OnKilledPlayer", new[] { typeof(PlayerData), typeof(bool) })]
    internal static class Patch_Items3Kill
    {
        private static void Postfix(PlayerData __instance, PlayerData other)
        {
            try
            {
                // Only a hero killing a non-hero player counts, and the reward goes through the
                // killer's own component.
                if (__instance == null || !__instance.IsHero || other == null || other.IsHero)
                    return;
                var go = __instance.GameObject;
                var h = go != null ? go.GetComponent<HeroPerks3>() : null;
                if (h != null)
                    h.OnKill(other);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Items3 kill: " + e.Message); }
        }
    }

    /// <summary>
    /// Health refunds come in through the pickup path.
    /// </summary>
    [HarmonyPatch(typeof(Player), "MsgCollectHealth")]
    internal static class Patch_Items3HealthPickup
    {
        private static void Postfix(Player __instance, MsgParams msgParams)
        {
            try
            {
                if (__instance == null || msgParams == null)
                    return;
                var h = __instance.GetComponent<HeroPerks3>();
                // Passes the message's float straight through as the pickup amount, for heroes
                // only.
                if (h != null && R.Get<bool>(__instance, "m_isHero"))
                    h.OnHealthPickup(msgParams.m_float);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Items3 health pickup: " + e.Message); }
        }
    }

    /// <summary>
    /// Hits on the hero may be refused by its perks, and the hero's own
    /// non-status hits on others get their amount reworked by them.
    /// </summary>
    [HarmonyPatch(typeof(Health), "Damage", new[] { typeof(DamageInfo), typeof(bool) })]
    [HarmonyPriority(Priority.Low)]
    internal static class Patch_Items3Damage
    {
        // Field references into Health's private state, read by Predict and by the invincibility
        // check.
        private static readonly AccessTools.FieldRef<Health, float> s_resist = AccessTools.FieldRefAccess<Health, float>("m_damageResistanceFinal");
        private static readonly AccessTools.FieldRef<Health, bool> s_vuln = AccessTools.FieldRefAccess<Health, bool>("m_vulnerable");
        private static readonly AccessTools.FieldRef<Health, float> s_vulnMult = AccessTools.FieldRefAccess<Health, float>("m_vulnerableDamageMult");
        private static readonly AccessTools.FieldRef<Health, float> s_maxHit = AccessTools.FieldRefAccess<Health, float>("m_maxDamagePerHit");
        private static readonly AccessTools.FieldRef<Health, TimedList<string>> s_inv = AccessTools.FieldRefAccess<Health, TimedList<string>>("m_invincibilityList");

        // Enough of Health.Damage to know what a blocked hit would have dealt.
        private static float Predict(Health h, DamageInfo d)
        {
            // Mirrors the game's order: the source's damage mod, division by resistance when it is
            // positive, the vulnerability multiplier, then the per-hit cap. Example: 30 damage
            // with resistance 1.5, vulnerability 2 and cap 25 gives 30/1.5 = 20, then 40, then 25.
            var amount = d.m_amount;
            if (d.m_source.m_damageMod != null)
                amount = d.m_source.m_damageMod.Modify(amount);
            var resist = s_resist(h);
            if (resist > 0f)
                amount = amount / resist;
            if (s_vuln(h))
                amount *= s_vulnMult(h);
            var cap = s_maxHit(h);
            if (cap > 0f)
                amount = Mathf.Min(amount, cap);
            return amount;
        }

        // Runs at low priority. If an earlier prefix has already skipped the original, this one
        // keeps it skipped. Returning true lets Health.Damage run as usual with whatever amount is
        // now set.
        private static bool Prefix(Health __instance, DamageInfo damage, bool hitFriendly, ref bool __result, bool __runOriginal)
        {
            if (!__runOriginal)
                return false;
            try
            {
                // Sourceless hits, hits of zero or less, and invincible targets are left entirely
                // to the game, and so are hits the target cannot take.
                if (damage == null || damage.m_source == null || damage.m_amount <= 0f)
                    return true;
                // Invincibility switches the harm off itself.
                var inv = s_inv(__instance);
                if (inv != null && !inv.Empty())
                    return true;
                if (!__instance.CanDamage(damage.m_source, hitFriendly))
                    return true;

                // The hero is compared as a GameObject with both the damaged object and the
                // source's owner.
                var hero = ModUtil.Hero();
                if (hero == null)
                    return true;
                var owner = damage.m_source.m_sourceOwnerPlayer;

                if (__instance.gameObject == hero)
                {
                    // The hero's own hits on itself bypass the perks.
                    if (owner == hero)
                        return true;
                    var hp = hero.GetComponent<HeroPerks3>();
                    // A refused hit sets the result to false and skips the game's damage code, so
                    // no health is lost.
                    if (hp != null && !hp.OnIncoming(__instance, damage, Predict(__instance, damage)))
                    {
                        __result = false;
                        return false;
                    }
                }
                else if (owner == hero && !damage.m_isDamageFromStatus)
                {
                    // Status damage ticks are not reworked. The amount the perks return replaces
                    // the hit's amount before the game applies it.
                    var hp = hero.GetComponent<HeroPerks3>();
                    if (hp != null)
                        damage.m_amount = hp.OnOutgoing(__instance.gameObject, damage.m_amount);
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Items3 damage: " + e.Message); }
            return true;
        }
    }
}
