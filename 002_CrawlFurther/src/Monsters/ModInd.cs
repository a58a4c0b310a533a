using UnityEngine;

namespace CrawlFurther.Monsters
{
    // Status indicators shown as overlays on a character: counted pips (charge,
    // plates) where exactly one def of the set stands for the count, and single
    // marks (regen, heal, haste, might) switched on and off.
    public static class ModInd
    {
        private static bool s_built;
        private static StatusOverlayDef[] s_charge;  // charge pips over the head
        private static StatusOverlayDef[] s_plates;  // plate pips over the head
        private static StatusOverlayDef s_regen;     // regen mark at the feet
        private static StatusOverlayDef s_heal;      // heal cast, played once at the feet
        private static StatusOverlayDef s_haste;     // haste mark at the feet
        private static StatusOverlayDef s_might;     // might mark over the head

        public static void Build()
        {
            if (s_built) return;
            s_built = true;
            s_charge = new[]
            {
                ModStatus.Indicator("ModIndCharge1", "FxCommonIndCharge", "One",   1f, OverlayAt.Head, false),
                ModStatus.Indicator("ModIndCharge2", "FxCommonIndCharge", "Two",   1f, OverlayAt.Head, false),
                ModStatus.Indicator("ModIndCharge3", "FxCommonIndCharge", "Three", 1f, OverlayAt.Head, false),
            };
            s_plates = new[]
            {
                ModStatus.Indicator("ModIndPlates1", "FxCommonIndPlates", "One",   1f, OverlayAt.Head, false),
                ModStatus.Indicator("ModIndPlates2", "FxCommonIndPlates", "Two",   1f, OverlayAt.Head, false),
                ModStatus.Indicator("ModIndPlates3", "FxCommonIndPlates", "Three", 1f, OverlayAt.Head, false),
            };
            s_might = ModStatus.Indicator("ModIndMight", "FxCommonIndMight", "Loop",  1f, OverlayAt.Head, false);
            s_regen = ModStatus.Indicator("ModIndRegen", "FxCommonIndRegen", "Loop",
                                          -2f, OverlayAt.Feet, false);
            s_heal = ModStatus.Indicator("ModIndHeal", "FxCommonIndHeal", "Play",
                                         -2f, OverlayAt.Feet, true);
            s_haste  = ModStatus.Indicator("ModIndHaste",  "FxCommonIndHaste",  "Loop",  -2f, OverlayAt.Feet, false);
        }

        // ------------------------------------------------------------------
        // The actor's overlay controller, added on demand when `add` is set and
        // the actor is active.
        private static StatusOverlays On(GameObject who, bool add)
        {
            if (who == null) return null;
            var c = who.GetComponent<StatusOverlays>();
            if (c == null && add && who.activeInHierarchy)
                c = who.AddComponent<StatusOverlays>();
            return c;
        }

        public static void Set(GameObject who, StatusOverlayDef d, bool on, float seconds = 0f)
        {
            Build();
            if (d == null) return;
            var sc = On(who, on);
            if (sc == null) return;
            if (on) sc.Show(d, seconds);
            else sc.Hide(d);
        }

        /// <summary>
        /// A counted pip: `defs[n-1]` is shown and every other def of the set
        /// that is showing is hidden; a count of zero hides them all.
        /// </summary>
        public static void Count(GameObject who, StatusOverlayDef[] defs, int n)
        {
            Build();
            if (defs == null) return;
            var sc = On(who, n > 0);
            if (sc == null) return;
            int want = Mathf.Min(n, defs.Length) - 1;   // -1: the whole set stays dark
            for (int i = 0; i < defs.Length; i++)
            {
                if (i == want || defs[i] == null) continue;
                if (sc.Showing(defs[i])) sc.Hide(defs[i]);
            }
            if (want >= 0 && defs[want] != null) sc.Show(defs[want]);
        }

        public static void Charge(GameObject who, int pips)
        {
            Build();
            Count(who, s_charge, pips);
        }

        public static void Plates(GameObject who, int plates)
        {
            Build();
            Count(who, s_plates, plates);
        }

        /// <summary>
        /// The regen mark.
        /// </summary>
        public static void Regen(GameObject who, bool on)
        {
            Build();
            Set(who, s_regen, on);
        }

        /// <summary>
        /// Plays the heal-cast indicator.
        /// </summary>
        public static void Heal(GameObject who)
        {
            Build();
            Set(who, s_heal, true);
        }

        /// <summary>The haste mark, optionally for a duration.</summary>
        public static void Haste(GameObject who, bool on, float seconds = 0f)
        {
            Build();
            Set(who, s_haste, on, seconds);
        }

        /// <summary>The might mark, optionally for a duration.</summary>
        public static void Might(GameObject who, bool on, float seconds = 0f)
        {
            Build();
            Set(who, s_might, on, seconds);
        }
    }
}
