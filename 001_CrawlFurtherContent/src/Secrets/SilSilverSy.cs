using System;
using System.Collections.Generic;
using System.IO;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

// The silver dress for final forms. A mod sheet's silver twin is
// "SilverVar_<sheet id>", a whole replacement sheet with the same frames in
// the same grid; the vanilla enemy atlas gets its silver frames from
// SilverVar_AtlasEnemies. Dressing points a body's sprites at the silver
// atlas with SetSprite and setting back restores the plain atlas and
// material. A body with no silver art for its own frames keeps the tint.
namespace CrawlFurther.Content.Secrets
{
    public static class SilverVariants
    {
        public const string Prefix = "SilverVar_";

        // vanilla finals
        public const string VanillaSheet = "SilverVar_AtlasEnemies";

        internal class Map
        {
            public exAtlas silver;      // the replacement atlas: plain frame names
            public bool[] has;          // frames with silver art; null: every frame
            public HashSet<string> bodies;  // body names with silver art on this sheet; null: frames only

            public bool Has(int i)
            {
                if (has != null)
                    return i >= 0 && i < has.Length && has[i];

                return silver != null && i >= 0 && i < silver.elements.Length;
            }
        }

        // per plain atlas: its silver map; sheets without one are kept in s_none
        private static readonly Dictionary<exAtlas, Map> s_maps
            = new Dictionary<exAtlas, Map>();

        private static readonly HashSet<exAtlas> s_none = new HashSet<exAtlas>();
        private static readonly HashSet<exAtlas> s_silver = new HashSet<exAtlas>();

        // bodies currently wearing, with what to set each sprite back to
        private class Worn
        {
            public exSprite spr;
            public Renderer r;
            public Material home;
            public exAtlas homeAtlas;
        }

        private static readonly Dictionary<GameObject, List<Worn>> s_bodies
            = new Dictionary<GameObject, List<Worn>>();

        // sprites currently dressed
        internal static readonly HashSet<exSprite> On = new HashSet<exSprite>();

        /// <summary>
        /// Show the silver dress on a built monster. False leaves it plain
        /// (the tint is the dress).
        /// </summary>
        public static bool Apply(GameObject body)
        {
            if (body == null)
                return false;

            try
            {
                Restore(body);      // a re-apply starts from plain
                Purge();

                exSprite root = body.GetComponent<exSprite>();
                List<Worn> worn = new List<Worn>();
                bool lit = false;

                foreach (exSprite spr in body.GetComponentsInChildren<exSprite>(true))
                {
                    if (spr == null || spr.atlas == null)
                        continue;

                    Map map = MapFor(spr.atlas);

                    if (map == null)
                        continue;

                    Renderer r = spr.GetComponent<Renderer>();

                    worn.Add(new Worn
                    {
                        spr = spr,
                        r = r,
                        home = r != null ? r.sharedMaterial : null,
                        homeAtlas = spr.atlas
                    });

                    On.Add(spr);

                    int i = spr.index;

                    if (map.Has(i))
                        spr.SetSprite(map.silver, i, false);

                    if (spr == root && (map.Has(i)
                        || (map.bodies != null && map.bodies.Contains(BodyName(body)))))
                        lit = true;
                }

                if (!lit)
                {
                    // no silver art for this body's own frames: set everything
                    // back, the tint is the dress
                    foreach (Worn w in worn)
                        Put(w);

                    return false;
                }

                s_bodies[body] = worn;

                // tinters reapply over the silver art
                Retint(body);
                return true;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Silver variant apply failed on " + body.name
                    + ": " + ex);
                return false;
            }
        }

        /// <summary>
        /// Put the plain art back on (a colour applied later should look as it
        /// intends, not under silver frames).
        /// </summary>
        public static void Restore(GameObject body)
        {
            if (body == null || !s_bodies.TryGetValue(body, out List<Worn> worn))
                return;

            s_bodies.Remove(body);

            try
            {
                foreach (Worn w in worn)
                    Put(w);

                Retint(body);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Silver variant restore failed on " + body.name
                    + ": " + ex);
            }
        }

        /// <summary>
        /// This body wears silver art (the tint is off: the art is the colour).
        /// </summary>
        public static bool Wearing(GameObject body)
        {
            return body != null && s_bodies.ContainsKey(body);
        }

        private static void Put(Worn w)
        {
            On.Remove(w.spr);

            if (w.spr == null)
                return;

            exAtlas now = w.spr.atlas;

            // still on a silver sheet: back to its plain atlas
            if (now != null && s_silver.Contains(now))
            {
                exAtlas home = w.homeAtlas;

                foreach (KeyValuePair<exAtlas, Map> kv in s_maps)
                    if (kv.Value.silver == now)
                    {
                        home = kv.Key;
                        break;
                    }

                if (home != null && w.spr.index >= 0
                    && w.spr.index < home.elements.Length)
                    w.spr.SetSprite(home, w.spr.index, false);
            }

            if (w.r != null && w.home != null && w.spr.atlas != null
                && w.home.mainTexture == w.spr.atlas.texture)
                w.r.sharedMaterial = w.home;
        }

        private static void Retint(GameObject body)
        {
            foreach (ColorTinterBase tint in body.GetComponentsInChildren<ColorTinterBase>(true))
            {
                try
                {
                    tint.ReapplyTint();
                }
                catch
                {
                }
            }
        }

        // a live body's name without the game's "(Clone)" suffix, as the art
        // lists it
        private static string BodyName(GameObject go)
        {
            string n = go.name;
            int at = n.IndexOf("(Clone)", StringComparison.Ordinal);

            return (at >= 0 ? n.Substring(0, at) : n).Trim();
        }

        internal static void ResetRun()
        {
            On.Clear();
            s_bodies.Clear();
        }

        private static void Purge()
        {
            On.RemoveWhere(s => s == null);

            List<GameObject> gone = null;

            foreach (GameObject go in s_bodies.Keys)
                if (go == null)
                    (gone ?? (gone = new List<GameObject>())).Add(go);

            if (gone != null)
                foreach (GameObject go in gone)
                    s_bodies.Remove(go);
        }

        /// <summary>
        /// The plain atlas's silver map, built from the sheet file on first ask;
        /// null when this sheet may not be swapped.
        /// </summary>
        internal static Map MapFor(exAtlas a)
        {
            if (a == null || s_silver.Contains(a) || s_none.Contains(a))
                return null;

            if (s_maps.TryGetValue(a, out Map cached))
                return cached;

            Map map = null;

            try
            {
                SpriteSheet sh = SpriteSheets.ByAtlas(a);

                if (sh != null)
                    map = ForSheet(sh, a);
                else if (a.name == "AtlasEnemies")  // vanilla finals only
                    map = ForVanilla(a);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Silver variant for " + a.name + " failed: " + ex);
                map = null;
            }

            if (map == null)
                s_none.Add(a);
            else
            {
                s_maps[a] = map;
                s_silver.Add(map.silver);
            }

            return map;
        }

        private static Map ForSheet(SpriteSheet sh, exAtlas a)
        {
            if (sh.id.StartsWith(Prefix))
                return null;        // a silver sheet wears nothing

            // no silver files: no silver art for this sheet
            string id = Prefix + sh.id;

            if (!File.Exists(SpriteSheets.PathOf(id + ".png"))
                || !File.Exists(SpriteSheets.PathOf(id + ".json")))
                return null;

            SpriteSheet s = SpriteSheets.Get(id);

            if (s == null || s.atlas == null)
                return null;

            // mirrors the plain sheet frame for frame, or the art is stale
            SheetManifest pm = sh.manifest, sm = s.manifest;

            if (sm.cellW != pm.cellW || sm.cellH != pm.cellH || sm.cols != pm.cols
                || s.atlas.elements.Length != a.elements.Length
                || s.atlas.texture.width != a.texture.width
                || s.atlas.texture.height != a.texture.height)
            {
                Plugin.Log.LogWarning("Silver variant " + id + " no longer matches "
                    + sh.id + " (re-run tools/sprites/silver_variants.py): tint used");
                return null;
            }

            return new Map { silver = s.atlas };    // has == null: every frame
        }

        private static Map ForVanilla(exAtlas vanilla)
        {
            string png = SpriteSheets.PathOf("SilverVar_AtlasEnemies.png");
            string json = SpriteSheets.PathOf("SilverVar_AtlasEnemies.json");

            if (!File.Exists(png) || !File.Exists(json))   // optional, like the rest
            {
                Plugin.Log.LogWarning("Silver variants: " + VanillaSheet + " missing");
                return null;
            }

            var m = MiniJson.Parse(File.ReadAllText(json))
                as Dictionary<string, object>;

            if (m == null || (string)m["atlas"] != vanilla.name)
                return null;

            int count = vanilla.elements.Length;

            if (Convert.ToInt32(m["elementCount"]) != count)
            {
                Plugin.Log.LogWarning("Silver variants: vanilla " + vanilla.name
                    + " has " + count + " elements, the art expects "
                    + m["elementCount"] + ": tint used");
                return null;
            }

            // its own texture, kept alive by SpriteSheets
            var tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            tex.LoadImage(File.ReadAllBytes(png));
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.name = "Mod_" + VanillaSheet;
            SpriteSheets.Keep(tex);

            float W = tex.width, H = tex.height;
            var elements = new exAtlas.Element[count];

            // every element starts as the plain frame with empty coords
            for (int i = 0; i < count; i++)
            {
                var v = vanilla.elements[i];

                elements[i] = new exAtlas.Element
                {
                    name = v.name,
                    originalWidth = v.originalWidth,
                    originalHeight = v.originalHeight,
                    trimRect = v.trimRect,
                    coords = new Rect(0f, 0f, 0f, 0f),
                    rotated = v.rotated
                };
            }

            var map = new Map
            {
                has = new bool[count],
                bodies = new HashSet<string>()
            };

            // body names with silver art: the keys of the monsters section
            var named = m.ContainsKey("monsters")
                ? m["monsters"] as Dictionary<string, object> : null;

            if (named != null)
                foreach (string b in named.Keys)
                    map.bodies.Add(b);

            int drawn = 0;

            foreach (List<object> f in (List<object>)m["elements"])
            {
                int i = Convert.ToInt32(f[0]);

                if (i < 0 || i >= count)
                    continue;

                // wire: x, y, w, h from the sheet's top-left, then the trim
                // offset ox, oy
                float x = Convert.ToSingle(f[1]), y = Convert.ToSingle(f[2]);
                float w = Convert.ToSingle(f[3]), h = Convert.ToSingle(f[4]);
                float ox = Convert.ToSingle(f[5]), oy = Convert.ToSingle(f[6]);
                exAtlas.Element sv = elements[i];

                sv.trimRect = new Rect(ox, oy, w, h);
                sv.coords = new Rect(x / W, (H - y - h) / H, w / W, h / H);
                sv.rotated = false;
                map.has[i] = true;
                drawn++;
            }

            var atl = ScriptableObject.CreateInstance<exAtlas>();
            atl.name = vanilla.name + "_" + VanillaSheet;
            atl.texture = tex;
            atl.elements = elements;

            var mat = new Material(vanilla.material);
            mat.name = "ModMat_" + VanillaSheet;
            mat.mainTexture = tex;
            atl.material = mat;

            SpriteSheets.Keep(atl);
            SpriteSheets.Keep(mat);

            map.silver = atl;

            Plugin.Log.LogInfo("Loaded silver variants of vanilla finals: "
                + drawn + " frames of " + vanilla.name);
            return map;
        }

        // self check: every built final form on a mod sheet has current silver
        // art, and SilverVar_AtlasEnemies, when the vanilla atlas is loaded,
        // still matches it
        public static void SelfCheck(Action<string> bad)
        {
            int lit = 0;

            foreach (KeyValuePair<string, Player> kv in MonsterFactory.Built)
            {
                Player p = kv.Value;

                if (p == null)
                    continue;

                float final = 0f;

                try
                {
                    final = R.Get<float>(p, "m_evolveCost");
                }
                catch
                {
                }

                if (final < 4f || SilverUniques.Ids.Contains(kv.Key)
                    || SilverUniques.Ids.Contains("Mod" + kv.Key))
                    continue;       // not a final, or a silver unique

                exSprite s = p.GetComponent<exSprite>();
                SpriteSheet sh = s != null ? SpriteSheets.ByAtlas(s.atlas) : null;

                if (sh == null)
                    continue;       // vanilla body: the tint, nothing to check

                string problem = LightCheck(sh, s.atlas);

                if (problem != null)
                    bad("silver variant for " + kv.Key + " (" + sh.id + "): " + problem);
                else
                    lit++;
            }

            foreach (exAtlas a in Resources.FindObjectsOfTypeAll<exAtlas>())
            {
                if (a.name != "AtlasEnemies")
                    continue;

                try
                {
                    string tm = SpriteSheets.PathOf("SilverVar_AtlasEnemies.json");

                    if (!File.Exists(tm) || !File.Exists(
                        SpriteSheets.PathOf("SilverVar_AtlasEnemies.png")))
                    {
                        bad("silver variants of the vanilla finals missing");
                        break;
                    }

                    var m = MiniJson.Parse(File.ReadAllText(tm))
                        as Dictionary<string, object>;

                    if (m == null || Convert.ToInt32(m["elementCount"]) != a.elements.Length)
                        bad("silver variants of the vanilla finals no longer match "
                            + a.name);
                }
                catch (Exception ex)
                {
                    bad("silver variants of the vanilla finals: " + ex.Message);
                }

                break;
            }

            if (lit == 0)
                bad("no silver variants found");
        }

        private static string LightCheck(SpriteSheet sh, exAtlas a)
        {
            string id = Prefix + sh.id;
            string png = SpriteSheets.PathOf(id + ".png");
            string json = SpriteSheets.PathOf(id + ".json");

            if (!File.Exists(png) || !File.Exists(json))   // optional, like the rest
                return "missing";

            var m = MiniJson.Parse(File.ReadAllText(json))
                as Dictionary<string, object>;

            if (m == null)
                return "unreadable json";

            SheetManifest man = sh.manifest;

            if (Convert.ToInt32(m["cellW"]) != man.cellW
                || Convert.ToInt32(m["cellH"]) != man.cellH
                || Convert.ToInt32(m["cols"]) != man.cols)
                return "grid differs (stale)";

            byte[] head = new byte[24];     // big-endian w, h in the IHDR chunk

            using (var fs = File.OpenRead(png))
                if (fs.Read(head, 0, 24) < 24)
                    return "bad png";

            int w = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19];
            int h = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23];

            return a.texture != null && (w != a.texture.width || h != a.texture.height)
                ? "size " + w + "x" + h + " differs (stale)" : null;
        }
    }

    // dressed sprites keep their silver frames whenever the game sets a frame
    [HarmonyPatch(typeof(exSprite), "SetSprite",
        new Type[] { typeof(exAtlas), typeof(int), typeof(bool) })]
    internal static class Patch_SilverVariantFrames
    {
        private static void Prefix(exSprite __instance, ref exAtlas _atlas, int _index)
        {
            if (SilverVariants.On.Count == 0 || _atlas == null
                || !SilverVariants.On.Contains(__instance))
                return;     // not a dressed sprite

            try
            {
                SilverVariants.Map map = SilverVariants.MapFor(_atlas);

                if (map != null && map.Has(_index))
                    _atlas = map.silver;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Silver variant frame: " + ex);
            }
        }
    }
}
