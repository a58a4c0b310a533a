/*
 * Turns the Vault's category pages into grids of cells and adds the mod's own categories through
 * Harmony patches on MenuLibrary. GetCategoryEntries answers for mod categories and empties
 * Achievements when it is hidden; SetCategory builds a grid instead of vanilla's list when the
 * grid setting is on and the category is a grid one. Around UpdateItem, the monster page's menu is
 * put in as m_menuItems and the old one is put back in a Finalizer; a second UpdateItem postfix
 * decides the portrait's mod gem. VaultGridDriver, on the same menu, shows the mod categories'
 * summaries and stamps and scrolls the grid by mouse wheel and page keys.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CrawlFurther.UI
{
    // The Vault's grids. When the grid pref is on, a grid category is built as a
    // grid of cells on the monster page instead of vanilla's list, and the mod's
    // own categories get their entries, summary and stamp.
    [HarmonyPatch(typeof(MenuLibrary), "Awake")]
    internal static class Patch_VaultAwake
    {
        static void Postfix(MenuLibrary __instance)
        {
            try { LibraryEntries.EnsureRegistered(); VaultGrid.OnAwake(__instance); }
            catch (Exception e) { FurtherCore.Log.LogError("Vault awake: " + e); }
        }
    }

    [HarmonyPatch(typeof(MenuLibrary), "GetCategoryEntries")]
    internal static class Patch_VaultEntries
    {
        /// <summary>
        /// __args[0] is converted because it arrives as object. Returning false skips vanilla and
        /// hands back __result.
        /// </summary>
        static bool Prefix(object[] __args, ref List<SystemLibrary.LibraryEntry> __result)
        {
            int digit = Convert.ToInt32(__args[0]);
            VaultCategory cat = VaultGrid.CategoryOf(digit);
            if (cat != null)
                { __result = LibraryEntries.EntriesOf(cat); return false; }
            // the achievements category is emptied when it is not to be shown
            if (digit == VaultGrid.Achievements && !VaultGrid.ShowAchievements())
                { __result = new List<SystemLibrary.LibraryEntry>(); return false; }
            return true;
        }
    }

    [HarmonyPatch(typeof(MenuLibrary), "SetCategory")]
    internal static class Patch_VaultSetCategory
    {
        static bool Prefix(MenuLibrary __instance, object[] __args)
        {
            try
            {
                // GridMode and Cells are reset before every category change, so stale cell ids no
                // longer block item actions.
                int digit = Convert.ToInt32(__args[0]);
                VaultGridDriver d = __instance.GetComponent<VaultGridDriver>();
                if (d != null) d.GridMode = false;
                VaultGrid.Cells.Clear();
                // Vanilla builds the page when the setting is off or the category has no grid; an
                // exception also falls back to vanilla.
                if (!UiSettings.VaultGrid || !VaultGrid.IsGridCategory(digit)) return true;
                VaultGrid.Build(__instance, digit);
                return false;
            }
            catch (Exception e) { FurtherCore.Log.LogError("Vault grid: " + e); return true; }
        }
    }

    [HarmonyPatch(typeof(MenuLibrary), "OnEnterState")]
    internal static class Patch_VaultEnterState
    {
        static void Postfix(MenuLibrary __instance)
        {
            try
            {
                // The state machine is read by reflection; grid setup runs only in Category, the
                // title is restored in Category and Achievements.
                MenuStateMachine st = Util.R.Get<MenuStateMachine>(__instance, "m_states");
                string name = st != null ? st.GetStateName() : null;
                if (name == "Category") VaultGrid.OnEnterCategoryState(__instance);
                if (name == "Category" || name == "Achievements") VaultGrid.RestoreTitle(__instance);
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Vault enter state: " + e.Message); }
        }
    }

    [HarmonyPatch(typeof(MenuLibrary), "UpdateCategory")]
    internal static class Patch_VaultUpdateCategory
    {
        static void Postfix(MenuLibrary __instance, bool showStamp)
        {
            // With the grid setting off, the mod summaries and stamps are not refreshed.
            if (!UiSettings.VaultGrid) return;
            try
            {
                VaultGridDriver d = __instance.GetComponent<VaultGridDriver>();
                if (d != null && VaultGrid.AnyListed) d.OnUpdateCategory(showStamp);
                VaultGrid.FitSummary(__instance);
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Vault category: " + e.Message); }
        }
    }

    [HarmonyPatch(typeof(MenuLibrary), "UpdateItem")]
    internal static class Patch_VaultUpdateItem
    {
        class State { public MenuTextMenu list; public int before; public int cat; }
        /// <summary>
        /// Kept in a static as well as in __state, because Finalizer reads only this to restore the
        /// list.
        /// </summary>
        static MenuTextMenu s_saved;

        /// <summary>
        /// Only in grid mode on a grid category: the monster page's menu stands in as m_menuItems
        /// while vanilla's UpdateItem runs.
        /// </summary>
        static void Prefix(MenuLibrary __instance, int ___m_selectedItem, out State __state)
        {
            __state = null;
            VaultGridDriver d = __instance.GetComponent<VaultGridDriver>();
            if (d == null || !d.GridMode) return;
            int cat = VaultGrid.Category(__instance);
            if (!VaultGrid.IsGridCategory(cat)) return;
            __state = new State { list = Util.R.Get<MenuTextMenu>(__instance, "m_menuItems"),
                before = ___m_selectedItem, cat = cat };
            s_saved = __state.list;
            Util.R.Set(__instance, "m_menuItems", Util.R.Get<MenuTextMenu>(__instance, "m_menuItemsMonster"));
        }

        static void Postfix(MenuLibrary __instance, State __state, int ___m_selectedItem)
        {
            // The name is shown only when the selection moved to a valid index.
            if (__state == null || ___m_selectedItem < 0 || ___m_selectedItem == __state.before) return;
            try
            {
                List<SystemLibrary.LibraryEntry> list = VaultGrid.Entries(__instance, __state.cat);
                if (list == null || ___m_selectedItem >= list.Count) return;
                VaultGrid.ShowName(__instance, list[___m_selectedItem], __state.cat);
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Vault name: " + e.Message); }
        }

        /// <summary>
        /// A Harmony finalizer runs even when UpdateItem throws, so the swapped list is always put
        /// back.
        /// </summary>
        static void Finalizer(MenuLibrary __instance)
        {
            if (s_saved == null) return;
            Util.R.Set(__instance, "m_menuItems", s_saved);
            s_saved = null;
        }
    }

    // Grid cells must not act like vanilla monster items when chosen.
    [HarmonyPatch(typeof(MenuItemLibraryMonster), "OnAction")]
    internal static class Patch_VaultCellAction
    {
        static bool Prefix(MenuItemLibraryMonster __instance)
        {
            // Returning false skips vanilla's OnAction for items whose instance id is in
            // VaultGrid.Cells.
            return __instance == null || !VaultGrid.Cells.Contains(__instance.GetInstanceID());
        }
    }

    // Marks the portrait with the mod gem when the selected entry is a found
    // mod entry; the check runs only when the selection, category or portrait
    // changes.
    [HarmonyPatch(typeof(MenuLibrary), "UpdateItem")]
    internal static class Patch_VaultPortraitGem
    {
        static bool s_show;
        static int s_portrait;
        /// <summary>
        /// Last selection, category and portrait seen; a call matching all three returns early.
        /// </summary>
        static int s_sel = -2, s_cat = -1;

        static void Postfix(MenuLibrary __instance, int ___m_selectedItem, exSpriteAnimation ___m_portrait)
        {
            if (___m_portrait == null) return;
            try
            {
                int cat = VaultGrid.Category(__instance);
                int portrait = ___m_portrait.GetInstanceID();
                if (___m_selectedItem == s_sel && cat == s_cat && portrait == s_portrait) return;
                s_sel = ___m_selectedItem; s_cat = cat; s_portrait = portrait;
                s_show = false;
                exSprite gem = ___m_portrait.GetComponent<exSprite>();
                // The gem is handed a delegate over s_show rather than a value; s_show is reset to
                // false above and set below.
                if (gem != null)
                    ModMark.Follow(gem, GemCorner.Art, () => s_show);
                if (VaultGrid.CellsMark(cat) || cat == VaultGrid.Achievements) return; // the rows mark themselves: cells and achievements
                List<SystemLibrary.LibraryEntry> list = VaultGrid.Entries(__instance, cat);
                if (___m_selectedItem >= 0 && list != null && ___m_selectedItem < list.Count)
                {
                    SystemLibrary.LibraryEntry e = list[___m_selectedItem];
                    // The gem shows only for a mod entry that is found.
                    s_show = LibraryEntries.IsMod(e) && e.IsFound(string.Empty);
                }
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Vault portrait gem: " + e.Message); }
        }
    }

    // Sits on the Library menu: the mod categories' stamps and summaries, and
    // the grid's scrolling by mouse wheel and page keys on the Monster page.
    public class VaultGridDriver : MonoBehaviour
    {
        private MenuLibrary m_lib;
        private MenuStateMachine m_states;
        private readonly Dictionary<VaultCategory, exSprite> m_stamps =
            new Dictionary<VaultCategory, exSprite>();
        private exSprite m_shownStamp;
        /// <summary>
        /// 1 means no stamp pop is running; 0 restarts it.
        /// </summary>
        private float m_popT = 1f;

        static System.Reflection.MethodInfo s_updatePositions;

        public bool GridMode;

        internal void Init(MenuLibrary lib)
        {
            m_lib = lib;
            m_states = GetComponent<MenuStateMachine>();
        }

        // One stamp per mod category, placed where vanilla's stamp is, hidden.
        internal void MakeStamps()
        {
            // Vanilla's stamp serves as the prototype for parent and position.
            exSpriteAnimation proto = Util.R.Get<exSpriteAnimation>(m_lib, "m_spriteStamp");
            if (proto == null) return;
            // Walks category numbers upward from FirstMod until CategoryOf returns null;
            // categories already stamped, without stamp art or without a sheet are skipped.
            for (int digit = VaultGrid.FirstMod; VaultGrid.CategoryOf(digit) != null; digit++)
            {
                VaultCategory cat = VaultGrid.CategoryOf(digit);
                if (m_stamps.ContainsKey(cat) || string.IsNullOrEmpty(cat.stamp)) continue;
                Art.SpriteSheet sheet = Art.SpriteSheets.Get(cat.stamp);
                if (sheet == null) continue;
                exSprite s = Branding.MakeSprite("Stamp" + cat.label, proto.transform.parent,
                    sheet, proto.transform.localPosition);
                s.gameObject.SetActive(false);
                m_stamps[cat] = s;
            }
        }

        // Builds the grid of the selected mod category.
        private void MsgCategoryMod()
        {
            VaultCategory cat = VaultGrid.SelectedCategory(m_lib);
            if (cat == null) return;
            // A failure is logged under the category's label.
            try { VaultGrid.Build(m_lib, VaultGrid.NumberOf(cat)); }
            catch (Exception e) { FurtherCore.Log.LogError("Vault " + cat.label + ": " + e); }
        }

        internal void OnUpdateCategory(bool showStamp)
        {
            VaultCategory cat = VaultGrid.SelectedCategory(m_lib);
            GUIText summary = Util.R.Get<GUIText>(m_lib, "m_textCategorySummary");
            // Only mod categories with a summary delegate get one. Example: 3 of 8 entries found
            // calls summary(3, 8).
            if (cat != null && summary != null && cat.summary != null)
            {
                List<SystemLibrary.LibraryEntry> list = LibraryEntries.EntriesOf(cat);
                int found = 0;
                foreach (SystemLibrary.LibraryEntry e in list)
                    // a secret counts as found by its own rule, not the entry's
                    if (cat.secrets ? Secrets.IsFound(LibraryEntries.SecretOf(e)) : e.IsFound(string.Empty)) found++;
                summary.gameObject.SetActive(true);
                summary.SetText(cat.summary(found, list.Count));
            }
            // of our stamps only the selected one shows
            exSprite shown = cat != null && showStamp ? (m_stamps.TryGetValue(cat, out exSprite s) ? s : null) : null;
            foreach (KeyValuePair<VaultCategory, exSprite> kv in m_stamps)
                if (kv.Value != null && kv.Value.gameObject.activeSelf != (kv.Value == shown))
                    kv.Value.gameObject.SetActive(kv.Value == shown);
            // A newly shown stamp restarts the pop.
            if (shown != null && shown != m_shownStamp) m_popT = 0f;
            m_shownStamp = shown;
        }

        private void Update()
        {
            if (m_popT < 1f)
            {
                // Over 0.15 s the stamp shrinks from 1.25 to 1; halfway, at m_popT 0.5, its scale
                // is 1.125.
                m_popT = Mathf.Min(1f, m_popT + Time.unscaledDeltaTime / 0.15f);
                float length = Mathf.Lerp(1.25f, 1f, m_popT);
                if (m_shownStamp != null && m_shownStamp.gameObject.activeSelf)
                    m_shownStamp.scale = new Vector2(length, length);
            }
            if (m_states == null || m_states.GetStateName() != "Monster") return;
            int rows = 0;
            float wheel = Input.GetAxis("Mouse ScrollWheel");
            // Wheel up scrolls one row back and wheel down one row on; the page keys override the
            // wheel, PageUp winning if both are pressed.
            if (wheel > 0.01f) rows = -1;
            else if (wheel < -0.01f) rows = 1;
            if (Input.GetKeyDown(KeyCode.PageDown)) rows = 3;
            if (Input.GetKeyDown(KeyCode.PageUp)) rows = -3;
            if (rows != 0) Scroll(rows);
        }

        // Scrolls the Monster page's grid by whole rows, keeping the selection
        // in the same column and within the visible rows.
        private void Scroll(int rows)
        {
            try
            {
                MenuTextMenu menu = Util.R.Get<MenuTextMenu>(m_lib, "m_menuItemsMonster");
                if (menu == null || !menu.gameObject.activeInHierarchy) return;
                List<MenuTextMenuItem> items = Util.R.Get<List<MenuTextMenuItem>>(menu, "m_items");
                int cols = Mathf.Max(1, Util.R.Get<int>(menu, "m_columns"));
                int max = Util.R.Get<int>(menu, "m_maxItems");
                if (items == null || items.Count == 0 || max <= 0) return;
                // rowsTotal is the last row's index and perPage the visible rows; scroll is
                // clamped to 0 through rowsTotal minus max. When more than two rows show, the
                // selection is kept off the first and last visible rows. Example: 26 items in 5
                // columns give rowsTotal 5; with max 3, scrolling one row down from offset 0 gives
                // scroll 1, and selection 7 (row 1, column 2) is pushed to row 2, target 12.
                int rowsTotal = (items.Count - 1) / cols;
                int perPage = max + 1;
                int offset = Util.R.Get<int>(menu, "m_scrollOffset");
                int scroll = Mathf.Clamp(offset + rows, 0, Mathf.Max(0, rowsTotal - max));
                int selId = Mathf.Max(0, menu.GetSelectedId());
                int col = selId % cols;
                int band = scroll + (perPage > 2 ? 1 : 0);
                int curRow = Mathf.Clamp(selId / cols + (scroll - offset), band, scroll + perPage - (perPage > 2 ? 2 : 1));
                // Nothing changed, so nothing is moved or reselected.
                if (scroll == offset && selId / cols == curRow) return;
                Util.R.Set(menu, "m_scrollOffset", scroll);
                // UpdateItemPositions is private; its MethodInfo is looked up once and cached.
                if (s_updatePositions == null)
                    s_updatePositions = AccessTools.Method(typeof(MenuTextMenu), "UpdateItemPositions");
                s_updatePositions.Invoke(menu, null);
                // Min keeps the target on the last item when the bottom row is short.
                int target = Mathf.Min(items.Count - 1, curRow * cols + col);
                menu.SetSelectedItem(target);
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Vault scroll: " + e.Message); }
        }
    }
}
