/*
 * KrnStorm stops any running storm and its band, then runs a coroutine for three seconds or until
 * the unit dies. It keeps a band effect centred on the caster. Every quarter second it tries one
 * bolt at a random spot 60 to 110 units away on a vertically flattened ellipse. A bolt spawns only
 * where the line from the caster is clear. The band is despawned when the storm ends or the unit
 * is disabled.
 */
namespace CrawlFurther.Content.Gods.Kaurn
{
    using System.Collections;
    using CrawlFurther.Monsters;
    using CrawlFurther.Util;
    using UnityEngine;

    public class HeraldStorm : KaurnBehaviour
    {
        /// <summary>How long the storm rages.</summary>
        public const float Duration = 3f;
        /// <summary>
        /// Bolts land between Inner and Outer units from the caster.
        /// </summary>
        public const float Inner = 60f;
        public const float Outer = 110f;
        public const float PerSecond = 4f;
        /// <summary>
        /// Vertical squash: a bolt 100 units away straight up lands 50 units above.
        /// </summary>
        public const float Depth = 0.5f;

        GameObject m_band;

        protected override void OnDisable()
        {
            base.OnDisable();
            DropBand();
        }

        void DropBand()
        {
            // An inactive band is only forgotten, not despawned.
            if (m_band != null && m_band.activeInHierarchy) { SystemPool.Despawn(m_band); }
            m_band = null;
        }

        public void KrnStorm()
        {
            StopAllCoroutines();
            DropBand();
            StartCoroutine(Storm());
        }

        IEnumerator Storm()
        {
            if (KaurnFx.StormBand != null) { m_band = SystemPool.Spawn(KaurnFx.StormBand, Me); }
            float t = 0f;
            // Starting at zero, the first bolt is tried on the first frame.
            float next = 0f;
            while (t < Duration && Alive)
            {
                t += Time.deltaTime;
                // The band follows the caster.
                if (m_band != null) { m_band.transform.position = new Vector3(Me.x, Me.y, m_band.transform.position.z); }
                next -= Time.deltaTime;
                if (next <= 0f)
                {
                    // A blocked spot is not retried; the next try waits the full quarter second.
                    next = 0.25f;
                    float angle = Random.Range(0f, Mathf.PI * 2f);
                    float dist = Random.Range(Inner, Outer);
                    Vector2 spot = Me + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle) * Depth) * dist;
                    if (ModUtil.Clear(Me, spot) && KaurnFx.StormBolt != null)
                    {
                        FxFactory.SpawnOwned(KaurnFx.StormBolt, spot, Own, 0f);
                    }
                }
                yield return null;
            }
            DropBand();
        }
    }
}
