/*
 * An IMGUI window, kept across scene loads, that draws the controls and lists registered with
 * TestMode and runs them for the chosen player. Update runs once per frame. It watches for the
 * switch to online play, toggles the panel on its key, ticks the held cheats, and runs whichever
 * action OnGUI has queued. OnGUI only draws and records clicks. Clicks call Queue, so cursor,
 * pause and game changes happen in Update rather than during a GUI event. Pausing is tracked as
 * the panel's own, so the panel only undoes a pause it made itself.
 */
using System.Collections.Generic;
using CrawlFurther.Compat;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Testing
{
    /// <summary>
    /// The panel. Built by TestMode. Sections are pages, each a column of controls on the
    /// left and its lists to the right, 1080p units scaled to the screen. Buttons queue
    /// their action and the panel runs it at its next Update, outside the IMGUI events.
    /// Controls redraw every frame: nothing is kept in IMGUI control ids.
    /// </summary>
    internal sealed class TestPanel : MonoBehaviour
    {
        /// <summary>
        /// All sizes are in 1080p units. The drawing scale is max(0.5, screen height / 1080), so a
        /// 2160p screen gives 2, 720p gives about 0.67, and 480p is held at 0.5.
        /// </summary>
        const float BaseHeight    = 1080f;
        const float Width         = 1180f;
        const float Height        = 700f;
        const float ControlsWidth = 360f;
        const float ListWidth     = 250f;
        const float ListHeight    = 470f;
        const float RowHeight     = 30f;
        const int   SmallFont     = 12;
        /// <summary>
        /// After a queued action runs, the game stays unpaused this many unscaled seconds before
        /// the panel pauses it again.
        /// </summary>
        const float RepauseDelay  = 0.4f;

        /// <summary>
        /// This is the GUI.Window id and must not clash with any other IMGUI window's id.
        /// </summary>
        const int WindowId = 32343;

        static TestPanel s_panel;

        bool m_open;
        bool m_pauseWanted;
        /// <summary>
        /// This is set only when the panel made the pause itself. A pause that was already in place
        /// is never undone by the panel.
        /// </summary>
        bool m_pausedByUs;
        /// <summary>
        /// This holds the online state seen last frame, and Update acts only when it changes. It
        /// starts false, so a first frame spent online still switches everything off.
        /// </summary>
        bool m_online;
        bool m_cursorWas;
        CursorLockMode m_lockWas;
        int m_page;
        /// <summary>
        /// A value of -1 means no re-pause is due.
        /// </summary>
        float m_repauseAt = -1f;
        Rect m_rect;
        Vector2 m_controlsScroll;
        Vector2 m_listsScroll;
        /// <summary>
        /// This keeps the text typed into each number box between frames, keyed by its control.
        /// </summary>
        readonly Dictionary<TestNumber, string> m_numberText = new Dictionary<TestNumber, string>();

        /// <summary>
        /// Only one action is held at a time. A later click before the next Update replaces it.
        /// </summary>
        System.Action m_queued;
        string        m_queuedName;

        GUIStyle m_window, m_label, m_head, m_group, m_dim, m_note,
                 m_button, m_lit, m_toggle, m_field, m_groupSmall, m_buttonSmall, m_litSmall;

        readonly GUIContent m_msg = new GUIContent();
        readonly GUIContent m_fit = new GUIContent();

        /// <summary>
        /// Calling this again does nothing. DontDestroyOnLoad keeps the panel and its state across
        /// scene changes.
        /// </summary>
        internal static void Create()
        {
            if (s_panel != null) return;
            GameObject go = new GameObject("CrawlFurther.TestPanel") { layer = 23 };
            Object.DontDestroyOnLoad(go);
            s_panel = go.AddComponent<TestPanel>();
        }

        internal static bool Exists
        {
            get { return s_panel != null; }
        }

        internal static bool IsOpen
        {
            get { return s_panel != null && s_panel.m_open; }
        }

        void Awake()
        {
            // While the panel is closed, Unity skips the Layout pass of OnGUI. The closed view
            // uses only GUI calls, and Update turns layout back on while the panel is open.
            useGUILayout = false;
        }

        void Update()
        {
            bool online = TestMode.Online;
            // This block runs only on the frame the online state changes. Going online closes the
            // panel, hides the game's debug menu and resets the cheats. Coming back only shows the
            // debug menu again.
            if (online != m_online)
            {
                m_online = online;
                VanillaDebug.SetActive(!online);
                if (online)
                {
                    Close();
                    // Held cheats put game state back the moment they stop.
                    TestMode.SwitchOff();
                    TestMode.Say("Test mode is off online");
                }
            }

            if (Input.GetKeyDown(TestMode.PanelKey))
            {
                if (online)
                    TestMode.Say("Test mode is off online");
                else if (m_open)
                    Close();
                else
                    Open();
            }

            // This is set here and again at the end of Update, because a queued Close can change
            // m_open in between.
            useGUILayout = m_open;
            // While online, cheats are not ticked and queued actions are neither run nor cleared.
            if (online) return;

            TestCheats.Tick();

            if (m_queued != null)
            {
                System.Action run = m_queued;
                string name = m_queuedName;
                m_queued = null;
                // If the panel paused the game, it unpauses before the action runs so the game can
                // process it. The re-pause is scheduled RepauseDelay seconds later.
                if (m_pausedByUs) { Pause(false); m_repauseAt = Time.unscaledTime + RepauseDelay; }
                TestMode.Run(name, run);
            }

            if (m_repauseAt > 0f && Time.unscaledTime >= m_repauseAt)
            {
                m_repauseAt = -1f;
                // The pause comes back only if the panel is still open and pausing is still
                // ticked.
                if (m_open && m_pauseWanted) Pause(true);
            }

            // The mouse is the panel's to use.
            if (m_open) Cursor.visible = true;

            useGUILayout = m_open;
        }

        /// <summary>
        /// This saves the cursor state for Close to restore. It also refreshes every list, so lists
        /// are fetched again each time the panel opens.
        /// </summary>
        void Open()
        {
            m_open = true;
            m_cursorWas = Cursor.visible;
            m_lockWas = Cursor.lockState;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            TestMode.RefreshLists();
            if (m_pauseWanted) Pause(true);
        }

        void Close()
        {
            // The early return stops a second Close, such as one triggered by going online, from
            // overwriting the cursor with the panel's own free cursor.
            if (!m_open) return;
            m_open = false;
            m_repauseAt = -1f;
            Pause(false);
            Cursor.lockState = m_lockWas;
            Cursor.visible = m_cursorWas;
        }

        void Pause(bool on)
        {
            // Without a SystemTime instance the pause is simply forgotten, so a later Pause(false)
            // does not call into a missing system.
            if (!Singleton<SystemTime>.HasInstance()) { m_pausedByUs = false; return; }
            if (on && !m_pausedByUs && !SystemTime.Paused)
            {
                SystemTime.PauseGame();
                m_pausedByUs = true;
            }
            else if (!on && m_pausedByUs)
            {
                m_pausedByUs = false;
                // The game is unpaused only if it is still paused, since something else may have
                // unpaused it in the meantime.
                if (SystemTime.Paused) SystemTime.UnPauseGame();
            }
        }

        void Queue(string name, System.Action run)
        {
            m_queuedName = name;
            m_queued = run;
        }

        void OnDestroy()
        {
            if (s_panel == this) s_panel = null;
        }

        /// <summary>
        /// The hitbox overlay is drawn on Repaint events only, and never while online. The GUI
        /// matrix is scaled for drawing and reset to identity afterwards.
        /// </summary>
        void OnGUI()
        {
            if (TestCheats.Hitboxes && !m_online
                && Event.current.type == EventType.Repaint)
                HitboxOverlay.Draw();

            float scale = Mathf.Max(0.5f, Screen.height / BaseHeight);

            if (!m_open)
            {
                // The closed panel shows only the latest message, for a few seconds,
                // drawn on Repaint only.
                string message = TestMode.Message;
                if (message == null || Event.current.type != EventType.Repaint) return;
                Styles();
                GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
                // The message width is capped at 1000 units and otherwise keeps 16 units of margin
                // on each side. At 1280x720 the scale is about 0.67, the screen is 1920 units
                // wide, and the 1000 cap applies.
                float width = Mathf.Min(1000f, Screen.width / scale - 2f * 16f);
                m_msg.text = message;
                GUI.Label(new Rect(16f, 80f, width, m_note.CalcHeight(m_msg, width)),
                          m_msg, m_note);
                GUI.matrix = Matrix4x4.identity;
                return;
            }

            Styles();
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));

            float screenW = Screen.width / scale;
            float screenH = Screen.height / scale;
            // The window size is set on first open only. It is shrunk to fit, centred horizontally
            // and placed 40% of the way down. At 1080p that gives 1180 by 700 at x 370, y 152.
            // After that it keeps wherever it was dragged.
            if (m_rect.width <= 0f)
            {
                float w = Mathf.Min(Width, screenW - 20f);
                float h = Mathf.Min(Height, screenH - 20f);
                m_rect = new Rect((screenW - w) * 0.5f, Mathf.Max(10f, (screenH - h) * 0.4f), w, h);
            }

            m_rect = GUI.Window(WindowId, m_rect, DrawWindow, "Test mode", m_window);
            // At least 40 units of the window stay on screen sideways, and its top row stays on
            // screen vertically, so it can always be dragged back.
            m_rect.x = Mathf.Clamp(m_rect.x, 40f - m_rect.width, screenW - 40f);
            m_rect.y = Mathf.Clamp(m_rect.y, 0f, screenH - RowHeight);

            GUI.matrix = Matrix4x4.identity;
        }

        /// <summary>
        /// A clicked page is stored in a local and applied only at the end. This means the whole
        /// event draws one page, and the Layout and Repaint passes see the same controls.
        /// </summary>
        void DrawWindow(int id)
        {
            List<TestSection> sections = TestMode.Sections;
            if (sections.Count == 0)
            {
                GUILayout.Label("Nothing registered", m_label);
                return;
            }
            // The page index is clamped to the number of registered sections.
            m_page = Mathf.Clamp(m_page, 0, sections.Count - 1);

            int page = m_page;
            GUILayout.BeginHorizontal();
            for (int i = 0; i < sections.Count; i++)
                if (GUILayout.Button(sections[i].Name, i == m_page ? m_lit : m_button)) page = i;
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Close (" + TestMode.PanelKey + ")", m_button)) Queue("Close", Close);
            GUILayout.EndHorizontal();

            DrawPlayerRow();

            GUILayout.Label(TestMode.Message ?? " ", m_note);

            TestSection section = sections[m_page];
            GUILayout.BeginHorizontal();

            if (section.Controls.Count > 0)
            {
                m_controlsScroll = GUILayout.BeginScrollView(
                    m_controlsScroll, GUILayout.Width(ControlsWidth));
                foreach (TestControl control in section.Controls) DrawControl(control);
                GUILayout.EndScrollView();
            }

            if (section.Lists.Count > 0)
            {
                m_listsScroll = GUILayout.BeginScrollView(m_listsScroll);
                GUILayout.BeginHorizontal();
                foreach (TestList list in section.Lists) DrawList(list);
                GUILayout.EndHorizontal();
                GUILayout.EndScrollView();
            }

            GUILayout.EndHorizontal();
            m_page = page;
            // The top 28 units of the window act as its drag handle.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 28f));
        }

        void DrawPlayerRow()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Acting for:", m_label, GUILayout.ExpandWidth(false));

            // The Auto button names the player that TestMode.Player picks, and only while no slot
            // is chosen. Slot -1 means auto.
            PlayerData auto = TestMode.Slot < 0 ? TestMode.Player : null;
            if (GUILayout.Button("Auto" + (auto != null ? " (" + Describe(auto) + ")" : ""),
                                 TestMode.Slot < 0 ? m_lit : m_button))
                TestMode.Slot = -1;

            if (Singleton<SystemPlayers>.HasInstance())
                foreach (PlayerData p in SystemPlayers.GetPlayers())
                {
                    if (p == null || !p.IsActive) continue;
                    if (GUILayout.Button(Describe(p), TestMode.Slot == p.Id ? m_lit : m_button))
                        TestMode.Slot = p.Id;
                }

            GUILayout.FlexibleSpace();
            // The checkbox state changes at once so it redraws correctly. The actual pause or
            // unpause is queued for Update.
            bool pause = GUILayout.Toggle(m_pauseWanted, "Pause while open", m_toggle);
            if (pause != m_pauseWanted)
            {
                m_pauseWanted = pause;
                Queue("Pause", () => Pause(pause));
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Player ids are 0-based but shown 1-based, so id 0 as the hero reads "P1 hero". "ghost"
        /// means the player has a GameObject but is not alive. "bot" can follow either.
        /// </summary>
        static string Describe(PlayerData p)
        {
            string s = "P" + (p.Id + 1);
            if (p.IsHero) s += " hero";
            else if (p.GameObject != null && !p.IsAlive) s += " ghost";
            if (p.IsBot) s += " bot";
            return s;
        }

        /// <summary>
        /// The control's type decides how it is drawn. An exception from a Get is swallowed, so a
        /// failing toggle shows unticked and a failing choice shows no lit button.
        /// </summary>
        void DrawControl(TestControl c)
        {
            TestAction action = c as TestAction;
            if (action != null)
            {
                if (GUILayout.Button(action.Name, m_button)) Queue(action.Name, action.Run);
                return;
            }

            TestToggle toggle = c as TestToggle;
            if (toggle != null)
            {
                bool value = false;
                try { value = toggle.Get(); } catch { }
                bool next = GUILayout.Toggle(value, toggle.Name, m_toggle);
                if (next != value)
                    Queue(toggle.Name, () => toggle.Set(next));
                return;
            }

            TestNumber number = c as TestNumber;
            if (number != null)
            {
                DrawNumber(number);
                return;
            }

            TestChoice choice = c as TestChoice;
            if (choice != null)
            {
                GUILayout.Label(choice.Name, m_label);
                int current = -1;
                try { current = choice.Get(); } catch { }
                GUILayout.BeginHorizontal();
                for (int i = 0; i < choice.Options.Length; i++)
                {
                    // Each closure needs its own copy of the index, because the for loop's i is
                    // shared by every closure.
                    int pick = i;
                    if (GUILayout.Button(choice.Options[i], i == current ? m_lit : m_button))
                        Queue(choice.Name, () => choice.Set(pick));
                }
                GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// The typed text is kept separate from the value. With min 1 and max 50, typing "75" keeps
        /// "75" in the box while Value becomes 50, and Go runs 50. Text that does not parse, such
        /// as "" or "-", leaves Value unchanged. The - and + buttons step by one within the range
        /// and rewrite the text.
        /// </summary>
        void DrawNumber(TestNumber n)
        {
            // The typed text is kept, so a number stays editable while it is half typed.
            string text;
            if (!m_numberText.TryGetValue(n, out text)) text = n.Value.ToString();

            GUILayout.Label(n.Name, m_label);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("-", m_button, GUILayout.Width(36f)))
            {
                n.Value = Mathf.Max(n.Min, n.Value - 1);
                text = n.Value.ToString();
            }
            text = GUILayout.TextField(text, 6, m_field, GUILayout.Width(80f));
            int typed;
            if (int.TryParse(text, out typed)) n.Value = Mathf.Clamp(typed, n.Min, n.Max);
            if (GUILayout.Button("+", m_button, GUILayout.Width(36f)))
            {
                n.Value = Mathf.Min(n.Max, n.Value + 1);
                text = n.Value.ToString();
            }
            if (GUILayout.Button("Go", m_button))
            {
                // The value is read when Go is clicked, so later typing does not change what the
                // queued action runs with.
                int value = n.Value;
                Queue(n.Name, () => n.Run(value));
            }
            GUILayout.EndHorizontal();
            m_numberText[n] = text;
        }

        void DrawList(TestList l)
        {
            GUILayout.BeginVertical(GUILayout.Width(ListWidth));
            GUILayout.Label(l.Name, m_head);

            List<TestItem> all = l.Items;
            // Longer lists get a filter box.
            bool filtering = all.Count >= TestList.SearchFrom;
            if (filtering) l.Filter = GUILayout.TextField(l.Filter ?? "", 40, m_field);

            List<TestList.Row> rows = l.Rows(filtering ? (l.Filter ?? "").Trim() : "");
            // When the filter box is shown, the list area shrinks by one row so the column keeps
            // the same total height.
            float height = filtering ? ListHeight - RowHeight : ListHeight;
            Rect area = GUILayoutUtility.GetRect(ListWidth, height,
                GUILayout.Width(ListWidth), GUILayout.Height(height));

            if (rows.Count == 0)
            {
                GUI.Label(area, all.Count == 0 ? "Nothing to show yet" : "No match", m_dim);
                GUILayout.EndVertical();
                return;
            }

            // The content is 20 units narrower than the area, which leaves room for the vertical
            // scrollbar.
            Rect content = new Rect(0f, 0f, area.width - 20f, rows.Count * RowHeight);
            l.Scroll = GUI.BeginScrollView(area, l.Scroll, content);
            // Only the rows in view, plus two, are drawn. With a scroll of 95 the first row is 3.
            // An area 440 units high fits 14 rows, so rows 3 to 18 are drawn, capped at the row
            // count.
            int first = Mathf.Max(0, (int)(l.Scroll.y / RowHeight));
            int ends = Mathf.Min(rows.Count, first + (int)(height / RowHeight) + 2);
            for (int i = first; i < ends; i++)
            {
                TestList.Row row = rows[i];
                Rect rect = new Rect(0f, i * RowHeight, content.width, RowHeight - 2f);
                // A row without an item is a group heading. It is drawn as a label, so it cannot
                // be picked.
                if (row.Item == null)
                {
                    GUI.Label(rect, row.Label, Fit(row.Label, m_group, m_groupSmall, rect.width));
                    continue;
                }
                TestItem item = row.Item;
                bool selected = l.IsSelected(item);
                if (GUI.Button(rect, item.Label,
                               Fit(item.Label, selected ? m_lit : m_button,
                                   selected ? m_litSmall : m_buttonSmall, rect.width)))
                    Queue(item.Label, () => l.Pick(item));
            }
            GUI.EndScrollView();

            GUILayout.EndVertical();
        }

        /// <summary>
        /// A label too wide for the row switches to the small-font style instead of being cut off.
        /// </summary>
        GUIStyle Fit(string label, GUIStyle normal, GUIStyle small, float width)
        {
            m_fit.text = label;
            return normal.CalcSize(m_fit).x <= width ? normal : small;
        }

        void Styles()
        {
            // The styles are built once, the first time OnGUI needs them, because GUI.skin can
            // only be read inside OnGUI.
            if (m_window != null) return;
            GUISkin skin = GUI.skin;

            m_window = new GUIStyle(skin.window) { fontSize = 18, fontStyle = FontStyle.Bold };
            m_window.padding = new RectOffset(12, 12, 32, 12);

            m_label = new GUIStyle(skin.label) { fontSize = 16, wordWrap = true };
            m_head = new GUIStyle(m_label) { fontStyle = FontStyle.Bold, fontSize = 17 };
            m_group = new GUIStyle(m_label) { fontStyle = FontStyle.Bold, fontSize = 15 };
            m_group.normal.textColor = new Color(1f, 0.85f, 0.45f);
            m_group.wordWrap = false;
            m_groupSmall = new GUIStyle(m_group) { fontSize = SmallFont };
            m_dim = new GUIStyle(m_label);
            m_dim.normal.textColor = new Color(0.7f, 0.7f, 0.7f);
            m_note = new GUIStyle(m_label) { fontStyle = FontStyle.Bold };
            m_note.normal.textColor = new Color(0.55f, 0.9f, 1f);

            m_button = new GUIStyle(skin.button)
                { fontSize = 16, alignment = TextAnchor.MiddleLeft, wordWrap = false };
            m_button.padding = new RectOffset(8, 8, 4, 4);
            m_lit = new GUIStyle(m_button) { fontStyle = FontStyle.Bold };
            m_lit.normal.textColor = m_lit.hover.textColor = new Color(1f, 0.85f, 0.3f);
            // The selected style reuses the pressed-button background, so a lit button looks held
            // down.
            m_lit.normal.background = m_button.active.background;
            m_buttonSmall = new GUIStyle(m_button) { fontSize = SmallFont };
            m_litSmall = new GUIStyle(m_lit) { fontSize = SmallFont };
            m_toggle = new GUIStyle(skin.toggle) { fontSize = 16 };
            m_field = new GUIStyle(skin.textField) { fontSize = 16 };
        }
    }
}
