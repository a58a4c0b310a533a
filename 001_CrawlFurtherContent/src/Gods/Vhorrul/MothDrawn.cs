/*
 * Checks for fire within 40 units ten times a second. While fire is near it overrides the next
 * attack to index 1, and each time nearness changes it swaps to the glowing stance clips at 1.25
 * speed, or back. VhAimAtFlame turns it towards the nearest flame within 70 units and 50 degrees
 * of its facing.
 */
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Near fire it glows, speeds up and switches to its other attack; it can turn to face a flame ahead.</summary>
    public class MothDrawn : VhorrulBehaviour
    {
        public const float Range = 40f;      // fire within this counts as near
        public const float Haste = 1.25f;
        public static exSpriteAnimClip IdleGlow, RunGlow;
        private Attacks m_attacks;
        private bool m_near;
        private float m_t;

        protected override void Awake()
        {
            base.Awake();
            m_attacks = Body != null ? R.Get<Attacks>(Body, "m_playerAttacks") : null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_near = false;
            m_t = 0f;
        }

        private void Update()
        {
            m_t -= Time.deltaTime;
            if (m_t > 0f || !Alive) return;
            m_t = 0.1f;
            bool near = FireNear(Range) != null;
            // The override is rewritten on every tick, even with no change; stance and speed
            // change only when nearness flips.
            if (m_attacks != null) m_attacks.SetNextAttackOverride(near ? 1 : 0);
            if (near == m_near) return;
            m_near = near;
            SetStance(near ? IdleGlow : null, near ? RunGlow : null);
            SpeedScale(near ? Haste : 1f);
        }

        public void VhAimAtFlame()
        {
            var fire = Registered<IgniterFx>.Nearest(Me, 70f, f => Vector2.Angle(Face, f.Pos - Me) < 50f);
            if (fire != null) Monster.Face(fire.Pos);
        }
    }
}
