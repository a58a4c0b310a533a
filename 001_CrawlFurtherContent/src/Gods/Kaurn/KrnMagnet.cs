using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// Pulls the hero towards the nearest living Kaurn unit or conducting
    /// node (orbs aside) for a while. When the hero reaches it, the hero is
    /// rooted and shocked once per link of that thing's web.
    ///
    /// One instance serves the whole session: a new cast takes over the
    /// running one instead of stacking another pull.
    /// </summary>
    public class KrnMagnet : MonoBehaviour
    {
        /// <summary>How far a pull reaches.</summary>
        public const float Reach = 150f;

        /// <summary>How hard the catch drags, per step.</summary>
        public const float Pull = 30f;

        /// <summary>Seconds between pulls.</summary>
        public const float Every = 0.15f;

        /// <summary>Closer than this, the iron is caught.</summary>
        public const float Grip = 9f;

        /// <summary>The shock the hero takes for each link of the iron's web
        /// on arrival.</summary>
        public const float ArcHit = 0.3f;

        private static KrnMagnet s_inst;

        private readonly List<GameObject> m_segs = new List<GameObject>();
        private float m_left;
        private float m_pull;
        private GameObject m_hero;
        private DamageSource m_src;

        /// <summary>Casts it, or restarts it: a second cast sets the time
        /// left to its own seconds.</summary>
        public static void Begin(float seconds, DamageSource src)
        {
            if (s_inst == null)
            {
                var go = new GameObject("CrawlMod_KrnMagnet");
                DontDestroyOnLoad(go);
                s_inst = go.AddComponent<KrnMagnet>();
            }

            s_inst.m_left = seconds;
            s_inst.m_src = src;
            s_inst.m_hero = CrawlFurther.Util.ModUtil.Hero();

            if (s_inst.m_hero != null && KaurnFx.MagnetInd != null)
                ModInd.Set(s_inst.m_hero, KaurnFx.MagnetInd, true, seconds);
        }

        private void Stop()
        {
            KaurnFx.Clear(m_segs);

            if (m_hero != null && KaurnFx.MagnetInd != null)
                ModInd.Set(m_hero, KaurnFx.MagnetInd, false);

            m_hero = null;
        }

        private void Update()
        {
            if (m_hero == null)
            {
                if (m_segs.Count > 0)
                    KaurnFx.Clear(m_segs);

                return;
            }

            m_left -= Time.deltaTime;
            Health hp = m_hero.GetComponent<Health>();
            if (m_left <= 0f || hp == null || !hp.IsAlive()
                || m_hero != CrawlFurther.Util.ModUtil.Hero())
            {
                Stop();
                return;
            }

            Vector2 from = m_hero.transform.position;
            Vector2 best = from;
            float bestD = Reach * Reach;
            Component near = null;

            foreach (KaurnUnit u in Registered<KaurnUnit>.All)
            {
                if (u == null || !u.Alive)
                    continue;

                float dd = (u.FeetPos - from).sqrMagnitude;
                if (dd < bestD)
                {
                    bestD = dd;
                    best = u.FeetPos;
                    near = u;
                }
            }

            foreach (KrnNode n in Registered<KrnNode>.All)
            {
                if (n == null || !n.gameObject.activeInHierarchy || !n.Conducts
                    || n.kind == KrnNode.Kind.Orb)
                    continue;

                Vector2 p = n.transform.position;
                float dd = (p - from).sqrMagnitude;
                if (dd < bestD)
                {
                    bestD = dd;
                    best = p;
                    near = n;
                }
            }

            if (near == null)
            {
                KaurnFx.Clear(m_segs);
                return;
            }

            if (bestD <= Grip * Grip)
            {
                Clamp(near, from);
                return;
            }

            KaurnFx.Chain(m_segs, KaurnFx.LodeSeg,
                from + new Vector2(0f, 8f), best + new Vector2(0f, 6f), 12);

            m_pull -= Time.deltaTime;
            if (m_pull <= 0f)
            {
                m_pull = Every;
                CrawlFurther.Util.ModUtil.Pull(m_hero, best, Pull);
            }
        }

        /// <summary>The hero reaches the iron: a clang, a root, and a shock
        /// for each of its links.</summary>
        private void Clamp(Component iron, Vector2 heroPos)
        {
            GameObject h = m_hero;
            Stop();

            if (KaurnFx.Clamp != null)
                SystemPool.Spawn(KaurnFx.Clamp, (Vector3)heroPos);

            Player p = h.GetComponent<Player>();
            if (p != null && ModStatus.Root != null)
                p.AddStatus(ModStatus.Root, m_src, "krnirongrip");

            // one shock per link of the iron's web, links to the hero aside
            Health hh = h.GetComponent<Health>();
            foreach (KaurnConduction.Link l in KaurnConduction.LinksOf(iron))
            {
                if (hh == null || !hh.IsAlive() || l.ToHero)
                    continue;

                KaurnConduction.End far = l.Other(iron);
                Vector2 d = heroPos - far.Feet;
                hh.Damage(new DamageInfo(ArcHit, 0f, 0f,
                    d.sqrMagnitude > 0.01f ? d.normalized : Vector2.right, m_src));
            }
        }
    }
}
