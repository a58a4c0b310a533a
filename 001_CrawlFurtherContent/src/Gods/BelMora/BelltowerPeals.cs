using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    /// <summary>
    /// Belltower of the Low Weirs: a peal that finds its way down the
    /// causeway, each beat landing toward the hero's feet and ringing any brine
    /// pool it meets. Ringing the same pool twice does nothing.
    /// </summary>
    public class BelltowerPeals : BelBehaviour
    {
        public const int Steps = 5;
        public const float First = 16f, Step = 14f, Beat = 0.12f;

        public void BelMarch()
        {
            if (!Alive || BelMoraFx.BelltowerRing == null || !gameObject.activeInHierarchy)
            {
                return;
            }
            Vector2 toward = HeroPos - Feet;
            if (toward.sqrMagnitude < 1f)
            {
                toward = Face;
            }
            StopAllCoroutines();
            StartCoroutine(March(Feet, toward.normalized, Own));
        }

        System.Collections.IEnumerator March(Vector2 me, Vector2 dir, DamageSource src)
        {
            Vector2 at = me + dir * First;
            List<Component> rung = new List<Component>();

            for (int i = 0; i < Steps; i++)
            {
                if (!ModUtil.Clear(me, at))
                {
                    yield break;
                }
                BelPool pool;
                if (BelWater.PoolAt(at, out pool) && !rung.Contains(pool.Source))
                {
                    rung.Add(pool.Source);
                    RingPool(pool, src);
                    at = pool.Exit(at, dir) + dir * 2f;
                }
                FxFactory.SpawnOwned(BelMoraFx.BelltowerRing, at, src, 0f);
                me = at;
                at += dir * Step;
                yield return new WaitForSeconds(Beat);
            }
        }

        /// <summary>One ring marks the pool and rattles the hero if he stands in it.</summary>
        static void RingPool(BelPool pool, DamageSource src)
        {
            if (BelMoraFx.PoolRing != null)
            {
                GameObject r = SystemPool.Spawn(BelMoraFx.PoolRing, pool.Pos);
                // The tide's pool is the full footprint; any other pool gets a
                // smaller ring.
                if (r != null && !pool.Tide)
                {
                    r.transform.localScale = new Vector3(0.45f, 0.5f, 1f);
                }
            }
            Player hero = BelWater.HeroPlayer();
            if (hero == null || !pool.Contains(hero.transform.position) || ModStatus.Daze == null)
            {
                return;
            }
            hero.AddStatus(ModStatus.Daze, src, "belpeal");
        }
    }
}
