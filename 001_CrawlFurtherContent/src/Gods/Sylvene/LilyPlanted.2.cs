/*
 * Roots the monster once it has held still for Settle seconds outside an attack, and uproots it as
 * soon as it moves faster than 2 units per second or dies. While rooted it uses the planted idle
 * clip, shows a regen indicator, heals at Regen per second and uses basic attack variant 1.
 * Uprooting restores the default stance and variant 0. Enabling always starts it uprooted with an
 * empty heal bank.
 */
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    public class LilyPlanted : SylveneBehaviour
    {
        public const float Settle = 1f;
        public const float Regen = 0.3f;
        public static exSpriteAnimClip PlantedIdle;
        public static exSpriteAnimClip PlantClip;
        private float m_still;
        private float m_healBank;
        private bool m_planted;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_still = 0f;
            m_healBank = 0f;
            Uproot();
        }

        private void Update()
        {
            if (!Alive)
            {
                if (m_planted)
                {
                    Uproot();
                }
                return;
            }
            // A squared velocity above 4 means a speed above 2.
            if (Move != null && Move.GetVelocity().sqrMagnitude > 4f)
            {
                // one step and the roots let go: there is no stance on her unless she chooses to hold still
                m_still = 0f;
                if (m_planted)
                {
                    Uproot();
                }
            }
            else if (!m_planted)
            {
                m_still += Time.deltaTime;
                // The still timer keeps counting through an attack, so she plants on the first
                // free frame after it passes Settle.
                if (m_still >= Settle && !InAttack)
                {
                    Plant();
                }
            }
            if (!m_planted)
            {
                return;
            }
            // Healing is banked and paid out in chunks. At 0.3 per second the bank passes 0.15
            // after about half a second, and the whole bank is paid then.
            m_healBank += Regen * Time.deltaTime;
            if (m_healBank >= 0.15f)
            {
                Monster.Heal(m_healBank);
                m_healBank = 0f;
            }
            if (!InAttack)
            {
                // The planted variant is re-asserted on every frame outside an attack while
                // rooted.
                NextBasic(1);
            }
        }

        private void Plant()
        {
            m_planted = true;
            SetStance(PlantedIdle, null);
            Flourish(PlantClip);
            ModInd.Regen(gameObject, true);
            NextBasic(1);
        }

        private void Uproot()
        {
            m_planted = false;
            SetStance(null, null);
            ModInd.Regen(gameObject, false);
            NextBasic(0);
        }
    }
}
