using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    /// <summary>
    /// Boxer of Bel-Mora: when the hero closes, it hops back.
    /// </summary>
    public class BoxerFootwork : BelBehaviour
    {
        public const float Back = 18f, Air = 0.16f;
        public static exSpriteAnimClip HopBackClip;

        /// <summary>Hop a few feet away from the hero.</summary>
        public void BelHopBack()
        {
            if (!Alive || !gameObject.activeInHierarchy)
            {
                return;
            }
            StopAllCoroutines();
            StartCoroutine(Hop(-ToHero()));
        }

        System.Collections.IEnumerator Hop(Vector2 dir)
        {
            Hold(HopBackClip, 0.32f);
            float t = 0f;
            while (t < Air && Alive)
            {
                t += Time.deltaTime;
                Shift(dir * Back * Time.deltaTime / Air);
                yield return null;
            }
        }
    }
}
