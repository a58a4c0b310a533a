/*
 * Adds a ghost button row to each player's Controls page and drives its rebinding. GhostJoinRow
 * lives on the MenuJoinOptions object, inserts the row's item data before the back entry, handles
 * the row's message and keeps the row text current. Choosing the row sets m_pending and switches
 * to the InputBinding state. The OnEnterState prefix then sees the flag, skips the page's own
 * binding setup and starts the ghost bind listener, whose callback returns to Controls. The other
 * patches refresh the row after the page redraws its text, resets or finishes a redefine, and
 * reset the ghost binding together with the page's own reset.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.UI;
using CrawlFurther.Util;

namespace CrawlFurther.Ghosts
{
    // A "Ghost:<button>" row on each player's Controls page. Pressing it switches to the
    // input binding state, where the ghost bind listener takes over.
    public class GhostJoinRow : MonoBehaviour
    {
        /// <summary>
        /// Same name as the MsgGhostButton method below; Ensure and Index also use it to find the
        /// row's item in the data list.
        /// </summary>
        public const string Msg = "MsgGhostButton";
        /// <summary>
        /// Room in PauseTips.Width units, shared by RowText and Fit.
        /// </summary>
        public const int RowWidth = 44;

        private MenuJoinOptions m_join;

        // The row is in the common list for every player, so the own-controller check has to
        // happen on the state change, not in the message.
        internal bool m_pending;

        /// <summary>
        /// Repeated calls reuse the component and, through the Exists check, never add a second
        /// row.
        /// </summary>
        public static GhostJoinRow Ensure(MenuJoinOptions j)
        {
            var row = j.GetComponent<GhostJoinRow>() ?? j.gameObject.AddComponent<GhostJoinRow>();
            row.m_join = j;
            var menu = row.Menu;
            if (menu == null || menu.m_itemsData.Exists(d => d != null && d.m_message == Msg)) return row;

            // The starting text is replaced by Refresh once the page's text is updated.
            var data = new MenuTextMenuItemData { m_text = "Ghost:C", m_enabled = true, m_visible = true, m_message = Msg };
            // The row goes just above the back entry, or at the end when there is no back entry.
            int at = menu.m_itemsData.FindIndex(d => d != null && d.m_message == "MsgControlsBack");
            if (at < 0) at = menu.m_itemsData.Count;

            // On a page that is already built, a data entry alone would never become an item, so
            // InsertItem makes it now and its scale is set to one.
            if (R.Get<bool>(menu, "m_initialised"))
            {
                // Built already, so the item has to be made here and its scale reset.
                FurtherCore.Log.LogWarning("Ghost button: the Controls page was already built, inserting the row late");
                menu.m_itemsData.Insert(at, data);
                var made = menu.InsertItem(at, data);
                if (made != null) made.transform.localScale = Vector3.one;
            }
            else menu.m_itemsData.Insert(at, data);
            return row;
        }

        private MenuTextMenu Menu
        {
            get { return m_join != null ? R.Get<MenuTextMenu>(m_join, "m_menuControls") : null; }
        }

        private MenuStateMachine States
        {
            get { return m_join != null ? R.Get<MenuStateMachine>(m_join, "m_states") : null; }
        }

        private int Index
        {
            // -1 when there is no menu or no row; every caller checks for this before using the
            // index.
            get { var m = Menu; return m != null ? m.m_itemsData.FindIndex(d => d != null && d.m_message == Msg) : -1; }
        }

        private PlayerData Player()
        {
            // Any exception from the player lookup becomes null, which Cid turns into -1.
            try { return m_join != null ? SystemPlayers.GetPlayer(R.Get<int>(m_join, "m_playerId")) : null; }
            catch { return null; }
        }

        private int Cid()
        {
            var p = Player();
            // -1 for a missing or inactive player.
            return p != null && p.IsActive ? (int)p.ControllerId : -1;
        }

        private static bool Settable(int cid)
        {
            // Keyboards can always be set; pads only when CompatOnline does not report them as
            // remote. Anything else hides the row and refuses to bind.
            return GhostControls.IsKeyboard(cid) || (GhostControls.IsPad(cid) && !Compat.CompatOnline.IsRemotePad(cid));
        }

        private void MsgGhostButton()
        {
            var st = States;
            // For a controller that can't be set, the press does nothing and the page stays where
            // it is.
            if (st == null || !Settable(Cid())) return;
            m_pending = true;
            // The flag must be set before SetState, because the OnEnterState prefix that reads it
            // runs during the state change.
            st.SetState("InputBinding");
        }

        // Starts the ghost bind listener for the player's controller and goes back to the
        // Controls page when it is done.
        internal void Listen()
        {
            int cid = Cid();
            var st = States;
            var bind = GhostBindListener.For(R.Get<MenuInputBinding>(m_join, "m_menuInputBinding"));
            if (bind == null || st == null || !Settable(cid))
            {
                // With nothing to listen with, the page goes straight back to Controls so it is
                // not left in the binding state with no listener.
                if (st != null) st.SetState("Controls");
                return;
            }
            // The moved flag is cleared before listening, so the row shows "Ghost now:" only for a
            // change made in this listen.
            GhostControls.ClearMoved(cid);
            // The callback runs the same way whether ok is true or false: back to Controls, then a
            // refresh of the row.
            bind.Begin(cid, null, false, delegate(bool ok) { if (st != null) st.SetState("Controls"); Refresh(); });
        }

        public void Refresh()
        {
            var menu = Menu;
            int i = Index;
            if (menu == null || i < 0) return;
            int cid = Cid();
            bool settable = Settable(cid);
            // Visibility is set on every refresh, so the row shows up or hides as the player's
            // controller changes.
            menu.SetItemVisible(i, settable);
            if (!settable) return;
            // Remembers whose moved flag OnDisable has to clear.
            m_shownCid = cid;
            string row = RowText(cid);
            menu.SetItemString(i, row);

            var items = R.Get<List<MenuTextMenuItem>>(menu, "m_itemsAll");
            // The item is taken from m_itemsAll at the same index as the data entry, so the two
            // lists are taken to line up.
            if (items != null && i < items.Count) Fit(items[i], row, RowWidth);
        }

        // 'Ghost now:' after a change when it fits, 'Ghost:' otherwise.
        public static string RowText(int cid)
        {
            string n = GhostControls.NameOf(cid);
            string now = "Ghost now:" + n;
            // Example: after a change, a "Ghost now:" text measuring 40 fits the 44 room and is
            // used; one measuring 50 falls back to "Ghost:" even though the button moved.
            return GhostControls.Moved(cid) && PauseTips.Width(now, false) <= RowWidth
                ? now : "Ghost:" + n;
        }

        // Scale the line down to the room there is, instead of two rows.
        public static void Fit(MenuTextMenuItem item, string text, int room)
        {
            if (item == null) return;
            int need = PauseTips.Width(text, false);
            // Example: a need of 55 in a room of 44 gives 0.8; a need of 100 would give 0.44 but
            // is held at the 0.6 floor; anything that fits keeps 1.
            float scale = need > room ? Mathf.Max(0.6f, (float)room / need) : 1f;
            R.Set(item, "m_textSize", scale);
            // Both the normal and the selected size are set, so selecting the row doesn't bring
            // back the full size.
            R.Set(item, "m_textSizeSelected", scale);
            var tm = R.Get<GUIText>(item, "m_textComponent");
            if (tm != null) tm.SetFontScale(scale);
        }

        // Straight back to the page with the row selected.
        internal void ShowMoved()
        {
            var st = States;
            var menu = Menu;
            if (st == null || menu == null) return;
            st.SetState("Controls");
            Refresh();
            // m_items is the list SetSelectedItem counts in, while Index counts in the full list.
            // IndexOf converts one to the other, and when the row is not in m_items the selection
            // is left alone.
            var shown = R.Get<List<MenuTextMenuItem>>(menu, "m_items");
            var all = R.Get<List<MenuTextMenuItem>>(menu, "m_itemsAll");
            int i = Index;
            if (shown != null && all != null && i >= 0 && i < all.Count)
            {
                int si = shown.IndexOf(all[i]);
                if (si >= 0) menu.SetSelectedItem(si);
            }
        }

        private void OnDisable()
        {
            // Leaving the page drops a pending press and the last shown controller's moved flag,
            // so neither carries over to the next visit.
            m_pending = false;
            if (m_shownCid >= 0) GhostControls.ClearMoved(m_shownCid);
        }

        /// <summary>
        /// -1 until Refresh has shown the row for some controller.
        /// </summary>
        private int m_shownCid = -1;
    }

    // The row has to exist before the page is built.
    [HarmonyPatch(typeof(MenuJoinOptions), "OnEnable")]
    internal static class Patch_GhostJoinRowAdd
    {
        /// <summary>
        /// Runs before the original OnEnable, so the row's data is in place before the page builds
        /// its items.
        /// </summary>
        private static void Prefix(MenuJoinOptions __instance)
        {
            try { GhostJoinRow.Ensure(__instance); }
            catch (Exception e) { FurtherCore.Log.LogWarning("Ghost button row (join): " + e.Message); }
        }
    }

    [HarmonyPatch(typeof(MenuJoinOptions), "OnEnterState")]
    internal static class Patch_GhostJoinListen
    {
        /// <summary>
        /// Returns false, skipping the original, only when entering InputBinding with the ghost row
        /// pending; every other path, an exception included, lets the original run.
        /// </summary>
        private static bool Prefix(MenuJoinOptions __instance)
        {
            try
            {
                var row = __instance.GetComponent<GhostJoinRow>();
                var states = R.Get<MenuStateMachine>(__instance, "m_states");
                if (row == null || states == null) return true;
                bool binding = states.GetStateName() == "InputBinding";
                if (binding && row.m_pending)
                {
                    row.m_pending = false;
                    row.Listen();
                    return false;
                }
                // Any other state entry drops the flag, so a stale press can't take over a later
                // binding started by the page itself.
                row.m_pending = false;
                // For the page's own binding, Watch is called before the original sets it up.
                if (binding) GhostControls.Watch();
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Ghost button listen (join): " + e.Message); }
            return true;
        }
    }

    [HarmonyPatch(typeof(MenuJoinOptions), "UpdateItemTextControls")]
    internal static class Patch_GhostJoinRowText
    {
        private static void Postfix(MenuJoinOptions __instance)
        {
            try
            {
                var row = __instance.GetComponent<GhostJoinRow>();
                if (row != null) row.Refresh();
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Ghost button row text (join): " + e.Message); }
        }
    }

    [HarmonyPatch(typeof(MenuJoinOptions), "MsgControlsReset")]
    internal static class Patch_GhostJoinReset
    {
        /// <summary>
        /// Watch runs before the original reset, and any exception here is swallowed.
        /// </summary>
        private static void Prefix() { try { GhostControls.Watch(); } catch { } }

        private static void Postfix(MenuJoinOptions __instance)
        {
            try
            {
                // The ghost reset uses the page player's controller id; Changed and the refresh
                // run even when the player lookup returns null.
                var p = SystemPlayers.GetPlayer(R.Get<int>(__instance, "m_playerId"));
                if (p != null) GhostControls.Reset((int)p.ControllerId);
                GhostControls.Changed();
                var row = __instance.GetComponent<GhostJoinRow>();
                if (row != null) row.Refresh();
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Ghost button reset (join): " + e.Message); }
        }
    }

    // Back from a redefine that was opened from this page.
    [HarmonyPatch(typeof(MenuJoinOptions), "OnControlsRedefineComplete")]
    internal static class Patch_GhostJoinAfterRedefine
    {
        private static void Postfix(MenuJoinOptions __instance)
        {
            try
            {
                // Changed runs before the checks below, so it happens even when the row or the
                // player is missing.
                GhostControls.Changed();
                var row = __instance.GetComponent<GhostJoinRow>();
                var states = R.Get<MenuStateMachine>(__instance, "m_states");
                var player = SystemPlayers.GetPlayer(R.Get<int>(__instance, "m_playerId"));
                if (row == null || states == null || player == null) return;
                // Only when the button moved and the page is still in Options does ShowMoved
                // switch to Controls with the row selected; otherwise the row text is just
                // refreshed.
                if (GhostControls.Moved((int)player.ControllerId) && states.GetStateName() == "Options")
                    row.ShowMoved();
                else row.Refresh();
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Ghost button after redefine (join): " + e.Message); }
        }
    }
}
