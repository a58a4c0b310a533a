using System;
using CrawlFurther.UI;
using HarmonyLib;

namespace CrawlFurther.Items
{
    // PropPurchasable.SetPurchasable is what fills the pedestal: before it for the
    // placeholder left over from an earlier visit, after it for the item's own picture.
    [HarmonyPatch(typeof(PropPurchasable), "SetPurchasable", new System.Type[] { typeof(IPurchasable) })]
    internal static class Patch_ShopPedestalSprite
    {
        static void Prefix(PropPurchasable __instance)
        {
            try
            {
                ShopPedestal.Before(__instance);
            }
            catch (Exception ex)
            {
                FurtherCore.Log.LogError("Shop pedestal (before) failed: " + ex);
            }
        }

        static void Postfix(PropPurchasable __instance, IPurchasable purchasable)
        {
            try
            {
                ShopPedestal.After(__instance, purchasable);
            }
            catch (Exception ex)
            {
                FurtherCore.Log.LogError("Shop pedestal failed: " + ex);
            }
        }
    }

    // GUIStore.Show fills the shop popup: its portrait follows the mod-art mark, unless
    // the pedestal already shows the mod's own picture for this purchasable.
    [HarmonyPatch(typeof(GUIStore), "Show")]
    internal static class Patch_ShopPopupGem
    {
        static void Postfix(exSpriteAnimation ___m_portrait, IPurchasable purchasable)
        {
            try
            {
                bool pedestalMarks = ShopPedestal.HasPicture(purchasable);
                var spr = ___m_portrait != null ? ___m_portrait.GetComponent<exSprite>() : null;
                if (spr != null)
                    UI.ModMark.Follow(spr, GemCorner.Art,
                        () => !pedestalMarks && UI.ModMark.IsModArt(spr.atlas));
            }
            catch (Exception ex)
            {
                FurtherCore.Log.LogWarning("Shop popup gem: " + ex.Message);
            }
        }
    }
}
