/*
 * Counts how long the monster has stood still; after one second outside an attack it plants,
 * taking the planted idle stance, a plant flourish, the regen indicator and basic attack 1. Any
 * speed above 2 units per second, or death, uproots it and restores the default stance and basic
 * attack 0. While planted, healing builds up at 0.3 per second and is paid out in lumps.
 */
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
    // standing still for a moment plants her: planted stance, regeneration and the second basic
    // attack; moving uproots her again.
    public class LilyPlanted : SylveneBehaviour {
        public const float Settle = 1.0f;
        public const float Regen = 0.3f;
        public static exSpriteAnimClip PlantedIdle, PlantClip;

        float m_still, m_healBank;
        bool m_planted;

        protected override void OnEnable() {
            base.OnEnable();
            m_still = 0;
            m_healBank = 0;
            // Uprooting on enable resets a pooled monster to the unplanted state.
            Uproot();
        }

        void Update() {
            if (!Alive) { if (m_planted) Uproot(); return; }
            if (Move != null && Move.GetVelocity().sqrMagnitude > 4f) {
                m_still = 0;
                if (m_planted) Uproot();
            } else if (!m_planted) {
                m_still += Time.deltaTime;
                if (m_still >= Settle && !InAttack) Plant();
            }
            if (!m_planted) return;
            m_healBank += Regen * Time.deltaTime;
            // The heal is paid in lumps of at least 0.15, about every half second at 0.3 per
            // second.
            if (m_healBank >= 0.15f) { Monster.Heal(m_healBank); m_healBank = 0; }
            // Reasserted every frame outside attacks, so basic attack 1 stays selected while
            // planted.
            if (!InAttack) NextBasic(1);
        }

        void Plant() {
            m_planted = true;
            SetStance(PlantedIdle, null);
            Flourish(PlantClip);
            ModInd.Regen(gameObject, true);
            NextBasic(1);
        }

        void Uproot() {
            m_planted = false;
            SetStance(null, null);
            ModInd.Regen(gameObject, false);
            NextBasic(0);
        }
    }
}
