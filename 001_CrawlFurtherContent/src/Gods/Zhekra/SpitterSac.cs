/*
 * Swells this creature's sac by one stage every StageTime seconds, up to Full. A full sac selects
 * basic attack 1, and ModZhkSacEmpty empties it back to stage 0. A knight hit on a full sac bursts
 * it: the sac is reset, a burst effect spawns, and the creature damages itself one frame later.
 */
using System.Collections;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public class SpitterSac : ZhkBehaviour
    {
        public static exSpriteAnimClip[] Idles;
        public static exSpriteAnimClip[] Runs;
        public const float StageTime = 2f;
        public const float BurstDamage = 1f;
        public const int Full = 3;

        private float m_t;
        private int m_stage;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_t = 0f;
            // Setting -1 makes the following Show(0) apply, because Show returns early when the
            // stage has not changed.
            m_stage = -1;
            Show(0);
        }

        private void Show(int stage)
        {
            if (stage == m_stage)
            {
                return;
            }
            m_stage = stage;
            Stage(Idles, Runs, stage);
            NextBasic(stage >= Full ? 1 : 0);
        }

        private void Update()
        {
            if (!Alive)
            {
                return;
            }
            m_t += Time.deltaTime;
            // The stage is whole 2 s steps, capped at 3: at 5 s it is 2, and from 6 s on it stays
            // full.
            Show(Mathf.Min(Full, (int)(m_t / StageTime)));
        }

        public void ModZhkSacEmpty()
        {
            m_t = 0f;
            Show(0);
        }

        public override void OnHeroHit(DamageInfo d)
        {
            if (m_stage < Full)
            {
                return;
            }
            m_t = 0f;
            Show(0);
            if (ZhekraFx.SacBurst != null)
            {
                FxFactory.SpawnOwned(ZhekraFx.SacBurst, Me, Own);
            }
            // Called from the damage hook before the knight's hit is applied; the one-frame wait
            // keeps the self-damage out of that damage call.
            StartCoroutine(Hurt());
        }

        private IEnumerator Hurt()
        {
            yield return null;
            if (Alive)
            {
                Hp.DamageNoSource(BurstDamage);
            }
        }
    }
}
