using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Lights a fuse spark a sting's reach ahead of it.</summary>
    public class ScorpionFuse : VhorrulBehaviour
    {
        public const float StingReach = 22f;

        public void VhLightFuse()
        {
            if (Alive && VhorrulFx.FuseSpark != null)
                FxFactory.SpawnOwned(VhorrulFx.FuseSpark, Me + Face * StingReach, Own, 0f);
        }
    }
}
