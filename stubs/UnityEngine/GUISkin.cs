// Stand-in for the engine's UnityEngine.GUISkin: the set of IMGUI styles (GUI.skin holds the current one).
namespace UnityEngine
{
    public class GUISkin : Object
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = Make("box", TextAnchor.UpperCenter, false);
        public GUIStyle label { get; set; } = Make("label", TextAnchor.UpperLeft, true);
        public GUIStyle textField { get; set; } = Make("textfield", TextAnchor.UpperLeft, false);
        public GUIStyle textArea { get; set; } = Make("textarea", TextAnchor.UpperLeft, true);
        public GUIStyle button { get; set; } = Make("button", TextAnchor.MiddleCenter, false);
        public GUIStyle toggle { get; set; } = Make("toggle", TextAnchor.UpperLeft, false);
        public GUIStyle window { get; set; } = Make("window", TextAnchor.UpperCenter, false);
        public GUIStyle horizontalSlider { get; set; } = Make("horizontalslider", TextAnchor.UpperLeft, false);
        public GUIStyle horizontalSliderThumb { get; set; } = Make("horizontalsliderthumb", TextAnchor.UpperLeft, false);
        public GUIStyle verticalScrollbar { get; set; } = Make("verticalscrollbar", TextAnchor.UpperLeft, false);
        public GUIStyle horizontalScrollbar { get; set; } = Make("horizontalscrollbar", TextAnchor.UpperLeft, false);
        public GUIStyle scrollView { get; set; } = Make("scrollview", TextAnchor.UpperLeft, false);
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

        /// <summary>
        /// Every built-in style gets the same padding of 3, margin of 4 and light-grey normal text,
        /// with no background texture, where Unity's built-in skin sets these per style.
        /// </summary>
        static GUIStyle Make(string name, TextAnchor anchor, bool wrap)
        {
            var s = new GUIStyle { name = name, alignment = anchor, wordWrap = wrap, padding = new RectOffset(3, 3, 3, 3), margin = new RectOffset(4, 4, 4, 4) };
            s.normal.textColor = new Color(0.9f, 0.9f, 0.9f, 1f);
            return s;
        }

        public GUIStyle FindStyle(string styleName)
        {
            foreach (GUIStyle s in new[] { box, label, textField, textArea, button, toggle, window, horizontalSlider,
                                           horizontalSliderThumb, verticalScrollbar, horizontalScrollbar, scrollView })
                if (string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase)) return s;
            foreach (GUIStyle s in customStyles)
                if (s != null && string.Equals(s.name, styleName, System.StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }

        /// <summary>
        /// A name not found gives a fresh empty style here with no message, where Unity logs a
        /// warning.
        /// </summary>
        public GUIStyle GetStyle(string styleName) { return FindStyle(styleName) ?? new GUIStyle(); }
    }
}
