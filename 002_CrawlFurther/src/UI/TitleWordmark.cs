/*
 * Adds an animated sprite beside the game's title logo, and a freestanding copy elsewhere that
 * only idles. AttachTitle or AttachStatic creates the sprite under a parent, adds this component
 * and calls Init, which also builds a small pool of spark sprites when spark art exists. In title
 * mode, each LateUpdate reads the logo's atlas index and visibility, picks a position and
 * animation from them, then steps frames on unscaled time and moves the sparks. In static mode
 * only the stepping and sparks run. Play is the one place that switches animations, so frame and
 * timer state stay consistent.
 */
using UnityEngine;

namespace CrawlFurther.UI
{
    // mod wordmark beside the CRAWL logo. On the title screen the logo is watched (its sprite and
    // shown state): the wordmark moves between the logo's two art variants with it, comes in when
    // the logo appears and glitches while the logo glitches. Elsewhere (the credits slot) it just
    // idles on its own. Missing art: nothing is attached.
    public class TitleWordmark : MonoBehaviour
    {
        // beside the title's two variants
        private static readonly Vector3 HighPos = new Vector3(41f, 10f, -0.5f);
        /// <summary>
        /// Neither position equals the zero vector m_lastPos starts at, so the first visible frame
        /// always writes one of them.
        /// </summary>
        private static readonly Vector3 LowPos = new Vector3(42f, -12.5f, -0.5f);

        private exSprite m_title;       // null for the non-menu version
        private exSprite m_spr;
        private Renderer m_r;
        private Art.SpriteSheet m_sheet;
        private Art.SheetAnim m_anim;
        /// <summary>
        /// m_frame indexes m_anim.frames and m_t holds the seconds spent on that frame; only Play
        /// resets them.
        /// </summary>
        private int m_frame;
        private float m_t;
        private bool m_visible;
        private Vector3 m_lastPos;
        /// <summary>
        /// Seconds until a spark may spawn. It keeps counting down outside Idle, so a spark can
        /// appear on the first idle frame.
        /// </summary>
        private float m_nextSpark = 1.5f;

        private enum Logo { None, High, Low, HighGlitch, LowGlitch }

        // a few sparks rising off the word now and then while it idles
        private const int Sparks = 4;
        private exSprite[] m_sparks;
        private float[] m_sparkAge;                 // seconds into the climb; -1 free
        /// <summary>
        /// Local units per second, already multiplied by the wordmark's scale.
        /// </summary>
        private Vector3[] m_sparkVel;

        internal static void AttachTitle(exSprite title)
        {
            if (title == null) return;
            // Repeat calls on the same logo find the existing component and add nothing.
            if (title.GetComponentInChildren<TitleWordmark>() != null) return;
            if (Branding.Wordmark == null) return;
            // The sprite starts at HighPos, but Init hides it until the logo is seen.
            exSprite s = Branding.MakeSprite("ModWordmark", title.transform, Branding.Wordmark, HighPos);
            var w = s.gameObject.AddComponent<TitleWordmark>();
            w.Init(s, title);
            FurtherCore.Log.LogInfo("Branding: wordmark on the title logo");
        }

        // The static use (credits): the wordmark idles on its own at the given place and scale.
        internal static void AttachStatic(Transform parent, Vector3 localPos, float scale)
        {
            if (parent == null) return;
            if (parent.GetComponentInChildren<TitleWordmark>() != null) return;
            if (Branding.Wordmark == null) return;
            exSprite s = Branding.MakeSprite("ModWordmark", parent, Branding.Wordmark, localPos);
            s.scale = new Vector2(scale, scale);
            TitleWordmark w = s.gameObject.AddComponent<TitleWordmark>();
            w.Init(s, null);
            // Starts Idle at once so the first frame already shows the word.
            w.Play("Idle");
        }

        private void Init(exSprite s, exSprite title)
        {
            m_spr = s;
            m_r = s.GetComponent<Renderer>();
            m_sheet = Branding.Wordmark;
            m_title = title;
            // on the title it waits hidden until the logo shows
            m_r.enabled = title == null;
            m_visible = title == null;
            Art.SpriteSheet spark = Branding.Spark;
            // Without spark art m_sparks stays null, and HideSparks and UpdateSparks return at
            // once.
            if (spark == null) return;
            m_sparks = new exSprite[Sparks];
            m_sparkAge = new float[Sparks];
            m_sparkVel = new Vector3[Sparks];
            for (int i = 0; i < Sparks; i++)
            {
                m_sparks[i] = Branding.MakeSprite("ModWordmarkSpark", transform, spark, new Vector3(0f, 0f, -0.05f));
                // Sparks copy the word's scale so they match a scaled credits wordmark.
                m_sparks[i].scale = s.scale;
                m_sparks[i].GetComponent<Renderer>().enabled = false;
                m_sparkAge[i] = -1f;
            }
        }

        private void Play(string anim)
        {
            Art.SheetAnim a = m_sheet.Anim(anim);
            // A missing or empty animation leaves the current one playing.
            if (a == null || a.frames == null || a.frames.Length == 0) return;
            // Calling Play("Glitch") every glitching frame therefore keeps advancing instead of
            // restarting it.
            if (m_anim == a) return;
            m_anim = a;
            m_frame = 0;
            m_t = 0f;
            m_spr.SetSprite(m_sheet.atlas, a.frames[0], false);
        }

        private float Dur(int i)
        {
            // Missing durations give 0.1 s per frame, and a listed 0.01 s becomes 0.02 s, so the
            // stepping loop always advances.
            if (m_anim.durations == null || i >= m_anim.durations.Length) return 0.1f;
            return Mathf.Max(0.02f, m_anim.durations[i]);
        }

        // which title picture the logo shows, by its index in the main menu atlas
        private static Logo Classify(exSprite t)
        {
            if (t == null || t.atlas == null || t.atlas.name != "AtlasMenuMain") return Logo.None;
            int i = t.index;
            // Indices 347 to 361 are the high variant, with 347, 351 and 361 steady and the rest
            // glitch frames; 378 to 391 work the same way for the low one.
            if (i >= 347 && i <= 361)
                return i == 347 || i == 351 || i == 361 ? Logo.High : Logo.HighGlitch;
            if (i >= 378 && i <= 391)
                return i == 378 || i == 379 || i == 391 ? Logo.Low : Logo.LowGlitch;
            return Logo.None;
        }

        private void LateUpdate()
        {
            // Unscaled time keeps it animating while game time is paused, and the 0.1 s cap limits
            // catch-up after a hitch.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.1f);
            if (m_title != null)
            {
                Renderer tr = m_title.GetComponent<Renderer>();
                // A disabled or inactive logo counts as None, which hides the wordmark.
                Logo logo = tr != null && tr.enabled && m_title.gameObject.activeInHierarchy ? Classify(m_title) : Logo.None;
                if (logo != Logo.None)
                {
                    Vector3 pos = logo == Logo.Low || logo == Logo.LowGlitch ? LowPos : HighPos;
                    if (pos != m_lastPos)
                    {
                        transform.localPosition = pos;
                        m_lastPos = pos;
                    }
                    // Appearing always plays In first; glitching is only followed once visible.
                    if (!m_visible)
                    {
                        Play("In");
                        m_visible = true;
                    }
                    else if (logo == Logo.HighGlitch || logo == Logo.LowGlitch) Play("Glitch");
                    else if (m_anim != null && m_anim.name == "Glitch") Play("Idle");
                }
                else if (m_visible)
                {
                    m_visible = false;
                    // Clearing the animation makes a later appearance start In from frame 0, even
                    // if it was hidden partway through In.
                    m_anim = null;
                }
                if (m_r.enabled != m_visible) m_r.enabled = m_visible;
                if (!m_visible)
                {
                    HideSparks();
                    return;
                }
            }
            if (m_anim == null) Play("Idle");
            if (m_anim == null) return;
            m_t += dt;
            // One long step can advance several frames: 0.1 s at 0.02 s per frame moves five.
            while (m_t >= Dur(m_frame))
            {
                m_t -= Dur(m_frame);
                m_frame++;
                if (m_frame >= m_anim.frames.Length)
                {
                    // In does not loop. Play("Idle") resets the frame and timer, so the loop stops
                    // instead of spending leftover time.
                    if (m_anim.name == "In")
                    {
                        Play("Idle");
                        break;
                    }
                    m_frame = 0;
                }
                m_spr.SetSprite(m_sheet.atlas, m_anim.frames[m_frame], false);
            }
            UpdateSparks(dt);
        }

        private void HideSparks()
        {
            if (m_sparks == null) return;
            for (int i = 0; i < Sparks; i++)
            {
                m_sparkAge[i] = -1f;
                m_sparks[i].GetComponent<Renderer>().enabled = false;
            }
        }

        private void UpdateSparks(float dt)
        {
            if (m_sparks == null) return;
            Art.SheetAnim rise = Branding.Spark.Anim("Rise");
            if (rise == null) return;
            float scale = m_spr.scale.x;
            m_nextSpark -= dt;
            // At most one spark spawns per interval, in the first free slot; if all four are busy
            // the timer still resets.
            if (m_nextSpark <= 0f && m_anim != null && m_anim.name == "Idle")
            {
                m_nextSpark = Random.Range(0.9f, 2.6f);
                for (int i = 0; i < Sparks; i++)
                {
                    if (m_sparkAge[i] >= 0f) continue;
                    m_sparkAge[i] = 0f;
                    float x = Random.Range(-28f, 28f);
                    // Spawn height follows x, e.g. x = -28 gives y = 2.64 and x = 28 gives 9.36,
                    // before scaling.
                    m_sparks[i].transform.localPosition = new Vector3(x * scale, (x * 0.12f + 6f) * scale, -0.05f);
                    m_sparkVel[i] = new Vector3(Random.Range(-1.5f, 2.5f), Random.Range(5f, 8f), 0f) * scale;
                    m_sparks[i].GetComponent<Renderer>().enabled = true;
                    break;
                }
            }
            float life = 0f;
            // A spark lives for the sum of the Rise durations.
            foreach (float d in rise.durations) life += d;
            for (int i = 0; i < Sparks; i++)
            {
                if (m_sparkAge[i] < 0f) continue;
                m_sparkAge[i] += dt;
                if (m_sparkAge[i] >= life)
                {
                    m_sparkAge[i] = -1f;
                    m_sparks[i].GetComponent<Renderer>().enabled = false;
                    continue;
                }
                m_sparks[i].transform.localPosition += m_sparkVel[i] * dt;
                float end = 0f;
                int f = 0;
                // Picks the first frame whose running end exceeds the age; with durations 0.1,
                // 0.1, 0.2, age 0.15 gives frame 1, and anything past falls on the last frame.
                for (; f < rise.frames.Length - 1; f++)
                {
                    end += rise.durations[f];
                    if (m_sparkAge[i] < end) break;
                }
                // Skips SetSprite when the frame is unchanged.
                if (m_sparks[i].index != rise.frames[f])
                    m_sparks[i].SetSprite(Branding.Spark.atlas, rise.frames[f], false);
            }
        }
    }
}
