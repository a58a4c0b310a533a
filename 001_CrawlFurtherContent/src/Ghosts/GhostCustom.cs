/*
 * Keeps each of four players' custom ghost look for two tiers as four choice indices (shape,
 * colour, eyes, trail), stores them in a BepInEx config file, and builds sprite art from them.
 * Load reads the config into the look array. Set and Cycle change a choice, write it back through
 * Save, and then Prune. BodySheet, BodyClip and PortraitClip compose sheets on demand from shared
 * body, eyes, trails and frame art, caching by look key. Composing places eyes and trail at marker
 * pixels and recolours key-colour pixels. Prune and Drop destroy cached textures, materials,
 * atlases and clips once no current look, shown slot or live renderer needs them.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Util;
using CrawlFurther.Gods;
using CrawlFurther.UI;
using UnityEngine;

namespace CrawlFurther.Content.Ghosts
{
    public static class GhostCustom
    {
        /// <summary>
        /// Part indices. They index the look arrays, PartLabels and Table(part), so their order
        /// must match in all three.
        /// </summary>
        public const int Shape = 0, Colour = 1, Eyes = 2, Trail = 3;
        /// <summary>
        /// Player slots 0 to 3. Every per-player array and loop here is sized by this.
        /// </summary>
        const int Players = 4;

        public static readonly string[] PartLabels = { "SHAPE", "COLOUR", "EYES", "TRAIL" };
        public static int PartCount { get { return PartLabels.Length; } }
        /// <summary>
        /// An out-of-range part gives an empty label instead of throwing.
        /// </summary>
        public static string PartLabel(int part) { return part < 0 || part >= PartCount ? "" : PartLabels[part]; }

        /// <summary>
        /// Chosen index per [player, tier value, part]. Load, Parse and Prune only use tier values
        /// 1 and 2, and Get and Set map None to Silver first.
        /// </summary>
        static readonly int[,,] s_look = new int[Players, 3, 4];
        /// <summary>
        /// One config entry per player and tier value, filled by Load. A null entry makes Save skip
        /// the write.
        /// </summary>
        static readonly global::BepInEx.Configuration.ConfigEntry<string>[,] s_entries =
            new global::BepInEx.Configuration.ConfigEntry<string>[Players, 3];
        /// <summary>
        /// Created lazily by Load, or by Save when Load has not run yet. It stays null if creation
        /// throws.
        /// </summary>
        static global::BepInEx.Configuration.ConfigFile s_cfg;
        /// <summary>
        /// Composed body sheets keyed by Key(look), for example "1-7-0-1".
        /// </summary>
        static readonly Dictionary<string, SpriteSheet> s_bodies = new Dictionary<string, SpriteSheet>();
        /// <summary>
        /// Composed portrait sheets keyed by the tier name, an underscore and the look key.
        /// </summary>
        static readonly Dictionary<string, SpriteSheet> s_portraits = new Dictionary<string, SpriteSheet>();
        /// <summary>
        /// Built clips. Body clips are keyed "B_" + sheet id + "_" + anim, and portrait clips "P_"
        /// + tier + "_" + look key. Drop matches both forms.
        /// </summary>
        static readonly Dictionary<string, exSpriteAnimClip> s_clips = new Dictionary<string, exSpriteAnimClip>();
        /// <summary>
        /// Pixel arrays read from atlas textures, keyed by sheet id. A null result is cached too.
        /// </summary>
        static readonly Dictionary<string, Color32[]> s_pixels = new Dictionary<string, Color32[]>();
        /// <summary>
        /// Look key last requested per player * 3 + tier slot. Prune keeps these even after the
        /// player has picked another look.
        /// </summary>
        static readonly Dictionary<int, string> s_shownPortrait = new Dictionary<int, string>();
        static readonly Dictionary<int, string> s_shownBody = new Dictionary<int, string>();

        /// <summary>
        /// Column 0 is the internal name used both for art animation names and for config values.
        /// Column 1 is the display label. The same layout holds for all four tables.
        /// </summary>
        public static readonly string[,] ShapeTable = {
            { "Hag", "HAG" }, { "Hood", "HOODED" }, { "Sheet", "SHEET" },
            { "Horned", "HORNED" }, { "Skull", "SKULL WISP" }, { "Serpent", "SERPENT" }
        };
        public static readonly string[,] EyesTable = {
            { "Glow", "GLOW" }, { "Hollow", "HOLLOW" }, { "Slits", "SLITS" }, { "Cyclops", "CYCLOPS" }, { "Stars", "STARS" }
        };
        public static readonly string[,] TrailTable = {
            { "None", "NONE" }, { "Mist", "MIST" }, { "Embers", "EMBERS" }, { "Motes", "MOTES" }, { "Chains", "CHAINS" }
        };
        /// <summary>
        /// Row order matches the rows of ColourTable.
        /// </summary>
        public static readonly string[,] ColourNames = {
            { "Ash", "ASH" }, { "Frost", "FROST" }, { "Ember", "EMBER" }, { "Verdant", "VERDANT" }, { "Violet", "VIOLET" },
            { "Abyss", "ABYSS" }, { "Blood", "BLOOD" }, { "Silver", "SILVER" }, { "Gilded", "GILDED" }
        };
        /// <summary>
        /// Any part other than the first three falls through to the trail table, so callers
        /// range-check part first.
        /// </summary>
        static string[,] Table(int part)
        {
            switch (part) { case Shape: return ShapeTable; case Colour: return ColourNames; case Eyes: return EyesTable; default: return TrailTable; }
        }
        public static int ChoiceCount(int part) { return part < 0 || part >= PartCount ? 0 : Table(part).GetLength(0); }
        public static string ChoiceName(int part, int i)
        {
            int n = ChoiceCount(part);
            // Wraps any index into range, so i = -1 with five choices gives 4.
            return n == 0 ? "" : Table(part)[((i % n) + n) % n, 1];
        }

        /// <summary>
        /// One row per colour choice, each with eleven 0xRRGGBB values. Columns 0-3 replace key red
        /// 10, columns 4-7 key red 11, and columns 8-10 key red 12. Within each group, the key
        /// pixel's blue value picks the column.
        /// </summary>
        public static readonly int[,] ColourTable = {
            { 0x5E625A, 0x7A8074, 0x969C8C, 0xB2B8A4, 0x8E8E60, 0xAAAC76, 0xC8C892, 0xE0E0B0, 0xA14A3A, 0xE0886A, 0xFFC8A8 }, // Ash
            { 0x4A6A8A, 0x6A92B4, 0x92BAD6, 0xC2E2F4, 0x8AA6C0, 0xAAC4DA, 0xCCE2F2, 0xEEF8FF, 0x2A7AA8, 0x6AD0FF, 0xE0FCFF }, // Frost
            { 0x6A2A1A, 0x963C20, 0xC45A28, 0xE88A3A, 0xA8784A, 0xC89A5E, 0xE2BC7A, 0xF8DCA0, 0xC03010, 0xFF8A20, 0xFFF0A0 }, // Ember
            { 0x2A5A34, 0x3E7E44, 0x5AA45A, 0x86CC78, 0x7A9A5A, 0x9CBA70, 0xBED88C, 0xDCF0AA, 0x2A8A3A, 0x7FE060, 0xE8FFC0 }, // Verdant
            { 0x4A2A6A, 0x684090, 0x8A5CB4, 0xB48AD8, 0x9A7AAA, 0xB496C4, 0xD0B4DC, 0xECD8F4, 0x7A2AB0, 0xD070FF, 0xF8D8FF }, // Violet
            { 0x16141E, 0x24202E, 0x36304A, 0x4C4466, 0x4A4458, 0x62586E, 0x7C7088, 0x9A8CA6, 0x8A1A3A, 0xFF3A6A, 0xFFC0D0 }, // Abyss
            { 0x4A1218, 0x701C24, 0x962A30, 0xC04A48, 0xA87A6A, 0xC49A86, 0xDCB8A2, 0xF2D8C4, 0xA81010, 0xFF4030, 0xFFD0A0 }, // Blood
            { 0x6A7080, 0x8E96A6, 0xB6BCCA, 0xE0E4EE, 0x9AA0AA, 0xB8BEC8, 0xD6DCE4, 0xF4F6FA, 0x6A8AB0, 0xC8E0FF, 0xFFFFFF }, // Silver
            { 0x7A5418, 0xA4741E, 0xD0A030, 0xF0CC5A, 0xB49A6A, 0xD0B884, 0xE8D4A4, 0xFCF0CC, 0xC08010, 0xFFD040, 0xFFF8D0 }  // Gilded
        };
        /// <summary>
        /// Size in pixels of every composed body frame. Body cells are read into this area, and
        /// anything outside it is cut.
        /// </summary>
        const int CW = 54, CH = 50;

        /// <summary>
        /// Default choices in part order: silver is Hood, Silver, Glow, Mist; gold is Horned,
        /// Gilded, Glow, Motes.
        /// </summary>
        public static readonly int[] DefaultSilver = { 1, 7, 0, 1 };
        public static readonly int[] DefaultGold = { 3, 8, 0, 3 };

        static int[] Defaults(SlotTier tier) { return tier == SlotTier.Gold ? DefaultGold : DefaultSilver; }

        public static int Get(int playerId, SlotTier tier, int part)
        {
            if (tier == SlotTier.None) tier = SlotTier.Silver;
            // An out-of-range player or part reads as 0 rather than throwing.
            if (playerId < 0 || playerId >= Players || part < 0 || part >= PartCount) return 0;
            return s_look[playerId, (int)tier, part];
        }

        public static int[] Look(int playerId, SlotTier tier)
        {
            // Returns a new array on each call, so callers may change it freely.
            var l = new int[PartCount];
            for (int p = 0; p < PartCount; p++) l[p] = Get(playerId, tier, p);
            return l;
        }

        public static void Set(int playerId, SlotTier tier, int part, int choice)
        {
            if (tier == SlotTier.None) tier = SlotTier.Silver;
            if (playerId < 0 || playerId >= Players || part < 0 || part >= PartCount) return;
            int count = ChoiceCount(part);
            // Wraps the choice, so Cycle past either end rolls round. count cannot be zero here
            // because part was range-checked above.
            s_look[playerId, (int)tier, part] = ((choice % count) + count) % count;
            // Persists first, then releases art for looks that are no longer kept. A prune failure
            // is only logged and does not undo the change.
            Save(playerId, tier);
            try { Prune(); } catch (Exception e) { Plugin.Log.LogError("Ghost looks prune: " + e); }
        }

        public static void Cycle(int playerId, SlotTier tier, int part, int dir)
        {
            // A dir of +1 moves to the next choice and -1 to the previous, wrapping through Set.
            Set(playerId, tier, part, Get(playerId, tier, part) + dir);
        }

        public static string Summary(int playerId, SlotTier tier)
        {
            int[] l = Look(playerId, tier);
            // Trail 0 reads as NO TRAIL. For example, the silver defaults give "HOODED, SILVER,
            // GLOW EYES, MIST TRAIL".
            string trail = ChoiceName(Trail, l[Trail]);
            return ChoiceName(Shape, l[Shape]) + ", " + ChoiceName(Colour, l[Colour]) + ", " +
                   ChoiceName(Eyes, l[Eyes]) + " EYES, " + (trail == "NONE" ? "NO TRAIL" : trail + " TRAIL");
        }

        /// <summary>
        /// Gold gets the thrall text; any other tier, None included, gets the ascension text.
        /// </summary>
        public static string MechanicTitle(SlotTier tier) { return tier == SlotTier.Gold ? "THRALLS" : "ASCENSION"; }
        public static string MechanicText(SlotTier tier)
        {
            return tier == SlotTier.Gold
                ? "As a monster, press the ghost button to jump out.\n" +
                  "The body fights on as your gold thrall, one at a time"
                : "Your monsters drop silver orbs. Bank eight and your\n" +
                  "next body is upgraded a tier (a final ascends)";
        }

        // ---------------------------------------------------------------- save

        public static void Load()
        {
            try
            {
                // The file is created once and then reused. The true argument saves it as soon as
                // it is created.
                if (s_cfg == null)
                    s_cfg = new global::BepInEx.Configuration.ConfigFile(
                        System.IO.Path.Combine(global::BepInEx.Paths.ConfigPath, "CrawlFurther.GhostLooks.cfg"), true);
                // Binds one entry per player and tier value 1 and 2, under sections Player1 to
                // Player4. The default look string is used when the key is absent, and the entry's
                // current value is parsed into s_look.
                for (int pid = 0; pid < Players; pid++)
                    for (int t = 1; t <= 2; t++)
                    {
                        SlotTier tier = (SlotTier)t;
                        var e = s_cfg.Bind("Player" + (pid + 1), tier.ToString(), LookString(Defaults(tier)),
                                           "Custom " + tier.ToString().ToLowerInvariant() + " ghost: shape, colour, eyes, trail");
                        s_entries[pid, t] = e;
                        Parse(pid, tier, e.Value);
                    }
            }
            catch (Exception e)
            {
                // On any failure, every player's two tiers are reset to defaults, so the array
                // does not keep partly parsed values.
                Plugin.Log.LogError("Ghost looks config: " + e);
                for (int pid = 0; pid < Players; pid++)
                    for (int t = 1; t <= 2; t++)
                        for (int p = 0; p < PartCount; p++)
                            s_look[pid, t, p] = Defaults((SlotTier)t)[p];
            }
        }

        /// <summary>
        /// Builds the config value from internal names; for example {1,7,0,1} gives
        /// "Hood,Silver,Glow,Mist". Every index must already be in range.
        /// </summary>
        static string LookString(int[] l)
        {
            return ShapeTable[l[Shape], 0] + "," + ColourNames[l[Colour], 0] + "," +
                   EyesTable[l[Eyes], 0] + "," + TrailTable[l[Trail], 0];
        }

        /// <summary>
        /// Each comma-separated word is trimmed and matched case-insensitively against column 0 of
        /// its part's table. Missing or unknown words keep the tier default, so "hood, FROST" gives
        /// shape 1, colour 1 and default eyes and trail. Words past the fourth are ignored.
        /// </summary>
        static void Parse(int pid, SlotTier tier, string v)
        {
            int[] look = Defaults(tier);
            string[] w = (v ?? "").Split(',');
            for (int p = 0; p < PartCount; p++)
            {
                int choice = look[p];
                if (p < w.Length)
                {
                    string[,] table = Table(p);
                    for (int i = 0; i < table.GetLength(0); i++)
                        if (string.Equals(table[i, 0], w[p].Trim(), StringComparison.OrdinalIgnoreCase))
                        { choice = i; break; }
                }
                s_look[pid, (int)tier, p] = choice;
            }
        }

        static void Save(int pid, SlotTier tier)
        {
            try
            {
                // Save can run before Load. The snapshot protects the in-memory looks, because
                // Load overwrites them from the file.
                if (s_cfg == null)
                {
                    var was = (int[,,])s_look.Clone();
                    Load();
                    // If the file still could not be made, Load has reset everything to defaults,
                    // so the whole snapshot goes back. Otherwise only the slot being saved takes
                    // its in-memory value, and the other slots keep what the file held.
                    if (s_cfg == null) Array.Copy(was, s_look, was.Length);
                    else for (int p = 0; p < PartCount; p++) s_look[pid, (int)tier, p] = was[pid, (int)tier, p];
                }
                // With no bound entry, the change stays in memory only.
                var e = s_entries[pid, (int)tier];
                if (e != null) e.Value = LookString(Look(pid, tier));
            }
            catch (Exception e) { Plugin.Log.LogError("Ghost looks save: " + e); }
        }

        // ---------------------------------------------------------------- cache

        static string Key(int[] l) { return l[Shape] + "-" + l[Colour] + "-" + l[Eyes] + "-" + l[Trail]; }

        /// <summary>
        /// Reads each sheet's texture once. GetPixels32 needs a readable texture and returns rows
        /// starting from the bottom, which At flips.
        /// </summary>
        static Color32[] Pixels(SpriteSheet sh)
        {
            Color32[] p;
            if (s_pixels.TryGetValue(sh.id, out p)) return p;
            var t = sh.atlas.texture;
            p = t != null ? t.GetPixels32() : null;   // rows bottom-up
            s_pixels[sh.id] = p;
            return p;
        }

        static Color32 At(SpriteSheet sh, Color32[] px, int frame, int x, int y)
        {
            var m = sh.manifest;
            // Coordinates outside the cell give a fully clear colour, so callers may read past a
            // cell's edge.
            if (x < 0 || y < 0 || x >= m.cellW || y >= m.cellH) return new Color32();
            var t = sh.atlas.texture;
            int tw = t.width, th = t.height;
            // Cells are laid out row by row, cols per row. With cols 8 and cellW 54, frame 10
            // starts at x = 108, one cell height down.
            int ox = (frame % m.cols) * m.cellW + x;
            int oy = (frame / m.cols) * m.cellH + y;
            // Flips y, because the pixel array starts at the bottom row while cells and y are
            // counted from the top.
            return px[(th - 1 - oy) * tw + ox];
        }

        // Body markers: pure key red only
        static bool Mark(Color32 c, int r) { return c.a > 0 && c.r == r && c.g == 0 && c.b == 0; }
        /// <summary>
        /// Splits 0xRRGGBB into bytes by shifting and truncating; for example 0x102030 becomes
        /// (0x10, 0x20, 0x30) with the given alpha.
        /// </summary>
        static Color32 Hex(int v, byte a) { return new Color32((byte)(v >> 16), (byte)(v >> 8), (byte)v, a); }

        static Color32 Recolor(Color32 c, int col)
        {
            // Only visible pixels with green 0 and blue 1 to 4 are keys; all others pass through
            // unchanged. For example, (11, 0, 2) takes column 4 + 2 - 1 = 5 of the chosen row.
            if (c.a == 0 || c.g != 0 || c.b < 1 || c.b > 4) return c;
            if (c.r == 10) return Hex(ColourTable[col, c.b - 1], c.a);
            if (c.r == 11) return Hex(ColourTable[col, 4 + c.b - 1], c.a);
            // Red 12 has only three shades, so a red-12 key with blue 4 is left as it is.
            if (c.r == 12 && c.b <= 3) return Hex(ColourTable[col, 8 + c.b - 1], c.a);
            return c;
        }

        /// <summary>
        /// Builds one 54x50 frame in top-down row order. It copies the body cell, finds the eye
        /// marker (red 14) and trail marker (red 15), hides both markers, lays the trail under the
        /// body and the eyes over it, then recolours keys. k picks the eyes and trail frames,
        /// wrapping by their lengths.
        /// </summary>
        static Color32[] ComposeFrame(SpriteSheet body, Color32[] bpx, int bframe,
                                      SpriteSheet eyes, Color32[] epx, SheetAnim ea,
                                      SpriteSheet trails, Color32[] tpx, SheetAnim ta,
                                      int k, int col)
        {
            var w = new Color32[CW * CH];
            int bx = -1, by = -1, tx = -1, ty = -1;
            for (int y = 0; y < CH; y++)
                for (int x = 0; x < CW; x++)
                {
                    Color32 c = At(body, bpx, bframe, x, y);
                    // If a cell holds several markers of one kind, the last one in row-by-row scan
                    // order wins.
                    if (Mark(c, 14)) { bx = x; by = y; }
                    else if (Mark(c, 15)) { tx = x; ty = y; }
                    w[y * CW + x] = c;
                }
            // Each marker pixel takes its left neighbour's colour (clear at the edge)
            foreach (var m in new Vector2[] { new Vector2(bx, by), new Vector2(tx, ty) })
            {
                int mx = (int)m.x, my = (int)m.y;
                // A missing marker stays at -1 and is skipped.
                if (mx < 0) continue;
                Color32 e = mx > 0 ? w[my * CW + mx - 1] : new Color32();
                // A marker whose left neighbour is itself a marker becomes clear instead of
                // copying a key colour.
                w[my * CW + mx] = Mark(e, 14) || Mark(e, 15) ? new Color32() : e;
            }

            var trail = new Color32[CW * CH];
            // Without a trail marker, or with a null or empty trail animation, no trail is drawn.
            if (tx >= 0 && ta != null && ta.frames.Length > 0)
            {
                int tf = ta.frames[k % ta.frames.Length];
                var tm = trails.manifest;
                for (int y = 0; y < tm.cellH; y++)
                    for (int x = 0; x < tm.cellW; x++)
                    {
                        Color32 c = At(trails, tpx, tf, x, y);
                        if (c.a == 0) continue;
                        // The trail cell's pixel (18, 12) lands on the trail marker. Pixels
                        // falling outside the frame are dropped.
                        int qx = tx + x - 18, qy = ty + y - 12;
                        if (qx >= 0 && qy >= 0 && qx < CW && qy < CH) trail[qy * CW + qx] = c;
                    }
            }
            // The body draws over its own trail
            for (int i = 0; i < trail.Length; i++) if (w[i].a > 0) trail[i] = w[i];

            // Eyes are drawn last and cover both body and trail. Without an eye marker, or with a
            // null eyes animation, the frame has no eyes.
            if (bx >= 0 && ea != null && ea.frames.Length > 0)
            {
                int ef = ea.frames[k % ea.frames.Length];
                var em = eyes.manifest;
                for (int y = 0; y < em.cellH; y++)
                    for (int x = 0; x < em.cellW; x++)
                    {
                        Color32 c = At(eyes, epx, ef, x, y);
                        if (c.a == 0) continue;
                        // The eyes cell's pixel (5, 3) lands on the eye marker.
                        int qx = bx + x - 5, qy = by + y - 3;
                        if (qx >= 0 && qy >= 0 && qx < CW && qy < CH) trail[qy * CW + qx] = c;
                    }
            }
            // Recolouring after layering lets key colours inside the eyes and trail art take the
            // chosen colour as well.
            for (int i = 0; i < trail.Length; i++) trail[i] = Recolor(trail[i], col);
            return trail;
        }

        /// <summary>
        /// Lays frames out cols per row in one power-of-two texture and wraps it in an atlas,
        /// material and manifest. For 54x50 frames in 8 columns, a width of 432 rounds up to 512;
        /// 20 frames need 3 rows, so a height of 150 rounds up to 256.
        /// </summary>
        static SpriteSheet Pack(string id, List<Color32[]> frames, int w, int h, int cols, SheetAnim[] anims)
        {
            int rows = (frames.Count + cols - 1) / cols;
            int tw = 1, th = 1;
            while (tw < cols * w) tw *= 2;
            while (th < rows * h) th *= 2;
            var buf = new Color32[tw * th];
            for (int fi = 0; fi < frames.Count; fi++)
            {
                // Frames are stored top-down, so each row is flipped into the bottom-up texture
                // buffer.
                int ox = (fi % cols) * w, oy = (fi / cols) * h;
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        buf[(th - 1 - (oy + y)) * tw + ox + x] = frames[fi][y * w + x];
            }
            var tex = new Texture2D(tw, th, TextureFormat.ARGB32, false);
            // Point filtering keeps the pixel art sharp, and clamping stops sampling from wrapping
            // round the texture's edges.
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.name = id;
            tex.SetPixels32(buf);
            tex.Apply(false);
            // Marked so Unity's unused-asset unloading leaves it alone; Drop destroys these
            // objects explicitly instead.
            tex.hideFlags |= HideFlags.DontUnloadUnusedAsset;
            var elements = new exAtlas.Element[frames.Count];
            for (int fi = 0; fi < frames.Count; fi++)
            {
                int ox = (fi % cols) * w, oy = (fi / cols) * h;
                // UV rects count from the texture's bottom, hence th - oy - h.
                elements[fi] = new exAtlas.Element
                {
                    name = id + "_" + fi,
                    originalWidth = w, originalHeight = h,
                    trimRect = new Rect(0f, 0f, w, h),
                    coords = new Rect(ox / (float)tw, (th - oy - h) / (float)th, w / (float)tw, h / (float)th),
                    rotated = false
                };
            }
            var atlas = ScriptableObject.CreateInstance<exAtlas>();
            atlas.name = "ModAtlas_" + id;
            atlas.texture = tex;
            atlas.elements = elements;
            // Copies the template material so each sheet can get its own texture.
            var mat = new Material(SpriteSheets.TemplateMaterial);
            mat.name = "ModMat_" + id;
            mat.mainTexture = tex;
            atlas.material = mat;
            atlas.hideFlags |= HideFlags.DontUnloadUnusedAsset;
            mat.hideFlags |= HideFlags.DontUnloadUnusedAsset;
            return new SpriteSheet(id, atlas, new SheetManifest
            {
                cellW = w, cellH = h, cols = cols, anims = anims
            });
        }

        /// <summary>
        /// Returns the cached sheet for this look, or composes Spawn, Idle and Run from the shape's
        /// body animations. It returns null, caching nothing, if any source art, pixel data or
        /// shape animation is missing.
        /// </summary>
        static SpriteSheet ComposeBody(int[] l)
        {
            string key = Key(l);
            SpriteSheet done;
            if (s_bodies.TryGetValue(key, out done) && done != null) return done;
            var body = SpriteSheets.Get("CustomGhostBody");
            var eyes = SpriteSheets.Get("CustomGhostEyes");
            var trails = SpriteSheets.Get("CustomGhostTrails");
            if (body == null || eyes == null || trails == null) return null;
            var bpx = Pixels(body);
            var epx = Pixels(eyes);
            var tpx = Pixels(trails);
            if (bpx == null || epx == null || tpx == null) return null;

            string shape = ShapeTable[l[Shape], 0];
            SheetAnim ea = eyes.Anim(EyesTable[l[Eyes], 0]);   // null = no eyes
            SheetAnim ta = trails.Anim(TrailTable[l[Trail], 0]);
            var all = new List<Color32[]>();
            var segs = new List<SheetAnim>();
            foreach (string anim in new[] { "Spawn", "Idle", "Run" })
            {
                SheetAnim src = body.Anim(shape + anim);
                if (src == null) return null;
                // Each output animation records where its frames land in the combined list and
                // keeps the source durations.
                int[] idx = new int[src.frames.Length];
                for (int i = 0; i < src.frames.Length; i++)
                {
                    idx[i] = all.Count;
                    // k restarts at 0 for each animation, so the eyes and trail frames restart
                    // with it.
                    all.Add(ComposeFrame(body, bpx, src.frames[i], eyes, epx, ea, trails, tpx, ta, i, l[Colour]));
                }
                segs.Add(new SheetAnim { name = anim, frames = idx, durations = src.durations });
            }
            // Eight frames per texture row.
            done = Pack("GhostLook_" + key, all, CW, CH, 8, segs.ToArray());
            s_bodies[key] = done;
            Plugin.Log.LogInfo("Ghost look composed: " + Summary(l));
            return done;
        }

        /// <summary>
        /// Space-separated labels for the log, unlike the comma-separated public Summary.
        /// </summary>
        static string Summary(int[] l)
        {
            return ChoiceName(Shape, l[Shape]) + " " + ChoiceName(Colour, l[Colour]) + " " +
                   ChoiceName(Eyes, l[Eyes]) + " " + ChoiceName(Trail, l[Trail]);
        }

        // Where each shape's body sits behind the portrait window
        public static readonly int[] WinX = { 16, 12, 14, 14, 11, 14 };   // Hag, Hood, Sheet, Horned, Skull, Serpent
        /// <summary>
        /// Indexed by shape choice. (WinX, WinY) is the composed-frame pixel shown at the window's
        /// top-left, so for Hag the window shows x 16 to 44 and y 18 to 41.
        /// </summary>
        public static readonly int[] WinY = { 18, 10, 18, 9, 12, 14 };

        /// <summary>
        /// Builds a four-frame 29x24 portrait per tier and look: a window of the composed Idle body
        /// blended over the tier's frame art. Missing art, pixel data, frame animation or Idle
        /// animation gives null. A missing eyes or trail animation just leaves that layer out.
        /// </summary>
        static SpriteSheet ComposePortrait(SlotTier tier, int[] l)
        {
            string key = tier + "_" + Key(l);
            SpriteSheet done;
            if (s_portraits.TryGetValue(key, out done) && done != null) return done;
            var body = SpriteSheets.Get("CustomGhostBody");
            var eyes = SpriteSheets.Get("CustomGhostEyes");
            var trails = SpriteSheets.Get("CustomGhostTrails");
            var frames = SpriteSheets.Get("CustomGhostFrames");
            if (body == null || eyes == null || trails == null || frames == null) return null;
            var bpx = Pixels(body);
            var epx = Pixels(eyes);
            var tpx = Pixels(trails);
            var fpx = Pixels(frames);
            SheetAnim fa = frames.Anim(tier == SlotTier.Gold ? "Gold" : "Silver");
            SheetAnim bodyAnim = body.Anim(ShapeTable[l[Shape], 0] + "Idle");
            SheetAnim eye = eyes.Anim(EyesTable[l[Eyes], 0]);
            SheetAnim tra = trails.Anim(TrailTable[l[Trail], 0]);
            if (bpx == null || epx == null || tpx == null || fpx == null || fa == null || bodyAnim == null) return null;

            int ox = WinX[l[Shape]], oy = WinY[l[Shape]];
            var all = new List<Color32[]>();
            // k * 3 / 2 picks Idle frames 0, 1, 3 and 4, clamped to the last frame for shorter
            // animations.
            for (int k = 0; k < 4; k++)
            {
                // Four of the Idle frames
                int srcFrame = Mathf.Min(bodyAnim.frames.Length - 1, k * 3 / 2);
                // srcFrame is also passed as k, so the eyes and trail match that Idle frame.
                Color32[] over = ComposeFrame(body, bpx, bodyAnim.frames[srcFrame], eyes, epx, eye,
                                              trails, tpx, tra, srcFrame, l[Colour]);
                var o = new Color32[29 * 24];
                for (int y = 0; y < 24; y++)
                    for (int x = 0; x < 29; x++)
                    {
                        Color32 socket = At(frames, fpx, fa.frames[k % fa.frames.Length], x, y);
                        // A 2-pixel border shows only the frame art.
                        bool margin = x < 2 || x > 26 || y < 2 || y > 21;
                        int gx = ox + x, gy = oy + y;
                        Color32 g = margin || gx < 0 || gy < 0 || gx >= CW || gy >= CH
                            ? new Color32() : over[gy * CW + gx];
                        // Ghost colour is blended over the frame art by its alpha, and the result
                        // is fully opaque; alpha 128 gives about half of each.
                        float t = g.a / 255f;
                        o[y * 29 + x] = new Color32(
                            (byte)(g.r * t + socket.r * (1f - t)),
                            (byte)(g.g * t + socket.g * (1f - t)),
                            (byte)(g.b * t + socket.b * (1f - t)), 255);
                    }
                all.Add(o);
            }
            // The four durations add up to 0.9 seconds per loop.
            done = Pack("GhostLookPortrait_" + key, all, 29, 24, 4,
                        new[] { new SheetAnim { name = "Idle", frames = new[] { 0, 1, 2, 3 }, durations = new[] { 0.25f, 0.2f, 0.25f, 0.2f } } });
            ModMark.MarkArt(done.atlas);
            s_portraits[key] = done;
            return done;
        }

        // Release every composed look that nothing equips, shows, or is meant to
        // equip any more.
        static void Prune()
        {
            // Portrait keys carry the tier prefix so they match ComposePortrait's cache keys.
            var keepBody = new HashSet<string>(s_shownBody.Values);
            var keepPortrait = new HashSet<string>(s_shownPortrait.Values);
            for (int pid = 0; pid < Players; pid++)
                for (int t = 1; t <= 2; t++)
                {
                    string k = Key(Look(pid, (SlotTier)t));
                    keepBody.Add(k);
                    keepPortrait.Add(((SlotTier)t) + "_" + k);
                }
            Drop(s_bodies, keepBody, true);
            Drop(s_portraits, keepPortrait, false);
        }

        // A cache entry is only dropped once nothing alive renders from its atlas
        static void Drop(Dictionary<string, SpriteSheet> cache, HashSet<string> keep, bool body)
        {
            // Keys are collected first because the dictionary cannot change while it is being
            // enumerated.
            var drop = new List<string>();
            foreach (var e in cache) if (!keep.Contains(e.Key)) drop.Add(e.Key);
            if (drop.Count == 0) return;
            // The scene is searched only when something is due to be dropped.
            HashSet<exAtlas> live = AtlasesInUse();
            foreach (var key in drop)
            {
                var sh = cache[key];
                // An atlas still being rendered keeps its cache entry, so a later prune can
                // release it.
                if (sh != null && sh.atlas != null && live.Contains(sh.atlas)) continue;
                cache.Remove(key);
                if (sh == null) continue;
                // Body sheets also take the clips GhostPack returns for that id; portraits start
                // with an empty list.
                var doomed = body ? GhostPack.ForgetLook(sh.id) : new List<exSpriteAnimClip>();
                var names = new List<string>();
                foreach (var n in s_clips.Keys)
                    if (n.Contains(sh.id) || (!body && n == "P_" + key)) names.Add(n);
                foreach (var n in names)
                {
                    var c = s_clips[n];
                    if (c != null && !doomed.Contains(c)) doomed.Add(c);
                    s_clips.Remove(n);
                }
                foreach (var c in doomed)
                    if (c != null) UnityEngine.Object.Destroy(c);
                // Forgets the cached pixels, so a later sheet with the same id is read again.
                s_pixels.Remove(sh.id);
                if (sh.atlas != null)
                {
                    // The texture and material are destroyed separately, since destroying the
                    // atlas object does not destroy the objects it references.
                    if (sh.atlas.texture != null)
                        UnityEngine.Object.Destroy(sh.atlas.texture);
                    if (sh.atlas.material != null)
                        UnityEngine.Object.Destroy(sh.atlas.material);
                    UnityEngine.Object.Destroy(sh.atlas);
                }
            }
        }

        // Every atlas a live renderer or a playing animation still references
        static HashSet<exAtlas> AtlasesInUse()
        {
            // FindObjectsOfType returns active objects only, so an inactive renderer does not keep
            // an atlas alive. Animations count only through the first frame's atlas of the clip
            // currently playing.
            var live = new HashSet<exAtlas>();
            foreach (var s in UnityEngine.Object.FindObjectsOfType<exSprite>())
                if (s != null && s.atlas != null) live.Add(s.atlas);
            foreach (var a in UnityEngine.Object.FindObjectsOfType<exSpriteAnimation>())
            {
                if (a == null) continue;
                var now = a.GetCurrentAnimation();
                if (now != null && now.clip != null && now.clip.frameInfos != null && now.clip.frameInfos.Count > 0
                    && now.clip.frameInfos[0].atlas != null)
                    live.Add(now.clip.frameInfos[0].atlas);
            }
            return live;
        }

        // ---------------------------------------------------------------- played

        public static SpriteSheet BodySheet(int playerId, SlotTier tier)
        {
            // Compose failures are logged and give null, the same as missing art.
            try { return ComposeBody(Look(playerId, tier)); }
            catch (Exception e) { Plugin.Log.LogError("Ghost look compose failed: " + e); return null; }
        }

        // The idle portrait in this look; None has none
        public static exSpriteAnimClip PortraitClip(int playerId, SlotTier tier)
        {
            if (tier == SlotTier.None) return null;
            try
            {
                int[] l = Look(playerId, tier);
                // Records this slot's shown portrait before composing, so Prune keeps it. Slot ids
                // are player * 3 + tier value.
                s_shownPortrait[playerId * 3 + (int)tier] = tier + "_" + Key(l);
                string key = "P_" + tier + "_" + Key(l);
                exSpriteAnimClip done;
                // A cached clip is reused until Drop removes it together with its portrait.
                if (s_clips.TryGetValue(key, out done) && done != null) return done;
                SpriteSheet sh = ComposePortrait(tier, l);
                if (sh == null) return null;
                // A looping clip over the portrait sheet's Idle animation.
                done = new ClipBuilder(sh, "Idle", "ModGhostLookPortrait_" + key).Loop().Build();
                s_clips[key] = done;
                return done;
            }
            catch (Exception e) { Plugin.Log.LogError("Ghost look portrait failed: " + e); return null; }
        }

        public static exSpriteAnimClip PreviewClip(int playerId)
        {
            int form; SlotTier tier = SlotTier.Silver;
            // Gold only when the player's chosen GhostPack form exists and is gold tier; otherwise
            // silver.
            if (GhostPack.Chosen.TryGetValue(playerId, out form) && form >= 0 && form < GhostPack.Forms.Count
                && GhostPack.Forms[form].tier == SlotTier.Gold) tier = SlotTier.Gold;
            return PortraitClip(playerId, tier);
        }

        public static exSpriteAnimClip PreviewClip(int playerId, SlotTier tier) { return PortraitClip(playerId, tier); }

        public static exSpriteAnimClip BodyClip(int playerId, SlotTier tier, string anim = "Idle")
        {
            SpriteSheet sh = BodySheet(playerId, tier);
            // Returns null before recording the shown slot when the sheet or the animation is
            // missing.
            if (sh == null || !sh.Has(anim)) return null;
            s_shownBody[playerId * 3 + (int)tier] = Key(Look(playerId, tier));
            // Keyed by sheet id, so players wearing the same look share one clip.
            string key = "B_" + sh.id + "_" + anim;
            exSpriteAnimClip done;
            if (s_clips.TryGetValue(key, out done) && done != null) return done;
            done = new ClipBuilder(sh, anim, "ModGhostLook_" + key).Loop().Build();
            s_clips[key] = done;
            return done;
        }

        // Every shape's three clips and both composed previews; bad(reason) per failure.
        public static void SelfCheck(Action<string> bad)
        {
            // Reports each problem through bad and carries on where it can. It stops early only
            // when art needed by the next step is missing.
            var body = SpriteSheets.Get("CustomGhostBody");
            if (body == null) { bad("CustomGhostBody art missing"); return; }
            for (int s = 0; s < ShapeTable.GetLength(0); s++)
                foreach (string anim in new[] { "Spawn", "Idle", "Run" })
                    if (!body.Has(ShapeTable[s, 0] + anim))
                        bad("CustomGhostBody has no " + ShapeTable[s, 0] + anim);
            var eyes = SpriteSheets.Get("CustomGhostEyes");
            var trails = SpriteSheets.Get("CustomGhostTrails");
            if (eyes == null || trails == null) { bad("CustomGhostEyes / CustomGhostTrails art missing"); return; }
            for (int i = 0; i < EyesTable.GetLength(0); i++)
                if (!eyes.Has(EyesTable[i, 0])) bad("CustomGhostEyes has no " + EyesTable[i, 0]);
            for (int i = 0; i < TrailTable.GetLength(0); i++)
                if (!trails.Has(TrailTable[i, 0])) bad("CustomGhostTrails has no " + TrailTable[i, 0]);
            if (SpriteSheets.Get("CustomGhostFrames") == null) bad("CustomGhostFrames art missing");

            // Compose every shape's idle frame 0, varying eyes, trail and colour
            var bpx = Pixels(body);
            var epx = Pixels(eyes);
            var tpx = Pixels(trails);
            if (bpx == null || epx == null || tpx == null) { bad("custom ghost part textures are not readable"); return; }
            for (int s = 0; s < ShapeTable.GetLength(0); s++)
            {
                SheetAnim a = body.Anim(ShapeTable[s, 0] + "Idle");
                if (a == null) continue;
                // Each shape gets different eyes (s), trail (s + 1) and colour (s), so one pass
                // covers several combinations.
                var w = ComposeFrame(body, bpx, a.frames[0], eyes, epx, eyes.Anim(EyesTable[s % EyesTable.GetLength(0), 0]),
                                     trails, tpx, trails.Anim(TrailTable[(s + 1) % TrailTable.GetLength(0), 0]), 0,
                                     s % ColourTable.GetLength(0));
                int opaque = 0;
                foreach (var c in w)
                    if (c.a > 0)
                    {
                        opaque++;
                        // A pixel still in the key range, with red 10 to 15, green 0 and blue 1 to
                        // 4, survived recolouring.
                        if (c.g == 0 && c.b >= 1 && c.b <= 4 && c.r >= 10 && c.r <= 15)
                        { bad("custom ghost shape " + ShapeTable[s, 0] + " left a key colour"); break; }
                    }
                // Fewer than 40 visible pixels counts as a failed compose.
                if (opaque < 40) bad("custom ghost shape " + ShapeTable[s, 0] + " composed almost empty");
            }
            // The default looks' portraits must compose for both tiers.
            if (ComposePortrait(SlotTier.Gold, DefaultGold) == null || ComposePortrait(SlotTier.Silver, DefaultSilver) == null)
                bad("custom ghost portraits failed to compose");

            // Pruning keeps every equipped look (2 tiers x 4 players) and releases
            // a composed look that nothing references
            Prune();
            // Filled while every slot's look is composed, then checked to survive a second prune.
            var bodiesKept = new List<SpriteSheet>();
            var portsKept = new List<SpriteSheet>();
            var clipsKept = new List<exSpriteAnimClip>();
            {
                for (int p = 0; p < Players; p++)
                    for (int t = 1; t <= 2; t++)
                    {
                        // These calls also record each slot's portrait as shown, which adds to
                        // what Prune keeps.
                        var sh = BodySheet(p, (SlotTier)t);
                        var pc = PortraitClip(p, (SlotTier)t);
                        if (pc != null) clipsKept.Add(pc);
                        if (pc == null || sh == null) { bad("custom ghost P" + (p + 1) + " " + (SlotTier)t + " look failed to compose"); continue; }
                        bodiesKept.Add(sh);
                        SpriteSheet psh;
                        if (s_portraits.TryGetValue(((SlotTier)t) + "_" + Key(Look(p, (SlotTier)t)), out psh)) portsKept.Add(psh);
                    }
                // Composed only so that the next Prune has something unreferenced to release.
                ComposePortrait(SlotTier.Silver, new[] { 5, 2, 4, 2 });   // a look nothing wears
                Prune();
                // A kept sheet must still be cached and still own its texture.
                foreach (var sh in bodiesKept)
                    if (!s_bodies.ContainsValue(sh) || sh.atlas == null || sh.atlas.texture == null) bad("prune dropped a stored ghost body " + sh.id);
                foreach (var sh in portsKept)
                    if (!s_portraits.ContainsValue(sh) || sh.atlas == null || sh.atlas.texture == null) bad("prune dropped a stored ghost portrait " + sh.id);
                foreach (var cl in clipsKept) if (!s_clips.ContainsValue(cl)) bad("prune freed a stored ghost portrait clip " + cl.name);
            }
        }
    }
}
