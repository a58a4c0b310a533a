/*
 * Binds sprite-sheet animations to effect prefabs and trims or replaces the objects those effects
 * spawn on hit. ItemArt.Wear is the main path: it builds a clip from a sheet, reskins the object,
 * then calls Place to apply the sheet's cached origin and DropBorrowedPuffs to strip leftover
 * on-hit spawns. The Harmony patches take over hero-owned wax ignition, swap the flash spawned
 * during a chain-spark contact, and keep ItemFixes.Incoming set to the DamageInfo being applied.
 * FollowerHoldFx and SeekMonsterFx are per-frame behaviours that rescan for monsters at fixed
 * intervals rather than every frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Content.Gods.Vhorrul;
using CrawlFurther.Content.Gods.Kaurn;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Items
{
    public static class ItemArt
    {
        /// <summary>
        /// Per-sheet origin cache; a sheet whose origin could not be read is stored as (-1,-1), so
        /// the file is read at most once per sheet name.
        /// </summary>
        static readonly Dictionary<string, Vector2> s_origin = new Dictionary<string, Vector2>();

        /// <summary>
        /// Returns false with x and y at zero when the sheet has no usable origin; only the x
        /// component is tested for the negative marker.
        /// </summary>
        public static bool Origin(string sheet, out int x, out int y)
        {
            x = y = 0;
            Vector2 o;
            if (!s_origin.TryGetValue(sheet, out o))
            {
                o = new Vector2(-1f, -1f);
                try
                {
                    string p = SpriteSheets.PathOf(sheet + ".json");
                    Dictionary<string, object> d = File.Exists(p)
                        ? MiniJson.Parse(File.ReadAllText(p)) as Dictionary<string, object> : null;
                    object oo;
                    // The "origin" entry must be a two-element JSON array, e.g. [12, 30] gives
                    // x=12, y=30; any other shape leaves the (-1,-1) marker.
                    if (d != null && d.TryGetValue("origin", out oo) && oo is List<object>
                        && ((List<object>)oo).Count == 2)
                    {
                        o = new Vector2(Convert.ToSingle(((List<object>)oo)[0]),
                            Convert.ToSingle(((List<object>)oo)[1]));
                    }
                }
                catch (Exception e)
                { Plugin.Log.LogWarning("ItemArt: no origin for " + sheet + ": " + e.Message); }
                // Cached even after an exception, so a bad sheet logs one warning rather than one
                // per call.
                s_origin[sheet] = o;
            }
            if (o.x < 0f) return false;
            // The cast truncates toward zero, so an origin of 12.7 yields 12.
            x = (int)o.x;
            y = (int)o.y;
            return true;
        }

        public static void Place(GameObject go, string sheet)
        {
            int ox, oy;
            if (go != null && Origin(sheet, out ox, out oy))
                Strike.ArtAt(go, sheet, ox, oy);
        }

        /// <summary>
        /// A missing sheet or animation is logged and the object comes back unchanged; a null loop
        /// keeps whatever wrap mode MakeClip produced.
        /// </summary>
        public static GameObject Wear(GameObject go, string sheet, string anim, bool? loop = null)
        {
            if (go == null) return null;
            SpriteSheet s = SpriteSheets.Get(sheet);
            if (s == null || !s.Has(anim))
            {
                Plugin.Log.LogWarning("ItemArt: missing " + sheet + "/" + anim);
                return go;
            }
            exSpriteAnimation an = go.GetComponent<exSpriteAnimation>();
            Effect fx = go.GetComponent<Effect>();
            exSpriteAnimClip original = an != null ? an.defaultAnimation : null;
            // Falls back to the Effect's default clip when there is no exSpriteAnimation default
            // to base the new clip on.
            if (original == null && fx != null) original = R.Get<exSpriteAnimClip>(fx, "m_animationDefault");
            exSpriteAnimClip c = SpriteSheets.MakeClip(s, anim, original, go.name + "Item" + anim);
            if (c == null) return go;
            if (loop.HasValue) c.wrapMode = loop.Value ? WrapMode.Loop : WrapMode.Once;
            FxFactory.Reskin(go, c, s);
            // Sprite colour is reset to white after the reskin so the new art is drawn with its
            // own colours.
            foreach (exSprite r in go.GetComponents<exSprite>()) r.color = Color.white;
            FxKit.NoTint(go);
            Place(go, sheet);
            DropBorrowedPuffs(go);
            return go;
        }

        /// <summary>
        /// Clears on-hit spawns, both per contact and on the DamageEffect itself, that Functional
        /// judges to be purely visual.
        /// </summary>
        public static void DropBorrowedPuffs(GameObject go)
        {
            DamageEffect de = go != null ? go.GetComponent<DamageEffect>() : null;
            if (de == null) return;

            if (de.m_contactData != null)
                foreach (ContactData cd in de.m_contactData)
                    if (cd != null && cd.m_spawnOnHit != null && !Functional(cd.m_spawnOnHit))
                        cd.m_spawnOnHit = null;

            GameObject onHit = R.Get<GameObject>(de, "m_spawnOnHit");
            if (onHit != null && !Functional(onHit)) R.Set(de, "m_spawnOnHit", null);
        }

        /// <summary>
        /// An object counts as functional if it deals damage, creates a status zone, or has an
        /// enabled ParticleMotion whose m_trailObject is set.
        /// </summary>
        static bool Functional(GameObject g)
        {
            return g.GetComponent<DamageEffect>() != null
                || g.GetComponent<StatusZone>() != null
                || (g.GetComponent<ParticleMotion>() != null
                    && g.GetComponent<ParticleMotion>().enabled
                    && R.Get<GameObject>(g.GetComponent<ParticleMotion>(), "m_trailObject") != null);
        }

        /// <summary>
        /// Chains onto any existing OnSpawn callback so the earlier callback runs first and this
        /// scale reset always has the last word.
        /// </summary>
        public static void UnitScale(GameObject go)
        {
            if (go == null) return;
            go.transform.localScale = Vector3.one;
            Action<GameObject> prev;
            FxFactory.OnSpawn.TryGetValue(go, out prev);
            FxFactory.OnSpawn[go] = delegate(GameObject inst)
            {
                if (prev != null) prev(inst);
                Vector3 s = inst.transform.localScale;
                // Keeps only the horizontal flip: an instance left at (-2, 3, 1) by the previous
                // callback ends at (-1, 1, 1).
                inst.transform.localScale = new Vector3(s.x < 0f ? -1f : 1f, 1f, 1f);
            };
        }

        public static GameObject Visual(string name, string sheet, string anim, bool loop = false)
        {
            GameObject v = FxKit.Visual(name, sheet, anim, loop);
            Place(v, sheet);
            return v;
        }

        /// <summary>
        /// Returns null when the sheet or animation is missing; the clip name is "ModItem" followed
        /// by the sheet and animation names.
        /// </summary>
        public static exSpriteAnimClip Clip(string sheet, string anim, bool loop = false)
        {
            SpriteSheet s = SpriteSheets.Get(sheet);
            if (s == null || !s.Has(anim)) return null;
            ClipBuilder b = new ClipBuilder(s, anim, "ModItem" + sheet + anim);
            if (loop) b.Loop(); else b.Once();
            return b.Build();
        }

        public static void Ensure(exSpriteAnimation an, exSpriteAnimClip clip, bool play = true)
        {
            if (an == null || clip == null) return;
            // Adds the clip only when no animation with that name is registered, so repeated calls
            // never add duplicates.
            if (an.GetAnimation(clip.name) == null) an.AddAnimation(clip);
            // Playback is skipped on inactive or disabled components even when play is true.
            if (play && an.isActiveAndEnabled) an.Play(clip.name, 0);
        }

        public static void Puffs(GameObject go, GameObject hitPuff = null, GameObject wallPuff = null)
        {
            DamageEffect de = go != null ? go.GetComponent<DamageEffect>() : null;
            if (de == null) return;
            // NameToLayer gives -1 for an unknown layer, which is why each layer is checked for
            // being non-negative before its bit is built.
            int wall = LayerMask.NameToLayer("Wall"), wall2 = LayerMask.NameToLayer("WallBase");
            if (de.m_contactData != null)
                foreach (ContactData cd in de.m_contactData)
                {
                    if (cd == null) continue;
                    // With the Wall layer at index 9, for example, a contact whose mask has bit
                    // 512 set counts as hitting walls.
                    bool onWall = wall >= 0 && (cd.m_layerMask.value & (1 << wall)) != 0
                        || wall2 >= 0 && (cd.m_layerMask.value & (1 << wall2)) != 0;
                    // Wall contacts prefer wallPuff and fall back to hitPuff; every other contact
                    // gets hitPuff, which may be null.
                    cd.m_spawnOnHit = onWall ? (wallPuff ?? hitPuff) : hitPuff;
                }
            // Overwrites the DamageEffect's own on-hit spawn too, so passing no hitPuff clears it.
            R.Set(de, "m_spawnOnHit", hitPuff);
        }

        /// <summary>
        /// Reuses the effect's existing m_destroyAfterTime so reskinning does not change how long
        /// the object lives.
        /// </summary>
        public static void Runner(GameObject go, string sheet)
        {
            if (go == null) return;
            Wear(go, sheet, "Run", true);
            if (go.GetComponent<DepthHandler>() == null) go.AddComponent<DepthHandler>();
            FxFactory.SetEffect(go, false, R.Get<float>(go.GetComponent<Effect>(), "m_destroyAfterTime"),
                0f, 0f, null, null, true, freeRotate: false);
            FxFactory.SetContacts(go, null, null, true);
        }

        public static GameObject Pop(GameObject visual, Vector2 at, Transform like = null)
        {
            if (visual == null) return null;
            GameObject o = SystemPool.Spawn(visual, new Vector3(at.x, at.y, 0f));
            // Mirrors the spawned object when the reference transform is flipped on x, using the
            // absolute value so an already-negative scale stays negative.
            if (o != null && like != null && like.lossyScale.x < 0f)
            {
                Vector3 s = o.transform.localScale;
                o.transform.localScale = new Vector3(-Mathf.Abs(s.x), s.y, s.z);
            }
            return o;
        }
    }

    [HarmonyPatch(typeof(WaxPuddleFx), "Ignite")]
    internal static class Patch_HeroWaxIgnite
    {
        /// <summary>
        /// Returning true lets the game's own Ignite run; only hero-owned puddles are handled here,
        /// and only when HeroWaxFire exists.
        /// </summary>
        static bool Prefix(WaxPuddleFx __instance, DamageSource by)
        {
            if (__instance == null || !__instance.heroOwned || ItemPack2.HeroWaxFire == null) return true;
            try
            {
                // A puddle already ignited is skipped entirely, and the flag is set before
                // spawning so a second call during the spawn does nothing.
                if (R.Get<bool>(__instance, "m_ignited")) return false;
                R.Set(__instance, "m_ignited", true);
                // Credits the fire to the puddle's recorded source, or to the igniting source when
                // the puddle has none.
                DamageSource ds = FxFactory.SourceOf(__instance.gameObject) ?? by;
                FxFactory.SpawnOwned(ItemPack2.HeroWaxFire, __instance.Pos, ds, 0f);
                // The puddle is removed from the registry before despawning so it is not found
                // again once it goes back to the pool.
                Registered<WaxPuddleFx>.All.Remove(__instance);
                SystemPool.Despawn(__instance.gameObject);
                return false;
            }
            catch (Exception e) { Plugin.Log.LogWarning("Hero wax ignite: " + e.Message); return true; }
        }
    }

    [HarmonyPatch]
    internal static class Patch_ChainSparkJumpFlash
    {
        /// <summary>
        /// Thread-static, so the flag only reflects a chain-spark contact running on the current
        /// thread.
        /// </summary>
        [ThreadStatic] static bool s_inChain;
        static System.Reflection.MethodBase s_target;

        /// <summary>
        /// If the target method cannot be found, Prepare returns false and Harmony skips this
        /// patch.
        /// </summary>
        static bool Prepare()
        {
            s_target = AccessTools.Method(typeof(ChainSparkFx), "MsgOnAttackContact");
            return s_target != null;
        }

        static System.Reflection.MethodBase TargetMethod()
        {
            return s_target;
        }

        static void Prefix() { s_inChain = true; }
        /// <summary>
        /// The finalizer clears the flag even when the patched method throws, so later spawns are
        /// not swapped by mistake.
        /// </summary>
        static void Finalizer() { s_inChain = false; }

        public static bool InChain { get { return s_inChain; } }
    }

    [HarmonyPatch(typeof(SystemPool), "Spawn", new Type[] { typeof(GameObject), typeof(Vector3) })]
    internal static class Patch_ChainSparkJumpFlashSwap
    {
        // Only while a chain-spark contact is running does a spawn of KaurnFx.HitFx get replaced
        // by the chain jump flash.
        static void Prefix(ref GameObject prefab)
        {
            if (Patch_ChainSparkJumpFlash.InChain && ItemPack2.ChainJumpFlash != null
                && prefab != null && prefab == KaurnFx.HitFx)
                prefab = ItemPack2.ChainJumpFlash;
        }
    }

    public class FollowerHoldFx : MonoBehaviour
    {
        static readonly System.Reflection.FieldInfo s_timer =
            AccessTools.Field(typeof(Powerup), "m_activateTimer");
        public float range = 170f;
        Powerup m_pu;
        float m_scan;
        bool m_any;

        public void Reset() { m_scan = 0f; m_any = false; }
        void OnEnable() { Reset(); }

        /// <summary>
        /// Rescans every 0.2 seconds; between scans the last result is reused.
        /// </summary>
        void Update()
        {
            if (m_pu == null) m_pu = GetComponent<Powerup>();
            if (m_pu == null || s_timer == null) return;
            m_scan -= Time.deltaTime;
            if (m_scan <= 0f)
            {
                m_scan = 0.2f;
                GameObject hero = ModUtil.Hero();
                m_any = hero != null && ItemFixes.NearestMonster(hero.transform.position, range) != null;
            }
            if (m_any) return;
            // With no monster in range, the powerup's activate timer is pushed back up to 0.3
            // whenever it drops below that value.
            if ((float)s_timer.GetValue(m_pu) < 0.3f) s_timer.SetValue(m_pu, 0.3f);
        }
    }

    public class SeekMonsterFx : MonoBehaviour
    {
        public float range = 200f;
        ParticleMotion m_pm;
        GameObject m_target;
        Player m_targetPlayer;
        Collider m_targetBox;
        float m_retarget;

        public void Reset()
        { m_target = null; m_targetPlayer = null; m_targetBox = null; m_retarget = 0f; }
        void OnEnable() { Reset(); }

        void Update()
        {
            if (m_pm == null) m_pm = GetComponent<ParticleMotion>();
            if (m_pm == null) return;
            Vector2 pos = transform.position;
            // A target that is no longer a live monster clears all cached target state and resets
            // the rescan timer so a new search runs at once.
            if (m_target != null && !ItemFixes.LiveMonster(m_targetPlayer, ModUtil.Hero()))
                Reset();
            m_retarget -= Time.deltaTime;
            if (m_target == null && m_retarget <= 0f)
            {
                m_retarget = 0.25f;
                m_target = ItemFixes.NearestMonster(pos, range);
                if (m_target != null)
                {
                    m_targetPlayer = m_target.GetComponent<Player>();
                    m_targetBox = ItemFixes.Hurtbox(m_target);
                }
            }
            if (m_target == null) return;
            // Aims at the centre of the enabled hurtbox, otherwise 8 units above the target's
            // position.
            Vector2 aim = m_targetBox != null && m_targetBox.enabled
                ? (Vector2)m_targetBox.bounds.center
                : (Vector2)m_target.transform.position + new Vector2(0f, 8f);
            Vector2 d = aim - pos;
            // Steers only when the target is more than one unit away, which avoids normalising a
            // near-zero vector.
            if (d.sqrMagnitude > 1f) m_pm.SetDirection(d.normalized);
        }
    }

    [HarmonyPatch(typeof(Health), "Damage",
        new Type[] { typeof(DamageInfo), typeof(bool) })]
    [HarmonyPriority(800)]
    internal static class Patch_ItemDamageTag
    {
        // The previous Incoming value is saved in __state so nested Damage calls restore the outer
        // DamageInfo when they finish.
        static void Prefix(DamageInfo damage, out DamageInfo __state)
        {
            __state = ItemFixes.Incoming;
            ItemFixes.Incoming = damage;
        }

        // Runs even when Damage throws, so Incoming never stays pointing at a finished call.
        static void Finalizer(DamageInfo __state)
        {
            ItemFixes.Incoming = __state;
        }
    }
}
