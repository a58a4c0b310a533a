/*
 * Each frame, steers a particle's direction toward a point 5 units above the hero, turning by at
 * most Turn × deltaTime degrees.
 */
using CrawlFurther.Art;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // Turns a flying particle toward the hero, at most Turn degrees a second, keeping its speed.
    public class OssCrowSeekFx : MonoBehaviour
    {
        public const float Turn = 70f;
        ParticleMotion m_motion;
        void OnEnable() { m_motion = GetComponent<ParticleMotion>(); }

        void Update()
        {
            GameObject h = ModUtil.Hero();
            if (h == null || m_motion == null) return;
            Vector2 heading = m_motion.GetDirection();
            // A near-zero heading has no angle to turn from.
            if (heading.sqrMagnitude < 0.01f) return;
            Vector2 to = (Vector2)h.transform.position + new Vector2(0f, 5f) - (Vector2)transform.position;
            float ang = Mathf.Atan2(heading.y, heading.x) * Mathf.Rad2Deg;
            float want = Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg;
            // Takes the shorter way round the circle; at 60 fps that is about 1.17 degrees a
            // frame.
            float a = Mathf.MoveTowardsAngle(ang, want, Turn * Time.deltaTime) * Mathf.Deg2Rad;
            m_motion.SetDirection(new Vector2(Mathf.Cos(a), Mathf.Sin(a)));
        }
    }
}
