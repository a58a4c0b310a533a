/*
 * Weapon side effects that ride on spawned effect objects and add behaviour on top of a plain hit.
 * Each one reacts to some of three inputs: the spawning DamageSource through MsgSetSpawner, each
 * DamageInfo through MsgOnAttackContact, and per-frame Update or LateUpdate. Counters that must
 * outlive a single effect are kept on the wielder's WeaponRuntime, found with WeaponRuntime.On.
 * Examples are slam and guard counts, reap stacks and the star list. Per-victim state lives on
 * components added to the monster itself (WpnChill, WpnPlague), whose overlays are tied on through
 * WpnFollowFx.Refresh. WpnBeadFx is the shared flying carrier that lets a plague spore or reaper
 * soul act only when it reaches its target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Weapons
{
    /// <summary>
    /// A bead that flies to its target and "arrives": it heals the target if set to,
    /// then runs its arrival action.
    /// </summary>
    public class WpnBeadFx : MonoBehaviour
    {
        /// <summary>
        /// Until a target is assigned the bead waits in place; once a target it had becomes null or
        /// inactive, the bead despawns itself.
        /// </summary>
        public Transform target;
        public bool heals;
        /// <summary>
        /// Runs at most once: it is cleared before being invoked and also when the target is lost.
        /// </summary>
        public Action arrive;
        /// <summary>
        /// Starts at 60 after Reset and grows by 600 per second, so after half a second of flight
        /// the bead moves at 360 units per second.
        /// </summary>
        private float m_speed;

        public void Reset() { target = null; heals = false; arrive = null; m_speed = 60f; }

        private void Update()
        {
            // Only a bead that actually had a target despawns here; clearing arrive first keeps a
            // lost bead from ever running its action.
            if (target == null || !target.gameObject.activeInHierarchy)
            { if (target != null) { target = null; arrive = null; SystemPool.Despawn(gameObject); } return; }
            m_speed += 600f * Time.deltaTime;
            // The bead aims at a point just above its target.
            Vector2 p = transform.position;
            Vector2 to = (Vector2)target.position + new Vector2(0f, 8f) - p;
            float d = to.magnitude;
            // Arrival is within 5 units of the aim point, which sits 8 units above the target's
            // origin.
            if (d < 5f)
            {
                if (heals) Mend(target.gameObject);
                // The action is taken out before it runs, so nothing can trigger it twice. A
                // throwing action is logged, so the bead is still cleared and despawned.
                Action act = arrive; arrive = null;
                if (act != null) { try { act(); } catch (Exception e) { Plugin.Log.LogError("Bead arrive: " + e); } }
                target = null;
                SystemPool.Despawn(gameObject);
                return;
            }
            // The step is capped at the remaining distance so the bead never overshoots. Example:
            // d = 10, speed 360, dt 0.05 gives a step of 18, capped to 10, landing on the point so
            // the next frame arrives.
            p += (to / d) * Mathf.Min(d, m_speed * Time.deltaTime);
            // Only x and y move; the bead's own z is kept for draw order.
            transform.position = new Vector3(p.x, p.y, transform.position.z);
        }

        /// <summary>
        /// Heals by WpnLeechFx.Heal and shows LeechHeal 8 units above the hero. Nothing happens for
        /// a null hero, a missing Health or a dead one.
        /// </summary>
        public static void Mend(GameObject hero)
        {
            Health h = hero != null ? hero.GetComponent<Health>() : null;
            if (h == null || !h.IsAlive()) return;
            h.Heal(WpnLeechFx.Heal);
            WpnUtil.Spawn(WeaponFx.LeechHeal, (Vector2)hero.transform.position + new Vector2(0f, 8f), null, 0f);
        }
    }

    /// <summary>Every 3rd Bell Slam tolls a second pulse.</summary>
    public class WpnBellFx : MonoBehaviour
    {
        public const int Every = 3;
        public const float TollDelay = 0.45f;

        /// <summary>
        /// Counting happens on the wielder's runtime, so slams from separate effect objects share
        /// one count.
        /// </summary>
        private void MsgSetSpawner(DamageSource s)
        {
            if (s == null || s.m_sourceOwnerPlayer == null) return;
            WeaponRuntime rt = WeaponRuntime.On(s.m_sourceOwnerPlayer);
            // The counter is pre-incremented, so slams 3, 6, 9 and so on toll; without a runtime,
            // no count is kept.
            if (rt == null || ++rt.bellSlams % Every != 0) return;
            // Position is captured now, so the toll lands where this slam was even if this object
            // moves or is gone after the delay.
            Vector2 at = transform.position;
            // A fresh source copies the slam's owner, player and damage modifiers for the toll.
            DamageSource src = new DamageSource(null, s.m_sourceOwner, s.m_sourcePlayer, -1, -1, s.m_damageMod, false);
            // The spawn is deferred through the runtime by TollDelay, 0.45 seconds.
            rt.Later(TollDelay, () => WpnUtil.Spawn(WeaponFx.BellToll, at, src, 0f));
        }
    }

    /// <summary>
    /// Soul Fire: each monster it kills releases a seeking wisp. Trailing memory catches
    /// the deaths the blast itself causes.
    /// </summary>
    public class WpnSoulFireFx : MonoBehaviour
    {
        public const float WispRange = 120f;
        public const float Memory = 0.6f;
        /// <summary>
        /// Victims that have already released a wisp; HashSet.Add refusing a duplicate is what
        /// limits each death to one wisp.
        /// </summary>
        private readonly HashSet<GameObject> m_freed = new HashSet<GameObject>();
        /// <summary>
        /// Each touched monster maps to the time of its latest contact.
        /// </summary>
        private readonly Dictionary<GameObject, float> m_touched = new Dictionary<GameObject, float>();
        /// <summary>
        /// Reused copy of the keys, so entries can be removed from m_touched while walking them.
        /// </summary>
        private readonly List<GameObject> m_scratch = new List<GameObject>();
        private DamageSource m_src;

        public void Reset() { m_freed.Clear(); m_touched.Clear(); m_src = null; }
        /// <summary>
        /// A new spawn starts from empty sets and takes its source from the spawner.
        /// </summary>
        private void MsgSetSpawner(DamageSource s) { Reset(); m_src = s; }

        private void MsgOnAttackContact(DamageInfo d)
        {
            // Only monsters carrying Player are tracked.
            if (d == null || d.m_victim == null || d.m_victim.GetComponent<Player>() == null) return;
            // If no spawner source arrived, the first contact's source is used for the wisps.
            if (m_src == null) m_src = d.m_source;
            m_touched[d.m_victim] = Time.time;
            Check(d.m_victim);
        }

        private void Update()
        {
            // Each touched monster is rechecked every frame for up to Memory seconds after its
            // last contact, so a death that only registers after the contact message still frees a
            // wisp. Example: touched at t = 1.0, checked until t passes 1.6.
            if (m_touched.Count == 0) return;
            m_scratch.Clear();
            m_scratch.AddRange(m_touched.Keys);
            foreach (GameObject v in m_scratch)
            {
                // Destroyed entries and ones older than Memory are dropped without a wisp.
                if (v == null || Time.time - m_touched[v] > Memory) { m_touched.Remove(v); continue; }
                Check(v);
            }
        }

        private void Check(GameObject v)
        {
            Health h = v.GetComponent<Health>();
            // A wisp needs a Health that is no longer alive and a victim not already in m_freed.
            if (h == null || h.IsAlive() || !m_freed.Add(v)) return;
            // Once freed, the victim no longer needs rechecking in Update.
            m_touched.Remove(v);
            ReleaseWisp(v, m_src);
        }

        /// <summary>One wisp sprite seeks the nearest living monster held at spawn.</summary>
        public static void ReleaseWisp(GameObject from, DamageSource src)
        {
            // The wisp starts 8 units above the corpse and looks for the nearest monster within
            // 120, excluding the corpse itself.
            Vector2 at = (Vector2)from.transform.position + new Vector2(0f, 8f);
            GameObject target = WpnUtil.Nearest(at, WispRange, new GameObject[] { from });
            float heading = 90f;
            if (target != null)
            {
                Vector2 d = (Vector2)target.transform.position + new Vector2(0f, 6f) - at;
                // Heading in degrees toward a point 6 above the target; an offset of (10, 10)
                // gives 45. With no target it stays 90, straight up.
                heading = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            }
            GameObject wisp = WpnUtil.Spawn(WeaponFx.Wisp, at, src, heading);
            WpnSeekFx seek = wisp != null ? wisp.GetComponent<WpnSeekFx>() : null;
            // Passing heading and target keeps WpnSeekFx from falling back to the spawn rotation
            // on its first frame.
            if (seek != null) seek.Aim(heading, target);
        }
    }

    /// <summary>Seeking soul: curves onto the nearest living monster.</summary>
    public class WpnSeekFx : MonoBehaviour
    {
        public const float Speed = 150f;
        public const float Turn = 300f;
        /// <summary>
        /// Travel direction in degrees; it turns toward the target rather than snapping.
        /// </summary>
        private float m_heading;
        /// <summary>
        /// Countdown to the next search; it ticks down even while a target is held.
        /// </summary>
        private float m_retarget;
        private GameObject m_target;
        private bool m_aimed;

        /// <summary>
        /// Clearing m_aimed makes the next Update take its heading from the rotation unless Aim is
        /// called first.
        /// </summary>
        public void Reset() { m_aimed = false; m_target = null; m_retarget = 0f; }
        public void Aim(float heading, GameObject target) { m_heading = heading; m_target = target; m_aimed = true; }

        private void Update()
        {
            // If Aim was never called, the current z rotation becomes the starting heading.
            if (!m_aimed) { m_heading = transform.eulerAngles.z; m_aimed = true; }
            Vector2 pos = transform.position;
            m_retarget -= Time.deltaTime;
            // A target that went inactive or is no longer a live monster relative to the hero is
            // dropped, freeing the wisp to search again.
            if (m_target != null
                && (!m_target.activeInHierarchy || !WpnUtil.LiveMonster(m_target.GetComponent<Player>(), ModUtil.Hero())))
                m_target = null;
            // Without a target, look for a new one every 0.2 seconds.
            if (m_target == null && m_retarget <= 0f)
            {
                // Searches are throttled to every 0.2 seconds and reach 140 units, a little past
                // the 120 used when the wisp was released.
                m_retarget = 0.2f;
                m_target = WpnUtil.Nearest(pos, 140f, null);
            }
            if (m_target != null)
            {
                Vector2 d = (Vector2)m_target.transform.position + new Vector2(0f, 6f) - pos;
                float want = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
                // Turning is capped at 300 degrees per second along the shorter way around; at dt
                // 0.02 that is 6 degrees per frame.
                m_heading = Mathf.MoveTowardsAngle(m_heading, want, Turn * Time.deltaTime);
            }
            Vector2 fwd = new Vector2(Mathf.Cos(m_heading * Mathf.Deg2Rad), Mathf.Sin(m_heading * Mathf.Deg2Rad));
            // Speed is constant at 150 whether or not there is a target.
            pos += fwd * Speed * Time.deltaTime;
            transform.position = new Vector3(pos.x, pos.y, transform.position.z);
            // The sprite is rotated to match the heading.
            transform.rotation = Quaternion.Euler(0f, 0f, m_heading);
            Vector3 ls = transform.localScale;
            // A negative x scale is made positive so a mirrored sprite does not fight the
            // rotation.
            if (ls.x < 0f) transform.localScale = new Vector3(-ls.x, ls.y, ls.z);
        }
    }

    /// <summary>Storm Hooks: the first hit leaps on, 3 jumps bouncing off the last struck.</summary>
    public class WpnChainFx : MonoBehaviour
    {
        public const int Jumps = 3;
        public const float Range = 48f;
        public const float Falloff = 0.6f;
        public const float Step = 0.07f;
        /// <summary>
        /// Set on the first contact so only one chain starts per spawn; Reset clears it.
        /// </summary>
        private bool m_done;

        public void Reset() { m_done = false; }

        private void MsgOnAttackContact(DamageInfo d)
        {
            if (m_done || d == null || d.m_victim == null || d.m_source == null) return;
            m_done = true;
            WeaponRuntime rt = WeaponRuntime.On(d.m_source.m_sourceOwnerPlayer);
            // The coroutine runs on the wielder's runtime, so the chain keeps going after this
            // effect object despawns.
            if (rt != null) rt.StartCoroutine(Chain(d.m_victim, d.m_amount));
        }

        private static System.Collections.IEnumerator Chain(GameObject first, float amount)
        {
            // Every monster already hit, including the first, is excluded from later jumps.
            List<GameObject> struck = new List<GameObject> { first };
            GameObject cur = first;
            Vector2 curPos = first.transform.position;
            float dmg = amount;
            WpnUtil.Spawn(WeaponFx.Spark, curPos + new Vector2(0f, 7f), null, 0f);
            for (int i = 0; i < Jumps; i++)
            {
                yield return new WaitForSeconds(Step);
                // Position follows the current victim while it is active; otherwise the last known
                // spot is the origin for the next jump.
                if (cur != null && cur.activeInHierarchy) curPos = cur.transform.position;
                GameObject next = WpnUtil.Nearest(curPos, Range, struck);
                // The chain ends early when no unstruck monster lies within 48 units.
                if (next == null) yield break;
                // Damage shrinks before each jump: a 10 damage hit gives 6, then 3.6, then 2.16.
                dmg *= Falloff;
                Vector2 np = next.transform.position;
                // An arc is drawn between the two points, both raised 7 units.
                WpnUtil.Span(WeaponFx.Arc, curPos + new Vector2(0f, 7f), np + new Vector2(0f, 7f), Range);
                WpnUtil.Spawn(WeaponFx.Spark, np + new Vector2(0f, 7f), null, 0f);
                // Knockback direction points from the previous link to the new victim.
                WpnUtil.Hit(next, dmg, (np - curPos).normalized, 0.2f, null);
                struck.Add(next);
                cur = next;
                curPos = np;
            }
        }
    }

    /// <summary>An effect that follows its target at a fixed offset.</summary>
    public class WpnFollowFx : MonoBehaviour
    {
        public Transform target;
        public Vector2 offset;

        /// <summary>
        /// Returns null when the template or target is null or the spawn fails. Otherwise it
        /// returns the spawned effect, set to follow the target at the offset and placed in front
        /// of it by 0.03.
        /// </summary>
        public static GameObject Attach(GameObject tmpl, GameObject to, Vector2 offset)
        {
            if (tmpl == null || to == null) return null;
            GameObject spark = WpnUtil.Spawn(tmpl, (Vector2)to.transform.position + offset, null, 0f);
            if (spark == null) return null;
            // A pooled spark may already carry the component.
            WpnFollowFx follow = spark.GetComponent<WpnFollowFx>() ?? spark.AddComponent<WpnFollowFx>();
            follow.target = to.transform;
            follow.offset = offset;
            ModAttach.Front(spark, to, 0.03f);
            return spark;
        }

        /// <summary>
        /// Despawns the old effect if it still follows the target, then attaches a fresh one.
        /// </summary>
        public static GameObject Refresh(GameObject old, GameObject tmpl, GameObject to, Vector2 offset)
        {
            // The old effect is despawned only while active and still following this same target.
            // A pooled instance now serving someone else is left alone.
            WpnFollowFx held = old != null && old.activeInHierarchy ? old.GetComponent<WpnFollowFx>() : null;
            if (held != null && to != null && held.target == to.transform)
            {
                // Clearing target makes Follows report false for this instance right away.
                held.target = null;
                SystemPool.Despawn(old);
            }
            return Attach(tmpl, to, offset);
        }

        /// <summary>True while <paramref name="fx"/> still following <paramref name="to"/> — not recycled.</summary>
        public static bool Follows(GameObject fx, GameObject to)
        {
            WpnFollowFx held = fx != null && fx.activeInHierarchy ? fx.GetComponent<WpnFollowFx>() : null;
            // Compares transforms, so an effect moved onto another wearer no longer counts as held
            // here.
            return held != null && to != null && held.target == to.transform;
        }

        /// <summary>Releases a held spark to the pool, if it is still held by this wearer.</summary>
        public static void Drop(GameObject fx, GameObject to)
        {
            if (!Follows(fx, to)) return;
            // Clearing target before despawn keeps the released instance from still matching this
            // wearer.
            fx.GetComponent<WpnFollowFx>().target = null;
            SystemPool.Despawn(fx);
        }

        private void LateUpdate()
        {
            // The effect removes itself once its target is gone. LateUpdate places it after the
            // target has moved this frame.
            if (target == null || !target.gameObject.activeInHierarchy)
            {
                target = null;
                SystemPool.Despawn(gameObject);
                return;
            }
            transform.position = new Vector3(
                target.position.x + offset.x, target.position.y + offset.y, transform.position.z);
        }

        /// <summary>
        /// A disabled or pooled instance forgets its wearer, so Follows and Refresh stop matching
        /// it.
        /// </summary>
        private void OnDisable() { target = null; }
    }

    /// <summary>Frost Needle on the wire: every hit a monster takes is a stack of frost.</summary>
    public class WpnFrostFx : MonoBehaviour
    {
        private void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_victim == null || d.m_source == null) return;
            // Every contact is one stack; WpnChill does the counting.
            WpnChill.Add(d.m_victim, d.m_source);
        }
    }

    /// <summary>
    /// Hit-stacking frost, kept per monster. A third stack spends the chill bursting
    /// into shards, and wearing off spends nothing at all.
    /// </summary>
    public class WpnChill : MonoBehaviour
    {
        public const int Stacks = 3;
        public const float Timeout = 2.5f;
        public const float ShatterDamage = 0.85f;
        /// <summary>
        /// Hits since the chill last cleared; it returns to 0 on shatter, timeout or disable.
        /// </summary>
        private int m_stacks;
        /// <summary>
        /// Seconds left before the chill wears off, reset to Timeout on each hit.
        /// </summary>
        private float m_t;
        /// <summary>
        /// The overlay effect currently following this monster, if any.
        /// </summary>
        private GameObject m_fx;

        public static void Add(GameObject v, DamageSource src)
        {
            // Only living monsters with Player are chilled; the component is added on the first
            // stack and then reused.
            if (!WpnUtil.Alive(v) || v.GetComponent<Player>() == null) return;
            (v.GetComponent<WpnChill>() ?? v.AddComponent<WpnChill>()).Stack(src);
        }

        private void Stack(DamageSource src)
        {
            // The chill burns down from the last hit, and the crust grows with each one.
            m_t = Timeout;
            // Stack 1 shows FrostChill and stack 2 shows FrostChill2 when it exists. Stack 3 falls
            // through to the shatter.
            if (++m_stacks < Stacks)
            {
                GameObject over = m_stacks >= 2 && WeaponFx.FrostChill2 != null ? WeaponFx.FrostChill2 : WeaponFx.FrostChill;
                // Refresh swaps the old overlay for the new one instead of stacking sprites.
                m_fx = WpnFollowFx.Refresh(m_fx, over, gameObject, new Vector2(0f, 7f));
                return;
            }
            Clear();
            // The shatter gets its own source copying the hit's owner, player and damage
            // modifiers.
            DamageSource own = new DamageSource(null, src.m_sourceOwner, src.m_sourcePlayer, -1, -1, src.m_damageMod, false);
            WpnUtil.Spawn(WeaponFx.FrostShatter, (Vector2)transform.position + new Vector2(0f, 6f), own, 0f);
        }

        private void Update()
        {
            if (m_stacks == 0) return;
            // After 2.5 seconds without a hit, the chill clears without shattering.
            if ((m_t -= Time.deltaTime) <= 0f) Clear();
        }

        private void Clear()
        {
            m_stacks = 0;
            // Only an active overlay is despawned; the reference is dropped either way.
            if (m_fx != null && m_fx.activeInHierarchy) SystemPool.Despawn(m_fx);
            m_fx = null;
        }

        /// <summary>
        /// A disabled monster loses its chill and overlay.
        /// </summary>
        private void OnDisable() { Clear(); }
    }

    /// <summary>Mercy's Edge: a monster struck at or below 35% of its health takes the hit again.</summary>
    public class WpnMercyFx : MonoBehaviour
    {
        public const float Threshold = 0.35f;

        private void MsgOnAttackContact(DamageInfo d)
        {
            // Contacts carrying no damage are ignored.
            if (d == null || d.m_victim == null || d.m_amount <= 0f) return;
            Health h = d.m_victim.GetComponent<Health>();
            // The victim must still be alive after this hit, have Health and be a monster.
            if (h == null || !h.IsAlive() || d.m_victim.GetComponent<Player>() == null) return;
            // Health is measured as it was before this hit landed.
            if ((h.GetHealthCurrent() + d.m_amount) / Mathf.Max(0.01f, h.GetHealthMax()) > Threshold) return;
            WpnUtil.Spawn(WeaponFx.MercyX, (Vector2)d.m_victim.transform.position + new Vector2(0f, 8f), null, 0f);
            // The repeat uses the same amount and direction as the original hit.
            WpnUtil.Hit(d.m_victim, d.m_amount, d.m_direction, 0.3f, null);
        }
    }

    /// <summary>
    /// Reaper: every kill adds a damage stack, up to five, and sends a soul flying back
    /// to its wielder.
    /// </summary>
    public class WpnReapFx : MonoBehaviour
    {
        public const int MaxStacks = 5;
        public const float PerStack = 0.1f;
        /// <summary>
        /// Each victim counts as one kill per spawn, however many contacts it takes.
        /// </summary>
        private readonly HashSet<GameObject> m_reaped = new HashSet<GameObject>();
        /// <summary>
        /// Runtime of the wielder, found from the spawner; without it no stacks are read or gained.
        /// </summary>
        private WeaponRuntime m_rt;

        private void MsgSetSpawner(DamageSource s)
        {
            m_reaped.Clear();
            m_rt = s != null ? WeaponRuntime.On(s.m_sourceOwnerPlayer) : null;
            int n = m_rt != null ? m_rt.reapStacks : 0;
            // Damage is set once at spawn from the stacks held then: 3 stacks give 1 + 0.1 × 3 =
            // 1.3.
            WpnUtil.SetDamage(GetComponent<DamageEffect>(), 1f + PerStack * n);
        }

        private void MsgOnAttackContact(DamageInfo d)
        {
            // Only a victim no longer alive after the contact counts, so hits on living monsters
            // do nothing here.
            if (d == null || d.m_victim == null || m_rt == null || WpnUtil.Alive(d.m_victim) || !m_reaped.Add(d.m_victim)) return;
            if (d.m_victim.GetComponent<Player>() == null) return;
            // Capped at 5, so later spawns reach at most 1.5 times damage.
            if (m_rt.reapStacks < MaxStacks) m_rt.reapStacks++;
            GameObject soul = WpnUtil.Spawn(WeaponFx.ReapSoul,
                (Vector2)d.m_victim.transform.position + new Vector2(0f, 8f), null, 0f);
            WpnBeadFx bead = soul != null ? soul.GetComponent<WpnBeadFx>() : null;
            // The soul bead is sent to the wielder's runtime object.
            if (bead != null) bead.target = m_rt.transform;
        }
    }

    /// <summary>Gravity Well: a heavy pull on nearby small monsters as it opens.</summary>
    public class WpnGravityFx : MonoBehaviour
    {
        public const float Reach = 64f;
        public const float Implode = 0.45f;
        /// <summary>
        /// The pull happens on the first Update after spawn or Reset only.
        /// </summary>
        private bool m_done;
        public void Reset() { m_done = false; }

        private void Update()
        {
            if (m_done) return;
            m_done = true;
            Vector2 c = (Vector2)transform.position;
            GameObject hero = ModUtil.Hero();
            // All Player objects are scanned once; LiveMonster filters them against the hero.
            foreach (Player p in FindObjectsOfType<Player>())
            {
                if (!WpnUtil.LiveMonster(p, hero)) continue;
                // Monsters with more than 30 max health are too heavy to pull.
                if (p.GetComponent<Health>().GetHealthMax() > 30f) continue;
                Vector2 mp = (Vector2)p.transform.position;
                Vector2 off = mp - c;
                float dist = off.magnitude;
                // Only monsters 8 to 64 units from the centre are pulled; closer ones are left in
                // place.
                if (dist > Reach || dist < 8f) continue;
                // The destination lies 7 units from the centre on the monster's side. A monster 40
                // units right is aimed 7 right of centre, passed through SafePoint with 4.
                Vector2 to = ModUtil.SafePoint(mp, c + (off / dist) * 7f, 4f);
                // Each pulled monster is dragged there over 0.24.
                WpnDragged.Drag(p.gameObject, to, 0.24f, null);
            }
        }
    }

    /// <summary>
    /// Twin Hydra: after a moment the bolt splits into three shards fanned around its facing.
    /// </summary>
    public class WpnSplitFx : MonoBehaviour
    {
        public const float SplitAfter = 0.22f;
        public const float Spread = 12f;
        public const float ShardDamage = 0.55f;
        private float m_t;
        public void Reset() { m_t = 0f; }

        private void Update()
        {
            m_t += Time.deltaTime;
            if (m_t < SplitAfter) return;
            // A large negative timer keeps the split from running twice before the despawn takes
            // effect.
            m_t = -999f;
            DamageSource src = FxFactory.SourceOf(gameObject);
            // Shards fan around the bolt's current facing angle.
            float facing = WpnUtil.Angle(WpnUtil.Facing(transform));
            Vector2 at = transform.position;
            WpnUtil.Spawn(WeaponFx.HydraSplit, at, null, facing);
            // Offsets of -1, 0 and 1 give shards at facing − 12, facing and facing + 12. Each
            // carries the bolt's source, while the HydraSplit effect gets none.
            for (int i = -1; i <= 1; i++)
            {
                WpnUtil.Spawn(WeaponFx.HydraShard, at, src, facing + i * Spread);
            }
            // The bolt itself is removed once split.
            SystemPool.Despawn(gameObject);
        }
    }

    /// <summary>Warded Heart: every third hit on a monster raises a guard.</summary>
    public class WpnGuardFx : MonoBehaviour
    {
        public const int Every = 3;
        public const float Duration = 5f;
        public const float Bash = 0.4f;

        private void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_victim == null || d.m_source == null || d.m_victim.GetComponent<Player>() == null) return;
            WeaponRuntime rt = WeaponRuntime.On(d.m_source.m_sourceOwnerPlayer);
            // The count lives on the wielder's runtime across all hits. Hits 3, 6, 9 and so on
            // raise a guard with the hit's damage modifiers.
            if (rt == null || ++rt.guardHits % Every != 0) return;
            rt.RaiseGuard(d.m_source.m_damageMod);
        }
    }

    /// <summary>Heart Pierce: each fresh monster the thrust runs through hits harder.</summary>
    public class WpnPierceFx : MonoBehaviour
    {
        public const float BaseDamage = 1.8f;
        public const float Ramp = 0.4f;
        private int m_pierced;
        /// <summary>
        /// Each reuse starts from zero contacts at base damage 1.8.
        /// </summary>
        public void Reset() { m_pierced = 0; WpnUtil.SetDamage(GetComponent<DamageEffect>(), BaseDamage); }

        private void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_victim == null || d.m_victim.GetComponent<Player>() == null) return;
            m_pierced++;
            // After n contacts the damage is 1.8 × (1 + 0.4n): 2.52 after one, 3.24 after two,
            // 3.96 after three. Each contact counts, not each distinct monster.
            WpnUtil.SetDamage(GetComponent<DamageEffect>(), BaseDamage * (1f + Ramp * m_pierced));
            WpnUtil.Spawn(WeaponFx.HeartPierce, (Vector2)d.m_victim.transform.position + new Vector2(0f, 8f), null, 0f);
        }
    }

    /// <summary>Moonlit Kris: a hit from behind strikes again for bonus damage.</summary>
    public class WpnKrisFx : MonoBehaviour
    {
        public const float Bonus = 1.5f;

        private void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_victim == null || d.m_source == null || d.m_amount <= 0f) return;
            GameObject v = d.m_victim;
            GameObject hero = d.m_source.m_sourceOwnerPlayer;
            if (hero == null || v.GetComponent<Player>() == null || !WpnUtil.Alive(v)) return;
            // Sign of the victim's x scale, used as the side it points to.
            float fz = v.transform.localScale.x < 0f ? -1f : 1f;
            // Bonus needs the product at or below −2. Example: scale sign 1, hero at x 10, victim
            // at 15 gives −5, so it strikes again.
            if ((hero.transform.position.x - v.transform.position.x) * fz > -2f) return;   // not from behind
            WpnUtil.Spawn(WeaponFx.KrisBack, (Vector2)v.transform.position + new Vector2(0f, 8f), null, 0f);
            // The repeat deals 1.5 times the original amount in the same direction.
            WpnUtil.Hit(v, d.m_amount * Bonus, d.m_direction, 0.4f, null);
        }
    }

    /// <summary>Blight Bolt: a hit infects the monster with plague.</summary>
    public class WpnBlightBoltFx : MonoBehaviour
    {
        private void MsgOnAttackContact(DamageInfo d)
        {
            if (d == null || d.m_victim == null || d.m_source == null) return;
            // A new chain set starts each infection at generation 0, so every bolt hit can spread
            // on its own.
            WpnPlague.Infect(d.m_victim, d.m_source.m_damageMod, 0, new HashSet<GameObject>());
        }
    }

    /// <summary>
    /// Plague: damage over time that, once spent or on death, jumps to the nearest
    /// uninfected monster, up to three jumps.
    /// </summary>
    public class WpnPlague : MonoBehaviour
    {
        public const int Ticks = 4;
        public const int MaxJumps = 3;
        public const float Every = 0.5f;
        public const float Tick = 0.15f;
        public const float Range = 50f;
        private int m_ticks;
        /// <summary>
        /// Generation of this infection; 0 from a bolt, one higher per jump.
        /// </summary>
        private int m_gen;
        /// <summary>
        /// Countdown to the next damage tick.
        /// </summary>
        private float m_t;
        /// <summary>
        /// True while the plague is ticking; Spread turns it off.
        /// </summary>
        private bool m_on;
        private ValueModifierStack m_mod;
        /// <summary>
        /// Set of monsters this strain has claimed, shared by every link so jumps never return.
        /// </summary>
        private HashSet<GameObject> m_chain;
        /// <summary>
        /// The cloud overlay following this monster.
        /// </summary>
        private GameObject m_cloud;

        public static void Infect(GameObject v, ValueModifierStack mod, int gen, HashSet<GameObject> chain)
        {
            // Only living monsters with Player are infected; reinfection reuses the existing
            // component.
            if (!WpnUtil.Alive(v) || v.GetComponent<Player>() == null) return;
            WpnPlague p = v.GetComponent<WpnPlague>() ?? v.AddComponent<WpnPlague>();
            chain.Add(v);
            p.Begin(mod, gen, chain);
        }

        private void Begin(ValueModifierStack mod, int gen, HashSet<GameObject> chain)
        {
            m_mod = mod; m_chain = chain; m_ticks = 0; m_t = Every;
            // Reinfection restarts the ticks and keeps the lower generation. Already on at gen 2
            // and hit at gen 1 gives gen 1; when off, the new gen is taken as is.
            if (!m_on || gen < m_gen) m_gen = gen;
            m_on = true;
            m_cloud = WpnFollowFx.Refresh(m_cloud, WeaponFx.BlightCloud, gameObject, new Vector2(0f, 8f));
        }

        private void Update()
        {
            if (!m_on) return;
            // A dead host spreads at once, whatever ticks remain.
            if (!WpnUtil.Alive(gameObject)) { Spread(); return; }   // died — spread regardless
            if ((m_t -= Time.deltaTime) > 0f) return;
            m_t = Every;
            // Each half second deals Tick scaled by the stored modifiers; after 4 ticks, about 2
            // seconds, it spreads.
            WpnUtil.Hit(gameObject, WpnUtil.Scaled(m_mod, Tick), Vector2.zero, 0f, null);
            if (++m_ticks >= Ticks) Spread();
        }

        private void Spread()
        {
            m_on = false;
            if (m_cloud != null && m_cloud.activeInHierarchy) SystemPool.Despawn(m_cloud);
            m_cloud = null;
            // Generations 0 to 2 can spread, giving jumps into gen 1, 2 and 3; gen 3 stops.
            // Nothing spreads during a deload.
            if (m_gen >= MaxJumps || m_chain == null || SystemMain.GetDeloadInProgress()) return;
            Vector2 p = transform.position;
            // The nearest monster within 50 units that is not already in the chain is chosen.
            GameObject next = WpnUtil.Nearest(p, Range, m_chain);
            if (next == null) return;
            HashSet<GameObject> chain = m_chain;
            ValueModifierStack mod = m_mod;
            int gen = m_gen + 1;
            // Claiming now keeps another host from picking the same monster while the spore is in
            // flight.
            m_chain.Add(next);                                       // claimed before the spore flies
            GameObject spore = WpnUtil.Spawn(WeaponFx.BlightSpore, p + new Vector2(0f, 8f), null, 0f);
            WpnBeadFx b = spore != null ? spore.GetComponent<WpnBeadFx>() : null;
            // The arrival action uses copied values, not this component's fields, which can change
            // before the spore lands. Without a bead the target is infected at once.
            if (b != null) { b.target = next.transform; b.arrive = () => Infect(next, mod, gen, chain); }
            else Infect(next, mod, gen, chain);
        }

        /// <summary>
        /// Disabling a still-active host spreads the plague instead of losing it.
        /// </summary>
        private void OnDisable() { if (m_on) Spread(); }
    }

    /// <summary>The three stars of the Hero's Oath, held to their orbits.</summary>
    public class WpnOrbitFx : MonoBehaviour
    {
        public const int Max = 3;
        public const float Damage = 0.2f;
        public const float Rate = 0.5f;
        public const float Radius = 18f;
        public const float Spin = 400f;
        /// <summary>
        /// Runtime of the wielder, whose position and star list drive the orbit.
        /// </summary>
        private WeaponRuntime m_rt;
        public void Reset() { m_rt = null; }

        private void MsgSetSpawner(DamageSource s)
        {
            m_rt = s != null ? WeaponRuntime.On(s.m_sourceOwnerPlayer) : null;
            // Registering through AddStar puts this star in the runtime's stars list, whose order
            // gives its slot.
            if (m_rt != null) m_rt.AddStar(gameObject);
        }

        private void LateUpdate()
        {
            // The star despawns once its wielder's runtime goes inactive; an unset runtime just
            // waits.
            if (m_rt == null || !m_rt.gameObject.activeInHierarchy)
            { if (m_rt != null) { m_rt = null; SystemPool.Despawn(gameObject); } return; }
            // A star not found in the list gets −1, raised to slot 0.
            int idx = Mathf.Max(0, m_rt.stars.IndexOf(gameObject));
            // Slots are 120 degrees apart and spin at 400 degrees per second; slot 1 at time 0
            // sits at 120 degrees.
            float a = (Time.time * Spin + idx * (360f / Max)) * Mathf.Deg2Rad;
            Vector3 h = m_rt.transform.position;
            // The orbit is an ellipse 18 wide and 10.8 tall, centred 8 units above the wielder.
            transform.position = new Vector3(h.x + Mathf.Cos(a) * Radius, h.y + 8f + Mathf.Sin(a) * Radius * 0.6f, transform.position.z);
        }
    }
}
