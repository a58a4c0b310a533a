namespace CrawlFurther.Content.Gods.Kaurn
{
    using CrawlFurther.Monsters;
    using CrawlFurther.Util;
    using UnityEngine;

    public class HoundPolarity : KaurnBehaviour
    {
        public const float Reach = 130f;

        public static exSpriteAnimClip BlueIdle;
        public static exSpriteAnimClip BlueRun;
        public static exSpriteAnimClip BlueHowl;

        bool m_blue;
        bool m_applied;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_blue = false;
            m_applied = false;
        }

        void Update()
        {
            // Applied between moves, never mid-cast.
            if (!m_applied && !InAttack) { Apply(); }
        }

        void Apply()
        {
            m_applied = true;
            SetStance(m_blue ? BlueIdle : null, m_blue ? BlueRun : null);
            SetSpecialClip(m_blue ? BlueHowl : null);
            NextBasic(m_blue ? 1 : 0);
        }

        /// <summary>Red pulls the hero in, blue pushes the hero away.</summary>
        public void KrnMagField(float strength)
        {
            var hero = ModUtil.Hero();
            if (hero == null) { return; }
            Vector2 at = hero.transform.position;
            // Out of reach, the field does nothing.
            Vector2 toward = at - Me;
            if (toward.sqrMagnitude > Reach * Reach) { return; }
            if (!m_blue)
            {
                ModUtil.Pull(hero, Me, strength);
                return;
            }
            // The push pulls toward a point beyond the hero, away from the caster.
            ModUtil.Pull(hero, at + (toward.sqrMagnitude > 0.01f
                ? toward.normalized : Vector2.right) * 60f, strength);
        }

        /// <summary>Flips the polarity; the change is applied between moves.</summary>
        public void KrnFlipCollar()
        {
            m_blue = !m_blue;
            m_applied = false;
        }
    }
}
