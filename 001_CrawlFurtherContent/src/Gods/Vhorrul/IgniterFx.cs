/*
 * Makes fire effects set wax puddles alight. AddTo hooks a template so each spawned copy gets the
 * component, and every 0.08 seconds each copy ignites the registered puddles close enough to it.
 */
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Marks a spawned effect as fire: it ignites the wax puddles it touches.</summary>
    public class IgniterFx : Registered<IgniterFx>
    {
        public float radius = 10f;
        private float m_t;

        public static void AddTo(GameObject tmpl)
        {
            System.Action<GameObject> prev;
            FxFactory.OnSpawn.TryGetValue(tmpl, out prev);
            FxFactory.OnSpawn[tmpl] = (GameObject i) =>
            {
                // The previous OnSpawn handler runs first, so several hooks on one template stack.
                if (prev != null) prev(i);
                if (i.GetComponent<IgniterFx>() == null) i.AddComponent<IgniterFx>();
            };
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_t = 0f;
        }

        private void Update()
        {
            m_t -= Time.deltaTime;
            if (m_t > 0f) return;
            m_t = 0.08f;
            var me = (Vector2)transform.position;
            var all = Registered<WaxPuddleFx>.All;
            for (int i = all.Count - 1; i >= 0; i--)
            {
                // Ignite may shrink the list during the loop; walking backwards and skipping
                // past-the-end indices keeps the scan valid.
                if (i >= all.Count) continue;
                var p = all[i];
                if (p == null) { all.RemoveAt(i); continue; }   // purge destroyed entries
                if (p.gameObject == gameObject) continue;
                float r = radius + p.radius;
                // Comparing with half of r squared makes the reach r/√2: a 10-radius flame and an
                // 11-radius puddle ignite within about 14.8 units.
                if ((p.Pos - me).sqrMagnitude > r * r * 0.5f) continue;
                p.Ignite(FxFactory.SourceOf(gameObject));
            }
        }
    }
}
