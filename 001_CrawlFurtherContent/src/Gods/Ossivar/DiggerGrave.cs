/*
 * A spade hit opens a two-second window, and a second spade hit inside it applies the buried
 * status and closes the window, so a third hit starts a new pair. The unearth call drops two piles
 * from the digger's spot, each marked with a dig hole.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // Over Digger: a second spade hit within two seconds buries the
    // hero; unearthing throws two piles out around the digger, at
    // random angles about 140 degrees apart, twelve to thirty away.
    public class DiggerGrave : OssBehaviour
    {
        public const float Window = 2f;
        public const float DigMin = 12f;
        public const float DigMax = 30f;

        private float m_lastHit;

        protected override void OnEnable()
        {
            base.OnEnable();
            // -9 lies far enough back that the first hit cannot count as a second one.
            m_lastHit = -9f;
        }

        public override void OnHitHero(DamageInfo d)
        {
            if (!From(d, OssivarFx.DigSpade)) return;
            // A hit after the window simply restarts it.
            if (Time.time - m_lastHit <= Window)
            {
                m_lastHit = -9f;
                Player p = Hero != null ? Hero.GetComponent<Player>() : null;
                if (p != null && OssivarFx.Buried != null)
                    p.AddStatus(OssivarFx.Buried, Own, "ossburied");
                return;
            }
            m_lastHit = Time.time;
        }

        public void OssUnearth()
        {
            if (!Alive) return;
            float a = Random.Range(0f, 360f);
            for (int i = 0; i < 2; i++)
            {
                // Each angle is a random base plus 0 or 140, with a jitter in [-30, 30). For
                // example, base 100 with jitters 10 and -20 gives 110 and 220.
                Vector2 to = Me + Dir(a + i * 140f + Random.Range(-30f, DigMax))
                        * Random.Range(DigMin, DigMax);
                BonePileFx p = OssFloor.DropPile(Me, to, Own);
                if (p != null && OssivarFx.DigHole != null)
                    SystemPool.Spawn(OssivarFx.DigHole, p.Pos);
            }
        }
    }
}
