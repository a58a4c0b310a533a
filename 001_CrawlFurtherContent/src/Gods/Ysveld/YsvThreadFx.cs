/*
 * A hit from the owner's attack on the hero starts or restarts a YsvTether on the hero: a sagging
 * row of beads from owner to hero that lasts Duration seconds. While it holds, a hero farther than
 * Leash from the owner is pulled back at most every 0.1 seconds. Every StrumEvery seconds a bead
 * runs from owner to hero and lays one rime pip when it arrives. The tether snaps with an effect
 * on timeout, when either side dies, when the owner leaves the hierarchy or when the gap passes
 * Break. OnDisable returns all beads to the pool.
 */
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    /// <summary>
    ///  A line between owner and hero. Straying past the leash reels the hero back
    ///  toward the owner; straying too far snaps it.
    /// </summary>
    public class YsvTether : MonoBehaviour
    {
        public const float Duration = 2.5f;
        public const float Leash = 40f;
        public const float Break = 160f;
        public const float StrumEvery = 0.8f;
        public const float BeadTime = 0.3f;
        const int Beads = 7;

        readonly List<GameObject> m_beads = new List<GameObject>();
        readonly List<KeyValuePair<GameObject, float>> m_running = new List<KeyValuePair<GameObject, float>>();
        GameObject m_owner;
        float m_left;
        float m_tick;
        float m_strum;

        public void Begin(GameObject owner)
        {
            m_owner = owner;
            m_left = Duration;
            // The pull cooldown starts at zero, so a hero already past the leash is pulled on the
            // first frame. m_strum starts full, so the first strum waits StrumEvery.
            m_tick = 0f;
            m_strum = StrumEvery;

            // Beads are made only when none are held, so a restart keeps the same seven.
            if (m_beads.Count == 0 && YsveldFx.Bead != null)
                for (int i = 0; i < Beads; i++)
                {
                    var bead = SystemPool.Spawn(YsveldFx.Bead, transform.position);
                    if (bead != null) m_beads.Add(bead);
                }
            enabled = true;
        }

        /// <summary>
        /// From is 12 units above the owner and To is 8 above the hero. The gap tests in Update use
        /// the unraised positions.
        /// </summary>
        Vector2 From { get { return (Vector2)m_owner.transform.position + new Vector2(0, 12); } }
        Vector2 To { get { return (Vector2)transform.position + new Vector2(0, 8); } }

        void Update()
        {
            // A missing or cleared owner ends the tether without the snap effect.
            if (m_owner == null) { End(false); return; }

            var ownHealth = m_owner.GetComponent<Health>();
            var heroHealth = GetComponent<Health>();
            var hero = (Vector2)transform.position;
            var owner = (Vector2)m_owner.transform.position;
            float gap = (hero - owner).magnitude;

            m_left -= Time.deltaTime;
            if (m_left <= 0 || !m_owner.activeInHierarchy
                || (ownHealth != null && !ownHealth.IsAlive())
                || (heroHealth != null && !heroHealth.IsAlive())
                || gap > Break)
            { End(true); return; }

            m_tick -= Time.deltaTime;
            // Pull strength grows by 10 for each unit past the leash and caps at 140. A gap of 50
            // gives (50 − 40) × 10 = 100, and any gap of 54 or more gives 140.
            if (gap > Leash && m_tick <= 0f)
            {
                // m_tick keeps falling while the hero is inside the leash, so the first pull after
                // straying comes at once.
                m_tick = 0.1f;
                ModUtil.Pull(gameObject, owner, Mathf.Min(140f, (gap - Leash) * 10f));
            }

            m_strum -= Time.deltaTime;
            if (m_strum <= 0)
            {
                m_strum = StrumEvery;
                if (YsveldFx.StrumTwang != null) SystemPool.Spawn(YsveldFx.StrumTwang, From);
                var bead = YsveldFx.StrumBead != null ? SystemPool.Spawn(YsveldFx.StrumBead, From) : null;
                if (bead != null) m_running.Add(new KeyValuePair<GameObject, float>(bead, 0f));
            }

            for (int i = m_running.Count - 1; i >= 0; i--)
            {
                var bead = m_running[i].Key;
                float p = m_running[i].Value + Time.deltaTime / BeadTime;
                // A bead whose object has gone null still counts as arrived and lays its pip.
                if (bead == null || p >= 1f)
                {
                    if (bead != null) SystemPool.Despawn(bead);
                    m_running.RemoveAt(i);
                    YsvUtil.Rime(gameObject, YsvUtil.Source(m_owner), 1, false);
                }
                else m_running[i] = new KeyValuePair<GameObject, float>(bead, p);
            }
        }

        void LateUpdate()
        {
            if (m_owner == null) return;

            var A = From; var B = To;
            for (int i = 0; i < m_beads.Count; i++)
            {
                if (m_beads[i] == null) continue;
                float f = (i + 1f) / (m_beads.Count + 1f);
                var p = Vector2.Lerp(A, B, f) + new Vector2(0, -Mathf.Sin(f * Mathf.PI) * 3f);
                m_beads[i].transform.position = new Vector3(p.x, p.y, m_beads[i].transform.position.z);
            }
            foreach (var running in m_running)
            {
                if (running.Key == null) continue;
                // Running beads use the same sag as the fixed beads, with their progress as the
                // fraction, so they travel along the drawn curve.
                var p = Vector2.Lerp(A, B, running.Value) + new Vector2(0, -Mathf.Sin(running.Value * Mathf.PI) * 3f);
                running.Key.transform.position = new Vector3(p.x, p.y, running.Key.transform.position.z - 0f);
            }
        }

        void End(bool snap)
        {
            if (snap && YsveldFx.Snap != null && m_owner != null)
                SystemPool.Spawn(YsveldFx.Snap, Vector2.Lerp(m_owner.transform.position, transform.position, 0.5f) + new Vector2(0, 9));
            Clear();
            enabled = false;
        }

        void Clear()
        {
            foreach (var bead in m_beads) if (bead != null) SystemPool.Despawn(bead);
            foreach (var running in m_running) if (running.Key != null) SystemPool.Despawn(running.Key);
            m_beads.Clear();
            m_running.Clear();
            m_owner = null;
        }

        void OnDisable() { Clear(); }
    }

    /// <summary>
    ///  On the owner's hit: striking the hero opens the tether.
    /// </summary>
    public class YsvThreadFx : MonoBehaviour
    {
        /// <summary>
        /// Only a hit on the hero counts. An owner must be found, from the damage source or else
        /// from the source recorded for this effect.
        /// </summary>
        void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_victim == null) return;
            var hero = ModUtil.Hero();
            if (hero == null || d.m_victim != hero) return;

            var src = d.m_source ?? FxFactory.SourceOf(gameObject);
            var owner = src != null ? src.m_sourceOwner : null;
            if (owner == null) return;

            // There is one tether per hero: a second hit re-targets and re-times the existing
            // component.
            var tether = hero.GetComponent<YsvTether>() ?? hero.AddComponent<YsvTether>();
            tether.Begin(owner);
        }
    }
}
