// Stand-in for the engine's UnityEngine.CharacterInfo: one glyph's metrics in a font.
namespace UnityEngine
{
    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        public int advance;
        public int glyphWidth;
        public int glyphHeight;
        public int bearing;
        public int minY;
        public int maxY;
    }
}
