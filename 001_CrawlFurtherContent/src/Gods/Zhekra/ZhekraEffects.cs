/*
 * ZhkRingFx spawns a ring on its first Update after each enable. It fires count projectiles owned
 * by this effect's source, spaced evenly from a random start angle, so with count 6 they fly 60
 * degrees apart.
 */
using BepInEx.Logging;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    /// <summary>Spawns a ring of projectiles once, owned by this effect's source.</summary>
    public class ZhkRingFx : MonoBehaviour
    {
        public int count = 6;
        public GameObject projectile;

        bool m_done;

        void OnEnable() { m_done = false; }

        void Update()
        {
            if (m_done || projectile == null) return;
            m_done = true;
            DamageSource src = FxFactory.SourceOf(gameObject);
            float angle = UnityEngine.Random.Range(0f, 360f);
            // A count of zero spawns nothing, and m_done stays set until the next enable.
            for (int i = 0; i < count; i++)
                FxFactory.SpawnOwned(projectile, transform.position, src, angle + i * 360f / count);
        }
    }
    public class ZhkPrintFx : Registered<ZhkPrintFx> { }
    public class ZhkResinFx : Registered<ZhkResinFx> { }
}
