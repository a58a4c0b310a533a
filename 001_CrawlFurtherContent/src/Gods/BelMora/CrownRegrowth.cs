using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    /// <summary>
    /// Crown of Bel-Mora: it sheds an arm for every chunk of damage it takes.
    /// A shed arm swims to brine and grows back onto the crown unless the hero
    /// cuts it down first.
    /// </summary>
    public class CrownRegrowth : BelBehaviour
    {
        public const float Per = 2.5f, Regrow = 2f, RegrowHeal = 1.5f;
        public const int MaxArms = 5, MinArms = 2;
        public static exSpriteAnimClip[] ArmIdle, ArmRun, ArmFling;

        int m_arms;
        float m_taken;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_arms = MaxArms;
            m_taken = 0f;
        }

        public override void OnHeroHit(DamageInfo d)
        {
            m_taken += d.m_amount;
            while (m_taken >= Per && m_arms > MinArms)
            {
                m_taken -= Per;
                SetArms(m_arms - 1);
                Shed();
            }
            // At the fewest arms, keep no more than one chunk of stored damage.
            if (m_arms <= MinArms)
            {
                m_taken = Mathf.Min(m_taken, Per);
            }
        }

        void SetArms(int n)
        {
            m_arms = Mathf.Clamp(n, MinArms, MaxArms);
            bool full = m_arms == MaxArms;
            SetStance(full || ArmIdle == null ? null : ArmIdle[m_arms],
                      full || ArmRun == null ? null : ArmRun[m_arms]);
            NextBasic(MaxArms - m_arms);
            SetSpecialClip(full || ArmFling == null ? null : ArmFling[m_arms]);
        }

        void Shed()
        {
            if (BelMoraFx.CrownArm == null)
            {
                return;
            }
            Vector2 at = ModUtil.SafePoint(Me, Me + new Vector2(Random.Range(-10f, 10f), Random.Range(-4f, 4f)), 2f);
            GameObject fx = FxFactory.SpawnOwned(BelMoraFx.CrownArm, at, Own, 0f);
            CrownArmFx a = fx != null ? fx.GetComponent<CrownArmFx>() : null;
            if (a != null)
            {
                a.Owner = this;
            }
        }

        /// <summary>Called by the arm once it reaches water: grows it back after a moment.</summary>
        public void ArmHome()
        {
            if (!Alive || !gameObject.activeInHierarchy)
            {
                return;
            }
            StartCoroutine(GrowBack());
        }

        System.Collections.IEnumerator GrowBack()
        {
            yield return new WaitForSeconds(Regrow);
            if (!Alive || m_arms >= MaxArms)
            {
                yield break;
            }
            SetArms(m_arms + 1);
            Monster.Heal(RegrowHeal);
        }
    }
}
