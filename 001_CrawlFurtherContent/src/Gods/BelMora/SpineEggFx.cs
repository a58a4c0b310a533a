/*
 * A pooled egg. OnEnable resets it through Arm, and each frame after ArmDelay it checks whether
 * its position is in brine and switches animation when that changes. In brine it rolls toward the
 * hero, moving only when the path is clear. It bursts when a living hero comes within Range or
 * when its age reaches Fuse. A burst spawns EggBurst owned by the egg's source, marks the egg done
 * and returns it to the pool.
 */
using System;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    // The egg arms after a short delay. In brine it rolls toward the hero,
    // and it bursts when the hero is in range or when the fuse runs out.
    public class SpineEggFx : MonoBehaviour
    {
        public const float ArmDelay = 0.6f;
        /// <summary>
        /// Range is compared squared, so the hero must be closer than 18 units (a squared distance
        /// of 324).
        /// </summary>
        public const float Range    = 18f;
        /// <summary>
        /// The fuse counts from OnEnable and includes the arm delay, so an unprovoked egg bursts at
        /// 7 seconds.
        /// </summary>
        public const float Fuse     = 7f;
        public const float Drift    = 15f;
        public static exSpriteAnimClip DriftClip;
        public static exSpriteAnimClip IdleClip;

        private float m_age;
        private bool m_done;
        private bool m_drifting;
        private exSpriteAnimation m_anim;

        public void Arm()
        {
            m_age = 0f;
            m_done = false;
            m_drifting = false;
            m_anim = GetComponent<exSpriteAnimation>();
        }

        private void OnEnable() { Arm(); }

        private void Update()
        {
            if (m_done) { return; }
            m_age += Time.deltaTime;
            if (m_age < ArmDelay) { return; }

            GameObject hero = ModUtil.Hero();
            Vector2 at = transform.position;
            bool inSea = BelWater.InBrine(at);
            // Show runs only when the brine state changes, not every frame.
            if (inSea != m_drifting) { Show(inSea); }

            // The roll. Straight toward the hero, and only onto floor that
            // is clear.
            if (inSea && hero != null)
            {
                Vector2 delta = (Vector2)hero.transform.position - at;
                // The step is the smaller of Drift × frame time and the remaining distance, so the
                // egg never overshoots. At 0.02 s per frame it moves 0.3 units.
                Vector2 next = at + delta.normalized
                    * Mathf.Min(Drift * Time.deltaTime, delta.magnitude);
                if (ModUtil.Clear(at, next))
                {
                    transform.position = new Vector3(next.x, next.y, transform.position.z);
                }
            }

            bool found = false;
            if (hero != null)
            {
                Health h = hero.GetComponent<Health>();
                found = h != null && h.IsAlive()
                     && ((Vector2)hero.transform.position - at).sqrMagnitude
                        < Range * Range;
            }
            if (!found && m_age < Fuse) { return; }

            // The egg is marked done before despawning, so Update does nothing more until Arm runs
            // again.
            m_done = true;
            if (BelMoraFx.EggBurst != null)
            {
                FxFactory.SpawnOwned(BelMoraFx.EggBurst, (Vector2)transform.position,
                    FxFactory.SourceOf(gameObject), 0f);
            }
            SystemPool.Despawn(gameObject);
        }

        private void Show(bool drift)
        {
            m_drifting = drift;
            exSpriteAnimClip clip = drift ? DriftClip : IdleClip;
            if (m_anim == null || clip == null) { return; }
            // The clip is added to the animation by name the first time it is needed.
            if (m_anim.GetAnimation(clip.name) == null) { m_anim.AddAnimation(clip); }
            m_anim.Play(clip.name);
        }
    }
}
