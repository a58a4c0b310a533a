using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;
using CrawlFurther.Gods;
using UnityEngine;

namespace CrawlFurther.UI
{
    // The unlock challenges. Each one opens when its counter reaches its
    // target, and an open challenge still shows its progress.
    //
    // PROGRESS IS SEPARATE FROM THE SAVE. It lives in
    // BepInEx/config/CrawlFurther.Unlocks.cfg, next to the mod's own
    // settings. Editing that file edits the progress; deleting it starts
    // over.
    public static class Unlocks
    {
        public const string StatHeroKills  = "HeroKills";
        public const string StatWins       = "HeroWins";
        public const string StatEvolutions = "Evolutions";
        public const string StatFinals     = "FinalForms";
        public const string StatEcto       = "Ectoplasm";
        public const string StatHeroSlain  = "HeroesSlain";

        public static Func<bool> EctoRefunding;

        public static readonly List<UnlockDef> All = new List<UnlockDef>();

        private static readonly Dictionary<string, int> s_counts = new Dictionary<string, int>();

        // Distinct keys by stat. A key counts once, the first time it is
        // seen, not every time.
        private static readonly Dictionary<string, HashSet<string>> s_sets = new Dictionary<string, HashSet<string>>();

        // Fractional amounts are held here and only the whole part is
        // counted.
        private static readonly Dictionary<string, float> s_fraction = new Dictionary<string, float>();

        // Challenges completed by a count, waiting to be shown.
        public static readonly Queue<UnlockDef> Announce = new Queue<UnlockDef>();

        private static bool s_loaded;
        private static bool s_dirty;
        private static float s_lastSave;
        private static bool? s_unlockAll;

        public const string FILE = "CrawlFurther.Unlocks.cfg";

        private static string Path => System.IO.Path.Combine(Paths.ConfigPath, FILE);

        // Adds a challenge, or replaces the one with the same id.
        public static void Add(UnlockDef def)
        {
            if (def == null || string.IsNullOrEmpty(def.id)) return;

            for (int i = 0; i < All.Count; i++)
                if (All[i].id == def.id)
                {
                    All[i] = def;
                    return;
                }

            All.Add(def);
        }

        // CrawlMod.Debug.cfg's UnlockAll. For testing without earning
        // anything; progress is still kept.
        public static bool UnlockAll
        {
            get
            {
                if (!s_unlockAll.HasValue)
                {
                    try
                    {
                        var cfg = Further.Config("CrawlMod.Debug.cfg");
                        s_unlockAll = cfg.Bind("Unlocks", "UnlockAll", false,
                            "Open everything the unlock challenges lock (the silver and gold slots) without doing them. For testing; progress is kept.").Value;
                    }
                    catch { s_unlockAll = false; }
                }
                return s_unlockAll.Value;
            }
        }

        // The menu's test toggle: TestCheats.UnlockAll.
        internal static bool OpenForTest
            => Testing.TestCheats.UnlockAll && Testing.TestMode.Active;

        public static bool IsUnlocked(string id)
        {
            var def = Find(id);
            if (def == null) return false;
            if (UnlockAll) return true;
            if (OpenForTest) return true;

            if (Compat.CompatOnline.SessionUnlockAll) return true;

            return Get(def.stat) >= def.target;
        }

        // "<text>  (3 / 25)", for the tile and a locked catalogue.
        public static string ProgressText(string id)
        {
            var def = Find(id);
            if (def == null) return "";
            return def.text + "  (" + Math.Min(Get(def.stat), def.target) + " / " + def.target + ")";
        }

        // "3 / 25".
        public static string ProgressShort(string id)
        {
            var def = Find(id);
            return def == null ? "" : Math.Min(Get(def.stat), def.target) + " / " + def.target;
        }

        // One challenge opens one tier of a list: the list's name followed
        // by Silver or Gold.
        public static string IdFor(string list, SlotTier tier)
        {
            if (tier == SlotTier.None) return null;
            return list + (tier == SlotTier.Silver ? "Silver" : "Gold");
        }

        // ------------------------------------------------------------------
        // Counting
        // ------------------------------------------------------------------

        public static void Count(string stat, int n = 1)
        {
            if (string.IsNullOrEmpty(stat) || n == 0) return;

            Load();

            // Must exist before the first count, because a count here can
            // complete a challenge and ask for its message.
            UnlockToast.Ensure();

            int before = Get(stat);
            s_counts[stat] = before + n;
            s_dirty = true;

            foreach (var def in All)
                if (def.stat == stat && before < def.target && before + n >= def.target)
                {
                    Announce.Enqueue(def);
                    FurtherCore.Log.LogInfo("Unlocked: " + def.slot + " (" + def.text + ")");
                    Save();
                }
        }

        // For amounts that arrive in fractions; each whole unit is counted
        // once the fractions add up to it.
        public static void CountFraction(string stat, float amount)
        {
            if (amount <= 0f) return;

            s_fraction.TryGetValue(stat, out var held);
            held += amount;

            int whole = (int)Math.Floor(held + 0.0001f);
            s_fraction[stat] = held - whole;

            if (whole > 0) Count(stat, whole);
        }

        // False if key is empty or has been counted already.
        public static bool CountDistinct(string stat, string key)
        {
            if (string.IsNullOrEmpty(key)) return false;

            Load();

            if (!s_sets.TryGetValue(stat, out var set))
                s_sets[stat] = set = new HashSet<string>();

            if (!set.Add(key)) return false;

            Count(stat, 1);
            return true;
        }

        public static int Get(string stat)
        {
            Load();
            return s_counts.TryGetValue(stat, out int n) ? n : 0;
        }

        public static UnlockDef Find(string id)
        {
            foreach (var def in All)
                if (def.id == id) return def;
            return null;
        }

        // ------------------------------------------------------------------
        // Persistence
        // ------------------------------------------------------------------

        // A challenge that was defined later still opens with whatever was
        // earned before it existed, because nothing here is keyed to a
        // challenge: only counters and the keys that were seen.
        public static void Load()
        {
            if (s_loaded) return;

            try
            {
                if (!File.Exists(Path)) { s_loaded = true; return; }

                foreach (var line in File.ReadAllLines(Path))
                {
                    string t = line.Trim();
                    if (t.Length == 0 || t[0] == '#' || t[0] == '[') continue;

                    int eq = t.IndexOf('=');
                    if (eq <= 0) continue;

                    string key = t.Substring(0, eq).Trim();
                    string val = t.Substring(eq + 1).Trim();

                    if (key.StartsWith("Seen.", StringComparison.Ordinal))
                    {
                        var set = new HashSet<string>();
                        foreach (var s in val.Split(','))
                            if (s.Trim().Length > 0) set.Add(s.Trim());
                        s_sets[key.Substring(5)] = set;
                    }
                    else if (int.TryParse(val, out int n))
                    {
                        s_counts[key] = Math.Max(0, n);
                    }
                }
                s_loaded = true;
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Unlocks: could not read " + FILE + ": " + e.Message);
            }
        }

        // Written only when something was counted.
        public static void Save()
        {
            if (!s_dirty || !s_loaded) return;

            try
            {
                var sb = new StringBuilder();
                sb.AppendLine("# Progress toward the unlock challenges. Written by the mod.");
                sb.AppendLine("# Editing a number changes your progress; delete the file to start over.");

                foreach (var def in All)
                    sb.AppendLine("# " + def.slot + ": " + def.text + " (" + def.stat + " >= " + def.target + ")");

                sb.AppendLine("[Counters]");
                var stats = new List<string>(s_counts.Keys);
                stats.Sort(StringComparer.Ordinal);
                foreach (var k in stats) sb.AppendLine(k + " = " + s_counts[k]);

                var seen = new List<string>(s_sets.Keys);
                seen.Sort(StringComparer.Ordinal);
                foreach (var k in seen)
                {
                    var names = new List<string>(s_sets[k]);
                    names.Sort(StringComparer.Ordinal);
                    sb.AppendLine("Seen." + k + " = " + string.Join(",", names.ToArray()));
                }

                File.WriteAllText(Path, sb.ToString());
                s_dirty = false;
                s_lastSave = Time.realtimeSinceStartup;
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Unlocks: could not write " + FILE + ": " + e.Message);
            }
        }

        // Called every frame; writes pending progress at most every five
        // seconds.
        public static void Tick()
        {
            if (s_dirty && Time.realtimeSinceStartup - s_lastSave > 5f) Save();
        }

        // Reports duplicate ids, bad targets, missing counters, texts that
        // are empty or too long, and characters from the banned set.
        public static void SelfCheck(Action<string> bad)
        {
            var ids = new HashSet<string>();

            foreach (var def in All)
            {
                if (!ids.Add(def.id))           bad("Unlocks: duplicate challenge " + def.id);
                if (def.target <= 0)            bad("Unlocks: " + def.id + " target " + def.target);
                if (string.IsNullOrEmpty(def.stat)) bad("Unlocks: " + def.id + " has no counter");

                // At most forty characters.
                if (string.IsNullOrEmpty(def.text) || def.text.Length > 40)
                    bad("Unlocks: " + def.id + " text length " + (def.text ?? "").Length);

                string all = def.text + def.title + def.slot;
                for (int i = 0; i < all.Length; i++)
                {
                    char c = all[i];
                    if ("%{|}~[]#".IndexOf(c) >= 0)
                        bad("Unlocks: " + def.id + " uses '" + c + "'");
                }
            }
        }
    }
}
