/*
 * Builds a wax coat after one continuous second in wax and keeps it until fire comes within 8
 * units or a fire hit lands. While the coat holds, HeroHitScale, applied by Patch_VhorrulHits,
 * halves shots and shows a glance; other hits do full damage.
 */
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>A second in the wax coats her: shots then glance for half damage; fire strips the coat.</summary>
    public class SowGreased : VhorrulBehaviour
    {
        public const float CoatTime = 1f;
        public const float Glance = 0.5f;    // damage scale of a shot through the coat
        public static exSpriteAnimClip IdleCoat, RunCoat;
        private float m_inWax;   // time submerged
        private bool m_coated;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_inWax = 0f;
            m_coated = false;
        }

        private void Update()
        {
            if (!Alive) return;
            if (m_coated)
            {
                if (FireNear(8f) != null) Coat(false);
                return;
            }
            // Leaving the wax for a single frame resets the count.
            m_inWax = InWax ? m_inWax + Time.deltaTime : 0f;
            if (m_inWax >= CoatTime) Coat(true);
        }

        private void Coat(bool on)
        {
            m_coated = on;
            m_inWax = 0f;
            SetStance(on ? IdleCoat : null, on ? RunCoat : null);
        }

        public override float HeroHitScale(DamageInfo d)
        {
            if (!m_coated) return 1f;
            // A fire hit removes the coat and still lands in full.
            if (IsFire(d)) { Coat(false); return 1f; }
            if (!IsShot(d)) return 1f;
            if (VhorrulFx.Glance != null) SystemPool.Spawn(VhorrulFx.Glance, (Vector2)transform.position + new Vector2(0f, 6f));
            // Example: a 2-damage shot through the coat is scaled to 1.
            return Glance;
        }
    }
}
