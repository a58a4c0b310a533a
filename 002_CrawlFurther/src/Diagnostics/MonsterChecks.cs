using System;
using System.Collections.Generic;
using System.Reflection;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Diagnostics
{
    // Checks on the mod's built monsters: their clips, attacks, art and menu pictures.
    internal static class MonsterChecks
    {
        static HashSet<string> s_modMethods;

        static void Bad(string msg)  { SelfTest.Bad(msg);  }
        static void Note(string msg) { SelfTest.Note(msg); }

        // Every method name declared on a MonoBehaviour in the mod's assemblies.
        static HashSet<string> ModMethods()
        {
            if (s_modMethods != null) return s_modMethods;
            s_modMethods = new HashSet<string>();
            foreach (var asm in FurtherCore.Assemblies)
            foreach (var t in asm.GetTypes())
                if (typeof(MonoBehaviour).IsAssignableFrom(t)) AddMethods(t, s_modMethods);
            return s_modMethods;
        }

        static void AddMethods(Type t, HashSet<string> into)
        {
            for (var c = t; c != null && c != typeof(MonoBehaviour); c = c.BaseType)
                foreach (var m in c.GetMethods(BindingFlags.Public | BindingFlags.NonPublic |
                                                BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    into.Add(m.Name);
        }

        static void CheckClip(string who, Player p, SpriteSheet sheet, string field, bool required)
        {
            var clip = R.Get<exSpriteAnimClip>(p, field);
            if (clip == null) { if (required) Bad(who + " has no " + field); return; }
            if (clip.frameInfos == null || clip.frameInfos.Count == 0)
                { Bad(who + " " + field + " (" + clip.name + ") has no frames"); return; }

            // What it is actually drawn from -- the frame's atlas, not the prefab's.
            var atlas = clip.frameInfos[0].atlas;
            if (atlas == null) { Bad(who + " " + field + " has a frame with no atlas"); return; }

            if (field == "m_animationStatue")
            {
                if (SpriteSheets.ByAtlas(atlas) == null)
                    Bad(who + " statue clip " + clip.name + " still shows vanilla art");
            }
            else if (sheet != null && atlas != sheet.atlas)
            {
                Bad(who + " " + field + " (" + clip.name + ") is not drawn from its own sheet " + sheet.id);
            }
        }

        public static void CheckMonsters()
        {
            var mine = ModMethods();

            foreach (var kv in MonsterFactory.Built)
            {
                var p = kv.Value;
                if (p == null) { Bad(kv.Key + " is null"); continue; }

                Note(kv.Key + "  hp=" + R.Get<float>(p.GetComponent<Health>(), "m_healthMax")
                    + "  evolveCost=" + R.Get<float>(p, "m_evolveCost"));

                var spr = p.GetComponent<exSprite>();
                var sh  = spr != null ? SpriteSheets.ByAtlas(spr.atlas) : null;
                if (sh == null) Bad(kv.Key + " prefab sprite is not on a mod sheet (" +
                                    (spr != null && spr.atlas != null ? spr.atlas.name : "none") + ")");

                // Each clip must be drawn from the monster's own sheet; the statue clip must at
                // least be on a mod sheet.
                foreach (var f in new[] { "m_animationIdle", "m_animationRun",
                                          "m_animationDead", "m_animationStatue", "m_portraitAnim" })
                    CheckClip(kv.Key, p, sh, f, true);

                // A looping knockback clip never ends, so the monster stays stunned.
                var knock = R.Get<exSpriteAnimClip>(p, "m_animationKnockback");
                if (knock != null && knock.wrapMode == WrapMode.Loop)
                    Bad(kv.Key + " has a looping knockback clip (stun-lock)");

                // A menu can only draw a monster whose material is its sheet's.
                var mr = p.GetComponent<Renderer>();
                if (spr != null && mr != null && spr.atlas != null &&
                    mr.sharedMaterial != spr.atlas.material)
                    Bad(kv.Key + " renderer material is not its atlas material (menus would show wrong art)");

                var effects = Kit.Effects(p);
                var attacks = new List<AttackData>(Kit.Attacks(p));
                if (attacks.Count == 0) Bad(kv.Key + " has no attacks");

                // The special attack is kept apart from the attack list.
                if (R.Get<bool>(p, "m_hasSpecialAttack"))
                {
                    var sa = R.Get<AttackData>(p, "m_specialAttack");
                    if (sa == null) Bad(kv.Key + " has a special flag but no special attack");
                    else attacks.Add(sa);
                }

                // Every method an attack clip sends has to exist on the monster's own components, and
                // every effect index an attack fires has to resolve to a built effect instance.
                var receivers = new HashSet<string>(mine);
                foreach (var mb in p.GetComponents<MonoBehaviour>())
                    if (mb != null) AddMethods(mb.GetType(), receivers);

                foreach (var a in attacks)
                {
                    if (a == null) { Bad(kv.Key + " has a null attack entry"); continue; }
                    var clip = a.m_animationFront;
                    if (clip == null) { Bad(kv.Key + " attack with no clip"); continue; }
                    if (clip.frameInfos.Count == 0) Bad(kv.Key + " clip " + clip.name + " has no frames");

                    bool returns = ClipBuilder.HandedOff.Contains(clip);
                    foreach (var e in clip.eventInfos)
                    {
                        if (e.methodName == "AnimRun") returns = true;
                        if ((e.methodName == "AnimAttack" || e.methodName == "ModAmbush")
                            && (e.intParam < 0 || e.intParam >= effects.Count ||
                                effects[e.intParam].m_object == null))
                            Bad(kv.Key + " clip " + clip.name + " AnimAttack(" + e.intParam + ") has no effect");

                        if (!string.IsNullOrEmpty(e.methodName) && !receivers.Contains(e.methodName))
                            Bad(kv.Key + " clip " + clip.name + " sends '" + e.methodName +
                                "', which nothing on the monster receives");
                    }
                    if (!returns) Bad(kv.Key + " clip " + clip.name +
                        " never returns control (no AnimRun)");

                    Note("    " + clip.name + "  " + clip.frameInfos.Count + " frames, " +
                         clip.length.ToString("0.00") + "s, cd " + a.m_cooldown);
                }

                Note("    portrait offset " + p.m_portraitOffset + " evolve " + p.m_portraitOffsetEvolve);
            }
        }

        // ---- Portrait animations: the picture must stay inside the window it is played through ----

        // The windows a portrait is clipped to: the evolve-menu button and the portrait panel.
        static readonly Rect ButtonWindow   = new Rect(-19.045f, -6.05f, 38.09f, 12.10f);
        static readonly Rect PortraitWindow = new Rect(-4f, -6.4f, 10f, 12.8f);

        static string Name(Player p) { return p == null ? "null" : p.gameObject.name; }

        // Area of `win` covered by a monster's own art (cell `index` of `sh`) when it is drawn
        // by `spr` with `portraitOffset` at `scale`; `artArea` gets the art's whole area.
        static float InWindow(Player p, SpriteSheet sh, exSprite spr, int index,
                              Vector2 portraitOffset, float scale, Rect win, out float artArea)
        {
            artArea = 0f;
            int x, y, w, h;
            if (!MonsterFactory.Bounds(sh, index, out x, out y, out w, out h)) return 0f;
            var o = (spr.offset - portraitOffset) * scale;
            var r = new Rect(o.x + (x - sh.manifest.cellW * 0.5f) * scale,
                             o.y + y * scale, w * scale, h * scale);
            artArea = r.width * r.height;
            float ix = Mathf.Min(r.xMax, win.xMax) - Mathf.Max(r.xMin, win.xMin);
            float iy = Mathf.Min(r.yMax, win.yMax) - Mathf.Max(r.yMin, win.yMin);
            return (ix > 0f && iy > 0f) ? ix * iy : 0f;
        }

        public static void CheckPictures()
        {
            // Two monsters sharing a clip name, or two clips drawing the same first frame of the
            // same sheet, mean a player may be shown the wrong monster.
            var clipOwner = new Dictionary<string, string>();
            var frameOwner = new Dictionary<string, string>();
            int inspect = 0;

            foreach (var kv in MonsterFactory.Built)
            {
                var p = kv.Value;
                if (p == null) continue;
                var pic = kv.Key;
                var spr = p.GetComponent<exSprite>();
                var mr  = p.GetComponent<Renderer>();
                var sh  = spr != null ? SpriteSheets.ByAtlas(spr.atlas) : null;
                if (spr == null || mr == null || sh == null)
                    { Bad(pic + ": prefab sprite/renderer missing or not on a mod sheet"); continue; }
                inspect++;
                var atlasTex = sh.atlas.texture;

                if (mr.sharedMaterial == null || mr.sharedMaterial.mainTexture != atlasTex)
                    Bad(pic + ": renderer material texture is not its sheet's (" +
                        (mr.sharedMaterial == null ? "none" : mr.sharedMaterial.name) + ")");

                // A picture that is transparent or disabled would pass every check above and
                // show a player nothing at all.
                if (spr.color.a < 0.5f)               Bad(pic + ": prefab sprite colour alpha " + spr.color.a);
                if (!mr.enabled || !spr.enabled)      Bad(pic + ": prefab renderer or sprite disabled");
                if (spr.index < 0 || spr.index >= sh.atlas.elements.Length)
                    Bad(pic + ": prefab sprite index " + spr.index + " outside its sheet");

                // The prefab's offset must sit the monster's feet on its transform.
                var feet = MonsterFactory.FeetOffset(sh);
                if ((spr.offset - feet).sqrMagnitude > 0.001f)
                    Bad(pic + ": sprite offset " + spr.offset + " does not put the feet on the transform " + feet);

                foreach (var f in new[] { "m_animationIdle", "m_animationRun", "m_portraitAnim",
                                          "m_animationDead", "m_animationKnockback",
                                          "m_animationSpawn" })
                {
                    var clip = R.Get<exSpriteAnimClip>(p, f);
                    if (clip == null) continue;

                    foreach (var fr in clip.frameInfos)
                    {
                        if (fr.atlas == null || fr.atlas.texture != atlasTex)
                        {
                            Bad(pic + ": " + f + " (" + clip.name + ") has a frame on another texture (" +
                                (fr.atlas == null ? "none" : fr.atlas.name) + ")");
                            break; // one report per clip
                        }
                    }

                    string other;
                    if (clipOwner.TryGetValue(clip.name, out other) && other != pic)
                        Bad(pic + ": clip name '" + clip.name + "' (" + f + ") is also used by " + other);
                    else clipOwner[clip.name] = pic;

                    if (f == "m_animationIdle" || f == "m_portraitAnim" || f == "m_animationRun")
                    {
                        // Keyed by texture, first frame and field rather than by clip name.
                        var tag = clip.frameInfos.Count == 0
                            ? "empty:" + pic + ":" + f : atlasTex.GetInstanceID() + ":" + clip.frameInfos[0].index + ":" + f;
                        if (frameOwner.TryGetValue(tag, out other) && other != pic)
                            Bad(pic + ": " + f + " first frame is the same picture as " + other + "'s");
                        else frameOwner[tag] = pic;
                    }
                }

                // The evolve hands draw the prefab sprite, so it must show the Idle clip's first frame.
                var idle = R.Get<exSpriteAnimClip>(p, "m_animationIdle");
                if (idle != null && idle.frameInfos.Count > 0 &&
                    (spr.atlas != idle.frameInfos[0].atlas || spr.index != idle.frameInfos[0].index))
                    Bad(pic + ": the evolve hands draw the prefab sprite (" + spr.index +
                        "), which is not its Idle frame " + idle.frameInfos[0].index);

                var portrait = R.Get<exSpriteAnimClip>(p, "m_portraitAnim") ?? idle;
                var run      = R.Get<exSpriteAnimClip>(p, "m_animationRun");

                foreach (var e in new[] { new { what = "portrait", clip = portrait },
                                          new { what = "run",      clip = run } })
                {
                    if (e.clip == null || e.clip.frameInfos.Count == 0) continue;
                    float ownArea, inArea = InWindow(p, sh, spr, e.clip.frameInfos[0].index,
                                                     p.m_portraitOffsetEvolve, 1f, ButtonWindow, out ownArea);
                    if (inArea < 0.25f * Mathf.Min(ownArea, ButtonWindow.width * ButtonWindow.height))
                        Bad(pic + ": evolve-menu button shows only " + inArea.ToString("0") +
                            " px2 of its " + e.what + " art inside the 38x12 window");
                }
                if (portrait != null && portrait.frameInfos.Count > 0)
                {
                    float ownArea, inArea = InWindow(p, sh, spr, portrait.frameInfos[0].index,
                                                     p.m_portraitOffset, 0.8f, PortraitWindow, out ownArea);
                    if (inArea < 0.25f * Mathf.Min(ownArea, PortraitWindow.width * PortraitWindow.height))
                        Bad(pic + ": god-select/HUD portrait shows only " + inArea.ToString("0") +
                            " px2 of its art inside the 10x13 window");
                }
            }

            Note(inspect + " mod monsters: material, frames, clip names, portrait windows checked");
            MenuRoundTrip();
        }

        // Show every evolution link of every starting monster of every mod god through one
        // exSprite + one exClipping set up like the evolve-menu button, and check that the
        // monster actually drawn is the one whose link is being shown.
        static void MenuRoundTrip()
        {
            // The button lives under an inactive GameObject; the stage and the materials made
            // for it are destroyed afterwards.
            var stage = new GameObject("CrawlMod_SelfTestMenu");
            stage.SetActive(false);
            var made = new List<Material>();
            int links = 0;

            try
            {
                var host = new GameObject("Monster");
                host.transform.SetParent(stage.transform, false);
                host.AddComponent<MeshFilter>();
                var mr   = host.AddComponent<MeshRenderer>();
                var spr  = host.AddComponent<exSprite>();
                spr.anchor = exPlane.Anchor.BotCenter;
                var clip = host.AddComponent<exClipping>();
                clip.width  = ButtonWindow.width;    // 38.09
                clip.height = ButtonWindow.height;   // 12.10

                foreach (var god in DeityFactory.BuiltNames)
                {
                    var deity = SystemDeity.GetDeity(god);
                    if (deity == null) continue;

                    var list = new List<Player>();
                    foreach (var go in deity.GetStartingMonsters() ?? new GameObject[0])
                        if (go != null && go.GetComponent<Player>() != null) list.Add(go.GetComponent<Player>());

                    for (int i = 0; i < list.Count && i < 64; i++)
                    {
                        var from = list[i];
                        var evolveTo = from.GetEvolveTo() ?? new Player[0];
                        for (int s = 0; s < evolveTo.Length; s++)
                        {
                            var to = evolveTo[s];
                            if (to == null) continue;

                            // The evolution target must fit the menu's hand for its side, at the
                            // height of the monster it evolves from.
                            var toSpr = to.GetComponent<exSprite>();
                            var toSh  = toSpr != null ? SpriteSheets.ByAtlas(toSpr.atlas) : null;
                            float handH = EvolveHands.ArtHeight(from.GetComponent<exSprite>());
                            int hx, hy, hw, hh;
                            if (toSh != null && MonsterFactory.Bounds(toSh, toSpr.index, out hx, out hy, out hw, out hh))
                            {
                                float hs, hhi;
                                Vector2 hlo;
                                if (!EvolveHands.Fit(toSh.manifest.cellW, hx, hy, hw, hh,
                                         s == 0 ? -16f : 16.9f, handH, out hs, out hlo, out hhi))
                                    Bad(god + ": " + Name(to) + " does not fit the evolve menu's " +
                                        (s == 0 ? "left" : "right") + " hand");
                                else if (hs < 1f && hh * hs < handH - 0.01f)
                                    Bad(god + ": " + Name(to) + " is drawn shorter (" + (hh * hs).ToString("0.0") +
                                        ") than " + Name(from) + " (" + handH + ") in the evolve menu");
                                else
                                    Note("    " + Name(from) + " -> " + Name(to) + ": hand scale " + hs.ToString("0.###") +
                                         (hhi > 0f ? ", crosses the centre by " + hhi.ToString("0.0") : ""));
                            }

                            if (!list.Contains(to)) list.Add(to);
                            links++;

                            // Show the selected monster, then its evolution, as opening the menu does.
                            ShowInButton(from, spr, clip, mr, made);
                            ShowInButton(to,   spr, clip, mr, made);
                            Expect(god, from, to, "after evolving", spr, clip, mr);

                            // Swap back to the selected player's art in the SAME clip, as
                            // happens between two opens of the menu.
                            var back = clip.planeInfoList.Find(c => c.plane == spr);
                            if (back != null && back.material != null && back.material.mainTexture is Texture2D)
                            {
                                mr.sharedMaterial = back.material;
                                Material m2;
                                if (clip.textureToClipMaterialTable.TryGetValue(back.material.mainTexture as Texture2D, out m2))
                                    mr.material = m2;
                            }
                            ShowInButton(to, spr, clip, mr, made);
                            Expect(god, from, to, "after reopening the menu", spr, clip, mr);

                            // The evolution target must be drawn from its own sheet and must not
                            // show the same picture as the monster it evolves from.
                            var resSpr  = to.GetComponent<exSprite>();
                            var resMr   = to.GetComponent<Renderer>();
                            var fromSpr = from.GetComponent<exSprite>();
                            if (resSpr == null || resMr == null || resMr.sharedMaterial == null ||
                                resMr.sharedMaterial.mainTexture != resSpr.atlas.texture)
                                Bad(god + ": the evolve hand for " + Name(to) +
                                    " would draw another texture");
                            else if (fromSpr != null && fromSpr.atlas == resSpr.atlas && fromSpr.index == resSpr.index)
                                Bad(god + ": the evolve hand for " + Name(to) +
                                    " shows " + Name(from) + "'s picture");
                        }
                    }
                }

                foreach (var m in clip.clipMaterialList)
                    if (m != null && !made.Contains(m)) made.Add(m);
            }
            finally
            {
                foreach (var m in made) if (m != null) UnityEngine.Object.Destroy(m);
                UnityEngine.Object.Destroy(stage);
            }

            Note(links + " evolution links shown through the evolve-menu button path");
        }

        // Sets the monster's portrait on the button sprite and adds the sprite to the clip.
        static void ShowInButton(Player p, exSprite spr, exClipping clip, Renderer mr, List<Material> mats)
        {
            p.SetupPortrait(spr, true);
            clip.AddPlane(spr);
            if (Singleton<Constants>.Get != null)
                Utils.SetPalettedClipShader(p.GetComponent<Renderer>(), mr);

            var m = mr.sharedMaterial;
            if (m != null && !mats.Contains(m)) mats.Add(m);
        }

        static void Expect(string god, Player from, Player to, string when,
                           exSprite spr, exClipping clip, Renderer mr)
        {
            var toSpr = to.GetComponent<exSprite>();
            var mat = mr.sharedMaterial;

            if (toSpr == null || spr.atlas != toSpr.atlas)
            {
                Bad(god + ": " + Name(from) + " -> " + Name(to) + " " + when + ": menu sprite is on " +
                    (spr.atlas == null ? "no atlas" : spr.atlas.name));
                return;
            }
            if (mat == null || mat.mainTexture != toSpr.atlas.texture)
            {
                Bad(god + ": " + Name(from) + " -> " + Name(to) + " " + when + ": button draws texture " +
                    (mat == null || mat.mainTexture == null ? "none" : mat.mainTexture.name) +
                    " (shows another monster)");
                return;
            }

            // The button material must be one the clip made, or it gets no clip rect.
            if (!clip.clipMaterialList.Contains(mat))
                Bad(god + ": " + Name(from) + " -> " + Name(to) + " " + when + ": button material gets no clip rect (blank picture)");
        }
    }
}
