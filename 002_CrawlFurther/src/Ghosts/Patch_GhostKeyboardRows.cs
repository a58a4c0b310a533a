/*
 * Adds ghost button rows to the Keyboards page and binds each one. GhostKeyboardRows appends a
 * disabled header, four keyboard rows and a disabled mouse line to the page's item data before the
 * page is built, and Refresh rewrites them by their offset from the header. Each row's message
 * starts the ghost bind listener for controller 4 to 7 and queues the Bind state; the listener's
 * callback queues Options. The patches refresh the text after the page builds its text and reset
 * ghost bindings with the page reset, a keyboard's key pick and the options menu's reset of all
 * controls.
 */
using System;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Ghosts
{
    // One "Ghost <n>:" row per keyboard on the Keyboards page, under a "- Ghost Button -"
    // header, plus a line for the mouse. Each row sends its own message (MsgGhostKeys1..4).
    public class GhostKeyboardRows : MonoBehaviour
    {
        public const string Header = "- Ghost Button -";

        private MenuKeyboards m_kb;

        /// <summary>
        /// Repeated calls add nothing once Base finds the header.
        /// </summary>
        public static GhostKeyboardRows Ensure(MenuKeyboards kb)
        {
            var row = kb.GetComponent<GhostKeyboardRows>() ?? kb.gameObject.AddComponent<GhostKeyboardRows>();
            row.m_kb = kb;
            var menu = row.Menu;
            if (menu == null || row.Base >= 0) return row;
            // A page that is already built gets no rows now; only a later call made before the
            // next build adds them.
            if (R.Get<bool>(menu, "m_initialised"))
            {
                // Built already, the rows can only come with the next rebuild.
                FurtherCore.Log.LogWarning("Ghost button: the Keyboards page was already built, no ghost rows");
                return row;
            }
            // Order matters: header, four rows and the mouse line stay next to each other, because
            // Refresh writes to Base+1 through Base+5.
            menu.m_itemsData.Add(new MenuTextMenuItemData { m_text = Header, m_enabled = false, m_visible = true });
            for (int k = 0; k < 4; k++)
                menu.m_itemsData.Add(new MenuTextMenuItemData
                    { m_text = "Ghost " + (k + 1) + ":", m_enabled = true, m_visible = true,
                      m_message = "MsgGhostKeys" + (k + 1) });
            menu.m_itemsData.Add(new MenuTextMenuItemData { m_text = "Mouse:middle click", m_enabled = false, m_visible = true });
            return row;
        }

        private MenuTextMenu Menu
        {
            get { return m_kb != null ? R.Get<MenuTextMenu>(m_kb, "m_menuOptions") : null; }
        }

        private int Base
        {
            get
            {
                var m = Menu;
                // Matched by both the header text and its disabled state, so an enabled item with
                // the same text doesn't count.
                return m != null ? m.m_itemsData.FindIndex(d => d != null && d.m_text == Header && !d.m_enabled) : -1;
            }
        }

        // eController 4..7, kb1..kb4.
        private void MsgGhostKeys1() { Listen(0); }
        private void MsgGhostKeys2() { Listen(1); }
        private void MsgGhostKeys3() { Listen(2); }
        private void MsgGhostKeys4() { Listen(3); }

        private void Listen(int i)
        {
            var st = R.Get<MenuStateMachine>(m_kb, "m_state");
            var bind = GhostBindListener.For(R.Get<MenuInputBinding>(m_kb, "m_menuInputBind"));
            // If either is missing, the press does nothing and the page stays on Options.
            if (st == null || bind == null) return;
            // Example: MsgGhostKeys3 calls Listen(2), which binds controller 6 with the label
            // "keys 3".
            int t = 4 + i;
            GhostControls.ClearMoved(t);
            // The listener is started before Bind is queued; its callback queues Options and
            // refreshes whether or not ok is true.
            bind.Begin(t, "keys " + (i + 1), true, delegate(bool ok) { st.QueueState("Options"); Refresh(); });
            st.QueueState("Bind");
        }

        public void Refresh()
        {
            var menu = Menu;
            int b = Base;
            if (menu == null || b < 0) return;
            for (int k = 0; k < 4; k++)
            {
                int t = 4 + k;
                // Example: k = 1 with a moved button gives "Ghost 2 now:" followed by the name for
                // controller 5.
                menu.SetItemString(b + 1 + k, "Ghost " + (k + 1) + (GhostControls.Moved(t) ? " now:" : ":")
                    + GhostControls.NameOf(t));
            }
            // The mouse line shows the name for id 8, which none of the rows binds.
            menu.SetItemString(b + 5, "Mouse:" + GhostControls.NameOf(8));
        }

        private void OnDisable()
        {
            // Only the keyboard controllers 4 to 7 are cleared on leaving the page; id 8 keeps its
            // flag.
            for (int t = 4; t <= 7; t++) GhostControls.ClearMoved(t);
        }
    }

    // The rows have to exist before the page is built.
    [HarmonyPatch(typeof(MenuKeyboards), "OnEnable")]
    internal static class Patch_GhostKeyboardRowsAdd
    {
        /// <summary>
        /// Runs before the original OnEnable so the rows exist before the page is built.
        /// </summary>
        private static void Prefix(MenuKeyboards __instance)
        {
            try { GhostKeyboardRows.Ensure(__instance); }
            catch (Exception e) { FurtherCore.Log.LogWarning("Ghost button rows (keyboards): " + e.Message); }
        }
    }

    [HarmonyPatch(typeof(MenuKeyboards), "InitMenuText")]
    internal static class Patch_GhostKeyboardRowsText
    {
        private static void Postfix(MenuKeyboards __instance)
        {
            try
            {
                // Changed runs before Refresh, so the rebuilt text reads the updated state.
                GhostControls.Changed();
                var row = __instance.GetComponent<GhostKeyboardRows>();
                if (row != null) row.Refresh();
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Ghost button rows text (keyboards): " + e.Message); }
        }
    }

    [HarmonyPatch(typeof(MenuKeyboards), "MsgReset")]
    internal static class Patch_GhostKeyboardsReset
    {
        private static void Prefix()
        {
            // Both calls run before the original reset; a failure is logged and the original still
            // runs.
            try { GhostControls.Watch(); GhostControls.ResetKeyboards(); }
            catch (Exception e) { FurtherCore.Log.LogWarning("Ghost button reset (keyboards): " + e.Message); }
        }
    }

    // Picking a keyboard's keys resets its ghost button when the keyboard has a binding.
    [HarmonyPatch(typeof(MenuKeyboards), "OnKeysSelected")]
    internal static class Patch_GhostKeyboardsKeys
    {
        private static void Prefix(int i)
        {
            try
            {
                // i counts from zero: i = 0 is controller 4, i = 3 is controller 7.
                var t = (eController)(4 + i);
                GhostControls.Watch();
                // Only a keyboard that already has a binding gets its ghost button reset; Watch is
                // called either way.
                if (Singleton<SystemInput>.Get.GetControllerHasBinding(t))
                    GhostControls.Reset((int)t);
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Ghost button keys (keyboards): " + e.Message); }
        }
    }

    // "Reset all controls" resets every ghost binding too.
    [HarmonyPatch(typeof(MenuOptions), "MsgResetControls")]
    internal static class Patch_GhostResetAll
    {
        private static void Postfix()
        {
            // Runs after the original has reset the game's controls.
            try { GhostControls.ResetAll(); GhostControls.Changed(); }
            catch (Exception e) { FurtherCore.Log.LogWarning("Ghost button reset (options): " + e.Message); }
        }
    }
}
