/*
 * Builds new monster prefabs by cloning vanilla Player prefabs and adapting them to a custom
 * sprite sheet, and adds a few events and a spawn hook around them. MonsterFactory.TryIndexVanilla
 * has to succeed before Build, because Build looks up its base prefab in that index.
 * LinkEvolutions runs after every def is built, since evolution targets may name other built
 * monsters. Build swaps the animation clips, rewrites every reference to the old clips, and fits
 * the sprite offset, portrait and hurtbox to the opaque pixels of the sheet cells. It then applies
 * stat overrides and tier tuning. Clones sit under one inactive, persistent holder object, and a
 * Harmony postfix on pool spawning runs per-template hooks that scaled effect templates inherit.
 */
using System;
using System.Collections.Generic;
using BepInEx.Bootstrap;
using CrawlFurther.Art;
using CrawlFurther.Combat;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    public static class MonsterEvents
    {
        public static event Action<Player> PlayerAwake;
        /// <summary>
        /// Calls each handler on its own, so an exception in one is logged and the remaining
        /// handlers still run.
        /// </summary>
        internal static void RaisePlayerAwake(Player p)
        {
            if (PlayerAwake == null) return;
            foreach (Action<Player> h in PlayerAwake.GetInvocationList())
                try { h(p); }
                catch (Exception e) { FurtherCore.Log.LogError("PlayerAwake handler failed: " + e); }
        }
        public static event Action<Player, GameObject, GameObject> AttackSpawned;
        internal static bool HasAttackSpawned { get { return AttackSpawned != null; } }
        /// <summary>
        /// There is no null guard on the event, so this may only be called while HasAttackSpawned
        /// is true. Each handler is isolated the same way as in RaisePlayerAwake.
        /// </summary>
        internal static void RaiseAttackSpawned(Player owner, GameObject instance, GameObject template)
        {
            foreach (Action<Player, GameObject, GameObject> h in AttackSpawned.GetInvocationList())
                try { h(owner, instance, template); }
                catch (Exception e) { FurtherCore.Log.LogError("AttackSpawned handler failed: " + e); }
        }
    }

    public static class MonsterFactory
    {
        static GameObject s_holder;
        /// <summary>
        /// Creates the holder on first use as an inactive object that survives scene loads. Because
        /// it is inactive, every clone parented under it stays inactive in the hierarchy whatever
        /// its own active flag. Unity's null check also recreates the holder if it has been
        /// destroyed.
        /// </summary>
        internal static GameObject Holder
        {
            get
            {
                if (s_holder == null)
                {
                    s_holder = new GameObject("CrawlMod_Prefabs");
                    s_holder.SetActive(false);
                    UnityEngine.Object.DontDestroyOnLoad(s_holder);
                }
                return s_holder;
            }
        }

        /// <summary>
        /// Fills s_vanilla from every loaded Player, assets included, keyed by object name. Finding
        /// "EnemyGnome" is taken as the sign that the prefabs are loaded. Once it is indexed, later
        /// calls return true at once. If it is missing, false is returned and the partial index is
        /// cleared again on the next try.
        /// </summary>
        internal static bool TryIndexVanilla()
        {
            if (s_vanilla.ContainsKey("EnemyGnome")) return true;
            s_vanilla.Clear();
            foreach (var p in Resources.FindObjectsOfTypeAll<Player>())
            {
                var name = p.gameObject.name;
                // Skips spawned instances, child objects and names already seen, so the first root
                // object with a given name wins.
                if (name.EndsWith("(Clone)") || p.transform.parent != null || s_vanilla.ContainsKey(name)) continue;
                s_vanilla[name] = p;
            }
            if (!s_vanilla.ContainsKey("EnemyGnome")) return false;
            FurtherCore.Log.LogInfo("Indexed " + s_vanilla.Count + " vanilla Player prefabs");
            return true;
        }

        public static Player FindVanilla(string name)
        {
            Player p;
            s_vanilla.TryGetValue(name, out p);
            return p;
        }

        public static GameObject ClonePrefab(GameObject prefab, string newName)
        {
            var wasActive = prefab.activeSelf;
            // Deactivating the source first makes Instantiate produce an inactive copy, so the
            // copy's components don't start before it is moved under the inactive holder. The
            // source's own flag is restored straight after.
            prefab.SetActive(false);
            var copy = UnityEngine.Object.Instantiate<GameObject>(prefab);
            prefab.SetActive(wasActive);
            copy.name = newName;
            copy.transform.SetParent(Holder.transform, false);
            // The copy takes the source's own active flag but stays inactive in the hierarchy
            // while it is parented under Holder.
            copy.SetActive(wasActive);
            return copy;
        }

        /// <summary>
        /// Returns null when the base prefab is not indexed. Order matters here. Reskin fills map
        /// with old-to-new clips before RemapReferences swaps every other reference to the old
        /// clips. sprite.offset is set before FitPortrait and FitHurtbox read it. The health
        /// override comes before ApplyTuning, so the tier multiplier applies to the overridden
        /// value. customize runs last among the tuning steps and can override any of it.
        /// </summary>
        public static Player Build(MonsterDef def)
        {
            var source = FindVanilla(def.basePrefab);
            if (source == null) { FurtherCore.Log.LogError("Base prefab not found: " + def.basePrefab); return null; }
            var go = ClonePrefab(source.gameObject, def.PrefabName);
            var p = go.GetComponent<Player>();
            // With no sheet, the clone keeps its vanilla art and skips the kit, effect scaling and
            // hurtbox fitting.
            var sheet = SpriteSheets.Get(def.art ?? def.id);
            var map = new Dictionary<UnityEngine.Object, UnityEngine.Object>();
            if (sheet != null)
            {
                Reskin(p, sheet, map, def.aliases, def.kit != null);
                var remapped = R.RemapReferences(go, map);
                FurtherCore.Log.LogInfo(def.id + ": remapped " + remapped + " clip references");
                var sprite = go.GetComponent<exSprite>();
                var idle = R.Get<exSpriteAnimClip>(p, "m_animationIdle");
                // Shows the first idle frame straight away, using the sheet's material and
                // anchored at the feet.
                if (sprite != null && idle != null && idle.frameInfos.Count > 0)
                {
                    sprite.SetSprite(sheet.atlas, idle.frameInfos[0].index, false);
                    var r = go.GetComponent<Renderer>();
                    if (r != null && sheet.atlas.material != null) r.sharedMaterial = sheet.atlas.material;
                    sprite.anchor = exPlane.Anchor.BotCenter;
                    sprite.offset = FeetOffset(sheet);
                }
                ReportUnmappedSprites(go, sheet);
                FitPortrait(p, sheet);
            }
            if (def.health > 0f)
            {
                var health = go.GetComponent<Health>();
                if (health != null) R.Set(health, "m_healthMax", def.health);
            }
            // Speed is only scaled when the multiplier differs from 1 by more than 0.001.
            if (Math.Abs(def.speedMult - 1f) > 0.001f)
            {
                var move = go.GetComponent<PlayerMovement>();
                if (move != null) R.Set(move, "m_speedMax", R.Get<float>(move, "m_speedMax") * def.speedMult);
            }
            // A negative evolveCost keeps the vanilla cost.
            if (def.evolveCost >= 0f) R.Set(p, "m_evolveCost", def.evolveCost);
            if (!def.keepEvolutions)
            {
                R.Set(p, "m_evolveTo", new Player[0]);
                // The element type of the cost override array is read from the field by
                // reflection, so an empty array of the right type can be stored.
                R.Set(p, "m_evolveToCostOverride", Array.CreateInstance(R.F(typeof(Player), "m_evolveToCostOverride").FieldType.GetElementType(), 0));
            }
            // A kit only runs when there is a sheet. If it throws, the error is logged and the
            // build carries on, with attacks keeping their vanilla clips, since Reskin leaves them
            // alone when a kit exists.
            if (def.kit != null && sheet != null)
            {
                try
                {
                    def.kit(p, sheet);
                    FurtherCore.Log.LogInfo(def.id + ": authored moveset installed");
                }
                catch (Exception e) { FurtherCore.Log.LogError(def.id + " kit failed: " + e); }
            }
            if (sheet != null)
            {
                float scale;
                // Effect offsets are only scaled when the sheet's art scale differs from 1.
                if (ArtScale.BySheet.TryGetValue(sheet.id, out scale) && Math.Abs(scale - 1f) > 0.001f) ScaleOffsets(p, scale);
                FitHurtbox(p, sheet);
            }
            ApplyTuning(def, p);
            if (def.customize != null)
            {
                try { def.customize(go, p); }
                catch (Exception e) { FurtherCore.Log.LogError(def.id + " customize failed: " + e); }
            }
            if (go.GetComponent<AudioCueSource>() == null) go.AddComponent<AudioCueSource>();
            if (def.traits != null) MonsterTraits.Register(def.PrefabName, def.traits);
            if (def.challenge != null) Challenges.Register(def.PrefabName, def.challenge);
            // Built is keyed by def.id, and building the same id again replaces the entry.
            Built[def.id] = p;
            FurtherCore.Log.LogInfo("Built monster " + def.PrefabName + " from " + def.basePrefab);
            return p;
        }

        /// <summary>
        /// Scales stats by the tier that TierRules derives from evolveCost. Damage is the tier
        /// damage times def.damageMult times the optional strength lookup, and tier 1 is also
        /// multiplied by StarterDamage. For instance, if Damage(tier) gave 1, damageMult were 1.2
        /// and there were no strength lookup, a tier 2 monster would record 1.2.
        /// </summary>
        static void ApplyTuning(MonsterDef def, Player p)
        {
            var tier = TierRules.Of(def.evolveCost);
            Tier[def.PrefabName] = tier;
            var damage = TierRules.Damage(tier) * def.damageMult * (TierRules.StrengthOf != null ? TierRules.StrengthOf(def.id) : 1f);
            if (tier == 1) damage *= TierRules.StarterDamage;
            var health = p.GetComponent<Health>();
            if (health != null)
            {
                var max = R.Get<float>(health, "m_healthMax") * TierRules.Health(tier);
                // Tier 1 health is floored at StarterMinHealth after the tier multiplier.
                R.Set(health, "m_healthMax", tier == 1 ? Math.Max(max, TierRules.StarterMinHealth) : max);
            }
            // A multiplier is only recorded for tier 2 and above, or when it differs from 1, so a
            // low-tier monster at exactly 1 gets no entry.
            if (tier >= 2 || Math.Abs(damage - 1f) > 0.001f) DamageMult[def.PrefabName] = damage;
            var charge = R.Get<float>(p, "m_specialAttackChargeTime");
            // Tier scaling only applies when the prefab already has a charge time. A
            // def.specialChargeTime above zero then replaces the result outright.
            if (charge > 0f) R.Set(p, "m_specialAttackChargeTime", charge * TierRules.SpecialCharge(tier));
            if (def.specialChargeTime > 0f) R.Set(p, "m_specialAttackChargeTime", def.specialChargeTime);
            if (Math.Abs(def.attackCooldownMult - 1f) > 0.001f)
                foreach (var attack in R.Get<List<AttackData>>(p, "m_attacks")) attack.m_cooldown *= def.attackCooldownMult;
            HitFloor.Apply(p, tier);
        }

        /// <summary>
        /// Second pass after every Build, so ids can point at monsters built later in the list.
        /// Each target is looked up among built monsters first, then among vanilla prefabs. Missing
        /// and repeated targets are logged and left out, and defs that were not built are skipped.
        /// The result replaces m_evolveTo whole, including any vanilla targets kept through
        /// keepEvolutions. def.evolveTo must not be null.
        /// </summary>
        public static void LinkEvolutions(IEnumerable<MonsterDef> defs)
        {
            foreach (var def in defs)
            {
                Player p;
                if (!Built.TryGetValue(def.id, out p)) continue;
                var targets = new List<Player>();
                foreach (var id in def.evolveTo)
                {
                    Player target;
                    if (!Built.TryGetValue(id, out target)) target = FindVanilla(id);
                    if (target == null) FurtherCore.Log.LogError(def.id + ": evolution target missing: " + id);
                    else if (targets.Contains(target)) FurtherCore.Log.LogError(def.id + ": evolution target listed twice: " + id);
                    else targets.Add(target);
                }
                R.Set(p, "m_evolveTo", targets.ToArray());
            }
        }

        /// <summary>
        /// Replaces each clip named in s_animFields with one made from the sheet and records
        /// old-to-new pairs in map. When the def has a kit, attack clips are left for the kit to
        /// set.
        /// </summary>
        static void Reskin(Player p, SpriteSheet sheet, Dictionary<UnityEngine.Object, UnityEngine.Object> map, Dictionary<string, string> aliases, bool hasKit)
        {
            foreach (var field in s_animFields)
            {
                var old = R.Get<exSpriteAnimClip>(p, field);
                // Spawn and knockback are only rebuilt when the vanilla prefab has them, and
                // statue only when the sheet draws one.
                if (old == null && (field == "m_animationSpawn" || field == "m_animationKnockback")) continue;
                if (field == "m_animationStatue" && !sheet.Has("Statue")) continue;
                // The slot comes from the field name, so "m_animationRun" gives "Run" and
                // m_portraitAnim gives "Portrait".
                var slot = field == "m_portraitAnim" ? "Portrait" : field.Substring("m_animation".Length);
                var anim = slot;
                if (anim == "Dead" && sheet.Has("Death")) anim = "Death";
                // These optional slots fall back to Idle when the sheet lacks them. Idle, Run and
                // Dead have no fallback and are skipped whenever MakeClip returns null.
                if (!sheet.Has(anim) && (field == "m_portraitAnim" || field == "m_animationKnockback" || field == "m_animationStatue" || field == "m_animationSpawn")) anim = "Idle";
                // The clip name uses slot rather than anim, so fallbacks still get distinct names.
                // For example, sheet "Bat" with slot "Portrait" gives "ModBat_Portrait" even when
                // the frames come from Idle.
                var clip = SpriteSheets.MakeClip(sheet, anim, old, ClipName(sheet, slot));
                if (clip == null) continue;
                // Death and knockback play once and stay on their last frame.
                if (anim == "Death" || field == "m_animationKnockback")
                {
                    clip.wrapMode = WrapMode.Once;
                    clip.stopAction = exSpriteAnimClip.StopAction.DoNothing;
                }
                if (old != null) map[old] = clip;
                R.Set(p, field, clip);
            }
            var attacks = R.Get<List<AttackData>>(p, "m_attacks");
            if (hasKit) return;
            string alias;
            for (var i = 0; i < attacks.Count; i++)
                RemapAttack(attacks[i], sheet, aliases.TryGetValue("Attack" + i, out alias) ? alias : "Attack" + i, map);
            if (R.Get<bool>(p, "m_hasSpecialAttack"))
                RemapAttack(R.Get<AttackData>(p, "m_specialAttack"), sheet, aliases.TryGetValue("Special", out alias) ? alias : "Special", map);
        }

        internal static string ClipName(SpriteSheet sheet, string slot) { return "Mod" + sheet.id + "_" + slot; }

        /// <summary>
        /// cellW is an int, so w/2 truncates and w*0.5f - w/2 is 0.5 for odd widths and 0 for even
        /// ones. For a 32-wide cell that gives 16 - 16 - 0.5 = -0.5, and for 33 it gives 0. The y
        /// offset sits one unit down.
        /// </summary>
        public static Vector2 FeetOffset(SpriteSheet sheet)
        {
            var w = sheet.manifest.cellW;
            return new Vector2(w * 0.5f - w / 2 - 0.5f, -1f);
        }

        /// <summary>
        /// Rebuilds an attack's front clip and each angle clip from anim, keeping their vanilla
        /// names, and maps old to new. If the sheet lacks anim, the vanilla frames stay.
        /// </summary>
        static void RemapAttack(AttackData attack, SpriteSheet sheet, string anim, Dictionary<UnityEngine.Object, UnityEngine.Object> map)
        {
            if (attack == null || attack.m_animationFront == null) return;
            var front = attack.m_animationFront;
            if (!sheet.Has(anim)) { FurtherCore.Log.LogWarning(sheet.id + ": no '" + anim + "' animation, keeping vanilla frames"); return; }
            var made = SpriteSheets.MakeClip(sheet, anim, front, front.name);
            map[front] = made;
            attack.m_animationFront = made;
            if (attack.m_animAngles == null) return;
            var index = 0;
            foreach (var angle in attack.m_animAngles)
            {
                var old = angle.m_animation;
                // The counter advances even on null angles, so N in anim_angleN matches the list
                // position. For example, the third angle of "Attack0" looks for "Attack0_angle2"
                // and otherwise uses "Attack0".
                var n = index++;
                if (old == null) continue;
                var name = anim + "_angle" + n;
                var clip = SpriteSheets.MakeClip(sheet, sheet.Has(name) ? name : anim, old, old.name);
                map[old] = clip;
                angle.m_animation = clip;
            }
        }

        /// <summary>
        /// Aims the portrait at a point 68% up the opaque bounds of the first portrait (or idle)
        /// frame, relative to the sprite offset and the cell's horizontal centre. The evolve
        /// portrait averages that point with the run frame's point and sits one unit lower. Frames
        /// from another atlas, or frames without bounds, leave the offsets unchanged. Errors are
        /// only logged as warnings.
        /// </summary>
        static void FitPortrait(Player p, SpriteSheet sheet)
        {
            try
            {
                var sprite = p.GetComponent<exSprite>();
                if (sprite == null || sheet == null) return;
                var clip = R.Get<exSpriteAnimClip>(p, "m_portraitAnim") ?? R.Get<exSpriteAnimClip>(p, "m_animationIdle");
                if (clip == null || clip.frameInfos.Count == 0 || clip.frameInfos[0].atlas != sheet.atlas) return;
                int x, y, w, h;
                if (!Bounds(sheet, clip.frameInfos[0].index, out x, out y, out w, out h)) return;
                float cx = x + w * 0.5f;
                float cy = y + h * 0.68f;
                // Worked example: bounds y 2 and h 20 give cy 15.6, and with sprite.offset.y at -1
                // that rounds from 14.6 to 15.
                p.m_portraitOffset = new Vector2(Mathf.Round(sprite.offset.x + cx - sheet.manifest.cellW * 0.5f), Mathf.Round(sprite.offset.y + cy));
                var run = R.Get<exSpriteAnimClip>(p, "m_animationRun");
                int rx, ry, rw, rh;
                if (run != null && run.frameInfos.Count > 0 && run.frameInfos[0].atlas == sheet.atlas && Bounds(sheet, run.frameInfos[0].index, out rx, out ry, out rw, out rh))
                {
                    cx = (cx + rx + rw * 0.5f) * 0.5f;
                    cy = (cy + ry + rh * 0.68f) * 0.5f;
                }
                p.m_portraitOffsetEvolve = new Vector2(Mathf.Round(sprite.offset.x + cx - sheet.manifest.cellW * 0.5f), Mathf.Round(sprite.offset.y + cy) - 1f);
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("FitPortrait " + sheet.id + ": " + e.Message); }
        }

        /// <summary>
        /// Returns false as soon as an enabled renderer either has no exSprite or has an enabled
        /// one. An object with no enabled renderers counts as invisible.
        /// </summary>
        static bool Invisible(GameObject t)
        {
            foreach (var r in t.GetComponentsInChildren<Renderer>(true))
            {
                if (!r.enabled) continue;
                var sprite = r.GetComponent<exSprite>();
                if (sprite == null || sprite.enabled) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a clone of t with its x and y scale multiplied by k, cached per template and per
        /// k to three decimals. A destroyed cached clone is rebuilt. The clone is registered as an
        /// effect template, inherits t's spawn hook, gets a matching scaled echo template when t
        /// has one, and is passed to Strike.KeepScale. With k = 1.5, a template named "Slash"
        /// yields "Slash_x150".
        /// </summary>
        static GameObject ScaledTemplate(GameObject t, float k)
        {
            if (t == null) return null;
            var key = t.GetInstanceID() + "|" + k.ToString("0.000");
            GameObject scaled;
            if (s_scaled.TryGetValue(key, out scaled) && scaled != null) return scaled;
            scaled = ClonePrefab(t, t.name + "_x" + Mathf.RoundToInt(k * 100f));
            var s = t.transform.localScale;
            scaled.transform.localScale = new Vector3(s.x * k, s.y * k, s.z);
            FxFactory.Templates[scaled.name] = scaled;
            Action<GameObject> hook;
            if (FxFactory.OnSpawn.TryGetValue(t, out hook)) FxFactory.OnSpawn[scaled] = hook;
            s_scaled[key] = scaled;
            GameObject echo;
            if (Patch_SpawnEffectEcho.EchoOf.TryGetValue(t, out echo) && echo != null) Patch_SpawnEffectEcho.EchoOf[scaled] = ScaledTemplate(echo, k);
            Strike.KeepScale(scaled);
            return scaled;
        }

        /// <summary>
        /// Multiplies both ends of a range built from r by the MinMaxRange copy constructor, rather
        /// than r itself. Null stays null.
        /// </summary>
        static MinMaxRange Scaled(MinMaxRange r, float k)
        {
            if (r == null) return null;
            var copy = new MinMaxRange(r);
            copy.m_min = copy.m_min * k;
            copy.m_max = copy.m_max * k;
            return copy;
        }

        /// <summary>
        /// Scales the offsets of each distinct damage effect by k, along with the attack spawn
        /// node. The seen set stops an effect listed twice from being scaled twice, which would
        /// give k squared. Effect objects are only swapped for scaled templates when they are
        /// attached or invisible.
        /// </summary>
        static void ScaleOffsets(Player p, float k)
        {
            var seen = new HashSet<DamageEffectData>();
            IEnumerable<DamageEffectData> effects = Kit.Effects(p);
            if (effects != null)
                foreach (var fx in effects)
                {
                    if (fx == null || !seen.Add(fx)) continue;
                    fx.m_offsetX = Scaled(fx.m_offsetX, k);
                    fx.m_offsetY = Scaled(fx.m_offsetY, k);
                    if (fx.m_object != null && (fx.m_attach || Invisible(fx.m_object))) fx.m_object = ScaledTemplate(fx.m_object, k);
                }
            R.Set(p, "m_attackSpawnNode", R.Get<Vector2>(p, "m_attackSpawnNode") * k);
            FurtherCore.Log.LogInfo(p.gameObject.name + ": effect offsets scaled x" + k.ToString("0.00"));
        }

        /// <summary>
        /// Resizes damageable child box colliders to 90% of the first idle frame's opaque bounds,
        /// at least 4 units per side, centred on those bounds. The work is done in each box
        /// transform's local space by dividing by its scale and subtracting its position, so boxes
        /// with near-zero scale are skipped.
        /// </summary>
        static void FitHurtbox(Player p, SpriteSheet sheet)
        {
            try
            {
                var sprite = p.GetComponent<exSprite>();
                var idle = R.Get<exSpriteAnimClip>(p, "m_animationIdle");
                if (sprite == null || idle == null || idle.frameInfos.Count == 0 || idle.frameInfos[0].atlas != sheet.atlas) return;
                int x, y, w, h;
                if (!Bounds(sheet, idle.frameInfos[0].index, out x, out y, out w, out h)) return;
                // Bounds that start more than 4 rows up are stretched down to row 2. For example,
                // y 6 and h 20 become y 2 and h 24.
                if (y > 4) { h += y - 2; y = 2; }
                var layer = LayerMask.NameToLayer("DamagablePlayer");
                foreach (var box in p.GetComponentsInChildren<BoxCollider>(true))
                {
                    var t = box.transform;
                    if (t == p.transform) continue;
                    // If the layer does not exist (-1), every non-root box is resized.
                    if (layer >= 0 && box.gameObject.layer != layer) continue;
                    var scale = t.localScale;
                    var pos = t.localPosition;
                    if (Mathf.Abs(scale.x) < 0.001f || Mathf.Abs(scale.y) < 0.001f) continue;
                    var cx = sprite.offset.x + x + w * 0.5f - sheet.manifest.cellW * 0.5f;
                    var cy = sprite.offset.y + y + h * 0.5f;
                    var bw = Mathf.Max(4f, w * 0.9f);
                    var bh = Mathf.Max(4f, h * 0.9f);
                    var before = new Vector2(box.size.x * scale.x, box.size.y * scale.y);
                    box.size = new Vector3(bw / scale.x, bh / scale.y, box.size.z);
                    box.center = new Vector3((cx - pos.x) / scale.x, (cy - pos.y) / scale.y, box.center.z);
                    FurtherCore.Log.LogInfo(p.gameObject.name + ": hurtbox " + before.x.ToString("0.0") + "x" + before.y.ToString("0.0") + " -> " + bw.ToString("0.0") + "x" + bh.ToString("0.0"));
                }
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("FitHurtbox " + sheet.id + ": " + e.Message); }
        }

        /// <summary>
        /// Computes, once per texture, the opaque pixel rectangle of every cell as {x, y, width,
        /// height}, measured from the cell's bottom-left corner. A pixel counts as opaque when its
        /// alpha is above 8. Cells that are fully transparent or fall outside the texture stay
        /// null. Cells are numbered row by row from the top-left, while pixel rows start at the
        /// bottom. So with 8 columns of 32x32 cells in a 256-high texture, cell 10 starts at x 64,
        /// y 192.
        /// </summary>
        static int[][] CellBounds(SpriteSheet sheet, Texture2D tex)
        {
            int[][] cells;
            if (s_cellBounds.TryGetValue(tex, out cells)) return cells;
            var m = sheet.manifest;
            var cols = m.cols;
            var rows = m.cellH > 0 ? tex.height / m.cellH : 0;
            cells = new int[Mathf.Max(0, cols * rows)][];
            var pixels = tex.GetPixels32(0);
            for (var cell = 0; cell < cells.Length; cell++)
            {
                var left = cell % cols * m.cellW;
                var bottom = tex.height - (cell / cols + 1) * m.cellH;
                if (left < 0 || bottom < 0 || left + m.cellW > tex.width) continue;
                int minX = int.MaxValue, minY = int.MaxValue, maxX = -1, maxY = -1;
                for (var row = 0; row < m.cellH; row++)
                {
                    var start = (bottom + row) * tex.width + left;
                    for (var col = 0; col < m.cellW; col++)
                    {
                        if (pixels[start + col].a <= 8) continue;
                        if (col < minX) minX = col;
                        if (col > maxX) maxX = col;
                        if (row < minY) minY = row;
                        if (row > maxY) maxY = row;
                    }
                }
                if (maxX >= 0) cells[cell] = new[] { minX, minY, maxX - minX + 1, maxY - minY + 1 };
            }
            s_cellBounds[tex] = cells;
            return cells;
        }

        /// <summary>
        /// Copies the cached rectangle of cell index. It outputs zeros and returns false for a
        /// missing sheet, atlas or texture, non-positive grid sizes, an out-of-range index, or an
        /// empty cell.
        /// </summary>
        public static bool Bounds(SpriteSheet sheet, int index, out int bx, out int by, out int bw, out int bh)
        {
            bx = by = bw = bh = 0;
            if (sheet == null || sheet.atlas == null) return false;
            var m = sheet.manifest;
            var tex = sheet.atlas.texture;
            if (tex == null || m.cols <= 0 || m.cellW <= 0 || m.cellH <= 0 || index < 0) return false;
            var cells = CellBounds(sheet, tex);
            if (index >= cells.Length || cells[index] == null) return false;
            var b = cells[index];
            bx = b[0];
            by = b[1];
            bw = b[2];
            bh = b[3];
            return true;
        }

        /// <summary>
        /// Warns about child sprites still drawing from the vanilla enemy atlas, since Build only
        /// resets the root sprite.
        /// </summary>
        static void ReportUnmappedSprites(GameObject go, SpriteSheet sheet)
        {
            foreach (var s in go.GetComponentsInChildren<exSprite>(true))
                if (s.gameObject != go && s.atlas != null && s.atlas.name == "AtlasEnemies")
                    FurtherCore.Log.LogWarning(sheet.id + ": child sprite '" + s.gameObject.name + "' still uses vanilla enemy art");
        }

        /// <summary>
        /// Root vanilla prefabs keyed by object name. Built is keyed by def.id, while DamageMult
        /// and Tier are keyed by prefab name.
        /// </summary>
        static readonly Dictionary<string, Player> s_vanilla = new Dictionary<string, Player>();
        public static readonly Dictionary<string, Player> Built = new Dictionary<string, Player>();
        public static readonly Dictionary<string, float> DamageMult = new Dictionary<string, float>();
        public static readonly Dictionary<string, int> Tier = new Dictionary<string, int>();
        static readonly string[] s_animFields = { "m_animationIdle", "m_animationRun", "m_animationDead", "m_animationKnockback", "m_animationStatue", "m_portraitAnim", "m_animationSpawn" };
        static readonly Dictionary<string, GameObject> s_scaled = new Dictionary<string, GameObject>();
        /// <summary>
        /// Bounds cache keyed by texture alone, so one texture is assumed to have a single grid
        /// layout.
        /// </summary>
        static readonly Dictionary<Texture2D, int[][]> s_cellBounds = new Dictionary<Texture2D, int[][]>();
    }

    [HarmonyPatch(typeof(SystemPool), "SpawnInternal")]
    static class Patch_SpawnHook
    {
        /// <summary>
        /// After the pool spawns prefab, runs the hook FxFactory.OnSpawn holds for that template on
        /// the new instance and logs any failure.
        /// </summary>
        static void Postfix(GameObject prefab, GameObject __result)
        {
            if (__result == null || prefab == null) return;
            if (FxFactory.OnSpawn.TryGetValue(prefab, out Action<GameObject> a) && a != null)
                try { a(__result); }
                catch (Exception e) { FurtherCore.Log.LogError("Spawn hook for " + prefab.name + " failed: " + e); }
        }
    }
}
