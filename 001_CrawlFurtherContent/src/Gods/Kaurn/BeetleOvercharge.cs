/*
 * Shows a charged look while the unit holds at least three pips. Each frame it compares the pip
 * count with the last applied state and swaps the stance and special clips to match.
 * KrnSpendSparks zeroes the pips, so the look reverts on the next free frame.
 */
namespace CrawlFurther.Content.Gods.Kaurn
{
    using UnityEngine;

    public class BeetleOvercharge : KaurnBehaviour
    {
        public static exSpriteAnimClip ChargedIdle;
        public static exSpriteAnimClip ChargedRun;
        public static exSpriteAnimClip RushBig;

        bool m_full;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_full = false;
            SetSpecialClip(null);
        }

        void Update()
        {
            bool full = Unit.pips >= 3;
            // No swap happens while an attack runs, and m_full is left unchanged, so the change
            // lands on the first frame after the attack.
            if (full == m_full || InAttack) { return; }
            m_full = full;
            SetStance(full ? ChargedIdle : null, full ? ChargedRun : null);
            SetSpecialClip(full ? RushBig : null);
        }

        public void KrnSpendSparks() { Unit.pips = 0; }
    }
}
