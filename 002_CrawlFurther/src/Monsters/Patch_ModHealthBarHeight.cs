/*
 * After each player's Init, lifts a non-hero's health bar to just above the top of its drawn
 * frame, when the sprite's atlas belongs to one of the mod's sprite sheets. The offset is written
 * into the player's stored bar offset and applied to the bar at once. Exceptions are logged as
 * warnings instead of escaping Init.
 */
using CrawlFurther.Art;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    /// <summary>
    /// Places a non-hero's health bar just above the top of its drawn sprite frame,
    /// when the sprite comes from one of the mod's sheets.
    /// </summary>
    [HarmonyPatch(typeof(Player), "Init")]
    internal static class Patch_ModHealthBarHeight
    {
        private static void Postfix(Player __instance, exSprite ___m_sprite,
            bool ___m_isHero, GUIHealthBar ___m_healthbar)
        {
            try
            {
                if (___m_isHero || ___m_sprite == null)
                    return;
                SpriteSheet ss = SpriteSheets.ByAtlas(___m_sprite.atlas);
                if (ss == null)
                    return;
                int dx, dy, w, h;
                if (!MonsterFactory.Bounds(ss, ___m_sprite.index, out dx, out dy, out w, out h))
                    return;
                // The bar height is the sprite's y offset plus the frame top (dy + h) plus 11; for
                // example, offset 4, dy 2 and h 20 give 37 above the player.
                Vector3 offset = new Vector3(0f,
                    ___m_sprite.offset.y + dy + h + 11f, -20f);
                R.Set(__instance, "m_healthBarOffset", offset);
                if (___m_healthbar != null)
                    ___m_healthbar.transform.position = __instance.transform.position + offset;
            }
            catch (System.Exception e)
            {
                FurtherCore.Log.LogWarning("Health bar height: " + e.Message);
            }
        }
    }
}
