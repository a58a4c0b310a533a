/*
 * Draws per-player tip panels and the queue of messages behind each one. Show turns a request into
 * a Pending message and either starts it in that player's Slot or queues it. Update advances each
 * slot's timer, moves to the next fresh queued message when a tip has faded or could not be built,
 * and refreshes the HUD lookup and stats-block measurement. LateUpdate builds TextMesh and quad
 * objects on the HUD's own layer, measures the rendered text, then scales, places and fades each
 * panel beside its player's block. OnGUI draws the same text instead while no HUD font or layer
 * has been found. The slots and the measured HUD geometry are shared by the update, late-update
 * and OnGUI paths.
 */
using System.Collections.Generic;
using CrawlFurther.Compat;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.UI
{
    /// <summary>
    /// Draws the on-screen monster tips: one small panel per player, pinned
    /// beside that player's stats block.
    ///
    /// Every panel is laid out from the font the game's own HUD text uses, and
    /// where a renderer cannot be set up it falls back to OnGUI text anchored at
    /// the stats block's own edge.
    /// </summary>
    public class TipView : MonoBehaviour
    {
        /// <summary>
        /// The one instance, created by Get. HideAll does nothing while it is still null.
        /// </summary>
        private static TipView s_inst;

        /// <summary>
        /// Size of every per-player array here. Show ignores any player id outside 0 to 3.
        /// </summary>
        public const int Players = 4;
        /// <summary>Seconds a compact message stays up.</summary>
        public const float CompactShowTime = 5f;
        /// <summary>Lines still allowed once more than two players are in the game.</summary>
        public const int CompactLines = 2;
        /// <summary>Queued messages older than this are dropped.</summary>
        public const float StaleAfter = 8f;
        /// <summary>One line of body text, as a fraction of a screen.</summary>
        public const float LineHeight = 0.024f;
        /// <summary>
        /// Target height of one body line for compact tips. Place also uses it as slack below a
        /// panel when testing whether the hero lies behind it.
        /// </summary>
        public const float CompactLineHeight = 0.020f;
        private const float PanelGuess = 0.20f;
        /// <summary>
        /// Starting value of m_hudEdge, and the fallback when a measured top edge for a bottom HUD
        /// lies outside 0 to 0.6.
        /// </summary>
        private const float HudTopGuess = 0.17f;
        /// <summary>Gap between the stats block and a panel, as a fraction of a screen.</summary>
        private const float Margin = 0.012f;

        /// <summary>
        /// Filled lazily by Show, so a player who has never had a tip keeps a null entry. Every
        /// loop over the slots skips nulls.
        /// </summary>
        private readonly Slot[] m_slots = new Slot[Players];

        /// <summary>
        /// The latest HUD name text found. FollowFont compares its font with m_font to pick up a
        /// font change.
        /// </summary>
        private TextMesh m_src;
        private Font m_font;
        private Material m_mat;
        private Material m_panelMat;
        private int m_fontSize;
        /// <summary>
        /// Stays -1 until Resolve adopts the HUD text. While it is negative the OnGUI fallback is
        /// used.
        /// </summary>
        private int m_layer = -1;
        private int m_sortLayer;
        private int m_sortOrder;
        private float m_charSize = 1f;
        /// <summary>
        /// Absolute lossy scale of the HUD text. Every panel is sized from it, and Place multiplies
        /// it by the fit factor.
        /// </summary>
        private Vector3 m_scale = Vector3.one;
        private Camera m_cam;
        private Camera m_gameCam;
        /// <summary>
        /// Lets Resolve do a full search at most once a second. Begin resets it to 0 so a new tip
        /// is looked up at once.
        /// </summary>
        private float m_nextResolve;
        /// <summary>
        /// True while there is no HUD font or layer. LateUpdate then does nothing and OnGUI draws
        /// the tips.
        /// </summary>
        private bool m_useGui;

        /// <summary>Each player's heroes, where the HUD actually puts them.</summary>
        private readonly float[] m_cx = new float[Players];
        /// <summary>
        /// Left and right limits of each player's slice of the screen as viewport fractions, set at
        /// the midpoints to neighbouring blocks. They are meaningful only where m_cx is 0 or more.
        /// </summary>
        private readonly float[] m_x0 = new float[Players];
        private readonly float[] m_x1 = new float[Players];
        /// <summary>Top (or, with the icons at the bottom, bottom) edge of the stats.</summary>
        private float m_hudEdge = HudTopGuess;
        /// <summary>
        /// Starts true, so before any measurement panels go above a bottom HUD.
        /// </summary>
        private bool m_hudBottom = true;
        /// <summary>
        /// Player count clamped to 1 to 4, from the last MeasureHud. OnGUI uses a smaller font when
        /// it is 3 or more.
        /// </summary>
        private int m_columns = 1;
        /// <summary>
        /// Next time MeasureHud may run. It runs at most every half second, and Begin sets this to
        /// 0.
        /// </summary>
        private float m_nextHud;
        /// <summary>
        /// Throttles GameCamera's lookups to once a second while no game camera is found.
        /// </summary>
        private float m_nextGameCam;

        /// <summary>Where each player's block starts, by player count: 1, 2, 3 or 4.</summary>
        private static readonly float[][] Offsets =
        {
            new[] { 0.04f },
            new[] { 0.04f, 0.775f },
            new[] { 0.040f, 0.390f, 0.775f },
            new[] { 0.040f, 0.290f, 0.525f, 0.775f },
        };
        /// <summary>
        /// Body text colour. SetAlpha replaces only its alpha.
        /// </summary>
        private static readonly Color BodyColour = new Color(0.93f, 0.9f, 0.82f, 1f);
        /// <summary>
        /// Panel backing colour. Its 0.78 alpha is multiplied by the current fade, so a fully shown
        /// panel stays see-through.
        /// </summary>
        private static readonly Color PanelColour = new Color(0.05f, 0.04f, 0.07f, 0.78f);
        /// <summary>Scratch colours for the four corners of a quad.</summary>
        private readonly Color[] m_cols4 = new Color[4];

        /// <summary>
        /// The fallback draws only GUI.Label calls with explicit Rects, so the GUILayout pass is
        /// switched off.
        /// </summary>
        private void Awake() { useGUILayout = false; }

        /// <summary>
        /// Lazily creates a hidden host object the first time it is asked for. DontDestroyOnLoad
        /// keeps it and its tip objects across scene loads, so later calls return the same
        /// component.
        /// </summary>
        public static TipView Get()
        {
            if (s_inst == null)
            {
                var go = new GameObject("CrawlMod_MonsterTips");
                DontDestroyOnLoad(go);
                s_inst = go.AddComponent<TipView>();
            }
            return s_inst;
        }

        /// <summary>Clear every panel, pending messages included.</summary>
        public static void HideAll()
        {
            // Each slot's queue is emptied before it is hidden, so no queued tip can come back
            // afterwards. Built objects are kept for reuse.
            if (s_inst == null) return;
            foreach (Slot s in s_inst.m_slots)
            {
                if (s == null) continue;
                s.queue.Clear();
                s_inst.Deactivate(s);
            }
        }

        /// <summary>
        /// Active player count clamped to 1 to 4. If SystemPlayers throws, it counts as one player.
        /// MeasureHud indexes Offsets with this minus one, which the clamp keeps in range.
        /// </summary>
        private static int Columns()
        {
            try { return Mathf.Clamp(SystemPlayers.GetNumActivePlayers(), 1, Players); }
            catch { return 1; }
        }

        /// <summary>
        /// Queue a tip for one player. With three or more players in the game the
        /// tip is compact: shorter on screen, smaller lines and no passive line.
        /// </summary>
        public void Show(int playerId, string title, string attack, string special, string passive, Color colour)
        {
            // Same as the longer overload with replace false and showPassive false.
            Show(playerId, title, attack, special, passive, colour, false);
        }

        /// <summary>
        /// <paramref name="replace"/> makes the new message the one shown, however
        /// long the old one has left, and drops the queue behind it.
        /// <paramref name="showPassive"/> keeps the passive row even when the passive is empty.
        /// </summary>
        public void Show(int playerId, string title, string attack, string special, string passive, Color colour,
                         bool replace = false, bool showPassive = false)
        {
            // Players outside the array, or players that MonsterTips.ShowFor turns down, get
            // nothing.
            if (playerId < 0 || playerId >= Players || !MonsterTips.ShowFor(playerId)) return;
            Slot s = m_slots[playerId];
            if (s == null) s = m_slots[playerId] = new Slot();

            // Compactness is fixed when the tip is queued and is not rechecked if players join or
            // leave while it waits.
            bool compact = Columns() >= 3;
            var msg = new Pending
            {
                title = title,
                colour = colour,
                at = Time.unscaledTime,
                room = MonsterTips.RoomId(),
                compact = compact,
            };
            // Count the lines as drawn; compact tips leave the passive line out.
            int lines = string.IsNullOrEmpty(special) ? 1 : 2;
            // The attack line is always present. The special line is added only when special is
            // non-empty. For example, attack "Bite", special "Leap" and a passive with one newline
            // in a non-compact tip give a four-line body, and lines = 2 + 1 + 1 = 4.
            string body = lines == 2 ? attack + "\n" + special : attack;
            if (!compact && (showPassive || !string.IsNullOrEmpty(passive)))
            {
                body += "\n" + passive;
                lines++;
                // Embedded newlines in the passive each add a drawn line, so the count matches
                // what LineCount would find in the body.
                foreach (char ch in passive ?? "") if (ch == '\n') lines++;
            }
            msg.body = body;
            msg.lines = lines;

            // A replacing tip, or any tip for an idle slot, starts at once and discards whatever
            // was waiting.
            if (replace || !s.active)
            {
                s.queue.Clear();
                Begin(s, msg);
                return;
            }
            // Keep the queue short; a crowded board should not leave a tip from three
            // battles ago on screen.
            if (s.queue.Count >= 2) s.queue.RemoveAt(0);
            // At most two messages wait behind the one on screen. A third arrival drops the oldest
            // waiting one.
            s.queue.Add(msg);
        }

        /// <summary>
        /// Makes a pending message the slot's current tip. Setting dirty makes LateUpdate rebuild
        /// it, or OnGUI take it over. Zeroing guiFs forces the fallback to lay it out again.
        /// </summary>
        private void Begin(Slot s, Pending p)
        {
            s.titleText = p.title;
            s.bodyText = p.body;
            s.lines = p.lines;
            s.compact = p.compact;
            s.room = p.room;
            // Compact tips stay up a flat CompactShowTime (5 s). Other tips get ShowTime plus
            // ShowPerLine for each line beyond two, so a four-line tip gets two extra steps.
            s.show = p.compact ? CompactShowTime : MonsterTips.ShowTime + MonsterTips.ShowPerLine * Mathf.Max(0, s.lines - 2);
            s.colour = p.colour;
            s.t = 0f;
            s.active = true;
            s.wait = 0f;
            s.dirty = true;
            s.guiFs = 0;
            // Measure and place the new panel on the next frame rather than
            // waiting out the cache's half-second.
            m_nextResolve = 0f;
            m_nextHud = 0f;
        }

        /// <summary>
        /// Ends the current tip, then pops queued messages until one is at most StaleAfter (8 s)
        /// old and belongs to the current room. Messages that fail the test are thrown away. If
        /// none passes, the slot stays inactive, which Update checks after calling this.
        /// </summary>
        private void Next(Slot s)
        {
            Deactivate(s);
            int room = MonsterTips.RoomId();
            while (s.queue.Count > 0)
            {
                Pending p = s.queue[0];
                s.queue.RemoveAt(0);
                if (Time.unscaledTime - p.at <= StaleAfter && p.room == room)
                {
                    Begin(s, p);
                    break;
                }
            }
        }

        /// <summary>
        /// Turns a dirty slot into a shown panel: it builds the objects once, keeps them on the
        /// current HUD font and pushes the text. It then resets the measurement state, so the panel
        /// stays transparent until Measure has sized it.
        /// </summary>
        private void Apply(Slot s)
        {
            Build(s);
            FollowFont(s);
            s.dirty = false;
            s.title.text = s.titleText;
            s.titleShadow.text = s.titleText;
            s.body.text = s.bodyText;
            s.bodyShadow.text = s.bodyText;
            // Size from rest; placement settles the real scale once the panel has
            // been measured and put beside its own player's heroes.
            s.root.transform.localScale = m_scale;
            // -1 can never match a real fit, so Place always writes the scale on its first call.
            s.fit = -1f;
            // -1 makes the next SetAlpha call take effect even if the alpha requested is 0.
            s.alpha = -1f;
            s.dim = 1f;
            // Allows up to four frames of measuring while the text renderers still report
            // zero-width bounds.
            s.measure = 4;
            // Measure skips the frame on which the text was set and runs on a later frame.
            s.appliedFrame = Time.frameCount;
            SetAlpha(s, 0f);
        }

        /// <summary>
        /// Keep the panel on the game's own HUD font, however late the HUD came
        /// into being.
        /// </summary>
        private void FollowFont(Slot s)
        {
            // Only searches when no HUD text is known yet. It takes the first GUIPlayer whose
            // m_name TextMesh from R.Get has a font.
            if (m_src == null)
            {
                foreach (var gui in GameObject.FindObjectsOfType<GUIPlayer>())
                {
                    TextMesh name = R.Get<TextMesh>(gui, "m_name");
                    if (name != null && name.font != null) { m_src = name; break; }
                }
            }
            if (m_src != null && m_src.font != null && m_src.font != m_font)
            {
                Renderer srend = m_src.GetComponent<Renderer>();
                m_font = m_src.font;
                // Prefers the material the HUD text actually renders with, and falls back to the
                // font's own material.
                m_mat = (srend != null && srend.sharedMaterial != null) ? srend.sharedMaterial : m_font.material;
                FurtherCore.Log.LogInfo("Monster tips: the HUD font is now '" + m_font.name + "'");
            }
            // Stops here for an unbuilt slot or one already on the current font. Otherwise all
            // four text meshes, including shadows, switch font and material together.
            if (s.title == null || s.title.font == m_font) return;
            foreach (TextMesh t in new[] { s.title, s.titleShadow, s.body, s.bodyShadow })
            {
                t.font = m_font;
                Renderer r = t.GetComponent<Renderer>();
                if (r != null) r.sharedMaterial = m_mat;
            }
        }

        /// <summary>
        /// Only hides the renderers. The objects stay so Build can return early the next time the
        /// slot is used.
        /// </summary>
        private void Deactivate(Slot s)
        {
            s.active = false;
            if (s.root != null) SetVisible(s, false);
        }

        // ---------------------------------------------------------------------
        // HUD lookup
        // ---------------------------------------------------------------------

        /// <summary>
        /// Find the HUD text style and the display camera once the stats blocks
        /// exist. Until then there is nothing on screen for the panels to line up
        /// with, and they fall back to OnGUI text so nothing is left invisible.
        /// </summary>
        private bool Resolve()
        {
            // Fast path once font, display camera and layer are all known. Nothing is searched
            // again after that.
            if (m_font != null && m_cam != null && m_layer >= 0)
            {
                m_useGui = false;
                return true;
            }
            // Between the once-a-second searches, it reports ready only if the renderer path is in
            // use and both font and camera exist.
            if (Time.unscaledTime < m_nextResolve) return !m_useGui && m_font != null && m_cam != null;
            m_nextResolve = Time.unscaledTime + 1f;
            try
            {
                TextMesh src = null;
                Camera cam = null;
                foreach (var gui in GameObject.FindObjectsOfType<GUIPlayer>())
                {
                    TextMesh name = R.Get<TextMesh>(gui, "m_name");
                    if (name == null || name.font == null) continue;
                    src = name;
                    ScreenAlign align = gui.GetComponent<ScreenAlign>();
                    if (align != null) cam = align.m_camera;
                    // Every path through this loop breaks after the first GUIPlayer with a usable
                    // name font. Only that one supplies the text style and, through its
                    // ScreenAlign, the camera.
                    if (m_panelMat != null) break;

                    // A plain white material for the panel backing quads.
                    Renderer nrend = name.GetComponent<Renderer>();
                    // Tries Sprites/Default, then GUI/Text Shader, then the HUD text's own shader.
                    // If none is found, m_panelMat stays null and Build makes no backing quads.
                    Shader sh = Shader.Find("Sprites/Default") ??
                                Shader.Find("GUI/Text Shader") ??
                                (nrend != null && nrend.sharedMaterial != null ? nrend.sharedMaterial.shader : null);
                    if (sh == null) break;
                    // A 1x1 white texture, so the quads' vertex colours alone decide what is
                    // drawn.
                    var white = new Texture2D(1, 1, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };
                    white.SetPixel(0, 0, Color.white);
                    white.Apply();
                    m_panelMat = new Material(sh) { mainTexture = white, name = "CrawlMod_TipPanel" };
                    FurtherCore.Log.LogInfo("Monster tips: panel shader " + sh.name);
                    break;
                }
                // Always follow the newest HUD text; the font itself is adopted
                // once here and kept up to date by FollowFont.
                if (src != null) m_src = src;
                // Size, character size, layer, sorting and scale are copied only the first time.
                // Later font changes reach existing panels through FollowFont, which swaps font
                // and material only.
                if (src != null && m_font == null)
                {
                    m_font = src.font;
                    Renderer srend = src.GetComponent<Renderer>();
                    m_mat = (srend != null && srend.sharedMaterial != null) ? srend.sharedMaterial : src.font.material;
                    m_fontSize = src.fontSize;
                    m_charSize = src.characterSize;
                    m_layer = src.gameObject.layer;
                    if (srend != null)
                    {
                        m_sortLayer = srend.sortingLayerID;
                        m_sortOrder = srend.sortingOrder;
                    }
                    Vector3 l = src.transform.lossyScale;
                    // A zero or near-zero axis would collapse the panels, so it is treated as 1.
                    // For example, lossyScale (-0.5, 0.00005, 1) gives (0.5, 1, 1).
                    m_scale = new Vector3(Mathf.Abs(l.x) > 0.0001f ? Mathf.Abs(l.x) : 1f,
                                           Mathf.Abs(l.y) > 0.0001f ? Mathf.Abs(l.y) : 1f, 1f);
                    FurtherCore.Log.LogInfo("Monster tips: using the HUD font '" + m_font.name
                        + "' (size " + m_fontSize + ", char " + m_charSize + ", layer " + m_layer + ")");
                }
                if (cam == null)
                {
                    // Second source for the display camera. Any exception here is ignored so the
                    // search can go on.
                    try { if (Singleton<SystemLevel>.HasInstance()) cam = SystemLevel.GetCameraGUI(); }
                    catch { }
                }
                if (cam == null)
                {
                    // The display camera is the one parked far behind the scene.
                    foreach (Camera c in GameObject.FindObjectsOfType<Camera>())
                    {
                        // Last resort: the first camera placed beyond z = -500 whose culling mask
                        // includes the HUD layer.
                        if (c.transform.position.z >= -500f) continue;
                        if (m_layer >= 0 && (c.cullingMask & (1 << m_layer)) == 0) continue;
                        cam = c;
                        break;
                    }
                }
                // A failed search leaves any camera found earlier in place.
                if (cam != null) m_cam = cam;
            }
            catch (System.Exception e)
            {
                FurtherCore.Log.LogWarning("Monster tips: HUD lookup failed: " + e.Message);
            }
            bool wasGui = m_useGui;
            // The fallback is used exactly while no HUD font or layer has been adopted.
            m_useGui = m_font == null || m_layer < 0;
            if (wasGui && !m_useGui)
                foreach (Slot s in m_slots) if (s != null && s.active) { s.dirty = true; s.wait = 0f; }
            // Ready only with a display camera as well. A font found without a camera leaves the
            // tips hidden rather than in OnGUI.
            return !m_useGui && m_cam != null;
        }

        // ---------------------------------------------------------------------
        // Stats-block measurement
        // ---------------------------------------------------------------------

        /// <summary>
        /// Where each player's block sits: first a guess from the player count,
        /// then the player and hero-stats renderers as actually drawn, which also
        /// give the HUD's edge and whether it runs along the bottom.
        /// </summary>
        private void MeasureHud()
        {
            // First guess: the k-th active, non-temporary player gets Offsets[n-1][k] + 0.1 as
            // centre. With two players that gives 0.14 and 0.875. Players past the count, or whose
            // lookup throws, keep -1.
            int n = Columns();
            m_columns = n;
            float[] offsets = Offsets[n - 1];
            int k = 0;
            for (int i = 0; i < Players; i++)
            {
                m_cx[i] = -1f;
                try
                {
                    PlayerData p = SystemPlayers.GetPlayer(i);
                    if (p == null || !p.IsActiveNonTemporary || k >= n) continue;
                    m_cx[i] = offsets[k] + 0.1f;
                    k++;
                }
                catch { }
            }

            // Sentinels outside the viewport. They mean "not seen" unless a renderer moves them.
            float edge = -1f;
            float bottom = 2f;
            int nHud = 0, nLow = 0;
            if (m_cam != null)
            {
                try
                {
                    foreach (GUIPlayer gui in GameObject.FindObjectsOfType<GUIPlayer>())
                    {
                        if (!gui.gameObject.activeInHierarchy) continue;
                        // Takes the viewport rectangle around all enabled renderers of this block.
                        // The display camera maps world bounds to 0-1 coordinates.
                        float left = 2f, right = -1f, bot = 2f, top = -1f;
                        foreach (Renderer r in gui.GetComponentsInChildren<Renderer>())
                        {
                            if (!r.enabled || !r.gameObject.activeInHierarchy) continue;
                            Bounds b = r.bounds;
                            if (b.size.x <= 0f && b.size.y <= 0f) continue;
                            Vector3 lo = m_cam.WorldToViewportPoint(b.min);
                            Vector3 hi = m_cam.WorldToViewportPoint(b.max);
                            left = Mathf.Min(left, lo.x); right = Mathf.Max(right, hi.x);
                            bot = Mathf.Min(bot, lo.y); top = Mathf.Max(top, hi.y);
                        }
                        // A block with no drawn renderers keeps its guessed centre and does not
                        // vote on where the HUD is.
                        if (right < left || top < bot) continue;
                        int id = gui.GetPlayerId();
                        // A measured centre replaces the guess for that player id.
                        if (id >= 0 && id < Players) m_cx[id] = Mathf.Clamp01((left + right) * 0.5f);
                        nHud++;
                        // A block counts as low when the middle of its rectangle lies in the lower
                        // half of the screen.
                        if ((bot + top) * 0.5f < 0.5f) nLow++;
                        edge = Mathf.Max(edge, top);
                        bottom = Mathf.Min(bottom, bot);
                    }
                    // Hero-stat renderers in the lower half can raise the top edge, and those in
                    // the upper half can lower the bottom edge. None of them vote on the HUD's
                    // side.
                    foreach (GUIHeroStats g in GameObject.FindObjectsOfType<GUIHeroStats>())
                    {
                        if (!g.gameObject.activeInHierarchy) continue;
                        foreach (Renderer r in g.GetComponentsInChildren<Renderer>())
                        {
                            if (!r.enabled || !r.gameObject.activeInHierarchy) continue;
                            Bounds b = r.bounds;
                            float ya = m_cam.WorldToViewportPoint(b.min).y;
                            float yb = m_cam.WorldToViewportPoint(b.max).y;
                            if ((ya + yb) * 0.5f < 0.5f) edge = Mathf.Max(edge, yb);
                            else bottom = Mathf.Min(bottom, ya);
                        }
                    }
                }
                catch { }
            }
            // Bottom when no block was measured or at least half are low. With three blocks of
            // which one is low, 2 >= 3 fails and the HUD counts as along the top.
            m_hudBottom = nHud == 0 || nLow * 2 >= nHud;
            // Implausible edges fall back to fixed guesses: a bottom HUD's top edge must lie in
            // (0, 0.6), otherwise 0.17. A top HUD's lower edge must lie in (0.4, 1), otherwise
            // 0.83.
            m_hudEdge = m_hudBottom
                ? (edge > 0f && edge < 0.6f ? edge : HudTopGuess)
                : (bottom < 1f && bottom > 0.4f ? bottom : 0.83f);
            // Each known player's slice runs halfway to the nearest neighbour on each side, within
            // 0.01 to 0.99. Centres 0.14 and 0.875 give slices 0.01 to 0.5075 and 0.5075 to 0.99.
            // Equal centres are split by player index.
            for (int i = 0; i < Players; i++)
            {
                if (m_cx[i] < 0f) continue;
                float lo = 0.01f, hi = 0.99f;
                for (int j = 0; j < Players; j++)
                {
                    if (j == i || m_cx[j] < 0f) continue;
                    float mid = (m_cx[i] + m_cx[j]) * 0.5f;
                    if (m_cx[j] < m_cx[i] || (m_cx[j] == m_cx[i] && j < i)) lo = Mathf.Max(lo, mid);
                    else hi = Mathf.Min(hi, mid);
                }
                m_x0[i] = lo;
                m_x1[i] = hi;
            }
        }

        /// <summary>
        /// The game camera the board is seen through, kept in a variable of its
        /// own apart from the display camera m_cam and looked up again at most
        /// once a second while it is missing.
        /// </summary>
        private Camera GameCamera()
        {
            // The cached camera is reused while it is active and enabled. Otherwise this returns
            // null until the next once-a-second retry.
            if (m_gameCam != null && m_gameCam.isActiveAndEnabled) return m_gameCam;
            if (Time.unscaledTime < m_nextGameCam) return null;
            m_nextGameCam = Time.unscaledTime + 1f;
            try
            {
                CameraMain cam = Singleton<SystemLevel>.HasInstance() ? SystemLevel.GetCamera() : null;
                m_gameCam = cam != null ? cam.GetComponent<Camera>() : null;
            }
            catch { m_gameCam = null; }
            return m_gameCam;
        }

        // ---------------------------------------------------------------------
        // Building
        // ---------------------------------------------------------------------

        private void Build(Slot s)
        {
            // Runs once per slot. Shadows take sort offset 1 and text takes 2 (orders base+23 and
            // +24), above the panel (+20) and accent (+21). The quads exist only if Resolve made a
            // panel material.
            if (s.root != null) return;
            s.root = new GameObject("Tip");
            s.root.layer = m_layer;
            s.root.transform.SetParent(transform, false);
            s.titleShadow = MakeText(s.root.transform, "TitleShadow", 1, out s.rTitleShadow);
            s.title = MakeText(s.root.transform, "Title", 2, out s.rTitle);
            s.bodyShadow = MakeText(s.root.transform, "BodyShadow", 1, out s.rBodyShadow);
            s.body = MakeText(s.root.transform, "Body", 2, out s.rBody);
            if (m_panelMat != null)
            {
                s.panel = MakeQuad(s.root.transform, "Panel", 0, out s.panelMesh, out s.rPanel);
                s.accent = MakeQuad(s.root.transform, "Accent", 1, out s.accentMesh, out s.rAccent);
            }
        }

        private GameObject MakeQuad(Transform parent, string name, int sortAdd,
            out Mesh mesh, out Renderer rend)
        {
            var go = new GameObject(name);
            go.layer = m_layer;
            go.transform.SetParent(parent, false);
            // Vertices start zeroed and colours empty until Measure and SetAlpha fill them. The
            // UVs and the two triangles 0-1-2 and 0-2-3 follow the corner order Measure uses:
            // lower left, upper left, upper right, lower right.
            mesh = new Mesh { name = "Tip" + name };
            mesh.vertices = new Vector3[4];
            mesh.uv = new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right };
            mesh.colors = new Color[4];
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = m_panelMat;
            mr.sortingLayerID = m_sortLayer;
            mr.sortingOrder = m_sortOrder + 20 + sortAdd;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            rend = mr;
            return go;
        }

        private TextMesh MakeText(Transform parent, string name, int sortAdd, out Renderer rend)
        {
            var go = new GameObject(name);
            go.layer = m_layer;
            go.transform.SetParent(parent, false);
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            // A TextMesh is added only if the object does not already have one.
            TextMesh tm = go.GetComponent<TextMesh>();
            if (tm == null) tm = go.AddComponent<TextMesh>();
            tm.font = m_font;
            tm.fontSize = m_fontSize;
            tm.characterSize = m_charSize;
            // Upper-centre anchoring puts each text's origin at its top middle. Measure relies on
            // this to stack title and body downward from the panel top.
            tm.anchor = TextAnchor.UpperCenter;
            tm.alignment = TextAlignment.Center;
            tm.richText = false;
            tm.lineSpacing = 1f;
            mr.sharedMaterial = m_mat;
            mr.sortingLayerID = m_sortLayer;
            mr.sortingOrder = m_sortOrder + 22 + sortAdd;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            rend = mr;
            return tm;
        }

        private void SetAlpha(Slot s, float a)
        {
            // Changes under 0.004 are skipped, so vertex colours are not rewritten every frame of
            // a steady tip. The title and accent use the tip colour, the body uses BodyColour, and
            // the shadows use black at 85% of the alpha.
            if (Mathf.Abs(a - s.alpha) < 0.004f) return;
            s.alpha = a;
            Color ac = s.colour; ac.a = a;
            s.title.color = ac;
            Color bc = BodyColour; bc.a = a;
            s.body.color = bc;
            Color sc = new Color(0f, 0f, 0f, a * 0.85f);
            s.titleShadow.color = sc;
            s.bodyShadow.color = sc;
            if (s.panelMesh != null)
            {
                Color p = PanelColour;
                p.a *= a;
                for (int i = 0; i < 4; i++) m_cols4[i] = p;
                s.panelMesh.colors = m_cols4;
                CompatOnline.MeshChanged(s.panelMesh);
            }
            if (s.accentMesh != null)
            {
                for (int i = 0; i < 4; i++) m_cols4[i] = ac;
                s.accentMesh.colors = m_cols4;
                CompatOnline.MeshChanged(s.accentMesh);
            }
        }

        private void SetVisible(Slot s, bool on)
        {
            // Does nothing when nothing changes or the slot has not been built. The optional quads
            // are switched only if they exist.
            if (s.visible == on || s.root == null) return;
            s.visible = on;
            s.rTitle.enabled = on;
            s.rBody.enabled = on;
            s.rTitleShadow.enabled = on;
            s.rBodyShadow.enabled = on;
            if (s.rPanel != null) s.rPanel.enabled = on;
            if (s.rAccent != null) s.rAccent.enabled = on;
        }

        /// <summary>
        /// Ramps from 0 to 1 over FadeInTime, holds 1 until show, then falls to 0 over FadeTime. It
        /// reaches 0 at show + FadeTime, the moment Update moves to the next message.
        /// </summary>
        private static float AlphaAt(float t, float show)
        {
            if (t < MonsterTips.FadeInTime) return t / MonsterTips.FadeInTime;
            if (t < show) return 1f;
            return Mathf.Clamp01(1f - (t - show) / MonsterTips.FadeTime);
        }

        private static bool Paused()
        {
            // A zero time scale counts as paused on its own. A failing SystemTime check counts as
            // not paused.
            if (Time.timeScale <= 0f) return true;
            try { return Singleton<SystemTime>.HasInstance() && SystemTime.Paused; }
            catch { return false; }
        }

        /// <summary>
        /// Timing runs here and drawing in LateUpdate or OnGUI. dt is capped at 0.1 s so a long
        /// hitch cannot skip most of a tip.
        /// </summary>
        private void Update()
        {
            bool paused = Paused();
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.1f);
            bool any = false;
            bool kick = false;
            for (int i = 0; i < Players; i++)
            {
                Slot s = m_slots[i];
                if (s == null || !s.active) continue;
                if (s.dirty)
                {
                    // A panel that cannot be built within a few seconds gives way
                    // to the next message.
                    s.wait += dt;
                    // A dirty slot does not advance its timer. It only counts time waiting to be
                    // built, up to 3 s.
                    if (s.wait > 3f) { Next(s); continue; }
                }
                else if (!paused) s.t += dt;
                // Once the tip has faded out, the next queued message takes over. If none is left,
                // the slot drops out of this frame.
                if (s.t >= s.show + MonsterTips.FadeTime) { Next(s); if (!s.active) continue; }
                any = true;
                kick |= s.dirty;
            }
            if (!any) return;
            // Look the HUD up again only when it is needed: no display camera yet,
            // a panel still to be built, or the OnGUI fallback in use.
            if (m_cam == null || kick || m_useGui) Resolve();
            // Begin sets m_nextHud to 0, so a new tip is measured against the HUD on this frame.
            if (Time.unscaledTime >= m_nextHud) { m_nextHud = Time.unscaledTime + 0.5f; MeasureHud(); }
        }

        private void LateUpdate()
        {
            // While the fallback is in use, OnGUI draws the tips and the panel objects are left
            // untouched.
            if (m_useGui) return;
            bool paused = Paused();
            bool camOn = m_cam != null && m_cam.isActiveAndEnabled;
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.1f);
            // Worked out once, for the first panel placed on this frame.
            Vector2 view = Vector2.zero;
            Vector3 origin = Vector3.zero;
            float panelZ = 0f;
            bool needGame = false;
            Vector3 heroVp = new Vector3(-9f, -9f, 0f);
            for (int i = 0; i < Players; i++)
            {
                Slot s = m_slots[i];
                if (s != null)
                {
                    // Panels are built only while the display camera is active, since Build needs
                    // the adopted layer and material.
                    if (s.active && s.dirty && camOn) Apply(s);
                    if (s.root == null) continue; // not built yet
                    if (!s.active || s.dirty) { SetVisible(s, false); continue; }
                    // Panels are hidden while paused. Update also stops their timers then.
                    SetVisible(s, camOn && !paused);
                    if (!camOn) continue;
                    if (s.measure == 0 && Time.unscaledTime >= s.recheckAt)
                    {
                        // Cheap check: if the text is the same as the one the
                        // panel was sized for, leave it alone entirely.
                        s.recheckAt = Time.unscaledTime + 0.5f;
                        // Text changed underneath the panel, for example by FollowFont or
                        // elsewhere, so the panel is measured again over up to two frames.
                        if (s.body.text != s.drawnBody || s.title.text != s.drawnTitle) s.measure = 2;
                    }
                    if (s.measure > 0 && s.appliedFrame != Time.frameCount) Measure(s);
                    // While still unmeasured, the panel stays fully transparent rather than
                    // showing at the wrong size.
                    if (s.measure > 0) { SetAlpha(s, 0f); continue; }
                    // needGame only marks that the shared view values have been worked out for
                    // this frame. They are computed for the first slot that gets this far.
                    if (!needGame)
                    {
                        // The display camera's view one unit past its near plane,
                        // where the panels are drawn.
                        float nz = m_cam.nearClipPlane + 1f;
                        // origin is the viewport's lower-left corner in world space and view is
                        // the viewport's size in world units. Together they turn viewport
                        // fractions into panel positions.
                        origin = m_cam.ViewportToWorldPoint(new Vector3(0f, 0f, nz));
                        Vector3 topRight = m_cam.ViewportToWorldPoint(new Vector3(1f, 1f, nz));
                        view = new Vector2(Mathf.Abs(topRight.x - origin.x), Mathf.Abs(topRight.y - origin.y));
                        panelZ = m_cam.transform.position.z + nz;
                        heroVp = HeroViewport();
                        needGame = true;
                    }
                    Place(s, i, view, origin, panelZ, heroVp, dt);
                    SetAlpha(s, AlphaAt(s.t, s.show) * s.dim);
                }
            }
        }

        /// <summary>
        /// Keep a panel on its player's own stats block, and inside their own
        /// slice of the screen, whatever that block happens to make it measure.
        /// The panel dims while the hero is behind it.
        /// </summary>
        private void Place(Slot s, int id, Vector2 view, Vector3 origin, float z,
                           Vector3 heroVp, float dt)
        {
            // A player with no known block gets the screen centre and a slice of 0.01 to 0.99.
            float cx = m_cx[id] >= 0f ? m_cx[id] : 0.5f;
            float lo = m_cx[id] >= 0f ? m_x0[id] : 0.01f;
            float hi = m_cx[id] >= 0f ? m_x1[id] : 0.99f;
            // 94% of the slice width in world units, used as the widest the panel may be. A slice
            // 0.5 wide on a view 16 units across gives 7.52.
            float halfWidth = (hi - lo) * 0.94f * view.x;

            float lineH = view.y * (s.compact ? CompactLineHeight : LineHeight);
            // fit scales the panel so that one measured body line becomes the target line height.
            // It is then reduced if the panel would be wider than the slice or taller than the
            // space beyond the HUD edge.
            float fit = s.lineH0 > 0f ? lineH / s.lineH0 : 1f;
            if (s.w0 * fit > halfWidth && s.w0 > 0f) fit = halfWidth / s.w0;
            // Space between the HUD edge and the far screen edge, less one line. For a bottom HUD
            // with edge 0.17 that is 1 - 0.17 - 0.024 = 0.806 of the screen.
            float room = (m_hudBottom ? 1f - m_hudEdge : m_hudEdge) - LineHeight;
            if (s.h0 * fit > room * view.y && s.h0 > 0f) fit = room * view.y / s.h0;
            // The transform is rewritten only when fit moves by more than 0.0005.
            if (Mathf.Abs(fit - s.fit) > 0.0005f)
            {
                s.fit = fit;
                s.root.transform.localScale = new Vector3(m_scale.x * fit, m_scale.y * fit, 1f);
            }

            float panelW = s.w0 * fit / view.x;
            float panelH = s.h0 * fit / view.y;
            // Keeps the whole panel inside its slice. A panel wider than its slice is centred on
            // the slice instead.
            cx = Mathf.Clamp(cx, lo + panelW * 0.5f, hi - panelW * 0.5f);
            if (hi - lo < panelW) cx = (lo + hi) * 0.5f;

            // The root is the panel's top middle. Above a bottom HUD the top goes Margin plus the
            // panel's height above the edge, so the panel's bottom sits Margin clear of the stats.
            // Under a top HUD it hangs Margin below the edge.
            float edge = m_hudBottom
                ? m_hudEdge + Margin + panelH
                : m_hudEdge - Margin;
            s.root.transform.position = new Vector3(origin.x + cx * view.x, origin.y + edge * view.y, z);

            // The hero point counts as behind the panel if it lies within the panel widened by
            // 0.01 each side, reaching CompactLineHeight below and 0.04 above. The panel then dims
            // towards 30%.
            float over = heroVp.x > cx - panelW * 0.5f - 0.01f && heroVp.x < cx + panelW * 0.5f + 0.01f &&
                         heroVp.y > edge - panelH - CompactLineHeight && heroVp.y < edge + 0.04f
                ? 0.30f
                : 1f;
            // Dimming moves at 4 per second, so going from 1 to 0.3 takes 0.175 s.
            s.dim = Mathf.MoveTowards(s.dim, over, dt * 4f);
        }

        /// <summary>
        /// A point just above the hero, in the viewport of the game camera.
        /// (-9, -9) when there is no game camera or hero to ask, so no panel is
        /// mistaken for lying in the way.
        /// </summary>
        private Vector3 HeroViewport()
        {
            try
            {
                Camera cam = GameCamera();
                PlayerData d = SystemPlayers.GetHeroPlayerData();
                GameObject hero = d != null ? d.GameObject : null;
                if (cam == null || hero == null) return new Vector3(-9f, -9f, 0f);
                // Taken 8 units above the hero's position, and returned as a game-camera viewport
                // point for Place's overlap test.
                return cam.WorldToViewportPoint(hero.transform.position + new Vector3(0f, 8f, 0f));
            }
            catch { return new Vector3(-9f, -9f, 0f); }
        }

        private void Measure(Slot s)
        {
            // Each call uses up one attempt. While the title or body renderer reports zero width,
            // it retries on a later frame. On the last attempt it measures anyway with whatever
            // sizes it gets.
            s.measure--;
            Vector3 es = s.rTitle.bounds.size;
            Vector3 bs = s.rBody.bounds.size;
            if (es.x <= 0f || bs.x <= 0f)
            {
                // Not built yet on this renderer: keep the panel hidden until it
                // is, then retry.
                if (s.measure > 0) return;
            }
            s.measure = 0;
            s.drawnTitle = s.title.text;
            s.drawnBody = s.body.text;
            s.recheckAt = Time.unscaledTime + 0.5f;
            // Renderer bounds are divided by the root's current scale to get sizes at unit scale.
            // Multiplying by m_scale then gives the size at rest scale that Place scales by fit.
            Vector3 sc = s.root.transform.lossyScale;
            float sx = Mathf.Max(0.0001f, Mathf.Abs(sc.x));
            float sy = Mathf.Max(0.0001f, Mathf.Abs(sc.y));
            float tw = es.x / sx, th = es.y / sy;
            float bw = bs.x / sx, bh = bs.y / sy;
            // If the title reports no height, one is estimated from character size and font size.
            if (th <= 0f) th = m_charSize * Mathf.Max(1, m_fontSize) * 0.1f;

            // Padding, title-to-body gap and accent thickness all scale with title height. With th
            // = 1, h0 = (1 + 0.15 + bh + 0.7 + 0.14) times m_scale.y.
            float padX = th * 0.35f, padY = th * 0.35f;
            float acH = Mathf.Max(th * 0.14f, 0.0001f);
            float lineGap = th * 0.15f;
            s.w0 = (Mathf.Max(tw, bw) + padX * 2f) * m_scale.x;
            s.h0 = (th + lineGap + bh + padY * 2f + acH) * m_scale.y;
            // Height of one body line, so Place can make every tip's lines the same size whatever
            // its line count.
            s.lineH0 = bh / LineCount(s.drawnBody) * m_scale.y;
            s.fit = -1f;

            // Shadows are offset th/9 right and down. Local z places the text at 0, shadows at
            // 0.05, the accent at 0.08 and the panel at 0.1, in the same order as their sorting.
            float off = Mathf.Max(th / 9f, 0.0001f);
            float top = -(padY + acH);
            s.title.transform.localPosition = new Vector3(0f, top, 0f);
            s.titleShadow.transform.localPosition = new Vector3(off, top - off, 0.05f);
            s.body.transform.localPosition = new Vector3(0f, top - (th + lineGap), 0f);
            s.bodyShadow.transform.localPosition = new Vector3(off, top - (th + lineGap) - off, 0.05f);

            float hx = Mathf.Max(tw, bw) * 0.5f + padX;
            // The panel quad runs from the root at 0 down to the full unscaled height. The accent
            // is a strip acH tall along its top.
            float baseY = -(s.h0 / m_scale.y);
            if (s.panelMesh != null)
            {
                s.panelMesh.vertices = new[]
                {
                    new Vector3(-hx, baseY, 0.100f),
                    new Vector3(-hx, 0f, 0.100f),
                    new Vector3(hx, 0f, 0.100f),
                    new Vector3(hx, baseY, 0.100f),
                };
                s.panelMesh.RecalculateBounds();
                CompatOnline.MeshChanged(s.panelMesh);
            }
            if (s.accentMesh != null)
            {
                s.accentMesh.vertices = new[]
                {
                    new Vector3(-hx, -acH, 0.08f), new Vector3(-hx, 0, 0.08f),
                    new Vector3(hx, 0, 0.08f), new Vector3(hx, -acH, 0.08f),
                };
                s.accentMesh.RecalculateBounds();
                CompatOnline.MeshChanged(s.accentMesh);
            }
        }

        /// <summary>
        /// A null or empty text counts as one line, so the division in Measure never uses zero.
        /// </summary>
        private static int LineCount(string text)
        {
            int n = 1;
            if (text != null) for (int i = 0; i < text.Length; i++) if (text[i] == '\n') n++;
            return n;
        }

        // ---------------------------------------------------------------------
        // OnGUI fallback
        // ---------------------------------------------------------------------

        private GUIStyle m_style;
        private GUIStyle m_shadowStyle;
        private const int GuiMinFont = 9;

        private void OnGUI()
        {
            // The renderer path draws in LateUpdate while the fallback is off.
            if (!m_useGui) return;
            bool any = false;
            for (int i = 0; i < Players; i++)
                if (m_slots[i] != null && m_slots[i].active) { any = true; m_slots[i].dirty = false; }
            // Nothing is drawn while paused, matching the hidden panels of the renderer path.
            if (!any || Paused()) return;

            if (m_style == null)
            {
                // Built from the live skin once.
                m_style = new GUIStyle(GUI.skin.label)
                {
                    alignment = TextAnchor.UpperCenter,
                    wordWrap = true,
                    richText = false,
                    clipping = TextClipping.Overflow,
                };
                m_shadowStyle = new GUIStyle(m_style);
                m_shadowStyle.normal.textColor = Color.black;
            }

            // Each message is boxed to its own player's slice of the screen, and
            // the text is smaller with three or four players.
            int fs = Mathf.Max(11, Screen.height / (m_columns >= 3 ? 60 : 50));
            Color saved = GUI.color;
            for (int i = 0; i < Players; i++)
            {
                Slot s = m_slots[i];
                if (s == null || !s.active) continue;
                float a = AlphaAt(s.t, s.show);
                float cx = m_cx[i] >= 0f ? m_cx[i] : 0.5f;
                // Pixel width of the player's slice at 94%, or 90% of the screen when the block is
                // unknown.
                float width = (m_cx[i] >= 0f ? m_x1[i] - m_x0[i] : 0.9f) * 0.94f * Screen.width;
                // Pixel height available beyond the HUD edge, less one line, as in Place.
                float room = Screen.height * ((m_hudBottom ? 1f - m_hudEdge : m_hudEdge) - LineHeight);
                LayoutGui(s, fs, width, room);
                m_style.fontSize = s.guiFs;
                m_shadowStyle.fontSize = s.guiFs;

                // With the HUD along the bottom the message goes above its top
                // edge; otherwise it goes below the HUD's lower edge.
                float tt = m_hudBottom
                    ? (1f - m_hudEdge - Margin) * Screen.height - s.guiBodyH - s.guiTitleH
                    : (1f - m_hudEdge + Margin) * Screen.height;
                // A block taller than the space is pinned to the top of the screen rather than
                // drawn off screen.
                tt = Mathf.Max(0f, tt);
                DrawLine(new Rect(cx * Screen.width - width * 0.5f, tt, width, s.guiTitleH),
                    s.guiTitle, s.colour, a);
                DrawLine(new Rect(cx * Screen.width - width * 0.5f, tt + s.guiTitleH, width, s.guiBodyH),
                    s.guiBody, BodyColour, a);
            }
            GUI.color = saved;
        }

        private void LayoutGui(Slot s, int fs, float w, float room)
        {
            // The layout is kept while the width changes by less than half a pixel and the screen
            // height is unchanged. A guiFs of 0, set by Begin, always forces a new layout.
            if (s.guiFs > 0 && Mathf.Abs(s.guiW - w) < 0.5f && s.guiScreenH == Screen.height) return;
            s.guiW = w;
            s.guiScreenH = Screen.height;
            s.guiTitle.text = s.titleText;
            s.guiBody.text = s.bodyText;
            // Steps the font down one size at a time until title and body fit in the available
            // space, stopping at GuiMinFont (9) even if they still do not fit.
            int trial = fs;
            for (;;)
            {
                m_style.fontSize = trial;
                s.guiFs = trial;
                s.guiTitleH = m_style.CalcHeight(s.guiTitle, w);
                s.guiBodyH = m_style.CalcHeight(s.guiBody, w);
                if (s.guiTitleH + s.guiBodyH <= room || trial <= GuiMinFont) break;
                trial--;
            }
        }

        private void DrawLine(Rect r, GUIContent text, Color c, float a)
        {
            // GUI.color carries the fade, so one text colour serves for the whole fade.
            GUI.color = new Color(1f, 1f, 1f, a);
            // The shadow colour is set on every call and drawn one pixel right and down, under the
            // text.
            m_shadowStyle.normal.textColor = new Color(0f, 0f, 0f, 0.85f);
            GUI.Label(new Rect(r.x + 1f, r.y + 1f, r.width, r.height), text, m_shadowStyle);
            m_style.normal.textColor = c;
            GUI.Label(r, text, m_style);
        }

        /// <summary>
        /// A queued tip as it was requested. at and room let Next discard it once it is stale or
        /// from another room.
        /// </summary>
        private class Pending
        {
            public string title;
            public string body;
            public int lines;
            public int room;
            public Color colour;
            public float at;
            public bool compact;
        }

        /// <summary>
        /// Per-player state: the built objects, the current tip and its timing, the measured size
        /// and the fallback layout cache.
        /// </summary>
        private class Slot
        {
            public GameObject root;
            public TextMesh title;
            public TextMesh body;
            public TextMesh titleShadow;
            public TextMesh bodyShadow;
            public Renderer rTitle;
            public Renderer rBody;
            public Renderer rTitleShadow;
            public Renderer rBodyShadow;
            public GameObject panel;
            public GameObject accent;
            public Mesh panelMesh;
            public Mesh accentMesh;
            public Renderer rPanel;
            public Renderer rAccent;
            public bool active;
            public bool visible;
            public bool dirty;
            public bool compact;
            public float t;
            /// <summary>
            /// Remaining measuring attempts. 0 means the panel has been measured for drawnTitle and
            /// drawnBody.
            /// </summary>
            public int measure;
            public int appliedFrame;
            public int room;
            public float wait;
            /// <summary>
            /// Panel width, height and per-line body height at rest scale, as found by Measure.
            /// </summary>
            public float w0;
            public float h0;
            public float lineH0;
            public Color colour;
            public string titleText;
            public string bodyText;
            /// <summary>
            /// Font size, width and heights from the last fallback layout, plus the screen height
            /// it was made for.
            /// </summary>
            public int guiFs;
            public float guiW;
            public float guiTitleH;
            public float guiBodyH;
            public int guiScreenH;
            public string drawnTitle;
            public string drawnBody;
            public float recheckAt;
            /// <summary>
            /// -1 makes the first SetAlpha call always take effect.
            /// </summary>
            public float alpha = -1f;
            public float show = MonsterTips.ShowTime;
            public float fit = -1f;
            public float dim = 1f;
            public int lines = 2;
            /// <summary>
            /// The list never holds more than two waiting messages, because Show drops the oldest
            /// first.
            /// </summary>
            public readonly List<Pending> queue = new List<Pending>(3);
            public readonly GUIContent guiTitle = new GUIContent();
            public readonly GUIContent guiBody = new GUIContent();
        }
    }
}
