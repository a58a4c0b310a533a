/*
 * Drives an AI body into its special attack from a timer that the caller owns. Each call adds the
 * frame time to the timer. Once the timer passes the scaled charge time, and the body is idle or
 * running with no state queued, is allowed to attack, and has a living hero within the special's
 * reach, it builds a nested PlayerAI Attack, installs it as the AI's current attack and calls
 * Player.SetState by reflection. A body whose special fails to start has its prefab name added to
 * Skip, and later calls for that name stop at the Skip check.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Ghosts
{
    // Puts an AI body into its special attack once the charge time has
    // passed and the hero is within the special's reach.
    public static class AiSpecial
    {
        /// <summary>
        /// Prefab names whose special failed to start. They are checked only after the charge time
        /// has passed.
        /// </summary>
        public static readonly HashSet<string> Skip = new HashSet<string>();
        internal static readonly Type AttackType =
            typeof(PlayerAI).GetNestedType("Attack", BindingFlags.NonPublic);
        private static readonly MethodInfo s_setState =
            AccessTools.Method(typeof(Player), "SetState");

        /// <summary>
        /// Multiplier on the special's charge time after it is clamped to at least 1 second. A
        /// charge of 2 waits 3 seconds, and a charge of 0.4 waits 1.5 seconds.
        /// </summary>
        public const float Slow = 1.5f;

        public static void Drive(Player p, ref float timer)
        {
            if (p == null || s_setState == null || AttackType == null) { return; }
            Attacks attacks = p.GetAttackComponent();
            int special = attacks != null ? attacks.GetSpecialAttackId() : -1;
            if (special < 0) { return; }
            PlayerAI ai = R.Get<PlayerAI>(p, "m_playerAI");
            if (ai == null || !ai.enabled) { return; }

            // A special in flight is the AI's to leave alone.
            Player.ePlayerState state = R.Get<Player.ePlayerState>(p, "m_state");
            // While the attack runs, m_timeSinceAttack is held at zero and the method returns
            // before the timer grows, so charging starts again only once the attack state ends.
            if (state == Player.ePlayerState.Attack)
            {
                if (R.Get<float>(ai, "m_timeSinceAttack") > 0f)
                {
                    R.Set(ai, "m_timeSinceAttack", 0f);
                }
                return;
            }

            timer += Time.deltaTime;
            float charge = Mathf.Max(1f, p.GetSpecialChargeTime()) * Slow;
            if (timer < charge) { return; }

            string key = ModUtil.PrefabName(p.gameObject);
            if (Skip.Contains(key)) { return; }
            if (state != Player.ePlayerState.Idle && state != Player.ePlayerState.Run)
            {
                return;
            }
            // A state other than None here means a change is already queued, and forcing Attack
            // now would overlap it.
            if (R.Get<Player.ePlayerState>(p, "m_stateNext") != Player.ePlayerState.None)
            {
                return;
            }
            PlayerStatusManager status = p.GetStatusManager();
            if (status != null && status.GetPreventAttack()) { return; }

            GameObject hero = ModUtil.Hero();
            if (hero == null) { return; }
            Health hh = hero.GetComponent<Health>();
            if (hh != null && !hh.IsAlive()) { return; }

            List<AttackData> kit = CrawlFurther.Monsters.Kit.Attacks(p);
            // The special id indexes the kit when it is in range; otherwise Kit.Special supplies
            // the motion. Reach is the motion's outer bot range when that range is positive, else
            // 60.
            AttackData motion = (kit != null && special < kit.Count)
                ? kit[special] : CrawlFurther.Monsters.Kit.Special(p);
            float reach = (motion != null && motion.m_botData != null
                && motion.m_botData.m_rangeOuter > 0f)
                ? motion.m_botData.m_rangeOuter : 60f;
            Vector2 toward = (Vector2)hero.transform.position
                - (Vector2)p.transform.position;
            if (toward.magnitude > reach) { return; }

            try
            {
                object att = Activator.CreateInstance(AttackType);
                R.Set(att, "m_attackId", special);
                R.Set(att, "m_attackPriority", 99);
                R.Set(att, "m_attackRadius", reach);
                R.Set(att, "m_attackCooldown", new MinMaxRange(1.6f, 2.6f));
                R.Set(att, "m_facePlayer", true);
                // Facing is set only beyond 0.1 units, so a near-zero vector is never normalised.
                if (toward.sqrMagnitude > 0.01f)
                {
                    R.Set(ai, "m_faceDirection", toward.normalized);
                }
                R.Set(ai, "m_currentAttack", att);
                s_setState.Invoke(p, new object[] { Player.ePlayerState.Attack });
                // The timer resets before the check, so both a success and a failure restart the
                // charge.
                timer = 0f;
                if (attacks.GetCurrAttackId() != special)
                {
                    throw new Exception("special did not start");
                }
            }
            catch (Exception e)
            {
                Skip.Add(key);
                timer = 0f;
                Plugin.Log.LogWarning("AI special skipped for " + key + ": "
                    + (e.InnerException ?? e).Message);
                // This cleanup has its own catch, so a failure here cannot escape Drive.
                try { R.Set(ai, "m_currentAttack", null); } catch { }
            }
        }
    }
}
