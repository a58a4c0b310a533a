/*
 * Builds the tier 2 zones, strikes and projectiles. Any template that leaves another object behind
 * is built after that object. AcidPool and AcidPoolWide come before the globs that drop them, and
 * the roll balls and HurlLand reuse Resin from BuildCommon, which therefore has to run first.
 * Prints attaches ZhkPrintFx through an FxFactory.OnSpawn callback keyed by its template.
 */
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Art;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public static partial class ZhekraFx
    {
        // ---- tier 2 attacks ------------------------------------------

        public static GameObject AcidPool, AcidPoolWide, AcidGlob, AcidGlobWide,
            SacBurst, Scythe, GuardStrike, HornetStinger, MarkDart, Prints, Stab,
            FeedStab, GlueSpeck, SealFx, Plate, Butt, HurlLand;
        public static GameObject[] RollBall = new GameObject[4];

        static void BuildTier2()
        {
            // ---- zones ---------------------------------------------------

            AcidPool = Pool("ModZhkAcidPool", "FxZhkAcidPool", 13, 6, 22f, 10f);
            AcidPoolWide = Pool("ModZhkAcidPoolWide", "FxZhkAcidPoolWide", 24, 9, 44f, 16f);
            AcidGlob = Lob("ModZhkAcidGlob", "FxZhkAcidGlob", 14, 22, 150f, 0.85f, 1f,
                AcidPool);
            // This uses the same sheet, speed, life and damage as AcidGlob; only the pool it
            // leaves on expiry or contact differs.
            AcidGlobWide = Lob("ModZhkAcidGlobWide", "FxZhkAcidGlob", 14, 22, 150f, 0.85f, 1f,
                AcidPoolWide);

            SacBurst = FxKit.TimedHit("ModZhkSacBurst", "skydropExplode", "FxZhkSacBurst",
                "Play", 0, 3, 0.3f, 0.5f, Acid, 1f, 0f, 1f, null, false);
            Strike.Ground(SacBurst, "FxZhkSacBurst", 22, 17, 40f, 24f);

            // ---- melee strikes ---------------------------------------
            const float rock = 0.15f;
            Scythe = Body("ModZhkScythe", 0.9f, 0f, 0.7f, rock, 20f, 18f);
            GuardStrike = Body("ModZhkGuardStrike", 1.2f, 0f, 0.8f, rock, 26f, 22f, Root);

            HornetStinger = Dart("ModZhkHornetStinger", "FxZhkHornetStinger", "Fly",
                13, 3, 240f, 0.6f, 0.8f, 0.25f, Acid, 0.35f);
            MarkDart = Dart("ModZhkMarkDart", "FxZhkMarkDart", "Fly",
                14, 3, 210f, 0.8f, 0.4f, 0.2f, Mark);

            Prints = Vis("ModZhkPrints", "FxZhkPrints", "Life", 4, 3);
            if (Prints != null)
                FxFactory.OnSpawn[Prints] = i => { if (i.GetComponent<ZhkPrintFx>() == null) i.AddComponent<ZhkPrintFx>(); };

            Stab = Melee("ModZhkStab", 0.9f, 0.5f, 12f, 10f);
            FeedStab = Body("ModZhkFeedStab", 0.5f, 0f, 0.1f, 0.12f, 14f, 14f, aimed: false);

            GlueSpeck = Dart("ModZhkGlueSpeck", "FxZhkGlueJet", "Fly",
                9, 3, 240f, 0.35f, 0.5f, 0.2f, Root, 0.3f);

            SealFx = Vis("ModZhkSealFx", "FxZhkSeal", "Play", 10, 14);

            // Roll balls: one sheet with a row per size; each leaves resin
            // behind when it expires or hits.
            for (int i = 1; i <= 3; i++)
            {
                var ball = Dart("ModZhkRollBall" + i, "FxZhkRollBall", "Fly" + i,
                    13, 12, 160f, 1.4f, 0.6f + 0.2f * i, 0.6f + 0.2f * i,
                    i == 3 ? Root : null, 1f, false);
                // The SetEffect and SetContacts calls, which both name Resin, are skipped when
                // Dart returns null, but the null is still stored in RollBall.
                if (ball != null)
                {
                    FxFactory.SetEffect(ball, false, 1.4f, 0f, 0f, Resin, null, null, null, false);
                    FxFactory.SetContacts(ball, true, Resin);
                }
                RollBall[i] = ball;
            }

            // HurlLand applies Root and passes Resin as the object it leaves behind.
            HurlLand = Drop("ModZhkHurlLand", "FxZhkHurl", 12, 43, 1.2f, Root, Resin);

            Butt = Melee("ModZhkButt", 0.5f, 0.8f, 12f, 10f);
        }
    }
}
