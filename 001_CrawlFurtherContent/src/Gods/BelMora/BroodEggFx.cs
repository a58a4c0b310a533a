using System.Collections.Generic;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    /// <summary>
    /// One egg of the brood clutch. It lies there, pulses faster as the fuse or
    /// the next tide draws near, and lets fly with a ring of spines. Strike it
    /// and it pops without them.
    /// </summary>
    public class BroodEggFx : MonoBehaviour
    {
        public const float Fuse = 10f, Again = 0.35f;
        public const float Land = 0.4f;
        public const int Spines = 6;
        public static exSpriteAnimClip SlowClip, FastClip;

        float m_age;
        float m_again;
        bool m_done;
        int m_pulse;
        exSpriteAnimation m_anim;

        public void Arm()
        {
            m_age = 0f;
            m_again = -1f;
            m_done = false;
            m_pulse = 0;
            m_anim = GetComponent<exSpriteAnimation>();
        }

        void OnEnable()
        {
            Arm();
            BelTide.TideIn += OnTide;
        }

        void OnDisable()
        {
            BelTide.TideIn -= OnTide;
        }

        void OnTide(List<BelTidePool> made)
        {
            // Too new to be in the water yet, however close it lands.
            if (m_done || m_age < Land)
            {
                return;
            }
            Vector2 at = transform.position;
            bool wet = false;
            foreach (BelTidePool p in made)
            {
                if (p != null && p.Inside(at))
                {
                    wet = true;
                }
            }
            Burst();
            // In the water it does not stop: it bursts again a moment later.
            // A dry egg goes out with the first burst instead.
            if (wet)
            {
                m_again = Again;
                return;
            }
            Finish(null);
        }

        void Update()
        {
            m_age += Time.deltaTime;
            if (m_again > 0f)
            {
                m_again -= Time.deltaTime;
                if (m_again <= 0f)
                {
                    Burst();
                    Finish(null);
                }
                return;
            }
            if (m_done || m_age < Land)
            {
                return;
            }
            if (HeroStrikes.Near(transform.position, 7f))
            {
                Finish(BelMoraFx.EggPop);
                return;
            }
            // Pulse faster as the next tide or the end of the fuse draws near.
            float left = Mathf.Min(BelTide.SecondsToNext, Fuse - m_age);
            Pulse(left < 2.5f ? 2 : left < 6f ? 1 : 0);
            if (m_age >= Fuse)
            {
                Burst();
                Finish(null);
            }
        }

        void Pulse(int n)
        {
            if (n == m_pulse || m_anim == null)
            {
                return;
            }
            m_pulse = n;
            exSpriteAnimClip c = n == 2 ? FastClip : SlowClip;
            if (c == null)
            {
                return;
            }
            if (m_anim.GetAnimation(c.name) == null)
            {
                m_anim.AddAnimation(c);
            }
            m_anim.Play(c.name);
        }

        void Burst()
        {
            m_done = true;
            if (BelMoraFx.EggSpine == null)
            {
                return;
            }
            DamageSource src = FxFactory.SourceOf(gameObject);
            Vector2 at = (Vector2)transform.position + new Vector2(0f, 3f);
            float start = Random.Range(0f, 360f / Spines);
            for (int i = 0; i < Spines; i++)
            {
                FxFactory.SpawnOwned(BelMoraFx.EggSpine, at, src, start + i * 360f / Spines);
            }
            if (BelMoraFx.EggPop != null)
            {
                SystemPool.Spawn(BelMoraFx.EggPop, transform.position);
            }
        }

        void Finish(GameObject fx)
        {
            m_done = true;
            m_again = -1f;
            if (fx != null)
            {
                SystemPool.Spawn(fx, transform.position);
            }
            if (gameObject.activeInHierarchy)
            {
                SystemPool.Despawn(gameObject);
            }
        }
    }
}
