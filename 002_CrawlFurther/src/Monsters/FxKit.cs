/*
 * Builds ready-to-place monster effect prefabs. Each builder clones a named template through
 * FxFactory, swaps in sprite-sheet art with ClipBuilder and Reskin, and rewrites motion, damage
 * and contact settings, reaching private fields through R.Set and R.Get. Most builders return null
 * when the template is missing, while TimedHit and Cloud return the bare clone when the art is
 * missing. Finisher, Weakened and EchoOf register their clones in FxFactory.Templates and copy the
 * template's FxFactory.OnSpawn hook so spawn-time setup carries over. EchoOf also records each
 * template-to-echo pair in Patch_SpawnEffectEcho.EchoOf, which FindEcho reads back.
 */
using System;
using CrawlFurther.Art;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    // The project language at the FX level. Atoms live in FxFactory; compound shots,
    // effects, sets and set pieces compose from those and return clones ready to place.
    public static class FxKit
    {
        /// <summary>
        /// Disables the object's ColorTinter if it has one, so the tinter stops acting on the
        /// reskinned art; an object without one is left unchanged.
        /// </summary>
        public static void NoTint(GameObject go)
        {
            ColorTinter t = go.GetComponent<ColorTinter>();
            if (t != null)
            {
                t.enabled = false;
            }
        }

        // The thrown thing: art reskin, anim loop, mover, contact. A knock not given keeps the
        // template's knockback.
        public static GameObject Projectile(
            string name, string vanilla, string art, string anim,
            float speed, float life, float damage, float knock = -1f, Status status = null, float statusChance = 1f,
            float accel = 0f, float speedMax = 0f, bool rotate = true, bool destroyOnHit = true)
        {
            SpriteSheet sheet = SpriteSheets.Get(art);
            GameObject go = FxFactory.Clone(vanilla, name);
            // A missing template yields null before any art work is done.
            if (go == null) return null;
            exSpriteAnimClip clip = new ClipBuilder(sheet, anim, name + "Fly").Loop().Build();
            FxFactory.Reskin(go, clip, sheet);
            FxFactory.SetEffect(go, false, life, 0f, 0f, null, null, null, null, rotate);
            // Clears the template's trail object on every mover, so the shot leaves no trail
            // behind it.
            foreach (ParticleMotion pm in go.GetComponents<ParticleMotion>())
            {
                R.Set(pm, "m_trailObject", null);
            }
            FxFactory.SetMotion(go, speed, accel, speedMax, null, 50f, 0f, null, -1f, true, -1f);
            FxFactory.SetDamage(go, damage, -1f, knock, status, statusChance, -1f, true, null, true);
            FxFactory.SetContacts(go, destroyOnHit, null, false);
            // Removes contact entries that would spawn a StatusZone on hit, so status reaches the
            // target only through the status passed to SetDamage above; other on-hit spawns are
            // kept.
            DamageEffect dmg = go.GetComponent<DamageEffect>();
            if (dmg != null && dmg.m_contactData != null)
            {
                foreach (ContactData cd in dmg.m_contactData)
                {
                    if (cd != null && cd.m_spawnOnHit != null && cd.m_spawnOnHit.GetComponent<StatusZone>() != null)
                    {
                        cd.m_spawnOnHit = null;
                    }
                }
            }
            ImpactFx.ThemeProjectile(go, art);
            NoTint(go);
            return go;
        }

        // Melee swung by an actor: a vanilla swing with its damage and contact params rewritten.
        public static GameObject Swipe(string name, string vanilla,
            float damage, float knock, Status status = null, float statusChance = 1f, float stun = -1f)
        {
            // Only damage, knockback, status and stun are rewritten; the swing keeps the vanilla
            // template's art, motion and contacts.
            GameObject go = FxFactory.Clone(vanilla, name);
            if (go == null) return null;
            FxFactory.SetDamage(go, damage, -1f, knock, status, statusChance, stun, null, null, true);
            return go;
        }

        // A body hitbox riding a node: rate re-opens its touch so a sustained body hurts.
        public static GameObject BodyHit(string name, float damage, float rate, float knock, float life,
            Status status = null, float statusChance = 1f)
        {
            // Every body hitbox clones the same fixed template, so its collider shape comes from
            // that template; only life, damage, rate and knockback are set here.
            GameObject go = FxFactory.Clone("DamageGiantRatAttack", name);
            if (go == null) return null;
            FxFactory.SetEffect(go, false, life, 0f, 0f, null, null, null, null, null);
            FxFactory.SetDamage(go, damage, rate, knock, status, statusChance, -1f, null, null, true);
            return go;
        }

        // Art for presentation: a frame clip on an inert Effect that never damages.
        // durations sets the per-frame timing of the clip.
        public static GameObject Visual(string name, string art, string anim, bool loop = false, float lifetime = 0f,
            params float[] durations)
        {
            SpriteSheet sheet = SpriteSheets.Get(art);
            // Unlike Projectile, missing art is checked up front: a warning is logged and null is
            // returned, so callers must handle the case of no visual.
            if (sheet == null || !sheet.Has(anim))
            {
                FurtherCore.Log.LogWarning("Visual " + name + ": missing " + art + "/" + anim);
                return null;
            }
            ClipBuilder b = new ClipBuilder(sheet, anim, name + "Clip");
            // Loop and Once are exclusive, and the same loop flag is also passed on to
            // FxFactory.Visual along with lifetime.
            if (loop) b.Loop(); else b.Once();
            // An empty or null durations array leaves the clip's default frame timing.
            if (durations != null && durations.Length > 0) b.Durations(durations);
            return FxFactory.Visual(name, sheet, b.Build(), loop, lifetime);
        }

        // A drawn wind-up and a hitbox that lives only over its damage frames.
        // durations carries the clip's frame timings; colliderScale widens the hitbox
        // around its centered artwork. A knock not given keeps the template's knockback.
        public static GameObject TimedHit(string name, string vanilla, string art, string anim,
            int onFrame, int offFrame, float damage, float knock = -1f,
            Status status = null, float statusChance = 1f, float rate = 0f, float colliderScale = 1f,
            float[] durations = null, bool canFlip = true)
        {
            SpriteSheet sheet = SpriteSheets.Get(art);
            GameObject go = FxFactory.Clone(vanilla, name);
            // With missing art the plain clone is returned unchanged, with none of the settings
            // below applied.
            if (go == null || sheet == null) return go;
            FxFactory.StripChildren(go);
            // The hitbox is driven by animation events. With onFrame 3 and offFrame 6, the damage
            // switches on when frame 3 is reached and off when frame 6 is reached, so nothing
            // outside that window can hurt.
            ClipBuilder bb = new ClipBuilder(sheet, anim, name + "Clip").Once()
                .Ev(onFrame, "AnimDamageOn").Ev(offFrame, "AnimDamageOff");
            if (durations != null) bb.Durations(durations);
            FxFactory.Reskin(go, bb.Build(), sheet);
            exSprite fxSp = go.GetComponent<exSprite>();
            if (fxSp != null)
            {
                // Anchoring at bottom center with a zero offset puts the base of the art on the
                // effect's position.
                fxSp.anchor = exPlane.Anchor.BotCenter;
                fxSp.offset = Vector2.zero;
            }
            FxFactory.SetEffect(go, true, 0f, 0f, 0f, null, null, canFlip, null, false);
            // Movers are disabled as well as stripped of trails, so the hit stays where it is
            // placed; HitFloor.IsStrike also counts only objects with no enabled mover as strikes.
            foreach (ParticleMotion pm in go.GetComponents<ParticleMotion>())
            {
                R.Set(pm, "m_trailObject", null);
                pm.enabled = false;
            }
            FxFactory.SetDamage(go, damage, rate, knock, status, statusChance, -1f, false, null, true);
            ImpactFx.Theme(go, art);
            // Scaling runs only when colliderScale differs from 1 by more than 0.01. Size and
            // center both scale about the origin in x and y, and z is left alone: with
            // colliderScale 1.5, a 20 by 10 box centered at (4, 0) becomes 30 by 15 centered at
            // (6, 0).
            if (Math.Abs(colliderScale - 1f) > 0.01f)
            {
                Strike.Boxify(go);
                foreach (BoxCollider hb in go.GetComponents<BoxCollider>())
                {
                    hb.size = Vector3.Scale(hb.size, new Vector3(colliderScale, colliderScale, 1f));
                    hb.center = Vector3.Scale(hb.center, new Vector3(colliderScale, colliderScale, 1f));
                }
            }
            NoTint(go);
            return go;
        }

        // A minion's birth field: spawns minionPrefab when it ends. A spawner anim plays as
        // the gather read when the art has it; otherwise the field waits out delay unseen.
        public static GameObject MinionSpawner(string name, GameObject minionPrefab, string art, string anim, float delay = 0.5f)
        {
            GameObject go = FxFactory.Clone("FX_RatBallSpawner", name);
            if (go == null) return null;
            FxFactory.StripChildren(go);
            // A null art skips the sheet lookup and takes the unseen branch below.
            SpriteSheet sheet = art != null ? SpriteSheets.Get(art) : null;
            if (sheet != null && sheet.Has(anim))
            {
                FxFactory.Reskin(go, new ClipBuilder(sheet, anim, name + "Clip").Once().Build(), sheet);
                // With art, the field ends when its clip ends and then spawns minionPrefab, so the
                // clip length sets the delay.
                FxFactory.SetEffect(go, true, 0f, 0f, 0f, minionPrefab, null, null, null, false);
            }
            else
            {
                exSprite esp = go.GetComponent<exSprite>();
                if (esp != null) esp.enabled = false;
                // Without art, the sprite is hidden and the field runs for delay seconds before
                // spawning minionPrefab.
                FxFactory.SetEffect(go, false, delay, 0f, 0f, minionPrefab, null, null, null, false);
            }
            // Zero speed and zero damage keep the field still and harmless.
            FxFactory.SetMotion(go, 0f, 0f, 0f, null, 50f, 0f, null, -1f, false, -1f);
            FxFactory.SetDamage(go, 0f, -1f, -1f, null, -1f, -1f, null, null, false);
            return go;
        }

        // A recomposition of a vanilla effect: a clone registered under name with its damage
        // and knockback scaled, an optional status, leaves spawned on destroy, faster motion
        // and a trail. Built once per name; an echo follows if the template has one.
        public static GameObject Finisher(GameObject template, string name, float scale = 1f, float damageMult = 1f, Status status = null,
            float knockMult = 1f, GameObject leaves = null, float speedMult = 1f, GameObject trail = null, float trailDist = 18f)
        {
            if (template == null) return null;
            // The cache is keyed on name alone: a second call with the same name returns the first
            // build and ignores every other argument, even a different template.
            if (FxFactory.Templates.ContainsKey(name)) return FxFactory.Templates[name];
            GameObject go = MonsterFactory.ClonePrefab(template, name);
            if (scale != 1f)
                go.transform.localScale = new Vector3(go.transform.localScale.x * scale, go.transform.localScale.y * scale, 1f);
            // Inactive children are included, so every sub-effect is scaled; with damageMult 1.5,
            // an m_damage of 10 becomes 15.
            foreach (DamageEffect dmg in go.GetComponentsInChildren<DamageEffect>(true))
            {
                R.Set(dmg, "m_damage", R.Get<float>(dmg, "m_damage") * damageMult);
                R.Set(dmg, "m_knockbackMultiplier", R.Get<float>(dmg, "m_knockbackMultiplier") * knockMult);
                if (status != null)
                {
                    R.Set(dmg, "m_status", status);
                    // A given status always applies, because its chance is forced to 1.
                    R.Set(dmg, "m_statusChance", 1f);
                }
            }
            Effect eff = go.GetComponent<Effect>();
            if (eff != null && leaves != null) R.Set(eff, "m_spawnOnDestroy", leaves);
            // Unlike the damage pass above, only the movers on the root object are touched.
            foreach (ParticleMotion pm in go.GetComponents<ParticleMotion>())
            {
                if (speedMult != 1f)
                {
                    MinMaxRange spd = R.Get<MinMaxRange>(pm, "m_speed");
                    if (spd != null)
                        R.Set(pm, "m_speed", new MinMaxRange(spd.m_min * speedMult, (spd.m_hasMax ? spd.m_max : spd.m_min) * speedMult));
                }
                if (trail != null)
                {
                    // The trail is set on each mover, with trailDist as the drop distance and the
                    // drop time zeroed.
                    R.Set(pm, "m_trailObject", trail);
                    R.Set(pm, "m_trailDropDistance", new MinMaxRange(trailDist));
                    R.Set(pm, "m_trailDropTime", new MinMaxRange(0f));
                }
            }
            // The clone is registered before its echo is built, so a repeat call with this name
            // returns early at the cache check.
            FxFactory.Templates[name] = go;
            Action<GameObject> extra;
            if (FxFactory.OnSpawn.TryGetValue(template, out extra)) FxFactory.OnSpawn[go] = extra;
            // If the template has an echo, the clone gets a new echo of its own through EchoOf at
            // the default half damage; it does not copy the settings of the template's echo.
            if (FindEcho(template) != null) EchoOf(go);
            return go;
        }

        /// <summary>
        /// This applies only the damage scaling from Finisher and has no name cache. Each call
        /// clones again and overwrites Templates[name], and no echo is built.
        /// </summary>
        public static GameObject Weakened(GameObject template, string name, float damageMult)
        {
            if (template == null) return null;
            GameObject go = MonsterFactory.ClonePrefab(template, name);
            foreach (DamageEffect dmg in go.GetComponentsInChildren<DamageEffect>(true))
            {
                R.Set(dmg, "m_damage", R.Get<float>(dmg, "m_damage") * damageMult);
            }
            FxFactory.Templates[name] = go;
            Action<GameObject> extra;
            if (FxFactory.OnSpawn.TryGetValue(template, out extra)) FxFactory.OnSpawn[go] = extra;
            return go;
        }

        /// <summary>
        /// Clones the template as its name plus "Echo" and scales only the root DamageEffect, so at
        /// the default 0.5 a damage of 20 becomes 10. Every sprite, inactive ones included, is
        /// tinted a translucent purple. The echo is registered in Templates under its name, given
        /// the template's OnSpawn hook, and mapped from its template in
        /// Patch_SpawnEffectEcho.EchoOf. Calling again for the same template replaces that mapping.
        /// </summary>
        public static GameObject EchoOf(GameObject template, float damageMult = 0.5f)
        {
            if (template == null) return null;
            GameObject go = MonsterFactory.ClonePrefab(template, template.name + "Echo");
            DamageEffect dmg = go.GetComponent<DamageEffect>();
            if (dmg != null) R.Set(dmg, "m_damage", R.Get<float>(dmg, "m_damage") * damageMult);
            foreach (exSprite s in go.GetComponentsInChildren<exSprite>(true))
            {
                s.color = new Color(0.45f, 0.25f, 0.7f, 0.75f);
            }
            FxFactory.Templates[go.name] = go;
            Action<GameObject> extra;
            if (FxFactory.OnSpawn.TryGetValue(template, out extra)) FxFactory.OnSpawn[go] = extra;
            Patch_SpawnEffectEcho.EchoOf[template] = go;
            return go;
        }

        /// <summary>
        /// Returns the echo last mapped by EchoOf for this template, or null for a null template or
        /// one with no echo.
        /// </summary>
        public static GameObject FindEcho(GameObject template)
        {
            GameObject eo;
            return template != null && Patch_SpawnEffectEcho.EchoOf.TryGetValue(template, out eo) ? eo : null;
        }

        // An effect that is just its art: a one-play clip (optionally chaining a thenAnim), or with
        // loop a looping clip that lives until it is removed, on an Effect that never moves or damages.
        public static GameObject Inert(string name, string art, string anim, bool destroyOnAnimEnd = true,
            float life = 0f, GameObject spawnOnDestroy = null, string thenAnim = null, int thenRepeat = 1,
            bool loop = false)
        {
            GameObject go = FxFactory.Clone("FX_RatBallSpawner", name);
            if (go == null) return null;
            FxFactory.StripChildren(go);
            SpriteSheet sheet = art != null ? SpriteSheets.Get(art) : null;
            // With no sheet the template sprite is hidden and the object shows nothing; Emitter
            // relies on this by passing null art.
            if (sheet == null) { exSprite e0 = go.GetComponent<exSprite>(); if (e0 != null) e0.enabled = false; }
            // If a sheet exists but lacks anim, the template's own sprite stays visible and
            // unskinned.
            if (sheet != null && sheet.Has(anim))
            {
                ClipBuilder cb = new ClipBuilder(sheet, anim, name + "Clip");
                if (loop) cb.Loop(); else cb.Once();
                // thenAnim is chained after anim, with thenRepeat passed on to Then.
                if (thenAnim != null) cb.Then(thenAnim, thenRepeat);
                FxFactory.Reskin(go, cb.Build(), sheet);
                exSprite esp = go.GetComponent<exSprite>();
                if (esp != null)
                {
                    esp.anchor = exPlane.Anchor.BotCenter;
                    esp.offset = Vector2.zero;
                }
            }
            // destroyOnAnimEnd (never with loop) and life decide when the object ends, and
            // spawnOnDestroy is what it leaves behind.
            FxFactory.SetEffect(go, destroyOnAnimEnd && !loop, life, 0f, 0f, spawnOnDestroy, null, null, null, false);
            FxFactory.SetMotion(go, 0f, 0f, 0f, null, 50f, 0f, null, -1f, false, -1f);
            FxFactory.SetDamage(go, 0f, -1f, -1f, null, -1f, -1f, null, null, false);
            return go;
        }

        // A hazard that rides the wind: a spell-effect template with its trail gone, gentle
        // curved motion, a damage loop, and audio off. Without a status it only damages.
        public static GameObject Cloud(string name, string art, string anim, float speed,
            float damage, float rate, Status status = null, float statusChance = 1f, params float[] durations)
        {
            SpriteSheet sheet = SpriteSheets.Get(art);
            GameObject go = FxFactory.Clone("DFX_skelMageNewProjectile", name);
            // With missing art the bare clone is returned, with no damage or motion settings
            // applied.
            if (go == null || sheet == null) return go;
            ClipBuilder bb = new ClipBuilder(sheet, anim, name + "Clip").Once();
            if (durations != null && durations.Length > 0) bb.Durations(durations);
            FxFactory.Reskin(go, bb.Build(), sheet);
            FxFactory.SetEffect(go, true, 0f, 0f, 0f, null, null, null, null, false);
            foreach (ParticleMotion pm in go.GetComponents<ParticleMotion>())
            {
                R.Set(pm, "m_trailObject", null);
            }
            // Acceleration and top speed are derived from speed: a speed of 20 passes 28 as
            // acceleration and 2.4 as top speed, in the slots Projectile fills with accel and
            // speedMax.
            FxFactory.SetMotion(go, speed, speed * 1.4f, speed * 0.12f, null, 50f, 0f, null, -1f, true, -1f);
            // The rate repeats the damage while a target stays inside, and knockback is fixed at
            // 0.1.
            FxFactory.SetDamage(go, damage, rate, 0.1f, status, statusChance, -1f, true, null, true);
            // The first flag is false, in the slot where Projectile passes destroyOnHit, so
            // touching a target does not end the cloud.
            FxFactory.SetContacts(go, false, null, true);
            AudioCueSource cue = go.GetComponent<AudioCueSource>();
            // Clearing the cue played on spawn silences the template's sound.
            if (cue != null) R.Set(cue, "m_playOnSpawn", null);
            NoTint(go);
            return go;
        }

        // A short-lived emitter: on spawn it gets an EmitterFx that fires count copies of projectile.
        public static GameObject Emitter(string name, GameObject projectile, int count)
        {
            if (projectile == null) return null;
            // The emitter is an invisible Inert with null art that lasts 0.3 seconds and does not
            // wait on an animation.
            GameObject go = Inert(name, null, null, false, 0.3f);
            if (go == null) return null;
            // The hook runs for each spawned instance. It reuses an existing EmitterFx or adds
            // one, then sets the captured projectile and count on it.
            FxFactory.OnSpawn[go] = delegate(GameObject o)
            {
                EmitterFx e = o.GetComponent<EmitterFx>() ?? o.AddComponent<EmitterFx>();
                e.projectile = projectile;
                e.count = count;
            };
            return go;
        }
    }
}
