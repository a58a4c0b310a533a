/*
 * Hides seeds for Hidden seconds. ModSylShade hides every registered seed within Range of the
 * monster. ModSylPlantTwo plants two seeds around the hero and hides each one it gets back.
 */
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    public class NightshadeGarden : SylveneBehaviour
    {
        public const float Range = 60f;
        public const float Hidden = 6f;

        public void ModSylShade()
        {
            if (!Alive)
            {
                return;
            }
            foreach (SeedFx s in Registered<SeedFx>.Snapshot())
            {
                if (s != null && Near(s.Pos, Me, Range))
                {
                    s.Hide(Hidden);
                }
            }
        }

        public void ModSylPlantTwo()
        {
            if (!Alive)
            {
                return;
            }
            Vector2 hero = HeroPos;
            float a0 = Random.Range(0f, 360f);
            for (int i = 0; i < 2; i++)
            {
                // The two seeds sit 150 degrees apart from a random start angle, each 16 to 24
                // units out. For example, a0 = 30 places them at 30 and 180 degrees. They are
                // planted from the hero's position.
                Vector2 off = (Vector2)(Quaternion.Euler(0f, 0f, a0 + i * 150f) * Vector2.right) * Random.Range(16f, 24f);
                SeedFx s = Orchard.Plant(SylveneFx.Seed, hero, hero + off, Own);
                if (s != null)
                {
                    s.Hide(Hidden);
                }
            }
        }
    }
}
