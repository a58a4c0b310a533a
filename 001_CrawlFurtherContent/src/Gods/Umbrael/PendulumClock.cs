/*
 * While the body charges, the clock counts half-beats, alternating a blade hit with a tick on
 * swinging sides. StopClock raises a ring for Stopped seconds. Inside it the hero may be slowed
 * and hero projectiles are frozen by disabling their ParticleMotion. Release undoes both, and
 * m_slowing and m_held carry that state between the two methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael
{
    public class PendulumClock : UmbraelBehaviour
    {
        public const float Beat = 1f;
        public const float Pivot = 11f;
        public const float Ring = 40f;
        public const float Stopped = 1.5f;
        public const float Slowed = 0.3f;

        private float m_t;
        private int m_beat;
        /// <summary>
        /// Any state change restarts the count.
        /// </summary>
        private Player.ePlayerState m_state;
        private bool m_slowing;
        private readonly List<ParticleMotion> m_near = new List<ParticleMotion>();
        private readonly List<ParticleMotion> m_held = new List<ParticleMotion>();

        protected override void OnEnable()
        {
            base.OnEnable();
            m_t = 0f;
            m_beat = 0;
            m_state = Player.ePlayerState.Idle;
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            Release();
        }

        private void Update()
        {
            if (!Alive || Body == null) return;

            var state = Body.GetState();
            if (state != m_state)
            {
                m_state = state;
                m_t = 0f;                // the count is begun again for each charge
                m_beat = 0;
            }
            bool charging = state == Player.ePlayerState.Architect_ChargeAttacking
                         || state == Player.ePlayerState.Architect_PreChargeAttacking;
            if (!charging) return;

            m_t += Time.deltaTime;
            // Counts half-beats: with Beat 1, m_t = 1.2 gives 2, an even value, so a blade hit.
            int now = (int)(m_t / (Beat / 2f));
            // At most one event fires per frame; a long frame skips straight to the latest
            // half-beat.
            if (now <= m_beat) return;
            m_beat = now;

            if (now % 2 == 0)
            {
                if (UmbraelFx.BladeHit != null) FxFactory.SpawnOwned(UmbraelFx.BladeHit, Me, Own);
            }
            else if (UmbraelFx.Tick != null)
            {
                // now 1 gives +1 (right), 3 gives left, 5 gives right again.
                float side = (now / 2) % 2 == 0 ? 1f : -1f;
                SystemPool.Spawn(UmbraelFx.Tick, Me + new Vector2(14f * side, 9f));
            }
        }

        public void ModUmbStopClock()
        {
            // Restarting by name keeps frozen bolts and any slowdown in m_held and m_slowing, so
            // the new run releases them at its end.
            StopCoroutine("StopClock");
            StartCoroutine("StopClock");
        }

        private IEnumerator StopClock()
        {
            // The ring's centre is fixed where the clock stood when it began.
            Vector2 at = Me;
            if (UmbraelFx.TimeRing != null) SystemPool.Spawn(UmbraelFx.TimeRing, at);
            GameObject hero = Util.ModUtil.Hero();
            // Whether the hero may be slowed is checked only once, at the start.
            bool slowAllowed = hero != null && ModStatus.AllowCrowdControl(hero);
            PlayerMovement mv = hero != null ? hero.GetComponent<PlayerMovement>() : null;
            for (float t = 0f; t < Stopped; t += Time.deltaTime)
            {
                if (hero == null) break;
                bool inside = ((Vector2)hero.transform.position - at).sqrMagnitude < Ring * Ring;
                // The speed is only touched when the hero crosses the ring edge.
                if (slowAllowed && mv != null && inside != m_slowing)
                {
                    m_slowing = inside;
                    if (inside) mv.SetSpeedMultiplier(Slowed); else mv.ResetSpeedMultiplier();
                }
                HeroShots.Near(at, Ring, m_near);
                foreach (ParticleMotion pm in m_near)
                {
                    // Already disabled bolts are skipped so none is held twice.
                    if (!pm.enabled) continue;
                    pm.enabled = false;                 // the bolt holds in the air
                    m_held.Add(pm);
                }
                yield return null;
            }
            Release();
        }

        private void Release()
        {
            // Also runs from OnDisable, so a slowdown never outlives the clock.
            if (m_slowing)
            {
                GameObject hero = Util.ModUtil.Hero();
                PlayerMovement mv = hero != null ? hero.GetComponent<PlayerMovement>() : null;
                if (mv != null) mv.ResetSpeedMultiplier();
                m_slowing = false;
            }
            foreach (ParticleMotion pm in m_held)
                if (pm != null) pm.enabled = true;
            m_held.Clear();
        }
    }
}
