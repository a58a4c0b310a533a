/*
 * A MonoBehaviour added once to the main menu object that dresses the title screen. It adds two
 * mirrored animated pips beside the selected main-menu row, sixteen drifting mote sprites, and a
 * copy of the build-number text showing the mod version. Init builds everything hidden. Each
 * LateUpdate, while the dressing toggle is on, reads the state machine's state name: the footer
 * and motes show in title states, and the pips only in MenuIntro and MenuLoop. Motes rise and
 * sway, respawn below the screen once past the top, and pick their animation frame by walking
 * cumulative frame durations.
 */
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.UI
{
    // ---- title menu dressing ----
    // Animated cursor pips flank the selected row of the main menu, a
    // handful of motes drift up over the stage, and the mod's version sits
    // beside the build number. Title states only.
    public class MenuRefresh : MonoBehaviour
    {
        /// <summary>
        /// State names in which the footer and motes are shown.
        /// </summary>
        private static readonly HashSet<string> TitleStates = new HashSet<string>
        {
            "TitleIntro", "TitleLoop", "TitleLoad", "MenuIntro", "MenuLoop"
        };
        // dust tones first, then embers, one per tone
        public static readonly string[] MoteAnims
            = { "Dust1", "Dust2", "Dust3", "Ember1", "Ember2", "Ember3" };

        /// <summary>
        /// Source of the state name read each LateUpdate; without it the name is "", which matches
        /// no title state.
        /// </summary>
        private MenuStateMachine m_states;
        private MenuTextMenu m_menu;
        private SpriteSheet m_pipSheet, m_moteSheet;
        private exSprite m_pipL, m_pipR;
        /// <summary>
        /// Time spent on the current Burn frame; m_pipF is the left pip's index into the Burn
        /// frames.
        /// </summary>
        private float m_pipT;
        private int m_pipF;

        private GameObject m_footer;
        /// <summary>
        /// Every per-mote array below holds this many slots, indexed by mote.
        /// </summary>
        private const int MoteCount = 16;
        private exSprite[] m_motes;
        /// <summary>
        /// Rise and drift velocity in local units per second.
        /// </summary>
        private Vector3[] m_moteVel;
        /// <summary>
        /// Per-mote animation clock, randomised on respawn so motes start at different points of
        /// their cycle.
        /// </summary>
        private float[] m_moteT;
        private float[] m_motePhase; // sway
        /// <summary>
        /// Index into MoteAnims, set by Respawn.
        /// </summary>
        private int[] m_moteAnim;
        /// <summary>
        /// Found lazily in UpdateMotes. Until then Respawn uses its default extents, which includes
        /// the initial scatter in Init.
        /// </summary>
        private Camera m_cam;

        /// <summary>
        /// The component check keeps a second MenuMain.Start on the same object from adding another
        /// MenuRefresh.
        /// </summary>
        internal static void Attach(MenuMain main)
        {
            if (main == null) return;
            if (main.GetComponent<MenuRefresh>() != null) return;
            main.gameObject.AddComponent<MenuRefresh>().Init(main);
        }

        private void Init(MenuMain main)
        {
            m_states = GetComponent<MenuStateMachine>();
            // If the reflection read fails, m_menu stays null and no pips are created.
            try { m_menu = main.Get<MenuTextMenu>("m_menuMain"); }
            catch { }
            m_pipSheet = Branding.MenuPip;
            m_moteSheet = Branding.MenuMote;
            // Pips are built only with both a sheet and a menu; UpdatePips returns at once when
            // m_pipL is null.
            if (m_pipSheet != null && m_menu != null)
            {
                m_pipL = Branding.MakeSprite("ModPipL", transform,
                    m_pipSheet, Vector3.zero);
                m_pipR = Branding.MakeSprite("ModPipR", transform,
                    m_pipSheet, Vector3.zero);
                m_pipR.HFlip(); // mirrored pair
                Show(m_pipL, false);
                Show(m_pipR, false);
            }
            if (m_moteSheet != null)
            {
                m_motes = new exSprite[MoteCount];
                m_moteVel = new Vector3[MoteCount];
                m_moteT = new float[MoteCount];
                m_motePhase = new float[MoteCount];
                m_moteAnim = new int[MoteCount];
                for (int i = 0; i < MoteCount; i++)
                {
                    m_motes[i] = Branding.MakeSprite("ModMote", transform,
                        m_moteSheet, Vector3.zero);
                    // With anywhere true, the first motes scatter across the whole height instead
                    // of all starting below the screen.
                    Respawn(i, true);
                    Show(m_motes[i], false);
                }
            }
            // the version, copied from the build number
            Transform build = transform.Find("BuildNumber");
            // The copied MenuBuildNumber component is destroyed at once, leaving a plain TextMesh
            // whose text and color are set here.
            if (build != null && Branding.HasVersionLine)
            {
                m_footer = Object.Instantiate(build.gameObject,
                    build.parent);
                m_footer.name = "ModVersion";
                MenuBuildNumber mbn = m_footer.GetComponent<MenuBuildNumber>();
                if (mbn != null) Object.DestroyImmediate(mbn);
                TextMesh tm = m_footer.GetComponent<TextMesh>();
                if (tm != null)
                {
                    tm.text = Branding.Versioned;
                    tm.color = new Color(0.47f, 0.36f, 0.22f, 1f);
                }
                // Starts hidden; LateUpdate shows it only in title states.
                m_footer.SetActive(false);
            }
            FurtherCore.Log.LogInfo("Menu refresh: pips "
                + (m_pipL != null) + ", motes " + (m_motes != null)
                + ", footer " + (m_footer != null));
        }

        /// <summary>
        /// The renderer's enabled flag is written only when it differs from the requested value.
        /// </summary>
        private static void Show(exSprite s, bool on)
        {
            if (s == null) return;
            Renderer r = s.GetComponent<Renderer>();
            if (r != null && r.enabled != on) r.enabled = on;
        }

        private void Respawn(int i, bool anywhere)
        {
            // The defaults match a camera with orthographic size 56.25 at 16:9, since 56.25 × 16/9
            // = 100.
            float half = 56.25f, halfX = 100f; // defaults for a 16:9 camera
            if (m_cam != null) { half = m_cam.orthographicSize;
                halfX = half * m_cam.aspect; }
            // A mote is an ember 40% of the time. Tone 1 comes 55% of the time, tone 2 0.45 × 0.7
            // = 31.5% and tone 3 13.5%. An ember of tone 2 maps to index 3 + 2 - 1 = 4, "Ember2".
            bool ember = Random.value < 0.4f;
            int tone = Random.value < 0.55f ? 1 : Random.value < 0.7f ? 2 : 3;
            m_moteAnim[i] = (ember ? 3 : 0) + tone - 1;
            // Respawned motes start 4 units below the bottom edge.
            float y = anywhere ? Random.Range(-half, half) : -half - 4f;
            m_motes[i].transform.localPosition = new Vector3(
                Random.Range(-halfX, halfX), y, 40f);
            m_moteVel[i] = new Vector3(Random.Range(-1.2f, 1.2f),
                Random.Range(2.5f, ember ? 7f : 4.5f), 0f);
            m_motePhase[i] = Random.Range(0f, 6.28f);
            m_moteT[i] = Random.Range(0f, 1f);
            // Tone 3 motes are drawn at scale 1, the other tones at 1.25.
            float size = tone == 3 ? 1f : 1.25f;
            m_motes[i].scale = new Vector2(size, size);
        }

        private void LateUpdate()
        {
            if (!UiSettings.MenuDressing) return;
            string st = m_states != null ? m_states.GetStateName() : "";
            bool title = TitleStates.Contains(st);
            // Unscaled time keeps the dressing moving when the time scale changes. The 0.1 s cap
            // stops motes and pips from jumping after a long frame.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.1f);
            if (m_footer != null && m_footer.activeSelf != title)
                m_footer.SetActive(title);
            // Pips only show in the two menu states; other title states hide them.
            UpdatePips(st == "MenuLoop" || st == "MenuIntro", dt);
            UpdateMotes(title, dt);
        }

        // The Burn animation beside the selected row's rendered bounds, the
        // right pip two frames out of phase with the left.
        private void UpdatePips(bool on, float dt)
        {
            if (m_pipL == null) return;
            MenuTextMenuItem sel = null;
            // The selected row comes from the menu's private m_items list. A failed read leaves it
            // null, which hides the pips.
            if (on && m_menu != null && m_menu.gameObject.activeInHierarchy)
            {
                try
                {
                    List<MenuTextMenuItem> items = m_menu.Get
                        <List<MenuTextMenuItem>>("m_items");
                    int id = m_menu.GetSelectedId();
                    if (items != null && id >= 0 && id < items.Count)
                        sel = items[id];
                }
                catch { }
            }
            Renderer line = sel != null ? sel.GetComponent<Renderer>() : null;
            // Without a visible, rendered selected row, both pips are hidden.
            if (line == null || !line.enabled || !sel.gameObject.activeInHierarchy)
            {
                Show(m_pipL, false);
                Show(m_pipR, false);
                return;
            }
            Bounds b = line.bounds;
            // The pips sit 6 units outside the row's rendered bounds, with x rounded to whole
            // units and z moved 0.3 from the row's.
            float z = sel.transform.position.z - 0.3f;
            m_pipL.transform.position = new Vector3(
                Mathf.Round(b.min.x - 6f), b.center.y + 0.5f, z);
            m_pipR.transform.position = new Vector3(
                Mathf.Round(b.max.x + 6f), b.center.y + 0.5f, z);

            SheetAnim burn = m_pipSheet.Anim("Burn");
            if (burn != null)
            {
                m_pipT += dt;
                // Every frame uses the first duration, or 0.12 s if there are none. Each call
                // advances at most one frame.
                float d = burn.durations != null && burn.durations.Length > 0
                    ? burn.durations[0] : 0.12f;
                if (m_pipT >= d)
                {
                    m_pipT -= d;
                    m_pipF = (m_pipF + 1) % burn.frames.Length;
                }
                if (m_pipL.index != burn.frames[m_pipF])
                    m_pipL.SetSprite(m_pipSheet.atlas,
                        burn.frames[m_pipF], false);
                // The right pip shows the frame two ahead of the left. With 4 frames and the left
                // on frame 3, it shows (3 + 2) % 4 = 1.
                int f2 = burn.frames[(m_pipF + 2) % burn.frames.Length];
                if (m_pipR.index != f2)
                    m_pipR.SetSprite(m_pipSheet.atlas, f2, false);
            }
            Show(m_pipL, true);
            Show(m_pipR, true);
        }

        private void UpdateMotes(bool on, float dt)
        {
            if (m_motes == null) return;
            // The camera search repeats each frame until a MenuCamera is found.
            if (m_cam == null)
            {
                MenuCamera mc = Object.FindObjectOfType<MenuCamera>();
                if (mc != null) m_cam = mc.GetComponent<Camera>();
            }
            // The respawn line is 4 units above the top edge. Without a camera the default is 60.
            float top = m_cam != null ? m_cam.orthographicSize + 4f : 60f;
            for (int i = 0; i < MoteCount; i++)
            {
                Show(m_motes[i], on);
                if (!on) continue;
                Vector3 p = m_motes[i].transform.localPosition;
                m_motePhase[i] += dt;
                // Sway adds a sideways speed of up to 1.5 units per second, following the sine of
                // the mote's phase.
                p += m_moteVel[i] * dt
                    + new Vector3(Mathf.Sin(m_motePhase[i] * 0.9f) * 1.5f * dt,
                        0f, 0f);
                m_motes[i].transform.localPosition = p;
                // A mote past the top respawns below and skips animation this frame.
                if (p.y > top) { Respawn(i, false); continue; }
                SheetAnim pair = m_moteSheet.Anim(MoteAnims[m_moteAnim[i]]);
                if (pair == null) continue;
                m_moteT[i] += dt;
                float cycle = 0f;
                // The frame is found by taking the clock modulo the full cycle and walking
                // cumulative durations. The last frame takes any remainder. Example: with
                // durations 0.2 and 0.3, a local time of 0.35 passes 0.2 and stops at 0.5, so f =
                // 1.
                foreach (float d in pair.durations) cycle += d;
                float local = m_moteT[i] % cycle;
                int f = 0;
                float acc = 0f;
                for (; f < pair.frames.Length - 1; f++)
                {
                    acc += pair.durations[f];
                    if (local < acc) break;
                }
                if (m_motes[i].index != pair.frames[f])
                    m_motes[i].SetSprite(m_moteSheet.atlas, pair.frames[f], false);
            }
        }
    }
}
