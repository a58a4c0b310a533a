using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Art
{
    // The art pipeline: a PNG plus a JSON manifest is turned into native engine objects
    // (a texture, an atlas and a material) and into animation clips built from them.
    public static class SpriteSheets
    {
        // Additional art folders, one per content mod. Each mod registers its own "art/"
        // subfolder; lookups by file name search them in registration order.
        private static readonly List<string> s_folders = new List<string>();

        public static void AddFolder(string modDir)
        {
            if (string.IsNullOrEmpty(modDir)) return;
            string folder = Path.GetFullPath(Path.Combine(modDir, "art"));
            foreach (string f in s_folders)
                if (string.Equals(f, folder, StringComparison.OrdinalIgnoreCase)) return;
            s_folders.Add(folder);
        }

        // Resolves a art file name against the registered folders, in registration order.
        // The first folder holding the file wins; otherwise the path points into the first
        // registered folder (or the framework's own art folder) so a missing file still
        // names where it was looked for.
        public static string PathOf(string file)
        {
            foreach (string folder in s_folders)
            {
                string p = Path.Combine(folder, file);
                if (File.Exists(p)) return p;
            }
            return Path.Combine(s_folders.Count > 0 ? s_folders[0] : Path.Combine(FurtherCore.ModDir ?? "", "art"), file);
        }

        private static readonly Dictionary<string, SpriteSheet> s_sheets = new Dictionary<string, SpriteSheet>();
        private static readonly Dictionary<exAtlas, SpriteSheet> s_byAtlas = new Dictionary<exAtlas, SpriteSheet>();
        private static Material s_templateMaterial;

        // The sheet for this art name; one not yet loaded is looked up in the registered
        // art folders and loaded on demand.
        public static SpriteSheet Get(string id)
        {
            if (s_sheets.TryGetValue(id, out SpriteSheet sheet)) return sheet;
            string resPng = PathOf($"{id}.png");
            return Remember(id, LoadFile(id, resPng,
                Path.Combine(Path.GetDirectoryName(resPng), $"{id}.json")));
        }

        // Materialises art/<id>.png + art/<id>.json into a texture, an atlas and a material.
        public static SpriteSheet Load(string modDir, string id)
        {
            if (s_sheets.TryGetValue(id, out SpriteSheet sheet)) return sheet;
            string dir = Path.Combine(modDir, "art");
            return Remember(id, LoadFile(id, Path.Combine(dir, $"{id}.png"), Path.Combine(dir, $"{id}.json")));
        }

        private static SpriteSheet Remember(string id, SpriteSheet s)
        {
            s_sheets[id] = s;
            if (s != null && s.atlas != null) s_byAtlas[s.atlas] = s;
            return s;
        }

        // The sheet a live asset came from (null when it is host art, e.g. the vanilla atlases)
        public static SpriteSheet ByAtlas(exAtlas a)
        {
            return a != null && s_byAtlas.TryGetValue(a, out SpriteSheet s) ? s : null;
        }

        private static SpriteSheet LoadFile(string id, string png, string json)
        {
            if (!File.Exists(png) || !File.Exists(json))
            {
                FurtherCore.Log.LogWarning($"Art missing for {id} ({png})");
                return null;
            }
            var tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            tex.LoadImage(File.ReadAllBytes(png));
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.name = "Mod_" + id;

            var manifest = SheetManifest.Parse(File.ReadAllText(json));
            var sheet = FromTexture(id, tex, manifest);
            FurtherCore.Log.LogInfo($"Loaded art {id}: {tex.width}x{tex.height}, {sheet.atlas.elements.Length} cells, {manifest.anims?.Length ?? 0} anims");
            return sheet;
        }

        public static SpriteSheet FromTexture(string id, Texture2D tex, SheetManifest manifest)
        {
            Keep(tex);
            int texW = tex.width;
            int texH = tex.height;
            int cw = manifest.cellW;
            int ch = manifest.cellH;
            int count = (texW / cw) * (texH / ch);

            // Texture coordinates have their origin at the bottom left; the manifest's cells are
            // described top-down, so each rect is flipped vertically here.
            var elements = new exAtlas.Element[count];
            for (int i = 0; i < count; i++)
            {
                int px = (i % manifest.cols) * cw;
                int py = (i / manifest.cols) * ch;
                elements[i] = new exAtlas.Element
                {
                    name = id + "_" + i,
                    originalWidth = cw,
                    originalHeight = ch,
                    trimRect = new Rect(0, 0, cw, ch),
                    coords = new Rect((float)px / texW, (float)(texH - py - ch) / texH, (float)cw / texW, (float)ch / texH),
                    rotated = false
                };
            }

            var atlas = ScriptableObject.CreateInstance<exAtlas>();
            atlas.name = "ModAtlas_" + id;
            atlas.texture = tex;
            atlas.elements = elements;

            // The template carries the shader the game's own sprites are drawn with
            var mat = new Material(TemplateMaterial);
            mat.name = "ModMat_" + id;
            mat.mainTexture = tex;
            atlas.material = mat;
            Keep(atlas);
            Keep(mat);

            return new SpriteSheet(id, atlas, manifest);
        }

        // Framework objects are made at runtime, so they must survive scene loads and asset
        // cleanup. Root game objects go through DontDestroyOnLoad; child objects live as long
        // as their parent.
        public static void Keep(UnityEngine.Object o)
        {
            if (o == null) return;
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null)
            {
                if (go.transform.parent == null) UnityEngine.Object.DontDestroyOnLoad(go);
                return;
            }
            // Detached assets (materials, textures, atlases) are flagged so that unloading
            // unused assets leaves them alone.
            o.hideFlags |= HideFlags.DontUnloadUnusedAsset;
        }

        public static Material TemplateMaterial
        {
            get
            {
                if (s_templateMaterial == null)
                    foreach (exAtlas a in Resources.FindObjectsOfTypeAll<exAtlas>())
                        if (a.name == "AtlasEnemies") { s_templateMaterial = a.material; break; }
                return s_templateMaterial;
            }
        }

        // Builds an exSpriteAnimClip from a manifest animation: a frame per manifest entry,
        // each cell being its own atlas element, with the manifest's durations (0.1s where
        // none is given) or, when the frame counts match, the template's own lengths.
        public static exSpriteAnimClip MakeClip(SpriteSheet sheet, string anim, exSpriteAnimClip template, string clipName)
        {
            SheetAnim a = sheet?.Anim(anim);
            if (a == null) return null;

            exSpriteAnimClip clip;
            if (template != null)
            {
                clip = UnityEngine.Object.Instantiate(template);
            }
            else
            {
                clip = ScriptableObject.CreateInstance<exSpriteAnimClip>();
                clip.wrapMode = WrapMode.Loop;
            }
            clip.name = clipName;
            float original = 0f;
            if (template != null) foreach (exSpriteAnimClip.FrameInfo fi in template.frameInfos) original += fi.length;

            // A template's own frame lengths pace a game animation the engine is timed
            // against; when the frame count matches and the manifest gives no durations,
            // they are reused as they are.
            bool reuseLengths = template != null && template.frameInfos.Count == a.frames.Length
                && (a.durations == null || a.durations.Length == 0);

            var frames = new List<exSpriteAnimClip.FrameInfo>(a.frames.Length);
            float total = 0f;
            for (int i = 0; i < a.frames.Length; i++)
            {
                float len = reuseLengths ? template.frameInfos[i].length
                    : a.durations != null && i < a.durations.Length ? a.durations[i] : 0.1f;
                frames.Add(new exSpriteAnimClip.FrameInfo
                {
                    atlas = sheet.atlas,
                    index = a.frames[i],
                    length = len,
                    textureGUID = ""
                });
                total += len;
            }
            clip.frameInfos = frames;

            // Event times are rescaled to the same relative moment as in the template,
            // so the events keep their place when the clip's total length changes
            if (template != null)
            {
                float oldTotal = original;
                if (oldTotal > 0f && Mathf.Abs(total - oldTotal) > 0.0005f)
                {
                    float scale = total / oldTotal;
                    if (clip.eventInfos != null)
                        foreach (exSpriteAnimClip.EventInfo ev in clip.eventInfos) ev.time *= scale;
                }
            }
            clip.length = total;
            Keep(clip);
            return clip;
        }
    }

    // Helpers for building atlases from textures at runtime.
    internal static class SpriteUtil
    {
        // Reads a texture back through a temporary render target, giving a point-filtered,
        // clamped copy even of a texture that isn't readable itself.
        public static Texture2D CopyTexture(Texture src)
        {
            RenderTexture target = RenderTexture.GetTemporary(src.width, src.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            RenderTexture previous = RenderTexture.active;
            Graphics.Blit(src, target);
            RenderTexture.active = target;
            var copy = new Texture2D(src.width, src.height, TextureFormat.ARGB32, false);
            copy.ReadPixels(new Rect(0, 0, src.width, src.height), 0, 0);
            copy.Apply(false);
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(target);
            copy.filterMode = FilterMode.Point;
            copy.wrapMode = TextureWrapMode.Clamp;
            return copy;
        }

        public static exAtlas MakeAtlas(string name, Texture2D tex, exAtlas.Element[] elements, Material templateMat)
        {
            var atlas = ScriptableObject.CreateInstance<exAtlas>();
            atlas.name = name;
            atlas.texture = tex;
            atlas.elements = elements;
            var mat = new Material(templateMat);
            mat.name = name + "_Mat";
            mat.mainTexture = tex;
            atlas.material = mat;
            SpriteSheets.Keep(atlas);
            SpriteSheets.Keep(mat);
            SpriteSheets.Keep(tex);
            return atlas;
        }
    }
}
