// Stand-in for the engine's UnityEngine.GUIContent: the text, image and tooltip an IMGUI control shows.
namespace UnityEngine
{
    public class GUIContent
    {
        /// <summary>
        /// Each read builds a new empty content here, where Unity keeps one shared instance.
        /// </summary>
        public static GUIContent none => new GUIContent("");

        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }

        public GUIContent() : this("", null, "") { }
        public GUIContent(string text) : this(text, null, "") { }
        public GUIContent(Texture image) : this("", image, "") { }
        public GUIContent(string text, Texture image) : this(text, image, "") { }
        public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }
        public GUIContent(Texture image, string tooltip) : this("", image, tooltip) { }
        public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
        public GUIContent(GUIContent src) : this(src.text, src.image, src.tooltip) { }
    }
}
