using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// A Kaurn monster that stores sparks, shows them on its charge counter
    /// and crackles while holding them, and spends them all at once as a
    /// fan of sparks aimed at the hero.
    /// </summary>
    public class KaurnUnit : Registered<KaurnUnit>
    {
        /// <summary>Height above the feet that sparks leave from, by prefab
        /// name.</summary>
        public static readonly Dictionary<string, float> BodyHeight =
            new Dictionary<string, float>
            {
                { "ModKrnRivetImp",       8f  },
                { "ModKrnSparkBeetle",    6f  },
                { "ModKrnCoilWisp",       9f  },
                { "ModKrnAnvilSmith",     13f },
                { "ModKrnStormcaller",    13f },
                { "ModKrnForgeColossus",  22f },
                { "ModKrnStormHerald",    22f },
                { "ModKrnLodeHound",      11f },
                { "ModKrnLeydenGolem",    12f },
                { "ModKrnThunderBull",    16f },
                { "ModKrnStormOrrery",    23f },
                { "ModKrnWireGremlin",    13f },
                { "ModKrnArcLantern",     12f },
                { "ModKrnForgemaster",    24f },
                { "ModKrnWireWyvern",     18f },
                { "ModKrnFuseSapper",     14f },
                { "ModKrnPolarityWarg",   14f },
                { "ModKrnScarabMagus",    20f },
                { "ModKrnVoltaicPile",    22f },
                { "ModKrnTeslaSpire",     30f },
                { "ModKrnStaticMoth",     20f },
            };

        /// <summary>Sparks it holds, up to <see cref="maxPips"/>.</summary>
        public int pips;
        public int maxPips = 3;
        public const int MaxPips = 3;

        /// <summary>How far its links reach.</summary>
        public float linkRange = 70f;

        /// <summary>Whether the charge counter shows its sparks.</summary>
        public bool showMeter = true;

        /// <summary><see cref="BodyHeight"/>, put on the instance when the
        /// awake pass knows which body it carries.</summary>
        public float height = 8f;

        private Player m_player;
        private Health m_health;
        private exSprite m_sprite;
        private float m_crackle;
        private int m_shown;

        /// <summary>Where its feet are, past the transform at the cell's
        /// middle.</summary>
        public Vector2 FeetPos
        {
            get
            {
                return (Vector2)transform.position + new Vector2(0f,
                    m_sprite != null ? m_sprite.offset.y + 2f : 0f);
            }
        }

        /// <summary>Where a spark leaves the body.</summary>
        public Vector2 Top
        {
            get { return FeetPos + new Vector2(0f, height); }
        }

        private void Awake()
        {
            m_player = GetComponent<Player>();
            m_health = GetComponent<Health>();
            m_sprite = GetComponent<exSprite>();

            float h;
            if (BodyHeight.TryGetValue(ModUtil.PrefabName(gameObject), out h))
                height = h;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            pips = 0;
            m_shown = 0;
            m_crackle = 0f;
            KaurnConduction.Ensure();
        }

        /// <summary>True while it lives and is enabled.</summary>
        public bool Alive
        {
            get
            {
                return m_health != null && m_health.IsAlive()
                    && isActiveAndEnabled;
            }
        }

        /// <summary>The DamageSource its sparks carry.</summary>
        public DamageSource OwnSource()
        {
            return ModUtil.MonsterSource(gameObject);
        }

        /// <summary>Keeps the Charge counter showing <see cref="pips"/> of
        /// three: a death or a despawn blanks it.</summary>
        private void ShowPips()
        {
            int show = (Alive && showMeter)
                ? Mathf.Clamp(pips, 0, MaxPips) : 0;

            if (show == m_shown)
                return;

            m_shown = show;
            ModInd.Charge(gameObject, show);
        }

        private void Update()
        {
            ShowPips();
            if (pips <= 0 || !Alive)
                return;

            m_crackle -= UnityEngine.Time.deltaTime;
            if (m_crackle > 0f)
                return;

            m_crackle = Mathf.Max(0.12f, 0.55f - pips * 0.12f);
            Pop();
        }

        /// <summary>A small spark running up the body, so a host carrying
        /// Sparks reads as still holding them.</summary>
        public void Pop()
        {
            if (KaurnFx.Crackle == null)
                return;

            Vector2 spot = FeetPos + new Vector2(
                UnityEngine.Random.Range(-0.45f, 0.45f) * height,
                UnityEngine.Random.Range(0.4f, 1.5f) * height);

            ModAttach.Front(
                SystemPool.Spawn(KaurnFx.Crackle, (Vector3)spot),
                gameObject, 0.03f);
        }

        /// <summary>Takes <paramref name="n"/> sparks.</summary>
        public void Store(int n)
        {
            pips = Mathf.Min(maxPips, pips + n);
            Pop();
        }

        /// <summary>Takes one spark.</summary>
        public void KrnCharge()
        {
            Store(1);
        }

        /// <summary>Spends every spark it holds: one spark each, fanned
        /// around the line to the hero's chest.</summary>
        public void KrnDischarge()
        {
            int n = pips;
            pips = 0;

            GameObject hero = ModUtil.Hero();
            if (n <= 0 || hero == null || KaurnFx.StaticSpark == null)
                return;

            Vector2 from = Top;
            float base_ = KaurnFx.Angle(from, KaurnFx.HeroChest(hero));

            DamageSource src = OwnSource();

            for (int i = 0; i < n; ++i)
            {
                FxFactory.SpawnOwned(KaurnFx.StaticSpark, from,
                    src, base_ + (i - (n - 1) * 0.5f) * SparkDamageSpread);
            }

        }

        /// <summary>Degrees between neighbouring sparks of a discharge.</summary>
        public const float SparkDamageSpread = 16f;
    }

    /// <summary>
    /// On its first touch of the hero, gives its host one spark and rings a
    /// double clang over the host's head.
    /// </summary>
    public class KrnBonkFx : MonoBehaviour
    {
        private bool m_done;

        /// <summary>Arms it again.</summary>
        public void Reset()
        {
            m_done = false;
        }

        protected void OnEnable()
        {
            m_done = false;
        }

        private void MsgOnAttackContact(DamageInfo d)
        {
            if (m_done || d == null || d.m_victim == null)
                return;

            GameObject hero = ModUtil.Hero();
            Player p = d.m_victim.GetComponentInParent<Player>();
            if (hero == null || p == null || p.gameObject != hero)
                return;

            m_done = true;

            DamageSource src = FxFactory.SourceOf(gameObject);
            KaurnUnit host = src != null && src.m_sourceOwner != null
                ? src.m_sourceOwner.GetComponent<KaurnUnit>() : null;
            if (host == null)
                return;

            host.Store(1);

            if (KaurnFx.DoubleClang != null)
            {
                ModAttach.Front(
                    SystemPool.Spawn(
                        KaurnFx.DoubleClang, (Vector3)(host.Top
                        + new Vector2(0f, 6f))),
                    host.gameObject, 0.03f);
            }
        }
    }

    /// <summary>
    /// A charge mark that looks for the nearest living Kaurn unit or
    /// conducting node in clear sight. Once armed and with one close enough,
    /// an arc runs from it to the mark and the mark blasts after a short
    /// fuse; with nothing found in time it fizzles out.
    /// </summary>
    public class KrnChargeFx : MonoBehaviour
    {
        /// <summary>How long the mark waits for a target.</summary>
        public const float Life = 8f;

        /// <summary>How long the arc runs before the blast.</summary>
        public const float Fuse = 0.4f;

        public const float Arm = 0.6f;
        public const float Warn = 110f;

        private static exSpriteAnimClip s_idle;
        private static exSpriteAnimClip s_blink;
        private static exSpriteAnimClip s_live;
        private static exSpriteAnimClip s_fizzle;

        private readonly List<GameObject> m_segs = new List<GameObject>();
        private exSpriteAnimation m_anim;
        private float m_t;
        private float m_scan;
        private float m_fuse;
        private Component m_by;
        private float m_byHeight;
        private int m_state;

        /// <summary>Starts the mark afresh.</summary>
        public void Reset()
        {
            m_t = 0f;
            m_scan = 0f;
            m_fuse = -1f;
            m_by = null;
            m_state = -1;

            m_anim = GetComponent<exSpriteAnimation>();
            if (s_idle == null)
            {
                s_idle = KaurnFx.Clip("FxKrnCharge", "Idle", true);
                s_blink = KaurnFx.Clip("FxKrnCharge", "Blink", true);
                s_live = KaurnFx.Clip("FxKrnCharge", "Live", true);
                s_fizzle = KaurnFx.Clip("FxKrnCharge", "Fizzle", false);
            }
        }

        protected void OnDisable()
        {
            KaurnFx.Clear(m_segs);
        }

        private void Show(int state, exSpriteAnimClip clip)
        {
            if (state == m_state || m_anim == null || clip == null)
                return;

            m_state = state;
            if (m_anim.GetAnimation(clip.name) == null)
                m_anim.AddAnimation(clip);
            m_anim.Play(clip.name);
        }

        private void Update()
        {
            m_t += Time.deltaTime;
            Vector2 me = transform.position;

            if (m_fuse >= 0f)
            {
                if (m_by != null && m_by.gameObject.activeInHierarchy)
                    KaurnFx.Chain(m_segs, KaurnFx.ArcSeg,
                        (Vector2)m_by.transform.position
                        + new Vector2(0f, m_byHeight),
                        me + new Vector2(0f, 5f), 8);

                m_fuse -= Time.deltaTime;
                if (m_fuse > 0f)
                    return;

                if (KaurnFx.ChargeBlast != null)
                {
                    FxFactory.SpawnOwned(KaurnFx.ChargeBlast, me,
                        FxFactory.SourceOf(gameObject));
                }

                SystemPool.Despawn(gameObject);
                return;
            }

            if (m_t >= Life)
            {
                Show(3, s_fizzle);
                if (m_t >= Life + 0.45f)
                    SystemPool.Despawn(gameObject);
                return;
            }

            m_scan -= Time.deltaTime;
            if (m_scan > 0f)
                return;

            m_scan = 0.1f;
            float best = Warn * Warn;
            Component targ = null;
            float th = 0f;

            foreach (KaurnUnit u in Registered<KaurnUnit>.All)
            {
                if (u == null || !u.Alive)
                    continue;

                float dd = (u.FeetPos - me).sqrMagnitude;
                if (dd < best && ModUtil.Clear(u.FeetPos, me))
                {
                    best = dd;
                    targ = u;
                    th = u.height + (u.FeetPos.y - u.transform.position.y);
                }
            }

            foreach (KrnNode n in Registered<KrnNode>.All)
            {
                if (n == null || !n.gameObject.activeInHierarchy || !n.Conducts)
                    continue;

                float dd = ((Vector2)n.transform.position - me).sqrMagnitude;
                if (dd < best && ModUtil.Clear(n.transform.position, me))
                {
                    best = dd;
                    targ = n;
                    th = n.height;
                }
            }

            if (targ != null && m_t >= Arm
                && best <= 70f * 70f)
            {
                m_by = targ;
                m_byHeight = th;
                m_fuse = Fuse;
                Show(2, s_live);

                if (KaurnFx.HitFx != null)
                {
                    SystemPool.Spawn(
                        KaurnFx.HitFx, (Vector3)(me + new Vector2(0f, 5f)));
                }
            }
            else if (targ != null)
            {
                Show(1, s_blink);
            }
            else
            {
                Show(0, s_idle);
            }
        }
    }

    /// <summary>
    /// A Kaurn unit that holds up to six sparks, shows how many through its
    /// stance, and can top up the units around it.
    /// </summary>
    public class LeydenJar : KaurnBehaviour
    {
        /// <summary>Most sparks it holds.</summary>
        public const int Jar = 6;

        /// <summary>How far a top-up reaches.</summary>
        public const float AllyReach = 100f;

        private int m_shown;

        protected override void OnEnable()
        {
            base.OnEnable();
            Unit.maxPips = Jar;
            Unit.showMeter = false;
            m_shown = 0;
        }

        private void Update()
        {
            int pips = Mathf.Clamp(Unit.pips, 0, Jar);
            if (pips == m_shown)
                return;

            m_shown = pips;
            SetStance(JarIdle[pips], JarRun[pips]);
        }

        /// <summary>Tops up every other living unit nearby to at least three
        /// sparks.</summary>
        public void KrnFillAllies()
        {
            float r = AllyReach;
            foreach (KaurnUnit u in Registered<KaurnUnit>.Snapshot())
            {
                if (u == null || u == Unit || !u.Alive)
                    continue;

                if ((u.FeetPos - Me).sqrMagnitude
                    > r * r)
                    continue;

                u.pips = Mathf.Max(u.pips, Mathf.Min(u.maxPips,
                    KaurnUnit.MaxPips));
                u.Pop();

                if (KaurnFx.HitFx != null)
                    SystemPool.Spawn(KaurnFx.HitFx, (Vector3)u.Top);
            }
        }

        public static readonly exSpriteAnimClip[] JarIdle
            = new exSpriteAnimClip[Jar + 1];
        public static readonly exSpriteAnimClip[] JarRun
            = new exSpriteAnimClip[Jar + 1];
    }

    /// <summary>
    /// Throws a pair of kindle orbs from the hand towards the hero, fanned
    /// either side of the line.
    /// </summary>
    public class MagusKindle : KaurnBehaviour
    {
        /// <summary>How far either side of the line the pair fans.</summary>
        public const float Spread = 18f;

        /// <summary>Throws the pair.</summary>
        public void KrnKindle()
        {
            if (KaurnFx.KindleOrb == null)
                return;

            Vector2 hole = Me + new Vector2(12f * Side, 4f);
            float a = KaurnFx.Angle(hole, HeroPos);

            FxFactory.SpawnOwned(KaurnFx.KindleOrb,
                hole + new Vector2(0f, 6f), Own, a + Spread);
            FxFactory.SpawnOwned(KaurnFx.KindleOrb,
                hole - new Vector2(0f, 6f), Own, a - Spread);
        }
    }
}
