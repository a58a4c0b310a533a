/*
 * Gives a bile-spitting monster two hooks. ModSylRainRise runs a short approach that pushes the
 * monster toward a point one mouth-length beside the hero. ModSylRain spawns the bile hit at its
 * mouth and drops a puddle near it with a little random scatter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
    // closes in beside the hero, then spits bile that leaves a puddle under the hit
    public class BloatflyRain : SylveneBehaviour {
        const float MouthX = 8.0f;
        const float Approach = 220f;
        const float ApproachTime = 0.24f;

        public void ModSylRainRise() { StartCoroutine(Over()); }
        IEnumerator Over() {
            for (float t = 0; t < ApproachTime && Alive; ) {
                // The aim point is offset 8 units toward the facing side, so the mouth rather than
                // the body ends up on the hero; the loop stops early within 3 units.
                Vector2 off = HeroPos - new Vector2(MouthX * Side, 0) - Me;
                if (off.magnitude < 3.0f) break;
                // Speed is the remaining offset divided by the time left, capped at 220, so the
                // push aims to arrive as the 0.24 s runs out; the 0.05 floor keeps the division
                // bounded near the end.
                Push(Vector2.ClampMagnitude(off / Mathf.Max(0.05f, ApproachTime - t), Approach), 0.08f);
                t += Time.deltaTime;
                yield return null;
            }
        }

        public void ModSylRain() {
            if (!Alive) return;
            Vector2 at = Me + new Vector2(MouthX * Side, 0);
            if (SylveneFx.BileHit != null) FxFactory.SpawnOwned(SylveneFx.BileHit, at, Own);
            if (SylveneFx.BilePuddle != null)
                SystemPool.Spawn(SylveneFx.BilePuddle, new Vector3(at.x + Random.Range(-2f, 2f), at.y + Random.Range(-1f, 1f), 0));
        }
    }
}
