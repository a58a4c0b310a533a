/*
 * Marks a host so that it bursts when the host dies or the hero comes within Range of it. Graft
 * adds or reuses the component, stores the health and source, and shows an indicator. Update
 * checks both conditions each frame. Pop clears the indicator, spawns a big pod burst owned by the
 * stored source, and calls Orchard.PodBurst at the host's position.
 */
using System;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CrawlFurther.Content.Gods.Sylvene
{
    public class Grafted : MonoBehaviour
    {
        public const float Range = 20f;
        private bool m_on;
        private Health m_hp;
        private DamageSource m_src;

        public static void Graft(GameObject host, DamageSource src)
        {
            if (host == null)
            {
                return;
            }
            // Grafting a host that is already grafted reuses its component and just replaces the
            // health and source.
            Grafted g = host.GetComponent<Grafted>() ?? host.AddComponent<Grafted>();
            g.m_hp = host.GetComponent<Health>();
            g.m_src = src;
            g.m_on = true;
            g.enabled = true;
            ModInd.Set(host, SylveneFx.GraftInd, true, 0f);
        }

        /// <summary>
        /// Disabling ends the graft, and re-enabling alone does not resume it, because only Graft
        /// sets m_on.
        /// </summary>
        private void OnDisable() { m_on = false; }

        private void Update()
        {
            if (!m_on)
            {
                return;
            }
            GameObject hero = ModUtil.Hero();
            // A missing Health counts as dead, so such a host pops on its first update. The hero
            // check is squared: with Range 20, any squared distance under 400 pops it.
            if ((m_hp == null || !m_hp.IsAlive()) || (hero != null && ((Vector2)hero.transform.position - (Vector2)transform.position).sqrMagnitude < Range * Range))
            {
                Pop();
            }
        }

        private void Pop()
        {
            // m_on is cleared first so one graft pops only once.
            m_on = false;
            ModInd.Set(gameObject, SylveneFx.GraftInd, false, 0f);
            Vector2 at = transform.position;
            if (SylveneFx.PodBurstBig != null)
            {
                FxFactory.SpawnOwned(SylveneFx.PodBurstBig, at, m_src, 0f);
            }
            Orchard.PodBurst(at);
        }
    }
}
