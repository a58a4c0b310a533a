using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    public class BrineFx : Registered<BrineFx>
    {
        /// <summary>
        /// True when a brine effect lies within reach of the point.
        /// </summary>
        public static bool HealsAt(Vector2 p)
        {
            return Nearest(p, 12f, null) != null;
        }
    }
}
