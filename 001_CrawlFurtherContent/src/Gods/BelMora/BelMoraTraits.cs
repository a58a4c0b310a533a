using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    // Bel-Mora made flesh. She regenerates wherever the Brine says she heals.
    public class BelMoraTraits : MonsterTraits
    {
        public BelMoraTraits()
        {
            regenAt = BrineFx.HealsAt;
        }
    }
}
