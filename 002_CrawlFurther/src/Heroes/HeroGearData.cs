namespace CrawlFurther.Heroes
{
    /// <summary>
    /// Where the class gear hangs on each frame of the game's hero atlas (HeroGear).
    /// </summary>
    internal static class HeroGearData
    {
        /// <summary>The number of elements of the game's AtlasHero, all 32 by 32.</summary>
        public const int HeroCells = 64;

        /// <summary>
        /// One entry per AtlasHero element: head cell + 1 (bits 0-4), head x + 512 (bits 5-14)
        /// and head y + 512 (bits 15-24), in pixels from the element's top left. Every frame
        /// wears head cell 0 centred, 10 pixels down.
        /// </summary>
        public static readonly int[] AtlasHero = Table(0, 16, 10);

        private static int[] Table(int cell, int x, int y)
        {
            int[] t = new int[HeroCells];
            for (int i = 0; i < t.Length; i++) t[i] = (cell + 1) | ((x + 512) << 5) | ((y + 512) << 15);
            return t;
        }
    }
}
