/*
 * Adds ghost key rows to the keyboards page and redraws their text. Ensure appends a disabled
 * header, four keyboard rows and a disabled mouse row, but only before the menu is initialised.
 * Base finds the header, and every other row is addressed by its offset from it. Keyboard i maps
 * to controller id 4+i, and the mouse row shows controller 8. Selecting a keyboard row starts a
 * bind listener and queues "Bind". The listener's callback queues "Options" and refreshes the
 * rows.
 */
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Ghosts
{
    /// The ghost button rows at the end of the keyboards page: a header, one
    /// row for each of the four keyboards and a mouse row. Selecting a
    /// keyboard row listens for a new ghost key.
    public class GhostKeyboardRows : MonoBehaviour
    {
        /// <summary>
        /// Together with m_enabled false, this text marks the header that Base searches for.
        /// </summary>
        public const string Header = "- Ghost Button -";

        MenuKeyboards m_kb;

        public static GhostKeyboardRows Ensure(MenuKeyboards kb)
        {
            var rows = ((UnityEngine.Component)kb).GetComponent<GhostKeyboardRows>()
                       ?? ((UnityEngine.Component)kb).gameObject.AddComponent<GhostKeyboardRows>();
            rows.m_kb = kb;
            var menu = rows.Menu;
            // A header already present means the rows were added before.
            if (menu == null || rows.Base >= 0) return rows;
            // Unlike the join row, nothing is inserted late; a page built already gets no ghost
            // rows.
            if (R.Get<bool>(menu, "m_initialised"))
            {
                FurtherCore.Log.LogWarning("Ghost button: the Keyboards page was already built, no ghost rows");
                return rows;
            }
            menu.m_itemsData.Add(new MenuTextMenuItemData
            {
                m_text = Header,
                m_enabled = false,
                m_visible = true
            });
            for (int i = 0; i < 4; i++)
            {
                // These messages match the MsgGhostKeys1 to MsgGhostKeys4 handlers.
                menu.m_itemsData.Add(new MenuTextMenuItemData
                {
                    m_text = "Ghost " + (i + 1) + ":",
                    m_enabled = true,
                    m_visible = true,
                    m_message = "MsgGhostKeys" + (i + 1)
                });
            }
            // Disabled, so it cannot be selected; Refresh replaces its text with controller 8's
            // name.
            menu.m_itemsData.Add(new MenuTextMenuItemData
            {
                m_text = "Mouse:middle click",
                m_enabled = false,
                m_visible = true
            });
            return rows;
        }

        MenuTextMenu Menu
        {
            get { return m_kb != null ? R.Get<MenuTextMenu>(m_kb, "m_menuOptions") : null; }
        }

        int Base
        {
            get
            {
                var menu = Menu;
                if (menu == null) return -1;
                return menu.m_itemsData.FindIndex(
                    d => d != null && d.m_text == Header && !d.m_enabled);
            }
        }

        void MsgGhostKeys1() { Listen(0); }
        void MsgGhostKeys2() { Listen(1); }
        void MsgGhostKeys3() { Listen(2); }
        void MsgGhostKeys4() { Listen(3); }

        void Listen(int i)
        {
            var states = R.Get<MenuStateMachine>(m_kb, "m_state");
            var listener = GhostBindListener.For(
                R.Get<MenuInputBinding>(m_kb, "m_menuInputBind"));
            if (states == null || listener == null) return;
            // For example, i = 2 gives controller 6 and the label "keys 3".
            int cid = 4 + i;
            GhostControls.ClearMoved(cid);
            listener.Begin(cid, "keys " + (i + 1), true, ok =>
            {
                states.QueueState("Options");
                Refresh();
            });
            // Queued after Begin, so the listener is set up before the state change.
            states.QueueState("Bind");
        }

        public void Refresh()
        {
            var menu = Menu;
            int first = Base;
            if (menu == null || first < 0) return;
            for (int i = 0; i < 4; i++)
            {
                int cid = 4 + i;
                // With the header at index 10, keyboard rows are 11 to 14 and the mouse row is 15.
                menu.SetItemString(first + 1 + i,
                    "Ghost " + (i + 1) + (GhostControls.Moved(cid) ? " now:" : ":")
                    + GhostControls.NameOf(cid));
            }
            menu.SetItemString(first + 5, "Mouse:" + GhostControls.NameOf(8));
        }

        void OnDisable()
        {
            // Clears the moved marks of all four keyboard controllers, 4 to 7.
            for (int cid = 4; cid <= 7; cid++) GhostControls.ClearMoved(cid);
        }
    }
}
