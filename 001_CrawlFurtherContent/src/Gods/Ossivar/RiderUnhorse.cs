/*
 * Drives the knight's two phases from its health each frame. At health 7 or less the stance
 * switches to the cracked clips. At 5 or less, once no attack is running, Unhorse swaps the clips,
 * drops three bone piles and shrinks the box hurtbox. OssJoustOn and OssJoustOff bracket the
 * special; during it, Update halts the move when the way ahead isn't clear.
 */
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    /// <summary>The Skeleton Knight, horsed then unhorsed: at low health the horse cracks, lower still it folds and the rider goes down.
    /// Afoot he fights with a smaller hurtbox and a thrust; his drive stops short of walls.</summary>
    public class RiderUnhorse : OssBehaviour
    {
        public const float CrackAt = 7f;
        public const float FallAt = 5f;

        public const float FootW = 12f;
        public const float FootH = 26f;

        public static exSpriteAnimClip CrackIdle, CrackRun;
        public static exSpriteAnimClip UnhorseClip;
        public static exSpriteAnimClip FootIdle, FootRun;
        public static exSpriteAnimClip FootThrust;
        public static exSpriteAnimClip FootDeath;

        private bool m_cracked;
        private bool m_foot;
        private bool m_jousting;

        private BoxCollider m_hurt;
        private Vector3 m_hurtSize;
        private Vector3 m_hurtCentre;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_cracked = false;
            m_foot = false;
            m_jousting = false;

            // The hurtbox and its first size and centre are captured once; any later enable
            // restores them, undoing the smaller on-foot box.
            if (m_hurt == null)
            {
                m_hurt = ModUtil.Hurtbox(gameObject) as BoxCollider;

                if (m_hurt != null)
                {
                    m_hurtSize = m_hurt.size;
                    m_hurtCentre = m_hurt.center;
                }
            }
            else
            {
                m_hurt.size = m_hurtSize;
                m_hurt.center = m_hurtCentre;
            }
        }

        private void Update()
        {
            if (!Alive || Hp == null) return;

            float hp = Hp.GetHealthCurrent();

            if (!m_cracked && !m_foot && hp <= CrackAt) { m_cracked = true; SetStance(CrackIdle, CrackRun); }

            // The unhorse waits until no attack is running; m_foot makes it happen only once.
            if (!m_foot && hp <= FallAt && !InAttack) Unhorse();

            if (m_jousting)
            {
                // The joust ends on its own once the attack is over, even without OssJoustOff.
                if (!InAttack) { m_jousting = false; return; }

                // Probes 20 units ahead; a blocked line stops the movement animation and ends the
                // drive.
                if (!ModUtil.Clear(Me, Me + Face * 20f) && Move != null) { Move.AnimMoveStop(); m_jousting = false; }
            }
        }

        private void Unhorse()
        {
            m_foot = true;
            Hold(UnhorseClip, 0.8f);

            float s = Side;

            // The fall scatters three bone piles around the rider
            foreach (float dx in new[] { -12f, -4f, 9f })
                OssFloor.DropPile(Me, Me + new Vector2(dx * s, -1f), Own);

            SetStance(FootIdle, FootRun);
            SetSpecialClip(FootThrust);
            SetDeathClip(FootDeath);
            NextBasic(1);

            // The foot box is 12 by 26 with its centre raised 13, half the height, so its bottom
            // edge sits at the local origin; depth is kept.
            if (m_hurt != null) { m_hurt.size = new Vector3(FootW, FootH, m_hurtSize.z); m_hurt.center = new Vector3(0f, 13f, m_hurtCentre.z); }
        }

        /// <summary>Special trigger: the drive on the horse.</summary>
        public void OssJoustOn()
        {
            m_jousting = true;
        }

        /// <summary>Special end.</summary>
        public void OssJoustOff()
        {
            m_jousting = false;
            Monster.FaceHero();
        }
    }
}
