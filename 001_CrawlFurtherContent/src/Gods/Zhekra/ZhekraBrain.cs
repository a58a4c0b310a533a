/*
 * Gives each pack body a ZhkBrain, added by a postfix on Player.Awake to objects whose name starts
 * with ModZhk. Every 0.25 s the brain checks its surroundings: it grants the swarm status when
 * another living non-hero body is within 64 or the marked hero is within 80, and the trail status
 * when a footprint is within 6. All brains share one static FindObjectsOfType result, refreshed at
 * most every 0.25 s. The brain also carries the pack effects Mend, ZhkAcidRain, ZhkFrenzyCall and
 * Frenzy.
 */
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Zhekra
{
    /// <summary>The mind of a pack member: periodic proximity checks that
    /// grant it the swarm and trail statuses, plus the shared pack
    /// effects.</summary>
    public class ZhkBrain : Registered<ZhkBrain>
    {
        public const float SwarmRadius = 64f;
        public const float MarkRadius = 80f;
        public const float FrenzyRadius = 110f;
        public const float PrintRadius = 6f;

        private Player m_player;
        private Health m_health;
        /// <summary>
        /// Countdown to this brain's next proximity check.
        /// </summary>
        private float m_tick;

        private void Awake()
        {
            m_player = GetComponent<Player>();
            m_health = GetComponent<Health>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // A random 0 to 0.25 s start spreads the brains' checks over different frames instead
            // of all on one.
            m_tick = UnityEngine.Random.Range(0f, 0.25f);
        }

        /// <summary>
        /// Ghost bodies count as not alive.
        /// </summary>
        public bool Alive { get { return m_health != null && m_health.IsAlive() && !ModUtil.IsGhost(m_player); } }

        public bool IsLarva { get { return ModUtil.PrefabName(gameObject) == ZhekraPack.Larva.PrefabName; } }

        private DamageSource OwnSource() { return ModUtil.MonsterSource(gameObject); }

        // One cached full scan per 0.25 s window SHARED by every brain
        // (the scan still sees ghosts, so the ghost filter stays a
        // following per-player check).
        private static Player[] s_players = new Player[0];
        private static float s_scanAt = -1f;
        private static Player[] Players()
        {
            float t = UnityEngine.Time.time;
            // Rescans after 0.25 s or when the clock reads earlier than the last stamp; the
            // starting stamp of -1 forces the first scan, and the cached array may hold destroyed
            // players, hence the null checks below.
            if (t - s_scanAt >= 0.25f || t < s_scanAt)
            {
                s_players = UnityEngine.Object.FindObjectsOfType<Player>();
                s_scanAt = t;
            }
            return s_players;
        }

        private void Update()
        {
            if (!Alive) return;
            m_tick -= UnityEngine.Time.deltaTime;
            if (m_tick > 0f) return;
            // After the random first delay, checks repeat at a fixed 0.25 s.
            m_tick = 0.25f;

            Vector2 me = transform.position;
            GameObject hero = ModUtil.Hero();

            // Swarm: another living body crowds in.
            bool crowd = false;
            foreach (Player p in Players())
            {
                // Any other living body counts, kin or not; the hero is left out here and counts
                // only through the mark rule below.
                if (p == null || p.gameObject == gameObject || p.gameObject == hero) continue;
                if (ModUtil.IsGhost(p)) continue;
                if (((Vector2)p.transform.position - me).sqrMagnitude > SwarmRadius * SwarmRadius)
                    continue;
                Health h = p.GetComponent<Health>();
                if (h == null || !h.IsAlive()) continue;
                crowd = true;
                break;
            }
            if (!crowd && hero != null && ZhkBehaviour.HeroMarked())
            {
                Vector2 dm = ((Vector2)hero.transform.position) - me;
                crowd = dm.sqrMagnitude <= MarkRadius * MarkRadius; // Mark tells the swarm
            }
            if (crowd && ZhekraFx.Swarm != null && m_player != null)
                m_player.AddStatus(ZhekraFx.Swarm, OwnSource(), "zhkswarm");

            // Trail: close to a footprint.
            if (ZhekraFx.Trail != null && m_player != null
                && Registered<ZhkPrintFx>.Nearest(me, PrintRadius) != null)
                m_player.AddStatus(ZhekraFx.Trail, OwnSource(), "zhktrail");
        }

        /// Applies the frenzy status to this body.
        public void Frenzy(DamageSource src, float seconds = 0f)
        {
            if (!Alive || ZhekraFx.Frenzy == null || m_player == null) return;
            m_player.AddStatus(ZhekraFx.Frenzy, src, "zhkfrenzy");
        }

        // -- pack effects ---------------------------------------------

        /// Heals this body and shows the mend effect.
        public void Mend(float amount)
        {
            if (!Alive) return;
            m_health.Heal(amount);
            ModInd.Heal(gameObject);
            if (ZhekraFx.Mend != null)
                SystemPool.Spawn(ZhekraFx.Mend, (Vector3)Pos);
        }

        /// Three staged acid drops at and around the hero, when in range.
        public void ZhkAcidRain()
        {
            GameObject hero = ModUtil.Hero();
            if (hero == null || ZhekraFx.AcidRain == null || !Alive) return;
            // No rain when the hero is farther than 240.
            if (((Vector2)hero.transform.position - Pos).sqrMagnitude > 240f * 240f)
                return;
            StartCoroutine(Rain(hero));
        }

        private System.Collections.IEnumerator Rain(GameObject hero)
        {
            DamageSource src = OwnSource();
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < 3; i++)
            {
                if (hero == null || !Alive) yield break;
                // The hero's position is read again before each drop, so drops 0.15 s apart follow
                // a moving hero.
                Vector2 at = hero.transform.position;
                // The first drop lands on the hero and the next two land 20 away at angle+150 and
                // angle+300, e.g. 150 and 300 degrees for angle 0.
                Vector2 away = i == 0 ? Vector2.zero
                    : (Vector2)(Quaternion.Euler(0f, 0f, angle + i * 150f) * Vector2.right) * 20f;
                FxFactory.SpawnOwned(ZhekraFx.AcidRain, ModUtil.SafePoint(at, at + away, 6f), src, 0f);
                yield return new WaitForSeconds(0.15f);
            }
        }

        /// Frenzies this body and every living non-hero body nearby.
        public void ZhkFrenzyCall()
        {
            if (!Alive) return;
            DamageSource src = OwnSource();
            // This body goes through Frenzy; the loop then covers other living non-hero bodies
            // within 110.
            Frenzy(src);
            GameObject hero = ModUtil.Hero();
            foreach (Player p in Players())
            {
                if (p == null || p.gameObject == gameObject || p.gameObject == hero) continue;
                if (ModUtil.IsGhost(p)) continue;
                if (((Vector2)p.transform.position - Pos).sqrMagnitude > FrenzyRadius * FrenzyRadius)
                    continue;
                Health h = p.GetComponent<Health>();
                if (h == null || !h.IsAlive() || ZhekraFx.Frenzy == null)
                    continue;
                p.AddStatus(ZhekraFx.Frenzy, src, "zhkfrenzy");
            }
        }
    }

    /// Every pack body gets a brain when it wakes.
    [HarmonyPatch(typeof(Player), "Awake")]
    internal static class Patch_ZhekraAwake
    {
        private static void Postfix(Player __instance)
        {
            if (__instance == null) return;
            // A brain is added only if the body has none yet.
            if (__instance.gameObject.name.StartsWith("ModZhk")
                && __instance.GetComponent<ZhkBrain>() == null)
                __instance.gameObject.AddComponent<ZhkBrain>();
        }
    }
}
