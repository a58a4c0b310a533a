/*
 * Reaches private fields of the evolve menu through Harmony reflection: each hand's monster sprite
 * and cost text, plus the current monster, the selected item, the wrath container and the back
 * text. Gem attaches ModMark's gem to whichever of those sprites it is given, with a visibility
 * rule picked by which sprite it is. SyncFonts copies font settings from labels onto the cost and
 * wrath numbers, and a postfix on OnShow runs it each time the panel opens. The hand field lookups
 * are lazy, and every path to them goes through Hand, which calls Init first.
 */
using System.Reflection;
using CrawlFurther.UI;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Gods
{
    /// <summary>
    /// Evolve panel details: the gem over a modded monster's sprite, and the cost and wrath numbers, which take the fonts of the labels beside them.
    /// </summary>
    public static class EvolvePanel
    {
        /// <summary>
        /// Filled by Init on first use; s_monster and s_cost are looked up on the left hand's field
        /// type and then read from both hands, so both hands must share that type.
        /// </summary>
        static FieldInfo s_left;
        static FieldInfo s_right;
        static FieldInfo s_monster;
        static FieldInfo s_cost;
        static bool s_loggedFonts;

        static void Init()
        {
            // A non-null s_left marks all four fields as already set.
            if (s_left != null)
            {
                return;
            }
            s_left = AccessTools.Field(typeof (MenuEvolvePlayerEvolve), "m_handLeft");
            s_right = AccessTools.Field(typeof (MenuEvolvePlayerEvolve), "m_handRight");
            s_monster = AccessTools.Field(s_left.FieldType, "m_monster");
            s_cost = AccessTools.Field(s_left.FieldType, "m_textCost");
        }

        static object Hand(MenuEvolvePlayerEvolve e, int i)
        {
            Init();
            // Any index other than 0 reads the right hand, so i = 1 and i = 5 both give the right
            // hand.
            return (i == 0 ? s_left : s_right).GetValue(e);
        }

        /// The monster choice sprite in a hand, or null.
        public static exSprite Choice(MenuEvolvePlayerEvolve e, int i)
        {
            object h = Hand(e, i);
            // The "as" cast gives null when the field holds anything other than an exSprite.
            return h == null ? null : s_monster.GetValue(h) as exSprite;
        }

        static TextMesh Cost(MenuEvolvePlayerEvolve e, int i)
        {
            object h = Hand(e, i);
            return h == null ? null : s_cost.GetValue(h) as TextMesh;
        }

        /// <summary>
        /// True only when the sprite is active in the hierarchy, its renderer exists and is
        /// enabled, and ModGem.IsModArt accepts its atlas.
        /// </summary>
        static bool Shown(exSprite s)
        {
            if (s == null || !s.gameObject.activeInHierarchy)
            {
                return false;
            }
            Renderer r = s.GetComponent<Renderer>();
            return r != null && r.enabled && ModGem.IsModArt(s.atlas);
        }

        /// The current monster's sprite shows the gem while it is shown; a hand's choice sprite shows it while that hand is selected, the
        /// current monster is not shown and the choice itself is.
        public static void Gem(MenuEvolvePlayerEvolve e, exSprite sprite)
        {
            if (e == null || sprite == null)
            {
                return;
            }
            // The visibility rule is chosen by reference: first the current monster is compared,
            // then each hand's choice sprite.
            exSprite curr = s_curr(e);
            System.Func<bool> vis = null;
            if (sprite == curr)
            {
                vis = () => Shown(curr);
            }
            // The loop stops as soon as a rule is set, and it is skipped entirely when the sprite
            // is the current monster.
            for (int h = 0; vis == null && h < 2; h++)
            {
                if (Choice(e, h) == sprite)
                {
                    // The copy is needed because a lambda captures the for variable itself, which
                    // would read 2 once the loop ends.
                    int hand = h;
                    // The rule re-reads m_monsterCurr and m_selectedItem on every call, so it
                    // follows later changes to the menu. For example, hand 0's gem shows only
                    // while the selected item is 0 and the current monster is hidden.
                    vis = () => e != null && !Shown(s_curr(e)) && s_selected(e) == hand && Shown(sprite);
                }
            }
            // A sprite that is neither the current monster nor a hand's choice gets no gem.
            if (vis != null)
            {
                ModMark.Follow(sprite, GemCorner.Art, vis);
            }
        }

        static readonly AccessTools.FieldRef<MenuEvolvePlayerEvolve, exSprite> s_curr = AccessTools.FieldRefAccess<MenuEvolvePlayerEvolve, exSprite>("m_monsterCurr");
        static readonly AccessTools.FieldRef<MenuEvolvePlayerEvolve, int> s_selected = AccessTools.FieldRefAccess<MenuEvolvePlayerEvolve, int>("m_selectedItem");
        static readonly AccessTools.FieldRef<MenuEvolvePlayerEvolve, GameObject> s_wrathBox = AccessTools.FieldRefAccess<MenuEvolvePlayerEvolve, GameObject>("m_containerWrath");
        static readonly AccessTools.FieldRef<MenuEvolvePlayerEvolve, TextMesh> s_wrathNum = AccessTools.FieldRefAccess<MenuEvolvePlayerEvolve, TextMesh>("m_textWrath");
        static readonly AccessTools.FieldRef<MenuEvolvePlayerEvolve, GameObject> s_back = AccessTools.FieldRefAccess<MenuEvolvePlayerEvolve, GameObject>("m_textBack");

        /// The cost numbers take the wrath label's font, size, style and material, the wrath number those of the back text, so a font change
        /// made to those labels reaches the numbers too.
        public static void SyncFonts(MenuEvolvePlayerEvolve e)
        {
            if (e == null)
            {
                return;
            }
            // The wrath label is the child named "Text" under the wrath container; any missing
            // link leaves "like" null, and Match then changes nothing.
            GameObject box = s_wrathBox(e);
            Transform wrathLabel = box != null ? box.transform.Find("Text") : null;
            TextMesh like = wrathLabel != null ? wrathLabel.GetComponent<TextMesh>() : null;
            GameObject back = s_back(e);
            TextMesh num = back != null ? back.GetComponent<TextMesh>() : null;
            // The single | evaluates all three Match calls even after one returns true; with || a
            // changed first cost would skip the second cost and the wrath number.
            if (Match(Cost(e, 0), like) | Match(Cost(e, 1), like) | Match(s_wrathNum(e), num))
            {
                // Only the first change is logged, because the flag is never reset.
                if (!s_loggedFonts)
                {
                    s_loggedFonts = true;
                    FurtherCore.Log.LogInfo("Evolve: the cost and wrath numbers now use their labels' fonts (" + (like != null && like.font != null ? like.font.name : "?") + ", " + (num != null && num.font != null ? num.font.name : "?") + "): another mod changed the menu fonts");
                }
            }
        }

        /// <summary>
        /// Returns true only when it copied something. It returns false when any piece is missing
        /// or when t already matches like.
        /// </summary>
        static bool Match(TextMesh t, TextMesh like)
        {
            // The t == like check skips copying a label onto itself.
            if (t == null || like == null || t == like || like.font == null)
            {
                return false;
            }
            Renderer rt = t.GetComponent<Renderer>();
            Renderer rs = like.GetComponent<Renderer>();
            if (rt == null || rs == null || rs.sharedMaterial == null)
            {
                return false;
            }
            // characterSize is a float, so it is compared with Approximately rather than ==.
            if (t.font == like.font && rt.sharedMaterial == rs.sharedMaterial && t.fontSize == like.fontSize && Mathf.Approximately(t.characterSize, like.characterSize) && t.fontStyle == like.fontStyle)
            {
                return false;
            }
            t.font = like.font;
            t.fontSize = like.fontSize;
            t.characterSize = like.characterSize;
            t.fontStyle = like.fontStyle;
            rt.sharedMaterial = rs.sharedMaterial;
            return true;
        }
    }

    /// The fonts of an open evolve panel: once its numbers exist.
    [HarmonyPatch(typeof(MenuEvolvePlayerEvolve), "OnShow")]
    static class Patch_EvolvePanelFonts
    {
        /// <summary>
        /// Only the first exception is logged; later failures are silent.
        /// </summary>
        static bool s_warned;

        static void Postfix(MenuEvolvePlayerEvolve __instance)
        {
            try
            {
                EvolvePanel.SyncFonts(__instance);
            }
            catch (System.Exception e)
            {
                if (!s_warned)
                {
                    s_warned = true;
                    FurtherCore.Log.LogWarning("Evolve panel fonts: " + e.Message);
                }
            }
        }
    }
}
