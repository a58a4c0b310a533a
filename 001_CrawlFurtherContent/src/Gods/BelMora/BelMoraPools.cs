using System;
using System.Collections.Generic;
using System.Reflection;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    // Her tide. While she stands alive in the hero's room, it breaks first after FirstTide seconds and then every
    // Every seconds: two pools, or three when three or more of her stand there, never more than MaxPools live at once.
    // The first tries to land near one of her; none lands within MinFromHero of the hero.
    public class BelTide : MonoBehaviour
    {
        private static BelTide s_inst;
        private static bool s_logged;

        private readonly List<ModMonster> m_tide = new List<ModMonster>();
        private float m_scan;
        private float m_next = -1f;            // game time her own tide is next due
        private Room m_room;

        // Calls up to `count` pools around `near`, about `dist` away. Can return fewer than asked if there's
        // nowhere the floor and the distance rules both hold.
        public static List<BelTidePool> CallEarly(Vector2 near, int count, float dist, DamageSource src)
        {
            List<BelTidePool> made = new List<BelTidePool>();
            GameObject hero = ModUtil.Hero();
            Vector2 from = hero != null ? (Vector2)hero.transform.position : near + Vector2.one * 999f;
            float a0 = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < 12 && made.Count < count; i++)
            {
                Vector2 dir = (Quaternion.Euler(0f, 0f, a0 + i * 30f * 5f) * Vector3.right);
                Vector2 q = ModUtil.SafePoint(near, near + dir * dist, 20f);
                if ((q - near).sqrMagnitude < dist * dist * 0.4f) continue;
                if (!Clear(q, from, 24f)) continue;
                BelTidePool w = Well(q, src);
                if (w != null) made.Add(w);
            }
            Raise(made);
            return made;
        }

        public static event Action<List<BelTidePool>> TideIn;

        // Those of her still standing in the current room, as of the last scan.
        public static List<ModMonster> InRoom { get { return s_inst != null ? s_inst.m_tide : s_none; } }

        // Seconds until her own tide next breaks; 99 if she isn't raising one. For the bar.
        public static float SecondsToNext
        {
            get { return s_inst != null && s_inst.m_next > 0f ? Mathf.Max(0f, s_inst.m_next - Time.time) : 99f; }
        }

        public static void Ensure()
        {
            if (s_inst != null) return;
            GameObject go = new GameObject("ModBelTide");
            DontDestroyOnLoad(go);
            s_inst = go.AddComponent<BelTide>();
        }

        public const float FirstTide = 1.5f;
        public const float Every = 14f;
        // Not on the hero's head.
        public const float MinFromHero = 36f;
        public const float MinBetween = 56f;
        public const int MaxPools = 4;
        private static readonly System.Reflection.MethodInfo s_space =
            AccessTools.Method(typeof(SystemLevel), "CheckForSpawnSpace");
        private static readonly List<ModMonster> s_none = new List<ModMonster>();

        private void Update()
        {
            m_scan -= Time.deltaTime;
            if (m_scan > 0f) return;
            m_scan = 0.25f;
            try
            {
                GameObject hero = ModUtil.Hero();
                Health hh = hero != null ? hero.GetComponent<Health>() : null;
                    if (hero == null || hh == null || !hh.IsAlive()) { m_next = -1f; return; }
                Room room = SystemLevel.GetCurrentRoom();
                if (room == null) { m_next = -1f; return; }
                m_tide.Clear();
                foreach (ModMonster mm in UnityEngine.Object.FindObjectsOfType<ModMonster>())
                {
                    if (mm == null || !(mm.Traits is BelMoraTraits)) continue;
                    Health h = mm.GetComponent<Health>();
                    if (h != null && h.IsAlive() && SystemLevel.GetInCurrentRoom(mm.transform.position))
                        m_tide.Add(mm);
                }
                if (m_tide.Count == 0) { m_next = -1f; return; }
                if (room != m_room || m_next < 0f) { m_room = room; m_next = Time.time + FirstTide; }
                if (Time.time < m_next) return;
                m_next = Time.time + Every;
                Tide(hero.transform.position);
            }
            catch (Exception e) { if (!s_logged) { s_logged = true; Plugin.Log.LogWarning("BelTide: " + e.Message); } }
        }

        private static bool Floor(Vector2 p)
        {
            if (!SystemLevel.GetInCurrentRoom(p)) return false;
            if (s_space == null) return true;
            SystemLevel sl = Singleton<SystemLevel>.Get;
            Vector2[] ring = { Vector2.zero, new Vector2(-20f, 0), new Vector2(20f, 0), new Vector2(0, -6f), new Vector2(0, 6f) };
            foreach (Vector2 o in ring) if (!(bool)s_space.Invoke(sl, new object[] { p + o })) return false;
            return true;
        }

        private static bool Clear(Vector2 p, Vector2 hero, float fromHero)
        {
            if ((p - hero).sqrMagnitude < fromHero * fromHero) return false;
            foreach (BelTidePool q in Registered<BelTidePool>.All)
            {
                if (q == null || !q.Live || !SystemLevel.GetInCurrentRoom(q.Pos)) continue;
                if ((q.Pos - p).sqrMagnitude < MinBetween * MinBetween) return false;
            }
            return Floor(p);
        }

        private static int LivePools()
        {
            int n = 0;
            foreach (BelTidePool q in Registered<BelTidePool>.All)
                if (q != null && q.Live && SystemLevel.GetInCurrentRoom(q.Pos)) n++;
            return n;
        }

        private void Tide(Vector2 hero)
        {
            if (BelMoraFx.TidePool == null) return;
            int want = m_tide.Count >= 3 ? 3 : 2;
            int room = MaxPools - LivePools();
            int count = Mathf.Min(want, room);
            List<BelTidePool> made = new List<BelTidePool>();
            if (count > 0)
            {
                SystemLevel sl = Singleton<SystemLevel>.Get;
                DamageSource src = m_tide[UnityEngine.Random.Range(0, m_tide.Count)].OwnSource();
                for (int a = 0; a < 40 && made.Count < count; a++)
                {
                    Vector2 q;
                    // the first pool tries to land near one of her
                    bool near = made.Count == 0 && a < 16;
                    if (near)
                    {
                        ModMonster m = m_tide[UnityEngine.Random.Range(0, m_tide.Count)];
                        q = (Vector2)m.transform.position
                            + (Vector2)(Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 360f)) * Vector3.right)
                              * UnityEngine.Random.Range(8f, 30f);
                    }
                    else q = sl.CalcRandomPointInCurrentRoom(22f);
                    if (!Clear(q, hero, MinFromHero)) continue;
                    BelTidePool w = Well(q, src);
                    if (w != null) made.Add(w);
                }
            }
            Raise(made);
        }

        private static void Raise(List<BelTidePool> made)
        {
            if (TideIn == null) return;
            foreach (Action<List<BelTidePool>> f in TideIn.GetInvocationList())
            {
                try { f(made); }
                catch (Exception e) { Plugin.Log.LogWarning("BelTide listener: " + e.Message); }
            }
        }

        // One tide pool at p, owned by src.
        public static BelTidePool Well(Vector2 p, DamageSource src)
        {
            if (BelMoraFx.TidePool == null) return null;
            GameObject go = FxFactory.SpawnOwned(BelMoraFx.TidePool, p, src, 0f);
            // A crest laid over it, flipped half the time.
            if (BelMoraFx.TideCrest != null)
            {
                GameObject sh = SystemPool.Spawn(BelMoraFx.TideCrest, p + new Vector2(0f, 0.5f));
                if (sh != null && UnityEngine.Random.value < 0.5f)
                { Vector3 ls = sh.transform.localScale; sh.transform.localScale = new Vector3(-Mathf.Abs(ls.x), ls.y, ls.z); }
            }
            return go != null ? go.GetComponent<BelTidePool>() : null;
        }
    }

    // One pool left by her tide. While live it heals any of her standing inside it who are not already
    // carrying the Brine, and marks them as regenerating.
    public class BelTidePool : Registered<BelTidePool>
    {
        public const float ZoneW = 52f, ZoneH = 14f;
        public const float HealRate = 0.35f;      // what she heals per second inside one
        public const float Life = 11.7f;
        public const float DrainAt = 11.1f;       // nothing is healed once it starts draining
        public const float Rx = 29f, Ry = 8.5f;   // her own ellipse

        private readonly List<GameObject> m_healing = new List<GameObject>();
        private float m_age, m_tick;

        public void Arm()
        {
            m_age = 0f;
            m_tick = 0f;
        }

        // Pooled: re-armed on every spawn, and its regen marks are cleared when it is put away.
        protected override void OnEnable()
        {
            base.OnEnable();
            Arm();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            StopAll();
        }

        public bool Live { get { return isActiveAndEnabled && m_age > 0.15f && m_age < DrainAt; } }

        public bool Inside(Vector2 p)
        {
            Vector2 d = p - Pos;
            return (d.x * d.x) / (Rx * Rx) + (d.y * d.y) / (Ry * Ry) <= 1f;
        }

        private void Update()
        {
            m_age += Time.deltaTime;
            m_tick -= Time.deltaTime;
            if (m_tick > 0f) return;
            m_tick = 0.25f;
            List<GameObject> heal = new List<GameObject>();
            if (Live)
                foreach (ModMonster m in BelTide.InRoom)
                {
                    if (m == null || !(m.Traits is BelMoraTraits)) continue;
                    Health h = m.GetComponent<Health>();
                    Vector2 at = m.transform.position;
                    if (h == null || !h.IsAlive() || !Inside(at)) continue;
                    if (Registered<BrineFx>.Nearest(at, 12f) != null) continue;   // already carrying it
                    if (h.GetHealthCurrent() >= h.GetHealthMax()) continue;       // full — nothing to mark
                    h.Heal(HealRate * 0.25f);
                    heal.Add(m.gameObject);
                    ModInd.Regen(m.gameObject, true);     // HP counts UP in the bar while she stands here
                }
            for (int i = 0; i < m_healing.Count; i++)
            {
                GameObject g = m_healing[i];
                if (g == null || heal.Contains(g) || Registered<BrineFx>.Nearest(g.transform.position, 12f) != null) continue;
                ModInd.Regen(g, false);
            }
            m_healing.Clear();
            m_healing.AddRange(heal);
        }

        private void StopAll()
        {
            for (int i = 0; i < m_healing.Count; i++)
            {
                GameObject g = m_healing[i];
                if (g == null || !g.activeInHierarchy || Registered<BrineFx>.Nearest(g.transform.position, 12f) != null) continue;
                ModInd.Regen(g, false);
            }
            m_healing.Clear();
        }
    }
}
