/*
 * Builds a row of alternative ghost choices for one player's current ghost form and places it over
 * the panel's monster plates, which it hides while the row is active and restores afterwards. Show
 * creates the root on first use, hides the plates, and rebuilds the entries and box layout only
 * when the form changes. Step, Point and SetFocus move the cursor, play a sound and then call
 * Refresh, which redraws portraits, silhouettes and frames. Tick runs the shake started by Deny.
 * Portrait scale factors come from measured art sizes, which are cached per atlas.
 */
using System.Collections.Generic;
using CrawlFurther.Ghosts;
using CrawlFurther.Gods;
using CrawlFurther.UI;
using CrawlFurther.Util;
using UnityEngine;
namespace CrawlFurther.Content.Heroes
{
    public class GhostBlobRow
    {
        /// <summary>
        /// One box per slot ever needed; boxes are reused and extra ones are deactivated rather
        /// than destroyed.
        /// </summary>
        private readonly List<BoxView>   m_boxes = new List<BoxView>();
        /// <summary>
        /// Parallel to m_boxes: each image's scale at creation, which FitTo multiplies by its fit
        /// factor.
        /// </summary>
        private readonly List<Vector2>   m_baseScale = new List<Vector2>();
        private readonly List<GhostBlobDef> m_entries = new List<GhostBlobDef>();
        /// <summary>
        /// Only objects this row switched off, so Hide can restore exactly those and nothing that
        /// was already inactive.
        /// </summary>
        private readonly List<GameObject> m_hidden = new List<GameObject>();
        private readonly MenuDeitySelectPlayer m_panel;
        private readonly int m_pid;
        private GameObject m_root;
        private GhostFormDef m_form;
        private Vector3 m_centre;
        /// <summary>
        /// Remaining shake time in unscaled seconds; Deny sets it and Tick counts it down to zero.
        /// </summary>
        private float   m_shake;
        private AudioCue m_sndMove, m_sndAction;
        private const float Scale = 0.8f, Pitch = 9.5f;
        private const float FitW = 16f, FitH = 14f;
        public int    Cursor { get; private set; }
        public bool   Focused { get; private set; }
        /// <summary>
        /// A form with one choice or none has nothing to pick, so the row stays hidden.
        /// </summary>
        public bool   Shown { get { return m_entries.Count > 1; } }
        public GhostBlobRow(MenuDeitySelectPlayer panel, int playerId)
        {
            m_panel = panel; m_pid = playerId;
            MenuItemImage proto = R.Get<MenuItemImage>(panel, "m_prefabMenuItem");
            // Without the prototype both cues stay null and Sound plays nothing.
            if (proto != null) { m_sndMove = R.Get<AudioCue>(proto, "m_soundOnSelect");
                                 m_sndAction = R.Get<AudioCue>(proto, "m_soundOnAction"); }
        }
        public GhostBlobDef AtCursor { get { return Cursor >= 0 && Cursor < m_entries.Count ? m_entries[Cursor] : null; } }
        public bool CursorOpen { get { return GhostBlobs.IsOpen(AtCursor); } }
        public GhostFormDef Form { get { return m_form; } }
        public void Show(GhostFormDef form)
        {
            if (m_root == null && !Build()) return;
            HidePlates();
            // The entries, layout and cursor are rebuilt only for a new form, so showing the same
            // form again keeps the cursor where it was.
            if (form != m_form)
            {
                m_form = form;
                m_entries.Clear(); m_entries.AddRange(GhostBlobs.ChoicesFor(form));
                // Focus is dropped when the new form hides the row, so input cannot stay on an
                // invisible row.
                if (!Shown) Focused = false;
                Lay();
                CursorToPick();
            }
            m_root.SetActive(Shown);
            Refresh();
        }
        public void Hide()
        {
            Focused = false;
            if (m_root != null) m_root.SetActive(false);
            // Reactivates the hidden plates and empties the list, so a later Show records them
            // again.
            foreach (GameObject g in m_hidden) if (g != null) g.SetActive(true);
            m_hidden.Clear();
        }
        public void Destroy()
        {
            Hide();
            foreach (BoxView b in m_boxes) b.Destroy();
            m_boxes.Clear();
            if (m_root != null) Object.Destroy(m_root);
            m_root = null; m_form = null;
        }
        public void SetFocus(bool on)
        {
            if (Focused == on) return;
            Focused = on;
            // On losing focus the cursor returns to the player's current choice.
            if (!on) CursorToPick();
            Sound(false);
            Refresh();
        }
        public bool Step(int dir)
        {
            // Clamps instead of wrapping: at entry 0, a step of -1 stays at 0, so the method
            // returns false and plays no sound.
            int i = Mathf.Clamp(Cursor + dir, 0, m_entries.Count - 1);
            if (i == Cursor) return false;
            Cursor = i; Sound(false); Refresh();
            return true;
        }
        public void Point(int i)
        {
            // Out-of-range indices and the current index are ignored, so hovering the same box
            // does not repeat the sound.
            if (i < 0 || i >= m_entries.Count || i == Cursor) return;
            Cursor = i; Sound(false); Refresh();
        }
        public void CursorToPick() { Cursor = Mathf.Max(0, PickIndex()); }
        public int HitTest(Vector2 world)
        {
            // Returns -1 while the row is hidden; otherwise it returns the first active box whose
            // world rectangle holds the point.
            if (m_root == null || !m_root.activeInHierarchy || !Shown) return -1;
            for (int i = 0; i < m_boxes.Count && i < m_entries.Count; i++)
                if (m_boxes[i].root != null && m_boxes[i].root.activeSelf && m_boxes[i].WorldRect().Contains(world)) return i;
            return -1;
        }
        /// <summary>
        /// Starts a shake of 0.24 seconds.
        /// </summary>
        public void Deny() { m_shake = 0.24f; }
        public void Sound(bool action)
        {
            // Audio failures are swallowed so that a sound cannot interrupt menu input.
            try { AudioCue c = action ? m_sndAction : m_sndMove; if (c != null) c.Play(); }
            catch { }
        }
        public void Tick()
        {
            if (m_root == null || m_shake <= 0f) return;
            m_shake -= Time.unscaledDeltaTime;
            // While time remains, the offset jumps between -1 and +1 as the sign of
            // sin(m_shake*90) flips; when time runs out it is 0, which puts the row back on
            // m_centre. Unscaled time keeps the shake going when the time scale is changed.
            float off = m_shake > 0f ? Mathf.Sign(Mathf.Sin(m_shake * 90f)) : 0f;
            m_root.transform.localPosition = m_centre + new Vector3(off, 0f, 0f);
        }
        public string Name()
        {
            GhostBlobDef d = AtCursor;
            return d == null ? "" : d.name.ToUpperInvariant();
        }
        public string Text()
        {
            GhostBlobDef d = AtCursor;
            if (d == null) return "";
            if (!GhostBlobs.IsOpen(d))
            {
                UnlockDef u = Unlocks.Find(d.unlock);
                // A locked entry shows its unlock text and short progress, or just "Locked" when
                // no unlock definition is found.
                return u != null ? u.text + "  " + Unlocks.ProgressShort(u.id) : "Locked";
            }
            return GhostControls.Personalise(d.summary, GhostControls.Name(m_pid));
        }
        private bool Build()
        {
            exSprite[] plates = R.Get<exSprite[]>(m_panel, "m_monsters");
            if (plates == null || plates.Length == 0 || plates[0] == null) return false;
            Vector3 mid = Vector3.zero; int n = 0;
            // Averages the world positions of the plates' parents; plates[0] was checked to be
            // non-null, so n is at least 1.
            foreach (exSprite p in plates) if (p != null) { mid += p.transform.parent.position; n++; }
            m_centre = m_panel.transform.InverseTransformPoint(mid / n);
            // Depth comes from the first plate alone, so the row sits at the plates' depth instead
            // of at an averaged depth.
            m_centre.z = m_panel.transform.InverseTransformPoint(plates[0].transform.parent.position).z;
            m_root = new GameObject("ModGhostBlobRow");
            m_root.layer = m_panel.gameObject.layer;
            m_root.transform.SetParent(m_panel.transform, false);
            m_root.transform.localPosition = m_centre;
            return true;
        }
        private void HidePlates()
        {
            exSprite[] plates = R.Get<exSprite[]>(m_panel, "m_monsters");
            if (plates != null) foreach (exSprite p in plates) if (p != null) Hide(p.transform.parent.gameObject);
            // The plates' grandparent may also hold an extra object named ModMonster4, which is
            // hidden with them.
            Transform holder = plates != null && plates.Length > 0 && plates[0] != null ? plates[0].transform.parent.parent : null;
            Transform hub = holder != null ? holder.Find("ModMonster4") : null;
            if (hub != null) Hide(hub.gameObject);
        }
        private void Hide(GameObject g)
        {
            // Inactive objects are skipped and not recorded, so Hide() never switches on something
            // this row did not switch off.
            if (g == null || !g.activeSelf) return;
            g.SetActive(false);
            m_hidden.Add(g);
        }
        private void Lay()
        {
            exSprite[] plates = R.Get<exSprite[]>(m_panel, "m_monsters");
            GameObject parent = plates[0].transform.parent.gameObject;
            while (m_boxes.Count < m_entries.Count)
            {
                // New boxes are built from the first plate's parent and start at the origin; their
                // positions are set in the loop below.
                BoxView b = BoxView.Create(parent, m_root.transform, "Blob" + m_boxes.Count, Vector3.zero, Scale);
                m_boxes.Add(b);
                m_baseScale.Add(b.img != null ? b.img.scale : Vector2.one);
            }
            for (int i = 0; i < m_boxes.Count; i++)
            {
                bool on = i < m_entries.Count;
                m_boxes[i].root.SetActive(on);
                // Centres the row: with 3 entries and a pitch of 9.5 the boxes land at x = -9.5, 0
                // and 9.5.
                if (on) m_boxes[i].root.transform.localPosition
                    = new Vector3((i - (m_entries.Count - 1) * 0.5f) * Pitch, 0f, 0f);
            }
        }
        public void Refresh()
        {
            if (m_root == null) return;
            PlayerData    pd = Player;
            int pick = PickIndex();
            for (int i = 0; i < m_entries.Count && i < m_boxes.Count; i++)
            {
                BoxView      b = m_boxes[i];
                GhostBlobDef e = m_entries[i];
                bool atCur = Focused && i == Cursor;
                // A locked entry shows a dark clip, scaled to fit that clip's own frames.
                if (!GhostBlobs.IsOpen(e))
                {
                    exSpriteAnimClip dark = Dark(e);
                    FitTo(i, Fit(dark));
                    b.SetClip(dark);
                }
                else
                {
                    GameObject src = GhostBlobs.Prefab(e, pd);
                    Player pl = src != null ? src.GetComponent<Player>() : null;
                    // An open entry is fitted to its portrait animation, or its idle animation if
                    // there is none, together with its run animation; when no Player is found the
                    // factor is 1. When the scale changed, the box is first cleared with
                    // SetMonster(null, false) and then set again.
                    if (FitTo(i, pl != null ? Fit(R.Get<exSpriteAnimClip>(pl, "m_portraitAnim") ?? pl.GetIdleAnim(), pl.GetRunAnim()) : 1f)) b.SetMonster(null, false);
                    b.SetMonster(pl, atCur);
                }
                string tier = m_form != null && m_form.tier == SlotTier.Gold ? "Gold" : "Silver";
                // The cursor frame (Gold or Silver by form tier) appears only while focused; the
                // player's current pick gets the plain Slot frame; all other boxes get no frame.
                b.SetFrame(atCur
                    ? SlotArt.Clip("EdCell", tier, true)
                    : i == pick ? SlotArt.Clip("EdCell", "Slot", true) : null);
            }
        }
        private bool FitTo(int i, float k)
        {
            exSprite img = m_boxes[i].img;
            if (img == null) return false;
            Vector2 was = img.scale;
            // Keeps the sign of the current scale so that mirrored images stay mirrored, and
            // applies k to the magnitude of the base scale.
            Vector2 lift = new Vector2(Mathf.Sign(was.x) * Mathf.Abs(m_baseScale[i].x) * k,
                                       Mathf.Sign(was.y) * Mathf.Abs(m_baseScale[i].y) * k);
            // Returns false when the change is negligible, so callers know nothing changed.
            if ((lift - was).sqrMagnitude < 1e-6f) return false;
            img.scale = lift;
            return true;
        }
        private static float Fit(params exSpriteAnimClip[] clips)
        {
            float w = 0f, h = 0f;
            foreach (exSpriteAnimClip c in clips)
            {
                if (c == null || c.frameInfos == null) continue;
                foreach (exSpriteAnimClip.FrameInfo f in c.frameInfos)
                {
                    Vector2 s = ArtSize(f.atlas, f.index);
                    w = Mathf.Max(w, s.x); h = Mathf.Max(h, s.y);
                }
            }
            // The largest frame sets the factor, and the factor never goes above 1: frames of at
            // most 32x20 give min(1, 16/32, 14/20) = 0.5, while 10x10 art stays at 1. If no frames
            // can be measured, the factor is 1.
            return w <= 0f || h <= 0f ? 1f : Mathf.Min(1f, FitW / w, FitH / h);
        }
        private static Vector2 ArtSize(exAtlas atlas, int index)
        {
            if (atlas == null || atlas.elements == null || index < 0 || index >= atlas.elements.Length) return Vector2.zero;
            exAtlas.Element e = atlas.elements[index];
            Vector2[] cache;
            // One cache slot per atlas element; a slot of zero means not yet measured, so an
            // element that really measures zero is measured again on every call.
            if (!s_artSize.TryGetValue(atlas, out cache)) s_artSize[atlas] = cache = new Vector2[atlas.elements.Length];
            if (cache[index] != Vector2.zero) return cache[index];
            Vector2 size = new Vector2(e.trimRect.width, e.trimRect.height);
            Texture2D tex = atlas.texture;
            // Only untrimmed, unrotated elements are scanned for visible pixels; all others use
            // the size of their trim rectangle.
            if (Mathf.Approximately(e.trimRect.width, e.originalWidth)
             && Mathf.Approximately(e.trimRect.height, e.originalHeight)
             && tex != null && !e.rotated)
            {
                try
                {
                    int x = Mathf.RoundToInt(e.coords.x * tex.width), y = Mathf.RoundToInt(e.coords.y * tex.height);
                    int w = Mathf.RoundToInt(e.coords.width * tex.width), h = Mathf.RoundToInt(e.coords.height * tex.height);
                    Color[] pixels = tex.GetPixels(x, y, w, h);
                    int minX = w, minY = h, maxX = -1, maxY = -1;
                    // Finds the bounds of pixels with alpha above zero: minX and maxX are the lowest
                    // and highest columns, minY and maxY the lowest and highest rows. Columns 3 to 10
                    // and rows 2 to 5 give a size of 8x4.
                    for (int j = 0; j < h; j++) for (int k = 0; k < w; k++) if (pixels[j * w + k].a > 0f)
                    { minX = Mathf.Min(minX, k); maxX = Mathf.Max(maxX, k); minY = Mathf.Min(minY, j); maxY = Mathf.Max(maxY, j); }
                    if (maxX >= 0) size = new Vector2(maxX - minX + 1, maxY - minY + 1);
                }
                catch { }
            }
            cache[index] = size;
            return size;
        }
        /// <summary>
        /// A choice that is null or not in the list gives an index of -1, which is raised to 0, so
        /// the first entry counts as the pick.
        /// </summary>
        private int PickIndex() { return Mathf.Max(0, m_entries.IndexOf(GhostBlobs.ChoiceFor(Player, m_form))); }
        private static readonly Dictionary<string, exSpriteAnimClip> s_dark = new Dictionary<string, exSpriteAnimClip>();
        private static readonly Dictionary<exAtlas, Vector2[]> s_artSize = new Dictionary<exAtlas, Vector2[]>();
        private static exSpriteAnimClip Dark(GhostBlobDef d)
        {
            exSpriteAnimClip c;
            // Clips are cached by art key and reused while SlotArt.Alive accepts them; otherwise
            // they are built again.
            if (d.art != null && s_dark.TryGetValue(d.art, out c) && SlotArt.Alive(c)) return c;
            Art.SpriteSheet sheet = d.art != null ? Art.SpriteSheets.Get(d.art) : null;
            if (sheet == null) return null;
            // Uses the first frame of Portrait when the sheet has it, otherwise the first frame of
            // Idle.
            string anim = sheet.Has("Portrait") ? "Portrait" : "Idle";
            c = Silhouette.Clip(sheet, sheet.Anim(anim).frames[0], "ModBlobLocked_" + d.art);
            if (c != null) { ModMark.MarkArt(c.frameInfos[0].atlas); s_dark[d.art] = c; }
            return c;
        }
        /// <summary>
        /// Lookup failures give null, which the code that uses it receives in place of player data.
        /// </summary>
        private PlayerData Player { get { try { return SystemPlayers.GetPlayer(m_pid); } catch { return null; } } }
    }
}
