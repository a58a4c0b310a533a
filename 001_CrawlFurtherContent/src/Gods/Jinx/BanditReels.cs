using System.Collections;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Jinx
{
    // Channel — Pull Lever: on the jackpot beat three reels land one after
    // another over Jinx, each paying as it lands — cherry heals a point,
    // seek pops confetti on the hero, stop drops a knife rain on the hero,
    // coin throws three coins at him. Three identical faces add a 10-coin
    // ring. A hero hit during the spin jams the machine instead.
    public class BanditReels : JinxBehaviour
    {
        public const float JamTime = 1.0f;
        public const float ReelGap = 0.15f;
        public const int   RingCoins = 10;

        public static exSpriteAnimClip JamClip;

        private bool m_spinning;
        private float m_spinSince;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_spinning = false;
        }

        public void ModJinxReelsSpin()
        {
            m_spinning = true;
            m_spinSince = Time.time;
        }

        public override void OnHeroHit(DamageInfo d)
        {
            // All three reels halt on stop; the handle is still down.
            if (!m_spinning || Time.time - m_spinSince > JamTime + 0.2f)
            {
                m_spinning = false;
                return;
            }
            m_spinning = false;

            Vector2 top = Me + new Vector2(0f, 30f);
            if (JinxFx.Reels != null && JinxFx.Reels[2] != null)
                for (int i = 0; i < 3; i++)
                    SystemPool.Spawn(JinxFx.Reels[2], top + new Vector2((i - 1) * 10f, 0f));
            DamageSource src = ModUtil.HeroSource();
            if (JinxFx.KnifeRain != null && src != null)
            {
                // the Stop-button jab, not a payout
                Vector2[] o = { new Vector2(-6f, 2f), new Vector2(6f, -1f), Vector2.zero };
                for (int i = 0; i < 3; i++)
                    FxFactory.SpawnOwned(JinxFx.KnifeRain, Me + o[i], src, 0f);
            }
            StartCoroutine(Jam());
        }

        private IEnumerator Jam()
        {
            yield return null;   // let the state enter its animation first
            Hold(JamClip, JamTime);
        }

        public void ModJinxJackpot()
        {
            if (!m_spinning) return;
            m_spinning = false;
            StartCoroutine(Pay());
        }

        private IEnumerator Pay()
        {
            int[] sym = new int[3];
            for (int i = 0; i < 3; i++) sym[i] = Random.Range(0, 4);

            Vector2 top = Me + new Vector2(0f, 30f);
            for (int i = 0; i < 3; i++)
            {
                if (!Alive) yield break;
                if (JinxFx.Reels != null && JinxFx.Reels[sym[i]] != null)
                    SystemPool.Spawn(JinxFx.Reels[sym[i]], top + new Vector2((i - 1) * 10f, 0f));
                PayOne(sym[i]);
                yield return new WaitForSeconds(ReelGap);
            }

            if (sym[0] == sym[1] && sym[1] == sym[2] && Alive && JinxFx.Coin != null)
            {
                if (JinxFx.Confetti != null) SystemPool.Spawn(JinxFx.Confetti, Me);
                float off = Random.Range(0f, 360f / RingCoins);
                for (int i = 0; i < RingCoins; i++)
                    FxFactory.SpawnOwned(JinxFx.Coin, Me + new Vector2(0f, 10f), Own, off + i * 360f / RingCoins);
            }
        }

        private void PayOne(int sym)
        {
            Vector2 hero = HeroPos;
            switch (sym)
            {
                case 0:   // cherry
                    if (Hp != null) { Hp.Heal(1f); ModInd.Heal(gameObject); }
                    break;
                case 1:   // seek
                    if (JinxFx.ConfettiPop != null) FxFactory.SpawnOwned(JinxFx.ConfettiPop, hero, Own, 0f);
                    break;
                case 2:   // stop
                    if (JinxFx.KnifeRain != null) FxFactory.SpawnOwned(JinxFx.KnifeRain, hero, Own, 0f);
                    break;
                default:  // coin
                    if (JinxFx.Coin != null)
                    {
                        Vector2 o = Me + new Vector2(13f * Side, 12f);
                        float a = AngleTo(o, hero + new Vector2(0f, 8f));
                        for (int i = -1; i <= 1; i++)
                            FxFactory.SpawnOwned(JinxFx.Coin, o, Own, a + i * 10f);
                    }
                    break;
            }
        }
    }
}
