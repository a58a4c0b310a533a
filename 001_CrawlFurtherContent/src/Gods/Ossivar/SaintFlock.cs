using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    /// <summary>A stock of crows, shown in the stance and spent one by one; a spent crow grows back.</summary>
    public class SaintFlock : OssBehaviour
    {
        public const int MaxCrows = 4;
        public const float Regrow = 2f;
        public const float Wall = 40f;

        public static exSpriteAnimClip[] Idles;
        public static exSpriteAnimClip[] Runs;

        private int m_crows;
        private float m_regrow;

        public int Crows
        {
            get { return m_crows; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(MaxCrows);
            m_regrow = 0f;
        }

        private void Set(int n)
        {
            m_crows = Mathf.Clamp(n, 0, MaxCrows);

            if (Idles != null && Runs != null) SetStance(Idles[m_crows], Runs[m_crows]);
        }

        /// <summary>A crow roosts again, with a caw.</summary>
        public void AddCrow()
        {
            Set(m_crows + 1);

            if (OssivarFx.Caw != null) SystemPool.Spawn(OssivarFx.Caw, Me);
        }

        private void Update()
        {
            if (!Alive || m_crows >= MaxCrows) { m_regrow = 0f; return; }

            m_regrow += Time.deltaTime;

            if (m_regrow >= Regrow) { m_regrow = 0f; Set(m_crows + 1); }
        }

        private Vector2 Hand
        {
            get { return Me + new Vector2(Side * 16f, 2f); }
        }

        /// <summary>Send one crow at the hero, the roost down a crow.</summary>
        public void OssSendCrow()
        {
            if (!Alive) return;

            if (m_crows <= 0) { AddCrow(); return; } // none to send: one roosts instead

            Set(m_crows - 1);

            if (OssivarFx.CrowShot != null)
                FxFactory.SpawnOwned(OssivarFx.CrowShot, Hand, Own, AngleOf(HeroPos - Hand));
        }

        /// <summary>Special trigger: the murder wall across the wielder's front, one crow per roost.</summary>
        public void OssMurder()
        {
            if (!Alive || OssivarFx.CrowWall == null) return;

            int n = m_crows;
            Set(0);

            Vector2 f = Face;
            Vector2 perp = new Vector2(-f.y, f.x);

            // The wall is centred just ahead and spreads both ways across the facing
            Vector2 mid = Me + f * 10f + new Vector2(0f, 2f);
            float a = AngleOf(f);
            DamageSource src = Own;

            for (int i = 0; i < n; i++)
            {
                float t = n == 1 ? 0f : i / (float) (n - 1) - 0.5f; // -.5 … +.5 across the wall
                Vector2 spot = ModUtil.SafePoint(Me, mid + perp * t * Wall, 3f);

                FxFactory.SpawnOwned(OssivarFx.CrowWall, spot, src, a);
            }
        }
    }
}
