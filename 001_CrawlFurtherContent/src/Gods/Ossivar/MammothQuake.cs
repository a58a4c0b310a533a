using System.Collections;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // Over Mammoth. Every footfall puts dust at its feet; a footfall
    // within fourteen of the hero hurts him a little, at most once a
    // second. The cross quake runs four arms out a segment at a time,
    // cracking the ground until a wall stops an arm, then spikes come up
    // along them in the same order.
    public class MammothQuake : OssBehaviour
    {
        public const float JoltRange = 14f;
        public const float JoltDamage = 0.3f;
        public const float Arm = Seg * 5;
        public const float Seg = 12f;
        public const float SpikeDelay = 0.4f;

        private float m_lastJolt;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_lastJolt = -9f;
        }

        public void OssFootfall()
        {
            if (!Alive) return;
            Vector2 foot = Me + new Vector2(Side * 7f, 0);
            if (OssivarFx.StepDust != null) SystemPool.Spawn(OssivarFx.StepDust, foot);
            if (Time.time - m_lastJolt < 1f || Hero == null) return;
            if ((HeroPos - foot).sqrMagnitude > JoltRange * JoltRange) return;
            m_lastJolt = Time.time;
            HurtHero(JoltDamage, JoltDamage, null);
        }

        public void OssCrossQuake()
        {
            if (Alive) StartCoroutine(Cross());
        }

        private IEnumerator Cross()
        {
            Vector2 me = Me;
            DamageSource src = Own;
            Vector2[] dirs = { Vector2.right, Vector2.left, Vector2.up, Vector2.down };
            const int Step = 5;
            int[] reach = new int[4]; // segments each arm reached
            for (int i = 0; i < Step; i++)
            {
                for (int a = 0; a < 4; a++)
                {
                    if (reach[a] < i) continue; // broken off earlier
                    Vector2 tile = me + dirs[a] * (Seg * (i + 0.5f) + 4);
                    if (ModUtil.Clear(me, tile))
                    {
                        reach[a] = i + 1;
                        if (OssivarFx.Crack != null)
                            FxFactory.SpawnOwned(OssivarFx.Crack, tile, src,
                                    Mathf.Atan2(dirs[a].y, dirs[a].x) * Mathf.Rad2Deg);
                    }
                }
                yield return new WaitForSeconds(0.03f);
            }
            yield return new WaitForSeconds(SpikeDelay - 0.03f * Step);
            for (int i = 0; i < Step; i++)
            {
                for (int a = 0; a < 4; a++)
                {
                    if (i >= reach[a] || OssivarFx.CrossSpike == null) continue;
                    FxFactory.SpawnOwned(OssivarFx.CrossSpike,
                            me + dirs[a] * (Seg * (i + 0.5f) + 4), src, 0f);
                }
                yield return new WaitForSeconds(0.04f);
            }
        }
    }
}
