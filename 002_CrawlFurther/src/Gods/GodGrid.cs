/*
 * Lays out a player's god menu as a paged grid. A Harmony postfix on the panel's Start attaches a
 * GodGrid, swaps pips and gem marks, lets extra entries be added, then calls Layout. Layout widens
 * the column count when there are many entries, narrows column spacing so the overall span stays
 * about the same, and splits rows into pages of three. ShowPage shows only the current page's
 * items, and Update re-runs Layout whenever the item count changes and otherwise keeps the shown
 * page on the selected item. A mouse player can also turn pages with the wheel or the page arrows.
 */
using CrawlFurther.UI;
using CrawlFurther.Util;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Gods
{
    /// <summary>
    /// The god picker's grid: columns from the element count, rows paged, off-page items parked.
    ///
    /// The grid is per panel (a component on each player's panel), and the shown page follows the selection.
    /// </summary>
    public class GodGrid : MonoBehaviour
    {
        /// <summary>
        /// Rows per page; also the row count from which rows are drawn closer together.
        /// </summary>
        public const int Rows = 3;

        const float RowSpacingMult = 0.867f;
        // Raise the grid, not just its first row.
        const float RaiseMult = 0.41f;
        const float MinColumnSpacingMult = 0.68f;
        /// Off-page items are hidden and also moved this far up.
        const float Parked = 1000f;

        MenuDeitySelectPlayer m_panel;
        MenuTextMenu m_menu;
        List<MenuTextMenuItem> m_items;
        /// <summary>
        /// m_cols0 is the menu's own column count and m_cols the count Layout chose; m_count starts
        /// at -1 so that Update lays out on its first frame whatever the item count is.
        /// </summary>
        int m_cols0, m_cols = 1, m_count = -1, m_pages = 1, m_page;
        /// <summary>
        /// Spacings as read at attach time; every layout scales from these, so repeated layouts
        /// never compound.
        /// </summary>
        float m_rs0, m_cs0;
        Vector3 m_basePos;
        int m_playerId = -1;
        GameObject m_pageUp, m_pageDown;

        public int TrialsIndex { get; private set; }
        public int PageCount => m_pages;

        public static GodGrid Of(MenuDeitySelectPlayer panel) => panel != null ? panel.GetComponent<GodGrid>() : null;

        internal static GodGrid Attach(MenuDeitySelectPlayer panel, MenuTextMenu menu)
        {
            // Reuses a grid already on the panel; the m_menu check below makes a second Attach
            // return it unchanged.
            GodGrid g = panel.GetComponent<GodGrid>() ?? panel.gameObject.AddComponent<GodGrid>();
            if (g.m_menu != null)
                return g;
            g.m_panel = panel;
            g.m_menu = menu;
            g.m_items = R.Get<List<MenuTextMenuItem>>(menu, "m_items");
            g.m_playerId = R.Get<int>(panel, "m_playerId");
            // Clamped to at least 1 so MaxColumns and the centring maths never see zero columns.
            g.m_cols0 = Mathf.Max(1, R.Get<int>(menu, "m_columns"));
            g.m_rs0 = R.Get<float>(menu, "m_itemSpacing");
            g.m_cs0 = R.Get<float>(menu, "m_columnSpacing");
            g.m_basePos = menu.transform.position;
            // Vanilla's arrows would stack with the grid's page arrows.
            foreach (string field in new[] { "m_arrowUp", "m_arrowDown" })
            {
                GameObject a = R.Get<GameObject>(menu, field);
                if (a != null) { Object.Destroy(a); R.Set(menu, field, null); }
            }
            // One plus the number of non-trial deities in SystemDeity order; ModGodPips uses the
            // same start-at-1 count over the menu's items.
            g.TrialsIndex = 1;
            foreach (Deity d in SystemDeity.GetDeities())
                if (!d.GetIsTrial()) g.TrialsIndex++;
            return g;
        }

        /// <summary>
        /// Keeps the original span of m_cols0 - 1 gaps while spacing shrinks no lower than
        /// MinColumnSpacingMult: 4 columns allow floor(3 / 0.68) + 1 = 5, while 3 columns stay 3.
        /// </summary>
        int MaxColumns => m_cols0 <= 1 ? m_cols0 : Mathf.FloorToInt((m_cols0 - 1) / MinColumnSpacingMult) + 1;

        /// Size columns to the element count; only once every party member is on the menu.
        public void Layout()
        {
            int count = m_items.Count;
            m_count = count;

            // Enough columns to fit every entry in three rows, kept between the original count and
            // MaxColumns: 4 original columns and 17 entries give ceil(17/3) = 6, capped to 5.
            int cols = Mathf.Max(m_cols0, Mathf.Min(Mathf.CeilToInt(count / (float)Rows), MaxColumns));
            float cs = m_cs0;
            // The old span spread over more gaps: going from 4 to 5 columns gives 3/4 of the old
            // spacing, never below 0.68 of it. This is reached only when m_cols0 is above 1,
            // because a single original column caps cols at 1.
            if (cols != m_cols0)
                cs = Mathf.Max(m_cols0 > 1 ? m_cs0 * (m_cols0 - 1) / (float)(cols - 1) : m_cs0,
                    m_cs0 * MinColumnSpacingMult);
            R.Set(m_menu, "m_columnSpacing", cs);
            R.Set(m_menu, "m_columns", cols);
            m_cols = cols;

            // With 17 entries in 5 columns this gives 4 rows, so 2 pages.
            int rows = Mathf.CeilToInt(count / (float)cols);
            m_pages = Mathf.Max(1, Mathf.CeilToInt(rows / (float)Rows));

            R.Set(m_menu, "m_maxItems", 0);
            R.Set(m_menu, "m_scrollOffset", 0);
            // Tighter rows only with three or more rows.
            bool paged = rows >= Rows && m_rs0 > 0f;
            // Tighter rows and the raise below apply from three rows on, even on a single page.
            // Both scale from the stored originals, so a list that shrinks below three rows
            // returns to its old spacing and place.
            R.Set(m_menu, "m_itemSpacing", paged ? m_rs0 * RowSpacingMult : m_rs0);
            // Fewer rows: keep the menu where it was.
            m_menu.transform.position = paged
                ? m_basePos + Vector3.up * (m_rs0 * RaiseMult) : m_basePos;
            // UpdateItemPositions is private, so it is called by reflection to place items with
            // the new columns and spacing; multi-page lists are then placed again by ShowPage.
            AccessTools.Method(typeof(MenuTextMenu), "UpdateItemPositions").Invoke(m_menu, null);

            // Resetting m_page gets ShowPage past its same-page check, so positions and arrows are
            // redone after every layout.
            m_page = -1;
            ShowPage(PageOf(m_menu.GetSelectedId()));
            FurtherCore.Log.LogInfo($"God list: {count} entries, {cols} cols, {rows} rows, {m_pages} page(s), row spacing {m_rs0:0.00} -> {R.Get<float>(m_menu, "m_itemSpacing"):0.00}, col spacing {cs:0.00}");
        }

        /// <summary>
        /// Items run row by row, so item / m_cols is the row and a further / Rows the page: with 5
        /// columns item 16 is row 3, page 1. A negative id maps to page 0.
        /// </summary>
        int PageOf(int item) => item >= 0 ? item / m_cols / Rows : 0;

        void ShowPage(int page)
        {
            page = Mathf.Clamp(page, 0, m_pages - 1);
            if (page == m_page) return;
            m_page = page;

            // A single page keeps the positions UpdateItemPositions gave.
            if (m_pages > 1)
            {
                float rs = R.Get<float>(m_menu, "m_itemSpacing");
                float cs = R.Get<float>(m_menu, "m_columnSpacing");
                for (int i = 0; i < m_items.Count; i++)
                {
                    MenuTextMenuItem it = m_items[i];
                    // col is i / m_cols, the item's row across the whole list, and rowAll is the
                    // page that row falls on.
                    int col = i / m_cols, rowAll = col / Rows;
                    bool onPage = rowAll == page;
                    if (it.gameObject.activeSelf != onPage) it.gameObject.SetActive(onPage);
                    // Columns are centred on the menu and each page's first row sits at the menu's
                    // position: with 5 columns, item 16 on page 1 lands one column spacing left of
                    // centre at row offset 0.
                    Vector3 pos = m_menu.transform.position
                        + new Vector3(cs * ((i % m_cols) - (m_cols - 1) * 0.5f), -(col - page * Rows) * rs, 0f)
                        + it.GetOffset();
                    it.transform.position = onPage ? pos : pos + Vector3.up * Parked;
                }
            }

            PageArrows();
        }

        void PageArrows()
        {
            bool up = m_pages > 1 && m_page > 0;
            bool down = m_pages > 1 && m_page < m_pages - 1;
            // Both arrows are built together, once, the first time either is needed; without a
            // prefab none are built and paging works without arrows.
            if ((up || down) && m_pageUp == null)
            {
                GameObject prefab = R.Get<GameObject>(m_menu, "m_prefabArrow");
                if (prefab == null) return;
                Vector3 off = (Vector3)R.Get<Vector2>(m_menu, "m_arrowOffset");
                float rs = R.Get<float>(m_menu, "m_itemSpacing");
                // The up arrow sits one row above the first row and the down arrow three rows
                // below it, both shifted by the menu's arrow offset; the down arrow is flipped by
                // a negative y scale.
                m_pageUp = Object.Instantiate(prefab, m_menu.transform.position + off + Vector3.up * rs, Quaternion.identity) as GameObject;
                m_pageDown = Object.Instantiate(prefab, m_menu.transform.position + off - Vector3.up * (rs * Rows), Quaternion.identity) as GameObject;
                m_pageDown.transform.localScale = new Vector3(1, -1, 1);
                m_pageUp.transform.parent = m_menu.transform;
                m_pageDown.transform.parent = m_menu.transform;
            }
            // Once built, the arrows are only hidden, never destroyed, when the list fits on one
            // page again.
            if (m_pageUp != null) m_pageUp.SetActive(up);
            if (m_pageDown != null) m_pageDown.SetActive(down);
        }

        void Update()
        {
            if (m_menu == null)
                return;
            // A change in item count, such as entries added after Start, re-runs the whole layout,
            // and that frame does no paging.
            if (m_items.Count != m_count)
            {
                Layout();
                return;
            }
            if (m_pages <= 1)
                return;

            // ShowPage returns at once when the selection is still on the shown page.
            ShowPage(PageOf(m_menu.GetSelectedId()));
            if (m_menu.isActiveAndEnabled)
                MouseTurn();
        }

        /// Pages on the scroll wheel or a click on a page arrow, for a mouse player only.
        void MouseTurn()
        {
            PlayerData player = SystemPlayers.GetPlayer(m_playerId);
            // Only this panel's player, and only while it uses the mouse, pages this way; other
            // controllers change page by moving the selection.
            if (player == null || player.ControllerId != eController.Mouse)
                return;

            int delta = 0;
            float wheel = Input.GetAxis("Mouse ScrollWheel");
            // Wheel up turns back a page; a wheel value within 0.01 of zero is ignored and a left
            // click on an arrow is checked instead.
            if (Mathf.Abs(wheel) > 0.01f)
                delta = wheel > 0f ? -1 : 1;
            else if (Input.GetMouseButtonDown(0))
            {
                Vector2 m = SystemInput.GetMousePos();
                if (Hit(m_pageUp, m)) delta = -1;
                else if (Hit(m_pageDown, m)) delta = 1;
            }

            int page = Mathf.Clamp(m_page + delta, 0, m_pages - 1);
            if (delta == 0 || page == m_page) return;
            // The selection moves to the new page's first item, capped at the last item, so that
            // the selection-following in Update keeps this page: with 5 columns, page 1 selects
            // item 15.
            m_menu.SetSelectedItem(Mathf.Min(page * Rows * m_cols, m_items.Count - 1));
            ShowPage(page);
        }

        static bool Hit(GameObject arrow, Vector2 p)
        {
            if (arrow == null || !arrow.activeInHierarchy) return false;
            Renderer r = arrow.GetComponent<Renderer>();
            if (r == null) return false;
            Bounds b = r.bounds;
            // Bounds.Expand adds to the size, so the hit box grows by 1 unit on each side; z is
            // not tested.
            b.Expand(new Vector3(2f, 2f, 0f));
            return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
        }
    }

    /// Sets up the god grid when a player's god menu starts.
    [HarmonyPatch(typeof(MenuDeitySelectPlayer), "Start")]
    internal static class Patch_DeityMenuLayout
    {
        /// <summary>
        /// Order matters: the grid attaches first, pips, gem marks, badges and extra entries
        /// follow, and Layout runs last so the added entries are counted.
        /// </summary>
        static void Postfix(MenuDeitySelectPlayer __instance)
        {
            try
            {
                MenuTextMenu menu = R.Get<MenuTextMenu>(__instance, "m_menu");
                if (menu == null)
                    return;
                GodGrid grid = GodGrid.Attach(__instance, menu);

                ModGodPips(__instance, menu);
                Gems(__instance);
                SlotGodBadge.Attach(__instance);
                // Extra entries have their own try, so a failure there still leaves a laid-out
                // grid.
                try { SlotGods.AddEntries?.Invoke(__instance, menu); }
                catch (System.Exception e) { FurtherCore.Log.LogError("God list entries: " + e); }
                grid.Layout();
            }
            catch (System.Exception e)
            {
                // Any other failure is only logged, and the menu keeps whatever state it had
                // reached.
                FurtherCore.Log.LogError("God list layout failed: " + e);
            }
        }

        static void Gems(MenuDeitySelectPlayer panel)
        {
            // If the portrait has an exSprite, it is passed to ModMark.Follow at GemCorner.Cell
            // with a condition that holds while the sprite's atlas is mod art and the selection
            // does not already show a mark.
            exSpriteAnimation anim = R.Get<exSpriteAnimation>(panel, "m_portrait");
            exSprite spr = anim != null ? anim.GetComponent<exSprite>() : null;
            if (spr != null)
                ModMark.Follow(spr, GemCorner.Cell,
                    () => ModMark.IsModArt(spr.atlas) && !ModMark.SelectionShowsMark(panel));
        }

        /// Custom gods' pips: a violet pip, built once and shared; without its sheet the vanilla pip stays.
        static void ModGodPips(MenuDeitySelectPlayer panel, MenuTextMenu menu)
        {
            if (DeityFactory.BuiltNames.Count == 0)
                return;
            // VioletPip falls back to the vanilla pip when its sheet is missing, so matching
            // entries then get the vanilla clip.
            exSpriteAnimClip violet = ModIcons.VioletPip(panel);
            if (violet == null)
                return;
            List<MenuTextMenuItem> all = R.Get<List<MenuTextMenuItem>>(menu, "m_itemsAll");
            // Entries are matched to deities by position: index starts at 1 and advances only for
            // non-trial deities, as TrialsIndex does.
            int index = 1;
            foreach (Deity d in SystemDeity.GetDeities())
            {
                if (d.GetIsTrial())
                    continue;
                // Only unlocked deities with art in DeityFactory.ArtByName get the pip, and only
                // if the entry at that index exists and is a MenuItemImage.
                if (DeityFactory.ArtByName.ContainsKey(d.GetName()) && SystemDeity.GetUnlocked(d)
                    && index < all.Count && all[index] is MenuItemImage pip)
                    pip.SetAnim(violet);
                index++;
            }
        }
    }
}
