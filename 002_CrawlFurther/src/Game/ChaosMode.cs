/*
 * Tracks whether the current game runs in chaos mode and adds the main menu entry that turns it
 * on. ChaosMode holds two flags, one set by picks on the main menu and one for a continued game;
 * Active combines them with the game's tutorial, challenge and attract checks. ChaosMenuEntry,
 * attached to the main menu, inserts a Chaos item right under Play once the menu is initialised.
 * Its message marks chaos as picked and then calls the menu's own MsgStart. The MsgStart prefix
 * turns the menu flag off for every Play pick that did not come through the entry.
 */
using System;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.UI;
using CrawlFurther.Util;

namespace CrawlFurther.Game
{
    // Chaos mode. It is on for a game started from the main menu's "Chaos" entry and for a
    // continued game that had it.
    public static class ChaosMode
    {
        public static bool Enabled = true;   // MOD FEATURE: "Chaos"

        private static bool s_fromMenu;
        private static bool s_fromContinue;

        public static bool Active
        {
            get
            {
                // With both flags off, the game systems are not queried at all.
                if (!Enabled || (!s_fromMenu && !s_fromContinue)) return false;
                try
                {
                    // Not in the tutorial, challenge or attract mode.
                    if (SystemGame.GetIsTutorialMatch() || SystemTutorial.GetActive()) return false;
                    if (SystemMenu.GetChallengeMode() || SystemMenu.GetAttractMode()) return false;
                }
                catch { return false; }
                return true;
            }
        }

        // Whether chaos was picked on the main menu.
        public static bool FromMenu { get { return s_fromMenu; } }

        internal static void OnContinue()
        {
            // An early return means a second continue neither changes anything nor logs again.
            if (!Enabled || s_fromContinue) return;
            s_fromContinue = true;
            FurtherCore.Log.LogInfo("Chaos: on (the game was continued)");
        }

        internal static void OnGameStart()
        {
            // Only the continue flag is cleared; a pick made on the main menu survives the game
            // start.
            s_fromContinue = false;
        }

        internal static void SetForThisGame(bool on)
        {
            // True sets only the continue flag; false clears both flags.
            s_fromContinue = on;
            if (!on) s_fromMenu = false;
        }

        // Every pick of Play or Chaos on the main menu.
        internal static void PickedPlay(bool chaos)
        {
            // Logs only when the pick changes the flag.
            if (s_fromMenu != chaos)
                FurtherCore.Log.LogInfo("Chaos: " + (chaos ? "on" : "off") + " from the main menu");
            s_fromMenu = chaos;
        }
    }

    // Chaos as an entry of its own on the main menu, under Play. Picking it runs Play.
    public class ChaosMenuEntry : MonoBehaviour
    {
        public const string Message = "MsgCrawlModChaos";

        private MenuTextMenu m_menu;
        private MenuMain m_main;
        private bool m_waiting;
        private bool m_added;

        internal static void Attach(MenuMain main)
        {
            // Nothing is added while chaos is disabled or the main menu has no m_menuMain.
            if (main == null || !ChaosMode.Enabled) return;
            var menu = R.Get<MenuTextMenu>(main, "m_menuMain");
            if (menu == null) return;
            var entry = main.GetComponent<ChaosMenuEntry>() ?? main.gameObject.AddComponent<ChaosMenuEntry>();
            entry.m_main = main;
            entry.Bind(menu);
        }

        private void Bind(MenuTextMenu menu)
        {
            // A different menu instance resets both flags, so a rebuilt menu gets an entry of its
            // own.
            if (m_menu != menu) { m_menu = menu; m_added = false; m_waiting = false; }
            if (m_added) return;
            if (!R.Get<bool>(menu, "m_initialised"))
            {
                // m_waiting makes sure only one init callback is registered per menu.
                if (!m_waiting) { m_waiting = true; menu.RegisterInitCallback(OnMenuInitialised); }
                return;
            }
            var all = R.Get<System.Collections.Generic.List<MenuTextMenuItem>>(menu, "m_itemsAll");
            if (all == null) return;
            int play = -1;
            for (int i = 0; i < all.Count; i++)
            {
                string msg = all[i] != null ? R.Get<string>(all[i], "m_message") : null;
                // An entry that already exists just marks the work done.
                if (msg == Message) { m_added = true; return; }
                // The first item with MsgStart is taken as Play.
                if (msg == "MsgStart" && play < 0) play = i;
            }
            if (play < 0) { FurtherCore.Log.LogWarning("Chaos: the main menu has no Play entry"); return; }
            MenuTextMenuItemData playData = null;
            foreach (var d in menu.m_itemsData) if (d != null && d.m_message == "MsgStart") { playData = d; break; }
            // Example: "PLAY" equals its upper case and gives "CHAOS"; "Play" gives "Chaos", as
            // does a missing or empty Play text.
            string label = playData != null && !string.IsNullOrEmpty(playData.m_text)
                && playData.m_text == playData.m_text.ToUpperInvariant() ? "CHAOS" : "Chaos";
            // The prefab and platforms are copied from Play, so the new entry is built like it.
            var data = new MenuTextMenuItemData
            {
                m_text = label, m_enabled = true, m_visible = true, m_message = Message,
                m_prefabMenuItem = playData != null ? playData.m_prefabMenuItem : null,
                m_platforms = playData != null ? playData.m_platforms : (ePlatform)(-1)
            };
            // Inserted directly below Play; when InsertItem returns null, m_added stays false and
            // a later Bind tries again.
            if (menu.InsertItem(play + 1, data) != null)
            {
                m_added = true;
                FurtherCore.Log.LogInfo("Chaos: main menu entry added under Play");
            }
        }

        private void OnMenuInitialised()
        {
            m_waiting = false;
            // Binds again with the stored menu, now that it reports itself initialised.
            try { Bind(m_menu); }
            catch (Exception e) { FurtherCore.Log.LogError("Chaos menu entry failed: " + e.Message); }
        }

        private void MsgCrawlModChaos()
        {
            if (m_main == null) m_main = GetComponent<MenuMain>();
            if (m_main == null) return;
            // The flag is set before MsgStart is invoked because Patch_ChaosPlay's prefix runs
            // inside that call and would otherwise undo PickedPlay(true); finally clears it even
            // when the call throws.
            s_fromEntry = true;
            try
            {
                ChaosMode.PickedPlay(true);
                AccessTools.Method(typeof(MenuMain), "MsgStart").Invoke(m_main, null);
            }
            catch (Exception e) { FurtherCore.Log.LogError("Chaos: starting failed: " + e); }
            finally { s_fromEntry = false; }
        }

        /// <summary>
        /// Static, so it is shared by every entry instance and read by Patch_ChaosPlay.
        /// </summary>
        internal static bool s_fromEntry;
    }

    // New menu instances mean a new entry; the old one left with the old menu.
    [HarmonyPatch(typeof(MenuMain), "Start")]
    internal static class Patch_ChaosMenuEntry
    {
        /// <summary>
        /// Runs after each Start, so every new MenuMain instance gets its own entry.
        /// </summary>
        private static void Postfix(MenuMain __instance)
        {
            try { ChaosMenuEntry.Attach(__instance); }
            catch (Exception e) { FurtherCore.Log.LogWarning("Chaos menu entry: " + e.Message); }
        }
    }

    [HarmonyPatch(typeof(MenuMain), "MsgStart")]
    internal static class Patch_ChaosPlay
    {
        private static void Prefix()
        {
            // Any Play pick made outside the Chaos entry turns the menu flag off.
            if (!ChaosMenuEntry.s_fromEntry) ChaosMode.PickedPlay(false);
        }
    }
}
