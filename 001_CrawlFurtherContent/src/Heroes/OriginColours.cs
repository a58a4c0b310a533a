using CrawlFurther.Heroes;

namespace CrawlFurther.Content.Heroes
{
    /// <summary>
    /// Each official origin wears its own colour of clothes in the world (the custom heroes colour
    /// themselves through HeroCustom.BodySwaps), handed to the core's hero looks per player slot.
    /// </summary>
    public static class OriginColours
    {
        const int Slots = 4;

        static readonly string[][] s_clothes =
        {
            new[] { "Sellsword", "Rust" },
            new[] { "Huntress", "Forest" },
            new[] { "Hexblade", "Plum" },
            new[] { "Flagellant", "Ash" },
            new[] { "Pilgrim", "Umber" },
            new[] { "Gambler", "Crimson" },
            new[] { "Reaver", "Coal" },
            new[] { "Cutpurse", "Midnight" },
            new[] { "Arbalist", "Moss" },
            new[] { "Scholar", "Teal" },
        };

        public static void Register()
        {
            foreach (string[] o in s_clothes)
                for (int slot = 0; slot < Slots; slot++)
                    HeroLooks.SetColours(o[0], slot, HeroCustom.ClothPairs(o[1], slot));
        }
    }
}
