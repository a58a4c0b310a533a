using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Items;

namespace CrawlFurther.Heroes
{
    // What a custom hero origin brings along: custom art only, a weapon, spells, or both.
    public enum OriginKind { Plain, Weapon, Spell, WeaponAndSpell,
                             None = Plain, WeaponOnly = Weapon, SpellOnly = Spell, Both = WeaponAndSpell }

    // The custom hero source, consulted per player slot.
    public interface ICustomHeroes
    {
        // The kind of origin chosen for this slot
        OriginKind KindOf(int playerId, SlotTier tier);

        // The animation clip shown as the hero's portrait for this slot
        exSpriteAnimClip PortraitClip(int playerId, SlotTier tier);

        // What the panel chose for this slot, resolved to an origin definition
        OriginDef Resolve(int playerId, SlotTier tier);

        // The custom head and face sheets for this player
        void GearSheets(PlayerData pd, SlotTier tier, out SpriteSheet head, out SpriteSheet face);

        // The body colour swaps for this player, together with the key that distinguishes them
        ColorSwap[] BodySwaps(PlayerData pd, SlotTier tier, out string key);
    }
}
