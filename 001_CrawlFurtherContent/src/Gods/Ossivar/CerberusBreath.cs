/*
 * Animation calls drive the breath. OssBreathOuter records the facing angle and opens slots 0 and
 * 2, OssBreathMiddle opens slot 1 only if the outer call started the breath, and OssBreathEnd
 * despawns everything. In between, Update moves each slot's hit box and art to the mouth every
 * frame and narrows their spread over Sweep seconds. The breath also ends on death, on leaving the
 * attack, or after Life seconds.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // Over Cerberus: a three-part gas cone at the mouth, hitbox and
    // art together, that narrows over the sweep. Animation events open
    // the outer parts, then the middle one, and end it.
    public class CerberusBreath : OssBehaviour
    {
        public const float Outer = 40f;
        public const float Sweep = 1.0f;
        public const float Life = 1.2f;

        /// <summary>
        /// Index 1 is the middle slot and 0 and 2 are the outer ones; each slot pairs a hit object
        /// with an art object.
        /// </summary>
        private readonly GameObject[] m_hit = new GameObject[3];
        private readonly GameObject[] m_art = new GameObject[3];
        private float m_t;
        private float m_base;
        private bool m_on;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_on = false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            End();
        }

        /// <summary>
        /// Moves with the body and flips with Side.
        /// </summary>
        private Vector2 Mouth { get { return Me + new Vector2(Side * 25f, 17f); } }

        private void Open(int i)
        {
            if (OssivarFx.GasConeHit != null)
                m_hit[i] = FxFactory.SpawnOwned(OssivarFx.GasConeHit, Mouth, Own, 0f);
            if (OssivarFx.GasConeArt != null)
                m_art[i] = SystemPool.Spawn(OssivarFx.GasConeArt, Mouth);
        }

        public void OssBreathOuter()
        {
            if (!Alive) return;
            m_on = true;
            m_t = 0f;
            // The cone's base angle is fixed here for the whole breath.
            m_base = AngleOf(Face);
            Open(0);
            Open(2);
            Place();
        }

        public void OssBreathMiddle()
        {
            if (!m_on) return;
            Open(1);
            Place();
        }

        public void OssBreathEnd()
        {
            End();
        }

        private void End()
        {
            m_on = false;
            for (int i = 0; i < 3; i++)
            {
                // Only still-active objects go back to the pool, and every slot is cleared so the
                // next breath starts empty.
                if (m_hit[i] != null && m_hit[i].activeInHierarchy) SystemPool.Despawn(m_hit[i]);
                if (m_art[i] != null && m_art[i].activeInHierarchy) SystemPool.Despawn(m_art[i]);
                m_hit[i] = null;
                m_art[i] = null;
            }
        }

        private void Place()
        {
            float frac = Mathf.Clamp01(m_t / Sweep);
            for (int i = 0; i < 3; i++)
            {
                // Slot i sits at (i - 1) times a spread that shrinks from 40 to 4. At the start
                // the slots are at -40, 0 and +40, halfway they are at ±22, and from one second on
                // at ±4. The middle slot stays on the base angle.
                float a = m_base + (i - 1) * Mathf.Lerp(Outer, 4f, frac);
                foreach (GameObject o in new[] { m_hit[i], m_art[i] })
                {
                    if (o == null) continue;
                    Vector2 p = Mouth;
                    o.transform.position = new Vector3(p.x, p.y, o.transform.position.z);
                    o.transform.rotation = Quaternion.Euler(0f, 0f, a);
                }
            }
        }

        private void Update()
        {
            if (!m_on) return;
            // Life (1.2) is longer than Sweep (1.0), so the cone holds at its narrowest for a
            // moment before ending.
            if (!Alive || !InAttack || m_t > Life) { End(); return; }
            m_t += Time.deltaTime;
            Place();
        }
    }
}
