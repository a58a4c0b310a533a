using System;
using CrawlFurther.Items;

namespace CrawlFurther.Gods
{
    // The tier of a player slot a custom picker is opened for.
    // The other names are the same tiers as the code calls them: the plain base tier, and the
    // gold (idol) tier under the names the gods give it.
    public enum SlotTier
    {
        Normal,
        Silver,
        Gold,
        None = Normal, Free = Normal, Regular = Normal, Common = Normal, Bronze = Normal, Always = Normal, Ghost = Normal,
        Act = Gold, Special = Gold, God = Gold, Lesser = Gold, AltarOffering = Gold, Deity = Gold, Follower = Gold,
        Idol = Gold, Perk = Gold, T3 = Gold
    }

    // The base tier of a ghost form.
    public static class GhostFormTier
    {
        public const SlotTier Base = SlotTier.Normal;
    }

    // A custom picker screen opened from the deity selection panel for one player.
    public interface ISlotEditor
    {
        bool IsOpen { get; }
        void Open(MenuDeitySelectPlayer panel, int playerId, SlotTier tier, Action onDone, Action onCancel);
        void Close();
    }

    // One factory per picker kind, set by the content mods.
    public static class SlotEditors
    {
        public static Func<MenuDeitySelectPlayer, ISlotEditor> God;
        public static Func<MenuDeitySelectPlayer, ISlotEditor> Hero;
        public static Func<MenuDeitySelectPlayer, ISlotEditor> Ghost;
    }
}
