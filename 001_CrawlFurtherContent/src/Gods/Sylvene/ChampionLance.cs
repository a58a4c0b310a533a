/*
 * Tracks a growth stage from 0 to 3 for a lance-wielding monster and swaps its stance, basic
 * attack and special clip to match. Hits on the hero from attacks named ModSylLance or ModSylLunge
 * raise the stage. Each hero hit on the monster lowers the stage and spawns a trim effect at the
 * new lance tip.
 */
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Sylvene {
    // the lance grows with every landed lance or lunge hit and shrinks when the hero lands one;
    // stance and lunge clips swap by stage.
    public class ChampionLance : SylveneBehaviour {
        public const int MaxGrown = 3;
        /// <summary>
        /// LanceLength gives 20 at stage 0 and 26, 32 and 38 at stages 1 to 3.
        /// </summary>
        public const float Base = 20.0f, Step = 6.0f;
        /// <summary>
        /// Indexed by stage; slot 0 is never read, because stage 0 passes null instead.
        /// </summary>
        public static readonly exSpriteAnimClip[] Idle = new exSpriteAnimClip[4],
                                                  Run = new exSpriteAnimClip[4],
                                                  Lunge = new exSpriteAnimClip[4];

        int m_grown;

        public static float LanceLength(int grown) { return Base + Step * grown; }

        protected override void OnEnable() {
            base.OnEnable();
            // A pooled respawn starts back at stage 0 with the default clips.
            m_grown = 0;
            Apply();
        }

        void Update() {
            if (!Alive || InAttack) return;
            NextBasic(m_grown);
            SetSpecialClip(m_grown == 0 ? null : Lunge[m_grown]);
        }

        protected override void OnHitHero(DamageInfo d) {
            string n = Dealt(d);
            if (n.StartsWith("ModSylLance") || n.StartsWith("ModSylLunge")) {
                if (m_grown < MaxGrown) { m_grown++; Apply(); }
            }
        }

        public override void OnHeroHit(DamageInfo d) {
            if (m_grown <= 0) return;
            m_grown--;
            if (SylveneFx.LanceTrim != null)
                SystemPool.Spawn(SylveneFx.LanceTrim, new Vector3(
                    Me.x + (10.0f + LanceLength(m_grown)) * Side, Me.y + 14.0f, 0));
            Apply();
        }

        void Apply() {
            SetStance(m_grown == 0 ? null : Idle[m_grown], m_grown == 0 ? null : Run[m_grown]);
        }
    }
}
