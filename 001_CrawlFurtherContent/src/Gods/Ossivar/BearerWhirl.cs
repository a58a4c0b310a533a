/*
 * Runs a spinning attack between the OssWhirlOn and OssWhirlEnd animation calls. Each frame the
 * body slides toward the hero and turns to him, and at 0.5, 1.0 and 1.5 seconds it spawns a hit
 * box whose size grows with elapsed time. LetGo ends the spin early and plays the fling clip,
 * whose OssFlingHit call spawns the blow ahead of the body. OssWhirlEnd plays the dizzy hold only
 * when no fling happened. The whirl also stops quietly if the monster dies or leaves its attack.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // Over Bearer. The whirl walks at the hero and hits up to three
    // times, every half second, the ring growing as it goes. A player
    // lets go with back, a bot when the hero is ahead at fling range;
    // ending without a fling leaves it dizzy.
    public class BearerWhirl : OssBehaviour
    {
        public const float WhirlTime = 2f;
        public const float R0 = 14f;
        public const float R1 = 34f;
        public const float HitEvery = 0.5f;
        public const float Walk = 26f;
        public const float Dizzy = 0.8f;
        public const float Fling = 60f;

        public static exSpriteAnimClip FlingClip;
        public static exSpriteAnimClip DizzyClip;

        private bool m_whirling;
        private bool m_flung;
        private float m_t;
        private float m_nextHit;
        private int m_hits;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_whirling = false;
        }

        public void OssWhirlOn()
        {
            m_whirling = true;
            m_flung = false;
            m_t = 0f;
            // The first hit comes after half a second; m_nextHit then steps by HitEvery, so the
            // three hits land at 0.5, 1.0 and 1.5.
            m_nextHit = HitEvery;
            m_hits = 0;
        }

        public void OssWhirlEnd()
        {
            if (!m_whirling) return;
            m_whirling = false;
            // Does nothing if Update already stopped the whirl, so an interrupted or flung whirl
            // is not followed by dizziness.
            if (!m_flung) Hold(DizzyClip, Dizzy);
        }

        private bool WantsToLetGo()
        {
            PlayerData pd = Body != null ? Body.GetPlayerData() : null;
            if (pd == null) return false;
            // A player-driven body lets go on the back input.
            if (!pd.IsBot && pd.GetInputDownBack()) return true;
            // A bot waits at least 0.6 seconds before it may let go.
            if (!pd.IsBot || m_t < HitEvery * 1.2f || Hero == null) return false;
            Vector2 d = HeroPos - Me;
            // The bot flings when the hero is between 36 and 72 away and the dot with its facing
            // exceeds 0.8, which is about 37 degrees either side.
            return d.magnitude > 36 && d.magnitude < Fling + 12
                    && Vector2.Dot(d.normalized, Face) > Dizzy;
        }

        private void Update()
        {
            if (!m_whirling) return;
            if (!Alive || !InAttack) { m_whirling = false; return; }
            m_t += Time.deltaTime;
            if (Hero != null)
            {
                Vector2 to = HeroPos - Me;
                // Stops closing in within 8 units so it does not push into the hero.
                if (to.sqrMagnitude > 8 * 8) Slide(to.normalized * Walk * Time.deltaTime);
                Monster.FaceHero();
            }
            if (m_hits < 3 && m_t >= m_nextHit && OssivarFx.WhirlHit != null)
            {
                m_hits++;
                m_nextHit += HitEvery;
                // The radius grows from 14 toward 34 over WhirlTime. At 0.5 s it is 19, giving a
                // box 48 by 34.6; at 1.5 s it is 29, giving 68 by 48.6.
                float rr = Mathf.Lerp(R0, R1, m_t / WhirlTime);
                GameObject w = FxFactory.SpawnOwned(OssivarFx.WhirlHit,
                        Me + new Vector2(0, 6), Own, 0f);
                if (w != null) Strike.HitBox(w, rr * 2 + 10, rr * 1.4f + 8, 0f);
            }
            // Letting go is not checked during the first 0.3 seconds.
            if (m_t > HitEvery * 0.6f && WantsToLetGo()) LetGo();
        }

        private void LetGo()
        {
            m_whirling = false;
            m_flung = true;
            Monster.FaceHero();
            Play(FlingClip);
        }

        public void OssFlingHit()
        {
            if (!Alive || OssivarFx.FlingHit == null) return;
            // The fling lands 60 to the facing side, pulled back by SafePoint, and is lifted 6
            // like the whirl hits.
            Vector2 p = ModUtil.SafePoint(Me, Me + new Vector2(Side * Fling, 0f), 4f)
                    + new Vector2(0, 6);
            FxFactory.SpawnOwned(OssivarFx.FlingHit, p, Own, 0f);
        }
    }
}
