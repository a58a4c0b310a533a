/*
 * Registers three blob unlocks and feeds their stats from gameplay. Each unlock pairs an id with a
 * stat, a target count and a blob slot label. A count is taken only when Counts passes: the player
 * data is human, UnlockHooks does not exclude counting, and the player's ghost form matches the
 * challenge. Two Harmony patches supply events: one counts hex bolts that damage the hero, and one
 * measures ectoplasm as a before-and-after difference around each collection. SelfCheck reports
 * any id that is not registered or that no GhostBlobDef points to, so Register has to run first.
 */
using CrawlFurther.Ghosts;
using CrawlFurther.Gods;
using CrawlFurther.UI;
using HarmonyLib;

namespace CrawlFurther.Content.Ghosts
{
    // Three blob unlocks, each counted while playing one ghost form.
    public static class BlobChallenges
    {
        /// <summary>
        /// Unlock ids. SelfCheck also matches these against each GhostBlobDef.unlock.
        /// </summary>
        public const string Mote = "PickMote";
        public const string Spitter = "PickSpitter";
        public const string Gel = "PickGel";
        /// <summary>
        /// Stat keys that each Add call binds to an unlock and that the hooks below increase.
        /// </summary>
        public const string StatGleaned = "GleanerEcto";
        public const string StatBolts = "HexBoltHits";
        public const string StatBinderBlobs = "BinderBlobs";

        public static void Register()
        {
            Add(Mote, "HARVEST", "Gather 250 ectoplasm as the Gleaner",
                StatGleaned, 250, "MOTE BLOB");
            Add(Spitter, "CUTLERY", "Hit the hero with 40 hex bolts",
                StatBolts, 40, "SPITTER BLOB");
            Add(Gel, "BINDING", "Spawn 40 blobs as the Binder",
                StatBinderBlobs, 40, "GEL BLOB");
        }

        private static void Add(string id, string title, string text,
                                string stat, int target, string slot)
        {
            // Every blob challenge uses SlotTier.Always. Only the id, text, stat, target and slot
            // differ.
            Unlocks.Add(new UnlockDef
            {
                id = id, tier = SlotTier.Always, slot = slot,
                title = title, text = text,
                stat = stat, target = target,
            });
        }

        private static bool Counts(PlayerData pd, GhostForm form)
        {
            return pd != null && pd.IsHuman
                && !UnlockHooks.Excluded() && GhostPack.FormOf(pd) == form;
        }

        public static void BlobSpawned(PlayerData pd)
        {
            if (Counts(pd, GhostForm.Binder)) { Unlocks.Count(StatBinderBlobs, 1); }
        }

        public static void Gleaned(PlayerData pd, float amount)
        {
            // Zero or negative differences are dropped, so a collection that lowers the total
            // counts nothing.
            if (amount > 0f && Counts(pd, GhostForm.Gleaner))
            {
                // Ectoplasm arrives in fractions, so it goes through CountFraction rather than
                // whole counts.
                Unlocks.CountFraction(StatGleaned, amount);
            }
        }

        public static void BoltLanded(PlayerData pd)
        {
            // Bolts must come from a non-hero player in Poltergeist form, as well as passing
            // Counts.
            if (Counts(pd, GhostForm.Poltergeist) && !pd.IsHero)
            {
                Unlocks.Count(StatBolts, 1);
            }
        }

        public static void SelfCheck(System.Action<string> bad)
        {
            foreach (string id in new[] { Mote, Spitter, Gel })
            {
                if (Unlocks.Find(id) == null)
                {
                    bad("Unlocks: no blob challenge " + id);
                }
                // Every blob is scanned with no early exit. One match is enough to mark the
                // challenge as backed.
                bool backed = false;
                foreach (GhostBlobDef blob in GhostBlobs.All)
                {
                    if (blob.unlock == id) { backed = true; }
                }
                if (!backed)
                {
                    bad("Unlocks: blob challenge " + id + " opens no blob");
                }
            }
        }
    }

    // Counts hex bolts that hit the hero.
    [HarmonyPatch(typeof(Health), "Damage",
        new[] { typeof(DamageInfo), typeof(bool) })]
    internal static class Patch_HexBoltHits
    {
        private static void Postfix(Health __instance, DamageInfo damage,
                                    bool __result)
        {
            // Counting happens only when Damage returned true and the damage carries a source
            // object.
            if (!__result || damage == null || damage.m_source == null
                || damage.m_source.m_source == null) { return; }
            try
            {
                PlayerData hero = SystemPlayers.GetHeroPlayerData();
                // Damage to any object other than the hero's GameObject is ignored.
                if (hero == null || hero.GameObject
                    != __instance.gameObject) { return; }
                // A bolt is recognised by its source's prefab name matching the HexBolt prefab's
                // name.
                if (GhostPack.HexBolt == null || Util.ModUtil.PrefabName(
                        damage.m_source.m_source)
                    != GhostPack.HexBolt.name) { return; }
                // The player that fired the bolt gets the credit, not the hero who was hit.
                BlobChallenges.BoltLanded(damage.m_source.m_sourcePlayer);
            }
            catch (System.Exception e)
            {
                UnlockHooks.Warn("hex bolt hits", e);
            }
        }
    }

    // Counts the ectoplasm gained by one collection.
    [HarmonyPatch(typeof(PlayerGameData), "OnEctoplasmCollected")]
    internal static class Patch_GleanerGathered
    {
        private static float Earned(PlayerGameData gd)
        {
            // Earned is the sum of the local and global ectoplasm stats, read the same way before
            // and after.
            return gd.StatsGame.GetStat(PlayerStats.eStat.LocalEctoplasm)
                 + gd.StatsGame.GetStat(PlayerStats.eStat.GlobalEctoplasm);
        }

        private static void Prefix(PlayerGameData __instance, out float __state)
        {
            __state = -1f;
            // If the stats cannot be read, __state keeps its -1 default.
            try { __state = Earned(__instance); } catch { }
        }

        private static void Postfix(PlayerGameData __instance, float __state)
        {
            // -1 means the prefix could not read the stats. Refunds do not
            // count.
            if (__state < 0f || GhostFodder.Refunding) { return; }
            try
            {
                PlayerData pd = SystemPlayers.GetPlayer(
                    Util.R.Get<int>(__instance, "m_ownerPlayerId"));
                // The count is the growth across the call. For example, a total of 12.5 before and
                // 15 after counts 2.5.
                BlobChallenges.Gleaned(pd, Earned(__instance) - __state);
            }
            catch (System.Exception e)
            {
                UnlockHooks.Warn("gleaned ectoplasm", e);
            }
        }
    }
}
