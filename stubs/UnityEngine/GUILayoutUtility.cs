// Stand-in for the engine's UnityEngine.GUILayoutUtility: hands out rects for GUILayout controls, laid one
// after another in the current horizontal or vertical group (a plain flow layout; no second layout pass).
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUILayoutUtility
    {
        private class Group
        {
            public Rect rect;
            public bool horizontal;
            public float cursor;
            public float extent;
            public GUILayoutOption[] options;
        }

        private static readonly Stack<Group> s_groups = new Stack<Group>();

        internal static void Reset() { s_groups.Clear(); }

        static Group Current
        {
            get
            {
                if (s_groups.Count == 0) s_groups.Push(new Group());
                return s_groups.Peek();
            }
        }

        internal static void Begin(bool horizontal, GUILayoutOption[] options)
        {
            Group parent = Current;
            Vector2 at = parent.horizontal ? new Vector2(parent.rect.x + parent.cursor, parent.rect.y) : new Vector2(parent.rect.x, parent.rect.y + parent.cursor);
            float w = Option(options, GUILayoutOption.Type.fixedWidth, parent.horizontal ? 0f : parent.rect.width);
            float h = Option(options, GUILayoutOption.Type.fixedHeight, parent.horizontal ? parent.rect.height : 0f);
            s_groups.Push(new Group { rect = new Rect(at.x, at.y, w, h), horizontal = horizontal, options = options });
        }

        internal static void BeginArea(Rect rect) { s_groups.Push(new Group { rect = rect, options = new GUILayoutOption[0] }); }

        internal static void End(bool advanceParent)
        {
            if (s_groups.Count == 0) return;
            Group g = s_groups.Pop();
            if (!advanceParent) return;
            float w = g.horizontal ? g.cursor : g.extent, h = g.horizontal ? g.extent : g.cursor;
            w = Option(g.options, GUILayoutOption.Type.fixedWidth, Mathf.Max(w, g.rect.width));
            h = Option(g.options, GUILayoutOption.Type.fixedHeight, Mathf.Max(h, g.rect.height));
            Advance(Current, w, h);
        }

        internal static void Space(float pixels) { Current.cursor += pixels; }

        static void Advance(Group g, float w, float h)
        {
            g.cursor += g.horizontal ? w : h;
            g.extent = Mathf.Max(g.extent, g.horizontal ? h : w);
        }

        static float Option(GUILayoutOption[] options, GUILayoutOption.Type type, float fallback)
        {
            if (options != null)
                foreach (GUILayoutOption o in options)
                    if (o != null && o.type == type) return (float)o.value;
            return fallback;
        }

        public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
        {
            Group g = Current;
            width = Option(options, GUILayoutOption.Type.fixedWidth, width);
            height = Option(options, GUILayoutOption.Type.fixedHeight, height);
            Rect r = g.horizontal ? new Rect(g.rect.x + g.cursor, g.rect.y, width, height) : new Rect(g.rect.x, g.rect.y + g.cursor, width, height);
            Advance(g, width, height);
            return r;
        }

        /// <summary>
        /// Rects are laid edge to edge here, with no style margin between controls, and
        /// stretchWidth is never applied. A label in a vertical group is only as wide as its text,
        /// where Unity's layout stretches it across the group.
        /// </summary>
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            Vector2 size = (style ?? GUIStyle.none).CalcSize(content);
            return GetRect(size.x, size.y, options);
        }

        /// <summary>
        /// The style is ignored here, where Unity takes its margins and stretch settings into
        /// account.
        /// </summary>
        public static Rect GetRect(float width, float height, GUIStyle style, params GUILayoutOption[] options)
        {
            return GetRect(width, height, options);
        }
    }
}
