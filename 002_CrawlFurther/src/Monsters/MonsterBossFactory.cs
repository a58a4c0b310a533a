/*
 * Turns vanilla bosses into reskinned copies in one of two ways. LoadArt builds a runtime atlas
 * from a sheet that redraws some frames, and the BossArt records which frames those are. Painted
 * repaints a whole atlas through a colour function instead. RecolorClone and Reskin clone the
 * boss, its animation clips and the outside prefabs it uses, and record each original-to-copy pair
 * in one shared dictionary. Relink then uses that dictionary to point sprites at the new atlases
 * and remap references, so Relink must run after every clone exists. Patch_CalcNextBoss can swap a
 * built boss in when the next boss is picked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using HarmonyLib;
using CrawlFurther.Compat;
using CrawlFurther.Art;
using CrawlFurther.Util;

namespace CrawlFurther.Monsters
{
    // one reskinned copy of a boss: which sprites of its atlas the sheet redraws,
    // and the runtime atlas that holds them
    public sealed class BossArt
    {
        /// <summary>
        /// vanillaName is what Has compares atlas names against, so any loaded atlas with that name
        /// matches, not just one instance.
        /// </summary>
        public string sheet, vanillaName;
        public exAtlas atlas;          // runtime atlas built from the sheet, UV rects per id
        /// <summary>
        /// sized to the vanilla atlas's element count, so an element index can be used directly as
        /// the position in this array.
        /// </summary>
        public bool[] has;             // ids the sheet redraws
        /// <summary>
        /// number of ids the sheet set; an id listed twice in the json counts twice.
        /// </summary>
        public int count;
        /// <summary>
        /// true only for an atlas with the recorded name and an index inside has that the sheet
        /// redraws; a null atlas or an out-of-range index gives false.
        /// </summary>
        public bool Has(exAtlas a, int index)
        { return a != null && a.name == vanillaName && index >= 0 && index < has.Length && has[index]; }
    }

    public static class BossFactory
    {
        /// <summary>
        /// when set and at least one boss is built, every non-tutorial boss pick returns this boss.
        /// </summary>
        public static Boss Forced;

        // --- find a loaded atlas by name ---
        public static exAtlas VanillaAtlas(string name)
        {
            // FindObjectsOfTypeAll also finds assets that are not in a scene, so an atlas is found
            // even when no sprite in the scene uses it; the first one with the name wins.
            foreach (var a in Resources.FindObjectsOfTypeAll<exAtlas>())
                if (a.name == name) return a;
            return null;
        }

        // the redrawn atlas for a sheet, its element rects at the sheet coordinates
        public static BossArt LoadArt(string sheet, exAtlas vanilla)
        {
            try
            {
                if (vanilla == null) return null;
                string png = SpriteSheets.PathOf(sheet + ".png"), meta = SpriteSheets.PathOf(sheet + ".json");
                if (!File.Exists(png) || !File.Exists(meta))
                { FurtherCore.Log.LogWarning("Boss art missing: " + png); return null; }
                var m = MiniJson.Parse(File.ReadAllText(meta)) as Dictionary<string, object>;
                // the json's atlas field must name the atlas being reskinned, so a sheet for one
                // boss can't be laid over another.
                if (m == null || (string)m["atlas"] != vanilla.name)
                { FurtherCore.Log.LogWarning("Boss art " + sheet + " is not for " + vanilla.name); return null; }
                // a count mismatch only warns; the vanilla count sets the array size, and ids
                // outside it are skipped below.
                int count = vanilla.elements.Length;
                if (Convert.ToInt32(m["elementCount"]) != count)
                    FurtherCore.Log.LogWarning("Boss art " + sheet + ": vanilla " + vanilla.name + " has " +
                        count + " elements, art expects " + m["elementCount"]);
                // the 2x2 size is a placeholder that LoadImage replaces with the png's size; point
                // filtering keeps pixel art from blurring.
                var tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                tex.LoadImage(File.ReadAllBytes(png));
                tex.filterMode = FilterMode.Point; tex.wrapMode = TextureWrapMode.Clamp;
                tex.name = OnlineNames.SheetTexture(sheet);
                float w = tex.width, h = tex.height;
                var els = new exAtlas.Element[count];
                // every element starts as a copy of the vanilla one, so frames the sheet leaves
                // out keep their old rects.
                for (int i = 0; i < count; i++)
                {
                    var src = vanilla.elements[i];
                    els[i] = new exAtlas.Element { name = src.name, originalWidth = src.originalWidth,
                        originalHeight = src.originalHeight, trimRect = src.trimRect, coords = src.coords,
                        rotated = src.rotated };   // frames the sheet does not redraw stay vanilla
                }
                var art = new BossArt { sheet = sheet, vanillaName = vanilla.name, has = new bool[count] };
                // each entry is read as id, x, y, width, height, trim x, trim y, with y measured
                // from the top of the sheet.
                foreach (List<object> e in (List<object>)m["elements"])
                {
                    int id = Convert.ToInt32(e[0]);
                    if (id < 0 || id >= count) continue;
                    float x = Convert.ToSingle(e[1]), y = Convert.ToSingle(e[2]);
                    float ww = Convert.ToSingle(e[3]), hh = Convert.ToSingle(e[4]);
                    float tx = Convert.ToSingle(e[5]), ty = Convert.ToSingle(e[6]);
                    var el = els[id];
                    el.trimRect = new Rect(tx, ty, ww, hh);
                    // UVs count from the bottom, so y is flipped: on a 256-high sheet, y = 10 and
                    // height 32 give (256 - 10 - 32) / 256 = 214/256.
                    el.coords = new Rect(x / w, (h - y - hh) / h, ww / w, hh / h);
                    el.rotated = false;
                    art.has[id] = true; art.count++;
                }
                // the vanilla material is passed along with the new texture, so the redrawn
                // sprites use the same material as the originals.
                art.atlas = SpriteUtil.MakeAtlas(OnlineNames.Atlas(sheet), tex, els, vanilla.material);
                art.atlas.material.name = OnlineNames.Material(sheet);
                FurtherCore.Log.LogInfo("Loaded boss art " + sheet + ": " + art.count + " redrawn frames of " +
                    vanilla.name + " (" + tex.width + "x" + tex.height + ")");
                return art;
            }
            catch (Exception e) { FurtherCore.Log.LogError("Boss art " + sheet + " failed: " + e); return null; }
        }

        // clone a prefab and reskin the clone; the original stays untouched
        public static GameObject RecolorClone(GameObject prefab, string newName, string key,
            Func<Color32, Color32> paint, HashSet<string> atlases,
            Dictionary<UnityEngine.Object, UnityEngine.Object> shared, BossArt art = null, int depth = 0)
        {
            // recording prefab -> clone lets the later RemapReferences point anything that
            // referred to the prefab at the clone.
            var go = MonsterFactory.ClonePrefab(prefab, newName);
            shared[prefab] = go;   // references to the original get remapped to the clone
            Reskin(go, key, paint, atlases, shared, art, depth);
            return go;
        }

        // dress an already-cloned copy of a boss (a hydra head, or the boss itself)
        public static void Reskin(GameObject clone, string key, Func<Color32, Color32> paint,
            HashSet<string> atlases, Dictionary<UnityEngine.Object, UnityEngine.Object> shared, BossArt art = null, int depth = 0)
        {
            var clips = new HashSet<exSpriteAnimClip>();
            var externals = new HashSet<GameObject>();
            // one pass over everything the clone references collects its clips and the outside
            // prefab objects it uses: objects that are not children, not in a loaded scene and not
            // rooms.
            R.VisitReferences(clone, o =>
            {
                var c = o as exSpriteAnimClip; if (c != null) { clips.Add(c); return null; }
                var go = o as GameObject;
                if (go != null && !go.transform.IsChildOf(clone.transform))
                    if (!go.scene.IsValid() && go.GetComponent<Room>() == null) externals.Add(go);
                return null;
            });

            // clip clones first, so sprite components can reference the clone instead of the original
            foreach (var c in clips)
            {
                // a clip already in shared was cloned by an earlier boss part and is reused.
                if (shared.ContainsKey(c)) continue;
                // a clip is cloned only if one of its frames sits on a target atlas and, when art
                // is given, that frame is also redrawn.
                bool any = false;
                foreach (var fi in c.frameInfos)
                    if (fi.atlas != null && atlases.Contains(fi.atlas.name))
                    { if (art == null || art.Has(fi.atlas, fi.index)) { any = true; break; } }
                if (!any) continue;
                var cl = UnityEngine.Object.Instantiate(c);
                cl.name = c.name; SpriteSheets.Keep(cl);
                foreach (var fi in cl.frameInfos)
                    if (fi.atlas != null && atlases.Contains(fi.atlas.name))
                    {
                        // with art, only redrawn frames move to the new atlas; without art, every
                        // frame on a target atlas moves to the painted copy.
                        if (art != null) { if (art.Has(fi.atlas, fi.index)) fi.atlas = art.atlas; }
                        else fi.atlas = Painted(fi.atlas, key, paint);
                    }
                shared[c] = cl;
            }
            // without art, each loaded atlas with a target name gets a painted entry, which Relink
            // uses to swap sprites that show it directly.
            if (art == null)
                foreach (var a in Resources.FindObjectsOfTypeAll<exAtlas>())
                    if (atlases.Contains(a.name) && !shared.ContainsKey(a)) shared[a] = Painted(a, key, paint);

            // the boss runs at depth 0, its outside objects at depth 1 and theirs at depth 2,
            // which clone nothing further; only objects that use a target atlas are cloned.
            if (depth < 2)
                foreach (var ext in externals)
                    if (!shared.ContainsKey(ext) && UsesAtlas(ext, atlases, art))
                        RecolorClone(ext, ext.name + "_" + key, key, paint, atlases, shared, art, depth + 1);
        }

        // rewire every component to the repainted atlases and clips end to end
        public static void Relink(Dictionary<UnityEngine.Object, UnityEngine.Object> shared, BossArt art = null)
        {
            // the art check comes first, so a redrawn frame takes the sheet atlas even if its
            // vanilla atlas also has an entry in shared.
            foreach (var kv in shared)
            {
                var go = kv.Value as GameObject;
                if (go == null) continue;
                foreach (var c in go.GetComponentsInChildren<exSprite>(true))
                    if (art != null && art.Has(c.atlas, c.index))
                    {
                        // redrawn frame: show the new art
                        c.SetSprite(art.atlas, c.index, false);
                        var r = c.GetComponent<Renderer>();
                        // the renderer's material is swapped along with the sprite, so the new
                        // texture is the one drawn.
                        if (r != null && art.atlas.material != null) r.sharedMaterial = art.atlas.material;
                    }
                    else if (c.atlas != null && shared.TryGetValue(c.atlas, out var na))
                    { var a = (exAtlas)na; c.SetSprite(a, c.index, false);
                      var r = c.GetComponent<Renderer>(); if (r != null && a.material != null) r.sharedMaterial = a.material; }
            }
            // references are remapped in a second pass so that each clone in shared already exists
            // when it is looked up.
            foreach (var kv in shared)
            {
                var go = kv.Value as GameObject;
                if (go != null) R.RemapReferences(go, shared);
            }
        }

        /// <summary>
        /// look limits how deep outside objects are followed when art is given; with the default of
        /// 1, an outside object's own outside objects are checked only through their direct sprites
        /// and animations.
        /// </summary>
        private static bool UsesAtlas(GameObject g, HashSet<string> atlases, BossArt art = null, int look = 1)
        {
            foreach (var c in g.GetComponentsInChildren<exSprite>(true))
                if (c.atlas != null && atlases.Contains(c.atlas.name))
                { if (art == null || art.Has(c.atlas, c.index)) return true; }
            foreach (var a in g.GetComponentsInChildren<exSpriteAnimation>(true))
                foreach (var clip in a.animations)
                    if (clip != null)
                        foreach (var fi in clip.frameInfos)
                            if (fi.atlas != null && atlases.Contains(fi.atlas.name))
                            { if (art == null || art.Has(fi.atlas, fi.index)) return true; }
            // with art, also follow referenced clips and outside objects up to the given depth
            bool found = false;
            if (art != null && look > 0)
                R.VisitReferences(g, o => {
                    // once a match is found, the rest of the visit is skipped.
                    if (found) return null;
                    var c = o as exSpriteAnimClip;
                    if (c != null) { foreach (var fi in c.frameInfos) if (art.Has(fi.atlas, fi.index)) { found = true; break; } return null; }
                    var go = o as GameObject;
                    // the object itself, scene objects, its own children and rooms are left out,
                    // as in Reskin.
                    if (go != null && go != g && !go.scene.IsValid() && !go.transform.IsChildOf(g.transform) &&
                        go.GetComponent<Room>() == null && UsesAtlas(go, atlases, art, look - 1)) found = true;
                    return null; });
            return found;
        }

        // reskin the boss and every cloned object with the art's redrawn frames, then relink
        public static void ReskinAll(GameObject boss, Dictionary<UnityEngine.Object, UnityEngine.Object> shared, BossArt art)
        {
            if (art == null) return;
            // the roots are the boss plus every GameObject already in shared, so clones made
            // earlier are dressed as well.
            var atlases = new HashSet<string> { art.vanillaName };
            var roots = new List<GameObject> { boss };
            foreach (var o in shared.Values)
            { var g = o as GameObject; if (g != null && !roots.Contains(g)) roots.Add(g); }
            // paint is null here; with art set, Painted is never called.
            foreach (var r in roots) Reskin(r, art.sheet, null, atlases, shared, art);
            Relink(shared, art);
        }

        // atlas dedup (one per atlas+key) so a shared palette repaints once
        private static readonly Dictionary<string, exAtlas> s_atlas = new Dictionary<string, exAtlas>();

        public static exAtlas Painted(exAtlas src, string key, Func<Color32, Color32> paint)
        {
            exAtlas a;
            // the cache key joins atlas name and palette key; an entry whose atlas was destroyed
            // compares equal to null and is rebuilt.
            string k = src.name + "|" + key;
            if (s_atlas.TryGetValue(k, out a) && a != null) return a;
            var copy = SpriteUtil.CopyTexture(src.texture);
            copy.name = OnlineNames.ComposedTexture(src.name, key);
            var px = copy.GetPixels32();
            var memo = new Dictionary<int, Color32>();
            for (int i = 0; i < px.Length; i++)
            {
                var c = px[i];
                // fully transparent pixels are left as they are.
                if (c.a == 0) continue;
                // alpha is left out of the code, so paint runs once per distinct colour: (10, 20,
                // 30) gives 0x0A141E, and every pixel with that colour reuses the result.
                int code = c.r << 16 | c.g << 8 | c.b;
                Color32 np;
                if (!memo.TryGetValue(code, out np)) { np = paint(c); memo[code] = np; }
                // the new colour keeps the source pixel's alpha, so transparency never changes
                // whatever paint returns.
                px[i] = new Color32(np.r, np.g, np.b, c.a);
            }
            copy.SetPixels32(px);
            copy.Apply(false);
            // the source's elements are reused as they are, so the painted atlas has the same
            // frame layout and indexes.
            a = SpriteUtil.MakeAtlas(OnlineNames.Atlas(src.name + "_" + key), copy, src.elements, src.material);
            a.material.name = OnlineNames.Material(src.name + "_" + key);
            s_atlas[k] = a;
            FurtherCore.Log.LogInfo("Repainted atlas " + src.name + " for " + key + " (" + memo.Count + " colours)");
            return a;
        }

        // hue in degrees (wrapped), saturation and value clamped to 0..1
        public static Color32 HSV(float h, float s, float v, byte a = 255)
        {
            // hue wraps into 0..360 before being scaled to 0..1: -30 becomes ((-30 % 360) + 360) %
            // 360 = 330, which is 0.9167.
            Color c = Color.HSVToRGB((((h % 360f) + 360f) % 360f) / 360f, Mathf.Clamp01(s), Mathf.Clamp01(v));
            // the byte cast truncates, so 0.999 becomes 254 rather than 255.
            return new Color32((byte)(c.r * 255f), (byte)(c.g * 255f), (byte)(c.b * 255f), a);
        }

        public static void ToHSV(Color32 c, out float h, out float s, out float v)
        { Color.RGBToHSV(c, out h, out s, out v); h *= 360f; }

        // --- the built bosses, their art, and the chance one replaces a vanilla boss ---
        public static readonly List<Boss> Built = new List<Boss>();
        /// <summary>
        /// maps each built boss to its art, so the boss scene can be dressed for it.
        /// </summary>
        public static readonly Dictionary<Boss, BossArt> ArtOf = new Dictionary<Boss, BossArt>();
        /// <summary>
        /// the probability, from 0 to 1, that a vanilla pick is replaced.
        /// </summary>
        public static float Chance = 0.4f;
    }

    // one pick per boss order: a forced boss wins, otherwise a vanilla boss is
    // replaced by a built one at the set chance
    [HarmonyPatch(typeof(SystemGame), "CalcNextBoss")]
    [HarmonyPriority(Priority.Last)]
    [HarmonyAfter("com.selsavo.crawlbosskit", "com.selsavo.labyrinthboss")]
    internal static class Patch_CalcNextBoss
    {
        /// <summary>
        /// int.MinValue matches no real order value, so the first call always draws.
        /// </summary>
        private static int s_key = int.MinValue;
        private static Boss s_pick;
        private static void Postfix(ref Boss __result)
        {
            try
            {
                if (BossFactory.Built.Count == 0 || SystemGame.GetIsTutorialMatch()) return;
                if (BossFactory.Forced != null) { __result = BossFactory.Forced; return; }
                // only vanilla picks are replaced; a boss another mod put in __result is kept.
                if (!CompatBosses.IsVanillaBoss(__result)) return;   // another mod's boss stays
                // the boss-order value, cast to int, serves as the draw key: calls with the same
                // order reuse s_pick, so repeated calls agree.
                int key = (int)R.Get<ShuffledIndex>(SystemGame.Get, "m_bossOrder");  // one draw per order
                if (key != s_key)
                { s_key = key; s_pick = UnityEngine.Random.value < BossFactory.Chance ? BossFactory.Built[UnityEngine.Random.Range(0, BossFactory.Built.Count)] : null; }
                if (s_pick != null) __result = s_pick;
            }
            catch (Exception e) { FurtherCore.Log.LogError("Boss pick failed: " + e); }
        }
    }
}
