using System.Collections.Generic;
using BepInEx.Logging;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    // Sits on every non-hero body: applies the ice speed factor on top of its base speed while
    // it stands on ice, keeps the living roster, and announces its death once.
    public class YsvMonster : MonoBehaviour
    {
        public const float IceSpeed = 1.25f; // +25% move speed while on ice

        private PlayerMovement m_move;
        private Health m_health;
        private bool m_on;
        private bool m_dead;

        public static readonly List<YsvMonster> Living = new List<YsvMonster>();
        private static readonly List<GameObject> s_bodies = new List<GameObject>();
        private static float s_bodiesAt = -1f;

        private float m_speed = 1f; // the non-ice speed factor

        public static event System.Action<GameObject, Vector2> Died;

        public bool Alive { get { return isActiveAndEnabled && (m_health == null || m_health.IsAlive()); } }
        public bool OnIce { get { return m_on; } }

        private void Awake()
        {
            m_move = GetComponent<PlayerMovement>();
            m_health = GetComponent<Health>();
        }

        private void OnEnable()
        {
            m_on = false;
            m_dead = false;
            m_speed = 1f;
            if (!Living.Contains(this)) Living.Add(this);
            YsvFloor.Ensure();
        }

        private void OnDestroy() { Living.Remove(this); }

        // set the non-ice part of this body's movement speed, keeping the ice factor layered on top of it
        public void SetBaseSpeed(float k) { m_speed = k; Apply(); }

        private void Apply()
        {
            if (m_move == null) return;
            float total = m_speed * (m_on ? IceSpeed : 1f);
            if (Mathf.Abs(total - 1f) < 0.001f) m_move.ResetSpeedMultiplier();
            else m_move.SetSpeedMultiplier(total);
        }

        // announce the death once; a throwing handler is logged, not rethrown
        private void NoteDeath()
        {
            if (m_dead) return;
            if (m_health == null || m_health.IsAlive()) return;
            m_dead = true;
            if (Died == null) return;
            try { Died(gameObject, (Vector2)transform.position); }
            catch (System.Exception e) { Plugin.Log.LogError("Ysveld death handler failed: " + e); }
        }

        private void Update()
        {
            if (m_move == null) return;
            bool alive = m_health == null || m_health.IsAlive();
            if (!alive) NoteDeath();
            bool on = alive && YsvFloor.Count > 0 && YsvFloor.Covers(transform.position);
            if (on == m_on) return;
            m_on = on;
            Apply();
            ModInd.Set(gameObject, YsveldFx.IndIce, on);
        }

        private void OnDisable()
        {
            NoteDeath();
            Living.Remove(this);
            if (m_move != null && (m_on || m_speed != 1f)) m_move.ResetSpeedMultiplier();
            if (m_on) ModInd.Set(gameObject, YsveldFx.IndIce, false);
            m_on = false;
            m_speed = 1f;
        }

        // Every living Player in the scene except the hero (and ghosts), cached for 0.1s.
        public static List<GameObject> AllBodies()
        {
            if (Time.time - s_bodiesAt < 0.1f) return s_bodies;
            s_bodiesAt = Time.time;
            s_bodies.Clear();
            GameObject h = ModUtil.Hero();
            foreach (Player p in FindObjectsOfType(typeof(Player)))
            {
                if (p == null || p.gameObject == h || ModUtil.IsGhost(p)) continue;
                Health health = p.GetComponent<Health>();
                if (health != null && health.IsAlive()) s_bodies.Add(p.gameObject);
            }
            return s_bodies;
        }
    }
}
