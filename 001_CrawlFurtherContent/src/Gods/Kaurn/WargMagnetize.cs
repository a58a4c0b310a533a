using HarmonyLib;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// iron-wolf's Magnetize: starts the magnet field on the hero when it is within reach.
    /// </summary>
    public class WargMagnetize : KaurnBehaviour
    {
        public const float Reach = 120f;
        public const float Duration = 3f;

        public void KrnMagnetize()
        {
            GameObject hero = ModUtil.Hero();
            if (hero == null) return;
            if (((Vector2)hero.transform.position - Me).sqrMagnitude > Reach * Reach) return;
            KrnMagnet.Begin(Duration, Own);
        }
    }
}
