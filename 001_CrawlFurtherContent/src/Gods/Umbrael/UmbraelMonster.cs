/*
 * Spawns two decoy effects on either side of the monster, each owned by it and placed where
 * ModUtil.SafePoint resolves the offset target.
 */
using ex2D;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael
{
    public class UmbraelMonster : MonsterBehaviour
    {
        public void ModMirrorImage()
        {
            // Without a decoy spawner set, no decoys spawn.
            if (UmbraelFx.DecoySpawner == null) return;
            for (int n = 0; n < 2; n++)
            {
                // The first decoy aims 18 units left and the second 18 right, each with a random
                // vertical shift between -8 and 8.
                var offset = new Vector2(n == 0 ? -18 : 18, Random.Range(-8f, 8f));
                FxFactory.SpawnOwned(UmbraelFx.DecoySpawner,
                    ModUtil.SafePoint(transform.position, (Vector2)transform.position + offset, 6),
                    Monster.OwnSource(), 0f);
            }
        }
    }
}
