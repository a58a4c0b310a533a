/*
 * Grows the monster's lance one stage, up to MaxGrown, each time one of its lance or lunge attacks
 * hits the hero. Each hero hit on it trims the lance back one stage. The stage picks the idle, run
 * and lunge clips from the static arrays and feeds NextBasic. Enabling resets the stage to zero,
 * which passes null for every clip override.
 */
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    public class ChampionLance : SylveneBehaviour
    {
        public const int MaxGrown = 3;
        public const float Base = 20f;
        public const float Step = 6f;

        /// <summary>
        /// These arrays are indexed by stage 1 to MaxGrown, and slot 0 is never read because stage
        /// zero passes null instead.
        /// </summary>
        public static readonly exSpriteAnimClip[] Idle = new exSpriteAnimClip[4];
        public static readonly exSpriteAnimClip[] Run = new exSpriteAnimClip[4];
        public static readonly exSpriteAnimClip[] Lunge = new exSpriteAnimClip[4];

        private int m_grown;

        /// <summary>
        /// Reach at each stage is 20, 26, 32 and 38 for stages 0 to 3.
        /// </summary>
        public static float LanceLength(int grown) { return Base + Step * grown; }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_grown = 0;
            Apply();
        }

        private void Update()
        {
            if (!Alive || InAttack)
            {
                return;
            }
            // This is refreshed every frame outside an attack, so a stage change made during an
            // attack takes effect once the attack ends.
            NextBasic(m_grown);
            SetSpecialClip(m_grown == 0 ? null : Lunge[m_grown]);
        }

        protected override void OnHitHero(DamageInfo d)
        {
            string nm = Dealt(d);
            // Only hits whose dealt name starts with one of these two prefixes grow the lance. Any
            // other attack leaves the stage alone.
            if (!nm.StartsWith("ModSylLance") && !nm.StartsWith("ModSylLunge"))
            {
                return;
            }
            if (m_grown < MaxGrown)
            {
                m_grown++;
                Apply();
            }
        }

        public override void OnHeroHit(DamageInfo d)
        {
            if (m_grown <= 0)
            {
                return;
            }
            m_grown--;
            if (SylveneFx.LanceTrim != null)
            {
                // The trim effect is placed at the tip of the now shorter lance, 10 units plus its
                // length along Side and 14 up. Dropping from stage 2 to 1 puts it 36 units out.
                SystemPool.Spawn(SylveneFx.LanceTrim, Me + new Vector2((10f + LanceLength(m_grown)) * Side, 14f));
            }
            Apply();
        }

        private void Apply()
        {
            SetStance(m_grown == 0 ? null : Idle[m_grown], m_grown == 0 ? null : Run[m_grown]);
        }
    }
}
