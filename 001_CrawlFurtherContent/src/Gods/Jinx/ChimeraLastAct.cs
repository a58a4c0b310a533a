/*
 * Once health drops below half, switches Jinx's Chimera to burning idle and run clips for good,
 * and spawns an owned pawprint at its position each time the distance moved since the last print
 * reaches Stride.
 */
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Jinx
{
    // Jinx's Chimera: under half health it takes a burning stance and
    // leaves a pawprint of flame every Stride units it walks.
    public class ChimeraLastAct : JinxBehaviour
    {
        public const float Stride = 18f;

        public static exSpriteAnimClip BurnIdle;
        public static exSpriteAnimClip BurnRun;

        private bool m_burning;
        private Vector2 m_last;
        private float m_walked;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_burning = false;
            m_walked = 0f;
        }

        private void Update()
        {
            if (!Alive || Hp == null) return;
            if (!m_burning)
            {
                if (Hp.GetHealthCurrent() >= Hp.GetHealthMax() * 0.5f) return;
                m_burning = true;
                // Starting the tally from the current spot keeps movement made before the switch
                // out of the first print.
                m_last = Me;
                SetStance(BurnIdle, BurnRun);
            }
            m_walked += (Me - m_last).magnitude;
            m_last = Me;
            if (m_walked < Stride || JinxFx.Pawprint == null) return;
            // The leftover is dropped rather than carried over: walking 20u gives one print and
            // restarts at 0, not 2.
            m_walked = 0f;
            FxFactory.SpawnOwned(JinxFx.Pawprint, Me, Own, 0f);
        }
    }
}
