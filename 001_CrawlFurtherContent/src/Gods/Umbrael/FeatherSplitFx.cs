using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Umbrael
{
    // Splits the feather bolt once, when it bends back off its first line.
    public class FeatherSplitFx : MonoBehaviour
    {
        private ParticleMotion m_pm;
        private Vector2 m_dir;
        private bool m_init, m_split;

        private void Awake() { m_pm = GetComponent<ParticleMotion>(); }
        public void Arm() { m_init = false; m_split = false; }
        private void OnEnable() { Arm(); }        // a fresh shot from the pool starts unbent

        private void Update()
        {
            if (m_pm == null || m_split) return;
            Vector2 v = m_pm.GetVelocity();
            if (v.sqrMagnitude < 1f) return;
            if (!m_init) { m_dir = v.normalized; m_init = true; return; }
            if (Vector2.Dot(m_dir, v.normalized) > 0.85f) { m_dir = v.normalized; return; }

            m_split = true;                                  // bent off the line: split once
            if (UmbraelFx.Feather == null) return;
            float back = Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg + (Random.value < 0.5f ? 25f : -25f);
            FxFactory.SpawnOwned(UmbraelFx.Feather, transform.position, FxFactory.SourceOf(gameObject), back);
            if (UmbraelFx.EchoSparkle != null) SystemPool.Spawn(UmbraelFx.EchoSparkle, transform.position);
        }
    }
}
