/*
 * Holds the fuse creature's registry and detonation, and the health boost that a mimic body gets
 * for the bodies it stands for. Every enabled KindlerFuse is listed in a shared static list, which
 * Nearest searches when the Kindler ghost looks for a fuse to light or detonate. MimicHoard works
 * on its own: each frame it checks whether its bodies count has changed since it last scaled the
 * Health.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using CrawlFurther.Art;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;
using InControl;

namespace CrawlFurther.Content.Ghosts
{
    public class KindlerFuse : MonoBehaviour
    {
        private static readonly List<KindlerFuse> s_live = new List<KindlerFuse>();

        private void OnEnable()
        { if (!s_live.Contains(this)) s_live.Add(this); }
        private void OnDisable() { s_live.Remove(this); }

        /// <summary>
        /// Compares squared distances, so range 140 is compared as 19600. A fuse 100 away (10000)
        /// is chosen over one 120 away (14400). A fuse exactly at the range is excluded. Only
        /// bodies that GhostFodder.Owns accepts for this owner count.
        /// </summary>
        public static KindlerFuse Nearest(PlayerData owner, Vector2 from, float range)
        {
            KindlerFuse best = null;
            float b = range * range;
            foreach (KindlerFuse f in s_live)
            {
                Player body = f != null ? f.GetComponent<Player>() : null;
                if (!GhostFodder.Owns(body, owner, "ModFodFusebelly")) continue;
                float d = ((Vector2)body.transform.position - from).sqrMagnitude;
                if (d < b) { b = d; best = f; }
            }
            return best;
        }

        /// <summary>
        /// Kills the body without spawning the blast that Detonate spawns.
        /// </summary>
        private void AnimModBlowUp()
        {
            Die();
        }

        public void Detonate(PlayerData owner)
        {
            if (GhostFodder.FuseBlast != null)
                FxFactory.SpawnOwned(GhostFodder.FuseBlast, transform.position,
                    new DamageSource(null, gameObject, owner));
            Die();
        }

        private void Die()
        {
            Health h = GetComponent<Health>();
            // Returns when the body is already dead, so repeated calls kill it only once.
            if (h == null || !h.IsAlive()) return;
            h.InstaKill(new DamageInfo(1f, 0f, 0f, Vector2.zero,
                new DamageSource(gameObject, null, null)));
        }
    }

    // Multiplies the body's health by the number of bodies it stands for,
    // once per change, and shows the hoard indicator while it does.
    public class MimicHoard : MonoBehaviour
    {
        public int bodies;

        private int m_applied;

        private float m_baseMax;

        private void Update()
        {
            // Does nothing for one body or none, and nothing when the current count has already
            // been applied.
            if (bodies <= 1 || m_applied == bodies) return;
            Health h = GetComponent<Health>();
            if (h == null || !h.IsAlive()) return;
            if (m_baseMax <= 0f) m_baseMax = R.Get<float>(h, "m_healthMaxFinal");
            float baseMax = m_baseMax;
            if (baseMax <= 0f) return;
            // Sets both the maximum and the current health, so the body starts at full scaled
            // health. A max of 10 with 3 bodies gives 30 and 30.
            R.Set(h, "m_healthMaxFinal", baseMax * bodies);
            R.Set(h, "m_healthCurrent", baseMax * bodies);
            m_applied = bodies;
            ModInd.Set(gameObject, GhostFodder.HoardInd, true, 0f);
        }

        private void OnDisable()
        {
            if (m_applied > 0)
                ModInd.Set(gameObject, GhostFodder.HoardInd, false, 0f);
            // Resets both counts, so when the object is enabled again it starts unscaled and with
            // the indicator off.
            bodies = 0;
            m_applied = 0;
            m_baseMax = 0f;
        }
    }
}
