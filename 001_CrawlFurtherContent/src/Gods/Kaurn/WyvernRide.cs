/*
 * Plans and performs Kaurn's ride. KrnRidePlan builds a route of conduction link ends, or one
 * short hop toward the hero when none is found, and for half a second Update redraws it as white
 * arc chains. KrnRideGo then hides the sprite, makes Kaurn invincible and non-colliding, and a
 * coroutine moves Kaurn and a streak effect stop by stop. EndRide undoes the boarding on arrival
 * or on disable, guarded by m_riding so it acts once. On arrival Kaurn faces the hero, plays a
 * burst clip and spawns a bite toward him.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Kaurn
{
    // Channel — Running Start: the wyvern picks the conducting run's
    // braziers (BFS over the link graph, hop-limited), the hero watches the
    // route burn in order, and then the snake runs it — streak on the floor,
    // brazier-to-brazier, strike those in the lane once. No conductor: a
    // straight hop of at most 80u toward the hero.
    public class WyvernRide : KaurnBehaviour
    {
        public const int   MaxHops  = 3;
        public const float Speed    = 300f;
        public const float Plan     = 0.40f;
        public const float PassDamage = 1f;
        public const float PassDist = 7f;
        public const float Fallback = 80f;
        public const float Board    = 60f;
        public const float Lift     = 10f;

        public static exSpriteAnimClip BurstClip;

        private exSprite m_sprite;
        private GameObject m_streak;
        private bool m_planning;
        private bool m_riding;
        /// <summary>
        /// Filled by KrnRidePlan and read by Update for drawing and by Ride for movement; KrnRideGo
        /// does nothing while it is empty.
        /// </summary>
        private readonly List<Stop> m_route = new List<Stop>();
        /// <summary>
        /// One effect list per route leg, indexed like m_route; grown on demand in Update and
        /// emptied by ClearLit.
        /// </summary>
        private readonly List<List<GameObject>> m_lit = new List<List<GameObject>>();

        private class Stop
        {
            public KaurnConduction.End e;
            public Vector2 p;
            /// <summary>
            /// While the link end is Valid the stop follows its Feet, so a moving end moves the
            /// target; otherwise the position stored at planning is used.
            /// </summary>
            public Vector2 Pos { get { return (e != null && e.Valid) ? e.Feet : p; } }
        }

        protected override void Awake()
        {
            base.Awake();
            m_sprite = GetComponent<exSprite>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_planning = m_riding = false;
            m_route.Clear();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            ClearLit();
            // Restores sprite, invincibility and collision if the ride is cut off by disabling.
            EndRide();
        }

        private void ClearLit()
        {
            foreach (List<GameObject> g in m_lit) KaurnFx.Clear(g, 0);
            m_lit.Clear();
        }

        // --- plan: the conducting run, in order ---------------------------

        public void KrnRidePlan()
        {
            m_route.Clear();
            Vector2 hero = HeroPos;

            // feet and directed edges of the links that don't reach the hero
            List<KaurnConduction.Link> all = KaurnConduction.Links;
            Dictionary<Component, List<KaurnConduction.End>> adj = new Dictionary<Component, List<KaurnConduction.End>>();
            Dictionary<Component, KaurnConduction.End> feet = new Dictionary<Component, KaurnConduction.End>();
            foreach (KaurnConduction.Link l in all)
            {
                if (l.ToHero) continue;
                KaurnConduction.End[][] ends = {
                    new KaurnConduction.End[] { l.a, l.b },
                    new KaurnConduction.End[] { l.b, l.a }
                };
                // Each remaining link adds an edge in both directions; feet keeps the last End
                // seen for each component.
                foreach (KaurnConduction.End[] pr in ends)
                {
                    List<KaurnConduction.End> outs;
                    if (!adj.TryGetValue(pr[0].c, out outs)) adj[pr[0].c] = outs = new List<KaurnConduction.End>();
                    outs.Add(pr[1]);
                    feet[pr[0].c] = pr[0];
                }
            }

            Component start = null;
            // If Kaurn itself is a link end it starts there; otherwise it boards the nearest end
            // whose feet lie within Board (60u) and pass ModUtil.Clear from its position.
            if (adj.ContainsKey(Unit))
                start = Unit;
            else
            {
                float best = Board * Board;
                foreach (KeyValuePair<Component, KaurnConduction.End> kv in feet)
                {
                    float d = (kv.Value.Feet - Me).sqrMagnitude;
                    if (d < best && ModUtil.Clear(Me, kv.Value.Feet)) { best = d; start = kv.Key; }
                }
            }

            if (start != null)
            {
                // BFS from the snake's brazier: parents, hops, and the brazier
                // whose feet are nearest the hero.
                Dictionary<Component, Component> par = new Dictionary<Component, Component> { { start, null } };
                Dictionary<Component, int> hops = new Dictionary<Component, int> { { start, 0 } };
                Queue<Component> q = new Queue<Component>();
                q.Enqueue(start);
                Component pick = null;
                float pickScore = float.MaxValue;
                while (q.Count > 0)
                {
                    Component c = q.Dequeue();
                    if (c != start)
                    {
                        // Every reached end except the start is scored by squared distance from
                        // its feet to the hero, and the nearest becomes the last stop.
                        float d = (feet[c].Feet - hero).sqrMagnitude;
                        if (d < pickScore) { pickScore = d; pick = c; }
                    }
                    // Ends MaxHops (3) links out are still scored but not expanded.
                    if (hops[c] >= MaxHops) continue;
                    foreach (KaurnConduction.End e in adj[c])
                    {
                        if (e.c == null || par.ContainsKey(e.c) || e.other != null) continue;
                        par[e.c] = c;
                        hops[e.c] = hops[c] + 1;
                        q.Enqueue(e.c);
                    }
                }

                if (pick != null)
                {
                    List<Component> chain = new List<Component>();
                    // Walking parents back from pick and inserting at the front gives start to
                    // pick in order; chain[0] is the start, skipped because Kaurn either is it or
                    // gets it as a boarding stop first.
                    for (Component c = pick; c != null; c = par[c]) chain.Insert(0, c);
                    if (start != Unit) m_route.Add(new Stop { e = feet[start], p = feet[start].Feet });
                    for (int i = 1; i < chain.Count; i++) m_route.Add(new Stop { e = feet[chain[i]], p = feet[chain[i]].Feet });
                }
            }

            // With no start or no end reachable from it, one straight stop toward the hero: hero
            // distance minus 16, clamped to 0..80, so 50u away gives 34u and 200u gives 80u; Face
            // is used when the hero is on top of Kaurn.
            if (m_route.Count == 0)
            {
                Vector2 d = hero - Me;
                float len = Mathf.Min(Fallback, Mathf.Max(0f, d.magnitude - 16f));
                m_route.Add(new Stop
                {
                    p = ModUtil.SafePoint(Me, Me + (d.sqrMagnitude > 0.01f ? d.normalized : Face) * len, 6f)
                });
            }

            m_planning = true;
            // The preview ends 0.5 seconds later even if KrnRideGo is never called.
            StartCoroutine(StopPlanning());
        }

        private IEnumerator StopPlanning()
        {
            yield return new WaitForSeconds(0.5f);
            m_planning = false;
            ClearLit();
        }

        private void Update()
        {
            if (!m_planning) return;
            Vector2 prev = Me;
            // Each leg is drawn from the previous stop (Kaurn for the first) to the next, both
            // raised by Lift, every frame so the chain follows moving ends.
            for (int i = 0; i < m_route.Count; i++)
            {
                while (m_lit.Count <= i) m_lit.Add(new List<GameObject>());
                Vector2 next = m_route[i].Pos;
                KaurnFx.Chain(m_lit[i], KaurnFx.ArcWhite, prev + new Vector2(0f, Lift), next + new Vector2(0f, Lift), 12);
                prev = next;
            }
        }

        // --- go: ride the route ---------------------------------------------

        public void KrnRideGo()
        {
            if (m_route.Count == 0 || !Alive) return;
            m_planning = false;
            ClearLit();
            StartCoroutine(Ride());
        }

        private IEnumerator Ride()
        {
            m_riding = true;

            // Board: Kaurn vanishes, the multi-node streak is its whole body.
            if (m_sprite != null) m_sprite.enabled = false;
            if (Hp != null) Hp.StartInvincibility("krnride");
            Body.AnimCollideOff();
            if (KaurnFx.RideFlash != null) SystemPool.Spawn(KaurnFx.RideFlash, Me);
            if (KaurnFx.RideStreak != null)
                m_streak = SystemPool.Spawn(KaurnFx.RideStreak, Me + new Vector2(0f, Lift));
            Hold(null, 2f);

            // Set from HurtHero's result, so a call that reports false lets the check run again on
            // later frames within PassDist (7u).
            bool passed = false;
            GameObject hero = ModUtil.Hero();
            Vector2 pos = Me;
            foreach (Stop s in m_route)
            {
                // Each leg gets at most 1.5 seconds, 450u at Speed 300, after which Kaurn moves on
                // to the next stop from wherever it is.
                float guard = 1.5f;
                while (guard > 0f)
                {
                    guard -= Time.deltaTime;
                    Vector2 target = s.Pos;
                    Vector2 rem = target - pos;
                    float step = Speed * Time.deltaTime;
                    // Snaps to the target when within one frame's step (5u at 60 fps) so it never
                    // overshoots.
                    pos = rem.magnitude <= step ? target : pos + rem.normalized * step;
                    Place(pos);
                    if (m_streak != null)
                    {
                        m_streak.transform.position = new Vector3(pos.x, pos.y + Lift, m_streak.transform.position.z);
                        if (rem.sqrMagnitude > 0.01f)
                            m_streak.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(rem.y, rem.x) * Mathf.Rad2Deg);
                    }

                    // one passing hit for the whole ride, miss or not
                    if (!passed && hero != null && ((Vector2)hero.transform.position - pos).sqrMagnitude < PassDist * PassDist)
                        passed = KaurnConduction.HurtHero(PassDamage, Own, pos);

                    // Breaking before the yield lets the next leg start in the same frame.
                    if ((pos - target).sqrMagnitude < 1f) break;
                    yield return null;
                }
            }

            // Arrive: the streak vanishes, Kaurn takes the ground, burst,
            // and the wyvern bites toward the hero.
            EndRide();
            Release();
            Monster.FaceHero();
            if (KaurnFx.RideFlash != null) SystemPool.Spawn(KaurnFx.RideFlash, Me);
            if (BurstClip != null && Body != null)
            {
                Ensure(BurstClip);
                Body.StartStatusAnimation(BurstClip);
            }
            yield return new WaitForSeconds(0.1f);
            if (Alive && KaurnFx.WyvernBite != null)
            {
                // The bite spawns 18u from Kaurn toward the hero and 14u up, rotated to his
                // direction, falling back to Face if he is on top of Kaurn.
                Vector2 d = HeroPos - Me;
                float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
                FxFactory.SpawnOwned(KaurnFx.WyvernBite, Me + (d.sqrMagnitude > 0.01f ? d.normalized : Face) * 18f + new Vector2(0f, 14f), Own, angle);
            }
        }

        private void EndRide()
        {
            // Makes a second call, on arrival and then on disable, do nothing.
            if (!m_riding) return;
            m_riding = false;
            if (m_sprite != null) m_sprite.enabled = true;
            if (Hp != null) Hp.StopInvincibility("krnride");
            if (Body != null) Body.AnimCollideOn();
            // The streak is returned to the pool only while still active, and the reference is
            // dropped either way.
            if (m_streak != null && m_streak.activeInHierarchy) SystemPool.Despawn(m_streak);
            m_streak = null;
        }
    }
}
