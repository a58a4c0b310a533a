/*
 * Spawns payloads where projectiles end, tracks the hero's dust, numbers furrows, and adjusts the
 * hero's hits on Sylvene monsters. PlantOnEnd, on a projectile, plants its seed, possibly into a
 * furrow, or spawns any other payload one frame after the projectile is disabled. Orchard holds
 * the dust timer, the furrow counter, furrow ripening and bursting, pod bursts that feed
 * MotherFeed, and Later for deferring work. Patch_SylveneHeroHits runs before Health.Damage and
 * lets a living Sylvene monster scale damage and knockback from the hero's hits and react to them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Logging;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CrawlFurther.Content.Gods.Sylvene
{
    public class PlantOnEnd : MonoBehaviour
    {
        public GameObject spawn;
        public bool skipOnHero;
        public int furrow;
        private bool m_live;
        private bool m_hitHero;
        private Vector2 m_from;
        private void OnEnable()
        {
            // m_live only turns true after one Update, so a projectile disabled on the frame it
            // was enabled plants nothing.
            m_live = false;
            m_hitHero = false;
            // The furrow is reset on every enable, so a spawner must set it afterwards for the
            // seed to join a row.
            furrow = 0;
            // The start point is later used by SafePoint together with the end point.
            m_from = transform.position;
        }

        private void Update() { m_live = true; }

        private void MsgOnAttackContact(DamageInfo d)
        {
            // Only hits on the hero count, and with skipOnHero such a projectile plants nothing.
            if (d != null && d.m_victim != null && d.m_victim == ModUtil.Hero())
            {
                m_hitHero = true;
            }
        }

        private void OnDisable()
        {
            if (!m_live || spawn == null || (skipOnHero && m_hitHero) || SystemMain.GetDeloadInProgress())
            {
                return;
            }
            // m_live is cleared before spawning, so a second disable without a fresh Update spawns
            // nothing.
            m_live = false;
            GameObject hero = ModUtil.Hero();
            Vector2 at = transform.position;
            Vector2 from = m_from;
            // Nothing is spawned more than 300 units from the hero, a squared distance of 90000.
            if (hero == null || ((Vector2)hero.transform.position - at).sqrMagnitude > 300f * 300f)
            {
                return;
            }
            // The source, template and furrow are taken into locals so the deferred action does
            // not read fields that a later enable resets.
            DamageSource src = FxFactory.SourceOf(gameObject);
            GameObject what = spawn;
            int f = furrow;
            Orchard.Later(() =>
            {
                if (!SylveneFx.IsSeed(what))
                {
                    // Non-seed payloads go through ModUtil.SafePoint from the start to the end
                    // point, the same way Orchard.Plant places seeds.
                    Vector2 pt = ModUtil.SafePoint(from, at, 3f);
                    FxFactory.SpawnOwned(what, pt, src, 0f);
                    // Only the big pod also runs the feed check around the hero.
                    if (what == SylveneFx.PodBurstBig)
                    {
                        Orchard.PodBurst(pt);
                    }
                    return;
                }
                SeedFx s = Orchard.Plant(what, from, at, src);
                if (s != null && f != 0)
                {
                    Furrow.Add(f, s);
                }
            });
        }
    }

    public static class Orchard
    {
        /// <summary>
        /// Pod bursts within 26 units of the hero feed, compared squared against 676.
        /// </summary>
        public const float OnHero = 26f;
        public const float DustedRadius = 40f;
        private static float s_dustUntil;
        private static int s_furrow;

        public static bool HeroDusted
        {
            // expired or unheld is simply off, and the next plant re-checks it: nothing needs a scene exit to clear it.
            get { return Time.time < s_dustUntil && ModUtil.Hero() != null; }
        }

        public static void Dust(float seconds)
        {
            // Max keeps a longer dust running: dusting for 5 s with 8 s left still leaves 8 s.
            s_dustUntil = Mathf.Max(s_dustUntil, Time.time + seconds);
            GameObject hero = ModUtil.Hero();
            if (hero != null && SylveneFx.DustInd != null)
            {
                // The indicator gets the time left on the merged dust, not just the requested
                // seconds.
                ModInd.Set(hero, SylveneFx.DustInd, true, s_dustUntil - Time.time);
            }
        }

        public static SeedFx Plant(GameObject template, Vector2 from, Vector2 at, DamageSource src)
        {
            if (template == null)
            {
                return null;
            }
            // The seed spawns at ModUtil.SafePoint between from and at. Null comes back when the
            // template, the spawn or its SeedFx is missing.
            GameObject g = FxFactory.SpawnOwned(template, ModUtil.SafePoint(from, at, 3f), src, 0f);
            return g == null ? null : g.GetComponent<SeedFx>();
        }

        /// <summary>
        /// Pre-increment makes the first id 1, which keeps 0 free to mean no furrow.
        /// </summary>
        public static int NewFurrow() { return ++s_furrow; }

        public static void RipenTogether(int furrow)
        {
            // Id 0 is the no-furrow id, so unlinked seeds are never replanted as a group.
            if (furrow == 0) { return; }
            foreach (SeedFx seed in Registered<SeedFx>.Snapshot())
            {
                if (seed != null && seed.furrow == furrow) { seed.Replant(); }
            }
        }

        public static void BurstFurrow(int furrow)
        {
            foreach (SeedFx seed in Registered<SeedFx>.Snapshot())
            {
                if (seed != null && seed.isActiveAndEnabled && seed.furrow == furrow) { seed.Burst(); }
            }
            // Wither runs after the bursts so the row's vines and lists are dropped as well.
            Furrow.Wither(furrow);
        }

        public static void PodBurst(Vector2 at)
        {
            GameObject hero = ModUtil.Hero();
            if (hero == null || ((Vector2)hero.transform.position - at).sqrMagnitude > OnHero * OnHero)
            {
                return;
            }
            MotherFeed.Fed(at);
        }

        // timers iterate a live list; spawning now would still mutate it this frame
        public static void Later(Action act)
        {
            if (act == null || Plugin.I == null)
            {
                return;
            }
            Plugin.I.StartCoroutine(NextFrame(act));
        }

        private static IEnumerator NextFrame(Action act)
        {
            // Waits one frame. If a deload began in the meantime the action is dropped, and any
            // exception is logged rather than ending silently.
            yield return null;
            if (SystemMain.GetDeloadInProgress())
            {
                yield break;
            }
            try { act(); }
            catch (Exception ex) { Plugin.Log.LogError("Sylvene: " + ex); }
        }
    }

    [HarmonyPatch(typeof(Health), "Damage", new Type[] { typeof(DamageInfo), typeof(bool) })]
    internal static class Patch_SylveneHeroHits
    {
        private static bool Prefix(Health __instance, DamageInfo damage, bool hitFriendly, bool __runOriginal)
        {
            // If an earlier prefix already skipped the original, this one skips too and changes
            // nothing.
            if (!__runOriginal)
            {
                return false;
            }
            // Damage that is zero, comes from a status, or has no source passes through untouched.
            if (damage == null || damage.m_source == null || damage.m_amount <= 0f || damage.m_isDamageFromStatus)
            {
                return true;
            }
            SylveneBehaviour beh = __instance.GetComponent<SylveneBehaviour>();
            if (beh == null || !beh.Alive)
            {
                return true;
            }
            GameObject hero = ModUtil.Hero();
            // Only damage whose source owner is the hero is scaled.
            if (hero == null || damage.m_source.m_sourceOwnerPlayer != hero)
            {
                return true;
            }
            // Hits on a dead target, or hits the target would refuse anyway, are left alone, so
            // OnHeroHit fires only for hits that can land.
            if (!__instance.IsAlive() || !__instance.CanDamage(damage.m_source, hitFriendly))
            {
                return true;
            }
            // The scales multiply the existing values; for example, PuffballRebound's KnockScale
            // of 2 doubles the knockback multiplier. Returning true then lets Health.Damage run
            // with the changed amounts.
            damage.m_amount *= beh.HeroHitScale(damage);
            damage.m_knockbackMultiplier *= beh.KnockScale(damage);
            beh.OnHeroHit(damage);
            return true;
        }
    }
}
