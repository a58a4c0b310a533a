/*
 * Aims the first pair at the hero from a point 10 above the body; both the start angle and the
 * origin are fixed at the start. Each volley fires two thorns back to back, then turns 30 degrees
 * and waits 0.25 seconds. Six volleys therefore place twelve thorns, one at every 30-degree step
 * around the circle. Death ends the spiral early.
 */
using System.Collections;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    // Modifier over Wyrmwood: six volleys of two opposed thorns,
    // the spiral turning by thirty degrees each volley.
    public class WyrmSpiral : SylveneBehaviour
    {
        public const int Volleys = 6;
        public const float Spin = 1.5f;
        public const float Turn = 30f;

        public void ModSylSpiral()
        {
            if (Alive) StartCoroutine(Spiral());
        }

        private IEnumerator Spiral()
        {
            float angle = AngleTo(Me, HeroPos);
            Vector2 from = Me + new Vector2(0, 10);
            for (int i = 0; i < Volleys && Alive; i++)
            {
                if (SylveneFx.Thorn != null)
                {
                    FxFactory.SpawnOwned(SylveneFx.Thorn, from, Own, angle);
                    FxFactory.SpawnOwned(SylveneFx.Thorn, from, Own, angle + 180f);
                }
                angle += Turn;
                yield return new WaitForSeconds(Spin / Volleys);
            }
        }
    }
}
