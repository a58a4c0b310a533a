// Stand-in for the engine's UnityEngine.Graphics: only Blit, which copies a texture's pixels into a render target
// (nearest sample when the sizes differ).
namespace UnityEngine
{
    public class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null) return;
            int w = dest.width, h = dest.height, sw = source.width, sh = source.height;
            if (sw == 0 || sh == 0) return;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    dest.m_pixels[y * w + x] = source.m_pixels[(y * sh / h) * sw + x * sw / w];
        }
    }
}
