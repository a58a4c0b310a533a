/*
 * Runs the Sexton's graves, each of which raises a single fodder body for its owner. Begin must be
 * called before the grave does anything, because Update returns while there is no owner. The
 * static s_live list lets CountFor count one owner's active graves. The state moves from digging
 * to open to sinking. Sinking despawns the grave, and if no body was raised, the owner's fodder
 * ectoplasm cost is refunded first.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using CrawlFurther.Art;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Ghosts
{
    // ── Sexton ─────────────────────────────────────────────────────────────
    // A grave that opens where it was placed and glows while its owner's
    // ghost is close. When the hero comes near, or after ten seconds, it
    // raises one fodder body; if it cannot, the ectoplasm is paid back.
    public class SextonGrave : MonoBehaviour
    {
        private static readonly List<SextonGrave> s_live = new List<SextonGrave>();
        /// <summary>
        /// Animation clips shared by all graves. They are built once, on the first Begin, from the
        /// FxGrave sheet. If that sheet is missing they stay null and Play skips them.
        /// </summary>
        private static exSpriteAnimClip s_idle, s_glow, s_sink;

        private PlayerData m_owner;
        private Vector2 m_pos;
        private float m_t;
        private int m_state;    // 0 digging, 1 open, 2 sinking
        private bool m_glow;
        private exSpriteAnimation m_anim;

        // The graves of this owner that are still digging or open.
        public static int CountFor(PlayerData pd)
        {
            int n = 0;
            foreach (SextonGrave g in s_live)
                if (g != null && g.m_owner == pd && g.m_state < 2) n++;
            return n;
        }

        public void Begin(PlayerData owner, Vector2 pos)
        {
            m_owner = owner;
            m_pos = pos;
            m_t = 0f;
            m_state = 0;
            m_glow = false;
            m_anim = GetComponent<exSpriteAnimation>();
            if (s_idle == null)
            {
                SpriteSheet sx = SpriteSheets.Get("FxGrave");
                if (sx != null)
                {
                    s_idle = new ClipBuilder(sx, "Idle", "ModGhostGraveIdle").Loop().Build();
                    s_glow = new ClipBuilder(sx, "Glow", "ModGhostGraveGlow").Loop().Build();
                    s_sink = new ClipBuilder(sx, "Sink", "ModGhostGraveSink").Once().Build();
                }
            }
            // The Contains check keeps a grave listed once even when Begin is called again.
            if (!s_live.Contains(this)) s_live.Add(this);
        }

        /// <summary>
        /// Clearing the owner stops Update until Begin is called again.
        /// </summary>
        private void OnDisable() { s_live.Remove(this); m_owner = null; }

        private void Play(exSpriteAnimClip c)
        {
            if (m_anim != null && c != null) m_anim.Play(c);
        }

        private void Update()
        {
            if (m_owner == null) return;
            m_t += Time.deltaTime;
            // The grave digs for 0.4 seconds, then opens with the idle clip.
            if (m_state == 0 && m_t > 0.4f) { m_state = 1; Play(s_idle); }
            if (m_state == 2)
            {
                // A sinking grave despawns 0.45 seconds after Sink reset the timer.
                if (m_t > 0.45f) { m_owner = null; ExtentionsMethodsPool.Despawn(gameObject); }
                return;
            }
            // The room turned over: the grave goes with it, so the ectoplasm
            // is paid back.
            if (!SystemLevel.GetInCurrentRoom(m_pos))
            {
                GhostFodder.Refund(m_owner, SystemBalance.EctoplasmFodderCost);
                Sink();
                return;
            }
            GameObject ownerGo = m_owner.GameObject;
            Player op = ownerGo != null ? ownerGo.GetComponent<Player>() : null;
            // The grave glows only while its owner is a ghost within 40 of it.
            bool glow = op != null && ModUtil.IsGhost(op)
                && ((Vector2)ownerGo.transform.position - m_pos).magnitude < 40f;
            // The clip is switched only when the glow changes, and only while the grave is open,
            // so a clip that is already playing is not restarted every frame.
            if (m_state == 1 && glow != m_glow) { m_glow = glow; Play(glow ? s_glow : s_idle); }
            GameObject hero = ModUtil.Hero();
            // Before 10 seconds, the grave waits unless it is open and the hero is closer than 52.
            // After 10 seconds it raises regardless. For example, with the hero 60 away it waits
            // until the timer passes 10.
            if (m_t <= GhostFodder.GraveTimeout && (hero == null || m_state != 1
                    || ((Vector2)hero.transform.position - m_pos).magnitude >= GhostFodder.GraveTrigger)) return;
            // A missing owner body or a failed spawn refunds the cost. Either way the grave sinks
            // next, so each grave raises or refunds only once.
            if (op == null
                || GhostFodder.SpawnOwnFodder(op, m_pos,
                        GhostFodder.Revenant != null ? GhostFodder.Revenant.gameObject : null) == null)
                GhostFodder.Refund(m_owner, SystemBalance.EctoplasmFodderCost);
            Sink();
        }

        private void Sink()
        {
            m_state = 2;
            m_t = 0f;
            Play(s_sink);
        }
    }
}
