using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// A thing standing on the Kaurn floor that arc lines may run to.
    /// Registers itself while enabled; the conduction registry reads the
    /// list. Past <see cref="Cap"/> nodes, the oldest other node is
    /// despawned.
    /// </summary>
    public class KrnNode : Registered<KrnNode>
    {
        /// <summary>Most nodes the registry is let to carry.</summary>
        public const int Cap = 14;

        /// <summary>What a node is.</summary>
        public enum Kind
        {
            Rod,
            Stud,
            Wisp,
            /// <summary>Not drawn to by the magnet.</summary>
            Orb,
            /// <summary>Does not conduct.</summary>
            Charge,
        }

        public Kind kind = Kind.Rod;
        public float height = 13f;

        /// <summary>Time.time when it went in, for the cap's pruning.</summary>
        public float born;

        public const float HotTime = 3f;

        private float m_hotUntil;

        /// <summary>True until the hot time given to <see cref="Init"/> runs
        /// out.</summary>
        public bool Hot { get { return Time.time < m_hotUntil; } }

        /// <summary>True for a rod.</summary>
        public bool IsRod { get { return kind == Kind.Rod; } }

        /// <summary>False for charge nodes.</summary>
        public bool Conducts { get { return kind != Kind.Charge; } }

        public Vector2 Top
        {
            get { return (Vector2)transform.position + new Vector2(0f, height); }
        }

        public void Init(Kind k, float h, float hot)
        {
            kind = k;
            height = h;
            m_hotUntil = hot > 0f ? Time.time + hot : 0f;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            born = Time.time;
            m_hotUntil = 0f;
            KaurnConduction.Ensure();

            if (All.Count <= Cap)
                return;

            // Over the cap: the oldest other node goes.
            KrnNode oldest = null;
            foreach (KrnNode n in All)
            {
                if (n != null && n != this
                    && (oldest == null || n.born < oldest.born))
                    oldest = n;
            }

            if (oldest != null)
                SystemPool.Despawn(oldest.gameObject);
        }

        /// <summary>The source a node's hits carry: the one stamped at its
        /// spawn, handed on, or else one of its own.</summary>
        public DamageSource Source()
        {
            DamageSource s = FxFactory.SourceOf(gameObject);
            return s != null && s.m_sourceOwner != null
                ? CrawlFurther.Util.ModUtil.HandOn(s, gameObject) : new DamageSource(gameObject, gameObject, null);
        }

        /// <summary>Despawns it if it is active.</summary>
        public void Remove()
        {
            if (gameObject.activeInHierarchy)
                SystemPool.Despawn(gameObject);
        }
    }

    /// <summary>
    /// Turns its flight towards the hero's chest for a while, then leaves a
    /// hanging wisp below itself and despawns.
    /// </summary>
    public class KrnSeekerFx : MonoBehaviour
    {
        /// <summary>Degrees a second the turn is cut to.</summary>
        public const float Turn = 150f;

        public const float HomeTime = 1.1f;

        /// <summary>When it despawns into a hanging wisp.</summary>
        public const float HangAt = 1.55f;
        public const float HangHeight = 14f;

        private float m_t;
        private ParticleMotion m_motion;

        public void Reset()
        {
            m_t = 0f;
            m_motion = GetComponent<ParticleMotion>();
        }

        private void OnEnable()
        {
            Reset();
        }

        private void Update()
        {
            m_t += UnityEngine.Time.deltaTime;

            if (m_t >= HangAt)
            {
                if (KaurnFx.HangingWisp != null)
                {
                    FxFactory.SpawnOwned(KaurnFx.HangingWisp,
                        (Vector2)transform.position
                        - new Vector2(0f, HangHeight),
                        FxFactory.SourceOf(gameObject));
                }

                SystemPool.Despawn(gameObject);
                return;
            }

            if (m_t > HomeTime || m_motion == null)
                return;

            GameObject h = CrawlFurther.Util.ModUtil.Hero();
            if (h == null)
                return;

            Vector2 cur = m_motion.GetDirection();
            if (cur.sqrMagnitude < 0.01f)
                return;

            float from = Mathf.Atan2(cur.y, cur.x) * Mathf.Rad2Deg;
            float to = KaurnFx.Angle(transform.position, KaurnFx.HeroChest(h));
            float a = Mathf.MoveTowardsAngle(from, to, Turn * UnityEngine.Time.deltaTime) * Mathf.Deg2Rad;

            m_motion.SetDirection(new Vector2(Mathf.Cos(a), Mathf.Sin(a)));
            transform.rotation = Quaternion.Euler(0f, 0f, a * Mathf.Rad2Deg);
        }
    }

    /// <summary>
    /// After a short flight, splits into three shards fanned around its
    /// direction of travel.
    /// </summary>
    public class KrnSplitFx : MonoBehaviour
    {
        public const float SplitAt = 0.38f;
        public const float Fan = 22f;

        private float m_t;
        // How many shards, and the angle between neighbours (the sunburst sets its own).
        public int count = 3;
        public float fan = Fan;

        public void Reset()
        {
            m_t = 0f;
            count = 3;
            fan = Fan;
        }

        private void OnEnable()
        {
            m_t = 0f;
        }

        // The shot flies before it splits, so read the ParticleMotion's
        // direction rather than the transform's angle.
        private void Update()
        {
            m_t += UnityEngine.Time.deltaTime;
            if (m_t < SplitAt || KaurnFx.Shard == null)
                return;

            ParticleMotion pm = GetComponent<ParticleMotion>();
            Vector2 d = pm != null ? pm.GetDirection() : Vector2.right;

            float deg = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            DamageSource src = FxFactory.SourceOf(gameObject);

            for (int s = 0; s < count; ++s)
            {
                FxFactory.SpawnOwned(KaurnFx.Shard, transform.position,
                    src, deg + (s - (count - 1) * 0.5f) * fan);
            }

            SystemPool.Despawn(gameObject);
        }
    }
}
