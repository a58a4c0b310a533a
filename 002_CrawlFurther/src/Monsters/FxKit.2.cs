using System;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Util;

namespace CrawlFurther.Monsters
{
    /// <summary>
    /// Toolkit for building effects out of vanilla prefabs reskinned with our own arrays - no bundle
    /// needed.
    ///
    /// A vanilla attack prefab (a slash, a mage fireball, a guard spear) is a complete archetype: it has
    /// the right collider, motion, damage and hit behaviour. We clone one, point its sprite at our own
    /// sheet, and tune the numbers.
    /// </summary>
    public static class FxKit
    {
        /// <summary>Disables the effect's colour tinter so the theme does not tint it on spawn.</summary>
        public static void NoTint(GameObject go)
        {
            var tint = go.GetComponent<ColorTinter>();
            if (tint != null) tint.enabled = false;
        }

        /// <summary>
        /// A travelling projectile reskinned from one of our own arrays.
        /// </summary>
        public static GameObject Projectile(string name, string vanilla, string art, string anim,
                                            float speed, float life, float damage, float knock,
                                            Status status = null, float statusChance = 1.0f,
                                            float accel = 0.0f, float speedMax = 0.0f,
                                            bool rotate = true, bool destroyOnHit = true)
        {
            var sheet = SpriteSheets.Get(art);
            GameObject go = FxFactory.Clone(vanilla, name);
            if (go == null) return null;
            var clip = new ClipBuilder(sheet, anim, name + "Fly").Loop().Build();
            FxFactory.Reskin(go, clip, sheet);
            FxFactory.SetEffect(go, false, life, 0, 0, null, null, null, null, rotate);
            // A projectile has no gib trail; stripping it keeps the read clean.
            foreach (var m in go.GetComponents<ParticleMotion>()) R.Set(m, "m_trailObject", null);
            FxFactory.SetMotion(go, speed, accel, speedMax, null, 50, 0, null, -1, true, -1);
            FxFactory.SetDamage(go, damage, -1, knock, status, statusChance, -1, true, null, true);
            FxFactory.SetContacts(go, destroyOnHit, null, false);

            // Scrub the inherited world-interaction: drop any contact entry that would spawn a StatusZone
            // on hit.
            var de = go.GetComponent<DamageEffect>();
            if (de != null && de.m_contactData != null)
            {
                foreach (var cd in de.m_contactData)
                {
                    if (cd == null) continue;
                    if (cd.m_spawnOnHit != null && cd.m_spawnOnHit.GetComponent<StatusZone>() != null)
                        cd.m_spawnOnHit = null;
                }
            }
            ImpactFx.ThemeProjectile(go, art);
            NoTint(go);
            return go;
        }

        /// <summary>
        /// A vanilla melee swipe cloned under a new name with its damage retuned.
        /// </summary>
        public static GameObject Swipe(string name, string vanilla, float damage, float knock,
                                       Status status = null, float statusChance = 1.0f, float stun = -1)
        {
            GameObject go = FxFactory.Clone(vanilla, name);
            if (go == null) return null;
            FxFactory.SetDamage(go, damage, -1, knock, status, statusChance, stun, null, null, true);
            return go;
        }

        /// <summary>
        /// A body hit built on the Giant Rat's bite (DamageGiantRatAttack) with its life and damage retuned.
        /// </summary>
        public static GameObject BodyHit(string name, float damage, float rate, float knock, float life,
                                         Status status = null, float statusChance = 1.0f)
        {
            GameObject go = FxFactory.Clone("DamageGiantRatAttack", name);
            if (go == null) return null;
            FxFactory.SetEffect(go, false, life, 0, 0, null, null, null, null, null);
            FxFactory.SetDamage(go, damage, rate, knock, status, statusChance, -1, null, null, true);
            return go;
        }

        /// <summary>
        /// A purely visual effect playing one of our own animations, once or looped.
        /// </summary>
        public static GameObject Visual(string name, string art, string anim, bool loop = false,
                                        float lifetime = 0f, params float[] durations)
        {
            var sheet = SpriteSheets.Get(art);
            if (sheet == null || !sheet.Has(anim))
            {
                FurtherCore.Log.LogWarning("Visual " + name + ": missing " + art + "/" + anim);
                return null;
            }
            var b = new ClipBuilder(sheet, anim, name + "Clip");
            if (loop) b.Loop(); else b.Once();
            if (durations != null && durations.Length > 0) b.Durations(durations);
            return FxFactory.Visual(name, sheet, b.Build(), loop, lifetime);
        }

        /// <summary>
        /// A melee hit: a vanilla rig with our frames swapped in and the damage window switched on and off
        /// by animation events on the given frames.
        /// </summary>
        public static GameObject TimedHit(string name, string vanilla, string art, string anim,
                                          int onFrame, int offFrame,
                                          float damage, float knock,
                                          Status status = null, float statusChance = 1.0f,
                                          float rate = 0.0f, float colliderScale = 1.0f,
                                          float[] durations = null, bool canFlip = true)
        {
            var sheet = SpriteSheets.Get(art);
            GameObject go = FxFactory.Clone(vanilla, name);
            if (go == null || sheet == null) return go;

            FxFactory.StripChildren(go);

            var b = new ClipBuilder(sheet, anim, name + "Clip").Once()
                    .Ev(onFrame, "AnimDamageOn").Ev(offFrame, "AnimDamageOff");
            if (durations != null) b.Durations(durations);
            FxFactory.Reskin(go, b.Build(), sheet);
            // Anchor the sprite at its bottom centre with no offset.
            var spriteComp = go.GetComponent<exSprite>();
            if (spriteComp != null)
            {
                spriteComp.anchor = exPlane.Anchor.BotCenter;
                spriteComp.offset = Vector2.zero;
            }
            FxFactory.SetEffect(go, true, 0, 0, 0, null, null, canFlip, null, false);
            foreach (var m in go.GetComponents<ParticleMotion>())
            {
                R.Set(m, "m_trailObject", null);
                m.enabled = false;
            }
            FxFactory.SetDamage(go, damage, rate, knock, status, statusChance, -1, false, null, true);
            ImpactFx.Theme(go, art);
            if (Math.Abs(colliderScale - 1.0f) > 0.01f)
            {
                foreach (var c in go.GetComponents<CapsuleCollider>())
                {
                    c.radius = c.radius * colliderScale;
                    c.height = c.height * colliderScale;
                    c.center = c.center * colliderScale;
                }
                foreach (var c in go.GetComponents<BoxCollider>())
                {
                    c.size = Vector3.Scale(c.size, new Vector3(colliderScale, colliderScale, 1.0f));
                    c.center = Vector3.Scale(c.center, new Vector3(colliderScale, colliderScale, 1.0f));
                }
            }
            NoTint(go);
            return go;
        }

        /// <summary>
        /// A ball that spawns an enemy, built on the vanilla rat spawner.
        /// </summary>
        public static GameObject MinionSpawner(string name, GameObject minionPrefab, string art, string anim,
                                               float delay = 0.5f)
        {
            GameObject go = FxFactory.Clone("FX_RatBallSpawner", name);
            if (go == null) return null;

            FxFactory.StripChildren(go);
            var sheet = art != null ? SpriteSheets.Get(art) : null;
            if (sheet != null && sheet.Has(anim))
            {
                FxFactory.Reskin(go, new ClipBuilder(sheet, anim, name + "Clip").Once().Build(), sheet);
                FxFactory.SetEffect(go, true, 0, 0, 0, minionPrefab, null, null, null, false);
            }
            else
            {
                // No art of our own: hide the ball's sprite and spawn after the delay.
                var ren = go.GetComponent<exSprite>();
                if (ren != null) ren.enabled = false;
                FxFactory.SetEffect(go, false, delay, 0, 0, minionPrefab, null, null, null, false);
            }

            FxFactory.SetMotion(go, 0, 0, 0, null, 50, 0, null, -1, false, -1);
            FxFactory.SetDamage(go, 0, -1, -1, null, -1, -1, null, null, false);
            return go;
        }

        /// <summary>
        /// A vanilla prefab with its contact damage scaled down.
        /// </summary>
        public static GameObject Weakened(GameObject template, string name, float damageMult)
        {
            if (template == null) return null;
            GameObject go = MonsterFactory.ClonePrefab(template, name);
            foreach (var de in go.GetComponentsInChildren<DamageEffect>(true))
                R.Set(de, "m_damage", R.Get<float>(de, "m_damage") * damageMult);
            FxFactory.Templates[name] = go;
            Action<GameObject> on;
            if (FxFactory.OnSpawn.TryGetValue(template, out on)) FxFactory.OnSpawn[go] = on;
            return go;
        }

        /// <summary>
        /// A spectral copy of an enemy prefab: same geometry and brain, reduced damage, recoloured.
        /// The copy is registered so Patch_SpawnEffectEcho can swap it in.
        /// </summary>
        public static GameObject EchoOf(GameObject template, float damageMult = 0.5f)
        {
            if (template == null) return null;
            GameObject go = MonsterFactory.ClonePrefab(template, template.name + "Echo");
            var de = go.GetComponent<DamageEffect>();
            if (de != null)
                R.Set(de, "m_damage", R.Get<float>(de, "m_damage") * damageMult);
            // Tint the prefab's sprites so spawned echoes read as summoned at a glance.
            foreach (var spr in go.GetComponentsInChildren<exSprite>(true))
                spr.color = new Color(0.45f, 0.25f, 0.7f, 0.75f);
            FxFactory.Templates[go.name] = go;

            Action<GameObject> on;
            if (FxFactory.OnSpawn.TryGetValue(template, out on)) FxFactory.OnSpawn[go] = on;
            Patch_SpawnEffectEcho.EchoOf[template] = go;
            return go;
        }

        /// <summary>
        /// The spectral copy of a vanilla prefab, if EchoOf made one.
        /// </summary>
        public static GameObject FindEcho(GameObject template)
        {
            GameObject go;
            return template != null && Patch_SpawnEffectEcho.EchoOf.TryGetValue(template, out go) ? go : null;
        }

        /// <summary>
        /// A harmless, motionless effect built on the vanilla rat spawner, optionally showing our own art
        /// and spawning a prefab when it is destroyed.
        /// </summary>
        public static GameObject Inert(string name, string art, string anim,
                                       bool destroyOnAnimEnd = true, float life = 0f,
                                       GameObject spawnOnDestroy = null,
                                       string thenAnim = null, int thenRepeat = 1)
        {
            GameObject go = FxFactory.Clone("FX_RatBallSpawner", name);
            if (go == null) return null;

            FxFactory.StripChildren(go);
            var sheet = art != null ? SpriteSheets.Get(art) : null;
            if (sheet == null)
            {
                var ren0 = go.GetComponent<exSprite>();
                if (ren0 != null) ren0.enabled = false;
            }
            else if (sheet.Has(anim))
            {
                var cb = new ClipBuilder(sheet, anim, name + "Clip").Once();
                if (thenAnim != null) cb.Then(thenAnim, thenRepeat);
                FxFactory.Reskin(go, cb.Build(), sheet);
                var comp0 = go.GetComponent<exSprite>();
                if (comp0 != null)
                {
                    comp0.anchor = exPlane.Anchor.BotCenter;
                    comp0.offset = Vector2.zero;
                }
            }
            FxFactory.SetEffect(go, destroyOnAnimEnd, life, 0, 0, spawnOnDestroy, null, null, null, false);
            FxFactory.SetMotion(go, 0, 0, 0, null, 50, 0, null, -1, false, -1);
            FxFactory.SetDamage(go, 0, -1, -1, null, -1, -1, null, null, false);
            return go;
        }

        /// <summary>
        /// A damaging cloud built on the vanilla skeleton mage projectile, reskinned with a one-shot clip.
        /// </summary>
        public static GameObject Cloud(string name, string art, string anim, float speed,
                                       float damage, float rate, Status status, float statusChance,
                                       params float[] durations)
        {
            var sheet = SpriteSheets.Get(art);
            GameObject go = FxFactory.Clone("DFX_skelMageNewProjectile", name);
            if (go == null || sheet == null) return go;

            var b = new ClipBuilder(sheet, anim, name + "Clip").Once();
            if (durations != null && durations.Length > 0) b.Durations(durations);
            FxFactory.Reskin(go, b.Build(), sheet);
            FxFactory.SetEffect(go, true, 0, 0, 0, null, null, null, null, false);
            foreach (var m in go.GetComponents<ParticleMotion>()) R.Set(m, "m_trailObject", null);
            FxFactory.SetMotion(go, speed, speed * 1.4f, speed * 0.12f, null, 50, 0, null, -1, true, -1);
            FxFactory.SetDamage(go, damage, rate, 0.1f, status, statusChance, -1, true, null, true);
            // Not destroyed on hit.
            FxFactory.SetContacts(go, false, null, true);
            var aem = go.GetComponent<AudioCueSource>();
            if (aem != null) R.Set(aem, "m_playOnSpawn", null);
            NoTint(go);
            return go;
        }

        /// <summary>
        /// An emitter: an invisible inert effect that, on spawn, gets an EmitterFx releasing the given
        /// projectile template.
        /// </summary>
        public static GameObject Emitter(string name, GameObject projectile, int count)
        {
            if (projectile == null) return null;
            GameObject go = Inert(name, null, null, false, 0.3f);
            if (go == null) return null;
            FxFactory.OnSpawn[go] = g =>
            {
                var e = g.GetComponent<EmitterFx>() ?? g.AddComponent<EmitterFx>();
                e.projectile = projectile;
                e.count = count;
            };
            return go;
        }
    }

    /// <summary>
    /// A hook that, once the hero comes within range, pulls the hero toward the caster and despawns.
    /// </summary>
    public class HookFx : MonoBehaviour
    {
        public float strength = 230;
        bool m_done;

        void OnEnable()
        {
            m_done = false;
        }

        void Update()
        {
            if (m_done) return;
            var hero = Util.ModUtil.Hero();
            if (hero == null) return;
            Vector2 p = transform.position;
            if (((Vector2)hero.transform.position - p).sqrMagnitude > 11.0f * 11.0f)
                return;
            m_done = true;
            var ds = FxFactory.SourceOf(gameObject);
            var owner = ds != null ? ds.m_sourceOwner : null;
            Vector2 target = owner != null ? (Vector2)owner.transform.position : p;
            Util.ModUtil.Pull(hero, target, strength);
            SystemPool.Despawn(gameObject);
        }
    }
}
