using HarmonyLib;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Jinx
{
    /// <summary>
    /// A wind-up key runs for 8s. Past 6.5s he shows a slow tell; at 8s (outside an
    /// attack) he holds a 1.5s rewind during which hero hits deal 1.5x, then the key
    /// starts over.
    /// </summary>
    public class NutKey : JinxBehaviour
    {
        public const float RunDown = 8f;
        public const float SlowTell = 1.5f;     // the run-down's wind-up, readable like any tell
        public const float RewindTime = 1.5f;
        public const float RewindDamage = 1.5f;   // the held bite of exposure

        public static exSpriteAnimClip SlowIdle, SlowRun;   // the slow tell's own pose
        public static exSpriteAnimClip RewindClip;          // rides every beat of the rewind

        float m_wound;
        float m_rewindUntil;
        bool m_slow;
        GameObject m_grabbed;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_wound = 0f;
            m_rewindUntil = 0f;
            m_slow = false;
            m_grabbed = null;
        }

        void Update()
        {
            if (!Alive) return;
            if (m_rewindUntil > 0f)
            {
                if (Time.time < m_rewindUntil) return;          // rewind under way
                m_rewindUntil = 0f;
                m_wound = 0f;                                   // the key turns back
            }
            m_wound += Time.deltaTime;
            bool slow = m_wound >= RunDown - SlowTell;   // the 6.5s tell
            if (slow != m_slow)
            {
                m_slow = slow;
                SetStance(slow ? SlowIdle : null, slow ? SlowRun : null);   // tense the gait
            }
            if (m_wound < RunDown || InAttack) return;

            m_slow = false;
            SetStance(null, null);
            m_rewindUntil = Time.time + RewindTime;
            Hold(RewindClip, RewindTime);
        }

        public override float HeroHitScale(DamageInfo d)
            => m_rewindUntil > Time.time ? RewindDamage : 1f;

        /// <summary>
        /// A crunch in front of Jinx: a hero in reach is grabbed (rooted) and the crunch
        /// lands on him, otherwise it lands ahead.
        /// </summary>
        public void ModJinxCrackGrab()
        {
            m_grabbed = null;
            if (!Alive || JinxFx.Crunch == null) return;
            var fwd = Face;
            const float reachMin = -2f, reachMax = 30f, slot = 14f;
            var hero = ModUtil.Hero();
            var c = ModUtil.SafePoint(Me, Me + fwd * 20f, 2f);
            if (hero != null)
            {
                var off = (Vector2)hero.transform.position - Me;
                float along = Vector2.Dot(off, fwd);
                float lateral = Mathf.Abs(off.x * fwd.y - off.y * fwd.x);
                if (along >= reachMin && along <= reachMax && lateral <= slot)
                {
                    m_grabbed = hero;
                    c = hero.transform.position;
                    var heroPlayer = hero.GetComponent<Player>();
                    if (ModStatus.Root != null && heroPlayer != null)
                        heroPlayer.AddStatus(ModStatus.Root, Own, "jinxcrack");
                }
            }
            FxFactory.SpawnOwned(JinxFx.Crunch, c, Own);
        }

        /// <summary>Bite the hand off what was grabbed (a dead grab bites nothing).</summary>
        public void ModJinxCrackBite()
        {
            var g = m_grabbed;
            m_grabbed = null;
            if (g == null || !Alive || JinxFx.Crunch == null || !g.activeInHierarchy) return;
            if (((Vector2)g.transform.position - Me).sqrMagnitude > 36f * 36f) return;
            FxFactory.SpawnOwned(JinxFx.Crunch, g.transform.position, Own);
        }
    }

    /// <summary>
    /// Jinx leads eye orbs at the hero, and prophesies a spot near him: a ghost shows
    /// there and fans omen orbs, then Jinx blinks to the spot and fans eye orbs from it.
    /// </summary>
    public class OracleProphecy : JinxBehaviour
    {
        public const float Foresight = 1.0f;
        public const float GhostRelease = 0.52f;   // the ghost's delay before its omen fan
        public const float Away = 44f;
        public const float FanStep = 14f;
        public const float OrbSpeed = 150f;


        bool m_prophecy;
        float m_side = 1f;
        Vector2 m_spot;
        float m_aim;

        // the eye's two arcs, placed as his pivots would swing them
        static readonly Vector2 Hands = new Vector2(14f, 19f);
        static readonly Vector2 Eye = new Vector2(8f, 32f);

        protected override void OnEnable()
        {
            base.OnEnable();
            m_prophecy = false;
        }

        /// <summary>
        /// Fires an eye orb at where the hero will be, leading his velocity.
        /// </summary>
        public void ModJinxLeadOrb()
        {
            if (!Alive || JinxFx.EyeOrb == null) return;
            var from = Me + new Vector2(Eye.x * Side, Eye.y);
            var hero = ModUtil.Hero();
            var aim = HeroPos + new Vector2(0f, 6f);
            var mover = hero != null ? hero.GetComponent<PlayerMovement>() : null;
            if (mover != null)
                aim += mover.GetVelocity() * ((aim - from).magnitude / OrbSpeed) * 0.8f;
            FxFactory.SpawnOwned(JinxFx.EyeOrb, from, Own, AngleTo(from, aim));
        }

        /// <summary>Jinx picks a spot near the hero; a ghost appears there and fans omen orbs.</summary>
        public void ModJinxProphecy()
        {
            if (!Alive) return;
            var heroPos = HeroPos;
            var u = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)) * Vector3.right;
            m_spot = ModUtil.SafePoint(heroPos, heroPos + new Vector2(u.x * Away, u.y * Away * 0.7f), 8f);
            m_side = heroPos.x >= m_spot.x ? 1f : -1f;
            var hands = m_spot + new Vector2(Hands.x * m_side, Hands.y);
            m_aim = AngleTo(hands, heroPos + new Vector2(0f, 6f));
            m_prophecy = true;

            if (JinxFx.OracleGhost != null)
            {
                var g = SystemPool.Spawn(JinxFx.OracleGhost, m_spot);
                if (g != null)
                {
                    var s = g.transform.localScale;
                    g.transform.localScale = new Vector3(Mathf.Abs(s.x) * m_side, s.y, s.z);
                }
            }
            StartCoroutine(Omens(hands, m_aim));
        }

        System.Collections.IEnumerator Omens(Vector2 from, float aim)
        {
            yield return new WaitForSeconds(GhostRelease);
            if (!Alive || JinxFx.OmenOrb == null) yield break;
            for (int i = -1; i <= 1; i++)
                FxFactory.SpawnOwned(JinxFx.OmenOrb, from, null, aim + i * FanStep);
        }

        /// <summary>Jinx blinks to the prophesied spot, facing the hero.</summary>
        public void ModJinxProphecyBlink()
        {
            if (!Alive || !m_prophecy) return;
            if (JinxFx.Blink != null)
            {
                SystemPool.Spawn(JinxFx.Blink, Me);
                SystemPool.Spawn(JinxFx.Blink, m_spot);
            }
            ModUtil.Teleport(gameObject, m_spot);
            if (Move != null) Move.SetDirection(new Vector2(m_side, 0f));
        }

        /// <summary>From the prophesied spot, a fan of three eye orbs (clip: Cast, late).</summary>
        public void ModJinxProphecyCast()
        {
            if (!Alive || !m_prophecy || JinxFx.EyeOrb == null) return;
            m_prophecy = false;
            var from = m_spot + new Vector2(Hands.x * m_side, Hands.y);
            for (int i = -1; i <= 1; i++)
                FxFactory.SpawnOwned(JinxFx.EyeOrb, from, Own, m_aim + i * FanStep);
        }
    }

    /// <summary>
    /// Hero hits on Jinx go through his behaviours (block, scale, react), and a creature
    /// his strings hold takes 0.7x damage from the hero.
    /// </summary>
    [HarmonyPatch(typeof(Health), "Damage", new System.Type[] { typeof(DamageInfo), typeof(bool) })]
    internal static class Patch_JinxHeroHits
    {
        [HarmonyPriority(Priority.HigherThanNormal)]
        static bool Prefix(Health __instance, DamageInfo damage, bool hitFriendly,
            ref bool __result, bool __runOriginal)
        {
            if (!__runOriginal) return false;
            if (damage == null || damage.m_source == null || damage.m_amount <= 0f
                || damage.m_isDamageFromStatus) return true;        // statuses pass untouched

            var me = __instance.GetComponent<JinxBehaviour>();
            var strung = __instance.GetComponent<JinxStrung>();
            if (me == null && strung == null) return true;
            var hero = ModUtil.Hero();
            if (hero == null || damage.m_source.m_sourceOwnerPlayer != hero) return true;
            if (!__instance.IsAlive() || !__instance.CanDamage(damage.m_source, hitFriendly)) return true;

            if (strung != null && strung.Held) damage.m_amount *= JinxStrung.DamageTaken;
            if (me == null || !me.Alive) return true;
            if (me.BlockHeroHit(damage))
            {
                __result = false;             // Jinx blocked the swing: a whiff
                return false;
            }
            damage.m_amount *= me.HeroHitScale(damage);
            me.OnHeroHit(damage);
            return true;
        }
    }
}
