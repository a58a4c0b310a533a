/*
 * Turns a JSON sidecar into a SheetManifest: grid cell size, column count and an array of
 * SheetAnim records, each with a name, grid-cell frame indices and optional per-frame durations,
 * which SpriteSheet indexes by name for ClipBuilder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Art
{
    /// <summary>
    /// Named animations over a grid spritesheet, read from a JSON sidecar:
    ///
    ///   "cellW": .., "cellH": .., "cols": ..,
    ///   "anims": [ { "name": "walk", "frames": [0,1,2,3], "durations": [0.13,...] }, ... ]
    ///
    /// Frame indices are grid cells. Durations are optional.
    /// </summary>
    public class SheetManifest
    {
        public int cellW, cellH, cols;
        public SheetAnim[] anims;

        public static SheetManifest Parse(string json)
        {
            // The root must be a JSON object, and cellW, cellH and cols are read through the
            // indexer, so a missing key throws.
            Dictionary<string, object> o = (Dictionary<string, object>)Util.MiniJson.Parse(json);
            SheetManifest m = new SheetManifest
            {
                cellW = Convert.ToInt32(o["cellW"]),
                cellH = Convert.ToInt32(o["cellH"]),
                cols = Convert.ToInt32(o["cols"]),
            };
            List<SheetAnim> list = new List<SheetAnim>();
            object ao;
            // A missing or non-array "anims" yields an empty array, never null.
            if (o.TryGetValue("anims", out ao) && ao is List<object>)
            {
                foreach (object e in (List<object>)ao)
                {
                    Dictionary<string, object> a = (Dictionary<string, object>)e;
                    List<object> f = (List<object>)a["frames"];
                    object durVal;
                    // Without durations the array is empty, and ClipBuilder then uses 0.1s for
                    // each frame. It does the same for frames past the end of a shorter list.
                    List<object> d = a.TryGetValue("durations", out durVal) && durVal is List<object>
                        ? (List<object>)durVal : new List<object>();
                    SheetAnim sa = new SheetAnim { name = (string)a["name"], frames = new int[f.Count], durations = new float[d.Count] };
                    for (int i = 0; i < f.Count; i++) sa.frames[i] = Convert.ToInt32(f[i]);
                    for (int i = 0; i < d.Count; i++) sa.durations[i] = Convert.ToSingle(d[i]);
                    list.Add(sa);
                }
            }
            m.anims = list.ToArray();
            return m;
        }
    }

    public class SheetAnim
    {
        public string name;
        public int[] frames;
        public float[] durations;
    }
}
