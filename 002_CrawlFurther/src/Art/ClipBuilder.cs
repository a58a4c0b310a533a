using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Art
{
    /// <summary>
    /// Builds an exSpriteAnimClip from a sheet animation at runtime. Each frame takes the
    /// duration given by Durations (first animation only), else the sheet animation's own,
    /// else 0.1s. Events are anchored to frames and converted to times on Build.
    /// </summary>
    public class ClipBuilder
    {
        private readonly SpriteSheet m_sheet;
        private readonly string m_anim;
        private readonly string m_name;
        private float[] m_durations; // per-frame override, applied once

        private WrapMode m_wrap = WrapMode.Once;
        private float m_speed = 1f;

        private int m_repeat = 1;
        private bool m_handOff;

        /// <summary>Clips built with HandOff: they end without an AnimRun event, because the
        /// behaviour their last event starts keeps control of the monster.</summary>
        public static readonly HashSet<exSpriteAnimClip> HandedOff = new HashSet<exSpriteAnimClip>();
        private readonly List<KeyValuePair<string, int>> m_then = new List<KeyValuePair<string, int>>();
        private readonly List<exSpriteAnimClip.EventInfo> m_events = new List<exSpriteAnimClip.EventInfo>();
        private readonly List<KeyValuePair<int, float>> m_eventAnchors = new List<KeyValuePair<int, float>>();

        public ClipBuilder(SpriteSheet sheet, string anim, string clipName)
        {
            m_sheet = sheet;
            m_anim = anim;
            m_name = clipName;
        }

        public ClipBuilder Loop() { m_wrap = WrapMode.Loop; return this; }
        public ClipBuilder Once() { m_wrap = WrapMode.Once; return this; }
        public ClipBuilder Speed(float s) { m_speed = s; return this; }

        // per-frame durations override (the animation's own frames, not repeats)
        public ClipBuilder Durations(params float[] d) { m_durations = d; return this; }
        public ClipBuilder Repeat(int n) { m_repeat = Mathf.Max(1, n); return this; }

        // end the clip without returning to run: a behaviour takes over from its last event
        public ClipBuilder HandOff() { m_handOff = true; return this; }

        // follow the first animation with another, repeated the given number of times
        public ClipBuilder Then(string anim, int repeat = 1)
        {
            m_then.Add(new KeyValuePair<string, int>(anim, Mathf.Max(1, repeat)));
            return this;
        }

        // total frames this clip will have
        public int FrameCount
        {
            get
            {
                SheetAnim a = m_sheet == null ? null : m_sheet.Anim(m_anim);
                int n = a == null ? 0 : a.frames.Length * m_repeat;
                foreach (KeyValuePair<string, int> seg in m_then)
                {
                    SheetAnim b = m_sheet.Anim(seg.Key);
                    if (b != null) n += b.frames.Length * seg.Value;
                }
                return n;
            }
        }

        // an event at a frame of the clip

        public ClipBuilder Ev(int frame, string method)
        {
            return Add(frame, 0f, method, exSpriteAnimClip.EventInfo.ParamType.None);
        }

        public ClipBuilder Ev(int frame, string method, int p, float offset = 0f)
        {
            return Add(frame, offset, method, exSpriteAnimClip.EventInfo.ParamType.Int, i: p);
        }

        public ClipBuilder EvF(int frame, string method, float p = 0f, float offset = 0f)
        {
            return Add(frame, offset, method, exSpriteAnimClip.EventInfo.ParamType.Float, f: p);
        }

        public ClipBuilder EvS(int frame, string method, string p, float offset = 0f)
        {
            return Add(frame, offset, method, exSpriteAnimClip.EventInfo.ParamType.String, s: p);
        }

        // an object reference. Skipped while the object is missing, so a missing resource
        // means no event rather than a failed build.
        public ClipBuilder EvO(int frame, string method, Object p, float offset = 0f)
        {
            return p == null ? this : Add(frame, offset, method, exSpriteAnimClip.EventInfo.ParamType.Object, o: p);
        }

        public ClipBuilder EvB(int frame, string method, bool p, float offset = 0f)
        {
            return Add(frame, offset, method, exSpriteAnimClip.EventInfo.ParamType.Bool, b: p);
        }

        // offset is seconds after the named frame starts
        private ClipBuilder Add(int frame, float offset, string method, exSpriteAnimClip.EventInfo.ParamType type,
            int i = 0, float f = 0f, string s = "", Object o = null, bool b = false)
        {
            m_events.Add(new exSpriteAnimClip.EventInfo
            {
                methodName = method, paramType = type,
                intParam = i, floatParam = f, stringParam = s ?? "", objectParam = o, boolParam = b,
                // no receiver is required for the message
                msgOptions = SendMessageOptions.DontRequireReceiver,
            });
            // positive frames count from the start, negative from the end
            m_eventAnchors.Add(new KeyValuePair<int, float>(frame, offset));
            return this;
        }

        public exSpriteAnimClip Build()
        {
            SheetAnim root = m_sheet == null ? null : m_sheet.Anim(m_anim);
            if (root == null)
            {
                FurtherCore.Log.LogError("ClipBuilder: missing animation '" + m_anim + "' in sheet " +
                    (m_sheet == null ? "null" : m_sheet.id));
                return null;
            }

            exSpriteAnimClip clip = ScriptableObject.CreateInstance<exSpriteAnimClip>();
            clip.name = m_name;
            clip.wrapMode = m_wrap;
            clip.speed = m_speed;

            List<KeyValuePair<SheetAnim, int>> parts = new List<KeyValuePair<SheetAnim, int>>();
            parts.Add(new KeyValuePair<SheetAnim, int>(root, m_repeat));
            foreach (KeyValuePair<string, int> seg in m_then)
            {
                SheetAnim a = m_sheet.Anim(seg.Key);
                if (a == null) { FurtherCore.Log.LogError("ClipBuilder: missing animation '" + seg.Key + "' in sheet " + m_sheet.id); continue; }
                parts.Add(new KeyValuePair<SheetAnim, int>(a, seg.Value));
            }

            int total = 0;
            foreach (KeyValuePair<SheetAnim, int> p in parts) total += p.Key.frames.Length * p.Value;

            float[] start = new float[total + 1]; // start time of each frame, plus the total
            float t = 0f;
            int i = 0;
            bool firstPart = true;
            foreach (KeyValuePair<SheetAnim, int> part in parts)
            {
                SheetAnim a = part.Key;
                for (int rep = 0; rep < part.Value; rep++)
                for (int k = 0; k < a.frames.Length; k++)
                {
                    float dur = firstPart && m_durations != null && k < m_durations.Length ? m_durations[k]
                        : (a.durations != null && k < a.durations.Length ? a.durations[k] : 0.1f);
                    clip.frameInfos.Add(new exSpriteAnimClip.FrameInfo
                    {
                        atlas = m_sheet.atlas, index = a.frames[k], length = dur, textureGUID = "",
                    });
                    start[i++] = t;
                    t += dur;
                }
                firstPart = false;
            }
            start[total] = t;
            clip.length = t;

            for (int e = 0; e < m_events.Count; e++)
            {
                int fi = m_eventAnchors[e].Key < 0 ? total + m_eventAnchors[e].Key : m_eventAnchors[e].Key;
                fi = Mathf.Clamp(fi, 0, total);
                m_events[e].time = Mathf.Clamp(start[fi] + m_eventAnchors[e].Value, 0f, t);
            }
            m_events.Sort((x, y) => x.time.CompareTo(y.time));
            clip.eventInfos = new List<exSpriteAnimClip.EventInfo>(m_events);

            SpriteSheets.Keep(clip);
            if (m_handOff) HandedOff.Add(clip);
            return clip;
        }
    }
}
