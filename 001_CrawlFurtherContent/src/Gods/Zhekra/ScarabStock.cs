/*
 * Grows this creature's stock through sizes 0 to MaxSize over time spent outside attacks. Each
 * size change restages the idle and run clips, selects the basic attack with the same index and
 * sets the matching hurl clip. ModZhkBallUsed resets the growth, and ModZhkHurl lands the heaved
 * ball on the knight or in front of the creature.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public class ScarabStock : ZhkBehaviour
    {
        public const float GrowTime = 4f / 3f;
        public const float HurlRange = 170f;
        public const int MaxSize = 3;

        public static exSpriteAnimClip[] Idles;
        public static exSpriteAnimClip[] Runs;
        public static exSpriteAnimClip[] Hurls;

        private float m_t;
        /// <summary>
        /// Starts at -1 so that the Grow(0) call in OnEnable always applies the size 0 clips
        /// instead of returning early.
        /// </summary>
        private int m_size = -1;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_t = 0f;
            m_size = -1;
            Grow(0);
        }

        private void Grow(int size)
        {
            if (size == m_size)
            {
                return;
            }
            m_size = size;
            Stage(Idles, Runs, size);
            NextBasic(size);
            // The hurl clip is set only when the Hurls array has an entry for this size.
            if (Hurls != null && size < Hurls.Length)
            {
                SetSpecialClip(Hurls[size]);
            }
        }

        private void Update()
        {
            if (!Alive)
            {
                return;
            }
            if (!InAttack)
            {
                // Time spent in an attack does not count toward growth.
                m_t += Time.deltaTime;
            }
            // The size is whole GrowTime steps, capped at 3: after 3 s, 3 / 1.333 gives 2.25 and
            // size 2, and from 4 s on it stays 3.
            Grow(Mathf.Min(MaxSize, (int)(m_t / GrowTime)));
        }

        public void ModZhkBallUsed()
        {
            m_t = 0f;
            Grow(0);
        }

        /// <summary>The heaved ball lands: where the knight is when in range, else out in front.</summary>
        public void ModZhkHurl()
        {
            if (!Alive || ZhekraFx.HurlLand == null)
            {
                return;
            }
            Vector2 heroPos = HeroPos;
            // A knight within 170 is targeted directly; otherwise the ball lands 60 units along
            // the creature's facing.
            Vector2 to = (heroPos - Me).sqrMagnitude <= HurlRange * HurlRange
                ? heroPos
                : Me + Face * 60f;
            FxFactory.SpawnOwned(ZhekraFx.HurlLand, ModUtil.SafePoint(Me, to, 6f), Own);
        }
    }
}
