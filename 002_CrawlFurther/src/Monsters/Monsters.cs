/*
 * Gives mod monsters optional per-prefab traits held in a static registry keyed by prefab name,
 * and hooks game methods to act on them. A pool-spawn hook runs per-template callbacks, Player
 * Awake attaches ModMonster to objects whose names start with "Mod", and a damage prefix scales
 * hits on the hero, runs item hooks and lets plates absorb the hero's hits. An effect-spawn hook
 * queues echoes and raises the health bar of non-hero players. A self-registering component list
 * supports nearest-member searches, RollReadout prints a roll once per victim, and StatusOverlays
 * keeps pooled icons in eight fixed slots stacked above the character. Strike moves attack and
 * death-effect origins to the feet, turns capsule hitboxes into deep boxes, resizes them, and
 * wraps spawn callbacks so spawns keep their template's scale.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Monsters
{
    // A monster's per-prefab traits. Each is optional.
    public class MonsterTraits
    {
        /// <summary>
        /// One entry per prefab name, shared by every spawn of that prefab.
        /// </summary>
        private static readonly Dictionary<string, MonsterTraits> s_byPrefab = new Dictionary<string, MonsterTraits>();
        /// <summary>
        /// Behaviour types attached to the monster; Add keeps each type at most once.
        /// </summary>
        public readonly List<Type> behaviours = new List<Type>();

        /// <summary>
        /// Static, so these are shared by the type rather than held per trait set.
        /// </summary>
        public static GameObject DefaultPlateFx, DefaultPlateBreakFx;
        public int maxPlates;
        public GameObject plateFx;
        public GameObject plateBreakFx;
        public bool showPlateCount;
        public Func<Vector2, bool> regenAt;
        public float regenPerSecond = 0.35f;

        public bool stealsGold;

        public bool stealth;
        public Func<Vector2, bool> hiddenAt;

        public bool echo;
        public GameObject echoFx;
        public float echoDelay = 0.6f;

        public float lifetime;
        public GameObject expireFx;

        /// <summary>
        /// A null or empty name or null traits is ignored without error; registering the same name
        /// again replaces the earlier traits.
        /// </summary>
        public static void Register(string prefabName, MonsterTraits traits)
        {
            if (string.IsNullOrEmpty(prefabName) || traits == null) return;
            s_byPrefab[prefabName] = traits;
        }

        /// <summary>
        /// Returns null for a null name or an unregistered prefab, so callers must check the
        /// result.
        /// </summary>
        public static MonsterTraits Of(string prefabName)
        {
            MonsterTraits t;
            return prefabName != null && s_byPrefab.TryGetValue(prefabName, out t) ? t : null;
        }

        /// <summary>
        /// Returns the same instance so calls chain, as in traits.Add&lt;A&gt;().Add&lt;B&gt;();
        /// adding a type twice leaves one entry.
        /// </summary>
        public MonsterTraits Add<T>() where T : MonsterBehaviour
        {
            if (!behaviours.Contains(typeof(T))) behaviours.Add(typeof(T));
            return this;
        }
    }
}

namespace CrawlFurther.Monsters
{
    [HarmonyPatch(typeof(SystemPool), "SpawnInternal")]
    internal static class Patch_SpawnHook
    {
        /// <summary>
        /// Runs after the pool has spawned an object. The hook is looked up by the prefab template,
        /// not the spawned instance, so every spawn of a template shares one callback.
        /// </summary>
        private static void Postfix(GameObject prefab, GameObject __result)
        {
            if (__result == null || prefab == null) return;
            Action<GameObject> hook;
            if (FxFactory.OnSpawn.TryGetValue(prefab, out hook) && hook != null)
            {
                // A throwing hook is logged and swallowed, so spawning still returns the object.
                try { hook(__result); }
                catch (Exception e) { FurtherCore.Log.LogError("Spawn hook for " + prefab.name + " failed: " + e); }
            }
        }
    }

    [HarmonyPatch(typeof(Player), "Awake")]
    internal static class Patch_PlayerAwake
    {
        /// <summary>
        /// Only objects whose name starts with "Mod" get a ModMonster, and never a second one. The
        /// event is raised after this, so listeners already see the component.
        /// </summary>
        private static void Postfix(Player __instance)
        {
            if (__instance == null) return;
            if (__instance.gameObject.name.StartsWith("Mod") && __instance.GetComponent<ModMonster>() == null)
                __instance.gameObject.AddComponent<ModMonster>();
            MonsterEvents.RaisePlayerAwake(__instance);
        }
    }

    // Mult keys are prefab names; unset = 1, so a monster without an entry deals its damage as before.
    [HarmonyPatch(typeof(Health), "Damage", new Type[] { typeof(DamageInfo), typeof(bool) })]
    internal static class Patch_HealthDamage
    {
        // If an earlier prefix already skipped the original, returning false keeps it skipped.
        // Missing, zero or negative damage, or a hit this health cannot take, passes through
        // untouched. The steps then run in order: multiplier, item hooks, plates.
        private static bool Prefix(Health __instance, DamageInfo damage, bool hitFriendly, ref bool __result, bool __runOriginal)
        {
            if (!__runOriginal) return false;
            if (damage == null || damage.m_source == null || damage.m_amount <= 0f
                || !__instance.CanDamage(damage.m_source, hitFriendly)) return true;

            // May be null; the multiplier and the plate check both handle that.
            GameObject atk = damage.m_source.m_sourceOwnerPlayer;
            // The multiplier applies only to direct hits on the hero by another object, never to
            // status damage; for example a multiplier of 1.5 turns 10 damage into 15.
            if (atk != null && !damage.m_isDamageFromStatus && atk != __instance.gameObject && __instance.gameObject == ModUtil.Hero())
            {
                float mult;
                if (MonsterFactory.DamageMult.TryGetValue(ModUtil.PrefabName(atk), out mult))
                    damage.m_amount *= mult;
            }
            // An item hook that returns true cancels the whole hit: the original is skipped and
            // reports no damage.
            if (Items.ItemRegistry.RunDamageHooks(__instance, damage, atk)) { __result = false; return false; }

            ModMonster mm = __instance.GetComponent<ModMonster>();
            // Only a victim carrying ModMonster with at least one plate left can block.
            if (mm == null || mm.Plates <= 0) return true;
            GameObject hero = ModUtil.Hero();
            if (hero == null || damage.m_source.m_sourceOwnerPlayer != hero) return true; // plates fend off the hero alone
            // When TryBlock fails, the hit goes on to the original method as normal damage.
            if (!mm.TryBlock(damage)) return true;
            __result = false; // taken by the plate
            return false;
        }
    }

    [HarmonyPatch(typeof(Attacks), "SpawnEffect", new Type[] { typeof(DamageEffectData), typeof(int) })]
    internal static class Patch_SpawnEffectEcho
    {
        // Maps an effect template to the template spawned as its echo; it is matched against the
        // spawned effect's data object, not the spawned instance.
        internal static readonly Dictionary<GameObject, GameObject> EchoOf = new Dictionary<GameObject, GameObject>();

        // Gives direct access to the private m_owner field without a reflection lookup on every
        // spawn.
        private static readonly AccessTools.FieldRef<Attacks, IAttacksOwner> s_owner =
            AccessTools.FieldRefAccess<Attacks, IAttacksOwner>("m_owner");

        private static void Postfix(Attacks __instance, DamageEffectData effectData, GameObject __result)
        {
            if (__result == null || effectData == null || effectData.m_object == null) return;
            // Owners that are not Components skip both the event and the echo.
            Component owner = s_owner(__instance) as Component;
            if (owner == null) return;

            Player pl = owner as Player;
            // The spawned-attack event fires for any Player owner, whether or not the effect has
            // an echo.
            if (pl != null && MonsterEvents.HasAttackSpawned) MonsterEvents.RaiseAttackSpawned(pl, __result, effectData.m_object);

            GameObject echo;
            if (!EchoOf.TryGetValue(effectData.m_object, out echo)) return;
            ModMonster mm = owner.GetComponent<ModMonster>();
            if (mm == null || !mm.Traits.echo) return;
            // Position, rotation and world scale are read from the effect as it spawns, so the
            // echo repeats the attack where it first appeared.
            mm.QueueEcho(echo, __result.transform.position, __result.transform.rotation, __result.transform.lossyScale, FxFactory.SourceOf(__result));
        }
    }

    [HarmonyPatch(typeof(Player), "Init")]
    internal static class Patch_ModHealthBarHeight
    {
        /// <summary>
        /// Skips the hero and players without a sprite. Parameters with three underscores are
        /// private fields injected by Harmony.
        /// </summary>
        private static void Postfix(Player __instance, exSprite ___m_sprite, bool ___m_isHero, GUIHealthBar ___m_healthbar)
        {
            try
            {
                if (___m_isHero || ___m_sprite == null) return;
                SpriteSheet sheet = SpriteSheets.ByAtlas(___m_sprite.atlas);
                if (sheet == null) return;
                int gx, gy, cellW, cellH;
                if (!MonsterFactory.Bounds(sheet, ___m_sprite.index, out gx, out gy, out cellW, out cellH)) return;

                // The height is sprite offset y plus gy plus cell height plus 11; for example an
                // offset of -16, gy 2 and a cell height of 30 give a rise of 27, with z at -20.
                Vector3 rise = new Vector3(0f, ((exPlane)___m_sprite).offset.y + gy + cellH + 11f, -20f);
                // Stored in m_healthBarOffset so later bar placement uses it; a bar that already
                // exists is moved now as well.
                R.Set(__instance, "m_healthBarOffset", rise);
                if (___m_healthbar != null)
                    ((Component)___m_healthbar).transform.position = ((Component)__instance).transform.position + rise;
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Health bar height: " + e.Message); }
        }
    }

    /// <summary>
    /// Each concrete T has its own static All list. Members join on enable and leave on disable or
    /// destroy; subclasses that override these must call the base method.
    /// </summary>
    public abstract class Registered<T> : MonoBehaviour where T : Registered<T>
    {
        public static readonly List<T> All = new List<T>();

        /// <summary>
        /// The Contains check keeps a member from being listed twice when it is enabled again.
        /// </summary>
        protected virtual void OnEnable() { if (!All.Contains((T)(object)(this))) All.Add((T)(object)(this)); }
        protected virtual void OnDisable() { All.Remove((T)(object)(this)); }
        protected virtual void OnDestroy() { All.Remove((T)(object)(this)); }
        public Vector2 Pos { get { return transform.position; } }

        // The nearest live member to p, within maxDist and past filter (null admits all).
        public static T Nearest(Vector2 p, float maxDist = 9999f, Predicate<T> filter = null)
        {
            T best = null;
            // Compares squared distances, and the comparison is strict: with maxDist 10 the limit
            // is 100, so a member exactly 10 away is not returned.
            float bestD = maxDist * maxDist;
            for (int i = 0; i < All.Count; i++)
            {
                // Unity's null check also skips destroyed objects still in the list.
                T x = All[i]; if (x == null) continue;
                if (filter != null && !filter(x)) continue;
                float d = (x.Pos - p).sqrMagnitude;
                if (d < bestD) { bestD = d; best = x; }
            }
            return best;
        }

        // The live members, compacted, as a snapshot the caller may mutate through while it
        // walks.
        public static List<T> Snapshot()
        {
            // Drops destroyed entries, then copies the list, so members that disable themselves
            // during the caller's loop do not change the list being walked.
            All.RemoveAll(x => x == null);
            return new List<T>(All);
        }

        protected Registered() { }
    }

    // A roll the hero can read: a number over a struck target, once per contact.
    public class RollReadout : MonoBehaviour
    {
        /// <summary>
        /// Passed on as the top of the range shown with the number.
        /// </summary>
        public int max = 6;
        public int roll;
        public bool fromSource;  // read the RollSource beside this component
        public bool besideHit;   // the number where the hit resolves, over what the weapon met

        /// <summary>
        /// Victims already shown for the current contact run. It is cleared on enable and on
        /// MsgSetSpawner, so a reused effect starts fresh.
        /// </summary>
        private readonly List<GameObject> m_shown = new List<GameObject>(4);

        private void OnEnable() { m_shown.Clear(); }

        private void MsgSetSpawner(DamageSource s) { m_shown.Clear(); }

        /// <summary>
        /// With fromSource it reads lastRoll from a RollSource on the same object, and yields 0
        /// when there is none, which suppresses the readout.
        /// </summary>
        private int Value
        {
            get
            {
                if (!fromSource) return roll;
                RollSource rs = GetComponent<RollSource>();
                return rs != null ? rs.lastRoll : 0;
            }
        }

        private void MsgOnAttackContact(DamageInfo d)
        {
            // Status damage, missing victims and rolls of zero or less never show a number.
            if (d == null || d.m_victim == null || d.m_isDamageFromStatus) return;
            int v = Value;
            if (v <= 0) return;
            GameObject victim = d.m_victim;
            for (int i = 0; i < m_shown.Count; i++)
                if (m_shown[i] == victim) return;
            // At most 8 victims are remembered: a ninth evicts the oldest, which could then get a
            // second number if it is struck again.
            if (m_shown.Count >= 8) m_shown.RemoveAt(0);
            m_shown.Add(victim);
            if (besideHit)
            {
                Collider box = ModUtil.Hurtbox(victim);
                Vector2 at = transform.position;
                float x = box != null ? box.bounds.center.x : victim.transform.position.x;
                // x is the hurtbox centre, and y is the effect's own height clamped into the box.
                // For example, a box spanning y 10 to 40 and an effect at 55 give 40, and the
                // number is drawn 12 right and 11 up from there.
                float y = box != null ? Mathf.Clamp(at.y, box.bounds.min.y, box.bounds.max.y) : at.y;
                FloatNumber.Roll(v, max, new Vector2(x + 12f, y + 11f), victim);
            }
            else FloatNumber.RollOver(victim, v, max, 2f);
        }
    }

    /// <summary>
    /// Subclasses write lastRoll, which RollReadout reads when fromSource is set.
    /// </summary>
    public abstract class RollSource : MonoBehaviour
    {
        public int lastRoll;

        protected RollSource() { }
    }

    /// <summary>
    /// small is required, because Show ignores a definition without it, while big is optional.
    /// indicator lets LateUpdate expire the overlay or drop it on death, once makes showing it
    /// again spawn a fresh instance, and height spaces stacked overlays.
    /// </summary>
    public class StatusOverlayDef
    {
        internal string statusName;
        internal Status status;
        internal GameObject small;
        internal GameObject big;
        internal OverlayAt at;
        internal float offsetY;
        internal bool liftOverHead;
        internal float height;
        internal bool indicator;
        internal bool once;
    }

    // Overlays above a character. Instances are pooled; on disable every tagged
    // instance despawns back into the pool, unless a deload is in progress.
    public class StatusOverlays : MonoBehaviour
    {
        /// <summary>
        /// Direct access to the manager's private status list and owner object.
        /// </summary>
        private static readonly AccessTools.FieldRef<PlayerStatusManager, List<ActiveStatus>> s_list =
            AccessTools.FieldRefAccess<PlayerStatusManager, List<ActiveStatus>>("m_statuses");
        private static readonly AccessTools.FieldRef<PlayerStatusManager, GameObject> s_owner =
            AccessTools.FieldRefAccess<PlayerStatusManager, GameObject>("m_gameObject");

        internal static bool Has(PlayerStatusManager m, Status s)
        {
            // A null manager, list or status gives false; statuses are matched by reference to
            // their data.
            List<ActiveStatus> list = m != null ? s_list(m) : null;
            if (list == null || s == null) return false;
            for (int i = 0; i < list.Count; i++) if (list[i] != null && list[i].m_data == s) return true;
            return false;
        }

        // The character whose manager this is.
        public static GameObject Owner(PlayerStatusManager m) { return m != null ? s_owner(m) : null; }
        /// <summary>
        /// Eight slots, with parallel arrays indexed by slot; a slot is free when its definition is
        /// null or its instance is no longer live.
        /// </summary>
        private const int Max = 8;
        private readonly StatusOverlayDef[] m_def = new StatusOverlayDef[Max];
        private readonly GameObject[] m_inst = new GameObject[Max];
        private readonly OverlayTag[] m_tag = new OverlayTag[Max];
        private readonly float[] m_y = new float[Max];
        /// <summary>
        /// 0 means the overlay never expires.
        /// </summary>
        private readonly float[] m_until = new float[Max];
        /// <summary>
        /// Occupied slots, so LateUpdate can return at once when there are none.
        /// </summary>
        private int m_count;
        private Health m_health;
        private Transform m_tr;
        private BoxCollider m_box;
        /// <summary>
        /// Ensures the child search runs once; a failed search is remembered too, leaving m_box
        /// null.
        /// </summary>
        private bool m_boxLooked;
        private exSprite m_spr;
        private Renderer m_rend;

        private void Awake()
        {
            m_tr = transform;
            m_spr = GetComponent<exSprite>();
            m_rend = GetComponent<Renderer>();
            m_health = GetComponent<Health>();
        }

        /// <summary>
        /// Head height above the transform and the character's width, defaulting to 18 and 12. The
        /// first child box on the DamagablePlayer layer, other than the root's own, sets both. The
        /// sprite's drawn top may raise the head height by at most 14; for example a box top of 20
        /// and a sprite gap of 40 give max(20, min(40, 34)) = 34.
        /// </summary>
        private void Measure(out float top, out float width)
        {
            top = 18f; width = 12f;
            if (!m_boxLooked)
            {
                m_boxLooked = true;
                int layer = LayerMask.NameToLayer("DamagablePlayer");
                BoxCollider[] all = GetComponentsInChildren<BoxCollider>(true);
                for (int i = 0; i < all.Length; i++)
                    if (all[i].transform != m_tr && all[i].gameObject.layer == layer) { m_box = all[i]; break; }
            }
            float t = m_tr.position.y;
            if (m_box != null)
            {
                Transform bt = m_box.transform;
                Vector3 s = bt.lossyScale;
                Vector3 c = bt.TransformPoint(m_box.center);
                top = c.y + Mathf.Abs(m_box.size.y * s.y) * 0.5f - t;
                width = Mathf.Abs(m_box.size.x * s.x);
            }
            float gap = -1f, fw = 0f;
            if (m_spr != null && m_spr.enabled && m_spr.atlas != null)
            {
                SpriteSheet sh = SpriteSheets.ByAtlas(m_spr.atlas);
                if (sh != null)
                {
                    int gx, gy, cw, ch;
                    if (MonsterFactory.Bounds(sh, m_spr.index, out gx, out gy, out cw, out ch))
                    {
                        float sy = Mathf.Abs(m_tr.lossyScale.y);
                        gap = (m_spr.offset.y + gy + ch) * sy;
                        fw = cw * Mathf.Abs(m_tr.lossyScale.x);
                    }
                }
                else if (m_rend != null)
                {
                    Bounds b = m_rend.bounds;
                    gap = b.max.y - t;
                    fw = b.size.x;
                }
            }
            // gap stays -1 when no sprite measure was found, leaving the box height as it is.
            if (gap > 0f) top = Mathf.Max(top, Mathf.Min(gap, top + 14f));
            width = Mathf.Max(width, fw);
        }

        internal void Show(StatusOverlayDef d)
        {
            Show(d, 0f);
        }

        /// <summary>
        /// An overlay already showing is kept rather than duplicated, unless it is marked once, in
        /// which case it is dropped and spawned again. A timed overlay shown again without a time
        /// becomes permanent, and a timed one keeps the later expiry; an untimed one stays untimed.
        /// </summary>
        internal void Show(StatusOverlayDef d, float seconds)
        {
            if (d == null || d.small == null) return;
            float until = seconds > 0f ? Time.time + seconds : 0f;
            for (int i = 0; i < Max; i++)
            {
                if (m_def[i] != d || !Live(i)) continue;
                if (d.once) { Drop(i); break; }
                if (m_until[i] > 0f) m_until[i] = until == 0f ? 0f : Mathf.Max(m_until[i], until);
                return;
            }
            int slot = -1;
            for (int i = 0; i < Max; i++) if (m_def[i] == null || !Live(i)) { slot = i; break; }
            // When all eight slots are taken, the request is ignored.
            if (slot < 0) return;
            float top, width;
            Measure(out top, out width);
            // The big art is used for wide (22 or more) or tall (top 34 or more) characters, when
            // it exists.
            GameObject pick = (width >= 22f || top >= 34f) && d.big != null ? d.big : d.small;
            float o;
            // Free overlays sit relative to the measured head, lifted ones at least 1 above the
            // head, and the rest at their fixed offset.
            if (d.at == OverlayAt.Free) o = top + d.offsetY;
            else if (d.liftOverHead) o = Mathf.Max(d.offsetY, top + 1f);
            else o = d.offsetY;

            GameObject go = SystemPool.Spawn(pick, Pos(o, 0f));
            if (go == null) return;
            go.transform.localScale = Vector3.one;
            // A pooled object may keep its tag from an earlier use, so ownership is reclaimed
            // here; Live relies on the owner pointing back at this component.
            OverlayTag t = go.GetComponent<OverlayTag>() ?? go.AddComponent<OverlayTag>();
            t.owner = this;
            m_def[slot] = d; m_inst[slot] = go; m_tag[slot] = t; m_y[slot] = o; m_until[slot] = until;
            Recount();
            Place();
        }

        public bool Showing(StatusOverlayDef d)
        {
            for (int i = 0; i < Max; i++) if (m_def[i] == d && Live(i)) return true;
            return false;
        }

        internal void Hide(StatusOverlayDef d)
        {
            for (int i = 0; i < Max; i++) if (m_def[i] == d) Drop(i);
            Recount();
        }

        private bool Live(int i)
        {
            GameObject g = m_inst[i];
            // An instance the pool has handed to another owner, or that is inactive, counts as
            // gone.
            return g != null && g.activeSelf && m_tag[i] != null && m_tag[i].owner == this;
        }

        private void Drop(int i)
        {
            // The owner is cleared before despawning; during a deload the object is left alone,
            // but the slot is still emptied.
            if (Live(i))
            {
                m_tag[i].owner = null;
                if (!SystemMain.GetDeloadInProgress()) SystemPool.Despawn(m_inst[i]);
            }
            m_def[i] = null; m_inst[i] = null; m_tag[i] = null; m_until[i] = 0f;
        }

        private void Recount()
        {
            m_count = 0;
            for (int i = 0; i < Max; i++) if (m_def[i] != null) m_count++;
        }

        private Vector3 Pos(float y, float dz)
        {
            Vector3 p = m_tr.position;
            // dz pushes an overlay further along -z, on top of the base 0.04.
            return new Vector3(p.x, p.y + y, p.z - 0.04f - dz);
        }

        private void Place()
        {
            // Stacked overlays (Free or lifted) climb by each one's scaled height plus 1; two of
            // height 8 at scale 1 sit at y and y + 9. Others keep their own offset and add
            // nothing. Slots whose instance is gone are cleared here.
            float acc = 0f;
            for (int i = 0; i < Max; i++)
            {
                if (m_def[i] == null) continue;
                if (!Live(i)) { m_def[i] = null; m_inst[i] = null; m_tag[i] = null; continue; }
                StatusOverlayDef d = m_def[i];
                bool stacked = d.at == OverlayAt.Free || d.liftOverHead;
                float y = m_y[i] + (stacked ? acc : 0f);
                m_inst[i].transform.position = Pos(y, stacked ? 0.02f : 0f);
                if (stacked) acc += d.height * m_inst[i].transform.localScale.y + 1f;
            }
        }

        private void LateUpdate()
        {
            if (m_count == 0) return;
            bool dead = m_health != null && !m_health.IsAlive();
            float now = Time.time;
            for (int i = 0; i < Max; i++)
            {
                StatusOverlayDef d = m_def[i];
                // Only indicator overlays expire on their timer or disappear on death; the rest
                // stay until Hide.
                if (d == null || !d.indicator) continue;
                if (dead || (m_until[i] > 0f && now >= m_until[i])) Drop(i);
            }
            Place();
            Recount();
        }

        /// <summary>
        /// Every instance goes back to the pool when the character is disabled.
        /// </summary>
        private void OnDisable()
        {
            for (int i = 0; i < Max; i++) if (m_def[i] != null) Drop(i);
            m_count = 0;
        }
    }

    /// <summary>
    /// Marks which StatusOverlays currently owns a pooled instance.
    /// </summary>
    internal class OverlayTag : MonoBehaviour { public StatusOverlays owner; }

    public static class Strike
    {
        /// <summary>
        /// Z depth given to every box hitbox made here.
        /// </summary>
        public const float BoxDepth = 230f;

        /// <summary>
        /// The effect count before new effects are added; passing it to Feet as from shifts only
        /// those added afterwards.
        /// </summary>
        public static int Mark(Player p) { return Kit.Effects(p).Count; }

        /// <summary>
        /// Effect data can be shared, so these sets make sure each item is shifted or wrapped only
        /// once.
        /// </summary>
        private static readonly HashSet<DamageEffectData> s_deathFixed = new HashSet<DamageEffectData>();
        private static readonly HashSet<GameObject> s_kept = new HashSet<GameObject>();

        private static MinMaxRange Shift(MinMaxRange r, float d)
        {
            // A null range becomes the fixed value d; a range without a maximum shifts its minimum
            // only.
            if (r == null) return new MinMaxRange(d);
            if (!r.m_hasMax) return new MinMaxRange(r.m_min + d);
            return new MinMaxRange(r.m_min + d, r.m_max + d);
        }

        // The mod's own death effects travel down to the feet. Shifted once per effect.
        public static void DeathAtFeet(Player p)
        {
            // Moves the mod's own ORIGIN death effects by dy, the baseline minus the spawn node's
            // y; for example a sprite offset of -16 gives a baseline of -14, and with a node at 10
            // dy is -24.
            DamageEffectData[] dd = R.Get<DamageEffectData[]>(p, "m_spawnOnDeath");
            if (dd == null) return;
            exSprite r = p.GetComponent<exSprite>();
            float baseline = r != null ? r.offset.y + 2f : 0f;
            Vector2 node = R.Get<Vector2>(p, "m_attackSpawnNode");
            float dy = baseline - node.y;
            for (int i = 0; i < dd.Length; i++)
            {
                DamageEffectData q = dd[i];
                if (q == null || q.m_object == null || !q.m_object.name.StartsWith("Mod")
                    || q.m_spawnPoint != DamageEffectData.eSpawnPoint.ORIGIN || s_deathFixed.Contains(q)) continue;
                s_deathFixed.Add(q);
                q.m_offsetY = Shift(q.m_offsetY, dy);
            }
        }

        /// <summary>
        /// Puts the attack node at the sprite's left offset and baseline plus nodeY. Nothing guards
        /// repeat calls, so calling it again shifts the effects again.
        /// </summary>
        public static void Feet(Player p, int from, float nodeY)
        {
            exSprite r = p.GetComponent<exSprite>();
            float left = r != null ? r.offset.x : 0f;
            float baseline = r != null ? r.offset.y + 2f : 0f;
            Vector2 node = R.Get<Vector2>(p, "m_attackSpawnNode");
            Vector2 origin = new Vector2(left, baseline + nodeY);
            R.Set(p, "m_attackSpawnNode", origin);
            // Death effects that are not the mod's own keep their place while the origin moves.
            DamageEffectData[] dd = R.Get<DamageEffectData[]>(p, "m_spawnOnDeath");
            if (dd != null)
                foreach (DamageEffectData d in dd)
                    if (d != null && d.m_spawnPoint == DamageEffectData.eSpawnPoint.ORIGIN)
                    {
                        if (d.m_object == null || !d.m_object.name.StartsWith("Mod"))
                        d.m_offsetY = Shift(d.m_offsetY, node.y - origin.y);
                    }
            List<DamageEffectData> mine = Kit.Effects(p);
            for (int i = Mathf.Max(0, from); i < mine.Count; i++)
            {
                DamageEffectData d = mine[i];
                if (d == null) continue;
                // ORIGIN effects are offset by -nodeY, which brings them back to the baseline;
                // OWNS_ATTACK effects are offset by the baseline.
                if (d.m_spawnPoint == DamageEffectData.eSpawnPoint.ORIGIN) d.m_offsetY = Shift(d.m_offsetY, -nodeY);
                else if (d.m_spawnPoint == DamageEffectData.eSpawnPoint.OWNS_ATTACK) d.m_offsetY = Shift(d.m_offsetY, baseline);
            }
        }

        public static void Boxify(GameObject go)
        {
            if (go == null) return;
            CapsuleCollider[] caps = go.GetComponents<CapsuleCollider>();
            for (int i = 0; i < caps.Length; i++)
            {
                CapsuleCollider c = caps[i];
                float w, h;
                // Direction 0 is along x and 1 along y; any other axis gives a square of the
                // diameter. For example, direction 1 with radius 5 and height 30 gives a 10 by 30
                // box.
                if (c.direction == 0) { w = Mathf.Max(c.height, c.radius * 2f); h = c.radius * 2f; }
                else if (c.direction == 1) { w = c.radius * 2f; h = Mathf.Max(c.height, c.radius * 2f); }
                else { w = h = c.radius * 2f; }
                BoxCollider b = go.AddComponent<BoxCollider>();
                b.isTrigger = c.isTrigger;
                b.enabled = c.enabled;
                b.sharedMaterial = c.sharedMaterial;
                b.center = new Vector3(c.center.x, c.center.y, 5f);
                b.size = new Vector3(w, h, Strike.BoxDepth);

                DamageEffect de = go.GetComponent<DamageEffect>();
                // Contact data is pointed at the new box before the capsule is destroyed, so no
                // entry is left holding the removed collider.
                if (de != null && de.m_contactData != null)
                    foreach (ContactData cd in de.m_contactData)
                        if (cd != null && cd.m_collider == c) cd.m_collider = b;

                // Destroyed immediately, so later GetComponents calls in the same frame see only
                // boxes.
                UnityEngine.Object.DestroyImmediate(c);
            }
        }

        public static void Collider(GameObject go, float w, float h, float cx = 0f, float cy = 0f)
        {
            if (go == null) return;
            Boxify(go);
            // Resizes every box, including converted ones, while keeping each box's depth at least
            // BoxDepth and its z centre.
            BoxCollider[] boxes = go.GetComponents<BoxCollider>();
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i].size = new Vector3(w, h, Mathf.Max(boxes[i].size.z, BoxDepth));
                boxes[i].center = new Vector3(cx, cy, boxes[i].center.z);
            }
            SphereCollider[] sph = go.GetComponents<SphereCollider>();
            for (int i = 0; i < sph.Length; i++)
            {
                // Spheres take half the larger side; w 20 and h 40 give a radius of 20.
                sph[i].radius = Mathf.Max(w, h) * 0.5f;
                sph[i].center = new Vector3(cx, cy, sph[i].center.z);
            }
        }

        public static void HitBox(GameObject go, float w, float h, float cx = 0f, float cy = 0f)
        {
            if (go == null) return;
            // A unit local scale keeps the given sizes from being multiplied by the object's own
            // scale.
            go.transform.localScale = Vector3.one;
            Collider(go, w, h, cx, cy);
        }

        // Set the art pivot from an explicit grid coordinate on the sheet.
        public static void ArtAt(GameObject go, string sheet, int gx, int gy)
        {
            if (go == null) return;
            SpriteSheet sh = SpriteSheets.Get(sheet);
            exSprite r = go.GetComponent<exSprite>();
            if (sh == null || r == null) return;
            r.anchor = exPlane.Anchor.BotCenter;
            // Anchors at bottom centre so the chosen cell pixel lands on the pivot; with a 32 by
            // 32 cell, gx 10 and gy 20, the offset is (5.5, -11).
            r.offset = new Vector2(sh.manifest.cellW * 0.5f - gx - 0.5f, gy + 1f - sh.manifest.cellH);
        }

        public static void Ground(GameObject go, string sheet, int gx, int gy, float w, float h)
        {
            ArtAt(go, sheet, gx, gy);
            Collider(go, w, h, 0f, 0f);
        }

        public static void ArmSwipe2(GameObject go)
        {
            DamageEffect de = go != null ? go.GetComponent<DamageEffect>() : null;
            if (de != null) R.Set(de, "m_collisionOnAtStart", true);
        }

        // Every spawn of the template takes the template's scale, keeping its own horizontal flip.
        public static void KeepScale(GameObject tmpl)
        {
            if (tmpl == null || s_kept.Contains(tmpl)) return;
            s_kept.Add(tmpl);
            Action<GameObject> prev;
            FxFactory.OnSpawn.TryGetValue(tmpl, out prev);
            FxFactory.OnSpawn[tmpl] = spawned =>
            {
                if (prev != null) prev(spawned);
                if (tmpl == null || spawned == null) return;
                Vector3 ts = tmpl.transform.localScale;
                Vector3 ss = spawned.transform.localScale;
                spawned.transform.localScale = new Vector3((ss.x < 0f ? -1f : 1f) * Mathf.Abs(ts.x), Mathf.Abs(ts.y),
                    ts.z == 0f ? 1f : Mathf.Abs(ts.z));
            };
        }

        public static void KeepAllScales()
        {
            int kept = 0;
            // Only templates whose x or y scale differs from 1 by at least 0.001 are wrapped, and
            // templates already wrapped are skipped.
            foreach (KeyValuePair<string, GameObject> kv in FxFactory.Templates)
            {
                GameObject t = kv.Value;
                if (t == null || s_kept.Contains(t)) continue;
                Vector3 s = t.transform.localScale;
                if (Mathf.Abs(s.x - 1f) < 0.001f && Mathf.Abs(s.y - 1f) < 0.001f) continue;
                KeepScale(t);
                kept++;
            }
            if (kept > 0) FurtherCore.Log.LogInfo("Strike: kept template scale on " + kept + " effects");
        }
    }
}
