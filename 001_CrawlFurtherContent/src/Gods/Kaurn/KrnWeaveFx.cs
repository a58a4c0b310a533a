using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// Weaves a shot side to side across its direction of travel; each new
    /// shot starts to the other side of the last.
    /// </summary>
    public class KrnWeaveFx : MonoBehaviour
    {
        public const float Amp = 5f;
        public const float Freq = 2.2f;

        private static int s_flip;

        private float m_t;
        private float m_last;
        private float m_sign = 1f;
        private ParticleMotion m_motion;

        public void Reset()
        {
            m_t = 0f;
            m_last = 0f;
            m_sign = s_flip++ % 2 == 0 ? 1f : -1f;
            m_motion = GetComponent<ParticleMotion>();
        }

        private void Update()
        {
            m_t += Time.deltaTime;

            Vector2 dir = m_motion != null ? m_motion.GetDirection() : Vector2.right;
            if (dir.sqrMagnitude < 0.01f)
                return;

            Vector2 side = new Vector2(-dir.y, dir.x).normalized;
            float off = Mathf.Sin(m_t * Freq * 2f * Mathf.PI) * Amp * m_sign;

            Vector2 at = (Vector2)transform.position + side * (off - m_last);
            m_last = off;
            transform.position = new Vector3(at.x, at.y, transform.position.z);
        }
    }
}
