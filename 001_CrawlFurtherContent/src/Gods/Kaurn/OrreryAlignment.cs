using System.Collections;
using System.Collections.Generic;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// Orrery of the Deep. Its planets come out from under it, fan around, and swing over to
    /// align with the shot; then the shot fires as a pulse. The beam holds its arc from the
    /// moment the planets lock, so sidestepping the beam is what you do.
    /// </summary>
    public class OrreryAlignment : KaurnBehaviour
    {
        public const float Align = 0.8f;
        public const float Turn = 40f;    // deg/s the orrery swings
        public const float Length = 160f;
        public const float Damage = 1.5f;
        public const float Width = 7f;
        public const float BeamTime = 0.25f;

        private static readonly float[] PlanetAt = { 34f, 62f, 90f };

        private readonly List<GameObject> m_line = new List<GameObject>();
        private readonly GameObject[] m_planets = new GameObject[3];

        protected override void OnDisable()
        {
            base.OnDisable();
            Clear();
        }

        private void Clear()
        {
            KaurnFx.Clear(m_line, 0);
            for (int i = 0; i < 3; i++)
            {
                if (m_planets[i] != null && m_planets[i].activeInHierarchy) SystemPool.Despawn(m_planets[i]);
                m_planets[i] = null;
            }
        }

        public void KrnAlign()
        {
            StopAllCoroutines();
            Clear();
            StartCoroutine(Run());
        }

        private IEnumerator Run()
        {
            float ang = KaurnFx.Angle(Me, HeroPos);
            for (int i = 0; i < 3; i++)
                if (KaurnFx.Planets[i] != null)
                    m_planets[i] = SystemPool.Spawn(KaurnFx.Planets[i], (Vector3)(Me + new Vector2(0f, 23f)));

            float t = 0f;
            Vector2 a = Me, b = Me;
            while (t < Align && Alive)
            {
                t += Time.deltaTime;
                ang = Mathf.MoveTowardsAngle(ang, KaurnFx.Angle(Me, HeroPos), Turn * Time.deltaTime);
                Vector2 d = new Vector2(Mathf.Cos(ang * Mathf.Deg2Rad), Mathf.Sin(ang * Mathf.Deg2Rad));
                a = Me + d * 6f;
                b = ModUtil.SafePoint(a, Me + d * Length, 2f);
                KaurnFx.Chain(m_line, KaurnFx.PlanetDots, a, b, 16);

                float prog = Mathf.Clamp01(t / Align);
                for (int i = 0; i < 3; i++)
                {
                    if (m_planets[i] == null) continue;
                    Vector2 at = Me + d * PlanetAt[i];
                    // Out of its racks and onto the shot: set out, then line up.
                    Vector2 mid = Vector2.Lerp(Me + new Vector2((i - 1) * 10f, 23f), at, prog * prog);
                    m_planets[i].transform.position = new Vector3(mid.x, mid.y, m_planets[i].transform.position.z);
                }
                yield return null;
            }
            if (!Alive) { Clear(); yield break; }

            // Locked: swap the sweep line for the shot and stop moving.
            KaurnFx.Chain(m_line, KaurnFx.PlanetBeam, a, b, 16);
            var hero = ModUtil.Hero();
            bool hit = false;
            t = 0f;
            while (t < BeamTime)
            {
                t += Time.deltaTime;
                float s;
                if (!hit && hero != null && KaurnFx.SegDist(hero.transform.position, a, b, out s) < Width)
                {
                    hit = true;
                    Health h = hero.GetComponent<Health>();
                    Vector2 push = b - a;
                    if (h != null && h.IsAlive())
                        h.Damage(new DamageInfo(Damage, Align, 0f, push.normalized, Own), false);
                    if (KaurnFx.HitFx != null)
                        SystemPool.Spawn(KaurnFx.HitFx, (Vector3)KaurnFx.HeroChest(hero));
                }
                yield return null;
            }
            Clear();
        }
    }
}
