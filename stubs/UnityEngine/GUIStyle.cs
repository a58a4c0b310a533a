// Stand-in for the engine's UnityEngine.GUIStyle: how an IMGUI control looks; sizes are plain estimates
// from the font size (no glyphs are rasterised).
namespace UnityEngine
{
    public class GUIStyle
    {
        /// <summary>
        /// Each read builds a new style here, where Unity hands back one shared instance.
        /// </summary>
        public static GUIStyle none => new GUIStyle();

        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public ImagePosition imagePosition { get; set; }
        public Vector2 contentOffset { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
            alignment = other.alignment; richText = other.richText; wordWrap = other.wordWrap; clipping = other.clipping;
            imagePosition = other.imagePosition; contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
            padding = Copy(other.padding); margin = Copy(other.margin); border = Copy(other.border); overflow = Copy(other.overflow);
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
        }

        static RectOffset Copy(RectOffset o) { return new RectOffset(o.left, o.right, o.top, o.bottom); }

        int Size => fontSize > 0 ? fontSize : font != null && font.fontSize > 0 ? font.fontSize : 13;

        public float lineHeight => Mathf.Round(Size * 1.2f);

        // Width of one line of text: half the font size a character (rich-text tags not counted).
        float TextWidth(string line)
        {
            if (richText) line = System.Text.RegularExpressions.Regex.Replace(line, "<[^>]*>", "");
            return Mathf.Ceil(line.Length * Size * 0.5f);
        }

        /// <summary>
        /// Word wrap is ignored for this size, and each line counts half the font size per
        /// character. A 13-point "OK" with padding 3 on each side gives a width of 13 + 6 = 19 and
        /// a height of 16 + 6 = 22.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string text = content != null && content.text != null ? content.text : "";
            string[] lines = text.Split('\n');
            float w = 0f;
            foreach (string l in lines) w = Mathf.Max(w, TextWidth(l));
            if (content != null && content.image != null) w += content.image.width;
            float h = lines.Length * lineHeight;
            if (content != null && content.image != null) h = Mathf.Max(h, content.image.height);
            w = fixedWidth > 0f ? fixedWidth : w + padding.horizontal;
            h = fixedHeight > 0f ? fixedHeight : h + padding.vertical;
            return new Vector2(w, h);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0f) return fixedHeight;
            string text = content != null && content.text != null ? content.text : "";
            float inner = Mathf.Max(1f, width - padding.horizontal);
            int lines = 0;
            foreach (string l in text.Split('\n'))
                lines += wordWrap ? Mathf.Max(1, Mathf.CeilToInt(TextWidth(l) / inner)) : 1;
            return lines * lineHeight + padding.vertical;
        }

        public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
        {
            minWidth = maxWidth = CalcSize(content).x;
        }

        /// <summary>
        /// A missing name silently gives an empty style here, where Unity looks the name up in the
        /// current skin and logs a warning when it is not found.
        /// </summary>
        public static implicit operator GUIStyle(string str) { return GUI.skin.FindStyle(str) ?? new GUIStyle(); }

        public override string ToString() { return "GUIStyle '" + name + "'"; }
    }
}
