/*
 * Draws small countdown rows beside each player's GUI from the per-player lists in HudTimers. A
 * single persistent instance, created on demand by Ensure, does the work in LateUpdate. Every half
 * second of unscaled time, Look rescans the scene for GUIPlayer objects, creates or drops
 * per-player panels, and measures each GUI's bounds and how far right its rows may extend. Every
 * frame, Draw fills, measures and positions one item per timer entry. Items are cloned from the
 * player's name text and an icon template, so Build must find those before MakeItem runs. With no
 * timers, or while paused, every row is hidden.
 */
using System.Collections.Generic;
using CrawlFurther.Art;
using UnityEngine;

namespace CrawlFurther.UI
{
    /// <summary>
    /// Keeps small countdown labels beside the HUD of players who have timers.
    /// </summary>
    internal class HudTimerView : MonoBehaviour
    {
        /// <summary>
        /// Must equal the length of HudTimers.Players, because Draw indexes that array with the
        /// same ids.
        /// </summary>
        const int Players = 4;
        /// <summary>
        /// Seconds of unscaled time between rescans in Look.
        /// </summary>
        const float LookEvery = 0.5f;
        const float PausedAlpha = 0.45f;
        /// <summary>
        /// Set once by Ensure; its GameObject survives scene loads.
        /// </summary>
        static HudTimerView s_inst;

        /// <summary>
        /// Indexed by player id; a slot is null when, at the last Look, that player had no active
        /// GUI or had no timers while no panel existed.
        /// </summary>
        readonly Panel[] m_panels = new Panel[Players];
        float m_nextLook;
        bool m_shown;
        /// <summary>
        /// Templates shared by all panels, refreshed by each Build and read by MakeItem and
        /// MakeText.
        /// </summary>
        TextMesh m_nameRef;
        exSprite m_iconRef;

        /// <summary>
        /// One countdown row: an icon, a text and its drop shadow under one root. shown caches the
        /// displayed whole-second value and alpha caches the applied alpha, both starting at -1 so
        /// the first update always applies; measured turns true once the row's mesh bounds can be
        /// used, and tries counts frames spent waiting for an icon's bounds.
        /// </summary>
        sealed class Item
        {
            public GameObject root;
            public exSprite icon;
            public Renderer iconR;
            public TextMesh text;
            public TextMesh shadow;
            public Renderer textR;
            public Renderer shadowR;
            public SpriteSheet sheet;
            public int shown = -1;
            public float alpha = -1f;
            public bool measured;
            public int tries;
        }

        /// <summary>
        /// Per-player state: the GUI the panel belongs to, the container parented under it, the
        /// cached bounds of the GUI's own renderers, and limitRight, the world x that rows placed
        /// to the right must stay left of.
        /// </summary>
        sealed class Panel
        {
            public GUIPlayer gp;
            public GameObject root;
            public readonly System.Collections.Generic.List<Item> items = new List<Item>();
            public Bounds bounds;
            public bool hasBounds;
            public float limitRight;
        }

        /// <summary>
        /// Safe to call repeatedly; HudTimers.Set calls it so the view exists once any timer is
        /// set.
        /// </summary>
        public static void Ensure()
        {
            if (s_inst != null)
                return;
            var go = new GameObject("CrawlFurther.HudTimers");
            Object.DontDestroyOnLoad(go);
            s_inst = go.AddComponent<HudTimerView>();
        }

        static bool Paused()
        {
            // Zero timescale counts as paused; if querying the SystemTime singleton throws, the
            // game is treated as not paused.
            if (Time.timeScale <= 0f)
                return true;
            try { return Singleton<SystemTime>.HasInstance() && SystemTime.Paused; }
            catch { return false; }
        }

        void LateUpdate()
        {
            // m_shown ensures the rows are hidden once, not on every idle frame.
            if (!HudTimers.Any || Paused())
            {
                if (m_shown)
                    HideAll();
                return;
            }

            try
            {
                if (Time.unscaledTime >= m_nextLook)
                {
                    // Unscaled time keeps the rescan interval fixed when the timescale changes.
                    m_nextLook = Time.unscaledTime + LookEvery;
                    Look();
                }

                // Draw runs every frame even between rescans, using the panels and bounds from the
                // last Look.
                for (int id = 0; id < Players; ++id)
                    Draw(id);
                m_shown = true;
            }
            catch (System.Exception e)
            {
                FurtherCore.Log.LogWarning("HUD timers: " + e.Message);
                // After a failure the next rescan waits five seconds, though Draw still runs each
                // frame.
                m_nextLook = Time.unscaledTime + 5f;
            }
        }

        void HideAll()
        {
            m_shown = false;
            foreach (var p in m_panels)
            {
                if (p == null)
                    continue;
                foreach (var it in p.items)
                    Show(it, false);
            }
        }

        void Look()
        {
            // Slot i holds the active GUI reporting player id i; if two report the same id, the
            // one found later wins.
            var gps = new GUIPlayer[Players];
            foreach (var gp in Object.FindObjectsOfType<GUIPlayer>())
            {
                int id = gp.GetPlayerId();
                if (id >= 0 && id < Players && gp.gameObject.activeInHierarchy)
                    gps[id] = gp;
            }

            for (int i = 0; i < Players; ++i)
            {
                var p = m_panels[i];
                // The GUI has gone or been replaced, so the container and its items are destroyed
                // and the panel is rebuilt for the new GUI.
                if (p != null && !ReferenceEquals(p.gp, gps[i]))
                {
                    if (p.root != null) Object.Destroy(p.root);
                    p = m_panels[i] = null;
                }
                // A panel is created only for a player with a GUI and at least one timer. An
                // existing panel is kept when its list empties, and Draw then hides its rows.
                if (p == null && gps[i] != null && HudTimers.Players[i].Count > 0)
                    p = m_panels[i] = new Panel { gp = gps[i] };
                if (p != null)
                    p.hasBounds = Measure(p.gp, p.root, out p.bounds);
            }

            var cam = Camera();
            // World x of the right screen edge, sampled one unit past the near plane; with no
            // camera there is no limit.
            float camRight = cam != null
                ? cam.ViewportToWorldPoint(new Vector3(1f, 0.5f, cam.nearClipPlane + 1f)).x
                : float.MaxValue;
            for (int i = 0; i < Players; ++i)
            {
                var p = m_panels[i];
                if (p == null || !p.hasBounds)
                    continue;
                p.limitRight = camRight;
                for (int j = 0; j < Players; ++j)
                {
                    if (j == i || gps[j] == null)
                        continue;
                    Bounds other;
                    var op = m_panels[j];
                    if (op != null && op.hasBounds)
                        other = op.bounds;
                    else if (!Measure(gps[j], null, out other))
                        continue;
                    // Only HUDs whose left edge lies right of this panel's centre set a limit.
                    // Example: centre x=0, screen edge 5, a neighbour with min.x=3 gives
                    // limitRight 3; a neighbour at min.x=-4 is ignored.
                    if (other.min.x > p.bounds.center.x)
                        p.limitRight = Mathf.Min(p.limitRight, other.min.x);
                }
            }
        }

        Camera Camera()
        {
            // Prefers the ScreenAlign camera of any panel's GUI and falls back to the level's GUI
            // camera; any exception gives null.
            foreach (var p in m_panels)
            {
                var align = p != null && p.gp != null ? p.gp.GetComponent<ScreenAlign>() : null;
                if (align != null && align.m_camera != null)
                    return align.m_camera;
            }
            try { return Singleton<SystemLevel>.HasInstance() ? SystemLevel.GetCameraGUI() : null; }
            catch { return null; }
        }

        /// <summary>World bounds of the active meshes under a player GUI (icon, text, effects).</summary>
        static bool Measure(GUIPlayer gp, GameObject skip, out Bounds bounds)
        {
            bounds = default(Bounds);
            bool any = false;
            foreach (var r in gp.GetComponentsInChildren<Renderer>())
            {
                // Disabled renderers, renderers under skip, and renderers with no width and no
                // height are left out; if none remain, it returns false with default bounds.
                if (!r.enabled || !r.gameObject.activeInHierarchy)
                    continue;
                if (skip != null && r.transform.IsChildOf(skip.transform))
                    continue;
                var b = r.bounds;
                if (b.size.x <= 0f && b.size.y <= 0f)
                    continue;
                if (!any) { bounds = b; any = true; }
                else bounds.Encapsulate(b);
            }
            return any;
        }

        void Draw(int id)
        {
            var p = m_panels[id];
            var list = HudTimers.Players[id];
            if (p == null)
                return;
            // Rows are hidden when the GUI has become inactive since Look, could not be measured,
            // or has no timers.
            if (p.gp == null || !p.gp.gameObject.activeInHierarchy || !p.hasBounds || list.Count == 0)
            {
                foreach (var it in p.items)
                    Show(it, false);
                return;
            }

            // Build runs when the container is missing, or when more items are needed and no name
            // template exists yet. If it fails, nothing is drawn this frame and it is tried again
            // on the next.
            if ((p.root == null || (m_nameRef == null && p.items.Count < list.Count)) && !Build(p))
                return;

            // Items only grow in number; rows beyond the current entry count are hidden rather
            // than destroyed.
            while (p.items.Count < list.Count)
                p.items.Add(MakeItem(p));
            for (int i = list.Count; i < p.items.Count; ++i)
                Show(p.items[i], false);

            // lay the countdown to the right of the player's own HUD
            float size = 0f;
            float icon = 0f;
            float gap = 0f;
            bool ready = true;
            for (int i = 0; i < list.Count; ++i)
            {
                var it = p.items[i];
                Fill(it, list[i]);
                // A single unmeasured row holds back layout for the whole panel.
                if (!it.measured)
                {
                    ready = false;
                    continue;
                }
                var tb = it.textR.bounds.size;
                var ib = it.icon.enabled ? it.iconR.bounds.size : Vector3.zero;
                gap = Mathf.Max(gap, tb.y * 0.25f);
                size = Mathf.Max(size, Mathf.Max(tb.y, ib.y));
                icon = Mathf.Max(icon, ib.x + tb.x);
            }
            if (!ready)
            {
                // the mesh needs a frame to rebuild after a text or icon change
                for (int i = 0; i < list.Count; ++i)
                {
                    var it = p.items[i];
                    if (it.measured)
                        continue;
                    // A row counts as measured once its root is active and its text has width, and
                    // either it has no icon, its icon has width, or this is the eleventh frame
                    // spent waiting for the icon.
                    bool good = it.root.activeSelf && it.textR.bounds.size.x > 0f;
                    it.measured = good && (!it.icon.enabled || it.iconR.bounds.size.x > 0f || ++it.tries > 10);
                    if (!it.measured)
                    {
                        SetAlpha(it, 0f); // hide the first frame's stale mesh bounds
                        Show(it, true);
                    }
                }
                return;
            }
            icon += gap; // one base gap between the columns

            var b = p.bounds;
            // Rows sit half a unit lower in z than the HUD's bounds centre.
            float z = b.center.z - 0.5f;
            // The right-hand column is used only if the widest row plus a gap on each side fits
            // before limitRight. Example: max.x=2, gap=0.1, icon=1 (gap already added) gives 3.1,
            // so limitRight must be at least 3.2.
            bool alignRight = b.max.x + gap + icon <= p.limitRight - gap;
            for (int i = 0; i < list.Count; ++i)
            {
                var it = p.items[i];
                float x, y;
                if (alignRight)
                {
                    x = b.max.x + gap;
                    // Rows form a column centred on the HUD's centre with a step of size+gap/2;
                    // with three rows and a step of 1, the offsets are +1, 0 and -1.
                    y = b.center.y + (list.Count - 1) * 0.5f * (size + gap * 0.5f) - i * (size + gap * 0.5f);
                }
                else
                {
                    // no room to the right: a small tray above the player
                    float w = ItemWidth(it, gap);
                    // The tray fills leftward from the HUD's right edge along one line above it;
                    // each row is shifted left by the widths of the earlier rows plus one gap
                    // each.
                    float right = b.max.x;
                    for (int k = 0; k < i; ++k)
                        right -= ItemWidth(p.items[k], gap) + gap;
                    x = right - w;
                    y = b.max.y + gap + size * 0.5f;
                }
                Place(it, x, y, z);
                // Entries flagged paused are drawn at PausedAlpha, others fully opaque.
                SetAlpha(it, list[i].paused ? PausedAlpha : 1f);
                Show(it, true);
            }
        }

        static float ItemWidth(Item it, float gap)
        {
            // The icon width plus half a gap when an icon is shown, plus the text width; used to
            // pack the tray.
            float iw = it.icon.enabled ? it.iconR.bounds.size.x : 0f;
            return iw + (iw > 0f ? gap * 0.5f : 0f) + it.textR.bounds.size.x;
        }

        /// <summary>Left edge of the icon, vertical center of the row.</summary>
        static void Place(Item it, float x, float y, float z)
        {
            // The icon is anchored middle-left, so x is its left edge.
            float iconW = it.icon.enabled ? it.iconR.bounds.size.x : 0f;
            if (it.icon.enabled)
                it.icon.transform.position = new Vector3(x, y, z);

            // Text starts after the icon plus 15% of the text height; with no icon it starts at x.
            float tx = x + iconW + (iconW > 0f ? it.textR.bounds.size.y * 0.15f : 0f);
            it.text.transform.position = new Vector3(tx, y, z);
            // The shadow is offset right and down by a ninth of the text height and placed 0.05
            // further along z.
            float off = it.textR.bounds.size.y / 9f;
            it.shadow.transform.position = new Vector3(tx + off, y - off, z + 0.05f);
        }

        void Fill(Item it, HudTimers.Entry e)
        {
            // The text meshes are rewritten only when the displayed whole second changes; for
            // example, 4.2 and 4.9 both show 5.
            int sec = HudTimers.Shown(e.seconds);
            if (sec != it.shown)
            {
                it.shown = sec;
                string s = sec.ToString();
                it.text.text = s;
                it.shadow.text = s;
            }

            // Icon work runs only when the sheet reference changes. It resets measured, so Draw
            // waits for the new bounds before laying out again.
            if (!ReferenceEquals(e.icon, it.sheet))
            {
                it.sheet = e.icon;
                // An icon is shown only when the sheet has an atlas with at least one element.
                bool has = e.icon != null && e.icon.atlas != null &&
                           e.icon.atlas.elements != null && e.icon.atlas.elements.Length > 0;
                it.icon.enabled = has;
                it.iconR.enabled = has;
                it.measured = false;
                it.tries = 0;
                if (has)
                {
                    var cd = e.icon.Anim("Idle");
                    // Uses the first frame of the "Idle" animation, or frame 0 when there is none.
                    int frame = cd != null && cd.frames != null && cd.frames.Length > 0 ? cd.frames[0] : 0;
                    it.icon.SetSprite(e.icon.atlas, frame, false);
                    if (e.icon.atlas.material != null)
                        it.iconR.sharedMaterial = e.icon.atlas.material;
                }
            }
        }

        static void SetAlpha(Item it, float a)
        {
            // Changes smaller than 0.004 are skipped; the initial -1 ensures the first call
            // applies.
            if (Mathf.Abs(a - it.alpha) < 0.004f)
                return;
            it.alpha = a;
            it.text.color = new Color(1f, 0.96f, 0.86f, a);
            it.shadow.color = new Color(0f, 0f, 0f, a * 0.85f);
            if (it.icon.enabled)
                it.icon.color = new Color(1f, 1f, 1f, a);
        }

        static void Show(Item it, bool on)
        {
            // SetActive is called only when the state actually changes.
            if (it.root != null && it.root.activeSelf != on)
                it.root.SetActive(on);
        }

        bool Build(Panel p)
        {
            // Refreshes the shared templates from this panel's GUI. The icon template is the
            // sprite under m_goldIcon, with m_portrait as the fallback.
            m_nameRef = Util.R.Get<TextMesh>(p.gp, "m_name");
            var gold = Util.R.Get<GameObject>(p.gp, "m_goldIcon");
            m_iconRef = gold != null ? gold.GetComponentInChildren<exSprite>(true) : null;
            if (m_iconRef == null)
                m_iconRef = Util.R.Get<exSprite>(p.gp, "m_portrait");
            // Without a name text that has a font, no row text can be made, so the build fails.
            if (m_nameRef == null || m_nameRef.font == null)
                return false;
            if (p.root != null)
                return true;

            p.root = new GameObject("CrawlFurther.HudTimers");
            // The container takes the GUI's layer, and every child created later copies it in
            // turn.
            p.root.layer = p.gp.gameObject.layer;
            p.root.transform.SetParent(p.gp.transform, false);
            return true;
        }

        /// <summary>
        /// Returns an inactive row whose icon stays disabled until Fill assigns a sheet.
        /// </summary>
        Item MakeItem(Panel p)
        {
            var it = new Item();
            it.root = new GameObject("Countdown");
            it.root.layer = p.root.layer;
            it.root.transform.SetParent(p.root.transform, false);

            var onText = m_nameRef.GetComponent<Renderer>();
            // Sorting orders of name+4 for the shadow and name+5 for the text keep the text drawn
            // above its shadow.
            it.shadow = MakeText(it.root.transform, "Shadow", onText, 4, out it.shadowR);
            it.text = MakeText(it.root.transform, "Text", onText, 5, out it.textR);

            var pic = new GameObject("Picture");
            pic.layer = it.root.layer;
            pic.transform.SetParent(it.root.transform, false);
            pic.AddComponent<MeshFilter>();
            it.iconR = pic.AddComponent<MeshRenderer>();
            it.icon = pic.AddComponent<exSprite>();
            it.icon.anchor = exPlane.Anchor.MiddleLeft;
            if (m_iconRef != null)
            {
                MatchScale(pic.transform, m_iconRef.transform);
                it.icon.scale = m_iconRef.scale;
                it.icon.ppfScale = m_iconRef.ppfScale;
                var cam = m_iconRef.renderCamera;
                if (cam != null)
                    it.icon.renderCamera = cam;
            }
            it.icon.enabled = false;
            it.iconR.enabled = false;

            it.root.SetActive(false);
            return it;
        }

        /// <summary>
        /// Copies the font, size and character size of the name template. The material comes from
        /// like, or the font's material when like has none; sorting comes from like when it is
        /// given.
        /// </summary>
        TextMesh MakeText(Transform parent, string name, Renderer like, int sortAdd, out Renderer rend)
        {
            var go = new GameObject(name);
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            MatchScale(go.transform, m_nameRef.transform);

            var mr = go.AddComponent<MeshRenderer>();
            var t = go.AddComponent<TextMesh>();
            t.font = m_nameRef.font;
            t.fontSize = m_nameRef.fontSize;
            t.characterSize = m_nameRef.characterSize;
            t.anchor = TextAnchor.MiddleLeft;
            t.alignment = TextAlignment.Left;
            t.richText = false;
            mr.sharedMaterial = like != null && like.sharedMaterial != null ? like.sharedMaterial : m_nameRef.font.material;
            if (like != null)
            {
                mr.sortingLayerID = like.sortingLayerID;
                mr.sortingOrder = like.sortingOrder + sortAdd;
            }
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            rend = mr;
            return t;
        }

        /// <summary>Sets the local scale of t so its world scale matches that of like.</summary>
        static void MatchScale(Transform t, Transform like)
        {
            // Example: a template world scale of 2 under a parent with world scale 0.5 gives a
            // local scale of 4. z is always set to 1.
            var ts = like.lossyScale;
            var ps = t.parent != null ? t.parent.lossyScale : Vector3.one;
            t.localScale = new Vector3(Div(ts.x, ps.x), Div(ts.y, ps.y), 1f);
        }

        static float Div(float a, float b)
        {
            // Returns the absolute quotient, or 1 when the divisor is within 0.0001 of zero.
            return Mathf.Abs(b) > 0.0001f ? Mathf.Abs(a / b) : 1f;
        }
    }
}
