/*
 * Behaviours for Ysveld's monsters. Each is a YsveldBehaviour that reacts in Update, in overridden
 * hit hooks or through a static event. When a timed or health-driven mode starts, it switches
 * stance and basic-attack clips with SetStance and NextBasic, and switches them back when the mode
 * ends. Timers count down by Time.deltaTime and are reset in OnEnable, so a monster enabled again
 * starts clean. Effects attached with ModAttach or spawned from SystemPool are released in
 * OnDisable and whenever the monster is no longer Alive. HermitTriangle keeps up to three crystals
 * near the hero; when they make a wide enough triangle, it rimes the hero standing inside it once
 * per tick.
 */
using System.Collections.Generic;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    /// <summary>
    /// When another monster dies within Reach, this one becomes widowed for Time_ seconds: it takes
    /// two pips per hit and uses the widow clips until the timer runs out or it dies.
    /// </summary>
    public class BrideWidowed : YsveldBehaviour
    {
        public const float Reach = 100f;
        public const float Time_ = 5f;

        public static exSpriteAnimClip WidowIdle;
        public static exSpriteAnimClip WidowRun;
        public static exSpriteAnimClip WidowSweep;

        /// <summary>
        /// Seconds left in the widowed mode; zero or less means not widowed.
        /// </summary>
        float m_left;

        public override int PipsPerHit { get { return m_left > 0f ? 2 : 1; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_left = 0f;
            // Subscribed here and removed in OnDisable, so a disabled monster receives no deaths.
            YsvMonster.Died += OnAllyDied;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            YsvMonster.Died -= OnAllyDied;
        }

        void OnAllyDied(GameObject who, Vector2 at)
        {
            // Reach is compared squared against the squared distance, so 100 units becomes 10000;
            // this monster's own death is ignored.
            if (!Alive || who == gameObject || (at - Me).sqrMagnitude > Reach * Reach) return;
            // The veil shows only on entering the mode; a second death while widowed just
            // refreshes the timer to five seconds.
            if (m_left <= 0f) Show(YsveldFx.BlackVeil, Me);
            m_left = Time_;
            SetStance(WidowIdle, WidowRun);
            SetSpecialClip(WidowSweep);
            NextBasic(1);
        }

        void Update()
        {
            if (m_left <= 0f) return;
            m_left -= Time.deltaTime;
            // Counting goes on while time remains and the monster lives; death ends the mode on
            // the next frame even with time left.
            if (m_left > 0f && Alive) return;
            m_left = 0f;
            SetStance(null, null);
            SetSpecialClip(null);
            NextBasic(0);
        }
    }

    /// <summary>
    /// Switches to the ice clips and basic 1 while it stands on ice, and hero hits landing then
    /// have no knockback.
    /// </summary>
    public class ColossusDownhill : YsveldBehaviour
    {
        public static exSpriteAnimClip IceIdle, IceRun;

        /// <summary>
        /// Last applied ice state, so the stance and basic change only on a transition rather than
        /// every frame.
        /// </summary>
        bool m_on;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_on = false;
        }

        /// <summary>
        /// Setting the multiplier to zero cancels the knockback of a hero hit that lands while on
        /// ice.
        /// </summary>
        public override void OnHeroHit(DamageInfo d) { if (OnIce) d.m_knockbackMultiplier = 0f; }

        void Update()
        {
            bool on = Alive && OnIce;
            if (on == m_on) return;
            m_on = on;
            SetStance(on ? IceIdle : null, on ? IceRun : null);
            NextBasic(on ? 1 : 0);
        }
    }

    /// <summary>Aurora ribbons over her head that flare just before a blizzard.</summary>
    public class EmpressStormQueen : YsveldBehaviour
    {
        public const float FlareLead = 1f;
        static readonly Vector2 Over = new Vector2(0f, 44f);

        /// <summary>
        /// Static registry shared by all queens; OnEnable fills it, OnDisable empties it and AnyIn
        /// reads it.
        /// </summary>
        static readonly List<EmpressStormQueen> s_living = new List<EmpressStormQueen>();

        GameObject m_ribbons;
        bool m_flaring;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_flaring = false;
            // The Contains check keeps a queen from being listed twice.
            if (!s_living.Contains(this)) s_living.Add(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            s_living.Remove(this);
            Drop();
        }

        /// <summary>
        /// True if any living queen stands inside the room; null entries and dead queens are
        /// skipped.
        /// </summary>
        public static bool AnyIn(Room room)
        {
            foreach (EmpressStormQueen q in s_living)
                if (q != null && q.Alive && room.IsPointInRoom(q.transform.position)) return true;
            return false;
        }

        void Drop()
        {
            if (m_ribbons != null) { ModAttach.Drop(m_ribbons, gameObject); m_ribbons = null; }
        }

        void Update()
        {
            if (!Alive) { Drop(); return; }

            // Ribbons are attached once the effect asset exists, and attached again if they have
            // been dropped.
            if (m_ribbons == null && YsveldFx.AuroraRibbons != null)
            {
                m_ribbons = ModAttach.Spawn(YsveldFx.AuroraRibbons, gameObject, Over, 0.03f);
                m_flaring = false;
            }
            if (m_ribbons == null) return;

            float next = YsvFloor.NextBlizzard;
            // Flaring starts when the next blizzard is at most FlareLead away: with NextBlizzard
            // at 20 and Time.time at 19.3, the gap of 0.7 is within 1. A NextBlizzard of zero or
            // less never flares.
            bool flare = next > 0f && next - Time.time <= FlareLead;
            // The clip is switched only when the flare state changes.
            if (flare == m_flaring) return;
            m_flaring = flare;
            YsvUtil.Play(m_ribbons, flare ? YsveldFx.AuroraFlareClip : YsveldFx.AuroraLoopClip);
        }
    }

    /// <summary>The half that splits off after the crack.</summary>
    public class GeodeHalfCore : YsveldBehaviour
    {
        bool m_fast;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_fast = false;
        }

        void Update()
        {
            // Sets the split speed once, on the first frame that Frost exists.
            if (!m_fast && Frost != null) { m_fast = true; Frost.SetBaseSpeed(GeodeSplit.Speed); }
        }

        /// <summary>
        /// Hero hits on this half are scaled by 1.25.
        /// </summary>
        public override float HeroHitScale(DamageInfo d) { return 1.25f; }
    }

    /// <summary>Shows a seam when worn down, then cracks and sheds its other half.</summary>
    public class GeodeSplit : YsveldBehaviour
    {
        /// <summary>
        /// The seam stance appears once the health ratio is at or below this value.
        /// </summary>
        public const float SeamAt = 0.6f;

        public const float SplitAt = 0.5f;
        public const float Speed = 1.2f;
        public const float Taken = 1.25f;
        public const float SplitTime = 0.48f;
        public const float HitZone = 0.72f;

        public static exSpriteAnimClip SeamIdle, SeamRun, SplitClip;
        public static exSpriteAnimClip HalfIdle, HalfRun, HalfBurst;
        public static GameObject OtherHalf;

        /// <summary>
        /// m_split stays set until the next enable; m_splitIn counts down to Crack and is negative
        /// when no crack is pending.
        /// </summary>
        bool m_seam, m_split;
        float m_splitIn;
        Transform m_hitZone;
        /// <summary>
        /// The hit zone's scale from the first time it was found; it is restored on each enable so
        /// a reused geode does not keep the shrunk zone.
        /// </summary>
        Vector3 m_hitScale = Vector3.one;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_seam = m_split = false;
            m_splitIn = -1f;
            SetSpecialClip(null);
            if (m_hitZone == null)
            {
                m_hitZone = transform.Find("HitZone");
                if (m_hitZone != null) m_hitScale = m_hitZone.localScale;
            }
            if (m_hitZone != null) m_hitZone.localScale = m_hitScale;
        }

        public override float HeroHitScale(DamageInfo d) { return m_split ? Taken : 1f; }

        void Update()
        {
            if (!Alive || Hp == null) return;

            // While a crack is pending nothing else runs; Crack fires on the frame the countdown
            // reaches zero.
            if (m_splitIn > 0f)
            {
                m_splitIn -= Time.deltaTime;
                if (m_splitIn <= 0f) Crack();
                return;
            }
            if (m_split) return;

            float hp = Hp.GetHealthRatio();
            if (!m_seam && hp <= SeamAt) { m_seam = true; SetStance(SeamIdle, SeamRun); }
            // The split waits until the geode is not attacking, then holds SplitClip for SplitTime
            // before cracking. A geode that drops from above 0.6 straight to 0.5 gets its seam on
            // that same frame.
            if (hp <= SplitAt && !InAttack) { m_splitIn = SplitTime; Hold(SplitClip, SplitTime); }
        }

        void Crack()
        {
            m_split = true;
            // ChangeHealth is passed half of the current health.
            Hp.ChangeHealth(Hp.GetHealthCurrent() * 0.5f);
            Show(YsveldFx.GeodeCrack, Me);
            // The other half lands 14 units toward the side opposite Side, placed through
            // SafePoint with a margin of 6.
            Spawn(OtherHalf, CrawlFurther.Util.ModUtil.SafePoint(Me, Me + new Vector2(-14f * Side, 0f), 6f));
            SetStance(HalfIdle, HalfRun);
            SetSpecialClip(HalfBurst);
            NextBasic(1);
            if (Frost != null) Frost.SetBaseSpeed(Speed);
            // After the split the hit zone is 0.72 of its first size.
            if (m_hitZone != null) m_hitZone.localScale = m_hitScale * HitZone;
        }
    }

    /// <summary>Sealed, then out of it.</summary>
    public class GlasswingCocoon : YsveldBehaviour
    {
        public const float Time_ = 2f;
        public const float Stun = 1.2f;
        public const float Heal = 2f;
        public const float CrackGap = 0.12f;
        public const float Keen = 8f;
        public const int Cracks = 3;

        public static exSpriteAnimClip CurledClip, StunnedClip;
        public static exSpriteAnimClip KeenIdle, KeenRun;
        public static GameObject DoubleSlash;

        GameObject m_cocoon;
        /// <summary>
        /// m_left counts down the sealed time, m_nextCrack is the earliest Time.time at which
        /// another crack can register, and m_keen counts down the bonus after hatching.
        /// </summary>
        float m_left, m_nextCrack, m_keen;
        int m_cracks;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_left = m_keen = 0f;
            m_cracks = 0;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Drop();
        }

        bool Shut { get { return m_left > 0f; } }

        /// <summary>
        /// Seals for Time_ seconds, resets the crack count and attaches the cocoon visual if its
        /// asset exists.
        /// </summary>
        public void YsvCocoon()
        {
            if (!Alive) return;
            m_left = Time_;
            m_cracks = 0;
            m_nextCrack = 0f;
            Hold(CurledClip, Time_);
            if (YsveldFx.Cocoon != null)
                m_cocoon = ModAttach.Spawn(YsveldFx.Cocoon, gameObject, Vector2.zero, 0.05f);
        }

        void Drop()
        {
            if (m_cocoon != null) { ModAttach.Drop(m_cocoon, gameObject); m_cocoon = null; }
            m_left = 0f;
        }

        /// <summary>
        /// While sealed, every hero hit is blocked. Hits less than CrackGap apart share one crack,
        /// so three cracks need hits spread over at least 0.24 seconds.
        /// </summary>
        public override bool BlockHeroHit(DamageInfo d)
        {
            if (!Shut) return false;
            if (Time.time >= m_nextCrack)
            {
                m_nextCrack = Time.time + CrackGap;
                m_cracks++;
                // The third crack breaks the cocoon instead of showing a crack stage, so
                // CocoonCracks is only indexed with 1 and 2.
                if (m_cracks >= Cracks) { Break(); return true; }
                if (m_cocoon != null) YsvUtil.Play(m_cocoon, YsveldFx.CocoonCracks[m_cracks]);
                Show(YsveldFx.ShieldBlock, Me + new Vector2(0f, 12f));
            }
            return true;
        }

        void Break()
        {
            // Drop zeroes m_left, which ends the seal, so Hatch never follows a break; the monster
            // is stunned for Stun seconds instead.
            Drop();
            Show(YsveldFx.CocoonShatter, Me);
            Hold(StunnedClip, Stun);
        }

        void Hatch()
        {
            // Reached only when the seal runs out unbroken: the monster heals by Heal and keeps
            // the keen stance for Keen seconds or until DoubleSlash is used.
            Drop();
            Show(YsveldFx.CocoonBurst, Me);
            Monster.Heal(Heal);
            m_keen = Keen;
            SetStance(KeenIdle, KeenRun);
            NextBasic(1);
        }

        public override void OnAttackSpawned(GameObject fx, GameObject template)
        {
            // Any other attack, or a DoubleSlash after the keen time has ended, leaves the stance
            // alone.
            if (template != DoubleSlash || m_keen <= 0f) return;
            m_keen = 0f;
            SetStance(null, null);
            NextBasic(0);
        }

        void Update()
        {
            if (!Alive) { Drop(); return; }
            // Hatch calls Drop, which sets m_left to zero, so it runs once per seal.
            if (Shut && (m_left -= Time.deltaTime) <= 0f) Hatch();
            if (m_keen > 0f && (m_keen -= Time.deltaTime) <= 0f) { SetStance(null, null); NextBasic(0); }
        }
    }

    /// <summary>
    /// Plants ice crystals around the hero and keeps the newest three. When those form a large
    /// enough triangle, it lays link and frost marks on it and rimes the hero inside once every
    /// Tick.
    /// </summary>
    public class HermitTriangle : YsveldBehaviour
    {
        public const int Max = 3;
        public const float Life = 30f;
        public const float Tick = 1f;
        public const float MaxSide = 170f;
        public const float LinkGap = 9f;
        public const float FrostGap = 14f;

        /// <summary>
        /// Oldest crystal first: Melt(0) removes the oldest, and the first three entries define the
        /// triangle.
        /// </summary>
        readonly List<Crystal> m_crystals = new List<Crystal>();
        readonly List<GameObject> m_links = new List<GameObject>();
        readonly List<GameObject> m_frost = new List<GameObject>();
        bool m_formed;
        float m_tick;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_formed = false;
            m_tick = Tick;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            while (m_crystals.Count > 0) Melt(0);
            ClearTriangle();
        }

        public void YsvPlantCrystal()
        {
            if (!Alive || YsveldFx.HermitCrystal == null) return;
            Vector2 at = HeroPos;
            // A random direction scaled to 10 to 22 units; its vertical part is then squashed to
            // 0.7, so the spread is wider than it is tall.
            Vector2 dir = (Vector2)(Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)) * Vector3.right)
                * Random.Range(10f, 22f);
            Vector2 pos = CrawlFurther.Util.ModUtil.SafePoint(at, at + new Vector2(dir.x, dir.y * 0.7f), 6f);
            GameObject go = Show(YsveldFx.HermitCrystal, pos);
            if (go == null) return;
            m_crystals.Add(new Crystal { go = go, at = pos, born = Time.time });
            // A fourth crystal melts the oldest one, keeping at most three.
            if (m_crystals.Count > Max) Melt(0);
            Rebuild();
        }

        void Melt(int i)
        {
            Crystal c = m_crystals[i];
            m_crystals.RemoveAt(i);
            // Only a crystal that is still active is despawned and shown melting; one already gone
            // is just dropped from the list.
            if (c.go != null && c.go.activeInHierarchy) { SystemPool.Despawn(c.go); Show(YsveldFx.HermitCrystalMelt, c.at); }
            Rebuild();
        }

        void ClearTriangle()
        {
            foreach (GameObject g in m_links) if (g != null) SystemPool.Despawn(g);
            foreach (GameObject g in m_frost) if (g != null) SystemPool.Despawn(g);
            m_links.Clear(); m_frost.Clear();
            m_formed = false;
        }

        void Rebuild()
        {
            // Each rebuild clears the old marks first, so fewer than three crystals or a rejected
            // shape leaves no triangle.
            ClearTriangle();
            if (m_crystals.Count < 3) return;
            Vector2 a = m_crystals[0].at, b = m_crystals[1].at, c = m_crystals[2].at;
            if ((a - b).magnitude > MaxSide || (b - c).magnitude > MaxSide || (c - a).magnitude > MaxSide) return;
            // The cross product is twice the triangle's area, so triangles under 30 square units,
            // including crystals in a near-straight line, are rejected.
            if (Mathf.Abs(Cross(b - a, c - a)) < 60f) return;
            m_formed = true;
            m_tick = Tick;

            Vector2[][] edges = { new[]{a,b}, new[]{b,c}, new[]{c,a} };
            foreach (Vector2[] e in edges)
            {
                // An edge of length 40 gives steps = floor(40 / 9) = 4, with marks at 1/4, 2/4 and
                // 3/4; the endpoints hold crystals and get no mark.
                int steps = Mathf.Max(1, Mathf.FloorToInt((e[1] - e[0]).magnitude / LinkGap));
                for (int i = 1; i < steps; i++)
                {
                    GameObject mark = YsvUtil.Floor(YsveldFx.TriangleLink,
                        Vector2.Lerp(e[0], e[1], (float)i / steps) + new Vector2(0f, 1f));
                    if (mark != null) m_links.Add(mark);
                }
            }

            float left = Mathf.Min(a.x, Mathf.Min(b.x, c.x)), right = Mathf.Max(a.x, Mathf.Max(b.x, c.x));
            float low = Mathf.Min(a.y, Mathf.Min(b.y, c.y)), high = Mathf.Max(a.y, Mathf.Max(b.y, c.y));
            // Frost fills the bounding box in rows 7 apart, starting 4.9 above the lowest point,
            // and columns FrostGap apart, starting 7 in from the left.
            for (float y = low + 4.9f; y < high; y += 7f)
                for (float x = left + 7f; x < right; x += FrostGap)
                {
                    // Odd rows shift by half of FrostGap, which gives a staggered grid.
                    Vector2 p = new Vector2(x + ((int)((y - low) / 7f) % 2) * FrostGap * 0.5f, y);
                    // Points outside the triangle are skipped, and once the count passes 40 no
                    // more marks are laid.
                    if (!Inside(p, a, b, c) || m_frost.Count > 40) continue;
                    GameObject mark = YsvUtil.Floor(YsveldFx.TriangleFrost, p);
                    if (mark != null) m_frost.Add(mark);
                }
            foreach (Crystal cr in m_crystals) Show(YsveldFx.HermitCrystalFlash, cr.at);
        }

        static float Cross(Vector2 u, Vector2 v) { return u.x * v.y - u.y * v.x; }

        // Which side of the three edges every point is on; same sign all round means inside.
        static bool Inside(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            // Each d is the cross product of an edge with the point's offset from that edge's
            // start.
            float d1 = Cross(b - a, p - a), d2 = Cross(c - b, p - b), d3 = Cross(a - c, p - c);
            bool neg = d1 < 0 || d2 < 0 || d3 < 0, pos = d1 > 0 || d2 > 0 || d3 > 0;
            // A point on an edge gives zero and counts as inside; the test gives the same answer
            // for either winding order.
            return !(neg && pos);
        }

        void Update()
        {
            if (!Alive) { while (m_crystals.Count > 0) Melt(0); return; }

            // Walks backward because Melt removes from the list; a crystal despawned elsewhere or
            // older than Life is melted.
            for (int i = m_crystals.Count - 1; i >= 0; i--)
                if (m_crystals[i].go == null || !m_crystals[i].go.activeInHierarchy
                    || Time.time - m_crystals[i].born > Life)
                    Melt(i);

            // Only a formed triangle ticks, once every Tick seconds.
            if (!m_formed || (m_tick -= Time.deltaTime) > 0f) return;
            m_tick = Tick;
            GameObject hero = YsvUtil.LiveHero();
            if (hero == null || m_crystals.Count < 3) return;
            if (Inside(hero.transform.position, m_crystals[0].at, m_crystals[1].at, m_crystals[2].at))
            {
                YsvUtil.Rime(hero, Own, 1, true);
                Show(YsveldFx.TrianglePulse, hero.transform.position);
            }
        }

        class Crystal { public GameObject go; public Vector2 at; public float born; }
    }
}
