/*
 * Each frame checks whether the hero is bleeding and changes the speed scale only when that flips.
 * While the bleeding lasts, every 0.3 seconds it drops two scent marks, each at a random point 15
 * to 90 percent of the way from the hero to the hound and jittered by up to 2. No scent is dropped
 * if the hound is more than 170 away.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // Over Hound: while the hero is bleeding it runs faster and
    // drops scent between him and itself.
    public class HoundScent : OssBehaviour
    {
        public const float Faster = 1.2f;
        public const float TrailEvery = 0.3f;
        public const float TrailRange = 170f;

        private float m_trail;
        private bool m_on;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_on = false;
            // A zero timer drops scent on the first bleeding frame.
            m_trail = 0f;
        }

        protected virtual void Update()
        {
            bool b = Alive && HeroBleeding;
            if (b != m_on)
            {
                m_on = b;
                SpeedScale(b ? Faster : 1f);
            }
            if (!b) return;
            m_trail -= Time.deltaTime;
            if (m_trail > 0f || OssivarFx.Scent == null) return;
            m_trail = TrailEvery;
            Vector2 heroPos = HeroPos;
            Vector2 gap = Me - heroPos;
            if (gap.sqrMagnitude > TrailRange * TrailRange) return;
            for (int i = 0; i < 2; i++)
                SystemPool.Spawn(OssivarFx.Scent, heroPos + gap * Random.Range(0.15f, 0.9f)
                        + Random.insideUnitCircle * 2f);
        }
    }
}
