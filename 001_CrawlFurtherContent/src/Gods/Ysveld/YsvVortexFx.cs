/*
 * Pulls the hero toward the vortex's centre with strength Pull whenever the hero lies within
 * Reach. It checks every Every seconds, after a first wait of 0.25 seconds from Arm or OnEnable.
 */
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    /// <summary>
    ///  The vortex: a hero within reach is pulled toward its middle every tick.
    /// </summary>
    public class YsvVortexFx : MonoBehaviour
    {
        public const float Reach = 42f;
        public const float Pull = 70f;
        public const float Every = 0.1f;
        float m_tick;

        public void Arm() { m_tick = 0.25f; }
        void OnEnable() { Arm(); }

        void Update()
        {
            m_tick -= Time.deltaTime;
            if (m_tick > 0) return;
            m_tick = Every;

            var hero = ModUtil.Hero();
            if (hero == null) return;
            // Squared distances are compared: Reach² is 1764, so a hero exactly 42 units away is
            // still pulled.
            if (((Vector2)transform.position - (Vector2)hero.transform.position).sqrMagnitude > Reach * Reach) return;

            ModUtil.Pull(hero, (Vector2)transform.position, Pull);
        }
    }
}
