/*
 * Keeps one shared, ordered list of ghost form definitions. Register places each form by tier: all
 * Normal forms first, then Silver, then every other tier, and within a tier in the order they were
 * registered. IsDefault treats whatever sits at index zero after that ordering as the default, and
 * Find looks a form up by id.
 */
using System.Collections.Generic;
using HarmonyLib;
using CrawlFurther.Gods;
using CrawlFurther.Util;

namespace CrawlFurther.Ghosts
{
    // The ghosts' monster forms. A form is registered with GhostForms.Register; the first one
    // registered is the default.
    public class GhostFormDef
    {
        public string id;            // stored, keep it stable
        public string name;
        public string summary;        // one line under the name, empty for none
        public string flavour;
        public string portraitArt;
        public string bodyArt;
        public SlotTier tier;
    }

    public static class GhostForms
    {
        /// <summary>
        /// Register is the only path here that keeps the tier order; adding to the list directly
        /// skips it.
        /// </summary>
        public static readonly List<GhostFormDef> All = new List<GhostFormDef>();

        /// <summary>
        /// Starts null; nothing in this code assigns or calls it.
        /// </summary>
        public static System.Func<PlayerData, GhostFormDef> FormOf;

        public static void Register(GhostFormDef def)
        {
            // A null or an instance already in the list is ignored. GhostFormDef does not override
            // Equals, so a different instance with the same id is still added.
            if (def == null || All.Contains(def)) return;
            // Keep the tiers in order. Within a tier the new one's last.
            if (def.tier == SlotTier.Normal)
            {
                // Example: with [N1, S1, G1], a new Normal N2 finds the first non-Normal entry at
                // 1 and becomes [N1, N2, S1, G1]; with no non-Normal entry it goes on the end.
                int a = All.FindIndex(d => d.tier != SlotTier.Normal);   // all plain first
                All.Insert(a < 0 ? All.Count : a, def);
            }
            else if (def.tier == SlotTier.Silver)
            {
                int g = All.FindIndex(d => d.tier == SlotTier.Gold);     // plain and silver ahead of gold
                All.Insert(g < 0 ? All.Count : g, def);
            }
            else
                All.Add(def);
        }

        public static bool IsDefault(GhostFormDef def)
        {
            // Because a Normal form goes in front of all non-Normal ones, a Normal form registered
            // after a Silver one takes index 0 and becomes the default.
            return def != null && All.Count > 0 && def == All[0];
        }

        public static GhostFormDef Find(string id)
        {
            // Returns the first form in list order whose id matches exactly, or null when none
            // does.
            return All.Find(d => d.id == id);
        }
    }
}
