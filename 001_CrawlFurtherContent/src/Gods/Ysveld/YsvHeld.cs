using System.Collections;
using BepInEx.Logging;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    // A body grabbed by a claw: for Hold seconds it is kept just ahead of the owner's facing,
    // then it is flung straight away from the owner at Throw px/sec. If it reaches ice within
    // CurlWindow it curls, and a curl that ends against a wall hurts it and adds a Rime pip.
    public class YsvHeld : MonoBehaviour
    {
        public const float Hold = 0.5f;      // gripped seconds before the throw
        public const float Throw = 330f;     // px/sec hurl
        public const float Reach = 22f;      // how far ahead of the owner the grip sits
        public const float CurlSpeed = 260f; // initial escape velocity during the curl window
        public const float CurlWindow = 0.3f;// seconds the thrown body has to touch the ice
        public const float WallHit = 0.8f;   // damage if the curl ends against a wall

        private GameObject m_owner;
        private GameObject m_shackle;   // the clasp effect, so it lets go with the grip
        private float m_left;           // hold remaining

        public void Begin(GameObject owner)
        {
            if (m_owner != null) return;
            if (!ModStatus.AllowCrowdControl(gameObject)) return;
            m_owner = owner;
            m_left = Hold;
            if (YsveldFx.GrabHold != null)
                m_shackle = ModAttach.Spawn(YsveldFx.GrabHold, gameObject, Vector2.zero, 0.03f, true);
            enabled = true;
        }

        private void Update()
        {
            if (m_owner == null)
            {
                enabled = false;
                return;
            }
            Health myHealth = GetComponent<Health>();
            if (!YsvUtil.Alive(m_owner) || (myHealth != null && !myHealth.IsAlive()))
            {
                Release(false);
                return;
            }
            PlayerMovement o = m_owner.GetComponent<PlayerMovement>();
            Vector2 dir = o != null ? o.GetFaceDirection() : Vector2.right;
            if (dir.sqrMagnitude < 0.01f) dir = Vector2.right;
            Vector2 oPos = m_owner.transform.position;
            ModUtil.Teleport(gameObject, ModUtil.SafePoint(oPos, oPos + dir.normalized * Reach, 6f));
            m_left -= Time.deltaTime;
            if (m_left <= 0f) Release(true);
        }

        // let go: the hero leaves flying straight from the owner; then (ice only) wait for the wall
        private void Release(bool hurl)
        {
            if (m_shackle != null) { ModAttach.Drop(m_shackle, gameObject); m_shackle = null; }
            if (hurl && m_owner != null)
            {
                Vector2 dir = (Vector2)transform.position - (Vector2)m_owner.transform.position;
                if (dir.sqrMagnitude < 0.01f) dir = Vector2.right;
                PlayerMovement mv = GetComponent<PlayerMovement>();
                if (mv != null) mv.AddImpulse(dir.normalized * Throw);
                if (YsveldFx.GrabFling != null) SystemPool.Spawn(YsveldFx.GrabFling, transform.position);
                StartCoroutine(WatchForIce(dir.normalized, m_owner));
            }
            m_owner = null;
        }

        private IEnumerator WatchForIce(Vector2 dir, GameObject claw)
        {
            float t = 0f;
            while (t < CurlWindow)
            {
                YsvSlide slide = GetComponent<YsvSlide>();
                if (slide != null && slide.OnIce)
                {
                    slide.Curl(dir, CurlSpeed, claw, delegate(YsvSlide s, bool wall)
                    {
                        if (!wall) return; // no chip when the curl ended on its own
                        DamageSource src = YsvUtil.Source(claw);
                        YsvUtil.Hurt(gameObject, WallHit, -dir, src);
                        YsvUtil.Rime(gameObject, src, 1, true);
                        if (YsveldFx.CurlCrash != null)
                            SystemPool.Spawn(YsveldFx.CurlCrash, (Vector2)transform.position + dir * 4f);
                    });
                    break;
                }
                t += UnityEngine.Time.deltaTime;
                yield return null;
            }
            enabled = false;
        }

        private void OnDisable() { if (m_shackle != null) { ModAttach.Drop(m_shackle, gameObject); m_shackle = null; } m_owner = null; }
    }

    // Drifts toward a point just above the hero, easing its velocity in; stops when the path is blocked.
    public class YsvHomingFx : MonoBehaviour
    {
        public const float Speed = 34f;   // px/sec homing speed
        public const float Turn = 2.5f;
        private Vector2 m_vel;

        public void Reset() { m_vel = Vector2.zero; }

        private void OnEnable() { m_vel = Vector2.zero; }

        private void Update()
        {
            GameObject hero = ModUtil.Hero();
            if (hero == null) return;
            Vector2 pos = transform.position;
            Vector2 toward = (Vector2)hero.transform.position + new Vector2(0f, 8f) - pos;
            if (toward.sqrMagnitude < 1f) return;
            m_vel = Vector2.Lerp(m_vel, toward.normalized * Speed, Mathf.Clamp01(Time.deltaTime * Turn));
            Vector2 next = pos + m_vel * Time.deltaTime;
            if (!ModUtil.Clear(pos, next)) { m_vel = Vector2.zero; return; }
            transform.position = new Vector3(next.x, next.y, transform.position.z);
        }
    }
}
