// Stand-in for the engine's UnityEngine.TextMesh: 3D text settings (plain data; nothing is drawn); as in the
// engine, adding one adds the MeshRenderer it requires.
namespace UnityEngine
{
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
        public float lineSpacing { get; set; } = 1f;
        public float offsetZ { get; set; }
        public float tabSize { get; set; } = 4f;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public bool richText { get; set; } = true;
        public Color color { get; set; } = Color.white;
    }
}
