/*
 * Builds the shared visuals and the first-tier attack templates into static fields of ZhekraFx,
 * using the shape helpers from the same partial class. It needs Build to have set Acid and Root
 * first, because those status references are passed into the templates at call time. Visuals come
 * first so that later templates can name them, for example Splash as AcidSpit's contact spawn.
 * Resin is built before ResinGlob, which leaves it behind, and BuildTier2 also reads Resin, so
 * this method has to run before it.
 */
using UnityEngine;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public static partial class ZhekraFx
    {
        // ---- tier 1 and common ---------------------------------------

        public static GameObject AcidSpit, GrubBite, LarvaBite, Stinger, DroneDive,
            DroneDiveLast, BeetleSnap, ResinGlob, Resin;
        public static GameObject Splash, ResinPop, Skid, Mend;

        static void BuildCommon()
        {
            Splash = Vis("ModZhkSplash", "FxZhkSplash", "Play", 15, 10);
            ResinPop = Vis("ModZhkResinPop", "FxZhkResinBurst", "Play", 16, 8);
            Skid = Vis("ModZhkSkid", "FxZhkSkid", "Play", 12, 7);

            Mend = Vis("ModZhkMend", "FxZhkMend", "Play", 8, 23);

            // Plate is declared in the tier 2 file but assigned here. Unlike the Vis visuals
            // above, it also gets a SetEffect call, and both follow-up calls are skipped when
            // FxKit.Visual returns null.
            Plate = FxKit.Visual("ModZhkPlate", "FxZhkPlate", "Play", true, 0f);
            if (Plate != null)
            {
                Strike.ArtAt(Plate, "FxZhkPlate", 16, 15);
                FxFactory.SetEffect(Plate, false, 0f, 0f, 0f, null, null, true, null, false);
            }

            // ---- tier 1 attacks ------------------------------------------

            AcidSpit = Dart("ModZhkAcidSpit", "FxZhkAcidSpit", "Fly",
                12, 4, 170f, 0.7f, 0.6f, 0.3f, Acid);
            if (AcidSpit != null)
                FxFactory.SetContacts(AcidSpit, true, Splash);

            GrubBite = Melee("ModZhkGrubBite", 0.8f, 0.5f, 12f, 12f, Acid, 0.35f);
            LarvaBite = Melee("ModZhkLarvaBite", 0.4f, 0.2f, 8f, 8f);

            Stinger = Dart("ModZhkStinger", "FxZhkStinger", "Fly",
                13, 3, 230f, 0.6f, 0.6f, 0.3f, Acid, 0.35f);

            DroneDive = Body("ModZhkDroneDive", 0.8f, 0f, 0.6f, 0.35f, 14f, 14f, Acid);
            // This differs from DroneDive only in its numbers: damage 1.6 instead of 0.8,
            // knockback 1 instead of 0.6, and a 16 by 16 box instead of 14 by 14.
            DroneDiveLast = Body("ModZhkDroneDiveLast", 1.6f, 0f, 1f, 0.35f, 16f, 16f, Acid);
            BeetleSnap = Melee("ModZhkBeetleSnap", 0.8f, 0.3f, 12f, 12f);

            Resin = Zone("ModZhkResin", "FxZhkResin", 13, 6, 22f, 10f, Root, resin: true);
            ResinGlob = Lob("ModZhkResinGlob", "FxZhkResinGlob", 9, 10, 150f, 0.75f, 0.5f, Resin);
            if (ResinGlob != null)
                FxFactory.SetDamage(ResinGlob, 0.5f, -1f, 0.2f, Root, 1f, -1f, true, null, true);
        }
    }
}
