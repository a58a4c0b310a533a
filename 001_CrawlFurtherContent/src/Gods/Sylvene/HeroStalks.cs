/*
 * Stores stalk stacks on the hero in a component that Seed adds or reuses. Seed starts a fresh 2.5
 * second timer only when no stacks are active, so later seeds add stacks without extending it.
 * While active, Update pulls the hero toward the seeding monster every 0.2 seconds, harder with
 * each stack. When the timer ends, Update spawns the burst and a shambler spawner beside the hero,
 * and Stop clears everything.
 */
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
    // stalks latched onto the hero: up to three stacks pull the hero toward the caster in short
    // tugs for a few seconds, then burst into a shambler beside the hero.
    public class HeroStalks : MonoBehaviour {
        public const float Duration = 2.5f;
        public const float Every = 0.2f;
        public const float Drag = 26.0f;

        int m_stalks;
        float m_until, m_tick;
        CordycepsInfect m_saint;
        DamageSource m_src;

        public static void Seed(GameObject hero, CordycepsInfect saint, DamageSource src) {
            var h = hero.GetComponent<HeroStalks>() ?? hero.AddComponent<HeroStalks>();
            if (!h.enabled || h.m_stalks == 0) { h.m_stalks = 0; h.m_until = Time.time + Duration; }
            h.m_stalks = Mathf.Min(3, h.m_stalks + 1);
            h.m_saint = saint;
            h.m_src = src;
            h.enabled = true;
            ModInd.Set(hero, SylveneFx.StalkInd, true, Duration + 0.2f);
        }

        /// <summary>
        /// Disabling from outside drops the stacks, so the next Seed starts a new timer.
        /// </summary>
        void OnDisable() { m_stalks = 0; }

        void Update() {
            if (m_stalks == 0) { enabled = false; return; }
            var hp = GetComponent<Health>();
            // A dead hero ends the stalks without a burst or a shambler.
            if (hp != null && !hp.IsAlive()) { Stop(); return; }
            m_tick -= Time.deltaTime;
            if (m_tick <= 0 && m_saint != null && m_saint.Alive) {
                m_tick = Every;
                // Pull strength is 26 times (0.7 + 0.3 per stack): 26 at one stack, 33.8 at two
                // and 41.6 at three.
                Util.ModUtil.Pull(gameObject, m_saint.transform.position, Drag * (0.7f + 0.3f * m_stalks));
            }
            if (Time.time < m_until) return;
            Vector2 at = transform.position;
            if (SylveneFx.StalkBurst != null) FxFactory.SpawnOwned(SylveneFx.StalkBurst, at, m_src);
            if (SylveneFx.ShamblerSpawner != null)
                FxFactory.SpawnOwned(SylveneFx.ShamblerSpawner, at + new Vector2(m_stalks % 2 == 0 ? 10f : -10f, -2f), m_src);
            Stop();
        }

        void Stop() {
            m_stalks = 0;
            ModInd.Set(gameObject, SylveneFx.StalkInd, false);
            enabled = false;
        }
    }
}
