using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Fires its projectile once from a lifted point, aimed at the hero (a random heading if there is none),
    /// and drops its leave-behind where it stands.</summary>
    public class VhAimShotFx : MonoBehaviour
    {
        public GameObject projectile;
        public GameObject leave;
        public float lift;
        private bool m_done;

        public void Restart() { m_done = false; }

        private void OnEnable() { m_done = false; }

        private void Update()
        {
            if (m_done || projectile == null) return;
            m_done = true;
            var hero = ModUtil.Hero();
            var src = FxFactory.SourceOf(gameObject);
            var from = (Vector2)transform.position + new Vector2(0f, lift);
            float angle = Random.Range(0f, 360f);
            if (hero != null)
            {
                var d = (Vector2)hero.transform.position + new Vector2(0f, 6f) - from;
                angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            }
            FxFactory.SpawnOwned(projectile, from, src, angle);
            if (leave != null)
                FxFactory.SpawnOwned(leave, (Vector2)transform.position, src, 0f);
        }
    }

    /// <summary>Once it has a damage source, hatches Count grublings in an oval around itself.</summary>
    public class VhBroodFx : UnityEngine.MonoBehaviour
    {
        public const int Count = 3;
        private bool m_done;

        public void Restart() { m_done = false; }

        private void Update()
        {
            if (m_done || VhorrulFx.Grubling == null) return;
            var src = FxFactory.SourceOf(gameObject);
            if (src == null) return;
            m_done = true;
            for (int i = 0; i < Count; i++)
            {
                float a = (i * 120f + 30f) * Mathf.Deg2Rad;
                FxFactory.SpawnOwned(VhorrulFx.Grubling,
                                     (Vector2)transform.position + new Vector2(Mathf.Cos(a) * 9f, Mathf.Sin(a) * 5f), src, 0f);
            }
        }
    }
}
