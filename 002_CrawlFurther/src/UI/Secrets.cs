/*
 * Keeps the list of secret definitions, their display groups, and the set of secret ids the player
 * has found. Definitions come in through Add or AddMonster and are keyed by id. The found set is
 * read lazily from a config file and written back whole each time a new id is marked. Marking a
 * secret also queues an unlock banner and calls an optional listener. A Harmony postfix marks
 * monster secrets when a real player finds that monster's library entry. Silhouette turns one
 * sprite sheet frame into a dark, rimmed one-frame clip, and SelfCheck reports bad definitions.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Compat;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Testing;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.UI
{
    public class SecretDef
    {
        /// <summary>
        /// group names a Group from AddGroup, and iconSheet is a SpriteSheets id; SelfCheck
        /// requires both, along with the text fields.
        /// </summary>
        public string id, name, riddle, rarity, text, iconSheet, group;
        /// <summary>
        /// Only entries with monster set can be marked by Patch_SecretMonsterFound.
        /// </summary>
        public bool monster;
    }

    public static class Secrets
    {
        public const string FILE = "CrawlFurther.Secrets.cfg";
        /// <summary>
        /// Kept in registration order; Add replaces an entry with the same id rather than adding a
        /// second one.
        /// </summary>
        public static readonly List<SecretDef> All = new List<SecretDef>();
        /// <summary>
        /// Set only after a successful read or when the file is absent, so after a failed read Load
        /// tries again on the next call.
        /// </summary>
        private static bool s_loaded;
        private static readonly HashSet<string> s_found = new HashSet<string>();

        /// <summary>
        /// Called after a new id has been recorded and announced; its exceptions are logged as
        /// warnings.
        /// </summary>
        internal static Action<string> OnFound;
        /// <summary>
        /// Public delegate fields that start out pointing at MarkFound and CheckFound and can be
        /// reassigned.
        /// </summary>
        public static Action<string> Found = MarkFound;
        public static Func<string, bool> IsFound = CheckFound;

        public static void Add(SecretDef e)
        {
            // Entries with no id are dropped; a repeated id replaces the old entry at its old
            // position.
            if (e == null || string.IsNullOrEmpty(e.id)) return;
            for (int i = 0; i < All.Count; i++) if (All[i].id == e.id) { All[i] = e; return; }
            All.Add(e);
        }

        public static void AddGroup(string name, string hiddenTitle, SlotTier banner = SlotTier.Gold)
        {
            if (string.IsNullOrEmpty(name)) return;
            // Re-adding a name removes the old group and appends the new one, which moves it to
            // the end of the order Ordered uses.
            s_groups.RemoveAll(g => g.name == name);
            s_groups.Add(new Group { name = name, hiddenTitle = hiddenTitle, banner = banner });
        }

        private static Group GroupOf(string name)
        {
            foreach (Group g in s_groups) if (g.name == name) return g;
            return null;
        }
        private class Group { public string name, hiddenTitle; public SlotTier banner; }
        private static readonly List<Group> s_groups = new List<Group>();

        public static string HiddenTitle(string group)
        {
            Group g = GroupOf(group);
            // "A secret" is used when the group is unknown or has no hidden title.
            return g != null && !string.IsNullOrEmpty(g.hiddenTitle) ? g.hiddenTitle : "A secret";
        }

        private static string PathOf => System.IO.Path.Combine(BepInEx.Paths.ConfigPath, FILE);

        // Found ones are remembered in their own small file.
        private static void Load()
        {
            if (s_loaded) return;
            try
            {
                if (!System.IO.File.Exists(PathOf)) { s_loaded = true; return; }
                foreach (string line in System.IO.File.ReadAllLines(PathOf))
                {
                    string t = line.Trim();
                    // Lines are trimmed, and blank lines and lines starting with '#' are skipped;
                    // repeated ids collapse in the set.
                    if (t.Length > 0 && !t.StartsWith("#")) s_found.Add(t);
                }
                s_loaded = true;
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Secrets: could not read " + FILE + ": " + e.Message); }
        }

        private static void Save()
        {
            try
            {
                // Writes the whole file each time: a header comment, then every id sorted
                // ordinally.
                List<string> keep = new List<string> { "# Secrets you have found (one id per line). Delete a line to hide that secret again." };
                List<string> ids = new List<string>(s_found);
                ids.Sort(StringComparer.Ordinal);
                keep.AddRange(ids);
                System.IO.File.WriteAllLines(PathOf, keep.ToArray());
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Secrets: could not write " + FILE + ": " + e.Message); }
        }

        private static void MarkFound(string id)
        {
            // Nothing is recorded while test mode is active.
            if (string.IsNullOrEmpty(id) || TestMode.Active) return;
            Load();
            // An id already found returns here, so the save, banner and listener run once per id.
            if (!s_found.Add(id)) return;
            // Skipped while the file could not be read, so a partial set does not overwrite it.
            if (s_loaded) Save();
            SecretDef e = Find(id);
            // Ids with no definition are still recorded and saved, but they get no banner.
            FurtherCore.Log.LogInfo("Secret found: " + id + (e != null ? " (" + e.name + ")" : " (not registered)"));
            try
            {
                if (e != null)
                {
                    Group g = GroupOf(e.group);
                    // The banner tier comes from the secret's group, or Gold when the group is not
                    // registered; any exception here is swallowed so OnFound still runs.
                    Unlocks.Announce.Enqueue(new UnlockDef
                    {
                        id = "Secret" + id, title = "SECRET", slot = "VAULT SECRET", tier = g != null ? g.banner : SlotTier.Gold, text = e.name
                    });
                }
            }
            catch { }
            if (OnFound != null) try { OnFound(id); }
                catch (Exception ex) { FurtherCore.Log.LogWarning("Secrets: " + ex.Message); }
        }

        private static bool CheckFound(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            // Unlock-all and open-for-test report every non-empty id as found without touching the
            // file.
            if (Unlocks.UnlockAll || Unlocks.OpenForTest) return true;
            Load();
            return s_found.Contains(id);
        }

        // The real condition alone, without the unlock-all and test overrides.
        public static bool FoundForReal(string id)
        {
            Load();
            return !string.IsNullOrEmpty(id) && s_found.Contains(id);
        }

        public static SecretDef Find(string id)
        {
            foreach (SecretDef e in All) if (e.id == id) return e;
            return null;
        }

        /// <summary>
        /// Groups registered through AddGroup come first, in their order, then groups only named by
        /// definitions, in order of first use; a null group counts as "". With groups [B] and
        /// entries a(A), b(B), c(A), the result is b, a, c.
        /// </summary>
        public static List<SecretDef> Ordered()
        {
            List<string> seen = new List<string>();
            foreach (Group g in s_groups) seen.Add(g.name);
            foreach (SecretDef e in All) if (!seen.Contains(e.group ?? "")) seen.Add(e.group ?? "");
            List<SecretDef> outv = new List<SecretDef>();
            foreach (string g in seen) foreach (SecretDef e in All) if ((e.group ?? "") == g) outv.Add(e);
            return outv;
        }

        public static void AddMonster(string prefabId, string group, string riddle, string rarity)
        {
            // A "Mod" prefix is dropped for the factory and library lookups, but the secret's id
            // stays the full prefabId.
            string type = prefabId.StartsWith("Mod", StringComparison.Ordinal)
                ? prefabId.Substring(3) : prefabId;
            // A monster not built by the factory is skipped with a warning and no definition is
            // added.
            if (!MonsterFactory.Built.TryGetValue(type, out Player pf) || pf == null)
            { FurtherCore.Log.LogWarning("Secrets: " + prefabId + " is not built"); return; }
            LibraryEntries.MonsterInfo(type, out string nm, out string text);
            string icon = null;
            exSprite sp = pf.GetComponent<exSprite>();
            // The icon is the sprite sheet whose atlas matches the prefab's sprite; if there is
            // none, iconSheet stays null and SelfCheck reports it.
            SpriteSheet sh = sp != null ? SpriteSheets.ByAtlas(sp.atlas) : null;
            if (sh != null) icon = sh.id;
            Add(new SecretDef { id = prefabId, name = nm, riddle = riddle, rarity = rarity,
                text = text, iconSheet = icon, group = group, monster = true });
        }

        /// <summary>
        /// Reports each problem through the callback and never throws or stops early, so one entry
        /// can yield several reports.
        /// </summary>
        public static void SelfCheck(Action<string> bad)
        {
            HashSet<string> ids = new HashSet<string>();
            foreach (SecretDef e in All)
            {
                string where = "secret " + e.id;
                // Add never stores a repeated id, but All is a public list and can be filled
                // directly.
                if (!ids.Add(e.id)) bad(where + ": id used twice");
                if (string.IsNullOrEmpty(e.name)) bad(where + ": no name");
                if (string.IsNullOrEmpty(e.riddle)) bad(where + ": no riddle");
                if (string.IsNullOrEmpty(e.rarity)) bad(where + ": no rarity");
                if (string.IsNullOrEmpty(e.text)) bad(where + ": no text");
                if (string.IsNullOrEmpty(e.group)) bad(where + ": no group");
                // Any of these characters, or "(MOD)", in a shown field is reported.
                foreach (string t in new[] { e.name, e.riddle, e.rarity, e.text })
                    if (t != null && (t.IndexOfAny(new[] { '%', '{', '}', '|', '~', '[', ']' }) >= 0 || t.Contains("(MOD)")))
                        bad(where + ": text has a character GUIText eats: " + t);
                if (string.IsNullOrEmpty(e.iconSheet) || SpriteSheets.Get(e.iconSheet) == null)
                    bad(where + ": picture " + (e.iconSheet ?? "null") + " missing");
                else if (LibraryEntries.PictureAnim(SpriteSheets.Get(e.iconSheet)) == null)
                    bad(where + ": picture " + e.iconSheet + " has no Portrait, Vault or Idle anim");
                if (e.riddle != null && e.riddle.Length > MaxRiddle)
                    bad(where + ": riddle is " + e.riddle.Length + " characters (keep it to " + MaxRiddle + " so the page fits)");
                if (e.rarity != null && e.rarity.Length > MaxRarity)
                    bad(where + ": rarity is " + e.rarity.Length + " characters (keep it to " + MaxRarity + ")");
                if (e.text != null && e.text.Length > MaxText)
                    bad(where + ": text is " + e.text.Length + " characters (keep it to " + MaxText + ")");
            }
        }

        /// <summary>
        /// Length limits checked by SelfCheck, in characters.
        /// </summary>
        public const int MaxRiddle = 75, MaxRarity = 30, MaxText = 120;
    }

    [HarmonyPatch(typeof(SystemLibrary), "OnEntryFound", new Type[] { typeof(PlayerData), typeof(GameObject), typeof(string) })]
    internal static class Patch_SecretMonsterFound
    {
        private static void Postfix(PlayerData player, GameObject obj)
        {
            // Only active, non-bot players with a found object count.
            if (obj == null || player == null || !player.IsActive || player.IsBot) return;
            try
            {
                string id = obj.name;
                // Drops the 7-character "(Clone)" suffix so an instance's name matches the
                // registered prefab id.
                if (id.EndsWith("(Clone)")) id = id.Substring(0, id.Length - 7);
                SecretDef e = Secrets.Find(id);
                if (e != null && e.monster) Secrets.Found(id);
            }
            catch (Exception ex) { FurtherCore.Log.LogWarning("Secret found hook: " + ex.Message); }
        }
    }

    public static class Silhouette
    {
        // A sprite sheet frame as a dark silhouette with a lighter rim, as a one-frame clip.
        public static exSpriteAnimClip Clip(SpriteSheet sh, int frame, string name)
        {
            try
            {
                Texture2D src = sh.atlas.texture;
                SheetManifest m = sh.manifest;
                // Frame index to cell, row by row: with 4 columns, frame 6 is cell (2,1). Texture
                // rows count from the bottom, so y0 is height - 2*cellH.
                int cx = frame % m.cols, cy = frame / m.cols;
                int x0 = cx * m.cellW, y0 = src.height - (cy + 1) * m.cellH;
                Color32[] px = src.GetPixels32(0);
                int W = m.cellW, H = m.cellH;
                Color32[] dst = new Color32[W * H];
                int minX = W, minY = H, maxX = -1, maxY = -1;
                // Pixels outside the cell count as empty, so filled pixels on the cell edge become
                // rim.
                Func<int, int, bool> filled = (x, y) => x >= 0 && y >= 0 && x < W && y < H
                    && px[(y0 + y) * src.width + x0 + x].a > 0;
                for (int y = 0; y < H; y++) for (int x = 0; x < W; x++)
                {
                    if (!filled(x, y)) continue;
                    // A filled pixel with any empty 4-neighbour is drawn as the lighter rim
                    // colour, and the rest as the dark fill.
                    bool rim = !filled(x - 1, y) || !filled(x + 1, y) || !filled(x, y - 1) || !filled(x, y + 1);
                    dst[y * W + x] = rim
                        ? new Color32(74, 58, 92, 255)
                        : new Color32(26, 20, 32, 255);
                    if (x < minX) minX = x; if (x > maxX) maxX = x;
                    if (y < minY) minY = y; if (y > maxY) maxY = y;
                }
                // A frame with no visible pixel gives no clip.
                if (maxX < 0) return null;
                Texture2D image = new Texture2D(W, H, TextureFormat.RGBA32, false);
                image.filterMode = FilterMode.Point;
                image.wrapMode = TextureWrapMode.Clamp;
                image.name = OnlineNames.ComposedTexture(sh.id, frame.ToString(), "silhouette");
                image.SetPixels32(dst);
                image.Apply(false);
                SpriteSheets.Keep(image);
                // The element covers only the bounding box of the filled pixels. trimRect measures
                // y from the top (H - 1 - maxY), while coords use texture space from the bottom.
                int w = maxX - minX + 1, h = maxY - minY + 1;
                exAtlas.Element el = new exAtlas.Element
                {
                    name = name, originalWidth = W, originalHeight = H,
                    trimRect = new Rect(minX, H - 1 - maxY, w, h),
                    coords = new Rect((float)minX / W, (float)minY / H, (float)w / W, (float)h / H),
                    rotated = false,
                };
                exAtlas a = ScriptableObject.CreateInstance<exAtlas>();
                a.name = OnlineNames.Atlas(name);
                a.texture = image; a.elements = new[] { el };
                Material mat = new Material(SpriteSheets.TemplateMaterial);
                mat.name = OnlineNames.Material(name);
                mat.mainTexture = image;
                a.material = mat;
                SpriteSheets.Keep(a); SpriteSheets.Keep(mat);
                exSpriteAnimClip clip = ScriptableObject.CreateInstance<exSpriteAnimClip>();
                clip.name = name; clip.wrapMode = WrapMode.Loop;
                // A single looping frame of length 1 that points at element 0 of the new atlas.
                clip.frameInfos = new List<exSpriteAnimClip.FrameInfo> {
                    new exSpriteAnimClip.FrameInfo { atlas = a, index = 0, length = 1f, textureGUID = "" } };
                clip.length = 1f;
                SpriteSheets.Keep(clip);
                return clip;
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Secret silhouette " + name + ": " + e.Message); return null; }
        }
    }
}
