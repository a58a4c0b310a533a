using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    /// <summary>
    /// Crab of Bel-Mora: moving mostly up or down, it sidles, with its own run
    /// and a quicker pace.
    /// </summary>
    public class CrabSidle : BelBehaviour
    {
        public const float Speed = 1.4f;
        public static exSpriteAnimClip SidleRun;

        bool m_side;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_side = false;
        }

        void Update()
        {
            if (!Alive || Move == null)
            {
                return;
            }
            Vector2 v = Move.GetVelocity();
            bool side = v.sqrMagnitude > 25f && Mathf.Abs(v.y) > Mathf.Abs(v.x) * 1.2f;
            if (side == m_side)
            {
                return;
            }
            m_side = side;
            SetStance(null, side ? SidleRun : null);
            SpeedScale(side ? Speed : 1f);
        }
    }
}
