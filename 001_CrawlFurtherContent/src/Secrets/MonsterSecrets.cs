/*
 * Adds secret-list entries for the silver ghost and gold idol monsters, each with a hint and a
 * rarity or location label, and marks the gold starter found when a special idol that includes it
 * is stored. Register walks the shared id lists in SilverUniques.Ids and GoldSecret.TreeIds, which
 * other code fills, so those lists must be populated before it runs. Any id without a written hint
 * gets a generic one, so every listed id gets an entry. SelfCheck then reports through its
 * callback if a listed id has no entry, so it only means something after Register has run.
 */
using System.Collections.Generic;
using System.Linq;
using CrawlFurther.Content.Gods;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.UI;
using HarmonyLib;
using UnityEngine;

// Silver ghost and Gold idol unlocks: these entries tell the player what they must do.
namespace CrawlFurther.Content.Secrets
{
    public static class MonsterSecrets
    {
        public static void Register()
        {
            Dictionary<string, string[]> silver = new Dictionary<string, string[]>
            {
                { "ModSilverMoonwarden",  new[] { "Ascend a final form with eight silver orbs: a moon-faced knight may rise.", "Rare" } },
                { "ModSilverCometStag",   new[] { "Ascend a final form with eight silver orbs and listen for hooves.", "Rare" } },
                { "ModSilverAstrarch",    new[] { "Ascend a final form with eight orbs. Very rarely, you become a star.", "Legendary" } },
            };
            // The loop walks the shared id list, not the dictionary, so a dictionary key that is
            // absent from the list is never added.
            foreach (string id in SilverUniques.Ids)
            {
                string[] t;
                // The fallback keeps every listed id registered; t[0] is the hint shown to the
                // player and t[1] is the label.
                if (!silver.TryGetValue(id, out t)) t = new[] { "A silver ghost with eight orbs may become something rare.", "Rare" };
                CrawlFurther.UI.Secrets.AddMonster(id, "Silver", t[0], t[1]);
            }

            Dictionary<string, string[]> gold = new Dictionary<string, string[]>
            {
                { "ModGoldMimic",    new[] { "Gold has four hands. In the last, past every face, a box breathes.", "Hidden: somewhere gilded" } },
                { "ModGoldWarden",   new[] { "Evolve the coffer and it stands up, swinging a key on a chain.", "Hidden: the Coffer Mimic line" } },
                { "ModGoldRegent",   new[] { "Evolve the coffer the other way and something crowned climbs out.", "Hidden: the Coffer Mimic line" } },
                { "ModGoldWyrm",     new[] { "A warden that hoards long enough grows scales and molten breath.", "Hidden: the Vault Warden line" } },
                { "ModGoldVault",    new[] { "Down the warden's other road, every blow is banked.", "Hidden: the Vault Warden line" } },
                { "ModGoldSovereign",new[] { "Crown the regent, and the hero will be told to kneel.", "Hidden: the Gilt Regent line" } },
                { "ModGoldTreasurer",new[] { "The regent's other heir carries a quill and a ledger.", "Hidden: the Gilt Regent line" } },
            };
            foreach (string id in GoldSecret.TreeIds)
            {
                string[] t;
                if (!gold.TryGetValue(id, out t)) t = new[] { "Somewhere in the gold idol's secret line.", "Hidden" };
                // Gold entries use the same pairing as silver: t[0] is the hint and t[1] is the
                // "Hidden" location label.
                CrawlFurther.UI.Secrets.AddMonster(id, "Gold", t[0], t[1]);
            }
        }

        public static void SelfCheck(System.Action<string> bad)
        {
            // Each list yields at most one message, however many of its ids are missing.
            if (SilverUniques.Ids.Count > 0 && !SilverUniques.Ids.TrueForAll(i => CrawlFurther.UI.Secrets.Find(i) != null))
                bad("secrets: a silver unique is not registered");
            if (GoldSecret.TreeIds.Count > 0 && !GoldSecret.TreeIds.TrueForAll(i => CrawlFurther.UI.Secrets.Find(i) != null))
                bad("secrets: a gold secret monster is not registered");
        }
    }

    // Storing a special idol whose starters include the gold secret starter marks that starter found.
    [HarmonyPatch(typeof(CrawlFurther.Content.Gods.CustomGod), "Store")]
    internal static class Patch_SecretIdolPick
    {
        /// <summary>
        /// Runs after CustomGod.Store and needs a special-tier record, a non-empty StarterId and a
        /// starters list containing it. Any exception is caught and logged as a warning, so it does
        /// not propagate out of the patched call.
        /// </summary>
        static void Postfix(CustomGod.Record r)
        {
            try { if (r != null && r.tier == SlotTier.Special && !string.IsNullOrEmpty(GoldSecret.StarterId)
                && r.starters != null && r.starters.Contains(GoldSecret.StarterId)) CrawlFurther.UI.Secrets.Found(GoldSecret.StarterId); }
            catch (System.Exception e) { Plugin.Log.LogWarning("Secret idol hook: " + e.Message); }
        }
    }

    public static class SilverUniques
    {
        public static readonly List<string> Ids = new List<string>();
        /// <summary>
        /// The default returns null for any input. The field is public, so other code can assign a
        /// real roll.
        /// </summary>
        public static System.Func<string, string> RollTier3 = current => null;
    }
    public static class GoldSecret
    {
        /// <summary>
        /// When this is null or empty, the idol postfix never marks anything found.
        /// </summary>
        public static string StarterId;
        public static readonly List<string> TreeIds = new List<string>();
    }
}
