/*
 * Puts out each resting flame effect within 50 units, leaving a smother visual where it stood and,
 * for the first five, an ash cloud.
 */
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Smothers the resting flames near it, leaving ash clouds behind.</summary>
    public class SeraphSmother : VhorrulBehaviour
    {
        public const float Range = 50f;
        public const int MaxClouds = 5;
        public void VhSmother()
        {
            if (!Alive) return;
            int clouds = 0;                      // at most five ash clouds per smother
            // A snapshot is walked because flames are removed from All inside the loop.
            foreach (var f in Registered<IgniterFx>.Snapshot())
            {
                var motion = f != null ? f.GetComponent<ParticleMotion>() : null;
                if (f == null || !f.isActiveAndEnabled) continue;
                if (motion != null && motion.enabled) continue;   // moving flames are left alone
                if ((f.Pos - Me).sqrMagnitude > Range * Range) continue;
                var p = f.Pos;
                Registered<IgniterFx>.All.Remove(f);
                SystemPool.Despawn(f.gameObject);
                if (VhorrulFx.Smother != null)
                    FxFactory.SpawnOwned(VhorrulFx.Smother, p, Own, 0f);
                // The post-increment tests 0 to 4, so five clouds; later flames are still put out,
                // just without a cloud.
                if (clouds++ < MaxClouds && VhorrulFx.AshCloud != null)
                    FxFactory.SpawnOwned(VhorrulFx.AshCloud, p, Own, 0f);
            }
        }
    }
}
