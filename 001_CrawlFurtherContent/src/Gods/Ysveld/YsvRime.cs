using System.Collections.Generic;
using BepInEx.Logging;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    // Stacking Rime for the hero: each ice hit adds pips; at three the stacks clear and the hero
    // is stuck to the floor. Stacks melt after MeltTime without a new hit. Announces Pinned(hero)
    // so other effects can react to the pin.
    public class YsvRime : MonoBehaviour
    {
        public const float MeltTime = 3.5f;

        // Same-source debounce window: several shards or hits from one source inside it count once.
        public const float PerSourceGap = 0.35f;

        public static event System.Action<GameObject, DamageSource> Pinned;
        public int Stacks { get { return m_stacks; } }

        private int m_stacks;
        private float m_lastHit = -99f;
        private readonly Dictionary<GameObject, float> m_lastBySource = new Dictionary<GameObject, float>();

        public static YsvRime Of(GameObject hero)
        {
            if (hero == null) return null;
            YsvRime r = hero.GetComponent<YsvRime>();
            if (r == null) r = hero.AddComponent<YsvRime>();
            return r;
        }

        public static int On(GameObject hero) { YsvRime r = hero != null ? hero.GetComponent<YsvRime>() : null; return r != null ? r.m_stacks : 0; }

        // `ignoreGap` skips the same-source debounce.
        public void Add(DamageSource src, int pips = 1, bool ignoreGap = false)
        {
            GameObject from = src != null ? (src.m_sourceOwner ?? src.m_source) : null;
            float now = Time.time;
            float prev;
            if (!ignoreGap && from != null && m_lastBySource.TryGetValue(from, out prev) && now - prev < PerSourceGap)
                return; // one blow, one pip -- even a blow that fans into shards
            if (from != null)
            {
                if (m_lastBySource.Count > 32) m_lastBySource.Clear();
                m_lastBySource[from] = now;
            }
            m_lastHit = now;
            m_stacks += Mathf.Max(1, pips);
            if (m_stacks >= 3) Pin(src);
            Refresh();
        }

        // drop one pip
        public bool Take()
        {
            if (m_stacks <= 0) return false;
            m_stacks -= 1;
            Refresh();
            return true;
        }

        public void Pin(DamageSource src)
        {
            m_stacks = 0;
            Player p = GetComponent<Player>();
            Status st = FxFactory.GetStatus("StatusStuckToFloor");
            if (p != null && st != null) p.AddStatus(st, src, "modysvrime");
            if (YsveldFx.Bind != null) SystemPool.Spawn(YsveldFx.Bind, transform.position);
            Refresh();
            if (Pinned != null)
                try { Pinned(gameObject, src); }
                catch (System.Exception e) { Plugin.Log.LogError("Rime pin handler failed: " + e); }
        }

        private void Refresh() { ModInd.Count(gameObject, YsveldFx.IndRime, Mathf.Min(m_stacks, 2)); }

        private void Update()
        {
            if (m_stacks > 0 && Time.time - m_lastHit > MeltTime)
            {
                m_stacks = 0;
                Refresh();
            }
            Health h = GetComponent<Health>();
            if (m_stacks > 0 && h != null && !h.IsAlive())
            {
                m_stacks = 0;
                Refresh();
            }
        }

        private void OnDisable()
        {
            m_stacks = 0;
            m_lastBySource.Clear();
            ModInd.Count(gameObject, YsveldFx.IndRime, 0);
        }
    }
}
