/*
 * A landed pollen cloud hit dusts the hero through Orchard.Dust for five seconds, and
 * ModSylStormSeeds plants four seeds in a widening zigzag.
 */
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene {
    // a pollen cloud hit dusts the hero for a while
    public class MonarchDust : SylveneBehaviour {
        public const float DustTime = 5.0f;

        protected override void OnHitHero(DamageInfo d) {
            if (Dealt(d).StartsWith("ModSylPollenCloud")) Orchard.Dust(DustTime);
        }

        // four seeds in quick succession along her heading, alternating sides
        public void ModSylStormSeeds() {
            if (!Alive) return;
            Vector2 fw = Face, side = new Vector2(-fw.y, fw.x);
            for (int i = 0; i < 4; i++) {
                // Seed i sits 18 + 7i ahead and 6 + 3i to the side: 18 ahead and 6 to one side,
                // then 25 and 9 to the other, up to 39 and 15.
                Vector2 at = Me + fw * (18.0f + 7.0f * i) + side * ((i % 2 == 0 ? -1f : 1f) * (6.0f + 3.0f * i));
                Orchard.Plant(SylveneFx.Seed, Me, at, Own);
            }
        }
    }
}
