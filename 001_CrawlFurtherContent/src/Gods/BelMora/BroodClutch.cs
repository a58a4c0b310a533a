/*
 * Lays three brood eggs at once: one on the hero's current position and two around it, each with
 * an optional ground marker and an owned egg effect.
 */
using System.Collections.Generic;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.BelMora
{
    /// <summary>
    /// Brood Mother of Bel-Mora: a cluster of eggs around where the hero is.
    /// </summary>
    public class BroodClutch : BelBehaviour
    {
        public const float Spread = 20f;

        public void BelClutch()
        {
            if (!Alive || BelMoraFx.BroodEgg == null)
            {
                return;
            }
            Vector2 at = HeroPos;
            DamageSource src = Own;
            List<Vector2> eggs = new List<Vector2> { at };
            float off = Random.Range(0f, 360f);
            for (int i = 0; i < 2; i++)
            {
                // The two outer eggs sit 140 degrees apart from a random start angle, 20 units out
                // with the vertical offset halved; for example, an angle of 90 gives an offset of
                // (0, 10).
                Vector2 d = (Vector2)(Quaternion.Euler(0f, 0f, off + i * 140f) * Vector2.right) * Spread;
                eggs.Add(ModUtil.SafePoint(at, at + new Vector2(d.x, d.y * 0.5f), 4f));
            }
            foreach (Vector2 e in eggs)
            {
                if (BelMoraFx.EggMark != null)
                {
                    SystemPool.Spawn(BelMoraFx.EggMark, e);
                }
                FxFactory.SpawnOwned(BelMoraFx.BroodEgg, e, src, 0f);
            }
        }
    }
}
