// Stand-in for the engine's UnityEngine.Texture2D: a readable pixel picture (row 0 at the bottom) that really
// decodes PNG (LoadImage: 8/16-bit grey, grey+alpha, RGB, RGBA and 1-8 bit palette, all five row filters; not
// interlaced) and encodes PNG (EncodeToPNG: 8-bit RGBA, filter 0). Deflate comes from System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private static Texture2D s_white;
        private static Texture2D s_black;

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; } = 1;
        public bool isReadable { get; private set; } = true;
        public bool alphaIsTransparency { get; set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        /// <summary>
        /// The mipChain and linear arguments are ignored, so mipmapCount stays 1, whereas Unity
        /// builds a mip chain when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Resize(width, height);
            format = textureFormat;
        }

        public static Texture2D whiteTexture => s_white ?? (s_white = Filled("UnityWhite", new Color32(255, 255, 255, 255)));
        public static Texture2D blackTexture => s_black ?? (s_black = Filled("UnityBlack", new Color32(0, 0, 0, 255)));

        static Texture2D Filled(string name, Color32 c)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
            for (int i = 0; i < t.m_pixels.Length; i++) t.m_pixels[i] = c;
            return t;
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, m_width - 1);
                y = Mathf.Clamp(y, 0, m_height - 1);
            }
            else
            {
                x = ((x % m_width) + m_width) % m_width;
                y = ((y % m_height) + m_height) % m_height;
            }
            return y * m_width + x;
        }

        public Color GetPixel(int x, int y) { return m_width == 0 || m_height == 0 ? new Color() : (Color)m_pixels[Index(x, y)]; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_width && y < m_height) m_pixels[y * m_width + x] = color;
        }

        public Color[] GetPixels() { return GetPixels(0, 0, m_width, m_height); }
        /// <summary>
        /// The miplevel argument is ignored, because the stub keeps only the full-size image; Unity
        /// reads the given mip level.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return GetPixels(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) { return GetPixels(x, y, blockWidth, blockHeight); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Check(x, y, blockWidth, blockHeight);
            var res = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    res[j * blockWidth + i] = m_pixels[(y + j) * m_width + x + i];
            return res;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_width, m_height, colors); }
        /// <summary>
        /// As with GetPixels, miplevel is ignored here and the full-size image is written.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) { SetPixels(x, y, blockWidth, blockHeight, colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            Check(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_pixels[(y + j) * m_width + x + i] = colors[j * blockWidth + i];
        }

        public Color32[] GetPixels32() { return (Color32[])m_pixels.Clone(); }
        public Color32[] GetPixels32(int miplevel) { return GetPixels32(); }

        public void SetPixels32(Color32[] colors) { SetPixels32(0, 0, m_width, m_height, colors); }
        public void SetPixels32(Color32[] colors, int miplevel) { SetPixels32(colors); }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            Check(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, m_pixels, (y + j) * m_width + x, blockWidth);
        }

        void Check(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_width || y + h > m_height)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + w + " > " + m_width + " or " + y + " + " + h + " > " + m_height + ")");
        }

        /// <summary>
        /// Apply does nothing here, since pixel writes land directly in the array; in Unity it
        /// uploads the changes to the GPU and, if asked, rebuilds mipmaps.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// makeNoLongerReadable only clears isReadable. Unity frees the CPU copy and then throws on
        /// pixel reads, pixel writes and EncodeToPNG, but this stub goes on serving them.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }

        public bool Resize(int width, int height) { base.Resize(width, height); return true; }

        /// <summary>
        /// The hasMipMap argument is ignored.
        /// </summary>
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.format = format;
            return Resize(width, height);
        }

        // Reads a block of the active render target into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        /// <summary>
        /// With no active render texture this stub copies nothing, whereas Unity reads from the
        /// screen. Pixels outside either texture are skipped silently, and recalculateMipMaps is
        /// ignored.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture src = RenderTexture.active;
            if (src == null) return;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int x = sx + i, y = sy + j, dx = destX + i, dy = destY + j;
                    if (x < 0 || y < 0 || x >= src.width || y >= src.height || dx < 0 || dy < 0 || dx >= m_width || dy >= m_height) continue;
                    m_pixels[dy * m_width + dx] = src.m_pixels[y * src.width + x];
                }
        }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        /// <summary>
        /// Only PNG is decoded here, while Unity's LoadImage also reads JPG.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            Color32[] px;
            int w, h;
            if (!Png.Decode(data, out w, out h, out px)) return false;
            base.Resize(w, h);
            m_pixels = px;
            format = TextureFormat.RGBA32;
            if (markNonReadable) isReadable = false;
            return true;
        }

        public byte[] EncodeToPNG() { return Png.Encode(m_width, m_height, m_pixels); }

        // The PNG codec.
        private static class Png
        {
            static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            static uint[] s_crcTable;

            public static bool Decode(byte[] data, out int w, out int h, out Color32[] px)
            {
                w = h = 0; px = null;
                if (data == null || data.Length < 8) return false;
                for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
                int depth = 0, type = 0, interlace = 0;
                byte[] palette = null, trns = null;
                var idat = new MemoryStream();
                int p = 8;
                while (p + 8 <= data.Length)
                {
                    int len = (int)ReadU32(data, p);
                    string kind = Encoding.ASCII.GetString(data, p + 4, 4);
                    int body = p + 8;
                    if (len < 0 || body + len > data.Length) return false;
                    if (kind == "IHDR")
                    {
                        w = (int)ReadU32(data, body); h = (int)ReadU32(data, body + 4);
                        depth = data[body + 8]; type = data[body + 9]; interlace = data[body + 12];
                    }
                    else if (kind == "PLTE") { palette = new byte[len]; Array.Copy(data, body, palette, 0, len); }
                    else if (kind == "tRNS") { trns = new byte[len]; Array.Copy(data, body, trns, 0, len); }
                    else if (kind == "IDAT") idat.Write(data, body, len);
                    else if (kind == "IEND") break;
                    p = body + len + 4;
                }
                if (w <= 0 || h <= 0 || interlace != 0) return false;
                int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : type == 6 ? 4 : 0;
                if (channels == 0 || (type == 3 && palette == null)) return false;
                if (depth != 1 && depth != 2 && depth != 4 && depth != 8 && depth != 16) return false;
                int bitsPerPixel = channels * depth;
                int stride = (w * bitsPerPixel + 7) / 8;
                int bpp = Math.Max(1, bitsPerPixel / 8);

                byte[] raw;
                try
                {
                    idat.Position = 0;
                    using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                    using (var o = new MemoryStream())
                    {
                        z.CopyTo(o);
                        raw = o.ToArray();
                    }
                }
                catch (InvalidDataException) { return false; }
                if (raw.Length < (stride + 1) * h) return false;

                var prev = new byte[stride];
                var cur = new byte[stride];
                px = new Color32[w * h];
                for (int y = 0; y < h; y++)
                {
                    int f = raw[y * (stride + 1)];
                    Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                    Unfilter(f, cur, prev, bpp);
                    int row = (h - 1 - y) * w;
                    for (int x = 0; x < w; x++) px[row + x] = Pixel(cur, x, type, depth, channels, palette, trns);
                    var t = prev; prev = cur; cur = t;
                }
                return true;
            }

            static void Unfilter(int f, byte[] cur, byte[] prev, int bpp)
            {
                for (int i = 0; i < cur.Length; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    switch (f)
                    {
                        case 1: cur[i] = (byte)(cur[i] + a); break;
                        case 2: cur[i] = (byte)(cur[i] + b); break;
                        case 3: cur[i] = (byte)(cur[i] + ((a + b) >> 1)); break;
                        case 4:
                            int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                            cur[i] = (byte)(cur[i] + (pa <= pb && pa <= pc ? a : pb <= pc ? b : c));
                            break;
                    }
                }
            }

            // Sample n of a row (8 or 16-bit samples give their high byte; smaller ones are scaled to 0..255).
            static int Sample(byte[] row, int n, int depth, bool scale)
            {
                if (depth == 8) return row[n];
                if (depth == 16) return row[n * 2];
                int perByte = 8 / depth, shift = 8 - depth * (n % perByte + 1);
                int v = (row[n / perByte] >> shift) & ((1 << depth) - 1);
                return scale ? v * 255 / ((1 << depth) - 1) : v;
            }

            static Color32 Pixel(byte[] row, int x, int type, int depth, int channels, byte[] palette, byte[] trns)
            {
                int n = x * channels;
                switch (type)
                {
                    case 0:
                    {
                        int g = Sample(row, n, depth, true);
                        byte a = 255;
                        if (trns != null && trns.Length >= 2 && Sample(row, n, depth, false) == (depth == 16 ? trns[0] : (trns[0] << 8 | trns[1]))) a = 0;
                        return new Color32((byte)g, (byte)g, (byte)g, a);
                    }
                    case 2:
                        return new Color32((byte)Sample(row, n, depth, true), (byte)Sample(row, n + 1, depth, true), (byte)Sample(row, n + 2, depth, true), 255);
                    case 3:
                    {
                        int i = Sample(row, n, depth, false);
                        if (i * 3 + 2 >= palette.Length) return new Color32(0, 0, 0, 255);
                        byte a = trns != null && i < trns.Length ? trns[i] : (byte)255;
                        return new Color32(palette[i * 3], palette[i * 3 + 1], palette[i * 3 + 2], a);
                    }
                    case 4:
                    {
                        byte g = (byte)Sample(row, n, depth, true);
                        return new Color32(g, g, g, (byte)Sample(row, n + 1, depth, true));
                    }
                    default:
                        return new Color32((byte)Sample(row, n, depth, true), (byte)Sample(row, n + 1, depth, true), (byte)Sample(row, n + 2, depth, true), (byte)Sample(row, n + 3, depth, true));
                }
            }

            public static byte[] Encode(int w, int h, Color32[] px)
            {
                var raw = new byte[(w * 4 + 1) * h];
                for (int y = 0; y < h; y++)
                {
                    int o = y * (w * 4 + 1) + 1, row = (h - 1 - y) * w;
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = px[row + x];
                        raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
                    }
                }
                byte[] packed;
                using (var ms = new MemoryStream())
                {
                    using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                    packed = ms.ToArray();
                }
                var outp = new MemoryStream();
                outp.Write(Signature, 0, 8);
                var ihdr = new byte[13];
                WriteU32(ihdr, 0, (uint)w); WriteU32(ihdr, 4, (uint)h);
                ihdr[8] = 8; ihdr[9] = 6;
                Chunk(outp, "IHDR", ihdr);
                Chunk(outp, "IDAT", packed);
                Chunk(outp, "IEND", new byte[0]);
                return outp.ToArray();
            }

            static void Chunk(Stream s, string kind, byte[] body)
            {
                var head = new byte[8];
                WriteU32(head, 0, (uint)body.Length);
                Encoding.ASCII.GetBytes(kind, 0, 4, head, 4);
                s.Write(head, 0, 8);
                s.Write(body, 0, body.Length);
                uint crc = Crc(0xFFFFFFFFu, head, 4, 4);
                crc = Crc(crc, body, 0, body.Length) ^ 0xFFFFFFFFu;
                var tail = new byte[4];
                WriteU32(tail, 0, crc);
                s.Write(tail, 0, 4);
            }

            static uint Crc(uint crc, byte[] buf, int off, int len)
            {
                if (s_crcTable == null)
                {
                    var t = new uint[256];
                    for (uint n = 0; n < 256; n++)
                    {
                        uint c = n;
                        for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                        t[n] = c;
                    }
                    s_crcTable = t;
                }
                for (int i = off; i < off + len; i++) crc = s_crcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
                return crc;
            }

            static uint ReadU32(byte[] b, int o) { return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]); }

            static void WriteU32(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        }
    }
}
