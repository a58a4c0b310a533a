using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Heroes;
using CrawlFurther.UI;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Gods
{
    // Clip, sprite and text helpers for the deity menu's own art (slot pips, origin pips, editor).
    // Clips are built once per sheet/anim and cached.
    public static class SlotArt
    {
        public static readonly Color Dim = new Color(0.557f, 0.463f, 0.314f, 1f);
        public static readonly Color Body = new Color(0.83f, 0.745f, 0.61f, 1f);
        public static readonly Color Silver = new Color(0.86f, 0.90f, 0.96f, 1f);
        public static readonly Color Gold = new Color(1f, 0.86f, 0.42f, 1f);
        public static readonly Color Bad = new Color(0.85f, 0.38f, 0.32f, 1f);

        // Every sheet the slot menu uses.
        public static readonly string[] Sheets = { "SlotPipSilver", "SlotPipGold", "SlotPipSilverLocked",
            "SlotPipGoldLocked", "ModSpellPip", "ModBothPip", "SlotLockOverlay", "EdArrow", "EdMark",
            "EdCell", "EdCorner", "EdCheck", "EvoBracket", "EvoHeader", "UnlockBanner" };
        static readonly Dictionary<string, exSpriteAnimClip> s_clips = new Dictionary<string, exSpriteAnimClip>();

        public static string Anim(SlotTier t) { return t == SlotTier.Gold ? "Gold" : "Silver"; }

        // A clip for a sheet's anim, looping or played once; null when the sheet or anim is missing.
        public static exSpriteAnimClip Clip(string sheet, string anim, bool loop = true)
        {
            string k = sheet + "/" + anim + (loop ? "" : "/once");
            exSpriteAnimClip c;
            if (s_clips.TryGetValue(k, out c) && c != null) return c;
            SpriteSheet rec = SpriteSheets.Get(sheet);
            if (rec == null || !rec.Has(anim)) return null;
            var b = new ClipBuilder(rec, anim, "ModUi_" + sheet + "_" + anim + (loop ? "" : "_Once"));
            c = (loop ? b.Loop() : b.Once()).Build();
            s_clips[k] = c;
            return c;
        }

        public static exSpriteAnimClip TierPip(SlotTier t, bool unlocked)
        {
            return t == SlotTier.Gold
                ? Clip(unlocked ? "SlotPipGold" : "SlotPipGoldLocked", "Idle")
                : Clip(unlocked ? "SlotPipSilver" : "SlotPipSilverLocked", "Idle");
        }

        // The pip for an origin: vanilla pip, tier pip, or the spell/both pips with a violet fallback.
        public static exSpriteAnimClip OriginPip(OriginDef def, MenuDeitySelectPlayer panel, string unlockId)
        {
            if (def == null || def.isVanilla) return ModIcons.VanillaPip(panel);
            if (def.tier != SlotTier.Common) return TierPip(def.tier, Unlocks.IsUnlocked(unlockId));
            switch (def.Kind)
            {
                case OriginKind.Spell: return Clip("ModSpellPip", "Idle") ?? ModIcons.VioletPip(panel);
                case OriginKind.WeaponAndSpell: return Clip("ModBothPip", "Idle") ?? ModIcons.VioletPip(panel);
                default: return ModIcons.VioletPip(panel);
            }
        }

        // A child sprite of `parent` playing `clip`; hidden when the clip can't render.
        public static exSprite Sprite(string name, Transform parent, Vector3 local, exSpriteAnimClip clip,
                                      exPlane.Anchor anchor = exPlane.Anchor.MidCenter)
        {
            var go = new GameObject(name);
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = local;
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            exSprite s = go.AddComponent<exSprite>();
            s.anchor = anchor;
            if (Alive(clip))
            {
                exSpriteAnimClip.FrameInfo f = clip.frameInfos[0];
                s.SetSprite(f.atlas, f.index);
                go.GetComponent<Renderer>().sharedMaterial = f.atlas.material;
                go.AddComponent<exSpriteAnimation>().Play(clip);
            }
            else go.GetComponent<Renderer>().enabled = false;
            return s;
        }

        // A clip that can render: every frame has a live atlas, texture and material.
        public static bool Alive(exSpriteAnimClip c)
        {
            if (c == null || c.frameInfos == null || c.frameInfos.Count == 0) return false;
            foreach (exSpriteAnimClip.FrameInfo f in c.frameInfos)
            {
                if (f == null || f.atlas == null || f.atlas.texture == null || f.atlas.material == null) return false;
            }
            return true;
        }

        // Play a clip on an animation after clearing destroyed clips and stale states from it, and
        // registering the clip's state and the clip itself. False when nothing was played.
        public static bool SafePlay(exSpriteAnimation an, exSpriteAnimClip clip)
        {
            if (an == null || !Alive(clip)) return false;
            try
            {
                an.GetAnimation(clip.name);
                an.animations.RemoveAll(c => c == null);
                Dictionary<string, exSpriteAnimState> map = s_states(an);
                if (map != null)
                {
                    List<string> dead = null;
                    foreach (KeyValuePair<string, exSpriteAnimState> kv in map)
                        if (kv.Value == null || kv.Value.clip == null)
                            (dead ?? (dead = new List<string>())).Add(kv.Key);
                    if (dead != null) foreach (string bad in dead) map.Remove(bad);

                    exSpriteAnimState st;
                    if (!map.TryGetValue(clip.name, out st) || st.clip != clip)
                        map[clip.name] = new exSpriteAnimState(clip.name, clip);
                }
                if (!an.animations.Contains(clip)) an.animations.Add(clip);
                exSpriteAnimState cur = an.GetCurrentAnimation();
                if (cur == null || cur.clip != clip || !an.IsPlaying())
                    an.Play(clip.name);
                return true;
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("SafePlay " + clip.name + ": " + e.Message); return false; }
        }

        // Switch a sprite to a clip, keeping its animation component.
        public static void Play(exSprite s, exSpriteAnimClip clip)
        {
            if (s == null || !Alive(clip)) return;
            s.GetComponent<Renderer>().enabled = true;
            exSpriteAnimation an = s.GetComponent<exSpriteAnimation>() ?? s.gameObject.AddComponent<exSpriteAnimation>();
            exSpriteAnimState cur = an.GetCurrentAnimation();
            if (cur != null && cur.clip == clip && an.IsPlaying()) return;
            s.SetSprite(clip.frameInfos[0].atlas, clip.frameInfos[0].index);
            s.GetComponent<Renderer>().sharedMaterial = clip.frameInfos[0].atlas.material;
            an.Play(clip);
        }

        // A TextMesh copied from an existing one (keeps its font/material/layer), with its
        // MenuPlayerColour recolourers and child objects removed.
        public static TextMesh Text(GameObject template, Transform parent, string name, Vector3 local,
                                    Color col, TextAnchor anchor)
        {
            var go = UnityEngine.Object.Instantiate(template);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = local;
            go.transform.localScale = Vector3.one;
            foreach (MenuPlayerColour colour in go.GetComponents<MenuPlayerColour>())
                UnityEngine.Object.Destroy(colour);
            foreach (Transform child in go.transform)
                UnityEngine.Object.Destroy(child.gameObject);
            go.SetActive(true);
            TextMesh tm = go.GetComponent<TextMesh>();
            tm.anchor = anchor;
            tm.alignment = anchor == TextAnchor.MiddleLeft || anchor == TextAnchor.UpperLeft ? TextAlignment.Left : TextAlignment.Center;
            tm.color = col;
            tm.text = "";
            return tm;
        }

        // One line that must fit the tile, shrunk when a longer name would run past the rim.
        static readonly Dictionary<TextMesh, float> s_nameSize = new Dictionary<TextMesh, float>();
        public static void FitName(TextMesh tm, string s, float maxWidth = 46f)
        {
            if (tm == null) return;
            float size;
            if (!s_nameSize.TryGetValue(tm, out size)) s_nameSize[tm] = size = tm.characterSize;
            tm.text = s ?? "";
            float w = TextWidth(tm, tm.text, size);
            if (w <= 0f) w = tm.text.Length * 5.5f * size; // font info unreadable: flat estimate
            tm.characterSize = w > maxWidth ? size * maxWidth / w : size;
        }

        // The string's width at this size, from the font's per-glyph advance times size/10;
        // 0 when the font can't be read.
        public static float TextWidth(TextMesh tm, string s, float size)
        {
            float w = 0f;
            try
            {
                Font f = tm.font;
                int fs = tm.fontSize > 0 ? tm.fontSize : f.fontSize;
                f.RequestCharactersInTexture(s, fs, tm.fontStyle);
                foreach (char c in s)
                {
                    CharacterInfo ci;
                    if (f.GetCharacterInfo(c, out ci, fs, tm.fontStyle)) w += ci.advance;
                }
                w *= size * 0.1f;
            }
            catch { w = 0f; }
            return w;
        }

        // Shrink an overflowing line to its width.
        public static void ShrinkToWidth(TextMesh tm, float maxWidth)
        {
            if (tm == null || string.IsNullOrEmpty(tm.text)) return;
            float w = TextWidth(tm, tm.text, tm.characterSize);
            if (w > maxWidth) tm.characterSize *= maxWidth / w;
        }

        public static void ResetName(TextMesh tm)
        {
            float size;
            if (tm != null && s_nameSize.TryGetValue(tm, out size)) tm.characterSize = size;
        }

        // Width of a string in the menu font, scaled by 0.8.
        public static float Width(string s)
        {
            return PauseTips.Width(s ?? "", false) * 0.8f;
        }

        public static Color Tier(SlotTier t) { return t == SlotTier.Gold ? Gold : Silver; }

        // "EnemyFrigidFaun_5" -> "FRIGID FAUN": the TipRegistry name when there is one, else the
        // prefab name split into words.
        public static string MonsterName(GameObject prefab)
        {
            if (prefab == null) return "";
            MonsterTip tip;
            if (TipRegistry.TryGet(prefab.name, out tip) && !string.IsNullOrEmpty(tip.name))
                return tip.name.ToUpper();
            string s = prefab.name;
            foreach (string drop in new[] { "Enemy", "Mod" })
                if (s.StartsWith(drop)) s = s.Substring(drop.Length);
            int under = s.IndexOf('_');
            if (under > 0) s = s.Substring(0, under);
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && char.IsUpper(s[i]) && !char.IsUpper(s[i - 1])) sb.Append(' ');
                sb.Append(s[i]);
            }
            return sb.ToString().ToUpper();
        }

        // Report every missing sheet the slot menu uses, and missing EdArrow anims.
        public static void SelfCheck(Action<string> bad)
        {
            foreach (string n in Sheets)
                if (SpriteSheets.Get(n) == null) bad("slot art missing: " + n);
            if (Clip("EdArrow", "Silver") == null || Clip("EdArrow", "Gold") == null)
                bad("slot art: EdArrow anims");
        }

        static readonly AccessTools.FieldRef<exSpriteAnimation, Dictionary<string, exSpriteAnimState>> s_states =
            AccessTools.FieldRefAccess<exSpriteAnimation, Dictionary<string, exSpriteAnimState>>("nameToState");
    }
}
