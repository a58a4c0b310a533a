using System;
using System.Collections.Generic;
using CrawlFurther.Gods;

namespace CrawlFurther.Ghosts
{
    /// A ghost form that can be registered with GhostForms.
    public class GhostFormDef
    {
        public string id;
        public string name;
        public string summary;
        public string flavour;
        public string portraitArt;
        public string bodyArt;
        public SlotTier tier;
    }

    /// The registered ghost forms, kept in order bronze, silver, the rest,
    /// gold. The first form is the default one.
    public static class GhostForms
    {
        public static Func<PlayerData, GhostFormDef> FormOf;

        public static readonly List<GhostFormDef> All = new List<GhostFormDef>();

        public static void Register(GhostFormDef def)
        {
            if (def == null || All.Contains(def)) return;
            if (def.tier == SlotTier.Bronze)
            {
                // After any earlier bronze, ahead of everything else.
                int at = All.FindIndex(d => d.tier != SlotTier.Bronze);
                All.Insert(at < 0 ? All.Count : at, def);
            }
            else if (def.tier == SlotTier.Silver)
            {
                // Ahead of the first gold form.
                int at = All.FindIndex(d => d.tier == SlotTier.Gold);
                All.Insert(at < 0 ? All.Count : at, def);
            }
            else All.Add(def);
        }

        public static bool IsDefault(GhostFormDef def)
        {
            return def != null && All.Count > 0 && def == All[0];
        }

        public static GhostFormDef Find(string id)
        {
            return All.Find(d => d.id == id);
        }
    }
}
