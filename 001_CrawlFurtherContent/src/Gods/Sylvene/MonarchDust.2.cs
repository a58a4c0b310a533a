/*
 * Dusts the hero for DustTime seconds whenever the monster's pollen cloud hits, and plants four
 * seeds in a zigzag ahead of the monster. Seed i lands 18 plus 7i ahead and 6 plus 3i to
 * alternating sides. The first lands 18 ahead and 6 to one side, the second 25 ahead and 9 to the
 * other.
 */
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    public class MonarchDust : SylveneBehaviour
    {
        public const float DustTime = 5f;

        protected override void OnHitHero(DamageInfo d)
        {
            if (Dealt(d).StartsWith("ModSylPollenCloud"))
            {
                Orchard.Dust(DustTime);
            }
        }

        public void ModSylStormSeeds()
        {
            if (!Alive)
            {
                return;
            }
            Vector2 ahead = Face;
            Vector2 side = new Vector2(-ahead.y, ahead.x);
            for (int i = 0; i < 4; i++)
            {
                Vector2 t = Me + ahead * (18f + 7f * i) + side * ((i % 2 == 0 ? -1f : 1f) * (6f + 3f * i));
                Orchard.Plant(SylveneFx.Seed, Me, t, Own);
            }
        }
    }
}
