/*
 * Small accessors for the hero and ghost regular counts, plus ghost tier and portrait lookups that
 * tolerate null.
 */
using CrawlFurther.Content.Ghosts;
using CrawlFurther.Gods;
using CrawlFurther.Ghosts;
using CrawlFurther.Heroes;

namespace CrawlFurther.Content.Heroes
{
    public static class SlotCompat
    {
        public static int HeroRegular => HeroClasses.RegularCount;
        public static int GhostRegular => GhostPack.RegularCount;
        /// <summary>
        /// A null ghost form gives SlotTier.Ghost for the tier and null for the portrait.
        /// </summary>
        public static SlotTier GhostTier(GhostFormDef g) => g != null ? g.tier : SlotTier.Ghost;
        public static exSpriteAnimClip GhostPortrait(GhostFormDef g, int pid) =>
            g != null ? GhostPack.PortraitClip(g, pid) : null;
    }
}
