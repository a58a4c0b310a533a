/*
 * Fills this creature in stages as its stabs land on the knight. Each "ModZhkStab" or
 * "ModZhkFeedStab" contact raises the stage by one, up to Full. A full creature passes FullSpeed
 * to SpeedScale and makes the knight's hits on it deal FullDamage times as much. If it dies while
 * full, it mends kin within BurstRadius.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public class SiphonEngorge : ZhkBehaviour
    {
        public static exSpriteAnimClip[] Idles;
        public static exSpriteAnimClip[] Runs;
        public const int Full = 3;
        public const float FullSpeed = 0.8f;
        public const float FullDamage = 1.25f;
        public const float BurstRadius = 50f;
        public const float BurstHeal = 1f;

        private int m_stage;

        protected override void OnEnable()
        {
            base.OnEnable();
            Fill(0);
        }

        private void Fill(int n)
        {
            // Clamping keeps the stage from going above Full, however many stabs land.
            m_stage = Mathf.Clamp(n, 0, Full);
            Stage(Idles, Runs, m_stage);
            SpeedScale(m_stage >= Full ? FullSpeed : 1f);
        }

        protected override void OnHeroContact(DamageInfo d, string effect)
        {
            if (effect == "ModZhkStab" || effect == "ModZhkFeedStab")
            {
                Fill(m_stage + 1);
            }
        }

        public override float HeroHitScale(DamageInfo d)
        {
            // Read by the knight-hit damage hook: while full, a hit of 4 on this creature becomes
            // 5.
            return m_stage >= Full ? FullDamage : 1f;
        }

        private void OnKilled(DamageInfo d)
        {
            if (m_stage < Full)
            {
                return;
            }
            // The stage is cleared before the mend, so the burst is not repeated while the
            // creature stays at stage 0.
            m_stage = 0;
            if (ZhekraFx.Mend != null)
            {
                SystemPool.Spawn(ZhekraFx.Mend, Me);
            }
            foreach (ZhkBrain b in Kin(Me, BurstRadius))
            {
                b.Mend(BurstHeal);
            }
        }
    }
}
