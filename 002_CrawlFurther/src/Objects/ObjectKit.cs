/*
 * Builds game prefabs from ObjectDef records and scatters their instances through dungeon rooms.
 * It also holds shared helpers that object code calls: vanilla sound lookup, discovery, one-time
 * tips and timed player buffs. Register picks the def's sprite sheet and clones either the
 * fountain prop or the projectile trap, then rebuilds its animation states, colliders and spawn
 * constraints. It records the result in Defs, Built and two reverse maps, and hooks every pooled
 * spawn to re-initialise the instance. OnRoomContent later decides per room what to place: a
 * forced debug list first, then each object's own chance, then a weighted pick filtered by floor,
 * environment, room kind and per-floor cap. Settings load lazily from their own config file, and
 * per-floor counts and buffs are cleared by OnFloorStart and OnGameStart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using CrawlFurther.Art;
using CrawlFurther.Compat;
using CrawlFurther.Monsters;
using CrawlFurther.UI;
using CrawlFurther.Util;
using ex2D;
using UnityEngine;
using Rng = UnityEngine.Random;

namespace CrawlFurther.Objects
{
    // Turns one ObjectDef into a game prefab:
    //  * a PROP - something to walk up to and use. Clone of the game's
    //    PropActionable_Fountain, so it gets the [E] indicator, the select
    //    reticle and use. Every state animates, Use returns to idle.
    //  * or a TRAP - clone of TrapProjectileSingle, which fires the damage-effect
    //    bullets.
    public static class ObjectKit
    {
        /// <summary>
        /// Keyed by ObjectDef.id and written by Register only after a successful build, in the same
        /// step as Built, so every id here also has a prefab in Built.
        /// </summary>
        public static readonly Dictionary<string, ObjectDef> Defs = new Dictionary<string, ObjectDef>();
        /// <summary>
        /// Prefab per def id; Register hands back the stored prefab when the id is already present,
        /// so a second def with the same id is never built.
        /// </summary>
        public static readonly Dictionary<string, GameObject> Built = new Dictionary<string, GameObject>();
        /// <summary>
        /// Reverse lookups used by DefOf: first by the exact prefab object, then by the name
        /// ModUtil.PrefabName gives for an object, matched against the prefab's name.
        /// </summary>
        static readonly Dictionary<GameObject, ObjectDef> s_byPrefab = new Dictionary<GameObject, ObjectDef>();
        static readonly Dictionary<string, ObjectDef> s_byName = new Dictionary<string, ObjectDef>();

        /// <summary>
        /// Null until Cfg has created the file, so it doubles as the "already loaded" flag; if
        /// creation throws it stays null and the next access tries again.
        /// </summary>
        private static ConfigFile s_cfg;
        private static ConfigEntry<bool> s_enabled;
        private static ConfigEntry<float> s_chance;
        private static ConfigEntry<float> s_second;
        private static ConfigEntry<string> s_force;

        /// <summary>
        /// When the entry could not be bound, spawning stays on.
        /// </summary>
        public static bool Enabled { get { Cfg(); return s_enabled == null || s_enabled.Value; } }
        /// <summary>
        /// Out-of-range config values are clamped, e.g. 1.5 reads as 1 and -0.2 as 0; the default
        /// 0.38 is used when the entry is missing.
        /// </summary>
        public static float RoomChance { get { Cfg(); return s_chance == null ? 0.38f : Mathf.Clamp01(s_chance.Value); } }
        public static float SecondChance { get { Cfg(); return s_second == null ? 0.12f : Mathf.Clamp01(s_second.Value); } }

        /// <summary>
        /// Called from every setting getter and from OnRoomContent, so the config is bound on first
        /// use rather than at load time.
        /// </summary>
        private static void Cfg()
        {
            if (s_cfg != null) return;
            try
            {
                // The true argument makes BepInEx write the file with defaults on creation, so a
                // first run produces an editable config.
                s_cfg = new ConfigFile(Path.Combine(Paths.ConfigPath, "CrawlFurther.Objects.cfg"), true);
                s_enabled = s_cfg.Bind("Spawning", "Enabled", true,
                    "Place the room objects mods add (traps, shrines, fonts...) in rooms.");
                s_chance = s_cfg.Bind("Spawning", "RoomChance", 0.38f,
                    "Chance that a room gets one mod object (0 to 1).");
                s_second = s_cfg.Bind("Spawning", "SecondChance", 0.12f,
                    "Chance that a room that got one gets a second one (0 to 1).");
                // Read directly in OnRoomContent; a non-empty value bypasses every normal spawn
                // rule.
                s_force = s_cfg.Bind("Debug", "Force", "",
                    "Testing: comma-separated object ids (e.g. HealFont,ChainHook). Every room that can "
                    + "hold an object gets one of these, ignoring floors, room kinds and caps. Empty = normal play.");
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Objects config: " + e.Message); }
        }

        /// <summary>
        /// True for prefabs and for any object that resolves through DefOf.
        /// </summary>
        public static bool IsMod(GameObject go) { return DefOf(go) != null; }
        public static ObjectDef DefOf(GameObject go)
        {
            // Null input resolves to no def instead of throwing.
            if (go == null) return null;
            ObjectDef d;
            if (s_byPrefab.TryGetValue(go, out d)) return d;
            return s_byName.TryGetValue(ModUtil.PrefabName(go), out d) ? d : null;
        }

        /// <summary>
        /// Builds one def into a prefab. It finds the art, clones and rebuilds the template, sets
        /// placement, runs the def's customize hook, records the prefab in the maps, installs the
        /// spawn hook and adds a vault page. It returns null on missing id, missing art or build
        /// failure.
        /// </summary>
        public static GameObject Register(ObjectDef d)
        {
            if (d == null || string.IsNullOrEmpty(d.id)) return null;
            // Repeated registration of an id returns the first prefab and ignores the new def.
            if (Built.ContainsKey(d.id)) return Built[d.id];
            // Without an explicit art name the sheet is looked up as "Obj" + id, e.g. id HealFont
            // looks for ObjHealFont.
            SpriteSheet sh = SpriteSheets.Get(d.art ?? ("Obj" + d.id));
            if (sh == null) { FurtherCore.Log.LogError("Object " + d.id + ": art " + d.art + " missing, not built"); return null; }

            GameObject go;
            // Only ObjKind.Trap builds a trap; every other kind builds the fountain-based prop.
            try { go = d.kind == ObjKind.Trap ? BuildTrap(d, sh) : BuildProp(d, sh); }
            catch (Exception e) { FurtherCore.Log.LogError("Object " + d.id + " build failed: " + e); return null; }
            if (go == null) return null;

            // Placement runs before customize, so a customize hook can still change the spawn
            // constraints it sets.
            Placement(go, d, sh);
            // A throwing customize hook is logged but does not stop the object from being
            // registered.
            if (d.customize != null) { try { d.customize(go); } catch (Exception e) { FurtherCore.Log.LogError("Object " + d.id + " customize: " + e); } }
            Defs[d.id] = d; Built[d.id] = go;
            s_byPrefab[go] = d; s_byName[go.name] = d;

            // Pooled instances are set up again on every spawn.
            FxFactory.OnSpawn[go] = inst =>
            {
                // Traps get no ModObject. Props reuse the component left from an earlier spawn or
                // add one, and Init is called again because the instance may come back from the
                // pool.
                if (d.kind != ObjKind.Trap) (inst.GetComponent<ModObject>() ?? inst.AddComponent<ModObject>()).Init(d);
                if (d.onSpawned != null) d.onSpawned(inst);
            };

            try
            {
                // The vault picture prefers a Vault anim, then Idle, then Active; with none of
                // these the page gets no clip.
                string shown = sh.Has("Vault") ? "Vault" : (sh.Has("Idle") ? "Idle" : (sh.Has("Active") ? "Active" : null));
                exSpriteAnimClip vc = shown != null
                    ? new ClipBuilder(sh, shown, go.name + "VaultClip").Loop().Build() : null;
                // the tip lines go on a second line of the same description
                string vd = d.vault;
                // Example: vault "A font", tip1 "Heals", tip2 "Once" gives "A font", a line break,
                // then "Heals. Once". With tip1 empty, tip2 is not shown at all.
                if (!string.IsNullOrEmpty(d.tip1)) vd = vd + "\n" + d.tip1 + (string.IsNullOrEmpty(d.tip2) ? string.Empty : ". " + d.tip2);
                // A failure here only logs a warning; the prefab is still registered and returned.
                Vault.AddObject(go, d.name, vd, vc, default(Vector2));
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Object " + d.id + " vault page: " + e.Message); }

            FurtherCore.Log.LogInfo("Object built: " + go.name + " (" + d.kind + ")");
            return go;
        }

        // ---------------------------------------------------------------- prop
        static exSpriteAnimClip Clip(SpriteSheet sh, string anim, string name, bool loop)
        {
            // Missing anims give a null clip; callers pass that on into states and clip lists.
            if (!sh.Has(anim)) return null;
            ClipBuilder b = new ClipBuilder(sh, anim, name);
            if (loop) b.Loop(); else b.Once();
            return b.Build();
        }
        /// <summary>
        /// Makes one state. It advances to next when its clip finishes only if next is set and time
        /// is zero or less; a positive time turns the finish transition off and is stored as the
        /// timed transition instead. All action lists start empty.
        /// </summary>
        static AnimState State(string name, exSpriteAnimClip clip, string next, AudioCue sound = null, float time = 0f)
        {
            return new AnimState
            {
                m_name = name, m_animation = clip, m_sound = sound,
                m_transitionOnFinish = !string.IsNullOrEmpty(next) && time <= 0f,
                m_nextState = next ?? string.Empty,
                m_turnOn = new List<GameObject>(), m_turnOff = new List<GameObject>(),
                m_animate = new List<AnimStateActionAnimate>(), m_actions = new List<AnimStateAction>(),
                m_transitionOnTime = new MinMaxRange(time)
            };
        }
        // Display settings copied from vanilla onto the cloned / own renderer,
        // exactly like the monster factory does.
        static void Skin(GameObject go, SpriteSheet sh, exSpriteAnimClip first)
        {
            // The renderer shows the first frame of the given clip, anchored bottom-centre with
            // the feet offset the monster factory computes for this sheet, so the art stands on
            // the object's position.
            exSprite s = go.GetComponent<exSprite>();
            if (s != null && first != null)
            {
                // Skipped entirely when the first clip is null, leaving the template's sprite in
                // place.
                s.SetSprite(sh.atlas, first.frameInfos[0].index, false);
                Renderer r = go.GetComponent<Renderer>();
                if (r != null) r.sharedMaterial = sh.atlas.material;
                s.anchor = exPlane.Anchor.BotCenter;
                s.useTextureOffset = false;
                s.offset = CrawlFurther.Monsters.MonsterFactory.FeetOffset(sh);
                s.color = Color.white;
            }
            ColorTinter tint = go.GetComponent<ColorTinter>();
            // The tint is reset even when no sprite was set.
            if (tint != null) R.Set(tint, "m_tint", eColour.NONE);
        }

        static GameObject BuildProp(ObjectDef d, SpriteSheet sh)
        {
            // The prop starts as a copy of PropActionable_Fountain renamed to the def's prefab
            // name; a missing template yields null, which Register treats as not built.
            GameObject go = FxFactory.Clone("PropActionable_Fountain", d.PrefabName);
            if (go == null) return null;
            FxFactory.Templates.Remove(d.PrefabName);

            // the fountain's own prop script plays the game's fountain water sound
            // on activate - remove it
            foreach (PropActionable pa in go.GetComponents<PropActionable>()) UnityEngine.Object.DestroyImmediate(pa);
            // the fountain's blob shadow was sized to its own basin
            Transform shadow = go.transform.Find("Shadow");
            // DestroyImmediate is used because this is a prefab being edited, not a live scene
            // object.
            if (shadow != null) UnityEngine.Object.DestroyImmediate(shadow.gameObject);

            // Idle is always the first state and the default animation, even if the sheet lacks an
            // Idle anim, in which case its clip is null.
            List<AnimState> states = new List<AnimState>();
            exSpriteAnimClip idle = Clip(sh, "Idle", go.name + "Idle", true);
            states.Add(State("Idle", idle, null));
            List<exSpriteAnimClip> clips = new List<exSpriteAnimClip> { idle };
            foreach (SheetAnim a in sh.manifest.anims)
            {
                // Idle is already added and Vault is only used for the vault page, so neither
                // becomes a state here.
                if (a.name == "Idle" || a.name == "Vault") continue;
                // Use always plays once; every other anim loops unless its name is in d.once.
                bool once = a.name == "Use" || d.once.Contains(a.name);
                string next;
                // d.then sets the follow-up state; otherwise Use returns to Idle and other anims
                // have none. Example: anims Idle, Active, Use with empty d.then give a looping
                // Active that stays, and a one-shot Use that goes back to Idle.
                if (!d.then.TryGetValue(a.name, out next)) next = a.name == "Use" ? "Idle" : null;
                exSpriteAnimClip clip = Clip(sh, a.name, go.name + a.name, !once);
                clips.Add(clip);
                states.Add(State(a.name, clip, next));
            }

            // The fountain's own states are replaced completely by the list built above.
            go.GetComponent<AnimStateMachine>().m_states = states;
            exSpriteAnimation anim = go.GetComponent<exSpriteAnimation>();
            anim.animations = clips;
            anim.defaultAnimation = idle;
            anim.playAutomatically = false;
            Skin(go, sh, idle);

            // The use box is 200 deep and centred 2 above the feet; it is enabled only for
            // ObjKind.Use, so other props cannot be used.
            BoxCollider box = go.GetComponent<BoxCollider>();
            if (box != null)
            {
                box.size = new Vector3(d.useBox.x, d.useBox.y, 200f);
                box.center = new Vector3(0f, 2f, 0f);
                box.enabled = d.kind == ObjKind.Use;
            }

            // The fountain's Body child holds the collider things bump into. Its
            // colliders are replaced by one of ObjectDef.bodySize, or the child is
            // dropped when that is zero.
            Transform body = go.transform.Find("Body");
            if (body != null)
            {
                // Only bodySize.x decides; zero or less removes the solid body so things walk
                // through the object.
                if (d.bodySize.x <= 0f) UnityEngine.Object.DestroyImmediate(body.gameObject);
                else
                {
                    // Every old collider on Body is removed before one box of the def's size is
                    // added, centred at bodyY.
                    foreach (Collider old in body.GetComponents<Collider>()) UnityEngine.Object.DestroyImmediate(old);
                    BoxCollider bc = body.gameObject.AddComponent<BoxCollider>();
                    bc.size = new Vector3(d.bodySize.x, d.bodySize.y, 200f);
                    bc.center = new Vector3(0f, d.bodyY, 0f);
                }
            }
            // the select reticle is sized to the fountain
            Transform reticle = go.transform.Find("Select_Reticule");
            if (reticle != null)
            {
                // The reticle sits 4 units above the highest opaque pixel of the idle art and
                // starts hidden.
                float top = TopOf(sh, "Idle");
                reticle.localPosition = new Vector3(0f, top + 4f, reticle.localPosition.z);
                reticle.gameObject.SetActive(false);
            }
            return go;
        }

        // Height above the feet of the topmost opaque pixel in the anim's first frame.
        public static float TopOf(SpriteSheet sh, string anim)
        {
            // Scans the first Idle frame row by row from the top of its cell and returns the
            // height of the first pixel with alpha over 0.1. Example: cell height 32 with the
            // first opaque pixel on row 10 gives 20. A missing anim, an empty anim or any error
            // gives 16.
            try
            {
                SheetAnim a = sh.Anim(anim);
                if (a == null || a.frames.Length == 0) return 16f;
                Texture2D tex = sh.atlas.texture;
                int cols = sh.manifest.cols, cw = sh.manifest.cellW, ch = sh.manifest.cellH;
                int idx = a.frames[0];
                // Cells are laid out left to right in rows; e.g. index 5 with 4 columns of 16x32
                // cells starts at x 16, y 32, counted from the texture's top, hence the flipped y
                // in the pixel read.
                int x0 = (idx % cols) * cw, y0 = (idx / cols) * ch;
                for (int y = 0; y < ch; y++) for (int x = 0; x < cw; x++)
                        if (tex.GetPixel(x0 + x, tex.height - 1 - (y0 + y)).a > 0.1f) return (ch - 2) - y;
            }
            catch { }
            return 16f;
        }

        // A floor TRAP: clone the game's projectile trap, fire the effect bullets.
        static GameObject BuildTrap(ObjectDef d, SpriteSheet sh)
        {
            // The trap starts as a copy of TrapProjectileSingle renamed to the def's prefab name.
            GameObject go = FxFactory.Clone("TrapProjectileSingle", d.PrefabName);
            if (go == null) return null;
            FxFactory.Templates.Remove(d.PrefabName);

            PropTrap trap = go.GetComponent<PropTrap>();
            AnimStateMachine asm = go.GetComponent<AnimStateMachine>();
            List<AnimState> old = asm.m_states;
            // The old state list is kept so the new states can reuse the vanilla trap's Activate,
            // Action and Deactivate sounds; a name with no matching state gives no sound.
            Func<string, AudioCue> sfx = n => { AnimState s = old.Find(x => x.m_name == n); return s == null ? null : s.m_sound; };

            exSpriteAnimClip inactive = Clip(sh, "Inactive", go.name + "Inactive", true);
            exSpriteAnimClip activate = Clip(sh, "Activate", go.name + "Activate", false);
            exSpriteAnimClip active = Clip(sh, "Active", go.name + "Active", true);
            exSpriteAnimClip deactivate = Clip(sh, "Deactivate", go.name + "Deactivate", false);
            // A sheet without Disabled reuses the Inactive clip, and that clip is then not added
            // to the clip list a second time.
            exSpriteAnimClip disabled = Clip(sh, "Disabled", go.name + "Disabled", true) ?? inactive;

            // Only the first entry of tmpl and of tmplFx is used, as the base for every attack and
            // every effect built below.
            List<AttackData> tmpl = R.Get<List<AttackData>>(trap, "m_attacks");
            List<DamageEffectData> tmplFx = R.Get<List<DamageEffectData>>(trap, "m_attackDamageEffects");
            List<AttackData> attacks = new List<AttackData>();
            List<DamageEffectData> fx = new List<DamageEffectData>();
            List<exSpriteAnimClip> clips = new List<exSpriteAnimClip> { inactive, activate, active, deactivate };
            if (disabled != inactive) clips.Add(disabled);

            // A def with no attacks gets one default ObjTrapAttack added to its own list, so the
            // def itself is changed.
            if (d.attacks.Count == 0) d.attacks.Add(new ObjTrapAttack());
            for (int n = 0; n < d.attacks.Count; n++)
            {
                ObjTrapAttack ta = d.attacks[n];
                // The clip name carries the attack index, so two attacks using the same anim still
                // get distinct clip names.
                ClipBuilder cb = new ClipBuilder(sh, ta.anim, go.name + ta.anim + n).Once();
                foreach (ObjEffect e in ta.effects)
                {
                    DamageEffectData dd = R.Clone(tmplFx[0]);
                    dd.m_object = e.fx;
                    dd.m_attach = e.attach;
                    dd.m_detatchOnAnimEnd = false;
                    dd.m_destroyOnAnimEnd = false;
                    dd.m_offsetX = new MinMaxRange(e.x);
                    dd.m_offsetY = new MinMaxRange(e.y);
                    dd.m_angle = new MinMaxRange(e.angle);
                    dd.m_spawnDelay = new MinMaxRange(e.delay);
                    dd.m_rotateOffsetX = true;
                    dd.m_spawnPoint = DamageEffectData.eSpawnPoint.EFFECTOR;
                    // Each effect adds an AnimAttack event on its frame, carrying the index the
                    // effect will have in the flat fx list shared by all attacks. Example: attack
                    // 0 with two effects uses 0 and 1, and attack 1's first effect uses 2.
                    cb.Ev(e.frame, "AnimAttack", fx.Count);
                    fx.Add(dd);
                }
                exSpriteAnimClip ac = cb.Build();
                clips.Add(ac);
                // Each attack plays its own built clip with no per-angle animations and uses the
                // def's cooldown.
                AttackData at = R.Clone(tmpl[0]);
                at.m_animationFront = ac;
                at.m_animAngles = new List<AttackDataAnimAngle>();
                at.m_cooldown = ta.cooldown;
                attacks.Add(at);
            }
            R.Set(trap, "m_attacks", attacks);
            R.Set(trap, "m_attackDamageEffects", fx);
            // Attacks run in list order and the combo position resets immediately.
            R.Set(trap, "m_attackOrderType", Attacks.eAttackOrderType.SEQUENTIAL);
            R.Set(trap, "m_comboResetTime", 0f);
            R.Set(trap, "m_directional", d.aims);
            // A def without angles gets an empty array.
            R.Set(trap, "m_attackAnglesList", d.angles ?? new float[0]);
            R.Set(trap, "m_attackAngleSnap", d.snap);
            R.Set(trap, "m_attackAngleInitial", d.startAngle);
            R.Set(trap, "m_attackSpawnNode", d.node);
            R.Set(trap, "m_difficulty", d.difficulty);
            R.Set(trap, "m_actionableIndicatorOffset", d.enterArrowY);
            // clear the vanilla aim-by-position lists
            R.Set(trap, "m_directionAttackOverride", new MinMaxRange[0]);
            R.Set(trap, "m_directionIndicatorOverride", new GameObject[0]);
            R.Set(trap, "m_showIndicator", d.aims);

            // The Action state plays only the first attack's clip and then returns to Active.
            // Activate and Deactivate also chain automatically, to Active and Inactive.
            asm.m_states = new List<AnimState>
            {
                State("Inactive", inactive, null),
                State("Activate", activate, "Active", sfx("Activate")),
                State("Active", active, null),
                State("Action", attacks[0].m_animationFront, "Active", sfx("Action")),
                State("Deactivate", deactivate, "Inactive", sfx("Deactivate")),
                State("Disabled", disabled, null)
            };
            exSpriteAnimation anim = go.GetComponent<exSpriteAnimation>();
            anim.animations = clips;
            anim.defaultAnimation = inactive;
            anim.playAutomatically = false;
            Skin(go, sh, inactive);

            // The vanilla Body box is kept, moved to the origin and resized. A zero body width
            // removes the child; a Body without a BoxCollider is left as it was.
            Transform body = go.transform.Find("Body");
            if (body != null)
            {
                BoxCollider box = body.GetComponent<BoxCollider>();
                if (d.bodySize.x <= 0f) UnityEngine.Object.DestroyImmediate(body.gameObject);
                else if (box != null)
                {
                    body.localPosition = new Vector3(0f, 0f, body.localPosition.z);
                    box.size = new Vector3(d.bodySize.x, d.bodySize.y, 150f);
                    box.center = new Vector3(0f, d.bodyY, 0f);
                }
            }
            return go;
        }

        // ------------------------------------------------------------ placement
        // Opaque pixels of the frame the object stands on, measured from that
        // frame's feet.
        public static Vector2 ArtExtent(SpriteSheet sh, string anim)
        {
            // Measures the first frame of the anim: half-width from the cell centre and height of
            // the top pixel, counting only pixels with alpha over 0.75. Example: 16-wide cell, so
            // mid is 8, opaque columns 3 to 12 give half 4.5, rounded up to 5. Missing art or an
            // error gives (8, 16).
            try
            {
                SheetAnim a = sh != null ? sh.Anim(anim) : null;
                if (a == null || a.frames.Length == 0) return new Vector2(8f, 16f);
                Texture2D tex = sh.atlas.texture;
                int cols = sh.manifest.cols, cw = sh.manifest.cellW, ch = sh.manifest.cellH;
                int idx = a.frames[0];
                int x0 = (idx % cols) * cw, y0 = (idx / cols) * ch;
                float half = 0f, top = 0f;
                // Integer division, so a 15-wide cell uses 7 as the centre.
                float mid = cw / 2;   // sprite pivot is the centre of the cell
                for (int y = 0; y < ch; y++) for (int x = 0; x < cw; x++)
                        if (tex.GetPixel(x0 + x, tex.height - 1 - (y0 + y)).a > 0.75f)
                        { half = Mathf.Max(half, Mathf.Abs(x + 0.5f - mid)); top = Mathf.Max(top, ch - 2 - y); }
                return new Vector2(Mathf.Ceil(half), top);
            }
            catch { return new Vector2(8f, 16f); }
        }

        // Spawn constraints keep the object's footprint off the walls:
        // centre objects go to the middle of the room, wall objects near a side
        // wall, everything else to corners or the centre.
        static void Placement(GameObject go, ObjectDef d, SpriteSheet sh)
        {
            // Objects without SpawnConstraints are left unplaced here; SelfCheck reports them.
            SpawnConstraints c = go.GetComponent<SpawnConstraints>();
            if (c == null) return;
            c.enabled = true;
            string art = d.kind == ObjKind.Trap ? "Inactive" : "Idle";
            Vector2 ext = ArtExtent(sh, art);
            // Example: art half-width 5 and body width 12 give max(5, 6) + 2 = 8.
            float half = Mathf.Max(ext.x, d.bodySize.x * 0.5f) + 2f;   // footprint + a little breathing room
            // Example: bodyY 0 and body height 4 give max(3, 0 + 2 + 2) = 4.
            float feetBelow = Mathf.Max(3f, d.bodyY + d.bodySize.y * 0.5f + 2f);
            // Example: art top 20 and a body reaching 4 give max(12, 4) + 2 = 14.
            float headroom = Mathf.Max(ext.y * 0.6f, d.bodyY + d.bodySize.y) + 2f;
            // Only usable props reserve half their use box so the player can reach it from the
            // side.
            float reach = d.kind == ObjKind.Use ? d.useBox.x * 0.5f : 0f;
            R.Set(c, "m_maxDuplicates", 0);   // the spawner adds its own per-prefab count
            R.Set(c, "m_snap", 1f);
            R.Set(c, "m_zDepth", 0f);
            switch (d.spawn.place)
            {
                // Wall objects favour corners only and stay within 50 of the walls, at least 6
                // away. With the worked values above: left and right 8 to 50, top 14 to 50, bottom
                // 6 to 50.
                case ObjPlace.Wall:
                    // on a side wall, a little up from the floor
                    R.Set(c, "m_cornerWeight", 7); R.Set(c, "m_centerWeight", 0);
                    R.Set(c, "m_distLeft", new MinMaxRange(Mathf.Max(6f, half), 50f));
                    R.Set(c, "m_distRight", new MinMaxRange(Mathf.Max(6f, half), 50f));
                    R.Set(c, "m_distTop", new MinMaxRange(Mathf.Max(6f, headroom), 50f));
                    R.Set(c, "m_distBottom", new MinMaxRange(Mathf.Max(6f, feetBelow), 50f));
                    R.Set(c, "m_nonSquareMaxDist", 45f);
                    break;
                // Centre objects keep at least 24 from the sides, or half + 12, or reach + 4 if
                // larger, e.g. 24 for half 8 and no reach.
                case ObjPlace.Centre:
                    // middle of the room
                    R.Set(c, "m_cornerWeight", 0); R.Set(c, "m_centerWeight", 5);
                    R.Set(c, "m_distLeft", new MinMaxRange(Mathf.Max(24f, half + 12f, reach + 4f), 1000f));
                    R.Set(c, "m_distRight", new MinMaxRange(Mathf.Max(24f, half + 12f, reach + 4f), 1000f));
                    R.Set(c, "m_distTop", new MinMaxRange(Mathf.Max(18f, headroom + 6f), 1000f));
                    R.Set(c, "m_distBottom", new MinMaxRange(Mathf.Max(18f, feetBelow + 6f), 1000f));
                    R.Set(c, "m_nonSquareMaxDist", 970f);
                    break;
                // Any other placement value weights corners and centre equally with a minimum
                // margin of 12 on each side.
                default:
                    R.Set(c, "m_cornerWeight", 2); R.Set(c, "m_centerWeight", 2);
                    R.Set(c, "m_distLeft", new MinMaxRange(Mathf.Max(12f, half), 1000f));
                    R.Set(c, "m_distRight", new MinMaxRange(Mathf.Max(12f, half), 1000f));
                    R.Set(c, "m_distTop", new MinMaxRange(Mathf.Max(12f, headroom), 1000f));
                    R.Set(c, "m_distBottom", new MinMaxRange(Mathf.Max(12f, feetBelow), 1000f));
                    R.Set(c, "m_nonSquareMaxDist", 970f);
                    break;
            }
            // All four corners are allowed as starting points and any angle is accepted for
            // non-square rooms.
            R.Set(c, "m_spawnFromTopLeft", true);
            R.Set(c, "m_spawnFromTopRight", true);
            R.Set(c, "m_spawnFromBottomLeft", true);
            R.Set(c, "m_spawnFromBottomRight", true);
            R.Set(c, "m_nonSquareAngleAllowed", new MinMaxRange(0f, 360f));
            R.Set(c, "m_debugRoomShape", null);
        }

        static readonly Dictionary<string, AudioCue> s_cues = new Dictionary<string, AudioCue>();
        /// <summary>
        /// Looks up a loaded AudioCue by exact name and caches the answer. A missing name is cached
        /// as null too, so the search and the warning happen only once per name.
        /// </summary>
        public static AudioCue Cue(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            AudioCue c;
            if (s_cues.TryGetValue(name, out c)) return c;
            // FindObjectsOfTypeAll also sees loaded assets that are not in the scene; the first
            // cue with the name wins.
            foreach (AudioCue cue in Resources.FindObjectsOfTypeAll<AudioCue>())
                if (cue.name == name) { c = cue; break; }
            if (c == null) FurtherCore.Log.LogWarning("ObjectKit: no vanilla sound " + name);
            s_cues[name] = c;
            return c;
        }
        /// <summary>
        /// Unknown cue names play nothing, and a failing playback is swallowed.
        /// </summary>
        public static void PlaySound(string cue, Transform at)
        {
            AudioCue c = Cue(cue);
            if (c == null) return;
            try { SystemAudio.Play(c, at); } catch { }
        }

        // A prop found by a human player feeds the Encyclopaedia and, where the
        // object has a secret, the secrets list.
        public static void Discovered(PlayerData pd, GameObject inst, ObjectDef d)
        {
            // Only human players count; d must not be null because its secret is read. Each step
            // swallows its own errors so one failure does not block the other.
            if (pd == null || pd.IsBot) return;
            try { SystemLibrary.OnEntryFound(pd, inst, null); } catch { }
            if (!string.IsNullOrEmpty(d.secret))
                try { Secrets.Found(d.secret); } catch { }
        }

        // The first time a player steps on an object, one tip line
        // in their own player colour on their own screen (the same box as the
        // monster tips). Once per object per player per visit to a room.
        static readonly HashSet<string>[] s_tipped = new HashSet<string>[8];
        /// <summary>
        /// Tip memory is one set of object ids per player slot, indexed by PlayerData.Id, so ids
        /// outside 0 to 7 never get tips. All sets are emptied when the current room changes.
        /// </summary>
        static Room s_tipRoom;
        public static void TipOnce(PlayerData pd, ObjectDef d, Component near)
        {
            if (pd == null || pd.IsBot || d == null || string.IsNullOrEmpty(d.tip1) || !MonsterTips.Enabled) return;
            int id = pd.Id;
            if (id < 0 || id >= s_tipped.Length) return;
            Room room = null;
            try { room = SystemLevel.GetCurrentRoom(); } catch { }
            // A failed room lookup counts as room null, which still triggers a clear when the
            // previous room was set.
            if (room != s_tipRoom) { s_tipRoom = room; foreach (var s in s_tipped) if (s != null) s.Clear(); }
            HashSet<string> seen = s_tipped[id] ?? (s_tipped[id] = new HashSet<string>());
            // HashSet.Add returns false for an id already tipped in this room, which ends the
            // call.
            if (!seen.Add(d.id)) return;

            Color col = Color.white;
            try { if (pd.Setup != null) col = pd.Setup.m_colourGUI; } catch { }
            // The player colour is forced fully opaque for the tip box.
            col.a = 1f;
            string who = null;
            try
            {
                // The player label appears only with more than one human, e.g. id 0 becomes P1.
                if (SystemPlayers.GetNumHumanPlayers() > 1) who = "P" + (id + 1);
            }
            catch { }
            // Title is "P2 - name" in multiplayer and just the name otherwise; a missing tip2
            // shows as empty.
            try { TipView.Get().Show(id, who != null ? who + " - " + d.name : d.name, d.tip1, d.tip2 ?? string.Empty, null, col); }
            catch (Exception e) { FurtherCore.Log.LogWarning("Object tip: " + e.Message); }
        }

        // Timed per-player boosts run through BuffTicker. An object says
        // "this player is stronger/faster for N seconds".
        class BuffRec { public PlayerData pd; public string source; public float until; public Action onEnd; }
        /// <summary>
        /// Active timed boosts; at most one record per player and source pair, enforced by Buff.
        /// </summary>
        static readonly List<BuffRec> s_buffs = new List<BuffRec>();
        /// <summary>
        /// Adds a coefficient modifier under source, e.g. mult 1.5 for 10 seconds. An existing buff
        /// from the same source is replaced; its modifiers and record are removed without running
        /// its onEnd. Seconds of zero or less give until -1, which TickBuffs never expires, so only
        /// Unbuff or ClearBuffs end it.
        /// </summary>
        public static void Buff(PlayerData pd, string source, PlayerModifier.eType type, float mult, float seconds, Action onEnd = null)
        {
            if (pd == null || pd.GameData == null) return;
            pd.GameData.RemoveModifiers(source);
            pd.GameData.AddBaseModifier(source, new PlayerModifier { m_modify = type,
                m_type = ValueModifier.eModifierType.COEFF, m_value = mult });
            BuffRec r = new BuffRec { pd = pd, source = source,
                until = seconds > 0f ? Time.time + seconds : -1f, onEnd = onEnd };
            s_buffs.RemoveAll(x => x.pd == pd && x.source == source);
            s_buffs.Add(r);
            BuffTicker.Ensure();
        }
        internal static void TickBuffs()
        {
            // Walks backwards because End removes entries from the list.
            for (int i = s_buffs.Count - 1; i >= 0; i--)
            {
                BuffRec r = s_buffs[i];
                if (r.until > 0f && Time.time >= r.until) End(i);
            }
        }
        static void End(int i)
        {
            // The record is removed before its modifiers are cleared and onEnd runs, and errors
            // from both are swallowed.
            BuffRec r = s_buffs[i];
            s_buffs.RemoveAt(i);
            try { if (r.pd != null && r.pd.GameData != null) r.pd.GameData.RemoveModifiers(r.source); } catch { }
            if (r.onEnd != null) { try { r.onEnd(); } catch { } }
        }
        /// <summary>
        /// Starts the enumerator on BuffTicker.Inst; a null enumerator starts nothing and returns
        /// null.
        /// </summary>
        public static Coroutine Run(IEnumerator e) { return e == null ? null : BuffTicker.Inst.StartCoroutine(e); }
        public static bool HasBuff(PlayerData pd, string source)
        {
            return s_buffs.Exists(x => x.pd == pd && x.source == source);
        }
        public static void Unbuff(PlayerData pd, string source)
        {
            for (int i = s_buffs.Count - 1; i >= 0; i--)
                if (s_buffs[i].pd == pd && s_buffs[i].source == source) End(i);
        }
        /// <summary>
        /// A null player ends every buff.
        /// </summary>
        public static void ClearBuffs(PlayerData pd)
        {
            for (int i = s_buffs.Count - 1; i >= 0; i--)
                if (pd == null || s_buffs[i].pd == pd) End(i);
        }
        /// <summary>
        /// Setting s_floor to -1 forces the next OnFloorStart to reset, even if the new game starts
        /// on the same level number.
        /// </summary>
        internal static void OnGameStart() { s_floor = -1; s_floorCount.Clear(); ClearBuffs(null); }

        static int s_floor = -1;
        static readonly Dictionary<string, int> s_floorCount = new Dictionary<string, int>();
        /// <summary>
        /// Acts only when the level number differs from the last one seen, so it is cheap to call
        /// once per room; a failing level lookup reads as level 0.
        /// </summary>
        internal static void OnFloorStart()
        {
            int lvl = 0;
            try { lvl = SystemGame.GetLevel(); } catch { }
            if (lvl == s_floor) return;
            s_floor = lvl;
            s_floorCount.Clear();
            ClearBuffs(null);
        }

        /// <summary>
        /// Matches the environment object's name by substring in the order Crypt, Mines, Caves;
        /// anything else, including no name, stays Dungeon. The raw name is returned.
        /// </summary>
        public static string EnvOf(out ObjEnv env)
        {
            env = ObjEnv.Dungeon;
            string n = string.Empty;
            try { Environment e = R.Get<Environment>(SystemLevel.Get, "m_environment"); n = e != null ? e.gameObject.name : string.Empty; } catch { }
            if (n.Contains("Crypt")) env = ObjEnv.Crypt;
            else if (n.Contains("Mines")) env = ObjEnv.Mines;
            else if (n.Contains("Caves")) env = ObjEnv.Caves;
            return n;
        }
        /// <summary>
        /// Builds room flags. Quiet is added when the room has none of Fight, Corridor or Statue;
        /// e.g. a stairs room with traps and no enemies is Trapped, Stairs and Quiet.
        /// </summary>
        public static ObjRoom KindOf(Room room)
        {
            ObjRoom k = 0;
            if (room.m_corridor) k |= ObjRoom.Corridor;
            if (room.m_hasEnemies) k |= ObjRoom.Fight;
            if (room.GetComponentInChildren<PropMonsterStatue>() != null) k |= ObjRoom.Statue;
            if (room.m_hasTraps) k |= ObjRoom.Trapped;
            if (room.HasStairs()) k |= ObjRoom.Stairs;
            if ((k & (ObjRoom.Fight | ObjRoom.Corridor | ObjRoom.Statue)) == 0) k |= ObjRoom.Quiet;
            return k;
        }

        internal static void OnRoomContent(SystemLevel lvl, Room room)
        {
            // Nothing spawns when disabled, with no built objects, or for a null room.
            if (!Enabled || room == null || Built.Count == 0) return;
            try { if (SystemMenu.GetAttractMode() || SystemMenu.GetChallengeMode()) return; } catch { }
            // Boss arenas, powerup rooms and portal rooms never get objects.
            if (CompatBosses.IsBossArena(room) || room.m_isPowerupRoom || room.m_isPortalRoom) return;
            // The map generator's root room is skipped as well.
            try { MapGenerator mg = R.Get<MapGenerator>(lvl, "m_mapGenerator"); if (mg != null && mg.GetRootRoom() == room) return; } catch { }
            // Called here so the first room of a new floor resets the per-floor counts and buffs
            // before any rolls.
            OnFloorStart();
            ObjRoom kind = KindOf(room); ObjEnv env; EnvOf(out env);
            int floor = 1; try { floor = SystemGame.GetLevel(); } catch { }
            Cfg();
            List<ObjectDef> forced = new List<ObjectDef>();
            // Ids are split on commas and trimmed; unknown ids are ignored. One forced def is
            // chosen at random and the normal rolls are skipped.
            if (s_force != null && !string.IsNullOrEmpty(s_force.Value))
                foreach (string id in s_force.Value.Split(','))
                { ObjectDef f; if (Defs.TryGetValue(id.Trim(), out f)) forced.Add(f); }
            if (forced.Count > 0) { Place(room, forced[Rng.Range(0, forced.Count)]); return; }

            // a regular per object roll - each keeps its own chance
            foreach (ObjectDef d in new List<ObjectDef>(Defs.Values))
                if (d.spawn != null && d.spawn.chance > 0f && Allowed(d, kind, env, floor)
                    && Rng.value < d.spawn.chance) { Place(room, d); return; }
            // With the defaults, about 38% of rooms get one pick and 0.38 × 0.12, about 4.6%, get
            // two. The second pick sees the count raised by the first placement.
            if (Rng.value >= RoomChance) return;
            int count = Rng.value < SecondChance ? 2 : 1;
            for (int i = 0; i < count; i++)
            {
                ObjectDef d = Pick(kind, env, floor);
                // No allowed object means the room stays empty.
                if (d == null) return;
                Place(room, d);
            }
        }
        /// <summary>
        /// A def passes when the floor is inside its inclusive range, its environments and room
        /// kinds overlap the current ones, and none of its excluded kinds apply. It must also not
        /// be over its per-floor cap, where zero or less means unlimited.
        /// </summary>
        static bool Allowed(ObjectDef d, ObjRoom kind, ObjEnv env, int floor)
        {
            ObjSpawn s = d.spawn;
            if (floor < s.minFloor || floor > s.maxFloor) return false;
            if ((s.env & env) == 0) return false;
            if ((s.rooms & kind) == 0) return false;
            if ((s.notRooms & kind) != 0) return false;
            // Corridors need Corridor named explicitly: a corridor with traps does not pass for a
            // def whose rooms only include Trapped.
            if ((kind & ObjRoom.Corridor) != 0 && (s.rooms & ObjRoom.Corridor) == 0) return false;
            int n; s_floorCount.TryGetValue(d.id, out n);
            return s.maxPerFloor <= 0 || n < s.maxPerFloor;
        }
        /// <summary>
        /// Weighted pick among allowed defs with positive weight. Example: weights 1 and 3 give
        /// total 4; a roll of 2.5 leaves 1.5 after the first and -1.5 after the second, so the
        /// second is chosen.
        /// </summary>
        static ObjectDef Pick(ObjRoom kind, ObjEnv env, int floor)
        {
            float total = 0f;
            List<ObjectDef> pool = new List<ObjectDef>();
            foreach (ObjectDef d in Defs.Values)
            {
                if (d.spawn == null || d.spawn.weight <= 0f) continue;
                if (!Allowed(d, kind, env, floor)) continue;
                pool.Add(d); total += d.spawn.weight;
            }
            if (pool.Count == 0) return null;
            float r = Rng.Range(0f, total);
            foreach (ObjectDef d in pool) { r -= d.spawn.weight; if (r <= 0f) return d; }
            // Reached only when float rounding leaves r above zero after the last subtraction.
            return pool[pool.Count - 1];
        }
        static GameObject Place(Room room, ObjectDef d)
        {
            // The per-floor count rises as soon as the first instance spawns.
            GameObject go = SpawnIn(d.id, room);
            if (go == null) return null;
            int n; s_floorCount.TryGetValue(d.id, out n); s_floorCount[d.id] = n + 1;
            // Paired objects spawn a second instance. When both carry ModObject they are linked to
            // each other; when the second fails, the first is despawned and nothing is returned.
            if (d.spawn.pair)
            {
                GameObject second = SpawnIn(d.id, room);
                ModObject a = go.GetComponent<ModObject>(), b = second != null ? second.GetComponent<ModObject>() : null;
                if (a != null && b != null) { a.partner = b; b.partner = a; }
                else if (second == null) { SystemPool.Despawn(go); return null; }   // pair - no lone one
            }
            return go;
        }
        public static GameObject SpawnIn(string id, Room room)
        {
            GameObject prefab;
            // Refuses boss arenas and ids that were never built; spawn errors are logged and give
            // null.
            if (room == null || CompatBosses.IsBossArena(room) || !Built.TryGetValue(id, out prefab)) return null;
            try { return room.SpawnInRoom(prefab); }
            catch (Exception e) { FurtherCore.Log.LogError("Object " + id + " spawn: " + e); return null; }
        }
        public static GameObject SpawnAt(string id, Room room, Vector2 pos)
        {
            GameObject prefab;
            if (room == null || CompatBosses.IsBossArena(room) || !Built.TryGetValue(id, out prefab)) return null;
            // The position is used at z 0.
            try { return room.SpawnInRoom(prefab, new Vector3(pos.x, pos.y, 0f)); }
            catch (Exception e) { FurtherCore.Log.LogError("Object " + id + " spawn: " + e); return null; }
        }

        // Self-test: every object exists, validates, and traps keep their
        // attack effects.
        public static void SelfCheck(Action<string> bad)
        {
            // Reports problems through the callback instead of throwing. A def without a prefab
            // skips its remaining checks, as does a trap without PropTrap.
            foreach (KeyValuePair<string, ObjectDef> p in Defs)
            {
                ObjectDef d = p.Value;
                GameObject go;
                if (!Built.TryGetValue(p.Key, out go) || go == null) { bad("object " + p.Key + " has no prefab"); continue; }
                if (string.IsNullOrEmpty(d.name) || string.IsNullOrEmpty(d.vault)) bad("object " + p.Key + " has no name or vault line");
                if (go.GetComponent<SpawnConstraints>() == null) bad("object " + p.Key + " has no SpawnConstraints");
                // the game's font cannot draw % { | } ~ [ ]
                foreach (string t in new[] { d.name, d.vault, d.tip1, d.tip2, d.actionText })
                    if (t != null && t.IndexOfAny("%{|}~[]".ToCharArray()) >= 0)
                        bad("object " + p.Key + " text has a forbidden character: " + t);
                // Tip lines are limited to 60 characters each.
                if (d.tip1 != null && d.tip1.Length > 60) bad("object " + p.Key + " tip1 longer than 60");
                if (d.tip2 != null && d.tip2.Length > 60) bad("object " + p.Key + " tip2 longer than 60");
                if (d.kind == ObjKind.Trap)
                {
                    PropTrap t = go.GetComponent<PropTrap>();
                    if (t == null) { bad("trap " + p.Key + " lost its PropTrap"); continue; }
                    List<DamageEffectData> fx = R.Get<List<DamageEffectData>>(t, "m_attackDamageEffects");
                    if (fx == null || fx.Count == 0 || fx.Exists(e => e.m_object == null))
                        bad("trap " + p.Key + " has a missing effect");
                    if (go.GetComponent<BotTrap>() == null) bad("trap " + p.Key + " has no BotTrap (bots could not use it)");
                }
                else
                {
                    // a plain clone of PropActionable_Fountain would hum the game's water sound
                    if (go.GetComponent<PropActionable>() != null) bad("object " + p.Key + " still has the vanilla PropActionable");
                    AnimStateMachine sm = go.GetComponent<AnimStateMachine>();
                    // GetStateId below zero means the state list has no Idle.
                    if (sm == null || sm.GetStateId("Idle") < 0) bad("object " + p.Key + " has no Idle state");
                }
            }
        }
    }
}
