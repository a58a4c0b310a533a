using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    /// <summary>
    /// Colossus of the Weir Gardens: while it stands in brine it opens, and its
    /// garden pulses around its feet.
    /// </summary>
    public class ColossusGarden : BelBehaviour
    {
        public const float Field = 24f, Every = 0.6f;
        public static exSpriteAnimClip OpenIdle, OpenRun;

        bool m_open;
        float m_scan;
        float m_pulse;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_open = false;
            m_pulse = 0f;
        }

        void Update()
        {
            if (!Alive)
            {
                return;
            }
            // Check the water a few times a second rather than every frame.
            m_scan -= Time.deltaTime;
            if (m_scan <= 0f)
            {
                m_scan = 0.2f;
                bool open = BelWater.InBrine(Feet);
                if (open != m_open)
                {
                    m_open = open;
                    SetStance(open ? OpenIdle : null, open ? OpenRun : null);
                    m_pulse = 0f;
                }
            }
            if (!m_open || BelMoraFx.GardenPulse == null)
            {
                return;
            }
            m_pulse -= Time.deltaTime;
            if (m_pulse > 0f)
            {
                return;
            }
            m_pulse = Every;
            FxFactory.SpawnOwned(BelMoraFx.GardenPulse, Feet, Own, 0f);
        }
    }
}
