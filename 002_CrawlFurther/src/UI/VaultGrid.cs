using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.UI
{
    /// <summary>
    /// A Library category, drawn as a grid of identical cells instead of a list.
    ///
    ///     The list's own rows. No new text is made, and every cell is a real menu item: hover,
    ///     select, the arrow keys and a click all work as they do for the stock items.
    ///
    ///     The portraits are laid in that same column grid, and the rows scroll past a clip.
    ///
    ///     The heading, the description, the back button and the category's own summary.
    /// </summary>
    public static class VaultGrid
    {
        // The mod's categories are appended after the engine's own, whose values are 0..4.
        public const int Monsters = 0;
        public const int Weapons = 1;
        public const int Items = 2;
        public const int Objects = 3;
        public const int Achievements = 4;
        public const int FirstMod = 5;   // + index in the listed categories

        // The message of a category menu item the mod inserted.
        private const string ModMessage = "MsgCategoryMod";

        private const float Box = 10f;           // a portrait's extent
        private const float MinScale = 0.5f;     // a bigger portrait would overlap its neighbours
        // Weapons drawn in their idle stance get a fixed scale.
        private const float StanceScale = 0.8f;

        private static System.Type s_catType;
        private static MethodInfo s_getEntries;
        private static MethodInfo s_setMonsterNull;
        private static SpriteSheet s_icons;
        private static GameObject s_probe;

        // --- The right column -----------------------------------------------------------------

        private const float TextLeft = -32f;
        private const float TitleY = -14.5f;
        private const float DescTop = -20f;
        private const float RightOpen = 68f;
        private const float RightBesideBack = 40f; // a line that runs past the back button stays clear of it
        private const float BackRowTop = -51f;
        private const float ScreenBottom = -68f;
        private const float ButtonRowTop = -51f;

        // The category's own blurb, under the gold separator.
        private const float SummaryLeft = -65.3f;
        private const float SummaryTop = -10.1f;
        private const float SummaryLowest = -26f;
        private const float SummaryGap = 2f;

        // What the heading and the description were before they were moved, so they can be put back.
        private static Vector3 s_titlePos;
        private static Vector3 s_descPos;
        private static float s_wrap;
        private static TextAnchor s_titleAnchor;
        private static TextAnchor s_descAnchor;
        private static TextAlignment s_descAlign;
        private static bool s_saved;
        private static bool s_moved;     // whether it is off the right, so ordinary paths put it back

        // The cells the grid drew, known by identity.
        internal static readonly HashSet<int> Cells = new HashSet<int>();

        // --- The mod's categories ---------------------------------------------------------------

        private static readonly List<VaultCategory> s_listed = new List<VaultCategory>();

        // Where the new mark for a cell goes, beside the portrait.
        private static readonly Vector3 CellGemPos = new Vector3(-3.5f, 3.5f, -1.6f);

        // The same mark on a monster cell.
        private static readonly Vector3 MonsterCellGemPos = new Vector3(-3.5f, -3.5f, -1.6f);

        private struct Pic { public exAtlas atlas; public int index; }

        public static System.Type CatType
        {
            get { return s_catType ?? (s_catType = AccessTools.Inner(typeof(MenuLibrary), "eCategory")); }
        }

        public static int Category(MenuLibrary lib)
        {
            return Convert.ToInt32(R.Get<object>(lib, "m_category"));
        }

        public static bool IsGridCategory(int c)
        {
            return c == Weapons || c == Items || c == Objects || CategoryOf(c) != null;
        }

        public static bool ShowAchievements()
        {
            return SystemAchievements.Enabled && Constants.Platform == ePlatform.kPlatform_Android;
        }

        /// <summary>What this number means in the mod, or null where the engine's enum
        /// already names it.</summary>
        public static VaultCategory CategoryOf(int c)
        {
            int k = c - FirstMod;
            return k >= 0 && k < s_listed.Count ? s_listed[k] : null;
        }

        /// <summary>The entry for a category's menu item, found by its label.</summary>
        internal static VaultCategory CategoryOf(string label)
        {
            foreach (VaultCategory c in s_listed) if (c.label == label) return c;
            return null;
        }

        internal static int NumberOf(VaultCategory c)
        {
            int k = s_listed.IndexOf(c);
            return k < 0 ? -1 : FirstMod + k;
        }

        internal static bool AnyListed { get { return s_listed.Count > 0; } }

        private static SpriteSheet Icons
        {
            get { return s_icons ?? (s_icons = SpriteSheets.Get("VaultIcons")); }
        }

        // --- Data ------------------------------------------------------------------------------

        /// <summary>MenuLibrary.GetCategoryEntries, which is private.</summary>
        public static List<SystemLibrary.LibraryEntry> Entries(MenuLibrary lib, int cat)
        {
            if (s_getEntries == null)
                s_getEntries = AccessTools.Method(typeof(MenuLibrary), "GetCategoryEntries");
            return s_getEntries.Invoke(lib, new object[] { System.Enum.ToObject(CatType, cat) })
                   as List<SystemLibrary.LibraryEntry>;
        }

        // --- The category strip ------------------------------------------------------------------

        /// <summary>Decide what this visit's menu holds.</summary>
        internal static void OnAwake(MenuLibrary lib)
        {
            ModMark.OwnedBy<MenuItemLibraryMonster>();

            // The driver scrolls the current list; it is not per category.
            if (lib.GetComponent<VaultGridDriver>() == null)
                lib.gameObject.AddComponent<VaultGridDriver>().Init(lib);

            s_listed.Clear();

            // With the setting off the strip is what it always was.
            if (!UiSettings.VaultGrid) return;

            MenuTextMenu cats = R.Get<MenuTextMenu>(lib, "m_menuCategories");
            if (cats == null) return;

            LibraryEntries.SyncSecrets();

            foreach (VaultCategory c in Vault.Categories)
            {
                // Only a category with a page to list gets a tile.
                if (LibraryEntries.EntriesOf(c).Count == 0) continue;
                s_listed.Add(c);
                Insert(cats, c.label);
            }

            // The selection is clamped to this, so it must follow the item list.
            R.Set(cats, "m_maxItems", cats.m_itemsData.Count);

            lib.GetComponent<VaultGridDriver>().MakeStamps();
        }

        // Put a category's item in the strip, before the back button, once.
        private static void Insert(MenuTextMenu cats, string label)
        {
            foreach (MenuTextMenuItemData item in cats.m_itemsData)
                if (item.m_text == label) return;

            int at = cats.m_itemsData.FindIndex(d => d.m_message == "MsgBack");
            if (at < 0) at = cats.m_itemsData.Count;
            cats.m_itemsData.Insert(at, new MenuTextMenuItemData
            {
                m_text = label, m_enabled = true, m_visible = true, m_message = ModMessage,
                m_platforms = ePlatform.kPlatform_All
            });
        }

        // The strip's item for a category: by its label, or else by its place among the mod's items.
        private static MenuItemLibrary CategoryItem(MenuLibrary lib, VaultCategory c)
        {
            MenuTextMenu cats = R.Get<MenuTextMenu>(lib, "m_menuCategories");
            if (cats == null) return null;

            int k = s_listed.IndexOf(c);
            int n = 0;
            MenuItemLibrary byPlace = null;
            foreach (MenuItemLibrary it in cats.GetComponentsInChildren<MenuItemLibrary>())
            {
                if (it.GetText() == c.label) return it;
                if (R.Get<string>(it, "m_message") == ModMessage && n++ == k) byPlace = it;
            }
            return byPlace;
        }

        /// <summary>The mod's category the strip has selected, or null.</summary>
        internal static VaultCategory SelectedCategory(MenuLibrary lib)
        {
            MenuTextMenu cats = R.Get<MenuTextMenu>(lib, "m_menuCategories");
            if (cats == null) return null;

            VaultCategory byLabel = CategoryOf(cats.GetSelectedString());
            if (byLabel != null) return byLabel;

            List<MenuTextMenuItem> items = R.Get<List<MenuTextMenuItem>>(cats, "m_items");
            int sel = cats.GetSelectedId();
            if (items == null || sel < 0 || sel >= items.Count || items[sel] == null) return null;
            if (R.Get<string>(items[sel], "m_message") != ModMessage) return null;

            int k = 0;
            for (int i = 0; i < sel; i++)
                if (items[i] != null && R.Get<string>(items[i], "m_message") == ModMessage) k++;
            return k < s_listed.Count ? s_listed[k] : null;
        }

        internal static void OnEnterCategoryState(MenuLibrary lib)
        {
            // Keep the strip's new gems current as the player opens pages.
            foreach (VaultCategory c in s_listed)
            {
                MenuItemLibrary it = CategoryItem(lib, c);
                if (it != null) it.SetNew(LibraryEntries.HasNew(c));
            }

            VaultGridDriver drv = lib.GetComponent<VaultGridDriver>();
            if (drv != null) drv.GridMode = false;
        }

        // --- The grid ----------------------------------------------------------------------------

        /// <summary>Fill one category with cells and show the grid.</summary>
        internal static void Build(MenuLibrary lib, int cat)
        {
            VaultGridDriver drv = lib.GetComponent<VaultGridDriver>();
            VaultCategory custom = CategoryOf(cat);
            if (custom != null)
            {
                // The secrets category's pages are reread from its control; every other mod
                // category refreshes its pages.
                if (custom.secrets) LibraryEntries.SyncSecrets();
                else LibraryEntries.RefreshPages(custom);
            }

            R.Set(lib, "m_category", Enum.ToObject(CatType, cat));
            R.Get<MenuStateMachine>(lib, "m_states").SetState("Monster");

            MenuTextMenu picker = R.Get<MenuTextMenu>(lib, "m_menuItems");
            MenuTextMenu grid = R.Get<MenuTextMenu>(lib, "m_menuItemsMonster");
            MenuTextMenu achievements = R.Get<MenuTextMenu>(lib, "m_menuItemsAchievements");
            picker.Clear();
            grid.Clear();
            achievements.Clear();
            Cells.Clear();

            if (drv != null) drv.GridMode = true;

            List<SystemLibrary.LibraryEntry> entries = Entries(lib, cat);
            if (entries == null) return;

            // The first cell that was found is the one selected.
            int first = -1;
            for (int i = 0; i < entries.Count; i++)
            {
                SystemLibrary.LibraryEntry e = entries[i];
                var cell = grid.AddItem(new MenuTextMenuItemData
                {
                    m_enabled = true, m_visible = true, m_message = string.Empty
                }) as MenuItemLibraryMonster;
                if (cell == null) continue;
                Cells.Add(cell.GetInstanceID());

                // A failure on one entry is warned about and does not stop the menu.
                bool ok = false;
                try { ok = SetCell(cell, e, cat); }
                catch (Exception ex) { FurtherCore.Log.LogWarning("Vault cell " + e + ": " + ex.Message); }
                if (ok && first < 0) first = i;
            }

            grid.SetSelectedItem(first >= 0 ? first : 0);
        }

        // See ModMark: the gem is pinned to the cell.
        internal static void CellGem(MenuItemLibraryMonster cell, bool on, bool monsters)
        {
            if (cell == null) return;
            exSprite bg = on ? R.Get<exSprite>(cell, "m_background") : null;
            ModMark.Pin(cell.transform, monsters ? MonsterCellGemPos : CellGemPos,
                bg != null ? bg.GetComponent<Renderer>() : null, on);
        }

        internal static bool CellsMark(int cat)
        {
            return cat == Monsters || UiSettings.VaultGrid && IsGridCategory(cat);
        }

        // A cell is the entry's portrait, or an icon when it is undiscovered, locked or has no art.
        private static bool SetCell(MenuItemLibraryMonster cell, SystemLibrary.LibraryEntry e, int cat)
        {
            exSprite img = R.Get<exSprite>(cell, "m_image");
            MenuFlashEffect flash = R.Get<MenuFlashEffect>(cell, "m_flashEffect");
            GameObject newMark = R.Get<GameObject>(cell, "m_new");
            GameObject passed = R.Get<GameObject>(cell, "m_challengePassed");

            bool found = e.IsFound(string.Empty);
            R.Set(cell, "m_found", found);
            if (newMark != null) newMark.SetActive(e.IsNew(string.Empty));
            if (passed != null) passed.SetActive(false);
            if (flash != null)
            {
                flash.EndFlash();
                flash.StartFlash(R.Get<Color>(cell, found ? "m_textColor" : "m_textColorDisabled"),
                    R.Get<float>(cell, "m_textSize"));
            }

            Pic pic;
            bool ok;
            float scale = -1f;
            if (!found) ok = IconPic("Undiscovered", out pic);
            else if (cat >= FirstMod && LibraryEntries.IsLocked(e)) ok = IconPic("Locked", out pic);
            else
            {
                pic = default(Pic);
                ok = cat == Weapons && StancePic(e, out pic);
                if (ok) scale = StanceScale;
                else ok = EntryPic(e, cat, out pic);
                if (!ok) ok = IconPic("NoArt", out pic);
            }
            if (ok && img != null) Apply(img, pic, scale);

            VaultCategory custom = CategoryOf(cat);
            bool gem = custom != null && custom.secrets
                ? Secrets.IsFound(LibraryEntries.SecretOf(e))
                : found && LibraryEntries.IsMod(e);
            CellGem(cell, gem, false);

            // The stock cell's monster is cleared.
            if (s_setMonsterNull == null)
                s_setMonsterNull = AccessTools.Method(typeof(MenuItemLibraryMonster), "SetMonster",
                    new Type[] { typeof(Player) });
            s_setMonsterNull.Invoke(cell, new object[1]);
            return found;
        }

        private static bool IconPic(string anim, out Pic pic)
        {
            pic = default(Pic);
            SpriteSheet sheet = Icons;
            SheetAnim a = sheet != null ? sheet.Anim(anim) : null;
            if (a == null) return false;
            pic.atlas = sheet.atlas;
            pic.index = a.frames[0];
            return true;
        }

        /// <summary>
        /// Whether a clip's first frame has an atlas with a texture, a material and an element at
        /// its index.
        /// </summary>
        public static bool Alive(exSpriteAnimClip c)
        {
            if (c == null || c.frameInfos == null || c.frameInfos.Count == 0) return false;
            exAtlas a = c.frameInfos[0].atlas;
            return a != null && a.texture != null && a.material != null
                && a.elements != null && c.frameInfos[0].index >= 0
                && c.frameInfos[0].index < a.elements.Length;
        }

        private static bool FromClip(exSpriteAnimClip c, out Pic pic)
        {
            pic = default(Pic);
            if (!Alive(c)) return false;
            pic.atlas = c.frameInfos[0].atlas;
            pic.index = c.frameInfos[0].index;
            return true;
        }

        /// <summary>
        /// A weapon is shown as it would be held: the idle clip of the combo whose name matches the
        /// entry's type, else the only combo's, else the weapon's own idle clip.
        /// </summary>
        private static bool StancePic(SystemLibrary.LibraryEntry e, out Pic pic)
        {
            pic = default(Pic);

            Weapon w = e.m_prefab != null ? e.m_prefab.GetComponent<Weapon>() : null;
            if (w == null) return false;

            exSpriteAnimClip stance = null;
            if (w.m_combos != null && !string.IsNullOrEmpty(e.m_type))
            {
                foreach (Combo c in w.m_combos)
                    if (c != null && c.m_name == e.m_type) { stance = c.m_animationIdle; break; }
            }

            if (stance == null && w.m_combos != null && w.m_combos.Count == 1 && w.m_combos[0] != null)
                stance = w.m_combos[0].m_animationIdle;
            if (stance == null) stance = w.m_animationIdle;

            return FromClip(stance, out pic);
        }

        private static bool EntryPic(SystemLibrary.LibraryEntry e, int cat, out Pic pic)
        {
            // The entry's own portrait first.
            if (FromClip(e.m_portrait, out pic)) return true;

            GameObject prefab = e.m_prefab;
            if (prefab == null) return false;
            switch (cat)
            {
                case Weapons:
                {
                    Weapon weapon = prefab.GetComponent<Weapon>();
                    return weapon != null && FromClip(weapon.m_animationPurchasableBubble, out pic);
                }
                case Items:
                {
                    Powerup power = prefab.GetComponent<Powerup>();
                    return power != null && FromClip(power.GetPurchasableAnim(), out pic);
                }
                case Objects:
                {
                    exSpriteAnimClip clip = null;
                    AnimStateMachine anims = prefab.GetComponent<AnimStateMachine>();
                    if (anims != null)
                    {
                        try
                        {
                            int id = anims.GetStateId("Active");
                            if (id >= 0) clip = anims.GetStateAnimation(id);
                            if (clip == null) clip = anims.GetStateAnimation(0);
                        }
                        catch { }
                    }
                    if (clip == null)
                    {
                        exSpriteAnimation anim = prefab.GetComponent<exSpriteAnimation>();
                        if (anim != null) clip = anim.defaultAnimation;
                    }
                    if (FromClip(clip, out pic)) return true;

                    exSprite spr = prefab.GetComponent<exSprite>();
                    if (spr != null && spr.atlas != null && spr.index >= 0)
                    {
                        pic.atlas = spr.atlas;
                        pic.index = spr.index;
                        return true;
                    }
                    return false;
                }
                default:
                    return false;
            }
        }

        /// <summary>
        /// fixedScale: above 0 it is the scale used; otherwise the portrait is fitted to the box.
        /// The portrait's extent comes from MonsterFactory's bounds for the sheet where it knows
        /// them, else from the atlas element's trim rect.
        /// </summary>
        private static void Apply(exSprite img, Pic pic, float fixedScale)
        {
            img.SetSprite(pic.atlas, pic.index, false);
            Renderer r = img.GetComponent<Renderer>();
            if (r != null && pic.atlas.material != null) r.sharedMaterial = pic.atlas.material;

            // Every portrait is centred on the origin and positioned by its offset.
            img.anchor = exPlane.Anchor.MidCenter;
            img.useTextureOffset = false;
            img.color = Color.white;

            float w, h;
            float cx = 0f, cy = 0f;
            SpriteSheet sheet = SpriteSheets.ByAtlas(pic.atlas);
            int ix, iy, iw, ih;
            if (sheet != null && MonsterFactory.Bounds(sheet, pic.index, out ix, out iy, out iw, out ih))
            {
                w = iw; h = ih;
                cx = ix + iw * 0.5f - sheet.manifest.cellW * 0.5f;
                cy = iy + ih * 0.5f - sheet.manifest.cellH * 0.5f;
            }
            else
            {
                exAtlas.Element el = pic.atlas.elements[pic.index];
                w = el.trimRect.width; h = el.trimRect.height;
            }

            float f = fixedScale > 0f ? fixedScale
                    : Mathf.Clamp(Box / Mathf.Max(1f, Mathf.Max(w, h)), MinScale, 1f);
            // The scale is rounded down to a multiple of 1/16.
            f = Mathf.Floor(f * 16f) / 16f;
            img.scale = new Vector2(f, f);
            img.offset = new Vector2(-cx * f, -cy * f);

            // A cell inside the grid's clip box is added to it and given the paletted clip shader.
            exClipping clip = img.GetComponent<exClipping>();
            if (clip != null && r != null)
            {
                clip.AddPlane(img);
                if (s_probe == null)
                {
                    s_probe = new GameObject("CrawlMod_VaultShaderProbe");
                    s_probe.SetActive(false);
                    UnityEngine.Object.DontDestroyOnLoad(s_probe);
                    s_probe.AddComponent<MeshRenderer>();
                }
                Renderer probe = s_probe.GetComponent<Renderer>();
                probe.sharedMaterial = pic.atlas.material;
                if (Singleton<Constants>.Get != null)
                    Utils.SetPalettedClipShader(probe, r);
            }
        }

        // --- Category summary ---------------------------------------------------------------

        /// <summary>Remember where the heading and the description were, once.</summary>
        private static void Save(GUIText title, GUIText desc)
        {
            if (s_saved || title == null || desc == null) return;
            TextMesh tm = title.GetComponent<TextMesh>();
            TextMesh dm = desc.GetComponent<TextMesh>();
            s_titlePos = title.transform.localPosition;
            if (tm != null) s_titleAnchor = tm.anchor;
            s_descPos = desc.transform.localPosition;
            if (dm != null) { s_descAnchor = dm.anchor; s_descAlign = dm.alignment; }
            s_wrap = desc.GetWrapWidth();
            s_saved = true;
        }

        // Each line gets its own limit: one that reaches past the back button's row stays clear of it.
        private static TextFit.LineWidth Widths(float left, float top, float lineH)
        {
            return i => top - (i + 1) * lineH >= BackRowTop ? RightOpen - left : RightBesideBack - left;
        }

        private static int MaxLines(float top, float lineH)
        {
            return Mathf.Max(1, Mathf.FloorToInt((top - ScreenBottom) / lineH));
        }

        /// <summary>Show one entry's name and the description text Library already holds.</summary>
        internal static void ShowName(MenuLibrary lib, SystemLibrary.LibraryEntry e, int cat)
        {
            ShowPage(lib, NameOf(e, cat), null);
        }

        /// <summary>
        /// Show a name, and optionally a text. A null text keeps the description's own text; an
        /// empty one leaves the page empty.
        /// </summary>
        internal static void ShowPage(MenuLibrary lib, string name, string text)
        {
            GUIText title = R.Get<GUIText>(lib, "m_textTitleAchievement");
            GUIText desc = R.Get<GUIText>(lib, "m_textDescription");
            if (title == null || desc == null) return;
            Save(title, desc);
            s_moved = true;

            title.transform.localPosition = new Vector3(TextLeft, TitleY, s_titlePos.z);
            TextMesh tm = title.GetComponent<TextMesh>();
            if (tm != null) tm.anchor = TextAnchor.MiddleLeft;
            title.gameObject.SetActive(true);
            title.SetText((name ?? string.Empty).ToUpperInvariant());

            // A long name is fitted to the heading's width rather than cut off.
            if (tm != null) SlotArt.FitName(tm, tm.text, 100f);

            if (text == null)
            {
                if (!desc.gameObject.activeSelf) return;
                text = R.Get<string>(desc, "m_originalText") ?? string.Empty;
            }

            if (text.Length == 0) { desc.gameObject.SetActive(false); return; }
            desc.gameObject.SetActive(true);

            float lineH = TextFit.LineHeight(desc.GetComponent<TextMesh>());
            TextFit.Set(desc, text, new Vector2(TextLeft, DescTop), Widths(TextLeft, DescTop, lineH),
                MaxLines(DescTop, lineH));
        }

        /// <summary>
        /// A page's line with the challenge's passages under it, sorted by their keys. A passage
        /// that does not fit is dropped rather than run off the panel.
        /// </summary>
        internal static void ShowChallengePage(MenuLibrary lib, string name, string line,
            List<KeyValuePair<int, string>> challenge)
        {
            GUIText desc = R.Get<GUIText>(lib, "m_textDescription");
            TextMesh dm = desc != null ? desc.GetComponent<TextMesh>() : null;
            if (dm == null || challenge == null || challenge.Count == 0)
            {
                ShowPage(lib, name, line);
                return;
            }
            ShowPage(lib, name, string.Empty);

            float lineH = TextFit.LineHeight(dm);

            int max = Mathf.Max(1, Mathf.FloorToInt(31f / lineH));
            TextFit.LineWidth widths = i => 100f;
            List<string> lines = string.IsNullOrEmpty(line)
                ? new List<string>() : TextFit.Lines(dm, line, widths, 0);

            // The passages get what the line leaves, at least one line.
            int keep = Mathf.Max(1, max - lines.Count);
            if (max - keep <= 0) lines.Clear();
            else if (lines.Count > max - keep) lines = TextFit.Lines(dm, line, widths, max - keep);

            var shown = new List<KeyValuePair<int, string>>();
            foreach (KeyValuePair<int, string> c in challenge)
            {
                if (string.IsNullOrEmpty(c.Value)) continue;
                int n = TextFit.Lines(dm, c.Value, widths, 0).Count;
                int used = 0;
                foreach (KeyValuePair<int, string> s in shown) used += TextFit.Lines(dm, s.Value, widths, 0).Count;
                if (shown.Count > 0 && used + n > keep) continue;
                shown.Add(c);
            }
            shown.Sort((a, b) => a.Key.CompareTo(b.Key));
            foreach (KeyValuePair<int, string> c in shown) lines.Add(c.Value);

            desc.gameObject.SetActive(true);
            TextFit.Set(desc, string.Join("\n", lines.ToArray()), new Vector2(TextLeft, DescTop),
                widths, max);
        }

        /// <summary>
        /// Fit the category's own blurb under the category strip. Its top is taken from where the
        /// strip's rows end rather than fixed, clamped between SummaryLowest and SummaryTop.
        /// </summary>
        internal static void FitSummary(MenuLibrary lib)
        {
            GUIText sum = R.Get<GUIText>(lib, "m_textCategorySummary");
            if (sum == null || !sum.gameObject.activeSelf) return;
            string text = R.Get<string>(sum, "m_originalText");
            if (string.IsNullOrEmpty(text)) return;

            float lineH = TextFit.LineHeight(sum.GetComponent<TextMesh>());
            float top = SummaryTopFor(lib);

            TextFit.Set(sum, text, new Vector2(SummaryLeft, top), Widths(SummaryLeft, top, lineH),
                MaxLines(top, lineH));
        }

        private static float SummaryTopFor(MenuLibrary lib)
        {
            MenuTextMenu menu = R.Get<MenuTextMenu>(lib, "m_menuCategories");
            if (menu == null) return SummaryTop;
            float lo = float.MaxValue;
            foreach (Renderer r in menu.GetComponentsInChildren<Renderer>())
            {
                if (!r.enabled || !r.gameObject.activeInHierarchy) continue;
                float y = lib.transform.InverseTransformPoint(r.bounds.min).y;
                if (y < lo) lo = y;
            }
            if (lo == float.MaxValue) return SummaryTop;
            return Mathf.Clamp(lo - SummaryGap, SummaryLowest, SummaryTop);
        }

        /// <summary>Put the heading and the description back where vanilla had them.</summary>
        internal static void RestoreTitle(MenuLibrary lib)
        {
            if (!s_moved || !s_saved) return;
            GUIText title = R.Get<GUIText>(lib, "m_textTitleAchievement");
            GUIText desc = R.Get<GUIText>(lib, "m_textDescription");
            if (title != null)
            {
                title.transform.localPosition = s_titlePos;
                TextMesh tm = title.GetComponent<TextMesh>();
                if (tm != null) { tm.anchor = s_titleAnchor; SlotArt.ResetName(tm); }
            }
            if (desc != null)
            {
                desc.SetWrapWidth(s_wrap);
                desc.transform.localPosition = s_descPos;
                TextMesh tm = desc.GetComponent<TextMesh>();
                if (tm != null) { tm.anchor = s_descAnchor; tm.alignment = s_descAlign; }
            }
            s_moved = false;
        }

        private static string NameOf(SystemLibrary.LibraryEntry e, int cat)
        {
            if (!string.IsNullOrEmpty(e.m_name)) return e.m_name;
            if (e.m_prefab != null)
            {
                if (cat == Weapons)
                {
                    if (!string.IsNullOrEmpty(e.m_type)) return e.m_type;
                    Weapon w = e.m_prefab.GetComponent<Weapon>();
                    if (w != null && !string.IsNullOrEmpty(w.m_weaponName)) return w.m_weaponName;
                }
                if (cat == Items)
                {
                    Powerup p = e.m_prefab.GetComponent<Powerup>();
                    if (p != null && !string.IsNullOrEmpty(p.GetDisplayName())) return p.GetDisplayName();
                }
                return e.m_prefab.name;
            }
            return string.Empty;
        }

        // --- Self-check -----------------------------------------------------------------------

        /// <summary>
        /// The things this depends on are asked for once, and a miss is reported through the
        /// given callback.
        /// </summary>
        public static void SelfCheck(Action<string> bad)
        {
            if (SpriteSheets.Get("VaultIcons") == null)
                bad("VaultIcons art missing");
            foreach (VaultCategory c in Vault.Categories)
            {
                if (!string.IsNullOrEmpty(c.stamp) && SpriteSheets.Get(c.stamp) == null)
                    bad("vault category " + c.label + ": stamp " + c.stamp + " missing");
                if (c.summary == null) bad("vault category " + c.label + " has no summary");
            }
            if (CatType == null) bad("MenuLibrary.eCategory not found");

            if (AccessTools.Method(typeof(MenuItemLibraryMonster), "SetMonster",
                new Type[] { typeof(Player) }) == null)
                bad("MenuItemLibraryMonster.SetMonster(Player) not found");
            foreach (string f in new[]
            {
                "m_menuItems", "m_menuItemsMonster", "m_menuCategories",
                "m_textTitleAchievement", "m_textDescription", "m_textDescriptionMonster",
                "m_textCategorySummary", "m_spriteStamp", "m_category", "m_states"
            })
                if (AccessTools.Field(typeof(MenuLibrary), f) == null)
                    bad("MenuLibrary." + f + " not found");
            foreach (string f in new[] { "m_image", "m_flashEffect", "m_new", "m_challengePassed",
                "m_found", "m_background" })
                if (AccessTools.Field(typeof(MenuItemLibraryMonster), f) == null)
                    bad("MenuItemLibraryMonster." + f + " not found");
            foreach (string f in new[] { "m_items", "m_scrollOffset", "m_columns", "m_maxItems" })
                if (AccessTools.Field(typeof(MenuTextMenu), f) == null)
                    bad("MenuTextMenu." + f + " not found");
            if (AccessTools.Field(typeof(GUIText), "m_originalText") == null)
                bad("GUIText.m_originalText not found");
        }
    }
}
