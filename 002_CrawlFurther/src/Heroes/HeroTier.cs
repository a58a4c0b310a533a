using CrawlFurther.Gods;

namespace CrawlFurther.Heroes
{
    public static class HeroTier
    {
        /// <summary>The default slot tier: a plain origin, not a silver or gold custom hero.</summary>
        public const SlotTier Tier0 = SlotTier.Normal;
    }
}
