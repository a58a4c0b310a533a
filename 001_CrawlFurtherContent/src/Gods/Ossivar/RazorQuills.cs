/*
 * Grows quills on a walker and fires them. Update adds a quill for each full second of running and
 * sheds one for each full second idle. Set clamps the count to 0–5 and swaps the stance clips.
 * OssQuillFire spends the whole count in a fan.
 */
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    /// <summary>Quill growth shows in the walk and the quills fire in the throw; there's no fire without growth.</summary>
    public class RazorQuills : OssBehaviour
    {
        public const int Max = 5;
        public const float Spread = 12f;

        public static exSpriteAnimClip[] Idles;
        public static exSpriteAnimClip[] Runs;

        private int m_quills;
        private float m_run, m_still;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_quills = 0;
            m_run = 0f;
            m_still = 0f;
        }

        private void Set(int q)
        {
            m_quills = Mathf.Clamp(q, 0, Max);

            // Idles and Runs are indexed by quill count, so each needs Max + 1 entries.
            if (Idles != null && Runs != null) SetStance(Idles[m_quills], Runs[m_quills]);
        }

        private void Update()
        {
            if (!Alive || Body == null) return;

            Player.ePlayerState st = Body.GetState();

            if (st == Player.ePlayerState.Running)
            {
                m_still = 0f;
                m_run += Time.deltaTime;

                // Running resets only the idle timer and idling only the run timer; other states
                // leave both as they are.
                if (m_run >= 1f) { m_run = 0f; if (m_quills < Max) Set(m_quills + 1); }
            }
            else if (st == Player.ePlayerState.Idle)
            {
                m_run = 0f;
                m_still += Time.deltaTime;

                if (m_still >= 1f) { m_still = 0f; if (m_quills > 0) Set(m_quills - 1); }
            }
        }

        /// <summary>Action trigger: loose every quill that's grown, then go down to none.</summary>
        public void OssQuillFire()
        {
            if (!Alive || OssivarFx.Quill == null) { Set(0); return; }

            int n = m_quills;

            // The fan is centred on the facing: three quills at Spread 12 fly at face − 12, face
            // and face + 12. With none, nothing spawns.
            float a = AngleOf(Face) - Spread * (n - 1) * 0.5f;
            Vector2 fan = Me + Face * 6f;
            DamageSource src = Own;

            for (int i = 0; i < n; i++)
                FxFactory.SpawnOwned(OssivarFx.Quill, fan, src, a + Spread * i);

            Set(0);
        }
    }
}
