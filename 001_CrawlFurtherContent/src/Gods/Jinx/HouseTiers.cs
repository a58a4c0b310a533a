using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Jinx
{
    // Jinx's House: three tiers, and each hero hit drops one — the stance
    // and special clips change, the basic attack moves on and she gets a
    // little quicker.
    public class HouseTiers : JinxBehaviour
    {
        public const int   MaxTiers = 3;
        public const int   StormCards = 6;
        public const float SpeedPerTier = 0.15f;
        public const float StormLaunch = 2.5f;     // seconds of orbit before the volley
        public const float StormGap = 0.18f;       // between card launches

        public static exSpriteAnimClip[] TierIdle;
        public static exSpriteAnimClip[] TierRun;
        public static exSpriteAnimClip[] TierStorm;

        private int m_tiers = MaxTiers;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_tiers = MaxTiers;
        }

        public override void OnHeroHit(DamageInfo d)
        {
            if (m_tiers <= 0) return;
            m_tiers--;
            if (JinxFx.TierFall != null) SystemPool.Spawn(JinxFx.TierFall, Me);

            bool bare = m_tiers == MaxTiers;
            SetStance(bare || TierIdle == null ? null : TierIdle[m_tiers],
                      bare || TierRun  == null ? null : TierRun[m_tiers]);
            SetSpecialClip(bare || TierStorm == null ? null : TierStorm[m_tiers]);

            NextBasic(MaxTiers - m_tiers);
            SpeedScale(1f + SpeedPerTier * (MaxTiers - m_tiers));
        }

        // The storm beat: a ring of cards orbits Jinx, then the cards launch
        // one after another.
        public void ModJinxCardStorm()
        {
            if (JinxFx.OrbitCard == null || !Alive) return;
            float baseAngle = Random.Range(0f, 360f);
            for (int i = 0; i < StormCards; i++)
            {
                GameObject c = FxFactory.SpawnOwned(JinxFx.OrbitCard, Me + new Vector2(0f, 14f), Own, 0f);
                if (c == null) continue;
                JinxOrbitCardFx orbit = c.GetComponent<JinxOrbitCardFx>() ?? c.AddComponent<JinxOrbitCardFx>();
                orbit.Bind(transform, Hp, baseAngle + i * 360f / StormCards, StormLaunch + i * StormGap);
            }
        }
    }
}
