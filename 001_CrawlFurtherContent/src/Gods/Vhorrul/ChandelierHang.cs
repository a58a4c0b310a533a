/*
 * Switches the enemy between a low and a high stance on a fixed timer and, while it is high,
 * refuses every hero hit that is not a shot; Patch_VhorrulHits asks BlockHeroHit about each such
 * hit. Its two attacks place drips one at a time, or flares all at once, on a flattened ring
 * around the body.
 */
using System.Collections;
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Rises and falls at its period; while high it blocks all but shots. Drips around a ring.</summary>
    public class ChandelierHang : VhorrulBehaviour
    {
        public const float Period = 1.5f;
        public const float RingR = 30f;
        public const int Drips = 8;
        public static exSpriteAnimClip IdleHigh, RunHigh;
        private bool m_high;
        private float m_t;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_high = false;
            // Starting at a full Period means the first rise comes 1.5 seconds after enabling, not
            // on the first frame.
            m_t = Period;
        }

        private void Update()
        {
            if (!Alive) return;
            m_t -= Time.deltaTime;
            // An attack pulls it low at once and restarts the clock, so it rises only a full
            // Period after the attack ends.
            if (InAttack) { if (m_high) SetHigh(false); m_t = Period; return; }
            if (m_t > 0f) return;
            m_t = Period;
            SetHigh(!m_high);
        }

        private void SetHigh(bool on)
        {
            m_high = on;
            SetStance(on ? IdleHigh : null, on ? RunHigh : null);
        }

        public override bool BlockHeroHit(DamageInfo d)
        {
            return m_high && !IsShot(d);
        }

        private static Vector2 RingPoint(int i)
        {
            float a = i * Mathf.PI * 2f / Drips;
            // The ring is squashed vertically, 30 units out on x but 13.5 on y: point 2, a quarter
            // turn, sits at (0, 13.5).
            return new Vector2(Mathf.Cos(a) * RingR, Mathf.Sin(a) * RingR * 0.45f);
        }

        // ---------------- attacks ----------------

        public void VhDrip()
        {
            StopAllCoroutines();
            // Restarting drops any ring already in progress; the centre is taken now, so the drips
            // stay put if the body moves.
            StartCoroutine(DripRing(Me));
        }

        private IEnumerator DripRing(Vector2 centre)
        {
            var src = Own;
            // not a spin: each point drips once, stepping three places round the ring
            for (int shot = 0; shot < Drips && Alive; shot++)
            {
                // The order is 0, 3, 6, 1, 4, 7, 2, 5, one step every 0.175 s, 1.4 s in all; a
                // Drips count divisible by 3 would repeat points instead.
                int i = (shot * 3) % Drips;
                if (VhorrulFx.Drip != null)
                    FxFactory.SpawnOwned(VhorrulFx.Drip, centre + RingPoint(i), src, 0f);
                yield return new WaitForSeconds(0.175f);
            }
        }

        public void VhFlare()
        {
            if (!Alive || VhorrulFx.RingFlare == null) return;
            // Unlike the drip ring, all eight flares appear in one frame around the current
            // position.
            for (int i = 0; i < Drips; i++)
                FxFactory.SpawnOwned(VhorrulFx.RingFlare, Me + RingPoint(i), Own, 0f);
        }
    }
}
