using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Ysveld
{
    /// <summary>
    /// The Hero's blows: weakened while a challenge binds him, and, on a living Ysveld,
    /// open to its own block, scaling and reaction.
    /// </summary>
    [HarmonyPatch(typeof(global::Health), "Damage", typeof(global::DamageInfo), typeof(bool))]
    internal static class Patch_YsvHeroHits
    {
        [HarmonyPriority(Priority.High)]
        private static bool Prefix(global::Health __instance, global::DamageInfo damage, bool hitFriendly, ref bool __result, bool __runOriginal)
        {
            if (!__runOriginal) return false;
            if (damage == null || damage.m_source == null || damage.m_amount <= 0f || damage.m_isDamageFromStatus) return true;
            YsveldBehaviour self = __instance.GetComponent<YsveldBehaviour>();
            if (self == null && !YsvChallenged.Any) return true;
            GameObject hero = ModUtil.Hero();
            if (hero == null || damage.m_source.m_sourceOwnerPlayer != hero || __instance.gameObject == hero) return true;
            if (!__instance.IsAlive() || !__instance.CanDamage(damage.m_source, hitFriendly)) return true;

            // a challenge weakens his blows against anyone but its speaker
            damage.m_amount *= YsvChallenged.ScaleFor(hero, __instance.gameObject);
            if (self == null || !self.Alive) return true;

            // a blocked hit deals nothing
            if (self.BlockHeroHit(damage)) { __result = false; return false; }

            damage.m_amount *= self.HeroHitScale(damage);
            self.OnHeroHit(damage);
            return true;
        }
    }

    /// <summary>
    /// The Rimeling's Snap: while it lives and the Hero's rime stands at level 2, it takes
    /// its snap stance.
    /// </summary>
    public class RimelingSnap : YsveldBehaviour
    {
        public static exSpriteAnimClip SnapIdle, SnapRun;

        private float m_check;

        private void Update()
        {
            m_check -= Time.deltaTime;
            if (m_check > 0f) return;
            m_check = 0.1f;

            bool snap = Alive && YsvRime.On(ModUtil.Hero()) == 2;
            SetStance(snap ? SnapIdle : null, snap ? SnapRun : null);
        }
    }

    /// <summary>
    /// The Tarantula Queen's brood: every three points of damage she takes shake one of
    /// her brood loose, three in all, each changing her stance.
    /// </summary>
    public class TarantulaBrood : YsveldBehaviour
    {
        public const float Per = 3f;
        public const int   Brood = 3;
        public static exSpriteAnimClip[] BroodIdle, BroodRun;

        private float m_taken;
        private int   m_left;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_taken = 0f;
            m_left  = Brood;
        }

        /// <summary>The hero's blows.</summary>
        public override void OnHeroHit(global::DamageInfo d) => Count(d.m_amount);

        /// <summary>And the blows from anyone else.</summary>
        private void OnDamaged(global::DamageInfo d)
        {
            if (d == null || d.m_source == null) return;
            if (d.m_source.m_sourceOwnerPlayer == ModUtil.Hero()) return; // that is OnHeroHit's count
            Count(d.m_amount);
        }

        private void Count(float amount)
        {
            if (m_left <= 0 || !Alive) return;
            m_taken += amount;
            while (m_taken >= Per && m_left > 0)
            {
                m_taken -= Per;
                m_left--;
                Spawn(YsveldFx.BroodShake, Me + new Vector2(-6f * Side, 4f), 0f);
                if (BroodIdle != null && BroodRun != null)
                    SetStance(BroodIdle[m_left], BroodRun[m_left]);
            }
        }
    }

    /// <summary>
    /// The Warden of the Grave's challenge: every ten seconds, with the Hero in reach, it
    /// plays its challenge; at the bang the Hero is challenged and a sigil rises over the
    /// warden. Its guard, while raised, blocks shots that come from the front.
    /// </summary>
    public class WardenChallenge : YsveldBehaviour
    {
        public const float Reach = 90f;
        public const float Every = 10f;
        public const float BangAt = 0.54f;
        public static exSpriteAnimClip ChallengeClip;

        private float m_next;
        private float m_bang;
        private bool m_shield;
        private GameObject m_sigil;                  // the sigil over the warden

        protected override void OnEnable()
        {
            base.OnEnable();
            m_next = Time.time + 2f;                  // nor the instant it steps in
            m_bang = -1f;
            m_shield = false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            DropSigil();
        }

        /// <summary>The guard is up.</summary>
        public void YsvShieldUp()
        {
            m_shield = true;
        }

        /// <summary>Let it down.</summary>
        public void YsvShieldDown()
        {
            m_shield = false;
        }

        /// <summary>A raised guard blocks a shot that lands in front; a shot from behind
        /// gets through.</summary>
        public override bool BlockHeroHit(global::DamageInfo d)
        {
            if (!m_shield || !IsShot(d)) return false;
            GameObject src = d.m_source.m_source;
            if (src == null || Vector2.Dot((Vector2)src.transform.position - Me, Face) <= 0f)
                return false;
            Show(YsveldFx.ShieldBlock, Me + Face * 12f + new Vector2(0f, 12f));
            return true;
        }

        /// <summary>Takes the sigil down, if it is up.</summary>
        private void DropSigil()
        {
            if (m_sigil != null) { ModAttach.Drop(m_sigil, gameObject); m_sigil = null; }
        }

        private void Update()
        {
            if (!Alive) { DropSigil(); m_shield = false; return; }
            if (m_shield && !InAttack) m_shield = false;             // the guard's pose is done

            if (m_bang > 0f)
            {
                m_bang -= Time.deltaTime;
                if (m_bang <= 0f)
                {
                    GameObject hero = YsvUtil.LiveHero();
                    if (hero != null)
                    {
                        YsvChallenged.Begin(hero, gameObject);
                        Show(YsveldFx.ChallengeBang, Me + new Vector2(Every * Side, 20f));

                        DropSigil();
                        if (YsveldFx.Sigil != null)
                            m_sigil = ModAttach.Spawn(YsveldFx.Sigil, gameObject, new Vector2(0f, 46f),
                                                       0.03f, dieWithTarget: true);
                    }
                }
            }

            if (m_sigil != null && (YsvUtil.LiveHero() == null || !YsvChallenged.Any))
                DropSigil();                                     // no hero, or no challenge standing

            if (Time.time < m_next) return;
            GameObject h2 = YsvUtil.LiveHero();
            if (h2 == null || ((Vector2)h2.transform.position - Me).sqrMagnitude > Reach * Reach) return;

            if (!Flourish(ChallengeClip)) return;
            m_next = Time.time + Every;
            m_bang = BangAt;
        }
    }

    /// <summary>
    /// The Elder Wraith's presence: a cold ring around it, and once a second the Hero,
    /// if within a flattened reach of it, gains a level of rime.
    /// </summary>
    public class WraithPresence : YsveldBehaviour
    {
        public const float Reach = 30f;
        public const float Every = 1f;

        private float m_tick;
        private GameObject m_ring;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_tick = 1f;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Drop();
        }

        /// <summary>Let the ring go.</summary>
        private void Drop()
        {
            if (m_ring != null) { ModAttach.Drop(m_ring, gameObject); m_ring = null; }
        }

        private void Update()
        {
            if (!Alive) { Drop(); return; }
            if (m_ring == null && YsveldFx.ColdRing != null)
                m_ring = ModAttach.Spawn(YsveldFx.ColdRing, gameObject, Vector2.zero, -2f, dieWithTarget: true);

            m_tick -= Time.deltaTime;
            if (m_tick > 0f) return;

            GameObject hero = YsvUtil.LiveHero();
            if (hero == null) return;
            Vector2 gap = (Vector2)hero.transform.position - Me;                 // an ellipse half as
            if (gap.x * gap.x + gap.y * gap.y / (0.5f * 0.5f) > Reach * Reach) return;  // tall as wide
            m_tick = Every;
            YsvUtil.Rime(hero, Own, 1, ignoreGap: true);
        }
    }

    /// <summary>
    /// A challenge laid on the hero (Warden's Challenge): his every blow weakened to half
    /// against anyone but its speaker, for three seconds, refreshed by the warden's repeat
    /// and ended early by the speaker's death. A brand rides the hero meanwhile.
    /// </summary>
    public class YsvChallenged : MonoBehaviour
    {
        public const float Duration = 3f;
        public const float Cut = 0.5f;

        private static int s_active;              // challenges standing

        private GameObject m_by;
        private GameObject m_brand;
        private float m_left;
        private bool m_on;

        public static bool Any => s_active > 0;

        public static void Begin(GameObject hero, GameObject warden)
        {
            if (hero == null) return;
            YsvChallenged c = hero.GetComponent<YsvChallenged>() ?? hero.AddComponent<YsvChallenged>();
            c.m_by = warden;
            c.m_left = Duration;
            if (!c.m_on) { c.m_on = true; s_active++; }
            if (c.m_brand == null && YsveldFx.Brand != null)
                c.m_brand = ModAttach.Spawn(YsveldFx.Brand, hero, new Vector2(0f, 22f),
                                             0.03f, dieWithTarget: true);
            c.enabled = true;
        }

        /// <summary>The challenged's share of a blow — half against anyone but its speaker;
        /// whole while no challenge is active.</summary>
        public static float ScaleFor(GameObject hero, GameObject victim)
        {
            if (s_active <= 0 || hero == null) return 1f;
            var c = hero.GetComponent<YsvChallenged>();
            return c != null && c.m_on && victim != c.m_by ? Cut : 1f;
        }

        private void Update()
        {
            m_left -= Time.deltaTime;
            if (m_left <= 0f || !YsvUtil.Alive(m_by)) End();
        }

        private void End()
        {
            if (m_on) { m_on = false; s_active--; }
            if (m_brand != null) { ModAttach.Drop(m_brand, gameObject); m_brand = null; }
            m_by = null;
            enabled = false;
        }

        private void OnDisable()
        {
            End();
        }
    }

    /// <summary>
    /// The frozen floor beneath the Ysvelds, and the blizzards that lay it. While at least one
    /// lives in a room with the living Hero, blizzards lay paths of ice slabs: the first shortly
    /// after the fight starts, then every twelve seconds, every eight with the Empress in the room.
    /// Three seconds after the last of them is gone the blizzard slabs melt; leaving the room
    /// clears the floor at once.
    /// </summary>
    public class YsvFloor : MonoBehaviour
    {
        public const int   Variants = 4;
        public const int   MaxBlizzardSlabs = 48;
        public const int   MaxOtherSlabs = 36;        // per set; past it the oldest is melted early
        public const float RX = 11f, RY = 6f;        // elliptical reach around a slab's origin (x, y)
        public const float Step = 12f;                // spacing along the path
        public const float FloorZ = 90f;              // depth the floor sits at
        public const float FirstDelay = 1.5f, Interval = 12f, QueenInterval = 8f, ThawDelay = 3f;
        public const float GaleTime = 0.9f;
        public const float KitIceLife = 6.5f, DeathIceLife = 8f;
        public const float SlabGap = 0.04f;           // delay between the slabs of a path

        private static YsvFloor s_inst;
        private static readonly List<Slab> s_slabs = new List<Slab>();
        private Room m_room;
        private bool m_fight;
        private int  m_blizzards;       // blizzards in this fight
        private float m_lastFight, m_scan;
        public static float NextBlizzard { get; private set; }
        public static int Count => s_slabs.Count;

        private class Slab
        {
            public GameObject go;
            public Vector2 pos;
            public int v;
            public float flip;
            public float expire;
            public int path;
        }

        // The slab positions within radius of c, nearest first.
        public static List<Vector2> Near(Vector2 c, float radius)
        {
            var r = new List<Vector2>();
            foreach (var s in s_slabs) if ((s.pos - c).sqrMagnitude <= radius * radius) r.Add(s.pos);
            r.Sort((a, b) => ((a - c).sqrMagnitude).CompareTo((b - c).sqrMagnitude));
            return r;
        }

        // ── lifecycle ──────────────────────────────────────────────────────────

        public static void Ensure()
        {
            if (s_inst != null) return;
            var go = new GameObject("CrawlMod_YsveldFloor");
            DontDestroyOnLoad(go);
            s_inst = go.AddComponent<YsvFloor>();
            NextBlizzard = -1f;
        }

        /// <summary>True if a point lies on the frozen floor.</summary>
        public static bool Covers(Vector2 p)
        {
            for (int i = s_slabs.Count - 1; i >= 0; i--)
            {
                Vector2 d = p - s_slabs[i].pos;
                if ((d.x * d.x) / (RX * RX) + (d.y * d.y) / (RY * RY) <= 1f) return true;
            }
            return false;
        }

        /// <summary>
        /// A patch of count slabs in a row around c, each melting on its own after life seconds.
        /// </summary>
        public static void Patch(Vector2 c, int count, float life)
        {
            for (int i = 0; i < count; i++)
            {
                float off = (i - (count - 1) * 0.5f) * Step;
                Lay(ModUtil.SafePoint(c, c + new Vector2(off, (i % 2) * 1.5f), 4f), -1, life, 0);
            }
        }

        private static Room CurrentRoom()
        {
            try { return Singleton<SystemLevel>.Get != null ? SystemLevel.GetCurrentRoom() : null; }
            catch { return null; }
        }

        /// <summary>The draw depth just above a piece of floor, for anything laid on it.</summary>
        public static float FloorDepth(Vector2 p) => Z(p) - 0.5f;

        private static float Z(Vector2 p) => FloorZ - Mathf.Repeat(p.y, 1000f) * 0.001f;

        // ── laying ─────────────────────────────────────────────────────────────

        /// <summary>
        /// Lays a slab of ice under p. v is the floe variant (0–3, -1 for a random pick); life is
        /// seconds before it melts on its own, ≤ 0 for a blizzard slab that melts when the fight ends.
        /// </summary>
        public static void Lay(Vector2 p, int v, float life, int path)
        {
            Ensure();
            if (v < 0) v = UnityEngine.Random.Range(0, Variants);
            GameObject prefab = YsveldFx.FloeLay[v % Variants];
            float flip = UnityEngine.Random.value < 0.5f ? -1f : 1f;

            GameObject go = null;
            if (prefab != null)
            {
                go = SystemPool.Spawn(prefab, new Vector3(p.x, p.y, Z(p)));
                if (go != null)
                {
                    go.transform.position = new Vector3(p.x, p.y, Z(p));
                    go.transform.localScale = new Vector3(flip, 1f, 1f);
                }
            }
            if (go == null) return;

            s_slabs.Add(new Slab
            {
                go = go, pos = p, v = v % Variants, flip = flip,
                expire = life > 0f ? Time.time + life : -1f, path = path,
            });

            GameObject hero = ModUtil.Hero();
            if (hero != null && hero.GetComponent<YsvSlide>() == null)
                hero.AddComponent<YsvSlide>();      // cheap; only acts while the floor is under him

            // the caps: past them the oldest slabs of that set melt
            int blizzardSlabs = 0, otherSlabs = 0;
            foreach (var s in s_slabs) { if (s.expire < 0f) blizzardSlabs++; else otherSlabs++; }
            for (int i = 0; i < s_slabs.Count && (blizzardSlabs > MaxBlizzardSlabs || otherSlabs > MaxOtherSlabs); i++)
            {
                var old = s_slabs[i];
                if (old.expire < 0f && blizzardSlabs > MaxBlizzardSlabs) { blizzardSlabs--; Thaw(i--, true); }
                else if (old.expire >= 0f && otherSlabs > MaxOtherSlabs) { otherSlabs--; Thaw(i--, true); }
            }
        }

        /// <summary>
        /// Removes slab i and returns it to the pool; with melt, plays the melt effect in its place.
        /// </summary>
        private static void Thaw(int i, bool melt)
        {
            Slab s = s_slabs[i];
            s_slabs.RemoveAt(i);
            if (s.go != null && s.go.activeInHierarchy) SystemPool.Despawn(s.go);
            if (!melt) return;

            GameObject fx = YsveldFx.FloeMelt[s.v];
            if (fx == null) return;
            GameObject g = SystemPool.Spawn(fx, new Vector3(s.pos.x, s.pos.y, Z(s.pos)));
            if (g == null) return;
            g.transform.position = new Vector3(s.pos.x, s.pos.y, Z(s.pos));
            g.transform.localScale = new Vector3(s.flip, 1f, 1f);
        }

        private static void ThawAll(bool melt)
        {
            for (int i = s_slabs.Count - 1; i >= 0; i--) Thaw(i, melt);
        }

        private static bool AnyYsveldIn(Room room)
        {
            foreach (var y in YsvMonster.Living)
            {
                if (y == null || !y.Alive || !room.IsPointInRoom(y.transform.position)) continue;
                // one swapped away by a perk does not count
                bool lent = false;
                try { lent = CustomGod.PerkSwappedAway(y.GetComponent<global::Player>(), "Ysveld"); }
                catch { }
                if (!lent) return true;
            }
            return false;
        }

        // ── the cycle ─────────────────────────────────────────────────────────

        private int m_pathId = 1;   // the next path's identity

        // ── updates ──────────────────────────────────────────────

        private void Update()
        {
            // melt out the slabs whose time is up
            for (int i = s_slabs.Count - 1; i >= 0; i--)
            {
                Slab s = s_slabs[i];
                if (s.go == null || !s.go.activeInHierarchy)
                    s_slabs.RemoveAt(i);
                else if (s.expire >= 0f && Time.time >= s.expire)
                    Thaw(i, true);
            }

            m_scan -= Time.deltaTime;
            if (m_scan > 0f) return;
            m_scan = 0.25f;

            GameObject hero = ModUtil.Hero();
            Health hp = hero != null ? hero.GetComponent<Health>() : null;
            Room room = hero != null ? CurrentRoom() : null;

            if (room != m_room)                 // another room: the slabs go at once
            {
                ThawAll(false);
                m_room = room;
                m_fight = false;
                NextBlizzard = -1f;
                StopAllCoroutines();
            }

            bool contested = room != null && hero != null && hp != null && hp.IsAlive()
                             && AnyYsveldIn(room);
            if (contested)
            {
                bool queen = EmpressStormQueen.AnyIn(room);
                if (!m_fight)                   // the fight starts
                {
                    m_fight = true;
                    m_blizzards = 0;
                    NextBlizzard = Time.time + FirstDelay;
                }
                else if (queen && NextBlizzard - Time.time > QueenInterval)
                    NextBlizzard = Time.time + QueenInterval;

                m_lastFight = Time.time;
                if (Time.time >= NextBlizzard)
                {
                    NextBlizzard = Time.time + (queen ? QueenInterval : Interval);
                    StartCoroutine(Blizzard(room, hero, queen));
                }
            }
            else if (m_fight && Time.time - m_lastFight >= ThawDelay)
            {
                m_fight = false;
                NextBlizzard = -1f;
                StopAllCoroutines();            // a path still laying stops
                StartCoroutine(ThawBlizzard());
            }
        }

        private IEnumerator ThawBlizzard()
        {
            for (int i = s_slabs.Count - 1; i >= 0; i--)
            {
                if (i >= s_slabs.Count || s_slabs[i].expire >= 0f) continue;
                Thaw(i, true);
                yield return new WaitForSeconds(0.03f);   // the melt, swept rather than dropped
            }
        }

        private IEnumerator Blizzard(Room room, GameObject hero, bool queen)
        {
            int wave = m_blizzards++;
            int paths = wave == 0 ? 3 : 2;
            float wind = UnityEngine.Random.value < 0.5f ? -1f : 1f;
            Vector2 heroPos = hero.transform.position;

            // The wall of wind, in from the upwind side.
            if (YsveldFx.Gale != null)
                for (int w = 0; w < 3; w++)
                {
                    Vector2 p = new Vector2(heroPos.x - wind * (150f + w * 30f),
                                            heroPos.y - 55f + w * 52f + UnityEngine.Random.Range(-8f, 8f));
                    GameObject g = SystemPool.Spawn(YsveldFx.Gale, new Vector3(p.x, p.y, -15f));
                    if (g == null) continue;
                    g.transform.position = new Vector3(p.x, p.y, -15f);
                    g.transform.localScale = new Vector3(wind, 1f, 1f);
                    var gf = g.GetComponent<YsvGaleFx>();
                    if (gf != null) gf.wind = wind;
                }
            yield return new WaitForSeconds(0.25f);

            for (int k = 0; k < paths; k++)
            {
                List<Vector2> prog;
                if (queen && hero != null) prog = PathToward(room, hero.transform.position);
                else prog = Path(room, wind);
                if (prog == null) continue;

                int id = m_pathId++;
                if (!queen && wind < 0f) prog.Reverse();    // laid downwind
                foreach (Vector2 p in prog)
                {
                    if (CurrentRoom() != room) yield break;     // he left the room mid-lay
                    Lay(p, -1, 0f, id);
                    yield return new WaitForSeconds(SlabGap);
                }
            }
        }

        // A drifting path through the room from a random uncovered point.
        private static List<Vector2> Path(Room room, float wind)
        {
            for (int tries = 0; tries < 5; tries++)
            {
                Vector2 start = room.CalcRandomPointInRoom(20f);
                if (Covers(start)) continue;
                var p = Walk(room, start, UnityEngine.Random.Range(-35f, 35f), UnityEngine.Random.Range(7, 12));
                if (p.Count >= 5) return p;
            }
            return null;
        }

        // The queen's path starts at a point around the Hero and walks toward him, with less wobble.
        private static List<Vector2> PathToward(Room room, Vector2 hero)
        {
            for (int tries = 0; tries < 6; tries++)
            {
                Vector2 start = hero + (Vector2)(Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f)) * Vector2.right)
                                       * UnityEngine.Random.Range(50f, 110f);
                if (!room.IsPointInRoom(start) || !ModUtil.Clear(hero, start)) continue;
                Vector2 back = hero - start;
                var p = Walk(room, start, Mathf.Atan2(back.y, back.x) * Mathf.Rad2Deg, UnityEngine.Random.Range(7, 11), 10f);
                if (p.Count >= 5) return p;
            }
            return null;
        }

        private static List<Vector2> Walk(Room room, Vector2 p, float ang, int want, float wobble = 12f)
        {
            float keep = ang;
            var prog = new List<Vector2> { p };
            for (int n = 1; n < want; n++)
            {
                ang = Mathf.Clamp(ang + UnityEngine.Random.Range(-wobble, wobble), keep - 50f, keep + 50f);
                float theta = ang * Mathf.Deg2Rad;
                float step = Step - 4f * Mathf.Abs(Mathf.Sin(theta)); // shorter steps up and down
                Vector2 d = new Vector2(Mathf.Cos(theta), Mathf.Sin(theta));
                Vector2 nx = prog[prog.Count - 1] + d * step;
                // a step out of the room or against a wall ends the path
                if (!room.IsPointInRoom(nx) || !ModUtil.Clear(prog[prog.Count - 1], nx)
                    || ModUtil.SafePoint(prog[prog.Count - 1], nx, 8f) != nx) break;
                prog.Add(nx);
            }
            return prog;
        }

        private void OnDestroy()
        {
            if (s_inst == this) s_inst = null;
        }
    }

    /// <summary>
    /// The gust: its clip switches to sleet while the Hero stands on the frozen floor, and a
    /// hit on the Hero while he is on ice shoves him along.
    /// </summary>
    public class YsvGustFx : MonoBehaviour
    {
        public const float Shove = 180f;

        private bool m_sleet;

        private void OnEnable() => m_sleet = false;

        private void Update()
        {
            GameObject hero = ModUtil.Hero();
            bool underfoot = hero != null && YsvFloor.Count > 0
                             && YsvFloor.Covers(hero.transform.position);
            if (underfoot == m_sleet) return;
            m_sleet = underfoot;
            YsvUtil.Play(gameObject, underfoot ? YsveldFx.GustSleetClip : YsveldFx.GustClip);
        }

        // the Hero on ice is shoved along the gust's motion, else along the hit's direction
        private void MsgOnAttackContact(global::DamageInfo d)
        {
            GameObject hero = ModUtil.Hero();
            if (d == null || hero == null || d.m_victim != hero) return;
            YsvSlide slide = hero.GetComponent<YsvSlide>();
            if (slide == null || !slide.OnIce) return;
            ParticleMotion p = GetComponent<ParticleMotion>();
            Vector2 sway = p != null && p.GetVelocity().sqrMagnitude > 1f
                ? p.GetVelocity() : d.m_direction;
            slide.Glide(sway, Shove);
        }
    }

    /// <summary>
    /// The wall of wind ahead of a blizzard: it moves across the room along its wind.
    /// </summary>
    public class YsvGaleFx : MonoBehaviour
    {
        public const float Speed = 330f;

        public float wind = 1f;

        /// <summary>Resets the wind to blow to the right.</summary>
        public void Arm() => wind = 1f;

        private void Update()
        {
            Vector3 p = transform.position;
            transform.position = new Vector3(p.x + wind * Speed * Time.deltaTime, p.y, p.z);
        }
    }

    /// <summary>
    /// A grab: when it touches the Hero, he is held by the owner of its damage source.
    /// </summary>
    public class YsvGrabFx : MonoBehaviour
    {
        private void MsgOnAttackContact(global::DamageInfo d)
        {
            if (d == null || d.m_victim == null) return;
            GameObject hero = ModUtil.Hero();
            if (hero == null || d.m_victim != hero) return;
            global::DamageSource src = d.m_source ?? FxFactory.SourceOf(gameObject);
            GameObject owner = src != null ? src.m_sourceOwner : null;
            if (owner == null) return;
            (hero.GetComponent<YsvHeld>() ?? hero.AddComponent<YsvHeld>()).Begin(owner);
        }
    }
}
