/*
 * Summons rats for the priest: each unlocked bone pile within Range feeds one rat spawner, up to
 * MaxRats, and is consumed.
 */
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    /// <summary>Raise the Rats: nearby bone piles are consumed to summon rats; with no pile about, rats come anyway.</summary>
    public class PriestRaise : OssBehaviour
    {
        public const float Range = 80f;
        public const int MaxRats = 4;

        public void OssRaise()
        {
            if (!Alive || OssivarFx.RatSpawner == null) return;

            int raised = 0;

            foreach (BonePileFx pile in Registered<BonePileFx>.Snapshot())
            {
                // Locked piles are skipped; after four rats the loop runs on but spawns nothing
                // more.
                if (pile == null || pile.Locked || raised >= MaxRats) continue;
                if ((pile.Pos - Me).sqrMagnitude > Range * Range) continue;

                FxFactory.SpawnOwned(OssivarFx.RatSpawner, pile.Pos, Own, 0f);
                pile.Consume();
                raised++;
            }

            // The fallback rat goes 12 to the facing side and 4 down, passed through SafePoint.
            if (raised == 0)
                FxFactory.SpawnOwned(OssivarFx.RatSpawner,
                    ModUtil.SafePoint(Me, Me + new Vector2(Side * 12f, -4f), 6f), Own, 0f);
        }
    }
}
