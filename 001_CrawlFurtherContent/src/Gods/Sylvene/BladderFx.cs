/*
 * Moves a thrown bladder in straight hops from its throw point toward a target, one hop every 0.24
 * seconds. Throw records the start point and a per-hop step vector, then arms the bladder. Update
 * moves it along the current hop, spawns a gas puff on each of the first three landings and bursts
 * it after the fourth. Burst spawns the burst effect with the thrower's damage source and returns
 * the object to the pool.
 */
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
    // thrown bladder: a few hops toward the target, puffing gas on each landing, then it bursts
    public class BladderFx : MonoBehaviour {
        public const int Bounces = 3;
        const float HopTime = 0.24f;

        Vector2 m_from, m_step;
        DamageSource m_src;
        int m_hop;
        float m_t;
        bool m_live;

        /// <summary>
        /// Keeps a pooled bladder inert until Throw arms it again.
        /// </summary>
        void OnEnable() { m_live = false; }

        public void Throw(Vector2 at, DamageSource src) {
            m_from = transform.position;
            Vector2 d = at - m_from;
            // Hop length is a quarter of the distance, clamped to 10..22: a target 60 away gives
            // 15 per hop, so the four hops cover exactly 60.
            float len = Mathf.Clamp(d.magnitude / 4.0f, 10.0f, 22.0f);
            // A target within one unit gives no usable direction, so the bladder hops to the right
            // instead.
            m_step = d.sqrMagnitude > 1.0f ? d.normalized * len : Vector2.right * len;
            m_src = src;
            m_hop = 0;
            m_t = 0;
            m_live = true;
        }

        void Update() {
            if (!m_live) return;
            m_t += Time.deltaTime;
            float f = Mathf.Clamp01(m_t / HopTime);
            Vector2 prev = m_from + m_step * m_hop;
            Vector2 target = m_from + m_step * (m_hop + 1);
            // When ModUtil.Clear rejects the segment, target collapses to prev and the bladder
            // stays where it last landed.
            if (!Util.ModUtil.Clear(prev, target)) target = prev;
            Vector2 p = Vector2.Lerp(prev, target, f);
            transform.position = new Vector3(p.x, p.y, transform.position.z);
            if (f < 1.0f) return;
            m_hop++;
            m_t = 0;
            if (m_hop <= Bounces) {
                if (SylveneFx.GasPuff != null) FxFactory.SpawnOwned(SylveneFx.GasPuff, p, m_src);
                if (target == prev) { // nothing to bounce onto: burst right here
                    m_hop = Bounces + 1;
                    Burst(p);
                }
            } else Burst(p);
        }

        void Burst(Vector2 p) {
            m_live = false;
            if (SylveneFx.BladderBurst != null) FxFactory.SpawnOwned(SylveneFx.BladderBurst, p, m_src);
            if (!SystemMain.GetDeloadInProgress()) SystemPool.Despawn(gameObject);
        }
    }
}
