using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// Lobs itself in an arc towards a spot (the hero by default, cut to its
    /// range), then spawns what it carries there and despawns. It deals no
    /// damage itself.
    /// </summary>
    public class KrnLobFx : MonoBehaviour
    {
        public float time = 0.6f;

        /// <summary>How far out an orb's line reaches before it falls short
        /// at the limit.</summary>
        public const float MaxRange = 130f;

        public const float Height = 18f;

        /// <summary>The spot the orb is thrown at; the hero when unset.</summary>
        public Vector2? target;

        /// <summary>What spawns on the spot when it lands.</summary>
        public GameObject land;
        public GameObject land2;

        private float m_t;
        private bool m_init;
        private Vector2 m_from;
        private Vector2 m_to;

        public void Reset()
        {
            m_t = 0f;
            m_init = false;
            target = null;
            land = land2 = null;
            time = 0.6f;
        }

        private void Update()
        {
            if (!m_init)
            {
                m_init = true;
                m_from = transform.position;

                GameObject hero = CrawlFurther.Util.ModUtil.Hero();
                Vector2 aim = target ?? (hero != null
                    ? (Vector2)hero.transform.position
                    : m_from + Vector2.right * 60f);
                Vector2 over = aim - m_from;
                if (over.magnitude > MaxRange)
                    aim = m_from + over.normalized * MaxRange;
                // A spot held against the terrain, not the lofted point beyond
                // a wall at the range's end.
                m_to = CrawlFurther.Util.ModUtil.SafePoint(m_from, aim, 4f);
            }

            m_t += UnityEngine.Time.deltaTime;

            float f = Mathf.Clamp01(m_t / time);
            Vector2 at = Vector2.Lerp(m_from, m_to, f)
                + new Vector2(0f, Mathf.Sin(f * Mathf.PI) * Height);
            transform.position = new Vector3(at.x, at.y, transform.position.z);

            if (m_t < time)
                return;

            DamageSource src = FxFactory.SourceOf(gameObject);
            if (land != null)
                FxFactory.SpawnOwned(land, m_to, src);
            if (land2 != null)
                FxFactory.SpawnOwned(land2, m_to, src);
            SystemPool.Despawn(gameObject);
        }
    }
}
