using System;
using System.Collections.Generic;
using System.IO;
using CrawlFurther.Heroes;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Weapons
{
    /// <summary>
    /// Per-weapon in-hand colour tables, registered with the hero look
    /// system under <c>ModWeapon&lt;Id&gt;</c>.
    /// </summary>
    public static class WeaponLooks
    {
        // raw palette: id -> [from, to, from, to, ...] as RRGGBB integers
        private static readonly Dictionary<string, int[]> s_raw =
            new Dictionary<string, int[]>
        {
            { "Gravehook",  new[] { 6634538,3947076, 9004603,7104628, 13355979,11822126,
                                    7819571,5525596 } },
            { "Moonglaive", new[] { 13355979,12903152, 4478324,5929638, 12303809,10405084 } },
            { "Riftblade",  new[] { 13355979,11819740, 4478324,2758206 } },
            { "SnakeEyes",  new[] { 7292975,12102278, 8280374,14208170, 10124352,16051932,
                                    7359025,13155480, 13355979,12595242 } },
            { "Tidebreaker",new[] { 13355979,6271912, 4478324,11569728, 8552318,3111546 } },
            { "Leechfang",  new[] { 13355979,13120564, 4478324,6032922 } },
            { "Briarbow",   new[] { 7292201,3033630, 9004603,8039998, 11903371,13682856 } },
            { "DirgeMaul",  new[] { 6505520,5913122, 12499382,14462034, 10655631,10119716 } },
            { "Wickstaff",  new[] { 6634538,12100214, 9004603,15260852, 15676013,16751162 } },
            { "Arcbolt",    new[] { 6309157,3815492, 8675381,6052458, 12693894,7910640,
                                    13680288,13692159 } },
            { "Frostbrand", new[] { 13355979,11068150, 4478324,15005439 } },
            { "Mercyblade", new[] { 13355979,15785128, 4478324,11017772 } },
            { "Reaper",     new[] { 13355979,12901580, 4478324,1843230, 8552318,4873812 } },
            { "Starfall",   new[] { 6505520,13146676, 12499382,4865146, 10655631,2892368 } },
            { "HydraBow",   new[] { 7292201,1522258, 9004603,4630716, 11903371,15259840 } },
            { "Bulwark",    new[] { 7292975,5131868, 8280374,7763590, 10124352,11447998,
                                    7359025,6447726, 13355979,4881088 } },
            { "Heartseeker",new[] { 6309157,6032922, 8675381,10099244, 12693894,13680794,
                                    13680288,16747168 } },
            { "Kris",       new[] { 13355979,4864626, 4478324,14196778 } },
            { "Blightstaff",new[] { 6634538,4872730, 9004603,9086514, 15676013,11853882 } },
            { "Orrery",     new[] { 6634538,3023960, 9004603,6970024, 15676013,16054527 } },
            { "Grudgestone",new[] { 7491126,6169636, 13087385,9058866 } },
            { "Midas",      new[] { 7491126,9069602, 13087385,15910986 } },
            { "Lance",      new[] { 6634538,11020336, 9004603,14703194, 13355979,15133424,
                                    7819571,8002082 } },
            { "Lash",       new[] { 13355979,5941306, 4478324,7226408, 12303809,3042850 } },
            { "Kunai",      new[] { 13355979,8025744, 4478324,11542064, 12303809,10131114 } },
        };

        public static void Register()
        {
            foreach (KeyValuePair<string, int[]> kv in s_raw)
            {
                int[] p = kv.Value;
                ColorSwap[] swaps = new ColorSwap[p.Length / 2];
                for (int i = 0; i < swaps.Length; i++)
                    swaps[i] = new ColorSwap { m_from = Rgb(p[2 * i]), m_to = Rgb(p[2 * i + 1]) };
                HeroLooks.WeaponTables["ModWeapon" + kv.Key] = swaps;
            }
            Plugin.Log.LogInfo("Weapon in-hand colours: " + s_raw.Count);
        }

        private static Color Rgb(int v)
        {
            return new Color32((byte)(v >> 16), (byte)(v >> 8), (byte)v, 255);
        }
    }

    // ===================================================================
    //  Hand animation
    //
    //  Frames of the shared AtlasHero sheet are remapped to a weapon's own
    //  atlas, built from its sprite sheet and frame table, and the hand
    //  renderer's material is switched to match.
    // ===================================================================

    public static class WeaponHands
    {
        /// <summary>
        /// A compiled hand sheet: the atlas whose elements are the weapon's
        /// frames, and each of them keyed by its AtlasHero index so the game's
        /// own animation clips resolve against it unchanged.
        /// </summary>
        public sealed class Set
        {
            public exAtlas atlas;
            public readonly Dictionary<int, int> map = new Dictionary<int, int>();
        }

        private static readonly Dictionary<string, Set> s_sets =
            new Dictionary<string, Set>();

        /// <summary>
        /// The modded hand atlases, so other hooks can recognise a hand this
        /// file has set.
        /// </summary>
        public static readonly HashSet<exAtlas> Atlases = new HashSet<exAtlas>();

        // The material each hand renderer carried before a modded frame
        // touched it.
        private static readonly Dictionary<Renderer, Material> s_home =
            new Dictionary<Renderer, Material>();

        // Copies of a renderer's home material pointed at a weapon atlas,
        // keyed by (material, atlas).
        private static readonly Dictionary<long, Material> s_clones =
            new Dictionary<long, Material>();
        private static readonly HashSet<Material> s_cloneSet =
            new HashSet<Material>();
        private static readonly HashSet<Texture> s_textures =
            new HashSet<Texture>();

        /// <summary>
        /// The game's own AtlasHero, found by name among the loaded atlases.
        /// </summary>
        public static exAtlas HeroAtlas
        {
            get
            {
                if (s_hero == null)
                    foreach (exAtlas a in Resources.FindObjectsOfTypeAll<exAtlas>())
                        if (a.name == "AtlasHero") { s_hero = a; break; }
                return s_hero;
            }
        }
        private static exAtlas s_hero;

        /// <summary>How many hero-atlas frame references had no mapping.</summary>
        public static int Unmapped;

        /// <summary>The compiled hand set for a weapon, or null when unregistered.</summary>
        public static Set For(string id)
        {
            Set got;
            if (s_sets.TryGetValue(id, out got)) return got;
            try { got = Load(id); }
            catch (Exception e)
            {
                Plugin.Log.LogError("Weapon hands " + id + ": " + e);
                got = null;
            }
            s_sets[id] = got;
            return got;
        }

        /// <summary>
        /// If the frame is an AtlasHero frame the set maps, the element to take
        /// it from instead and the atlas it belongs to; otherwise the inputs.
        /// </summary>
        public static void Remap(exAtlas atlas, int index, Set set,
                                 out exAtlas outAtlas, out int outIndex)
        {
            outAtlas = atlas;
            outIndex = index;
            if (atlas == null || atlas != HeroAtlas) return;   // only the shared sheet is remapped

            int element;
            if (set != null && set.map.TryGetValue(index, out element))
            {
                outAtlas = set.atlas;
                outIndex = element;
            }
            else Unmapped++;
        }

        // -------------------------------------------------------------- assets

        private static int I(object o) { return (int)Math.Round(Convert.ToDouble(o)); }

        private static Set Load(string id)
        {
            string name = "WpnHand_" + id;
            Art.SpriteSheet sheet = Art.SpriteSheets.Get(name);
            exAtlas vanilla = HeroAtlas;
            if (sheet == null || vanilla == null)
            {
                Plugin.Log.LogWarning("Weapon hands " + id + ": " +
                    (sheet == null ? "no sheet" : "no AtlasHero"));
                return null;
            }

            Dictionary<string, object> doc =
                MiniJson.Parse(File.ReadAllText(Art.SpriteSheets.PathOf(name + ".json"))) as
                    Dictionary<string, object>;
            object frames;
            if (doc == null || !doc.TryGetValue("hero", out frames) ||
                !(frames is List<object>))
            {
                Plugin.Log.LogWarning(name + ": no frame table");
                return null;
            }
            List<object> raw = (List<object>)frames;

            Texture2D tex = sheet.atlas.texture;
            int TW = tex.width, TH = tex.height;
            int cw = sheet.manifest.cellW, ch = sheet.manifest.cellH;
            int cols = Math.Max(1, sheet.manifest.cols);

            Set set = new Set();
            exAtlas.Element[] elems = new exAtlas.Element[raw.Count];
            for (int i = 0; i < raw.Count; i++)
            {
                List<object> f = (List<object>)raw[i];
                int vIndex = I(f[0]);                       // AtlasHero index
                int grid = I(f[1]); int ow = I(f[2]), oh = I(f[3]);
                int ox = I(f[4]), oy = I(f[5]), tw = I(f[6]), th = I(f[7]);

                int cellX = (grid % cols) * cw;
                int cellY = (grid / cols) * ch;

                elems[i] = new exAtlas.Element
                {
                    name = name + "_" + vIndex,
                    originalWidth = ow, originalHeight = oh,
                    trimRect = new Rect(ox, oy, tw, th),
                    // The UV rect uses the atlas convention (bottom-left origin); the
                    // sheet manifest is top-left, so the row is inverted here.
                    coords = new Rect(
                        (float)cellX / TW,
                        (float)(TH - cellY - th) / TH,
                        (float)tw / TW,
                        (float)th / TH),
                    rotated = false,
                };
                set.map[vIndex] = i;
            }

            exAtlas modAtlas = ScriptableObject.CreateInstance<exAtlas>();
            modAtlas.name = "ModAtlas_" + name + "_Hero";
            modAtlas.texture = tex;
            modAtlas.elements = elems;

            // A copy of the vanilla hand material, with only the texture pointed
            // at the weapon sheet.
            Material modMat = new Material(vanilla.material);
            modMat.name = "ModMat_" + name;
            modMat.mainTexture = tex;

            modAtlas.material = modMat;

            Art.SpriteSheets.Keep(modAtlas);
            Art.SpriteSheets.Keep(modMat);

            set.atlas = modAtlas;
            Atlases.Add(modAtlas);
            s_textures.Add(tex);
            return set;
        }

        private static bool IsModMaterial(Material m)
        {
            return m != null &&
                (s_cloneSet.Contains(m) ||
                 (m.mainTexture != null && s_textures.Contains(m.mainTexture)));
        }

        private static Material CloneFor(Material home, exAtlas atlas)
        {
            long key = ((long)home.GetInstanceID() << 32) ^
                       (uint)atlas.GetInstanceID();
            Material got;
            if (s_clones.TryGetValue(key, out got) && got != null) return got;

            Material modMat = new Material(home);
            modMat.name = home.name + "+" + atlas.name;
            modMat.mainTexture = atlas.texture;
            got = modMat;
            s_clones[key] = got;
            s_cloneSet.Add(got);
            return got;
        }

        /// <summary>
        /// Records a renderer's own, non-modded material as its home.
        /// </summary>
        public static void Remember(Renderer r, Material m)
        {
            if (r == null || m == null || IsModMaterial(m)) return;
            if (s_home.Count > 64)
            {
                List<Renderer> dead = new List<Renderer>();
                foreach (KeyValuePair<Renderer, Material> kv in s_home)
                    if (kv.Key == null) dead.Add(kv.Key);
                foreach (Renderer d in dead) s_home.Remove(d);
            }
            s_home[r] = m;
        }

        public static void OnModFrame(Renderer r, exAtlas atlas)
        {
            if (r == null) return;
            Material cur = r.sharedMaterial;
            if (cur != null && cur.mainTexture == atlas.texture && cur != atlas.material)
                return;
            if (cur != null && cur != atlas.material && !s_cloneSet.Contains(cur))
                Remember(r, cur);
            Material home;
            if (!s_home.TryGetValue(r, out home) || home == null)
                return;
            r.sharedMaterial = CloneFor(home, atlas);
        }

        /// <summary>
        /// Puts the renderer's recorded home material back when a frame arrives
        /// from an atlas that uses the home material's texture.  A renderer with
        /// no record is left untouched.
        /// </summary>
        public static void OnLeaveMod(Renderer r, exAtlas to)
        {
            if (r == null || to == null) return;
            Material home;
            if (!s_home.TryGetValue(r, out home) || home == null)
                return;
            if (home.mainTexture != to.texture) return;
            r.sharedMaterial = home;
        }

        /// <summary>
        /// A hand material this mod put there, traced back to the recorded
        /// vanilla one.  A material that is not ours is returned as it is; one
        /// of ours with no recorded home gives null.
        /// </summary>
        public static Material VanillaMaterial(Renderer r, Material m)
        {
            if (!IsModMaterial(m)) return m;
            Material home;
            if (r != null && s_home.TryGetValue(r, out home) && home != null)
                return home;
            return null;   // no vanilla record known for it
        }

        public static void Sync(exSprite spr)
        {
            Renderer r = spr == null ? null : spr.GetComponent<Renderer>();
            exAtlas atlas = spr == null ? null : spr.atlas;
            if (r == null || atlas == null) return;

            if (Atlases.Contains(atlas))
            {
                OnModFrame(r, atlas);
                return;
            }

            // A non-modded frame while our material is still on the renderer:
            // back to the vanilla material.
            Material cur = r.sharedMaterial;
            if (cur == null || !IsModMaterial(cur)) return;
            Material van = VanillaMaterial(r, cur);
            if (van == null || van.mainTexture != atlas.texture)
                van = PlayerMaterial(r, atlas.texture);
            r.sharedMaterial = van ?? atlas.material;
        }

        /// <summary>
        /// The hero material from the player's setup, if it uses this texture.
        /// </summary>
        private static Material PlayerMaterial(Renderer r, Texture tex)
        {
            Player p = r.GetComponent<Player>();
            PlayerData d = p == null ? null : p.GetPlayerData();
            Material mat = d == null || d.Setup == null ? null : d.Setup.m_heroMaterial;
            return mat != null && mat.mainTexture == tex ? mat : null;
        }
    }

    // ------------------------------------------------------------------
    // Hand animation: before OnAnimationSetChanged, a cached original
    // material that is one of ours is traced back to the vanilla one;
    // afterwards the sprite's material is synced with its atlas.
    // ------------------------------------------------------------------
    [HarmonyPatch(typeof(Player), "OnAnimationSetChanged")]
    static class Patch_WeaponHandsAnimationSet
    {
        private static void Prefix(Player __instance,
                                   ref Material ___m_originalMaterial)
        {
            if (WeaponHands.Atlases.Count == 0 || ___m_originalMaterial == null) return;
            try
            {
                Material van = WeaponHands.VanillaMaterial(
                    __instance.GetComponent<Renderer>(), ___m_originalMaterial);
                if (van != ___m_originalMaterial)
                    ___m_originalMaterial = van;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Weapon hands (animation set): " + e);
            }
        }

        private static void Postfix(Player __instance)
        {
            if (WeaponHands.Atlases.Count == 0) return;
            try { WeaponHands.Sync(__instance.GetComponent<exSprite>()); }
            catch (Exception e)
            {
                Plugin.Log.LogError("Weapon hands (animation set): " + e);
            }
        }
    }
}
