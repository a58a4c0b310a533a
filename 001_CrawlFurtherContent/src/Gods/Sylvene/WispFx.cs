using CrawlFurther;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    // Visual for pulled wisps. Speeds toward its target and
    // despawns on arrival or when the target is gone.
    public class WispFx : MonoBehaviour
    {
        private const float Speed = 150f;

        private Transform m_to;

        private void OnEnable() { m_to = null; }

        public void Seek(Transform to) { m_to = to; }

        private void Update()
        {
            if (m_to == null || !m_to.gameObject.activeInHierarchy) { Gone(); return; }
            Vector2 to = (Vector2)m_to.position + new Vector2(0f, 18f);
            Vector2 from = (Vector2)transform.position;
            Vector2 step = to - from;
            float go = Speed * Time.deltaTime;
            if (step.magnitude <= go) { Gone(); return; }
            // slight bob so the flock reads as wisps, not one blob
            Vector2 side = new Vector2(-step.y, step.x).normalized
                    * Mathf.Sin(Time.time * 18f) * 0.6f;
            transform.position = new Vector3(
                    from.x + step.normalized.x * go + side.x,
                    from.y + step.normalized.y * go + side.y,
                    transform.position.z);
        }

        private void Gone() { m_to = null; if (gameObject.activeInHierarchy && !SystemMain.GetDeloadInProgress()) SystemPool.Despawn(gameObject); }
    }
}
