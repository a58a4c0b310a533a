/*
 * Keeps a shared list of the hero's moving projectiles so other behaviours can find and steer
 * them. OnAttackSpawned records the ParticleMotion of each attack the hero spawns. Near prunes
 * stale entries and returns those inside a circle. Turn points one at a new heading.
 */
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Umbrael
{
    public static class HeroShots
    {
        private static readonly List<ParticleMotion> s_live = new List<ParticleMotion>();

        public static void OnAttackSpawned(Player owner, GameObject fx, GameObject template)
        {
            if (owner == null || fx == null || owner.gameObject != Util.ModUtil.Hero()) return;
            ParticleMotion pm = fx.GetComponent<ParticleMotion>();
            if (pm != null && pm.enabled && !s_live.Contains(pm)) s_live.Add(pm);
        }

        /// <summary>
        /// Clears and refills the caller's list. It walks backwards so RemoveAt never skips the
        /// next entry.
        /// </summary>
        public static void Near(Vector2 p, float r, List<ParticleMotion> into)
        {
            into.Clear();
            GameObject hero = Util.ModUtil.Hero();
            for (int i = s_live.Count - 1; i >= 0; i--)
            {
                ParticleMotion pm = s_live[i];
                if (pm == null || !pm.gameObject.activeInHierarchy) { s_live.RemoveAt(i); continue; }
                DamageSource s = FxFactory.SourceOf(pm.gameObject);
                // A projectile whose damage source is gone, or whose owner is no longer the hero,
                // is dropped from the list.
                if (s == null || s.m_sourceOwner != hero) { s_live.RemoveAt(i); continue; }
                // Squared distances are compared, so r = 40 admits anything within 1600.
                if (((Vector2)pm.transform.position - p).sqrMagnitude <= r * r) into.Add(pm);
            }
        }

        public static void Turn(ParticleMotion pm, Vector2 dir)
        {
            // A near-zero direction has no usable heading, so it is ignored.
            if (pm == null || dir.sqrMagnitude < 0.0001f) return;
            pm.SetDirection(dir.normalized);
            pm.SetDirection(dir.normalized);
        }
    }
}
