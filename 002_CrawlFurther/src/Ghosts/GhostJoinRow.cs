/*
 * Adds a ghost button row to the join menu's controls page and keeps it in step with the player's
 * controller. Ensure inserts the row's item data once, and builds the visible item as well when
 * the page already exists. Choosing the row calls MsgGhostButton, which sets m_pending and
 * switches to "InputBinding". The OnEnterState patch sees the flag and calls Listen instead of the
 * game's binding. When listening ends, the page returns to "Controls" and Refresh rewrites the
 * row. ShowMoved reselects the row after a redefine, and OnDisable clears the pending flag and the
 * shown controller's moved mark.
 */
using System.Collections.Generic;
using CrawlFurther.Compat;
using CrawlFurther.UI;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Ghosts
{
    /// The ghost button row on the join menu's "Controls" page, placed before
    /// the page's back line. It shows the current ghost binding and, when
    /// selected, listens for a new one. It is visible only for keyboards and
    /// local pads.
    public class GhostJoinRow : MonoBehaviour
    {
        /// <summary>
        /// Serves both as the row's menu message and as the key for finding the row again in
        /// m_itemsData; it matches the MsgGhostButton method name.
        /// </summary>
        public const string Msg = "MsgGhostButton";
        /// <summary>
        /// Room in PauseTips.Width units: RowText drops the "now" wording and Fit shrinks the text
        /// past this width.
        /// </summary>
        public const int RowWidth = 44;

        MenuJoinOptions m_join;
        /// <summary>
        /// Set by MsgGhostButton, then read and cleared by the OnEnterState patch on the next state
        /// entry; it is also cleared on disable.
        /// </summary>
        internal bool m_pending;
        /// <summary>
        /// Controller last written by Refresh, -1 until then; OnDisable clears its moved mark.
        /// </summary>
        int m_shownCid = -1;

        public static GhostJoinRow Ensure(MenuJoinOptions join)
        {
            // Reuses the component if one is attached, but always rebinds m_join so later lookups
            // use this menu.
            var row = ((UnityEngine.Component)join).GetComponent<GhostJoinRow>()
                      ?? ((UnityEngine.Component)join).gameObject.AddComponent<GhostJoinRow>();
            row.m_join = join;
            var menu = row.Menu;
            // An item already carrying Msg means the row exists, so repeated OnEnable calls add no
            // duplicate.
            if (menu == null || menu.m_itemsData.Exists(d => d != null && d.m_message == Msg))
                return row;
            var data = new MenuTextMenuItemData
            {
                m_text = "Ghost:C",
                m_enabled = true,
                m_visible = true,
                m_message = Msg
            };
            int at = menu.m_itemsData.FindIndex(d => d != null && d.m_message == "MsgControlsBack");
            // Without a back line the row goes at the end.
            if (at < 0) at = menu.m_itemsData.Count;
            // Once the menu is built, new data alone would not show, so InsertItem also builds the
            // visible item at the same index.
            if (R.Get<bool>(menu, "m_initialised"))
            {
                FurtherCore.Log.LogWarning("Ghost button: the Controls page was already built, inserting the row late");
                menu.m_itemsData.Insert(at, data);
                var item = menu.InsertItem(at, data);
                if (item != null) item.transform.localScale = Vector3.one;
            }
            else menu.m_itemsData.Insert(at, data);
            return row;
        }

        MenuTextMenu Menu
        {
            get { return m_join != null ? R.Get<MenuTextMenu>(m_join, "m_menuControls") : null; }
        }

        MenuStateMachine States
        {
            get { return m_join != null ? R.Get<MenuStateMachine>(m_join, "m_states") : null; }
        }

        int Index
        {
            get
            {
                var menu = Menu;
                if (menu == null) return -1;
                // Looked up on each use, so an insertion ahead of the row cannot leave a stale
                // index; -1 when the menu or row is missing.
                return menu.m_itemsData.FindIndex(d => d != null && d.m_message == Msg);
            }
        }

        PlayerData Player()
        {
            try
            {
                // Any failure while reading the player id or fetching the player yields null.
                return m_join != null
                    ? SystemPlayers.GetPlayer(R.Get<int>(m_join, "m_playerId"))
                    : null;
            }
            catch { return null; }
        }

        int Cid()
        {
            var p = Player();
            // No player or an inactive one gives -1.
            if (p == null || !p.IsActive) return -1;
            return (int)p.ControllerId;
        }

        static bool Settable(int cid)
        {
            // && binds tighter than ||: a keyboard, or a pad that is not a remote pad.
            return GhostControls.IsKeyboard(cid)
                   || GhostControls.IsPad(cid) && !CompatOnline.IsRemotePad(cid);
        }

        void MsgGhostButton()
        {
            var states = States;
            if (states == null || !Settable(Cid())) return;
            // The flag must be set before SetState, because the state entry patch reads it during
            // that call.
            m_pending = true;
            states.SetState("InputBinding");
        }

        internal void Listen()
        {
            int cid = Cid();
            var states = States;
            var listener = GhostBindListener.For(
                R.Get<MenuInputBinding>(m_join, "m_menuInputBinding"));
            if (listener == null || states == null || !Settable(cid))
            {
                // Falls back to "Controls" so the page is not left waiting on "InputBinding" with
                // nothing listening.
                if (states != null) states.SetState("Controls");
                return;
            }
            GhostControls.ClearMoved(cid);
            // The callback runs whatever ok is, always returning to "Controls" and redrawing the
            // row.
            listener.Begin(cid, null, false, ok =>
            {
                if (states != null) states.SetState("Controls");
                Refresh();
            });
        }

        public void Refresh()
        {
            var menu = Menu;
            int index = Index;
            if (menu == null || index < 0) return;
            int cid = Cid();
            bool settable = Settable(cid);
            // Non-settable controllers hide the row and leave its text untouched.
            menu.SetItemVisible(index, settable);
            if (!settable) return;
            m_shownCid = cid;
            string text = RowText(cid);
            menu.SetItemString(index, text);
            var items = R.Get<List<MenuTextMenuItem>>(menu, "m_itemsAll");
            // Uses the same index in m_itemsAll as in m_itemsData to reach the built item.
            if (items != null && index < items.Count) Fit(items[index], text, RowWidth);
        }

        public static string RowText(int cid)
        {
            string name = GhostControls.NameOf(cid);
            string moved = "Ghost now:" + name;
            // Falls back to "Ghost:" when nothing moved or the longer wording exceeds RowWidth.
            if (!GhostControls.Moved(cid) || PauseTips.Width(moved, false) > RowWidth)
                return "Ghost:" + name;
            return moved;
        }

        /// Shrinks a row's text to fit the given room, down to 60%.
        public static void Fit(MenuTextMenuItem item, string text, int room)
        {
            if (item == null) return;
            int width = PauseTips.Width(text, false);
            // For example, width 55 with room 44 gives 0.8; width 100 gives 0.44, raised to 0.6.
            float scale = width > room ? Mathf.Max(0.6f, (float)room / width) : 1f;
            R.Set(item, "m_textSize", scale);
            R.Set(item, "m_textSizeSelected", scale);
            var text3d = R.Get<GUIText>(item, "m_textComponent");
            if (text3d != null) text3d.SetFontScale(scale);
        }

        internal void ShowMoved()
        {
            var states = States;
            var menu = Menu;
            if (states == null || menu == null) return;
            states.SetState("Controls");
            Refresh();
            var items = R.Get<List<MenuTextMenuItem>>(menu, "m_items");
            var all = R.Get<List<MenuTextMenuItem>>(menu, "m_itemsAll");
            int index = Index;
            if (items != null && all != null && index >= 0 && index < all.Count)
            {
                // The selection index is the item's place in m_items, found by object, not its
                // index in m_itemsAll.
                int selected = items.IndexOf(all[index]);
                if (selected >= 0) menu.SetSelectedItem(selected);
            }
        }

        void OnDisable()
        {
            m_pending = false;
            if (m_shownCid >= 0) GhostControls.ClearMoved(m_shownCid);
        }
    }
}
