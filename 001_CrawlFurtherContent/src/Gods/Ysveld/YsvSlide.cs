using System;
using BepInEx.Logging;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    // Ice physics for the hero while Ysveld owns floor:
    //   * ice-slip: deceleration and friction are cut to Slip while on ice and restored on
    //     leaving it, and speed above the movement's own cap is clipped back to the cap.
    //   * curl: a thrown hero can be sent along a straight line at a fixed speed; the curl ends
    //     against a wall, at a body ahead, on leaving the ice, on death, or after CurlMax seconds.
    public class YsvSlide : MonoBehaviour
    {
        public const float Slip = 0.12f; // decel/friction multiplier on ground ice: ~88% cut
        public const float CurlMax = 1.2f; // longest a curl lasts, in seconds

        private static readonly AccessTools.FieldRef<PlayerMovement, float> s_speedMax = AccessTools.FieldRefAccess<PlayerMovement, float>("m_speedMaxFinal");
        private static readonly AccessTools.FieldRef<PlayerMovement, float> s_animTag = AccessTools.FieldRefAccess<PlayerMovement, float>("m_animTagVelocity");
        private static readonly AccessTools.FieldRef<PlayerMovement, float> s_pushTimer = AccessTools.FieldRefAccess<PlayerMovement, float>("m_pushTimer");
        private static readonly AccessTools.FieldRef<PlayerMovement, Vector2> s_velocity = AccessTools.FieldRefAccess<PlayerMovement, Vector2>("m_velocity");
        private PlayerMovement m_move;
        private Health m_health;
        private Rigidbody m_body;
        private bool m_on;
        private bool m_busy;      // we are counted in Busy
        internal static int Busy; // bodies currently on ice or curling
        private float m_decel;    // preserved config
        private float m_friction;

        private Vector2 m_curl;     // the curl velocity while the curl lasts
        private float m_curlLeft;   // curl seconds remaining (0 = not curling)
        private float m_trail;
        private GameObject m_curlBy; // the claw that threw us -- never counted as a body ahead
        private GameObject m_spin;   // the spin effect attached while curling
        private Action<YsvSlide, bool> m_curlEnd; // invoked when the curl ends, with whether it hit a wall

        private void Awake()
        {
            m_move = GetComponent<PlayerMovement>();
            m_health = GetComponent<Health>();
            m_body = GetComponent<Rigidbody>();
        }

        public static YsvSlide Of(GameObject hero)
        {
            if (hero == null) return null;
            YsvSlide s = hero.GetComponent<YsvSlide>();
            return s != null ? s : hero.AddComponent<YsvSlide>();
        }

        public bool OnIce { get { return m_on; } }

        public bool Curling { get { return m_curlLeft > 0f; } }

        // a momentum pulse along the given direction
        public void Glide(Vector2 dir, float speed)
        {
            if (m_move == null || dir.sqrMagnitude < 0.01f) return;
            m_move.AddImpulse(dir.normalized * speed);
        }

        // start a curl along `dir` at `speed`; `by` is the thrower, `end` is told how the curl ended
        public void Curl(Vector2 dir, float speed, GameObject by, Action<YsvSlide, bool> end)
        {
            if (dir.sqrMagnitude < 0.01f) return;
            m_curl = dir.normalized * speed;
            m_curlLeft = CurlMax;
            m_curlBy = by;
            m_curlEnd = end;
            m_trail = 0f;
            if (YsveldFx.CurlSpin != null && m_spin == null)
                m_spin = ModAttach.Spawn(YsveldFx.CurlSpin, gameObject, Vector2.zero, 0.03f, true);
            SetBusy();
        }

        // counted once in Busy while on ice or curling; released only when neither holds
        private void SetBusy() { if (!m_busy) { m_busy = true; Busy++; } }
        private void ClearBusy() { if (m_busy && !m_on && m_curlLeft <= 0f) { m_busy = false; Busy--; } }

        private void Update()
        {
            if (m_move == null) return;
            bool alive = m_health == null || m_health.IsAlive();
            bool on = alive && YsvFloor.Count > 0 && YsvFloor.Covers(transform.position);
            if (on != m_on)
            {
                ModInd.Set(gameObject, YsveldFx.IndIce, on);
                if (on)
                {
                    m_decel = R.Get<float>(m_move, "m_deceleration");
                    m_friction = R.Get<float>(m_move, "m_friction");
                    R.Set(m_move, "m_deceleration", m_decel * Slip);
                    R.Set(m_move, "m_friction", m_friction * Slip);
                    m_on = true;
                    SetBusy();
                }
                else Restore();
            }

            if (m_curlLeft > 0f)
            {
                Vector2 here = transform.position;
                if (!alive || m_curlLeft <= Time.deltaTime || !m_on) { EndCurl(false); return; }
                m_curlLeft -= Time.deltaTime;
                if (!ModUtil.Clear(here, here + m_curl.normalized * 8f)) { EndCurl(true); return; } // blocked ahead: the curl ends against a wall
                if (MonsterAhead(here)) { EndCurl(false); return; }
                m_trail -= Time.deltaTime;
                if (m_trail <= 0f && YsveldFx.CurlTrail != null)
                {
                    m_trail = 0.06f;
                    SystemPool.Spawn(YsveldFx.CurlTrail, here);
                }
            }
        }

        // a living non-hero body close ahead along the curl
        private bool MonsterAhead(Vector2 me)
        {
            foreach (GameObject b in YsvMonster.AllBodies())
            {
                if (b == null || b == gameObject || b == m_curlBy) continue; // never stop on the claw
                Vector2 off = (Vector2)b.transform.position - me;
                if (off.sqrMagnitude < 100f && Vector2.Dot(off, m_curl) > 0f) return true;
            }
            return false;
        }

        // the curl ended: stop the body, drop the spin effect and tell the caller how it ended
        private void EndCurl(bool wall)
        {
            if (m_curlLeft <= 0f && m_curlEnd == null) return; // not curling right now
            m_curlLeft = 0f;
            if (m_spin != null) { ModAttach.Drop(m_spin, gameObject); m_spin = null; }
            Action<YsvSlide, bool> end = m_curlEnd;
            m_curlEnd = null;
            m_curlBy = null;
            if (m_body != null) m_body.velocity = Vector3.zero;
            if (m_move != null) s_velocity(m_move) = Vector2.zero;
            ClearBusy();
            if (end != null) end(this, wall);
        }

        // after movement: an active curl keeps the body's velocity along the curl path; on ice
        // the stored speed is capped to m_speedMaxFinal
        internal void AfterMove()
        {
            if (m_move == null || m_body == null) return;
            if (m_curlLeft > 0f)
            {
                s_velocity(m_move) = m_curl;
                m_body.velocity = new Vector3(m_curl.x, m_curl.y, 0f);
                return;
            }
            if (!m_on) return;
            // while an animation-driven velocity or a push is running, the movement owns velocity
            if (s_animTag(m_move) > 0f || s_pushTimer(m_move) > 0f) return;
            float cap = s_speedMax(m_move);
            Vector2 v = s_velocity(m_move);
            if (cap <= 0f || v.sqrMagnitude <= cap * cap) return;
            v = v.normalized * cap;
            s_velocity(m_move) = v;
            m_body.velocity = new Vector3(v.x, v.y, 0f);
        }

        // restore the preserved traction config
        private void Restore()
        {
            if (!m_on || m_move == null) return;
            R.Set(m_move, "m_deceleration", m_decel);
            R.Set(m_move, "m_friction", m_friction);
            m_on = false;
            ClearBusy();
        }

        private void OnDisable()
        {
            // drop any running curl without calling back
            if (m_curlLeft > 0f) { m_curlLeft = 0f; m_curlEnd = null; }
            if (m_spin != null) { ModAttach.Drop(m_spin, gameObject); m_spin = null; }
            Restore();
            if (m_busy) { m_busy = false; Busy--; } // always release our Busy count here
            ModInd.Set(gameObject, YsveldFx.IndIce, false);
        }

        private void OnDestroy() { Restore(); }
    }
}
