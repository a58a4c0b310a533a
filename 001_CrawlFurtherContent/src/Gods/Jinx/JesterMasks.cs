using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
    /// <summary>
    /// Comedy and Tragedy: two sprite masks, sprite-only (the player's hitbox
    /// does not follow). Comedy (default) moves faster; Tragedy takes less and
    /// uses the other basic attack. TURN: swap with a theatrical flip.
    /// </summary>
    public class JesterMasks : JinxBehaviour
    {
        public const float ComedySpeed = 1.15f;
        public const float TragedyDamage = 0.75f;

        public static exSpriteAnimClip SadIdle;   // Tragedy idle, huller body, sadder eyes
        public static exSpriteAnimClip SadRun;    // ditto, weary bounce
        public static exSpriteAnimClip FlipBack;  // the performance of the turn

        private bool m_tragedy;

        protected override void OnEnable()
        {
            base.OnEnable();
            Wear(false); // every life wears the smile
        }

        private void Wear(bool tragedy)
        {
            m_tragedy = tragedy;
            SetStance(tragedy ? SadIdle : null, tragedy ? SadRun : null);
            NextBasic(tragedy ? 1 : 0);
            SetSpecialClip(tragedy ? FlipBack : null);
            SpeedScale(tragedy ? 1f : ComedySpeed);
        }

        // This is the turn.
        public void ModJinxTurnMask()
        {
            if (!Alive) return;
            Wear(!m_tragedy);
            if (JinxFx.TaDa != null)
                FxFactory.SpawnOwned(JinxFx.TaDa, Me, Own, 0f);
        }

        public override float HeroHitScale(DamageInfo d)
        {
            return m_tragedy ? TragedyDamage : 1f;
        }
    }
}
