/*
 * Redraws the lobby's keyboard and gamepad diagrams with the ghost button, from a JSON manifest.
 * Apply swaps the diagram's current clip for a redrawn copy, which Redrawn builds once per clip
 * name and caches. On first use, Build reads the manifest and pulls each named element's pixels
 * out of the vanilla atlas texture. It runs the element's draw commands through Run and packs the
 * results into one new atlas. Redrawn then maps each vanilla frame to the new atlas by element
 * name. All of this lives in static fields, and every failure is remembered, so nothing is
 * retried.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Compat;
using CrawlFurther.Util;

namespace CrawlFurther.Ghosts {
    // The keyboard and gamepad diagrams redrawn with the ghost button, so the
    // lobby pictures match the binding the player chose.
    public static class ControlDiagrams {
        private const string File = "ControlDiagrams.json";
        /// <summary>
        /// The suffix marks redrawn clips; Apply uses it to tell that a diagram already shows one.
        /// </summary>
        private const string ClipSuffix = "_ModGhost";
        /// <summary>
        /// Largest difference per colour channel at which Near still counts two colours as equal;
        /// alpha is not compared. For example, (100,50,50) matches (103,48,54).
        /// </summary>
        private const int Tolerance = 4;

        /// <summary>
        /// Maps an element name to its index in the new atlas; Build fills it and Redrawn reads it.
        /// </summary>
        private static readonly Dictionary<string, int> s_index = new Dictionary<string, int>();
        /// <summary>
        /// Cache keyed by the vanilla clip name; a null value records a clip that could not be
        /// redrawn.
        /// </summary>
        private static readonly Dictionary<string, exSpriteAnimClip> s_clips =
            new Dictionary<string, exSpriteAnimClip>();
        private static bool s_built;
        private static exAtlas s_atlas;
        /// <summary>
        /// The atlas Build read from, set only after a successful build; Redrawn redraws only clips
        /// whose frames come from it.
        /// </summary>
        private static exAtlas s_vanilla;

        // True when this replaced the picked diagram picture.
        public static bool Apply(exSpriteAnimation diagram, PlayerData pd) {
            try {
                // Bots and missing arguments leave the diagram as it is.
                if (diagram == null || pd == null || pd.IsBot) return false;
                exSpriteAnimState state = diagram.GetCurrentAnimation();
                exSpriteAnimClip clip = state != null ? state.clip : null;
                // No picture or already redrawn.
                if (clip == null || clip.name.EndsWith(ClipSuffix,
                        StringComparison.Ordinal)) return false;
                // Only controllers that GhostControls reports as pictured get the redrawn picture.
                if (!GhostControls.IsPictured((int) pd.ControllerId)) return false;
                exSpriteAnimClip redrawn = Redrawn(clip);
                if (redrawn == null) return false;
                diagram.Play(redrawn);
                return true;
            } catch (Exception e) {
                FurtherCore.Log.LogWarning("Controls picture: " + e.Message);
                return false;
            }
        }

        // The redrawn clip, built once from the manifest; null if it can't be.
        private static exSpriteAnimClip Redrawn(exSpriteAnimClip clip) {
            exSpriteAnimClip done;
            if (s_clips.TryGetValue(clip.name, out done)) return done;
            // The placeholder is stored before any work, so every early return below is cached as
            // a failure.
            s_clips[clip.name] = null;                       // never retry
            if (clip.frameInfos == null || clip.frameInfos.Count == 0) return null;
            exSpriteAnimClip.FrameInfo first = clip.frameInfos[0];
            if (first.atlas == null) return null;
            // Build runs only once, so the atlas of the first clip seen here becomes the only
            // source; clips from another atlas fail the check on the next line.
            Build(first.atlas);
            if (s_atlas == null || first.atlas != s_vanilla) return null;

            List<exSpriteAnimClip.FrameInfo> frames = new List<exSpriteAnimClip.FrameInfo>();
            foreach (exSpriteAnimClip.FrameInfo f in clip.frameInfos) {
                // Every frame must come from the vanilla atlas and name an element the manifest
                // redrew; a single miss fails the whole clip, so a clip is never partly redrawn.
                string name = f.atlas == s_vanilla && f.index >= 0 && f.index < s_vanilla.elements.Length
                    ? s_vanilla.elements[f.index].name : null;
                int index;
                if (name == null || !s_index.TryGetValue(name, out index)) return null;
                // Frame lengths are copied, so the redrawn clip keeps the original timing.
                frames.Add(new exSpriteAnimClip.FrameInfo {
                    atlas = s_atlas, index = index, length = f.length, textureGUID = ""
                });
            }

            // The original clip is copied, never changed; only the copy gets the new name and
            // frames.
            done = UnityEngine.Object.Instantiate(clip);
            done.name = clip.name + ClipSuffix;
            done.frameInfos = frames;
            SpriteSheets.Keep(done);
            s_clips[clip.name] = done;
            return done;
        }

        // Reads the manifest once and draws all frames onto one texture.
        private static void Build(exAtlas vanilla) {
            if (s_built) return;
            // Set before anything can fail, so a missing or bad manifest is never read again.
            s_built = true;
            string path = SpriteSheets.PathOf(File);
            if (!System.IO.File.Exists(path)) {
                FurtherCore.Log.LogWarning("Controls pictures: " + path + " missing");
                return;
            }
            // Expected shape: an "atlas" string that must equal the vanilla atlas name, and a
            // "frames" object mapping element names to lists of commands. A non-string atlas value
            // throws and ends in Apply's catch.
            Dictionary<string, object> doc =
                MiniJson.Parse(System.IO.File.ReadAllText(path)) as Dictionary<string, object>;
            if (doc == null) return;
            object art, frames;
            if (!doc.TryGetValue("atlas", out art) || (string) art != vanilla.name ||
                !doc.TryGetValue("frames", out frames)) return;
            Dictionary<string, object> map = frames as Dictionary<string, object>;
            if (map == null || vanilla.texture == null) return;

            // Pixels are read from a copy of the vanilla texture, and the copy is destroyed right
            // after its size and pixels are taken.
            Texture2D read = SpriteUtil.CopyTexture(vanilla.texture);
            Color32[] source = read.GetPixels32();
            int cw = read.width;
            int ch = read.height;
            UnityEngine.Object.Destroy(read);

            // Vanilla frame pixels first, so commands can copy them.
            List<KeyValuePair<exAtlas.Element, Color32[]>> built =
                new List<KeyValuePair<exAtlas.Element, Color32[]>>();
            foreach (KeyValuePair<string, object> kv in map) {
                int src = Array.FindIndex(vanilla.elements, e => e.name == kv.Key);
                // Rotated elements are skipped, because the copy loop below assumes the element
                // lies upright in the texture.
                if (src < 0 || vanilla.elements[src].rotated) {
                    FurtherCore.Log.LogWarning("Controls pictures: no element " + kv.Key);
                    continue;
                }
                exAtlas.Element el = vanilla.elements[src];
                int ew = el.originalWidth;
                int eh = el.originalHeight;
                Color32[] pixels = new Color32[ew * eh];
                // trimRect places the trimmed drawing inside the full originalWidth by
                // originalHeight frame; coords are normalised, so they are scaled by the texture
                // size.
                int ox = Mathf.RoundToInt(el.trimRect.x);
                int oy = Mathf.RoundToInt(el.trimRect.y);
                int bx = Mathf.RoundToInt(el.coords.x * cw);
                int by = Mathf.RoundToInt(el.coords.y * ch);
                int bw = Mathf.RoundToInt(el.coords.width * cw);
                int bh = Mathf.RoundToInt(el.coords.height * ch);
                for (int y = 0; y < bh; y++)
                    for (int x = 0; x < bw; x++) {
                        int dx = ox + x;
                        int dy = oy + y;
                        if (dx < 0 || dy < 0 || dx >= ew || dy >= eh) continue;
                        // Texture rows count from the bottom, so rows are read from the top of the
                        // element's box downwards, and the buffer is stored top-down. For example,
                        // with by = 10 and bh = 4, buffer row 0 reads texture row 13.
                        pixels[dy * ew + dx] = source[(by + bh - 1 - y) * cw + bx + x];
                    }
                // Commands run in manifest order on this element's buffer, after its vanilla
                // pixels are in place, so later commands see earlier results.
                List<object> list = kv.Value as List<object>;
                if (list != null)
                    foreach (object o in list)
                        Run(o as Dictionary<string, object>, pixels, ew, eh, ox, oy);
                built.Add(new KeyValuePair<exAtlas.Element, Color32[]>(el, pixels));
            }
            // If no element could be built, s_atlas stays null and every clip fails in Redrawn.
            if (built.Count == 0) return;

            // Frames side by side, each kept cropped around its drawing.
            int totalW = 0;
            int maxH = 0;
            foreach (KeyValuePair<exAtlas.Element, Color32[]> kv in built) {
                // Frames sit side by side at full size with a one pixel gap. For example, widths
                // 40 and 30 give totalW = 72.
                totalW += kv.Key.originalWidth + 1;
                maxH = Math.Max(maxH, kv.Key.originalHeight);
            }
            Color32[] sheet = new Color32[totalW * maxH];
            exAtlas.Element[] elements = new exAtlas.Element[built.Count];
            int x0 = 0;
            for (int i = 0; i < built.Count; i++) {
                exAtlas.Element el = built[i].Key;
                Color32[] pixels = built[i].Value;
                int ew = el.originalWidth;
                int eh = el.originalHeight;
                // Tracks the bounding box of the non-transparent pixels, in top-down frame
                // coordinates.
                int minX = ew, minY = eh, maxX = -1, maxY = -1;
                for (int y = 0; y < eh; y++)
                    for (int x = 0; x < ew; x++) {
                        Color32 p = pixels[y * ew + x];
                        if (p.a == 0) continue;
                        // Buffer row y goes to sheet row maxH-1-y, turning the top-down buffer
                        // back into bottom-up texture rows, so shorter frames sit at the top of
                        // the sheet.
                        sheet[(maxH - 1 - y) * totalW + x0 + x] = p;
                        if (x < minX) minX = x;
                        if (x > maxX) maxX = x;
                        if (y < minY) minY = y;
                        if (y > maxY) maxY = y;
                    }
                if (maxX < 0) {             // an empty frame still has a box
                    minX = minY = 0;
                    maxX = maxY = 0;
                }
                int w = maxX - minX + 1;
                int h = maxY - minY + 1;
                // Example: with maxH = 50, minY = 10 and maxY = 39, h is 30, the V origin is
                // (50-1-39)/50 = 0.2 and the V height is 0.6.
                elements[i] = new exAtlas.Element {
                    name = el.name,
                    originalWidth = ew,
                    originalHeight = eh,
                    rotated = false,
                    trimRect = new Rect(minX, minY, w, h),
                    // V flips because unity height is measured from the bottom.
                    coords = new Rect((float) (x0 + minX) / totalW,
                        (float) (maxH - 1 - maxY) / maxH,
                        (float) w / totalW, (float) h / maxH)
                };
                s_index[el.name] = i;
                // The next frame starts after this frame's full width plus the gap, not after its
                // cropped width.
                x0 += ew + 1;
            }

            Texture2D atlas = new Texture2D(totalW, maxH, TextureFormat.ARGB32, false);
            // Point filtering keeps the pixel art unblended, and clamping stops sampling from
            // wrapping across the texture edge.
            atlas.filterMode = FilterMode.Point;
            atlas.wrapMode = TextureWrapMode.Clamp;
            atlas.name = OnlineNames.ComposedTexture("ControlDiagrams", "1.4.6");
            atlas.SetPixels32(sheet);
            atlas.Apply(false);
            // The new atlas reuses the vanilla material; s_vanilla is set only after it exists,
            // which marks the build as successful.
            s_atlas = SpriteUtil.MakeAtlas(OnlineNames.Atlas("ControlDiagrams"), atlas, elements, vanilla.material);
            s_vanilla = vanilla;
            FurtherCore.Log.LogInfo("Controls pictures: " + built.Count + " redrawn with the ghost button");
        }

        private static void Run(Dictionary<string, object> st, Color32[] cv, int cw, int ch,
                int ox, int oy) {
            if (st == null) return;
            string op = Str(st, "op");
            // Command coordinates are relative to the element's trim origin (ox, oy) and are
            // checked against the full frame, whose width and height arrive as cw and ch.
            Func<int, int, bool> inFrame = (x, y) =>
                x + ox >= 0 && y + oy >= 0 && x + ox < cw && y + oy < ch;
            Func<int, int, int> idx = (x, y) => (y + oy) * cw + x + ox;
            // copy takes src [x, y, w, h] and dst [x, y]. recolor and clear take rect [x, y, w,
            // h]. Malformed arrays make the command do nothing.
            if (op == "copy" || op == "recolor" || op == "clear") {
                int[] src = Ints(st, "src");
                int[] dst = Ints(st, "dst");
                if (op == "copy") {
                    if (src == null || dst == null || src.Length < 4 || dst.Length < 2) return;
                    // The source is read into a buffer before anything is written, so overlapping
                    // source and target areas copy correctly.
                    Color32[] picked = new Color32[src[2] * src[3]];
                    bool[] have = new bool[src[2] * src[3]];
                    for (int y = 0; y < src[3]; y++)
                        for (int x = 0; x < src[2]; x++) {
                            if (!inFrame(src[0] + x, src[1] + y)) continue;
                            picked[y * src[2] + x] = cv[idx(src[0] + x, src[1] + y)];
                            have[y * src[2] + x] = true;
                        }
                    // With "move" set, the source area is cleared to transparent before the copy
                    // is drawn, so target pixels overwrite the cleared ones where the two overlap.
                    if (Bool(st, "move"))
                        for (int y = 0; y < src[3]; y++)
                            for (int x = 0; x < src[2]; x++)
                                if (have[y * src[2] + x])
                                    cv[idx(src[0] + x, src[1] + y)] = new Color32(0, 0, 0, 0);
                    List<KeyValuePair<Color32, Color32>> map = Map(st, "map");
                    for (int y = 0; y < src[3]; y++)
                        for (int x = 0; x < src[2]; x++) {
                            Color32 p = picked[y * src[2] + x];
                            // Transparent source pixels are not drawn, so a copy never erases what
                            // is already at the target.
                            if (!have[y * src[2] + x] || p.a == 0) continue;
                            if (!inFrame(dst[0] + x, dst[1] + y)) continue;
                            cv[idx(dst[0] + x, dst[1] + y)] = Swap(p, map);
                        }
                    return;
                }
                int[] rect = Ints(st, "rect");
                if (rect == null || rect.Length < 4) return;
                List<KeyValuePair<Color32, Color32>> recolor = op == "recolor" ? Map(st, "map") : null;
                // Transparent pixels are left alone. With no colours listed, clear erases every
                // opaque pixel in the rect; otherwise it erases only pixels near a listed colour.
                List<Color32> colors = op == "clear" ? Colors(st, "colors") : null;
                for (int y = 0; y < rect[3]; y++)
                    for (int x = 0; x < rect[2]; x++) {
                        if (!inFrame(rect[0] + x, rect[1] + y)) continue;
                        int k = idx(rect[0] + x, rect[1] + y);
                        Color32 p = cv[k];
                        if (p.a == 0) continue;
                        if (op == "recolor") cv[k] = Swap(p, recolor);
                        else if (colors == null || colors.Count == 0 ||
                                colors.Exists(c => Near(p, c))) cv[k] = new Color32(0, 0, 0, 0);
                    }
            } else if (op == "pixels") {
                // Sets each listed point to one colour; with no colour given it is opaque magenta,
                // and points outside the frame or shorter than two numbers are skipped.
                Color32 mark = ColorOf(st, "color");
                object pts;
                if (!st.TryGetValue("pts", out pts)) return;
                List<object> list = pts as List<object>;
                if (list == null) return;
                foreach (object o in list) {
                    List<object> xy = o as List<object>;
                    if (xy == null || xy.Count < 2) continue;
                    int x = Convert.ToInt32(xy[0]);
                    int y = Convert.ToInt32(xy[1]);
                    if (!inFrame(x, y)) continue;
                    cv[idx(x, y)] = mark;
                }
            }
        }

        private static bool Near(Color32 a, Color32 b) {
            return Math.Abs(a.r - b.r) <= Tolerance && Math.Abs(a.g - b.g) <= Tolerance &&
                Math.Abs(a.b - b.b) <= Tolerance;
        }

        /// <summary>
        /// The first map entry within tolerance wins; the new RGB values are used, but the pixel
        /// keeps its own alpha.
        /// </summary>
        private static Color32 Swap(Color32 p, List<KeyValuePair<Color32, Color32>> map) {
            if (map != null)
                foreach (KeyValuePair<Color32, Color32> kv in map)
                    if (Near(p, kv.Key)) return new Color32(kv.Value.r, kv.Value.g, kv.Value.b, p.a);
            return p;
        }

        private static string Str(Dictionary<string, object> d, string k) {
            object o;
            return d.TryGetValue(k, out o) ? o as string : null;
        }

        private static bool Bool(Dictionary<string, object> d, string k) {
            object o;
            // Only a real boolean true counts; a string or a number reads as false.
            return d.TryGetValue(k, out o) && o is bool && (bool) o;
        }

        private static int[] Ints(Dictionary<string, object> d, string k) {
            object o;
            if (!d.TryGetValue(k, out o)) return null;
            List<object> list = o as List<object>;
            if (list == null) return null;
            int[] r = new int[list.Count];
            // A value that cannot be converted to an int throws, which ends in Apply's catch.
            for (int i = 0; i < list.Count; i++) r[i] = Convert.ToInt32(list[i]);
            return r;
        }

        private static Color32 ToColor(object o) {
            List<object> c = o as List<object>;
            // Colours need at least three components; alpha is always opaque, and anything shorter
            // becomes opaque magenta.
            if (c == null || c.Count < 3) return new Color32(255, 0, 255, 255);
            return new Color32((byte) Convert.ToInt32(c[0]), (byte) Convert.ToInt32(c[1]),
                (byte) Convert.ToInt32(c[2]), 255);
        }

        private static Color32 ColorOf(Dictionary<string, object> d, string k) {
            object o;
            return d.TryGetValue(k, out o) ? ToColor(o) : new Color32(255, 0, 255, 255);
        }

        private static List<Color32> Colors(Dictionary<string, object> d, string k) {
            object o;
            List<Color32> r = new List<Color32>();
            // A missing or non-list value gives an empty list, which makes clear erase every
            // opaque pixel.
            if (!d.TryGetValue(k, out o) || !(o is List<object>)) return r;
            foreach (object c in (List<object>) o) r.Add(ToColor(c));
            return r;
        }

        private static List<KeyValuePair<Color32, Color32>> Map(Dictionary<string, object> d, string k) {
            object o;
            // A missing map gives null, which makes Swap return every pixel unchanged.
            if (!d.TryGetValue(k, out o) || !(o is List<object>)) return null;
            List<KeyValuePair<Color32, Color32>> r = new List<KeyValuePair<Color32, Color32>>();
            foreach (object e in (List<object>) o) {
                List<object> pair = e as List<object>;
                if (pair != null && pair.Count >= 2)
                    r.Add(new KeyValuePair<Color32, Color32>(ToColor(pair[0]), ToColor(pair[1])));
            }
            return r;
        }
    }
}
