/*
 * Front end for the mod marks. It attaches follow gems to sprites and pinned gems to cells, and
 * removes gems under owner components that place their own. It keeps a registry of atlases built
 * at run time, tells whether an atlas is one of the mark sheets, and checks whether the selected
 * row of an active menu shows a mark. Enabled is read by every gem on every frame, so the setting
 * takes effect at once.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.UI
{
    public static class ModMark
    {
        /// <summary>
        /// Sheets checked by IsMark and required by SelfCheck.
        /// </summary>
        private static readonly string[] s_markSheets = { "ModVioletPip", "ModBadgeGem" };
        /// <summary>
        /// Component types registered through OwnedBy; a sprite under any of them gets no follow
        /// gem from Follow.
        /// </summary>
        private static readonly List<Type> s_owners = new List<Type>();
        /// <summary>
        /// Atlases built at run time with no sheet id; ModGem counts them as mod art and sizes
        /// their gem inset from the image itself.
        /// </summary>
        private static readonly HashSet<exAtlas> s_runtimeArt = new HashSet<exAtlas>();

        public static bool Enabled
        {
            get { return UiSettings.ModGem; }
        }

        /// <summary>
        /// When an ancestor has a registered owner component, any follow gems already on the target
        /// are removed instead of adding one.
        /// </summary>
        public static void Follow(exSprite target, GemCorner corner = GemCorner.Art, Func<bool> show = null)
        {
            if (target == null)
            {
                return;
            }

            if (OwnerOf(target.transform) != null) // a modja gemet tesz, nem ket gemet
            {
                Remove(target.transform);
                return;
            }

            ModGem.Attach(target, corner, show);
        }

        public static void Pin(Transform cell, Vector3 localPos, Renderer follow, bool on)
        {
            if (cell == null)
            {
                return;
            }

            // Keeps the first pinned gem that is a direct child of the cell and drops every other
            // gem in the cell's subtree, inactive ones included, whether follow or pinned.
            ModGem own = null;
            foreach (ModGem g in cell.GetComponentsInChildren<ModGem>(true))
            {
                if (g.transform.parent == cell && g.Pinned && own == null)
                {
                    own = g;
                    continue;
                }

                Drop(g);
            }

            // Switching off only hides the kept gem; the object stays so a later call can reuse
            // it.
            if (!on)
            {
                if (own != null)
                {
                    own.On = false;
                }

                return;
            }

            // AttachAt finds the kept gem if it is active and moves it to localPos, or makes a new
            // one.
            own = ModGem.AttachAt(cell, localPos, follow);
            if (own != null)
            {
                own.On = true;
            }
        }

        /// <summary>
        /// Each type is registered at most once.
        /// </summary>
        public static void OwnedBy<T>() where T : Component
        {
            if (!s_owners.Contains(typeof(T)))
            {
                s_owners.Add(typeof(T));
            }
        }

        public static Component OwnerOf(Transform t)
        {
            if (t == null || s_owners.Count == 0)
            {
                return null;
            }

            // The search starts at the parent, so a component on t itself does not count; the
            // nearest ancestor with any registered type wins.
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                foreach (Type ty in s_owners)
                {
                    Component c = p.GetComponent(ty);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }

            return null;
        }

        public static void Remove(Transform target)
        {
            if (target == null)
            {
                return;
            }

            // Azonnal el is tuntetunk, a Destroy csak utana: a kesleltetes is eladta
            // mar a moddal csupan atrakott targyat.
            for (int i = target.childCount - 1; i >= 0; i--)
            {
                ModGem g = target.GetChild(i).GetComponent<ModGem>();
                if (g != null && !g.Pinned)
                {
                    Drop(g);
                }
            }
        }

        private static void Drop(ModGem g)
        {
            // Deactivating first hides the gem at once and keeps ModGem.Find from reusing it,
            // because Unity's Destroy takes effect only at the end of the frame.
            g.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(g.gameObject);
        }

        /// <summary>
        /// Futasidoben keszult kep - nincs kep-id-ja, es a kepmeretet kapja maszkuul;
        /// csak az tolja el a jelvpoziciot ami tenyleg kilog a szelezesbol.
        /// </summary>
        public static void MarkArt(exAtlas atlas)
        {
            if (atlas == null)
            {
                return;
            }

            // Meghalt atlasok ne maradjanak meg: a gsa-atallitas mindig friss atlast
            // csinal, es a kozomosre ketonteni azt sohasem tavolitjuk.
            s_runtimeArt.RemoveWhere(a => a == null);
            // Destroyed Unity objects compare equal to null, so RemoveWhere prunes atlases that no
            // longer exist before the new one is added.
            s_runtimeArt.Add(atlas);
        }

        internal static bool IsRuntimeArt(exAtlas atlas)
        {
            return atlas != null && s_runtimeArt.Contains(atlas);
        }

        public static bool IsModArt(exAtlas atlas)
        {
            return ModGem.IsModArt(atlas);
        }

        /// <summary>
        /// Listas slot: a harci listaknal a mod marker es a violet pip art.
        /// </summary>
        public static bool IsMark(exAtlas atlas)
        {
            // A missing mark sheet is skipped, so only sheets that loaded can match.
            if (atlas == null)
            {
                return false;
            }

            foreach (string id in s_markSheets)
            {
                SpriteSheet sh = SpriteSheets.Get(id);
                if (sh != null && sh.atlas == atlas)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A koznapos kurzor a valasztott sort koveti, az aktiv menube lat csak abban.
        /// </summary>
        public static bool SelectionShowsMark(Component root)
        {
            if (root == null)
            {
                return false;
            }

            // Only menus on active objects are searched, and disabled menus are skipped; the
            // private m_items list is read by reflection, and SelfCheck reports if that field
            // cannot be found.
            foreach (MenuTextMenu menu in root.GetComponentsInChildren<MenuTextMenu>(false))
            {
                if (!menu.enabled)
                {
                    continue;
                }

                List<MenuTextMenuItem> items = R.Get<List<MenuTextMenuItem>>(menu, "m_items");
                int id = menu.GetSelectedId();
                if (items == null || id < 0 || id >= items.Count || items[id] == null)
                {
                    continue;
                }

                exSprite arrow = items[id].GetComponent<exSprite>();
                // The selected item's own sprite counts as a mark when its atlas belongs to a mark
                // sheet.
                if (arrow != null && IsMark(arrow.atlas))
                {
                    return true;
                }
            }

            return false;
        }

        public static void SelfCheck(Action<string> bad)
        {
            ModGem.SelfCheck(bad);
            foreach (string id in s_markSheets)
            {
                if (SpriteSheets.Get(id) == null)
                {
                    bad(id + " art missing (it is the violet mod mark)");
                }
            }

            if (AccessTools.Field(typeof(MenuTextMenu), "m_items") == null)
            {
                bad("MenuTextMenu.m_items not found (list marks)");
            }
        }
    }
}
