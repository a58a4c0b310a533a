using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    /// <summary>
    /// A round and then a rest: between rounds it falls back to the nearest
    /// brine pool, or away from the hero if there is none, and heals. Each
    /// rest quickens it for the rounds that follow.
    /// </summary>
    public class ChampionRounds : BelBehaviour
    {
        public const float Round = 12f, Corner = 40f;
        public const float Rest = 2f, Heal = 1f, Faster = 0.2f;
        public const float Retreat = 1.2f;
        public const int MaxRounds = 2;
        public static exSpriteAnimClip RestClip;

        float m_clock;
        int m_rounds;
        bool m_resting;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_clock = 0f;
            m_rounds = 0;
            m_resting = false;
        }

        void Update()
        {
            if (!Alive || m_resting || m_rounds >= MaxRounds)
            {
                return;
            }
            m_clock += Time.deltaTime;
            // Resting between rounds must not race the attack that earned it.
            if (m_clock < Round || InAttack)
            {
                return;
            }
            m_clock = 0f;
            StartCoroutine(Recess());
        }

        System.Collections.IEnumerator Recess()
        {
            m_resting = true;
            if (BelMoraFx.RoundBell != null)
            {
                ModInd.Set(gameObject, BelMoraFx.RoundBell, true, 3.2f);
            }

            // The nearest pool if there is one in reach, else away from the hero.
            Vector2 corner;
            BelPool near;
            if (BelWater.Nearest(Me, Corner + 80f, out near))
            {
                corner = near.Pos;
            }
            else
            {
                corner = ModUtil.SafePoint(Me, Me - ToHero() * Corner, 6f);
            }

            float t = 0f;
            while (t < Retreat && Alive && (corner - Me).sqrMagnitude > 25f)
            {
                t += Time.deltaTime;
                Shift((corner - Me).normalized * Mathf.Min(90f * Time.deltaTime, (corner - Me).magnitude));
                yield return null;
            }
            if (!Alive)
            {
                yield break;
            }
            Monster.FaceHero();
            Hold(RestClip, Rest);

            float healed = 0f;
            t = 0f;
            while (t < Rest && Alive)
            {
                t += Time.deltaTime;
                float d = Mathf.Min(Heal * Time.deltaTime / Rest, Heal - healed);
                if (d > 0f && Hp != null)
                {
                    Hp.Heal(d);
                    healed += d;
                }
                yield return null;
            }

            if (Alive)
            {
                ModInd.Heal(gameObject);
            }
            m_rounds++;
            SpeedScale(1f + Faster * m_rounds);
            m_resting = false;
        }
    }
}
