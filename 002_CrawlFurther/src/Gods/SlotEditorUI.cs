/*
 * Takes over a god-selection panel to host an editor page, then hands the panel back intact. Begin
 * hides the vanilla widgets, recording their prior states, and builds a root with corner art and a
 * rows container. Callers then add rows and set the title, portrait or preview. Update routes
 * mouse, remote-mouse or keyboard/gamepad input to the focused row until End or Abort (also run on
 * disable) restores everything and resets the panel's selection fields. SlotGodBadge draws a
 * perk-god icon on the portrait each LateUpdate, SlotGods holds optional hook delegates behind
 * null-tolerant wrappers, and SlotLock runs a lock overlay on the portrait with a timed shake.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Util;

namespace CrawlFurther.Gods
{
    // Takes over the vanilla god-selection panel while an editor page runs on it.
    // This lives ON the panel GameObject to keep the per-panel state attached
    // to the panel's own lifetime.
    public class SlotEditorUI : MonoBehaviour
    {
        /// <summary>
        /// Invoked by Update when Back is pressed in every input mode; Begin resets it to null, so
        /// a caller must set it again after each Begin.
        /// </summary>
        public Action onBack;
        GameObject m_root;
        GameObject m_rowsRoot;
        /// <summary>
        /// List order is focus order: m_focus is an index into this list, and MoveFocus walks it up
        /// or down.
        /// </summary>
        readonly List<EdRow> m_rows = new List<EdRow>();
        /// <summary>
        /// Holds only objects HideObj actually switched off, so End reactivates those and leaves
        /// anything that was already inactive alone.
        /// </summary>
        readonly List<GameObject> m_hidden = new List<GameObject>();
        readonly List<exSprite> m_corners = new List<exSprite>();
        /// <summary>
        /// Index 0 is the panel's m_menu and index 1 is m_menuTrials; the two bool arrays below
        /// hold each list's active and enabled state as captured in Begin.
        /// </summary>
        MenuTextMenu[] m_lists = new MenuTextMenu[2];
        readonly bool[] m_listActive = new bool[2], m_listEnabled = new bool[2];
        bool m_portraitWasActive = true;
        /// <summary>
        /// True from End starting the delayed restore until RestoreListsEnabled runs; while set,
        /// Begin keeps the enabled flags it recorded earlier instead of re-reading lists that the
        /// editor itself left disabled.
        /// </summary>
        bool m_enablePending;
        int m_focus;
        /// <summary>
        /// Frame on which Begin ran; Update ignores input on this frame and the one after.
        /// </summary>
        int m_openFrame;
        string m_oldName;
        /// <summary>
        /// Seconds of Deny shake left, counted down in unscaled time so it still runs while game
        /// time is paused.
        /// </summary>
        float m_shake;
        /// <summary>
        /// Rest position of the root; the shake offsets from it and returns to it.
        /// </summary>
        Vector3 m_rootBase;
        AudioCue m_sndMove, m_sndAction;
        GameObject m_textTemplate, m_descTemplate, m_boxTemplate;
        public Action onAbort;        // Disabled without normal Back, e.g. SceneTown.
        Func<exSpriteAnimClip> m_portraitSource;  // Re-read while targets are open.
        /// <summary>
        /// Unscaled time before which CheckPortrait skips its work, limiting it to one check per
        /// 0.25 seconds.
        /// </summary>
        float m_nextPortraitCheck;

        public MenuDeitySelectPlayer Panel { get; private set; }
        public int PlayerId { get; private set; }
        public SlotTier Tier { get; private set; }
        public bool IsOpen { get; private set; }
        public Transform Root { get { return m_root ? m_root.transform : null; } }
        /// <summary>
        /// Every SlotEditorUI component that exists, open or not: Awake adds it and OnDestroy
        /// removes it.
        /// </summary>
        public static readonly List<SlotEditorUI> Live = new List<SlotEditorUI>();
        void Awake() { Live.Add(this); }
        void OnDestroy() { Live.Remove(this); }

        public static SlotEditorUI For(MenuDeitySelectPlayer panel)
        {
            // Reuses the panel's editor component when present, so repeated calls through here
            // share one editor per panel.
            return panel.GetComponent<SlotEditorUI>() ?? panel.gameObject.AddComponent<SlotEditorUI>();
        }

        public static bool OpenOn(MenuDeitySelectPlayer panel)
        {
            // Null-safe: a missing or destroyed panel, or one with no editor, gives false.
            var ui = panel ? panel.GetComponent<SlotEditorUI>() : null;
            return ui && ui.IsOpen;
        }

        // Take over the panel: hide vanilla stuff, build our root.
        public void Begin(MenuDeitySelectPlayer panel, int playerId, SlotTier tier, string title)
        {
            // Reopening while open first runs a full End, so the states captured below are the
            // vanilla ones rather than the editor's hidden ones.
            if (IsOpen) End();
            onAbort = null;
            // Callbacks and the portrait source are cleared so nothing from the previous session
            // can fire in this one.
            onBack = null;
            m_portraitSource = null;
            Panel = panel;
            PlayerId = playerId;
            Tier = tier;
            m_openFrame = Time.frameCount;
            IsOpen = true;
            // Released in End's finally block, so the hold lasts exactly as long as the editor is
            // open.
            PanelInput.Hold(playerId, this);

            var tw = panel.transform.Find("TextWorships");
            // Text is cloned from a "TextWorships" child when the panel has one, otherwise from
            // the m_name text.
            m_textTemplate = tw ? tw.gameObject : R.Get<TextMesh>(panel, "m_name").gameObject;
            var descT = R.Get<GUIText>(panel, "m_text");
            // Paragraphs fall back to the plain text template when the panel has no m_text.
            m_descTemplate = descT ? descT.gameObject : m_textTemplate;
            var monsters = R.Get<exSprite[]>(panel, "m_monsters");
            // The box template is the parent of the first monster sprite; when there is none it
            // stays null and NewBox returns null.
            m_boxTemplate = monsters != null && monsters.Length > 0 && monsters[0]
                ? monsters[0].transform.parent.gameObject : null;

            var tpl = R.Get<MenuItemImage>(panel, "m_prefabMenuItem");
            if (tpl)
            {
                m_sndMove = R.Get<AudioCue>(tpl, "m_soundOnSelect");
                m_sndAction = R.Get<AudioCue>(tpl, "m_soundOnAction");
            }

            // Vanilla UI off.
            m_hidden.Clear();
            m_lists = new[] { R.Get<MenuTextMenu>(panel, "m_menu"), R.Get<MenuTextMenu>(panel, "m_menuTrials") };
            for (int i = 0; i < 2; i++)
            {
                var l = m_lists[i];
                m_listActive[i] = l && l.gameObject.activeSelf;
                // Skipped while a delayed enable is pending, because the lists are still disabled
                // by the last session and re-reading would record false.
                if (!m_enablePending) m_listEnabled[i] = l && l.enabled;
                // Deactivate now: MenuTextMenu.Update resets its colours every
                // frame even when disabled, so it flashed for a frame on open.
                if (l)
                {
                    l.enabled = false;
                    l.gameObject.SetActive(false);
                }
            }
            var por = R.Get<exSpriteAnimation>(panel, "m_portrait");
            // A panel with no portrait counts as active, which End never uses because it then
            // finds no portrait to restore.
            m_portraitWasActive = !por || por.gameObject.activeSelf;
            // Each monster is hidden through its parent box, the same object used as the box
            // template.
            if (monsters != null)
                foreach (var s in monsters) if (s) HideObj(s.transform.parent.gameObject);
            if (SlotGods.HideExtras != null) SlotGods.HideExtras(panel);
            HideObj(R.Get<GameObject>(panel, "m_arrowL"));
            HideObj(R.Get<GameObject>(panel, "m_arrowR"));
            if (descT) HideObj(descT.gameObject);
            SlotLock.Show(panel, false); // A locked tier could already have been showing.

            // Parented without keeping world position so the root sits at the panel's local
            // origin, and on the panel's layer.
            m_root = new GameObject("ModSlotEditor");
            m_root.layer = panel.gameObject.layer;
            m_root.transform.SetParent(panel.transform, false);
            m_rootBase = Vector3.zero;

            m_rowsRoot = new GameObject("Rows");
            m_rowsRoot.layer = m_root.layer;
            m_rowsRoot.transform.SetParent(m_root.transform, false);

            m_corners.Clear();
            var cl = SlotArt.Clip("EdCorner", SlotArt.Anim(tier), true);
            // Corners sit at x ±21.5 with a top row at y -39 and a bottom row at y -108.5; z -0.5
            // puts them in front of the panel.
            float xo = 21.5f, yt = -39f, yb = -108.5f;
            foreach (var c in new[] { new Vector3(-xo, yt), new Vector3(xo, yt), new Vector3(-xo, yb), new Vector3(xo, yb) })
            {
                var s = SlotArt.Sprite("Corner", m_root.transform, new Vector3(c.x, c.y, -0.5f), cl, exPlane.Anchor.MidCenter);
                // Mirrors one corner clip into all four: right corners flip x and bottom corners
                // (y below -60) flip y, so (21.5, -108.5) gets scale (-1, -1).
                s.scale = new Vector2(c.x > 0 ? -1f : 1f, c.y < -60f ? -1f : 1f);
                m_corners.Add(s);
            }

            var nm = R.Get<TextMesh>(panel, "m_name");
            // Saved before SetTitle overwrites the name so End can put it back; null when the
            // panel has no m_name.
            m_oldName = nm != null ? nm.text : null;
            SetTitle(title);

            m_rows.Clear();
            m_focus = 0;
        }

        void HideObj(GameObject g)
        {
            // Null and already-inactive objects are skipped, so End never activates something that
            // was hidden before the editor opened.
            if (!g || !g.activeSelf) return;
            g.SetActive(false);
            m_hidden.Add(g);
        }

        /// <summary>
        /// Destroys every row, returns focus to 0 and removes the preview box, re-showing the
        /// portrait while the editor is open.
        /// </summary>
        public void Clear()
        {
            foreach (var r in m_rows) r.Destroy();
            m_rows.Clear();
            m_focus = 0;
            SetPreviewBox(null);
        }

        // Restore vanilla.
        public void End()
        {
            // Makes End safe to call twice; IsOpen drops first so a nested Abort or End during
            // teardown returns at once.
            if (!IsOpen) return;
            IsOpen = false;
            try
            {
                // Runs with IsOpen already false, so SetPreviewBox does not force the portrait on;
                // its recorded state is restored below instead.
                Clear();
                if (m_previewBox != null) { m_previewBox.Destroy(); m_previewBox = null; }
                if (m_root) Destroy(m_root);
                m_root = null;
                // Brings back exactly what HideObj switched off in Begin.
                foreach (var g in m_hidden) if (g) g.SetActive(true);
                m_hidden.Clear();
                if (Panel)
                {
                    // Restore the portrait's own active state rather than
                    // SetPortrait(null), which would leave the god's image gone.
                    var por = R.Get<exSpriteAnimation>(Panel, "m_portrait");
                    if (por) por.gameObject.SetActive(m_portraitWasActive);
                    var nm = R.Get<TextMesh>(Panel, "m_name");
                    if (nm && m_oldName != null) nm.text = m_oldName;

                    SlotArt.ResetName(nm);
                }
                // Lists return to the active state they had when Begin captured them.
                for (int i = 0; i < 2; i++)
                    if (m_lists[i]) m_lists[i].gameObject.SetActive(m_listActive[i]);
                // Enable later: enabling in the SAME frame as SetActive(true)
                // hands the lists an activation frame, and Update zeroes their
                // alpha while they still hold menu focus.
                if (isActiveAndEnabled) { m_enablePending = true; StartCoroutine(EnableListsLater()); }
                else RestoreListsEnabled();
            }
            finally
            {
                // The input hold is released even if any restore step above throws.
                PanelInput.Free(PlayerId);
            }

            // Un-sabotage the panel so it's reusable.
            R.Set(Panel, "m_deity", null);
            // Through reflection, m_selectedItemType is set to its enum's zero value after m_deity
            // is cleared, and then the Redraw hook, if set, repaints the panel.
            var f = AccessTools.Field(typeof(MenuDeitySelectPlayer), "m_selectedItemType");
            f.SetValue(Panel, Enum.ToObject(f.FieldType, 0));
            if (SlotGods.Redraw != null) SlotGods.Redraw(Panel);
        }

        // Restores the lists' enabled state two frames later, unless the
        // editor has been reopened in the meantime.
        IEnumerator EnableListsLater()
        {
            // Two yields delay the restore by two frames.
            yield return null;
            yield return null;
            // If Begin reopened the editor meanwhile, the restore is skipped; m_enablePending
            // stays true, so the next End restores the flags first recorded.
            if (!IsOpen) RestoreListsEnabled();
        }

        void RestoreListsEnabled()
        {
            // Clearing the flag lets the next Begin read fresh enabled states.
            m_enablePending = false;
            for (int i = 0; i < 2; i++)
                if (m_lists[i]) m_lists[i].enabled = m_listEnabled[i];
        }

        void OnDisable()
        {
            // Turning the panel off while the editor is open closes it and fires onAbort; when
            // closed this does nothing.
            Abort();
        }

        public void Abort()
        {
            if (!IsOpen) return;
            End();
            // The callback is taken and cleared before it runs, so it fires at most once even if
            // it reopens or aborts again; its exceptions are logged, not rethrown.
            var cb = onAbort;
            onAbort = null;
            if (cb != null)
            {
                try { cb(); }
                catch (Exception e) { FurtherCore.Log.LogWarning("Slot editor abort: " + e.Message); }
            }
        }

        // ---------------- targets ----------------

        public void SetTitle(string t) { SlotArt.FitName(R.Get<TextMesh>(Panel, "m_name"), t, 46f); }

        // The portrait that survives this editor's screens. A live source is
        // re-asked while the editor is open, whenever the current clip is no
        // longer alive.
        public void SetPortraitFrom(Func<exSpriteAnimClip> source)
        {
            // Stored before the first read so CheckPortrait can ask the same source again later.
            m_portraitSource = source;
            SetPortrait(source != null ? source() : null);
        }

        public void SetPortrait(exSpriteAnimClip clip)
        {
            var por = R.Get<exSpriteAnimation>(Panel, "m_portrait");
            if (por == null) return;
            // A null clip hides the portrait outright.
            if (clip == null) { por.gameObject.SetActive(false); return; }
            // Stays hidden while the preview box covers it.
            por.gameObject.SetActive(m_previewBox == null);
            var g = por.GetComponent<Glitch>();
            if (g) g.enabled = false;
            SlotArt.SafePlay(por, clip);
        }

        void CheckPortrait()
        {
            // Uses unscaled time so the check keeps running while game time is paused.
            if (Time.unscaledTime < m_nextPortraitCheck) return;
            m_nextPortraitCheck = Time.unscaledTime + 0.25f;
            var por = R.Get<exSpriteAnimation>(Panel, "m_portrait");
            // A hidden portrait, for example one covered by the preview box, is left alone rather
            // than replayed.
            if (por == null || !por.gameObject.activeInHierarchy) return;
            var cur = por.GetCurrentAnimation();
            // Acts only once the playing clip is no longer alive; if the source yields nothing
            // SafePlay can play, the portrait is hidden.
            if (cur == null || SlotArt.Alive(cur.clip)) return;
            var src = m_portraitSource != null ? m_portraitSource() : null;
            if (!SlotArt.SafePlay(por, src))
                por.gameObject.SetActive(false);
        }

        /// <summary>
        /// At most one preview box exists; SetPreviewMonster creates it lazily, and SetPreviewBox
        /// and End destroy it.
        /// </summary>
        BoxView m_previewBox;

        public void SetPreviewMonster(Player p)
        {
            if (p == null)
            {
                SetPreviewBox(null);
                return;
            }
            // The first preview creates the box at (0, -46.5) with scale 1.5 and hides the
            // portrait it covers.
            if (m_previewBox == null)
            {
                m_previewBox = NewBox("Preview", m_root.transform, new Vector3(0f, -46.5f, 0f), 1.5f);
                var por = R.Get<exSpriteAnimation>(Panel, "m_portrait");
                if (por) por.gameObject.SetActive(false);
            }
            if (m_previewBox != null) m_previewBox.SetMonster(p, true);
        }

        /// <summary>
        /// Removes any preview box; Clear and SetPreviewMonster(null) both reach it.
        /// </summary>
        void SetPreviewBox(object none)
        {
            if (m_previewBox != null) { m_previewBox.Destroy(); m_previewBox = null; }
            var por = R.Get<exSpriteAnimation>(Panel, "m_portrait");
            // The IsOpen check keeps End's Clear from switching the portrait on; End restores its
            // recorded state itself.
            if (por && IsOpen) por.gameObject.SetActive(true);
        }

        public TextMesh NewText(Transform parent, string name, Vector3 local, Color col, TextAnchor anchor = TextAnchor.MiddleCenter)
        {
            return SlotArt.Text(m_textTemplate, parent, name, local, col, anchor);
        }

        public GUIText NewParagraph(Transform parent, string name, Vector3 local, float wrap, Color col)
        {
            var tm = SlotArt.Text(m_descTemplate, parent, name, local, col, TextAnchor.UpperCenter);
            // Adds a GUIText when the cloned text has none, so wrapping always works.
            var g = tm.GetComponent<GUIText>() ?? tm.gameObject.AddComponent<GUIText>();
            g.SetWrapWidth(wrap);
            return g;
        }

        public BoxView NewBox(string name, Transform parent, Vector3 local, float scale)
        {
            // Without a box template this gives null, and callers such as SetPreviewMonster then
            // skip the box.
            return m_boxTemplate ? BoxView.Create(m_boxTemplate, parent, name, local, scale) : null;
        }

        // ---------------- rows ----------------

        public Transform RowsRoot { get { return m_rowsRoot.transform; } }

        public T Add<T>(T row) where T : EdRow
        {
            // ui and root are set before Build so the row can create children under its own root,
            // placed at row.y under Rows.
            row.ui = this;
            row.root = new GameObject(row.GetType().Name);
            row.root.layer = m_root.layer;
            row.root.transform.SetParent(m_rowsRoot.transform, false);
            row.root.transform.localPosition = new Vector3(0, row.y, 0);
            row.Build();
            m_rows.Add(row);
            // The first row added takes focus whether or not it is focusable.
            if (m_rows.Count == 1) m_focus = 0;
            RefreshAll();
            return row;
        }

        public void Focus(EdRow row)
        {
            int i = m_rows.IndexOf(row);
            // Unknown rows and the row already focused are ignored, so no move sound plays for a
            // no-op.
            if (i < 0 || i == m_focus) return;
            m_focus = i;
            Sound(false);
            RefreshAll();
        }

        /// <summary>
        /// Null when there are no rows.
        /// </summary>
        public EdRow Focused { get { return m_focus >= 0 && m_focus < m_rows.Count ? m_rows[m_focus] : null; } }

        public void RefreshAll()
        {
            for (int i = 0; i < m_rows.Count; i++) m_rows[i].Refresh(i == m_focus);
        }

        public void Sound(bool action)
        {
            // Exceptions from audio are swallowed so a failed sound cannot break menu input.
            try { var s = action ? m_sndAction : m_sndMove; if (s) s.Play(); }
            catch { }
        }

        /// <summary>
        /// Update consumes this as a 0.24-second horizontal jitter of the whole root.
        /// </summary>
        public void Deny() { m_shake = 0.24f; }

        bool MoveFocus(int dir)
        {
            // Walks from the next index in direction dir, skipping unfocusable rows, with no wrap:
            // rows [a, label, b], focus 0, dir 1 skips the label and enters b with Enter(1); at an
            // edge it returns false silently.
            for (int i = m_focus + dir; i >= 0 && i < m_rows.Count; i += dir)
            {
                if (!m_rows[i].Focusable) continue;
                m_focus = i;
                Sound(false);
                RefreshAll();
                m_rows[i].Enter(dir);
                return true;
            }
            return false;
        }

        void Update()
        {
            // Gate on OUR state too: RedrawSlot tearing the panel down can leave
            // IsOpen true with a dead panel.
            if (!IsOpen || !Panel || !m_root) return;

            // Shake
            if (m_shake > 0f)
            {
                m_shake -= Time.unscaledDeltaTime;
                // The sign of sin(m_shake × 90) flips the offset between +1 and -1 as the timer
                // falls; on the frame it reaches zero dx is 0, which puts the root back at rest.
                float dx = m_shake > 0f ? (Mathf.Sign(Mathf.Sin(m_shake * 90f)) * 1f) : 0f;
                m_root.transform.localPosition = m_rootBase + new Vector3(dx, 0, 0);
            }

            // Don't act on the frame the panel opened.
            if (Time.frameCount <= m_openFrame + 1) return;

            // Without a player record no input is read this frame.
            var p = SystemPlayers.GetPlayer(PlayerId);
            if (p == null) return;
            bool mouse = p.ControllerId == eController.Mouse;

            // Animate cycle dots here so ANY menu refresh can recolour them.
            foreach (var r in m_rows)
            {
                // Cycle rows tick every frame, focused or not.
                var c = r as CycleRow;
                if (c != null) c.Tick();
            }
            // Runs after the early returns above, so only while the editor is open on a live
            // panel.
            CheckPortrait();

            var f = Focused;

            // Remote menu mouse: hovering focuses a row, and Accept clicks the
            // hovered row.
            Vector2 rm;
            // Only when the local controller is not a mouse; if neither Back nor Accept is
            // pressed, control falls through to the keyboard handling below.
            if (!mouse && CrawlFurther.Compat.CompatOnline.RemoteMenuMouse(PlayerId, out rm))
            {
                // Hovering a focusable row moves focus to it, with a sound and a refresh.
                for (int i = 0; i < m_rows.Count; i++)
                    if (m_rows[i].Focusable && m_rows[i].Hover(rm) && i != m_focus)
                    { m_focus = i; Sound(false); RefreshAll(); }
                f = Focused;
                if (SystemInput.InputDown(eInput.Back, PlayerId))
                { Sound(false); if (onBack != null) onBack(); return; }
                if (SystemInput.InputDown(eInput.Accept, PlayerId))
                {
                    // Accept clicks only when the pointer is over the focused row.
                    if (f != null && f.Hover(rm)) f.Click(rm);
                    return;
                }
            }

            if (mouse)
            {
                Vector2 mp = SystemInput.GetMousePos();
                // Hover focus works as in the remote path, then the left button clicks the row
                // under the pointer.
                for (int i = 0; i < m_rows.Count; i++)
                    if (m_rows[i].Focusable && m_rows[i].Hover(mp) && i != m_focus)
                    { m_focus = i; Sound(false); RefreshAll(); }
                f = Focused;

                if (Input.GetMouseButtonDown(0) && f != null && f.Hover(mp)) f.Click(mp);
                float w = Input.GetAxis("Mouse ScrollWheel");
                // Wheel up (positive) becomes -1 and down becomes +1: w = 0.1 calls Wheel(-1) on
                // the hovered focused row.
                if (Mathf.Abs(w) > 0.01f && f != null && f.Hover(mp)) f.Wheel(w > 0 ? -1 : 1);

                if (SystemInput.InputDown(eInput.Back, PlayerId))
                    { Sound(false); if (onBack != null) onBack(); }
                // Mouse players never reach the keyboard navigation below.
                return;
            }

            // Keyboard / gamepad
            if (SystemInput.InputDown(eInput.Back, PlayerId))
            {
                Sound(false);
                if (onBack != null) onBack();
                return;
            }
            if (f == null) return;

            if (SystemInput.InputDown(eInput.Up, PlayerId))
            {
                // The row gets the first chance to use Up or Down; only when it returns false does
                // focus move to another row.
                if (!f.Up()) MoveFocus(-1);
            }
            else if (SystemInput.InputDown(eInput.Down, PlayerId))
            {
                if (!f.Down()) MoveFocus(1);
            }
            else if (SystemInput.InputDown(eInput.Left, PlayerId)) { f.Step(-1); }
            else if (SystemInput.InputDown(eInput.Right, PlayerId)) { f.Step(1); }
            else if (SystemInput.InputDown(eInput.Accept, PlayerId) || SystemInput.InputDown(eInput.Jump, PlayerId))
            {
                // Both Accept and Jump press the focused row.
                f.Press();
            }
        }

        /// <summary>
        /// Moves to the next focusable row below, doing nothing at the last one.
        /// </summary>
        public void Next() { MoveFocus(1); }

        public void FocusRow(EdRow r)
        {
            // Unlike Focus, plays no sound and refreshes even when the row is already focused.
            int i = m_rows.IndexOf(r);
            if (i >= 0) { m_focus = i; RefreshAll(); }
        }
    }

    // Small badge of the perk god, drawn at the corner of the panel's portrait.
    public class SlotGodBadge : MonoBehaviour
    {
        // Badge size relative to the portrait; used for both placement and the
        // Build scale.
        public const float Scale = 0.45f;

        MenuDeitySelectPlayer m_panel;
        exSpriteAnimation m_portrait;
        Renderer m_portraitR;
        exSprite m_badge;
        Renderer m_badgeR;
        /// <summary>
        /// -1 until Attach reads the panel's m_playerId.
        /// </summary>
        int m_playerId = -1;

        internal static void Attach(MenuDeitySelectPlayer panel)
        {
            // Adds at most one badge per panel; the player id and portrait are read once here.
            if (panel.GetComponent<SlotGodBadge>() != null) return;
            var b = panel.gameObject.AddComponent<SlotGodBadge>();
            b.m_panel = panel;
            b.m_playerId = R.Get<int>(panel, "m_playerId");
            b.m_portrait = R.Get<exSpriteAnimation>(panel, "m_portrait");
            // Hide with the portrait, or the icon floats over the menus.
            b.m_portraitR = b.m_portrait ? b.m_portrait.GetComponent<Renderer>() : null;
        }

        /// <summary>
        /// Each frame hides the badge when no perk god applies, otherwise builds it on first need,
        /// plays that god's portrait clip on it and moves it into place.
        /// </summary>
        void LateUpdate()
        {
            // Without the PerkGodOf hook no badge is ever shown.
            Deity show = SlotGods.PerkGodOf != null ? PerkShown() : null;
            exSpriteAnimClip key = show != null ? show.GetPortraitAnim() : null;
            if (key == null)
            {
                if (m_badgeR != null && m_badgeR.enabled) m_badgeR.enabled = false;
                return;
            }
            if (m_badge == null) Build();
            if (m_badge == null) return;
            SlotArt.Play(m_badge, key);
            Bounds b = m_portraitR.bounds;
            var t = m_badge.transform;
            // Places the badge at the portrait's right edge, raised from the bottom by half the
            // badge's height: with min.y 0 and size.y 100 it sits at y 22.5, keeping its own z.
            var want = new Vector3(b.max.x, b.min.y + b.size.y * Scale * 0.5f, t.position.z);
            // Only moves it when it is off by more than 0.01 units.
            if ((t.position - want).sqrMagnitude > 0.0001f) t.position = want;
            if (!m_badgeR.enabled) m_badgeR.enabled = true;
        }

        // The perk god of the god the player's panel shows, or null when the
        // portrait is hidden or shows anything but that god's own clip.
        Deity PerkShown()
        {
            // A portrait that is inactive or has its renderer off gives no badge.
            if (m_portrait == null || m_portraitR == null || !m_portrait.gameObject.activeInHierarchy || !m_portraitR.enabled)
                return null;
            var pd = SystemPlayers.GetPlayer(m_playerId);
            Deity pg = pd != null ? pd.GetDeity() : null;
            if (pg == null) return null;
            exSpriteAnimState cur = m_portrait.GetCurrentAnimation();
            // Only the player's own deity clip counts, so a preview or any other clip on the
            // portrait gives no badge.
            if (cur == null || cur.clip == null || cur.clip != pg.GetPortraitAnim()) return null;
            return SlotGods.PerkGodOf(pg);
        }

        void Build()
        {
            var e = SlotArt.Sprite("ModSlotGodPerk", m_portrait.transform, new Vector3(0, 0, -1.2f), null, exPlane.Anchor.MidCenter);
            var pe = m_portrait.GetComponent<exSprite>();
            // Uses the portrait sprite's scale times Scale, matching the half-height offset used
            // in placement.
            e.scale = (pe ? pe.scale : Vector2.one) * Scale;
            m_badge = e;
            m_badgeR = e.GetComponent<Renderer>();
        }
    }

    // Hooks filled in by the god-page module.
    public static class SlotGods
    {
        public static Action<MenuDeitySelectPlayer, MenuTextMenu> AddEntries;
        public static Action<MenuDeitySelectPlayer> HideExtras;
        public static Action<MenuDeitySelectPlayer> Redraw;
        public static Func<Deity, SlotTier> TierOf;
        public static Func<Deity, List<string>> PageGodsOf;
        public static Func<Deity, Deity> PerkGodOf;
        public static Func<SlotTier, Deity, exSpriteAnimClip> PortraitFor;

        /// <summary>
        /// Normal when the hook is unset or the deity is null.
        /// </summary>
        public static SlotTier Tier(Deity d) { return TierOf != null && d != null ? TierOf(d) : SlotTier.Normal; }

        public static exSpriteAnimClip Portrait(SlotTier tier, Deity perkGod, exSpriteAnimClip fallback)
        {
            // Falls back when the hook is unset, the perk god is null, the hook returns null or it
            // throws (logged).
            if (PortraitFor == null || perkGod == null) return fallback;
            try { return PortraitFor(tier, perkGod) ?? fallback; }
            catch (Exception e) { FurtherCore.Log.LogWarning("Slot god portrait: " + e.Message); return fallback; }
        }
    }

    // Lock overlay on a panel's portrait, scaled like the portrait.
    public class SlotLock : MonoBehaviour
    {
        exSprite m_spr;
        float m_shake;

        /// <summary>
        /// Creates a single lock sprite under the portrait, inactive, at z -1.5 to sit in front;
        /// later calls find it even when inactive, and a panel without a portrait gives null.
        /// </summary>
        public static SlotLock For(MenuDeitySelectPlayer panel)
        {
            var por = R.Get<exSpriteAnimation>(panel, "m_portrait");
            if (por == null) return null;
            // Reuse an existing lock, even an inactive one.
            var found = por.GetComponentInChildren<SlotLock>(true);
            if (found != null) return found;
            var s = SlotArt.Sprite("ModSlotLock", por.transform, new Vector3(0, 0, -1.5f),
                SlotArt.Clip("SlotLockOverlay", "Idle", true), exPlane.Anchor.MidCenter);
            // Copies the portrait sprite's scale so the overlay covers it at the same size.
            s.scale = por.GetComponent<exSprite>().scale;
            var l = s.gameObject.AddComponent<SlotLock>();
            l.m_spr = s;
            s.gameObject.SetActive(false);
            return l;
        }

        public static void Show(MenuDeitySelectPlayer panel, bool on)
        {
            var l = For(panel);
            // Switches the active state only when it differs from the requested one.
            if (l && l.gameObject.activeSelf != on) l.gameObject.SetActive(on);
        }

        public static void Deny(MenuDeitySelectPlayer panel)
        {
            var l = For(panel);
            if (l == null) return;
            // Forces the lock visible and plays Shake for 0.3 seconds; Update then returns it to
            // Idle, and it stays visible.
            l.gameObject.SetActive(true);
            l.m_shake = 0.3f;
            SlotArt.Play(l.m_spr, SlotArt.Clip("SlotLockOverlay", "Shake", true));
            // A denied tap also flashes the portrait red.
            var por = R.Get<exSpriteAnimation>(panel, "m_portrait");
            var tint = por ? por.GetComponent<ColorTinterBase>() : null;
            if (tint != null)
                tint.StartFlash(new ColorTinterBase.FlashTintData
                {
                    m_colour = SlotArt.Bad, m_duration = 0.24f, m_rate = 0.08f
                });
        }

        void Update()
        {
            // Counts down in unscaled time and switches back to the Idle clip on the frame the
            // timer reaches zero.
            if (m_shake <= 0f) return;
            m_shake -= Time.unscaledDeltaTime;
            if (m_shake <= 0f) SlotArt.Play(m_spr, SlotArt.Clip("SlotLockOverlay", "Idle", true));
        }
    }
}
