/*
 * Harmony patches that fit mod entries into the game's library and its vault menu beside the
 * vanilla ones. The catalogue patches fill the library after a save loads, replace the completion
 * ratio while mod entries exist, and record summoned mod monsters as found for the player who
 * summoned them. The vault patches register entries and refresh challenges as the menu opens, keep
 * a per-cell record of entries without a challenge that blocks their actions, and redraw the
 * detail page, the category summary and overlong rows. Each patch catches and logs its own
 * exceptions, so a failure is written to the log instead of escaping into the game's method. The
 * main menu patch starts the music and, when the dressing toggle is on, attaches MenuRefresh.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using CrawlFurther.Art;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.UI
{
    // =============================== catalogue ==============================

    // ---- catalogue: fill the library once a save has loaded ----
    [HarmonyPatch(typeof(SystemLibrary), "Sync")]
    internal static class Patch_LibrarySync
    {
        /// <summary>
        /// Runs after vanilla Sync, and only while file.GetLoading() is true, so a Sync with no
        /// save helper or outside loading leaves the library alone.
        /// </summary>
        private static void Postfix(SystemLibrary __instance, SaveHelper file)
        {
            if (file == null || !file.GetLoading()) return;
            try { LibraryEntries.OnLoaded(__instance, file); }
            catch (Exception e) { FurtherCore.Log.LogError(
                "Library load hook: " + e); }
        }
    }

    // Vanilla's percent counts against the full database, mod entries
    // included. Where mod entries exist, ours counts against the vanilla
    // roster instead.
    [HarmonyPatch(typeof(SystemLibrary), "UpdateCompletionRatio")]
    internal static class Patch_LibraryCompletion
    {
        /// <summary>
        /// Returning true lets vanilla UpdateCompletionRatio run. With mod entries present, the
        /// return value of UpdateCompletionVanillaOnly decides whether it still runs, and an
        /// exception falls back to running it.
        /// </summary>
        private static bool Prefix(SystemLibrary __instance, string userUid)
        {
            if (!LibraryEntries.HasModEntries) return true;
            try { return LibraryEntries.UpdateCompletionVanillaOnly(
                __instance, userUid); }
            catch (Exception e) { FurtherCore.Log.LogError(
                "Library completion: " + e); return true; }
        }
    }

    // ---- summoned monsters count as found ----
    // A summoned mod monster is marked found for the player that spawned it.
    [HarmonyPatch(typeof(Player), "InitAsAI")]
    internal static class Patch_LibrarySummonFound
    {
        /// <summary>
        /// The spawner is the object that created this AI player. A null spawner means nothing
        /// summoned it, so the entry lookup is skipped.
        /// </summary>
        private static void Postfix(Player __instance, GameObject spawner)
        {
            if (spawner == null || __instance == null
                || !LibraryEntries.HasModEntries) return;
            try
            {
                // Non-mod entries, and mod entries whose prefab IsSummoned rejects, are left to
                // vanilla.
                SystemLibrary.LibraryEntry e = SystemLibrary.GetLibraryEntry(
                    __instance.gameObject, null);
                if (e == null || !LibraryEntries.IsMod(e)
                    || !LibraryEntries.IsSummoned(e.m_prefab)) return;
                // The found mark goes into the spawner's player data. A spawner without a Player
                // component records nothing.
                Player p = spawner.GetComponent<Player>();
                PlayerData data = p != null ? p.GetPlayerData() : null;
                if (data != null) SystemLibrary.OnEntryFound(
                    data, __instance.gameObject, null);
            }
            catch (Exception e) { FurtherCore.Log.LogWarning(
                "Library summon find: " + e.Message); }
        }
    }

    // =================================== vault ===================================

    // ---- late registration, challenge refresh ----
    [HarmonyPatch(typeof(MenuLibrary), "OnEnable")]
    internal static class Patch_LibraryMenuEnable
    {
        /// <summary>
        /// Being a prefix, this registers entries and refreshes challenges before vanilla OnEnable
        /// runs. Registration comes first so the refresh also covers late entries.
        /// </summary>
        private static void Prefix()
        {
            try { LibraryEntries.EnsureRegistered(); LibraryEntries.RefreshChallenges(); }
            catch (Exception e) { FurtherCore.Log.LogError(
                "Library late register: " + e); }
        }
    }

    // The vault's Challenge button: for a selected entry without a
    // challenge, vanilla's start is skipped.
    [HarmonyPatch(typeof(MenuLibrary), "StartChallenge")]
    internal static class Patch_LibraryChallengeStart
    {
        /// <summary>
        /// The monster menu's selected id indexes GetMonsters(). Only an in-range selection whose
        /// entry has no challenge returns false and skips vanilla; a missing menu (id -1) or an
        /// out-of-range id, such as 3 with two monsters, lets vanilla start.
        /// </summary>
        private static bool Prefix(MenuTextMenu ___m_menuItemsMonster)
        {
            try
            {
                List<SystemLibrary.LibraryEntryMonster> monsters
                    = SystemLibrary.GetMonsters();
                int selected = ___m_menuItemsMonster != null
                    ? ___m_menuItemsMonster.GetSelectedId() : -1;
                if (monsters != null && selected >= 0
                    && selected < monsters.Count
                    && LibraryEntries.NoChallenge(monsters[selected]))
                    return false;
            }
            catch (Exception e)
            { FurtherCore.Log.LogWarning("Library challenge guard: "
                + e.Message); }
            return true;
        }
    }

    // The cell remembers whether its entry has no challenge, and found mod
    // entries get a gem.
    [HarmonyPatch(typeof(MenuItemLibraryMonster), "SetMonster",
        new Type[] { typeof(Player), typeof(SystemLibrary.LibraryEntryMonster) })]
    internal static class Patch_LibraryCellSet
    {
        // Keyed by each cell's Unity instance id. The SetMonster postfix fills it and the OnAction
        // prefix reads it, so a cell given a new entry that has a challenge is removed again.
        internal static readonly HashSet<int> NoChallengeCells
            = new HashSet<int>();

        private static void Postfix(
            MenuItemLibraryMonster __instance,
            SystemLibrary.LibraryEntryMonster libraryEntry)
        {
            if (__instance == null) return;
            int id = __instance.GetInstanceID();
            // The set is updated outside the try, so a failure while drawing the gem cannot leave
            // the cell's challenge state stale.
            if (LibraryEntries.NoChallenge(libraryEntry))
                NoChallengeCells.Add(id);
            else
                NoChallengeCells.Remove(id);
            // A gem is asked for only when the entry is a mod entry found for the "" user; every
            // other entry passes false.
            try { VaultGrid.CellGem(__instance,
                LibraryEntries.IsMod(libraryEntry)
                    && libraryEntry.IsFound(""), true); }
            catch (Exception e) { FurtherCore.Log.LogWarning(
                "Vault gem: " + e.Message); }
        }
    }

    // A cell whose entry has no challenge ignores its action.
    [HarmonyPatch(typeof(MenuItemLibraryMonster), "OnAction")]
    internal static class Patch_LibraryCellAction
    {
        private static bool Prefix(MenuItemLibraryMonster __instance)
        {
            // A recorded cell returns false, which skips vanilla OnAction; a null instance lets
            // vanilla run.
            return __instance == null || !Patch_LibraryCellSet
                .NoChallengeCells.Contains(__instance.GetInstanceID());
        }
    }

    // ---- detail panel: dressing, and the challenge status for ours ----
    [HarmonyPatch(typeof(MenuLibrary), "UpdateItem")]
    internal static class Patch_LibraryItemText
    {
        /// <summary>
        /// Reflection handle for MenuLibrary's m_category, looked up on first use and then reused.
        /// </summary>
        private static FieldInfo s_category;

        /// <summary>
        /// Captures the selection before UpdateItem runs, so the postfix can tell whether it
        /// changed.
        /// </summary>
        private static void Prefix(int ___m_selectedItem, out int __state)
        {
            __state = ___m_selectedItem;
        }

        private static void Postfix(
            MenuLibrary __instance, int __state, int ___m_selectedItem,
            TextMesh ___m_textButtonA,
            GUIText ___m_textDescriptionMonster,
            GUIText ___m_textDescriptionMonsterPassed)
        {
            // A negative selection means nothing is selected.
            if (!LibraryEntries.HasModEntries || ___m_selectedItem < 0) return;
            try
            {
                if (s_category == null) s_category = AccessTools.Field(
                    typeof(MenuLibrary), "m_category");
                // Only the monster category is handled; the other categories keep vanilla's page.
                if (Convert.ToInt32(s_category.GetValue(__instance)) != VaultGrid.Monsters)
                    return;
                List<SystemLibrary.LibraryEntryMonster> monsters
                    = SystemLibrary.GetMonsters();
                if (___m_selectedItem >= monsters.Count) return;
                SystemLibrary.LibraryEntryMonster entry
                    = monsters[___m_selectedItem];
                if (!LibraryEntries.IsMod(entry)) return;

                bool challenged = LibraryEntries.HasChallenge(entry);
                // Without a challenge, the A button is hidden.
                if (!challenged && ___m_textButtonA != null
                    && ___m_textButtonA.gameObject.activeSelf)
                    ___m_textButtonA.gameObject.SetActive(false);

                // The A button check above runs on every call; the page below is rebuilt only when
                // the selection changed during this UpdateItem.
                if (__state == ___m_selectedItem) return;
                if (___m_textDescriptionMonsterPassed != null)
                    ___m_textDescriptionMonsterPassed.gameObject
                        .SetActive(false);
                if (___m_textDescriptionMonster != null)
                    ___m_textDescriptionMonster.gameObject
                        .SetActive(false);

                // A description that begins with the entry's name and a newline loses that first
                // line, so the name is not shown twice. Example: name "Imp", description "Imp\nA
                // small devil" becomes "A small devil".
                string desc = entry.m_description ?? "";
                if (!string.IsNullOrEmpty(entry.m_name)
                    && desc.StartsWith(entry.m_name + "\n",
                        StringComparison.Ordinal))
                    desc = desc.Substring(entry.m_name.Length + 1);
                // Both vanilla description texts are hidden above, and this page takes their
                // place. It shows the name, the trimmed description, and either the entry's
                // challenge lines or the fixed no-challenge lines.
                VaultGrid.ShowChallengePage(__instance, entry.m_name, desc,
                    challenged
                        ? LibraryEntries.ChallengeLines(__instance, entry)
                        : LibraryEntries.NoChallengeLines());
            }
            catch (Exception e) { FurtherCore.Log.LogWarning(
                "Library item text: " + e.Message); }
        }
    }

    // The vault's monster category summary: passed mod challenges are added
    // to the vanilla challenge count.
    [HarmonyPatch(typeof(MenuLibrary), "UpdateCategory")]
    internal static class Patch_LibraryChallengeSummary
    {
        /// <summary>
        /// Reflection handle for MenuLibrary's m_selectedCategory, cached after first lookup.
        /// </summary>
        private static FieldInfo s_selected;

        private static void Prefix(MenuLibrary __instance,
            MenuTextMenu ___m_menuCategories, bool force, out bool __state)
        {
            // The redraw happens only on a change of selection (or when
            // forced), so that is checked before the selection is stored.
            __state = false;
            try
            {
                if (s_selected == null) s_selected = AccessTools.Field(
                    typeof(MenuLibrary), "m_selectedCategory");
                // A negative menu id is clamped to 0; without a menu the id is -1. The state is
                // true only for the monster category when forced or when it differs from the
                // stored selection, which is read before vanilla overwrites it.
                int selected = ___m_menuCategories != null
                    ? Mathf.Max(0, ___m_menuCategories.GetSelectedId()) : -1;
                __state = selected == VaultGrid.Monsters && (force || !Convert.ToInt32(
                    s_selected.GetValue(__instance)).Equals(selected));
            }
            catch (Exception e) { FurtherCore.Log.LogWarning(
                "Vault challenge summary: " + e.Message); }
        }

        private static void Postfix(MenuLibrary __instance, bool __state,
            GUIText ___m_textCategorySummary,
            string ___m_stringMonstersCategorySummary)
        {
            // The summary is redrawn only when the prefix flagged a redraw and the summary text is
            // active.
            if (!__state || !LibraryEntries.HasModEntries
                || ___m_textCategorySummary == null
                || !___m_textCategorySummary.gameObject.activeSelf) return;
            try
            {
                // Nothing is added when there is no SystemDebug instance or when its
                // hide-passed-feature flag is set.
                if (!Singleton<SystemDebug>.HasInstance()
                    || Singleton<SystemDebug>.Get
                        .m_challengeModeHidePassedFeature)
                    return;
                // With no passed mod challenges, vanilla's text stands.
                int bonus = LibraryEntries.ModChallengesPassed();
                if (bonus == 0) return;
                List<SystemLibrary.LibraryEntryMonster> monsters
                    = SystemLibrary.GetMonsters();
                int found = 0;
                foreach (SystemLibrary.LibraryEntryMonster e in monsters)
                    if (e != null && e.IsFound("")) found++;
                // The found count covers every entry in GetMonsters, mod ones included. The
                // percent is vanilla's challenge completion rounded, plus one per passed mod
                // challenge: 41.6 with 3 passed gives 42 + 3 = 45. They fill vanilla's summary
                // format as found, total and percent.
                int percent = Mathf.RoundToInt(
                    SystemLibrary.GetCompletionCountChallenges(""))
                    + bonus;
                ___m_textCategorySummary.SetText(string.Format(
                    ___m_stringMonstersCategorySummary ?? "",
                    found, monsters.Count, percent));
            }
            catch (Exception e) { FurtherCore.Log.LogWarning(
                "Vault challenge summary: " + e.Message); }
        }
    }

    // Mod rows longer than a vanilla row are clipped back to that width,
    // keeping their number in front.
    [HarmonyPatch(typeof(MenuLibrary), "SetCategory")]
    internal static class Patch_LibraryListWidth
    {
        /// <summary>
        /// Character width of a vanilla row.
        /// </summary>
        private const int VanillaRowChars = 25;

        private static void Postfix(MenuLibrary __instance,
            MenuTextMenu ___m_menuItems)
        {
            if (!LibraryEntries.HasModEntries || ___m_menuItems == null)
                return;
            try
            {
                // Reads the menu's private m_itemsAll list.
                List<MenuTextMenuItem> items = ___m_menuItems.Get
                    <List<MenuTextMenuItem>>("m_itemsAll");
                // Rows before 99 are left alone.
                for (int i = 99; i < items.Count; i++)
                {
                    if (items[i] == null) continue;
                    string text = items[i].GetText();
                    if (string.IsNullOrEmpty(text)
                        || text.Length <= VanillaRowChars) continue;
                    // The number is everything up to and including the first space, and the name
                    // is cut so the row fits 25 characters. Example: "102 " is 4 characters, so
                    // the name keeps at most 21.
                    int space = text.IndexOf(' ');
                    // Rows without a space are left unchanged.
                    if (space < 0) continue;
                    string number = text.Substring(0, space + 1);
                    string name = text.Substring(space + 1);
                    ___m_menuItems.SetItemString(i, number
                        + name.Truncate(VanillaRowChars - number.Length));
                }
            }
            catch (Exception e) { FurtherCore.Log.LogWarning(
                "Library list width: " + e.Message); }
        }
    }

    // =========================== music, menu refresh ======================

    [HarmonyPatch(typeof(MenuMain), "Start")]
    internal static class Patch_MenuRefresh
    {
        /// <summary>
        /// Music and dressing are in separate try blocks, so a music failure does not stop the menu
        /// refresh from attaching.
        /// </summary>
        private static void Postfix(MenuMain __instance)
        {
            // The music starts independent of the toggle.
            try { ModMusic.Begin(); }
            catch (Exception e) { FurtherCore.Log.LogError(
                "Music: " + e); }
            if (!UiSettings.MenuDressing) return;
            try { MenuRefresh.Attach(__instance); }
            catch (Exception e) { FurtherCore.Log.LogError(
                "Menu refresh: " + e); }
        }
    }
}
