// Stand-in for the engine's UnityEngine.Texture: a picture's size, sampling settings and (here) its pixels,
// row 0 at the bottom as the engine keeps them.
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_width;
        internal int m_height;
        internal Color32[] m_pixels = new Color32[0];

        public virtual int width => m_width;
        public virtual int height => m_height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }

        internal void Resize(int w, int h)
        {
            m_width = w;
            m_height = h;
            m_pixels = new Color32[w * h];
        }
    }
}
