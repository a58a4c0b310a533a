/*
 * A hit from the spool's attack on the hero starts or restarts a YsvSpoolLine on the hero, a
 * sagging row of beads drawn up to the owner for Duration seconds. Every Tick the line tries
 * rime.Take on the hero. On success a bead starts running up the line; otherwise a pip is added
 * instead. Each bead that reaches the owner heals it by Heal and calls Wind on its LoomSpool. The
 * line ends with a snap effect on timeout, when the owner or hero dies, or when their positions
 * are more than Break apart.
 */
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    /// <summary>
    ///  The Loom Spool's line: a hit on the hero ties a line back to the spool.
    /// </summary>
    public class YsvSpoolHookFx : MonoBehaviour
    {
        void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_victim == null) return;
            var hero = ModUtil.Hero();
            if (hero == null || d.m_victim != hero) return;

            // The source on the damage info comes first; the source recorded for this effect
            // object is the fallback.
            var src = d.m_source ?? FxFactory.SourceOf(gameObject);
            var owner = src != null ? src.m_sourceOwner : null;
            if (owner == null) return;

            // There is one line per hero: a second hit reuses the same component, and Begin resets
            // its owner and timer instead of stacking lines.
            var line = hero.GetComponent<YsvSpoolLine>() ?? hero.AddComponent<YsvSpoolLine>();
            line.Begin(owner);
        }
    }

    public class YsvSpoolLine : MonoBehaviour
    {
        public const float Duration = 3f;
        public const float Tick = 0.5f;
        public const float Heal = 0.8f;
        public const float Break = 120f;
        public const float BeadTime = 0.3f;
        const int Beads = 6;

        readonly List<GameObject> m_line = new List<GameObject>();
        readonly List<KeyValuePair<GameObject, float>> m_running = new List<KeyValuePair<GameObject, float>>();
        GameObject m_owner;
        float m_left;
        float m_tick;

        public void Begin(GameObject owner)
        {
            m_owner = owner;
            m_left = Duration;
            // The first tick comes after 0.25 seconds rather than a full Tick.
            m_tick = 0.25f;

            // Beads are spawned only when none are held, so a re-hit keeps the existing six.
            if (m_line.Count == 0 && YsveldFx.Bead != null)
                for (int i = 0; i < Beads; i++)
                {
                    var bead = SystemPool.Spawn(YsveldFx.Bead, transform.position);
                    if (bead != null) m_line.Add(bead);
                }
            enabled = true;
        }

        /// <summary>
        /// The line runs from 9 units above the hero's position to the spool's SpoolPoint. An owner
        /// without a LoomSpool uses 20 units above its position instead.
        /// </summary>
        Vector2 Hero { get { return (Vector2)transform.position + new Vector2(0, 9); } }
        Vector2 Loom
        {
            get
            {
                var spool = m_owner.GetComponent<LoomSpool>();
                return spool != null ? spool.SpoolPoint : (Vector2)m_owner.transform.position + new Vector2(0, 20);
            }
        }

        void Update()
        {
            // A missing or cleared owner ends the line without the snap effect.
            if (m_owner == null) { End(false); return; }

            var hero = (Vector2)transform.position;
            var loom = (Vector2)m_owner.transform.position;
            m_left -= Time.deltaTime;

            var heroHealth = GetComponent<Health>();
            // The Break distance is measured between the raw positions, not the raised end points
            // the beads are drawn between.
            if (m_left <= 0 || !YsvUtil.Alive(m_owner)
                || (heroHealth != null && !heroHealth.IsAlive())
                || (hero - loom).magnitude > Break)
            { End(true); return; }

            m_tick -= Time.deltaTime;
            if (m_tick <= 0)
            {
                m_tick = Tick;
                var rime = YsvRime.Of(gameObject);
                if (rime.Take())
                {
                    var bead = YsveldFx.SpoolBead != null ? SystemPool.Spawn(YsveldFx.SpoolBead, Hero) : null;
                    m_running.Add(new KeyValuePair<GameObject, float>(bead, 0f));
                }
                else
                    rime.Add(YsvUtil.Source(m_owner), 1, true);
            }

            // Walking backwards lets finished entries be removed without skipping the next one.
            for (int i = m_running.Count - 1; i >= 0; i--)
            {
                var bead = m_running[i].Key;
                // p is the bead's progress from hero (0) to owner (1). At 60 frames a second it
                // gains about 0.056 a frame and arrives after BeadTime, 18 frames.
                float p = m_running[i].Value + Time.deltaTime / BeadTime;
                if (p < 1)
                {
                    m_running[i] = new KeyValuePair<GameObject, float>(bead, p);
                    continue;
                }
                if (bead != null) SystemPool.Despawn(bead);
                m_running.RemoveAt(i);
                // The heal happens only on arrival. Clear despawns beads still running without
                // healing, so a line that ends early loses them.
                var health = m_owner.GetComponent<Health>();
                if (health != null)
                {
                    health.Heal(Heal);
                    CrawlFurther.Monsters.ModInd.Heal(m_owner);
                }
                var spool = m_owner.GetComponent<LoomSpool>();
                if (spool != null) spool.Wind();
            }
        }

        void LateUpdate()
        {
            if (m_owner == null) return;
            var A = Hero; var B = Loom;
            for (int i = 0; i < m_line.Count; i++)
            {
                if (m_line[i] == null) continue;
                float f = (i + 1f) / (m_line.Count + 1f);
                // f spaces the beads evenly and leaves out both ends: with six beads it runs from
                // 1/7 to 6/7. The sine term makes the line sag by nearly 4 units near the middle.
                var p = Vector2.Lerp(A, B, f) + new Vector2(0, -Mathf.Sin(f * Mathf.PI) * 4f);
                // Only x and y are moved; z is kept so each bead keeps its own drawing depth.
                m_line[i].transform.position = new Vector3(p.x, p.y, m_line[i].transform.position.z);
            }
            foreach (var running in m_running)
            {
                if (running.Key == null) continue;
                var p = Vector2.Lerp(A, B, running.Value) + new Vector2(0, -Mathf.Sin(running.Value * Mathf.PI) * 4f);
                running.Key.transform.position = new Vector3(p.x, p.y, running.Key.transform.position.z);
            }
        }

        void End(bool snap)
        {
            if (snap && YsveldFx.SpoolSnap != null && m_owner != null)
                SystemPool.Spawn(YsveldFx.SpoolSnap, Vector2.Lerp(Hero, Loom, 0.5f));
            Clear();
            enabled = false;
        }

        void Clear()
        {
            foreach (var bead in m_line) if (bead != null) SystemPool.Despawn(bead);
            foreach (var running in m_running) if (running.Key != null) SystemPool.Despawn(running.Key);
            m_line.Clear();
            m_running.Clear();
            m_owner = null;
        }

        /// <summary>
        /// Disabling from outside, or End setting enabled to false, returns every bead to the pool.
        /// Repeating Clear is harmless because the lists are emptied.
        /// </summary>
        void OnDisable() { Clear(); }
    }
}
