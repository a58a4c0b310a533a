using System.Collections;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    /// <summary>
    /// Flashes the ice slabs near the oracle in turn, striking the hero at most once. With fewer
    /// than two slabs nearby it first lays three of its own toward the hero.
    /// </summary>
    public class OracleSunburst : YsveldBehaviour
    {
        public const float Reach = 80f;

        public const float Flare = 0.6f;
        public const float Gap = 0.15f;
        public const float Damage = 1f;
        public const float SeedLife = 4f;

        public void YsvSunburst()
        {
            if (!Alive) return;
            StopAllCoroutines();
            StartCoroutine(Burst());
        }

        IEnumerator Burst()
        {
            System.Collections.Generic.List<Vector2> slabs = YsvFloor.Near(Me, Reach);
            if (slabs.Count < 2)
            {
                Vector2 to = HeroPos - Me;
                Vector2 dir = to.sqrMagnitude > 1f ? to.normalized : Face;
                for (int i = 0; i < 3; i++)
                    YsvFloor.Lay(CrawlFurther.Util.ModUtil.SafePoint(Me, Me + dir * (24f + i * 14f), 4f), -1, SeedLife, 0);
                slabs = YsvFloor.Near(Me, Reach);
            }

            yield return new WaitForSeconds(Flare);
            bool struck = false;
            foreach (Vector2 at in slabs)
            {
                if (!Alive) break;
                YsvUtil.Floor(YsveldFx.SlabFlash, at);
                GameObject hero = YsvUtil.LiveHero();
                if (hero != null && !struck)
                {
                    Vector2 rel = (Vector2)hero.transform.position - at;
                    if (rel.x * rel.x / (11f * 11f) + rel.y * rel.y / (6f * 6f) <= 1f)
                    {
                        struck = true;                                  // One strike, not one per slab.
                        YsvUtil.Hurt(hero, Damage, rel, Own, 0f);
                        YsvUtil.Rime(hero, Own, 1, true);
                    }
                }
                yield return new WaitForSeconds(Gap);
            }
        }
    }
}
