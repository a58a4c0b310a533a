using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Util;

namespace CrawlFurther.Monsters
{
    /// <summary>Builds and tunes the effect prefabs monsters use for their attacks.<para/><see cref="Clone"/> duplicates a vanilla fx so every field the game's own effects use is correct; <see cref="Visual"/> builds one from scratch for sprites the game has no effect for. The Set* helpers write the private fields of the fx's components.</summary>
    public static class FxFactory
    {
        static readonly Dictionary<string, GameObject> s_vanilla = new Dictionary<string, GameObject>();

        /// <summary>name → the fx a mod has built or cloned.</summary>
        public static readonly Dictionary<string, GameObject> Templates = new Dictionary<string, GameObject>();

        /// <summary>spawned instance → hook to run for it.</summary>
        public static readonly Dictionary<GameObject, System.Action<GameObject>> OnSpawn = new Dictionary<GameObject, System.Action<GameObject>>();

        /// <summary>The loaded root prefab (not a scene object) with the given name, cached after the first lookup. Logs an error and returns null when it is not found.</summary>
        public static GameObject Vanilla(string name)
        {
            if (s_vanilla.TryGetValue(name, out GameObject cached) && cached != null) {
                return cached;
            }
            var all = Resources.FindObjectsOfTypeAll<GameObject>();

            foreach (var go in all) {
                if (go.name != name || go.transform.parent != null) {
                    continue;
                }
                if (go.scene.IsValid()) {
                    continue;
                }
                s_vanilla[name] = go;
                return go;
            }
            FurtherCore.Log.LogError("Vanilla prefab not found: " + name);
            return null;
        }

        /// <summary>A status by name: a mod redirect if one exists, else the loaded vanilla status (cached). Returns null with a warning rather than throwing.</summary>
        public static Status GetStatus(string name)
        {
            Status redirect = ModStatus.Redirect(name);
            if (redirect != null) {
                return redirect;
            }
            if (s_status.TryGetValue(name, out Status cached) && cached != null) {
                return cached;
            }
            foreach (var status in Resources.FindObjectsOfTypeAll<Status>()) {
                if (status.gameObject.name != name) {
                    continue;
                }
                s_status[name] = status;
                return status;
            }
            FurtherCore.Log.LogWarning("Status not found: " + name);
            return null;
        }
        static readonly Dictionary<string, Status> s_status = new Dictionary<string, Status>();

        /// <summary>Clone a loaded vanilla fx under a new name, register it as a template and sanitize it.</summary>
        public static GameObject Clone(string vanillaName, string newName)
        {
            GameObject vanilla = Vanilla(vanillaName);
            if (vanilla == null) {
                return null;
            }
            GameObject copy = MonsterFactory.ClonePrefab(vanilla, newName);
            Templates[newName] = copy;
            ImpactFx.Sanitize(copy);
            return copy;
        }

        /// <summary>Build an fx from scratch for a sprite the game has no effect for, nested under <see cref="MonsterFactory.Holder"/>.<para/>Looping unless <paramref name="loop"/> is false; a non-looping fx without a lifetime is destroyed when its animation ends.</summary>
        public static GameObject Visual(string name, SpriteSheet sheet, exSpriteAnimClip clip, bool loop, float lifetime = 0f)
        {
            var go = new GameObject(name);
            go.transform.SetParent(MonsterFactory.Holder.transform, false);
            go.layer = 0;
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<exSprite>().anchor = exPlane.Anchor.BotCenter;
            go.AddComponent<exSpriteAnimation>();
            if (clip != null) clip.wrapMode = loop ? WrapMode.Loop : WrapMode.Once;
            go.AddComponent<DepthHandler>();
            go.AddComponent<Effect>();
            Reskin(go, clip, sheet);
            SetEffect(go, !loop && lifetime <= 0f, lifetime, canFlip: true, freeRotate: false);
            Templates[name] = go;
            return go;
        }

        /// <summary>Give an fx the sprite and material of <paramref name="sheet"/> and make <paramref name="clip"/> its only animation.</summary>
        public static void Reskin(GameObject fx, exSpriteAnimClip clip, SpriteSheet sheet)
        {
            var anim = fx.GetComponent<exSpriteAnimation>();
            var sprite = fx.GetComponent<exSprite>();
            if (sprite != null && sheet != null && clip != null && clip.frameInfos.Count > 0) {
                sprite.enabled = true;
                sprite.SetSprite(sheet.atlas, clip.frameInfos[0].index, false);
                var mr = sprite.GetComponent<Renderer>();
                if (mr != null && sheet.atlas.material != null) {
                    mr.sharedMaterial = sheet.atlas.material;
                }
            }
            if (anim != null && clip != null) {
                anim.enabled = true;
                anim.animations = new List<exSpriteAnimClip> { clip };
                anim.defaultAnimation = clip;
                anim.playAutomatically = true;
            }
            var eff = fx.GetComponent<Effect>();
            if (eff != null) {
                R.Set(eff, "m_animationDefault", clip);
                R.Set(eff, "m_randomAnimation", false);
                R.Set(eff, "m_startFrame", new MinMaxRange(0f));
                var angleAnims = R.F(typeof(Effect), "m_angleAnimations").GetValue(eff) as System.Collections.IList;
                if (angleAnims != null) {
                    angleAnims.Clear();
                }
            }
        }

        public static void SetEffect(GameObject fx, bool destroyOnAnimEnd, float destroyAfter = 0f, float offsetX = 0f, float offsetY = 0f, GameObject spawnOnDestroy = null, GameObject alsoSpawn = null, bool? canFlip = null, float? snap = null, bool? freeRotate = null)
        {
            var e = fx.GetComponent<Effect>();
            if (e == null) {
                return;
            }
            R.Set(e, "m_destroyOnAnimEnd", destroyOnAnimEnd);
            R.Set(e, "m_destroyAfterTime", destroyAfter);
            R.Set(e, "m_offsetX", new MinMaxRange(offsetX));
            R.Set(e, "m_offsetY", new MinMaxRange(offsetY));
            R.Set(e, "m_spawnOnDestroy", spawnOnDestroy);
            R.Set(e, "m_alsoSpawn", alsoSpawn);
            if (canFlip != null) R.Set(e, "m_canFlip", canFlip.Value);
            if (snap != null) R.Set(e, "m_snap", snap.Value);
            if (freeRotate != null) R.Set(e, "m_freeRotate", freeRotate.Value);
        }

        /// <summary>Set the damage fields of an fx's DamageEffect. Damage and status are always written; the other values only when given (non-negative or non-null).</summary>
        public static void SetDamage(GameObject fx, float damage, float rate = -1f, float knockback = -1f, Status status = null, float statusChance = -1f, float stun = -1f, bool? collisionAtStart = null, bool? nullifyable = null, bool enabled = true)
        {
            var d = fx.GetComponent<DamageEffect>();
            if (d == null) {
                return;
            }
            d.enabled = enabled;
            R.Set(d, "m_damage", damage);
            if (rate >= 0f) R.Set(d, "m_damageRate", rate);
            if (knockback >= 0f) R.Set(d, "m_knockbackMultiplier", knockback);
            R.Set(d, "m_status", status);
            if (statusChance >= 0f) R.Set(d, "m_statusChance", statusChance);
            if (stun >= 0f) R.Set(d, "m_stunTime", stun);
            if (collisionAtStart != null) R.Set(d, "m_collisionOnAtStart", collisionAtStart.Value);
            if (nullifyable != null) R.Set(d, "m_nullifyable", nullifyable.Value);
        }

        /// <summary>What a hit does, applied to every contact record and to the DamageEffect itself: destroyOnHit and spawnOnHit. A null spawnOnHit leaves it unchanged unless clearSpawnOnHit is set.</summary>
        public static void SetContacts(GameObject fx, bool? destroyOnHit = null, GameObject spawnOnHit = null, bool clearSpawnOnHit = false)
        {
            var d = fx.GetComponent<DamageEffect>();
            if (d == null) {
                return;
            }
            var contacts = R.F(typeof(DamageEffect), "m_contactData").GetValue(d) as System.Collections.IEnumerable;
            if (contacts != null) {
                foreach (var contact in contacts) {
                    if (destroyOnHit != null) R.Set(contact, "m_destroyOnHit", destroyOnHit.Value);
                    if (spawnOnHit != null || clearSpawnOnHit) R.Set(contact, "m_spawnOnHit", spawnOnHit);
                }
            }
            if (spawnOnHit != null || clearSpawnOnHit) R.Set(d, "m_spawnOnHit", spawnOnHit);
        }

        /// <summary>Set the motion of an fx's ParticleMotion: speed, acceleration, maximum speed and the trail it drops by distance or time. Collision, bounce and snap-to-zero are only written when given.</summary>
        public static void SetMotion(GameObject fx, float speed, float accel = 0f, float speedMax = 0f, GameObject trail = null, float trailDist = 50f, float trailTime = 0f, bool? collide = null, float bounce = -1f, bool enabled = true, float snapToZero = -1f)
        {
            var m = fx.GetComponent<ParticleMotion>();
            if (m == null) {
                return;
            }
            m.enabled = enabled;
            R.Set(m, "m_speed", new MinMaxRange(speed));
            R.Set(m, "m_accelleration", accel);
            R.Set(m, "m_speedMax", new MinMaxRange(speedMax));
            R.Set(m, "m_trailObject", trail);
            R.Set(m, "m_trailDropDistance", new MinMaxRange(trailDist));
            R.Set(m, "m_trailDropTime", new MinMaxRange(trailTime));
            if (collide != null) R.Set(m, "m_collide", collide.Value);
            if (bounce >= 0f) R.Set(m, "m_bounce", bounce);
            if (snapToZero >= 0f) R.Set(m, "m_speedSnapToZero", snapToZero);
        }

        /// <summary>Set the status and the targets (heroes, monsters) of an fx's StatusZone; only given values are written.</summary>
        public static void SetStatusZone(GameObject fx, Status status, bool? hitsHero = null, bool? hitsMonster = null)
        {
            var z = fx.GetComponent<StatusZone>();
            if (z == null) {
                return;
            }
            if (status != null) R.Set(z, "m_status", status);
            if (hitsHero != null) R.Set(z, "m_hitsHero", hitsHero.Value);
            if (hitsMonster != null) R.Set(z, "m_hitsMonster", hitsMonster.Value);
        }

        /// <summary>Destroy every direct child of an fx except those whose names are listed.</summary>
        public static void StripChildren(GameObject fx, params string[] keep)
        {
            var kill = new List<GameObject>();
            foreach (Transform child in fx.transform) {
                if (System.Array.IndexOf(keep, child.name) < 0) {
                    kill.Add(child.gameObject);
                }
            }
            foreach (var child in kill) {
                Object.DestroyImmediate(child);
            }
        }

        /// <summary>Spawn an fx from the pool and hand it a spawner derived from <paramref name="from"/> before it is finalized.</summary>
        public static GameObject SpawnOwned(GameObject template, Vector2 pos, DamageSource from, float angle = 0f)
        {
            float z = template.GetComponent<DepthHandler>() != null ? 0f : -10f;
            var fx = SystemPool.SpawnBegin(template, new Vector3(pos.x, pos.y, z), Quaternion.Euler(0f, 0f, angle));
            if (fx == null) {
                return null;
            }
            if (from != null) {
                fx.SendMessage(Constants.MSG_SETSPAWNER, ModUtil.HandOn(from, fx, true), SendMessageOptions.DontRequireReceiver);
            }
            SystemPool.SpawnFinalize(fx);
            return fx;
        }

        public static DamageSource SourceOf(GameObject fx)
        {
            var d = fx.GetComponent<DamageEffect>();
            return d == null ? null : R.Get<DamageSource>(d, "m_source");
        }
    }
}
