/*
 * Gives this creature a reflex cut that takes priority over its other attacks. Each frame, when it
 * is alive, off cooldown and not attacking, it first cuts one fast-moving hero shot near its chest
 * and despawns it. If there is no such shot, it cuts at the knight when the knight is within
 * Reach. Every cut goes through Cut, which sets the cooldown, turns the creature and plays
 * ReflexClip. A reach ring is attached while it lives and dropped when it dies or is disabled.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public class MantisReflex : ZhkBehaviour
    {
        public static exSpriteAnimClip ReflexClip;
        public const float Reach = 28f;
        public const float Cooldown = 1f;
        public const float ChestY = 10f;

        /// <summary>
        /// Time.time before which no cut may happen.
        /// </summary>
        private float m_ready;
        private GameObject m_ring;

        protected override void OnEnable()
        {
            base.OnEnable();
            // A beat before its first cut.
            m_ready = Time.time + 0.5f;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            ModAttach.Drop(m_ring, gameObject);
            m_ring = null;
        }

        private void Update()
        {
            if (!Alive)
            {
                // The ring is dropped every frame while dead; Drop is given m_ring even when it is
                // already null.
                ModAttach.Drop(m_ring, gameObject);
                m_ring = null;
                return;
            }

            if (m_ring == null && ZhekraFx.Reach != null)
            {
                m_ring = ModAttach.Spawn(ZhekraFx.Reach, gameObject, Vector2.zero, -0.05f, true);
            }

            // InAttack keeps a reflex cut from interrupting an attack already in progress.
            if (Time.time < m_ready || InAttack)
            {
                return;
            }

            Vector2 chest = Me + new Vector2(0f, ChestY);
            foreach (ZhkHeroShot shot in Registered<ZhkHeroShot>.All)
            {
                if (shot == null || !shot.isActiveAndEnabled)
                {
                    continue;
                }
                ParticleMotion flight = shot.GetComponent<ParticleMotion>();
                // Only shots moving faster than 20 units a second are cut (squared speed against
                // 400), and only when within 28 of a point 10 above the creature.
                if (flight == null || !flight.enabled || flight.GetVelocity().sqrMagnitude < 20f * 20f
                    || (shot.Pos - chest).sqrMagnitude > Reach * Reach)
                {
                    continue;
                }
                Cut(shot.Pos);
                if (ZhekraFx.Splash != null)
                {
                    SystemPool.Spawn(ZhekraFx.Splash, shot.Pos);
                }
                SystemPool.Despawn(shot.gameObject);
                // Returning here means one shot is cut per frame, and a cut shot stops the knight
                // from being cut in the same frame.
                return;
            }

            GameObject hero = ModUtil.Hero();
            // The knight is measured from the creature's position, not from the chest point used
            // for shots.
            if (hero == null || ((Vector2)hero.transform.position - Me).sqrMagnitude > Reach * Reach)
            {
                return;
            }
            Cut(hero.transform.position);
            if (ZhekraFx.ReflexCut != null)
            {
                FxFactory.SpawnOwned(ZhekraFx.ReflexCut,
                    (Vector2)hero.transform.position + new Vector2(0f, 6f), Own);
            }
        }

        private void Cut(Vector2 at)
        {
            m_ready = Time.time + Cooldown;
            Monster.Face(at);
            Flourish(ReflexClip);
        }
    }
}
