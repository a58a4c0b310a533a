/*
 * Each time ModSylShake runs while the monster is alive, every ripe seed within Range of it is
 * shaken loose with a Beat of 0.25.
 */
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    public class HuskShake : SylveneBehaviour
    {
        public const float Range = 40f;
        public const float Beat = 0.25f;

        public void ModSylShake()
        {
            if (!Alive)
            {
                return;
            }
            foreach (SeedFx s in Registered<SeedFx>.Snapshot())
            {
                if (s != null && s.Ripe && Near(s.Pos, Me, Range))
                {
                    s.ShakeLoose(Beat);
                }
            }
        }
    }
}
