/*
 * Graft attaches a pod to a host: it adds or reuses the component, caches the host's Health and
 * shows the graft indicator. On every frame, Update checks whether the host has lost its Health,
 * has died, or has the hero within 20 units, and pops the pod if so. Pop clears the indicator,
 * spawns the big burst and hands the spot to Orchard.PodBurst. A graft pops only once, because
 * m_on stays false until Graft runs again.
 */
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
    // a pod grafted on a host: it pops when the host dies or the hero comes within range
    public class Grafted : MonoBehaviour {
        public const float Range = 20.0f;

        bool m_on;
        Health m_hp;
        DamageSource m_src;

        public static void Graft(GameObject host, DamageSource src) {
            if (host == null) return;
            var g = host.GetComponent<Grafted>() ?? host.AddComponent<Grafted>();
            g.m_hp = host.GetComponent<Health>();
            g.m_src = src;
            g.m_on = true;
            g.enabled = true;
            ModInd.Set(host, SylveneFx.GraftInd, true);
        }

        void OnDisable() { m_on = false; }

        void Update() {
            if (!m_on) return;
            var hero = Util.ModUtil.Hero();
            // A host with no Health counts as dead, so its pod pops on the first frame.
            if (m_hp == null || !m_hp.IsAlive()
                || hero != null && ((Vector2)hero.transform.position - (Vector2)transform.position).sqrMagnitude < Range * Range)
                Pop();
        }

        void Pop() {
            m_on = false;
            ModInd.Set(gameObject, SylveneFx.GraftInd, false);
            Vector2 at = transform.position;
            if (SylveneFx.PodBurstBig != null) FxFactory.SpawnOwned(SylveneFx.PodBurstBig, at, m_src);
            Orchard.PodBurst(at); // feeds the Mother when the hero is near
        }
    }
}
