/*
 * Has this creature pick up to two kin near the knight as spotters and drop a glue shell on the
 * knight or on a spotter. Every Tick seconds Update refreshes the spotter list through Spot,
 * chooses the next basic attack by whether any spotter was found, and attaches a Spot marker above
 * each spotter. ModZhkShell refreshes the list again before it uses a spotter, so shells follow
 * the current nearest kin.
 */
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public class MortarSpotters : ZhkBehaviour
    {
        public const float SpotRadius = 80f;
        public const float Range = 240f;
        public const float Tick = 0.5f;
        public const float MarkY = 26f;

        /// <summary>
        /// Reused list holding at most two kin, nearest to the knight first.
        /// </summary>
        private readonly List<ZhkBrain> m_spot = new List<ZhkBrain>();
        /// <summary>
        /// Countdown to the next refresh; it starts at 0 so the first Update after enabling
        /// refreshes at once.
        /// </summary>
        private float m_tick;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_spot.Clear();
            m_tick = 0f;
        }

        private void Update()
        {
            if (!Alive)
            {
                return;
            }
            m_tick -= Time.deltaTime;
            if (m_tick > 0f)
            {
                return;
            }
            m_tick = Tick;

            Spot();
            // Basic attack 1 is chosen when no kin are near the knight, and 0 when at least one
            // spotter exists.
            NextBasic(m_spot.Count <= 0 ? 1 : 0);
            if (ZhekraFx.Spot == null)
            {
                return;
            }
            foreach (ZhkBrain b in m_spot)
            {
                ModAttach.Spawn(ZhekraFx.Spot, b.gameObject, new Vector2(0f, MarkY), 0.03f, true);
            }
        }

        private void Spot()
        {
            m_spot.Clear();
            Vector2 heroPos = HeroPos;
            List<ZhkBrain> near = Kin(heroPos, SpotRadius);
            // Kin are sorted by squared distance to the knight, so the two closest are taken
            // first.
            near.Sort((a, b) => (a.Pos - heroPos).sqrMagnitude.CompareTo((b.Pos - heroPos).sqrMagnitude));
            for (int i = 0; i < near.Count && m_spot.Count < 2; i++)
            {
                m_spot.Add(near[i]);
            }
        }

        /// <summary>The cloud that sticks to the knight; i: 0 = on the knight, 1..2 = on a spotter.</summary>
        public void ModZhkShell(int i)
        {
            // Calls with i outside 0 to 2, or a spotter index past the list, spawn nothing.
            GameObject hero = ModUtil.Hero();
            if (!Alive || hero == null || ZhekraFx.GlueShell == null)
            {
                return;
            }
            Vector2 heroPos = hero.transform.position;
            // Nothing is spawned when the knight is more than 240 away (57600 squared).
            if ((heroPos - Me).sqrMagnitude > Range * Range)
            {
                return;
            }
            if (i == 0)
            {
                FxFactory.SpawnOwned(ZhekraFx.GlueShell, heroPos, Own);
                return;
            }
            Spot();
            // With i = 2 and only one spotter found, i - 1 is 1, which is not below the count of
            // 1, so no shell is spawned.
            if (i - 1 < m_spot.Count && m_spot[i - 1] != null)
            {
                FxFactory.SpawnOwned(ZhekraFx.GlueShell, m_spot[i - 1].Pos, Own);
            }
        }
    }
}
