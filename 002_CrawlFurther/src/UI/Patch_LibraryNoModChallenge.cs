/*
 * Runs before MenuLibrary.StartChallenge, maps the monster menu's selected id to a library entry
 * and cancels the original call only for modded entries.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;

namespace CrawlFurther.UI
{
    /// <summary>
    /// Blocks the Library "challenge" button for monster entries that have a
    /// custom mod entry; every other selection falls through to vanilla.
    /// </summary>
    [HarmonyPatch(typeof(MenuLibrary), "StartChallenge")]
    internal static class Patch_LibraryNoModChallenge
    {
        /// <summary>
        /// Harmony injects the private m_menuItemsMonster field here; returning false skips
        /// StartChallenge.
        /// </summary>
        private static bool Prefix(MenuTextMenu ___m_menuItemsMonster)
        {
            try
            {
                List<SystemLibrary.LibraryEntryMonster> monsters = SystemLibrary.GetMonsters();
                // A null menu gives -1, which fails the range check below.
                int selectedId = (___m_menuItemsMonster != null)
                    ? ___m_menuItemsMonster.GetSelectedId()
                    : -1;
                if (monsters != null && selectedId >= 0 && selectedId < monsters.Count
                    && LibraryEntries.IsMod(monsters[selectedId]))
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Library challenge guard: " + e.Message);
            }
            // Also reached after a caught exception, so errors never block the challenge.
            return true;
        }
    }
}
