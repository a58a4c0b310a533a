/*
 * Per-hero state attached on demand through On. A Harmony postfix on PlayerStatusManager.AddStatus
 * attaches it when the hero gets the implant or mark status, and implant arms MaxHatch eggs. Each
 * Struck call with at least 0.1 damage while implanted hatches one larva. Update clears the eggs
 * once the implant status is gone, drops a print every 9 units while marked, and drives the lift
 * arc by changing the sprite offset by deltas kept in m_lifted.
 */
using System;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Zhekra
{
    /// <summary>Per-hero state: implant eggs, mark prints, and the lift
    /// choreography.</summary>
    public class ZhkHero : MonoBehaviour
    {
        public const int MaxHatch = 3;
        public const float PrintStep = 9f;

        private Health m_health;
        private PlayerStatusManager m_sm;
        private Player m_player;
        private exSprite m_sprite;

        private int m_eggs;
        private DamageSource m_eggSrc;

        private Vector2 m_lastPrint;

        /// <summary>
        /// m_liftT is the elapsed time, m_liftTime the duration (a lift is active while it is above
        /// 0), m_liftH the peak height, and m_lifted the offset currently added to the sprite.
        /// </summary>
        private float m_liftT;
        private float m_liftTime;
        private float m_liftH;
        private float m_lifted;
        private GameObject m_shadow;

        public static ZhkHero On(GameObject hero)
        {
            if (hero == null) return null;
            ZhkHero z = hero.GetComponent<ZhkHero>();
            // Returns the existing component or adds one.
            return z != null ? z : hero.AddComponent<ZhkHero>();
        }

        private void Awake()
        {
            m_health = GetComponent<Health>();
            m_player = GetComponent<Player>();
            m_sm = m_player != null ? m_player.GetStatusManager() : null;
            // Cached once so the lift needs no per-frame lookups.
            m_sprite = GetComponent<exSprite>();
        }

        /// <summary>
        /// Disabling drops all eggs and takes back any lift offset.
        /// </summary>
        private void OnDisable() { m_eggs = 0; m_eggSrc = null; EndLift(); }

        private bool Has(string cls)
        {
            return m_sm != null && m_sm.GetHasStatusWithClass(cls);
        }

        public void Implanted(DamageSource src)
        {
            // Arms a full clutch; the larvae are attributed to the
            // implant's source.
            m_eggs = MaxHatch; m_eggSrc = src;
            ModInd.Count(gameObject, ZhekraFx.Eggs, m_eggs);
        }

        /// A good hit hatches an egg at the hero's feet.
        public void Struck(DamageInfo d)
        {
            // Hits under 0.1 damage hatch nothing.
            if (m_eggs <= 0 || d == null || d.m_amount < 0.1f) return;
            if (!Has("ModZhkImplant")) return;
            m_eggs--;
            Vector2 at = transform.position;
            if (ZhekraFx.ImplantBurst != null)
                SystemPool.Spawn(ZhekraFx.ImplantBurst, (Vector3)at);
            if (ZhekraFx.LarvaFree != null)
            {
                // Each larva lands 8 away in a random direction.
                Vector2 d2 = (Vector2)(Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f)) * Vector2.right) * 8f;
                FxFactory.SpawnOwned(ZhekraFx.LarvaFree, ModUtil.SafePoint(at, at + d2, 6f), m_eggSrc, 0f);
            }
            ModInd.Count(gameObject, ZhekraFx.Eggs, m_eggs);
        }

        /// Lifts the hero in an arc off the ground with a shadow, stunned
        /// and without input for the duration.
        public void Lift(float seconds, float height)
        {
            // A new lift restarts the clock but keeps m_lifted, so Update's delta carries on from
            // the current height.
            m_liftT = 0f; m_liftTime = seconds; m_liftH = height;
            PlayerMovement mv = GetComponent<PlayerMovement>();
            if (mv != null) mv.InputOff("zhklift", seconds);
            if (m_player != null) m_player.Stun(seconds);
            // Only one shadow exists at a time, even for stacked lifts.
            if (m_shadow == null && ZhekraFx.CarryShadow != null)
                m_shadow = ModAttach.Spawn(ZhekraFx.CarryShadow, gameObject, Vector2.zero, -0.02f);
        }

        private void EndLift()
        {
            // Unapply by delta so a stacked lift (or any other offset
            // risen since) is never clobbered.
            if (m_sprite != null && m_lifted != 0f)
                m_sprite.offset = new Vector2(m_sprite.offset.x, m_sprite.offset.y - m_lifted);
            m_lifted = 0f; m_liftTime = 0f;
            ModAttach.Drop(m_shadow, gameObject);
            m_shadow = null;
        }

        private void Update()
        {
            // Lost statuses reset what they armed.
            if (m_eggs > 0 && !Has("ModZhkImplant"))
            {
                m_eggs = 0;
                ModInd.Count(gameObject, ZhekraFx.Eggs, 0);
            }
            if (m_health == null || !m_health.IsAlive())
            {
                if (m_liftTime > 0f) EndLift();
                return;
            }

            // Prints while marked.
            if (Has("ModZhkMark") && ZhekraFx.Prints != null)
            {
                Vector2 at = transform.position;
                if ((at - m_lastPrint).sqrMagnitude >= PrintStep * PrintStep)
                {
                    m_lastPrint = at;
                    SystemPool.Spawn(ZhekraFx.Prints, (Vector3)at);
                }
            }
            else m_lastPrint = new Vector2(-9999f, -9999f);

            // The lift arc.
            if (m_liftTime > 0f)
            {
                m_liftT += Time.deltaTime;
                // h = sin(pi * t / T) * H, e.g. T = 1 and H = 10 gives about 7.07 at t = 0.25, 10
                // at t = 0.5 and 0 at the end.
                float h = m_liftT >= m_liftTime ? 0f
                    : Mathf.Sin(Mathf.Clamp01(m_liftT / m_liftTime) * Mathf.PI) * m_liftH;
                if (m_sprite != null)
                    m_sprite.offset = new Vector2(m_sprite.offset.x, m_sprite.offset.y + h - m_lifted);
                m_lifted = h;
                if (m_liftT >= m_liftTime) EndLift();
            }
        }
    }

    [HarmonyPatch(typeof(PlayerStatusManager), "AddStatus", new Type[] { typeof(Status), typeof(DamageSource), typeof(string) })]
    internal static class Patch_ZhkHeroStatus
    {
        private static void Postfix(PlayerStatusManager __instance, Status status, DamageSource damageSource)
        {
            try
            {
                // Only the implant and mark statuses are handled.
                if (status == null || (status != ZhekraFx.Implant && status != ZhekraFx.Mark))
                    return;
                GameObject owner = StatusOverlays.Owner(__instance);
                if (owner == null || owner != ModUtil.Hero()) return;
                // The component is attached for mark too, and that is what lets Update spawn
                // prints.
                ZhkHero z = ZhkHero.On(owner);
                // Arms eggs only if the implant status is present after the add.
                if (status == ZhekraFx.Implant && __instance.GetHasStatusWithClass("ModZhkImplant"))
                    z.Implanted(damageSource);
            }
            catch (Exception ex) { Plugin.Log.LogError("Zhekra hero status: " + ex); }
        }
    }
}
