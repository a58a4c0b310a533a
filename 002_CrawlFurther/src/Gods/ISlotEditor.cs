using System;
using CrawlFurther.Items;

namespace CrawlFurther.Gods
{
    // The tier of a player slot a custom picker is opened for.
    public enum SlotTier
    {
        Normal,
        Silver,
        Gold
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
