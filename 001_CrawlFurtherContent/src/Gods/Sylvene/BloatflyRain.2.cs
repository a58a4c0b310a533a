/*
 * Moves the monster toward a point MouthX units to one side of the hero, then releases bile at its
 * mouth. ModSylRainRise starts a short approach coroutine. ModSylRain, called separately, spawns a
 * bile hit and a jittered bile puddle at Me plus MouthX times Side. Neither method waits on the
 * other.
 */
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    public class BloatflyRain : SylveneBehaviour
    {
        private const float MouthX = 8f;
        private const float Approach = 220f;
        private const float ApproachTime = 0.24f;

        public void ModSylRainRise()
        {
            StartCoroutine(Over());
        }

        private System.Collections.IEnumerator Over()
        {
            float t = 0f;
            while (t < ApproachTime && Alive)
            {
                // The target is offset by MouthX against Side, so that once there the mouth point
                // ModSylRain uses lands on the hero.
                Vector2 to = (HeroPos - new Vector2(MouthX * Side, 0f)) - Me;
                // Within 3 units of that target the approach stops early.
                if (to.magnitude < 3f)
                {
                    break;
                }
                // Speed is the remaining distance over the remaining time, so the move would
                // finish just as ApproachTime ends. The 0.05 floor keeps the last frames from
                // dividing by almost nothing, and the clamp caps the speed at Approach. For
                // example, 60 units with 0.12 s left gives 500, which is clamped to 220.
                Push(Vector2.ClampMagnitude(to / Mathf.Max(0.05f, ApproachTime - t), Approach), 0.08f);
                t += Time.deltaTime;
                yield return null;
            }
        }

        public void ModSylRain()
        {
            if (!Alive)
            {
                return;
            }
            Vector2 mouth = Me + new Vector2(MouthX * Side, 0f);
            if (SylveneFx.BileHit != null)
            {
                FxFactory.SpawnOwned(SylveneFx.BileHit, mouth, Own, 0f);
            }
            if (SylveneFx.BilePuddle != null)
            {
                SystemPool.Spawn(SylveneFx.BilePuddle, mouth + new Vector2(Random.Range(-2f, 2f), Random.Range(-1f, 1f)));
            }
        }
    }
}
