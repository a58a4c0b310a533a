using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Art
{
    /// <summary>
    /// Writes the game's live ex2D resources out as plain files.
    ///
    /// Per atlas: &lt;Name&gt;.png and &lt;Name&gt;.json. When the elements fit one grid the
    /// PNG holds them as cells and the JSON carries the cell size, the column count, the
    /// element sizes and the animations of the clips that use the atlas. Otherwise the
    /// atlas texture is written as it is, with an explicit element list.
    /// Per clip: &lt;Name&gt;.json with its frames and events.
    /// </summary>
    public static class Ex2DExport
    {
        /// <summary>
        /// Exports every loaded ex2D atlas and clip under &lt;dir&gt;/atlases and &lt;dir&gt;/clips,
        /// plus an index.txt describing the atlases.
        /// Returns the number of files written.
        /// </summary>
        public static int All(string dir)
        {
            int n = 0;
            var byAtlas = ClipsByAtlas();
            var index = new StringBuilder();
            index.AppendLine("ex2D export " + DateTime.Now);
            string atlasDir = Path.Combine(dir, "atlases");
            foreach (exAtlas atlas in Resources.FindObjectsOfTypeAll<exAtlas>())
            {
                index.AppendLine(Describe(atlas));
                try { if (Atlas(atlas, atlasDir, byAtlas) != null) n += 2; }
                catch (Exception e) { FurtherCore.Log.LogWarning("Export of atlas " + atlas.name + " failed: " + e.Message); }
            }
            string clipDir = Path.Combine(dir, "clips");
            // a clip name is written once
            var written = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (exSpriteAnimClip clip in Resources.FindObjectsOfTypeAll<exSpriteAnimClip>())
            {
                if (!written.Add(clip.name)) continue;
                try { Clip(clip, clipDir); n++; }
                catch (Exception e) { FurtherCore.Log.LogWarning("Export of clip " + clip.name + " failed: " + e.Message); }
            }
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "index.txt"), index.ToString());
            FurtherCore.Log.LogInfo("ex2D export: " + n + " files in " + dir);
            return n + 1;
        }

        private static string Describe(exAtlas a)
        {
            Material m = a.material;
            Texture2D t = a.texture;
            bool readable = false;
            try { if (t != null) { t.GetPixel(0, 0); readable = true; } } catch { }
            StringBuilder sb = new StringBuilder(string.Format(
                "{0}  elements {1}, texture {2} {3}x{4} {5}{6}, material {7}, shader {8}",
                a.name, a.elements == null ? 0 : a.elements.Length,
                t != null ? t.name : "none",
                t != null ? t.width : 0, t != null ? t.height : 0,
                t != null ? t.format.ToString() : "", readable ? " (readable)" : "",
                m != null ? m.name : "none", m != null && m.shader != null ? m.shader.name : "none"));
            if (m != null)
                foreach (string prop in new[] { "_MainTex", "_ColorRamp", "_Color" })
                    if (m.HasProperty(prop)) sb.Append(", has " + prop);
            return sb.ToString();
        }

        // Clips grouped by the atlas their frames use, so an atlas file can carry the
        // animations that reference it.
        private static Dictionary<exAtlas, List<exSpriteAnimClip>> ClipsByAtlas()
        {
            var map = new Dictionary<exAtlas, List<exSpriteAnimClip>>();
            foreach (exSpriteAnimClip clip in Resources.FindObjectsOfTypeAll<exSpriteAnimClip>())
            {
                if (clip.frameInfos == null || clip.frameInfos.Count == 0) continue;
                // file a clip under its first frame's atlas and skip clips that use
                // more than one
                exAtlas first = clip.frameInfos[0].atlas;
                if (first == null) continue;
                bool mixed = false;
                foreach (exSpriteAnimClip.FrameInfo f in clip.frameInfos)
                    if (f.atlas != first) { mixed = true; break; }
                if (mixed) continue;
                List<exSpriteAnimClip> list;
                if (!map.TryGetValue(first, out list)) map[first] = list = new List<exSpriteAnimClip>();
                list.Add(clip);
            }
            return map;
        }

        /// <summary>Exports one atlas: PNG + JSON. Returns the PNG path.</summary>
        /// <remarks>
        /// When the element grid fits the maximum texture size, elements are laid out as
        /// cells and the JSON carries the cell size, columns and animations. Otherwise the
        /// atlas texture is written unchanged with packed:true and an element list of rects.
        /// </remarks>
        public static string Atlas(exAtlas atlas, string dir) { return Atlas(atlas, dir, ClipsByAtlas()); }

        private static string Atlas(exAtlas atlas, string dir, Dictionary<exAtlas, List<exSpriteAnimClip>> byAtlas)
        {
            exAtlas.Element[] els = atlas.elements;
            if (atlas.texture == null || els == null || els.Length == 0) return null;
            Directory.CreateDirectory(dir);
            string fileName = FileName(atlas.name);

            Texture2D src = SpriteUtil.CopyTexture(atlas.texture);
            try
            {
                // Cell size: the largest original element, so every element fits without
                // downscaling.
                int cellW = 1, cellH = 1;
                foreach (exAtlas.Element e in els) { cellW = Mathf.Max(cellW, e.originalWidth); cellH = Mathf.Max(cellH, e.originalHeight); }

                int maxSize = Mathf.Min(UnityEngine.SystemInfo.maxTextureSize, 8192);
                // square-ish grid
                int gridCols = Mathf.Clamp(Mathf.CeilToInt(Mathf.Sqrt(els.Length * (float)cellH / cellW)), 1, Mathf.Max(1, maxSize / cellW));
                int rows = (els.Length + gridCols - 1) / gridCols;

                var json = new Dictionary<string, object>();
                json["source"] = atlas.name;

                if (gridCols * cellW > maxSize || rows * cellH > maxSize)
                {
                    // Too many elements for one grid - write the atlas as it is with an
                    // explicit element list.
                    json["packed"] = true;
                    json["elements"] = PackedElements(atlas, src);
                    byte[] png = src.EncodeToPNG();
                    File.WriteAllBytes(Path.Combine(dir, fileName + ".png"), png);
                    File.WriteAllText(Path.Combine(dir, fileName + ".json"), MiniJson.Write(json, true));
                    return Path.Combine(dir, fileName + ".png");
                }

                json["cellW"] = cellW;
                json["cellH"] = cellH;
                json["cols"] = gridCols;
                json["anims"] = Anims(atlas, byAtlas);
                List<object> elJson = new List<object>();
                foreach (exAtlas.Element e in els)
                    elJson.Add(new Dictionary<string, object> { { "name", e.name }, { "w", e.originalWidth }, { "h", e.originalHeight } });
                json["elements"] = elJson;
                byte[] grid = Grid(src, els, cellW, cellH, gridCols, rows);
                File.WriteAllBytes(Path.Combine(dir, fileName + ".png"), grid);
                File.WriteAllText(Path.Combine(dir, fileName + ".json"), MiniJson.Write(json, true));
                return Path.Combine(dir, fileName + ".png");
            }
            finally { UnityEngine.Object.Destroy(src); }
        }

        // ---- helpers used by Atlas -------------------------------------------------

        // Copies each element into its own cell, cell 0 at the top-left of the image,
        // undoing the rotation of rotated elements. Pixels outside the cell are dropped.

        private static byte[] Grid(Texture2D src, exAtlas.Element[] els, int cellW, int cellH, int cols, int rows)
        {
            int w = src.width, h = src.height;
            Color32[] sp = src.GetPixels32();
            int gw = cols * cellW, gh = rows * cellH;
            Color32[] dp = new Color32[gw * gh]; // default clear, zero alpha
            for (int idx = 0; idx < els.Length; idx++)
            {
                exAtlas.Element el = els[idx];
                int sx = Mathf.RoundToInt(el.coords.x * w), sy = Mathf.RoundToInt(el.coords.y * h);
                int sw = Mathf.RoundToInt(el.coords.width * w), sh = Mathf.RoundToInt(el.coords.height * h);
                int tw = el.rotated ? sh : sw, th = el.rotated ? sw : sh; // trimmed size after rotation
                // centre the untrimmed frame horizontally, align it to the cell's far edge
                // vertically, then offset it by the trim
                int ox = (idx % cols) * cellW + (cellW - el.originalWidth) / 2 + Mathf.RoundToInt(el.trimRect.x);
                int oy = (idx / cols) * cellH + (cellH - el.originalHeight) + Mathf.RoundToInt(el.trimRect.y);
                int cx0 = (idx % cols) * cellW, cy0 = (idx / cols) * cellH;
                for (int ty = 0; ty < th; ty++)
                    for (int tx = 0; tx < tw; tx++)
                    {
                        // a rotated element samples with x and y swapped
                        int ax = el.rotated ? th - 1 - ty : tx, ay = el.rotated ? tx : ty;
                        int srcX = sx + ax, srcY = sy + sh - 1 - ay;
                        if (srcX < 0 || srcX >= w || srcY < 0 || srcY >= h) continue;
                        int dx = ox + tx, dyFlip = oy + ty;
                        if (dx < cx0 || dx >= cx0 + cellW || dyFlip < cy0 || dyFlip >= cy0 + cellH) continue; // outside the cell, skip
                        int dy = gh - 1 - dyFlip;
                        dp[dy * gw + dx] = sp[srcY * w + srcX];
                    }
            }
            Texture2D canvas = new Texture2D(gw, gh, TextureFormat.ARGB32, false);
            try { canvas.SetPixels32(dp); canvas.Apply(false); return canvas.EncodeToPNG(); }
            finally { UnityEngine.Object.Destroy(canvas); }
        }

        // One entry per element for packed sheets, each with its pixel rect in the texture.
        private static List<object> PackedElements(exAtlas atlas, Texture2D src)
        {
            List<object> list = new List<object>();
            foreach (exAtlas.Element el in atlas.elements)
            {
                int w = Mathf.RoundToInt(el.coords.width * src.width);
                int h = Mathf.RoundToInt(el.coords.height * src.height);
                list.Add(new Dictionary<string, object>
                {
                    { "name", el.name },
                    { "x", Mathf.RoundToInt(el.coords.x * src.width) },
                    { "y", src.height - Mathf.RoundToInt(el.coords.y * src.height) - h }, // top-left origin
                    { "w", w }, { "h", h }, { "rotated", el.rotated },
                    { "trimX", el.trimRect.x }, { "trimY", el.trimRect.y },
                    { "originalW", el.originalWidth }, { "originalH", el.originalHeight },
                });
            }
            return list;
        }

        // The sheet's animations, reconstructed from the clips that index into it:
        // each clip's name, frame indices and frame durations, in clip order.
        private static List<object> Anims(exAtlas atlas, Dictionary<exAtlas, List<exSpriteAnimClip>> byAtlas)
        {
            List<object> anims = new List<object>();
            List<exSpriteAnimClip> clips;
            if (!byAtlas.TryGetValue(atlas, out clips)) return anims;
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (exSpriteAnimClip c in clips)
            {
                if (!seen.Add(c.name)) continue;
                List<object> frames = new List<object>(), durs = new List<object>();
                foreach (exSpriteAnimClip.FrameInfo f in c.frameInfos) { frames.Add(f.index); durs.Add(f.length); }
                anims.Add(new Dictionary<string, object> { { "name", c.name }, { "frames", frames }, { "durations", durs } });
            }
            return anims;
        }

        /// <summary>Exports one clip: its frame list and events as JSON. Returns the file path.</summary>
        public static string Clip(exSpriteAnimClip clip, string dir)
        {
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, FileName(clip.name) + ".json");
            File.WriteAllText(path, MiniJson.Write(ClipJson(clip), true));
            return path;
        }

        private static Dictionary<string, object> ClipJson(exSpriteAnimClip c)
        {
            List<object> frames = new List<object>();
            List<float> starts = new List<float>();
            float t = 0f;
            foreach (exSpriteAnimClip.FrameInfo f in c.frameInfos)
            {
                frames.Add(new Dictionary<string, object>
                {
                    { "atlas", f.atlas != null ? f.atlas.name : null },
                    { "index", f.index },
                    { "length", f.length },
                });
                starts.Add(t);
                t += f.length;
            }
            // each event also records the index of the frame its time falls in
            List<object> events = new List<object>();
            if (c.eventInfos != null)
                foreach (exSpriteAnimClip.EventInfo ev in c.eventInfos)
                {
                    int fi = 0;
                    while (fi + 1 < starts.Count && starts[fi + 1] <= ev.time + 0.0001f) fi++;
                    Dictionary<string, object> ej = new Dictionary<string, object>
                    {
                        { "time", ev.time }, { "frame", fi }, { "method", ev.methodName }, { "paramType", ev.paramType },
                    };
                    switch (ev.paramType)
                    {
                        case exSpriteAnimClip.EventInfo.ParamType.Int: ej["param"] = ev.intParam; break;
                        case exSpriteAnimClip.EventInfo.ParamType.Float: ej["param"] = ev.floatParam; break;
                        case exSpriteAnimClip.EventInfo.ParamType.String: ej["param"] = ev.stringParam; break;
                        case exSpriteAnimClip.EventInfo.ParamType.Bool: ej["param"] = ev.boolParam; break;
                        case exSpriteAnimClip.EventInfo.ParamType.Object: ej["param"] = ev.objectParam != null ? ev.objectParam.name : null; break;
                    }
                    events.Add(ej);
                }
            return new Dictionary<string, object>
            {
                { "name", c.name }, { "wrapMode", c.wrapMode }, { "speed", c.speed }, { "length", c.length },
                { "frames", frames }, { "events", events },
            };
        }

        private static string FileName(string name)
        {
            StringBuilder sb = new StringBuilder(string.IsNullOrEmpty(name) ? "unnamed" : name);
            foreach (char bad in Path.GetInvalidFileNameChars()) sb.Replace(bad, '_');
            return sb.ToString();
        }
    }
}
