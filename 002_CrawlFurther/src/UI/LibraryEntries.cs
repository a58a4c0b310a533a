/*
 * Puts the mod's monsters, items, weapons, category pages, secret pages and other mods' extra
 * entries into the game's SystemLibrary. It does this by writing into the library's private entry
 * list and key dictionary, which it reaches by reflection. EnsureRegistered builds everything once
 * per library instance. AddAll adds monsters, items, weapons, category pages, extras and secrets
 * in that order, then restores waiting save records and hands out challenge goals. Static sets
 * record which entries belong to the mod, so menus, challenge panels and the completion-stats
 * replacement can tell them apart from vanilla entries. Save records that OnLoaded reads before
 * the entries exist wait in s_pending until ApplyPending finds an entry with a matching key.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.UI
{
    /// <summary>
    /// The mod's own pages in the vault: one entry for every mod monster, item and weapon,
    /// plus category pages, secret pages and other mods' extra entries. Save records for mod
    /// entries are kept until the entries exist.
    /// </summary>
    public static class LibraryEntries
    {
        /// <summary>
        /// Appended to a weapon's combo name to form one of its alternate keys, so a lookup using
        /// that suffixed type still reaches the weapon's entry.
        /// </summary>
        public const string OldTag = " (MOD)";
        /// <summary>
        /// The only text NoChallengeLines puts in the challenge panel, on row 2, the row where
        /// ChallengeLines starts its score text.
        /// </summary>
        public const string NoChallengeText = "No challenge available";

        /// <summary>
        /// Every entry Add has accepted. IsMod, RefreshChallenges and the completion-stats
        /// replacement all test membership here. EnsureRegistered empties it whenever it builds
        /// into a new library instance.
        /// </summary>
        static readonly HashSet<SystemLibrary.LibraryEntry> s_mod = new HashSet<SystemLibrary.LibraryEntry>();
        /// <summary>
        /// Every key Add wrote into the library's dictionary, main and alternate, mapped to its
        /// entry. ApplyPending matches saved names against this map rather than the library's own
        /// dictionary, so pending records only ever land on mod entries.
        /// </summary>
        static readonly Dictionary<string, SystemLibrary.LibraryEntry> s_keys = new Dictionary<string, SystemLibrary.LibraryEntry>();
        // mod monsters no starting roster leads to
        static readonly HashSet<GameObject> s_summoned = new HashSet<GameObject>();
        // mod monsters with a challenge in the vault
        static readonly HashSet<SystemLibrary.LibraryEntry> s_challenge = new HashSet<SystemLibrary.LibraryEntry>();
        // save records for mod entries, kept by user until the entries exist
        static readonly Dictionary<string, Dictionary<string, SavedRec>> s_pending =
            new Dictionary<string, Dictionary<string, SavedRec>>();

        // category pages: entries by category, and the page behind each entry
        static readonly Dictionary<VaultCategory, List<SystemLibrary.LibraryEntry>> s_pages =
            new Dictionary<VaultCategory, List<SystemLibrary.LibraryEntry>>();
        /// <summary>
        /// Links a page entry to its category and page. It also keeps the page's own text, so
        /// RefreshPages can rebuild the description from that text each time instead of piling lock
        /// notices on top of the last one.
        /// </summary>
        sealed class PageInfo { public VaultCategory cat; public VaultPage page; public string text; }
        static readonly Dictionary<SystemLibrary.LibraryEntry, PageInfo> s_pageInfo =
            new Dictionary<SystemLibrary.LibraryEntry, PageInfo>();
        /// <summary>
        /// One shared empty list, returned by EntriesOf for a null category or one with no built
        /// pages.
        /// </summary>
        static readonly List<SystemLibrary.LibraryEntry> s_none = new List<SystemLibrary.LibraryEntry>();

        // other mods' entries
        sealed class Extra
        {
            /// <summary>
            /// The object the extra entry is keyed on. Key uses its name with an empty type.
            /// </summary>
            public GameObject prefab;
            public string name;
            public string desc;
            public exSpriteAnimClip portrait;
            public Vector2 offset;
            /// <summary>
            /// When true, the entry goes into the library's props list and keeps its name and text
            /// untrimmed. When false, it goes into the items list.
            /// </summary>
            public bool obj;
        }
        static readonly List<Extra> s_extra = new List<Extra>();

        /// <summary>
        /// One record read by OnLoaded: the found and new flags, plus the high and last scores.
        /// ApplyPending writes the scores only to monster entries.
        /// </summary>
        struct SavedRec
        {
            public bool found;
            public bool isNew;
            public int high;
            public int last;
        }

        /// <summary>True for entries this mod adds.</summary>
        public static bool IsMod(SystemLibrary.LibraryEntry e)
        {
            return e != null && s_mod.Contains(e);
        }

        /// <summary>True once the entries exist.</summary>
        public static bool HasModEntries { get { return s_mod.Count > 0; } }

        /// <summary>
        /// Answers from s_summoned. AddAll fills that set with mod monster prefabs that no deity's
        /// starting roster reaches through evolution.
        /// </summary>
        public static bool IsSummoned(GameObject prefab)
        {
            return prefab != null && s_summoned.Contains(prefab);
        }

        /// <summary>True for mod monsters with a combat challenge.</summary>
        public static bool HasChallenge(SystemLibrary.LibraryEntry e)
        {
            return e != null && s_challenge.Contains(e);
        }

        /// <summary>The challenge panel lines of a mod monster with no challenge.</summary>
        internal static List<KeyValuePair<int, string>> NoChallengeLines()
        {
            // Row 2 matches the row ChallengeLines gives the first line of its score text, so the
            // notice appears where a score would.
            var lines = new List<KeyValuePair<int, string>>();
            lines.Add(new KeyValuePair<int, string>(2, NoChallengeText));
            return lines;
        }

        /// <summary>True for a mod monster with no challenge.</summary>
        public static bool NoChallenge(SystemLibrary.LibraryEntry e)
        {
            // Only monster entries qualify, so mod items, weapons, pages and secrets never report
            // a missing challenge.
            return IsMod(e) && e is SystemLibrary.LibraryEntryMonster && !s_challenge.Contains(e);
        }

        /// <summary>Builds the entries, if the library exists yet; otherwise they are added
        /// when the vault opens.</summary>
        public static void Register()
        {
            // With no library instance, this only logs a warning; the entries are built only when
            // EnsureRegistered is called later.
            if (!Singleton<SystemLibrary>.HasInstance())
            {
                FurtherCore.Log.LogWarning("Library: SystemLibrary not up yet; entries will be added when the vault opens");
                return;
            }
            // Both this path and later calls reach the same builder, which checks the live
            // instance itself.
            EnsureRegistered();
        }

        /// <summary>
        /// The library instance most recently built into. EnsureRegistered compares against it, so
        /// a new SystemLibrary instance triggers a full rebuild and repeated calls on the same
        /// instance do nothing.
        /// </summary>
        static SystemLibrary s_registeredInto;
        /// <summary>
        /// The library's entry list, key dictionary, user ids and instance, captured near the end
        /// of AddAll. AddExtra, SyncSecrets and RefreshChallenges do nothing until these are set.
        /// </summary>
        static List<SystemLibrary.LibraryEntry> s_lists;
        static Dictionary<string, SystemLibrary.LibraryEntry> s_dict;
        static List<string> s_users;
        static SystemLibrary s_lib;

        /// <summary>Adds the entries to the current SystemLibrary if they are not already there.
        /// The entries are checked against the live instance, not a flag set once for the whole run.</summary>
        public static void EnsureRegistered()
        {
            // no entries before the mod's content is registered
            if (!ContentManager.Registered || !Singleton<SystemLibrary>.HasInstance()) return;
            var lib = Singleton<SystemLibrary>.Instance;
            // Returning here when the instance matches makes the method cheap to call repeatedly,
            // for example each time the vault opens.
            if (lib == null || lib == s_registeredInto) return;
            // Set before building, so a given instance is built at most once, even if AddAll
            // throws or returns early because the library's lists are missing.
            s_registeredInto = lib;
            // State tied to the previous instance's entries is cleared here. s_extra and s_pending
            // are not cleared, so other mods' entries and unapplied save records carry over to the
            // new library.
            s_mod.Clear(); s_keys.Clear(); s_summoned.Clear(); s_challenge.Clear();
            s_pages.Clear(); s_pageInfo.Clear();
            SecretList.Clear(); s_secretOf.Clear(); s_pageOf.Clear();
            // An exception anywhere in AddAll is logged and ends the build. Entries added before
            // the exception stay in the library.
            try { AddAll(lib); }
            catch (Exception e) { FurtherCore.Log.LogError("Library entries failed: " + e); }
        }

        static void AddAll(SystemLibrary lib)
        {
            // The private list and dictionary are written directly, so the library's own lookups
            // by key find the mod's entries just like vanilla ones.
            var list = R.Get<List<SystemLibrary.LibraryEntry>>(lib, "m_entryList");
            var dict = R.Get<Dictionary<string, SystemLibrary.LibraryEntry>>(lib, "m_entries");
            // If any of these is missing, the library has not built its lists. Nothing is added,
            // and since s_registeredInto is already set, this instance is not tried again.
            if (list == null || dict == null || lib.m_monsters == null || lib.m_items == null
                || lib.m_weapons == null)
            {
                FurtherCore.Log.LogError("Library: SystemLibrary has not built its lists; no mod entries added");
                return;
            }

            // Users are collected before any entry is made, because Add creates per-user sync data
            // for every one of them.
            var users = KnownUsers(lib);
            int monsters = 0, items = 0, weapons = 0;

            // every mod monster; those no starting roster leads to are marked as summoned-only
            var reach = Reachable();
            foreach (string id in MonsterOrder())
            {
                // MonsterOrder only yields ids that are keys of Built, but the stored prefab can
                // still be null, and such ids are skipped.
                Player prefab = MonsterFactory.Built[id];
                if (prefab == null) continue;

                // Lookup tries several text sources in turn. The description repeats the name on
                // its own first line, so name "Fire Bat" and text "Breathes fire" give "Fire
                // Bat\nBreathes fire".
                var info = Lookup(id);
                // The target starts at NoGoal. RefreshChallenges sets real goals later, once
                // secrets are synced and the full playable set can be computed.
                var e = new SystemLibrary.LibraryEntryMonster
                {
                    m_prefab = prefab.gameObject,
                    m_type = string.Empty,
                    m_name = info.name,
                    m_description = info.name + "\n" + info.desc,
                    m_portraitOffset = PortraitOffset(prefab),
                    m_startFound = false,
                    m_targetScore = Challenges.NoGoal,
                };
                // Only entries that Add accepted are listed as monsters, checked for reachability
                // and counted. A monster whose key is already taken is left out completely.
                if (Add(list, dict, e, users))
                {
                    lib.m_monsters.Add(e);
                    // A built monster outside the roster walk counts as summoned-only, even if a
                    // secret can start with it.
                    if (!reach.Contains(prefab.gameObject)) s_summoned.Add(prefab.gameObject);
                    monsters++;
                }
            }

            foreach (var kv in ItemRegistry.Items)
            {
                var p = kv.Value;
                if (p == null) continue;
                // Uses the item's trimmed display name. If that is empty, the registry key is
                // split into words instead.
                string name = Strip(p.GetDisplayName());
                if (string.IsNullOrEmpty(name)) name = Words(kv.Key);
                var e = new SystemLibrary.LibraryEntry
                {
                    m_prefab = p.gameObject,
                    m_type = string.Empty,
                    m_name = name,
                    m_description = Strip(p.GetDescription()),
                    m_startFound = false,
                };
                // Items count toward the summary only when Add accepts them.
                if (Add(list, dict, e, users)) { lib.m_items.Add(e); items++; }
            }

            foreach (var kv in ItemRegistry.Weapons)
            {
                var w = kv.Value;
                if (w == null) continue;
                // The first combo's name doubles as the entry type, so the main key is the weapon
                // object's name followed by that combo name. A weapon with no combos is keyed on
                // its object name alone.
                string combo = w.m_combos != null && w.m_combos.Count > 0 ? w.m_combos[0].m_name : string.Empty;
                // Prefers the combo name over the weapon name for display. The registry key, split
                // into words, is the last fallback.
                string name = Strip(!string.IsNullOrEmpty(combo) ? combo : w.m_weaponName);
                if (string.IsNullOrEmpty(name)) name = Words(kv.Key);
                var e = new SystemLibrary.LibraryEntry
                {
                    m_prefab = w.gameObject,
                    m_type = combo ?? string.Empty,
                    m_name = name,
                    m_description = string.Empty,
                    m_startFound = false,
                    // the bare weapon and the combo with the old " (MOD)" tag resolve to this entry too
                    m_otherPrefabs = string.IsNullOrEmpty(combo) ? null : new[]
                    {
                        new SystemLibrary.LibraryEntryAdditional { m_prefab = w.gameObject, m_type = string.Empty },
                        new SystemLibrary.LibraryEntryAdditional { m_prefab = w.gameObject, m_type = combo + OldTag },
                    },
                };
                // Add registers the two alternate keys only where they are still free. A weapon
                // without a combo has no alternates at all.
                if (Add(list, dict, e, users)) { lib.m_weapons.Add(e); weapons++; }
            }

            // Category pages are built in their own try, so a failure there still lets extras,
            // secrets, save records and challenges be handled.
            int pages = 0;
            try { pages = AddPages(list, dict, users); }
            catch (Exception e) { FurtherCore.Log.LogError("Library category pages: " + e); }

            // kept for entries other mods register from here on, and for the secret pages
            s_lists = list; s_dict = dict; s_users = users; s_lib = lib;
            // Extras that other mods registered before this build are added now. Each failure is
            // logged on its own and the loop moves on.
            foreach (var x in s_extra)
            {
                try { AddExtra(lib, x); }
                catch (Exception e) { FurtherCore.Log.LogError("Library extra page " + x.name + ": " + e.Message); }
            }

            // SyncSecrets needs s_lists and s_dict, which is why those fields are assigned just
            // above this point.
            try { SyncSecrets(); }
            catch (Exception e) { FurtherCore.Log.LogError("Library SECRETS entries: " + e); }
            FurtherCore.Log.LogInfo("Library: " + SecretList.Count + " secret pages ("
                + Secrets.All.Count + " registered)");

            // Runs after every kind of entry has been added, so saved records for monsters, items,
            // weapons, pages, extras and secrets can all find their entries.
            ApplyPending();
            // Needs s_lib, set above, and uses Playable, which includes secrets' starting
            // monsters. That is why it runs after SyncSecrets.
            try { RefreshChallenges(); }
            catch (Exception e) { FurtherCore.Log.LogError("Library challenges: " + e); }

            // entries were added after the library's last refresh, so it is run again
            try { SystemLibrary.UpdateHasNewEntries(); }
            catch (Exception e) { FurtherCore.Log.LogWarning("Library: UpdateHasNewEntries: " + e.Message); }

            // Vanilla counts are found by subtracting what was added from each list's total. For
            // example, 120 monsters listed with 40 added reports 80 vanilla monsters.
            FurtherCore.Log.LogInfo("Library: added " + monsters + " monsters (" + s_summoned.Count + " summoned-only), "
                + items + " items, " + weapons + " weapons, " + pages + " category pages for " + users.Count + " user(s). Vanilla: "
                + (lib.m_monsters.Count - monsters) + "/" + (lib.m_items.Count - items) + "/"
                + (lib.m_weapons.Count - weapons));
        }

        /// <summary>The name SystemLibrary's lookups use: the object's name without a trailing
        /// "(Clone)", with the type appended.</summary>
        public static string Key(GameObject obj, string type)
        {
            // A null object gives an empty name. Add then rejects the resulting empty key, unless
            // a type is appended.
            string n = obj != null ? obj.name : null;
            // Any name that ends in ")" and has at least seven characters loses its last seven.
            // For example, "ModBat(Clone)" becomes "ModBat".
            if (n != null && n.EndsWith(")") && n.Length >= 7) n = n.Substring(0, n.Length - 7); // "(Clone)"
            // The type is appended with no separator. For example, object "ModSword" and type
            // "Slash" give "ModSwordSlash", and an empty type leaves "ModSword".
            return string.IsNullOrEmpty(type) ? (n ?? string.Empty) : (n ?? string.Empty) + type;
        }

        static bool Add(List<SystemLibrary.LibraryEntry> list, Dictionary<string, SystemLibrary.LibraryEntry> dict,
            SystemLibrary.LibraryEntry e, List<string> users)
        {
            string key = Key(e.m_prefab, e.m_type);
            // A key that is already present means another entry owns that lookup. The new entry is
            // dropped whole, not merged, and the caller must skip its own lists too.
            if (string.IsNullOrEmpty(key) || dict.ContainsKey(key))
            {
                FurtherCore.Log.LogWarning("Library: skipped '" + key + "' (empty or already in the library)");
                return false;
            }

            foreach (string u in users) e.CreateSyncData(u);   // IsNew/IsFound lookups need an entry per user

            // The main key is registered first. Alternate keys that clash are skipped silently,
            // unlike the main key, which logs a warning.
            dict.Add(key, e);
            s_keys[key] = e;
            if (e.m_otherPrefabs != null)
                foreach (var a in e.m_otherPrefabs)
                {
                    string k2 = Key(a.m_prefab, a.m_type);
                    if (!string.IsNullOrEmpty(k2) && !dict.ContainsKey(k2)) { dict.Add(k2, e); s_keys[k2] = e; }
                }
            // The entry joins the library's list only after all its keys are in, so a rejected
            // entry never appears in the list.
            list.Add(e);
            s_mod.Add(e);
            return true;
        }

        /// <summary>Everyone the vault must be saved for: every player on this computer, plus
        /// anyone already holding data in the library.</summary>
        static List<string> KnownUsers(SystemLibrary lib)
        {
            // Order of collection: local players first, then ids found in the library's completion
            // stats, then users waiting in s_pending. The Contains checks keep each id once.
            var users = new List<string>();
            try
            {
                if (Singleton<SystemUsers>.HasInstance())
                    foreach (var u in Singleton<SystemUsers>.Get.GetUsers())
                        if (u != null && !string.IsNullOrEmpty(u.GetUid()) && !users.Contains(u.GetUid()))
                            users.Add(u.GetUid());

                // Read as a plain IDictionary, so only keys that are non-empty strings count as
                // user ids.
                var dict = R.Get<object>(lib, "m_usersCompletionStats") as System.Collections.IDictionary;
                if (dict != null)
                    foreach (var key in dict.Keys)
                    {
                        string uid = key as string;
                        if (!string.IsNullOrEmpty(uid) && !users.Contains(uid)) users.Add(uid);
                    }

                // users whose saves were read before the entries were built
                foreach (var key in s_pending.Keys)
                    if (!users.Contains(key)) users.Add(key);
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Library: user scan: " + e.Message); }
            // If a step throws, the users gathered before it are still returned. Entries then get
            // sync data for those users only.
            return users;
        }

        /// <summary>
        /// Everything a fresh game can summon: every deity's starting monsters and everything
        /// they evolve into.
        /// </summary>
        static HashSet<GameObject> Reachable()
        {
            // seen also guards against cycles in evolution: a monster already visited is never
            // expanded again.
            var seen = new HashSet<GameObject>();
            var todo = new Stack<Player>();

            try
            {
                // A failure while reading the rosters is logged. The walk below then runs with
                // whatever monsters were pushed before it.
                var deities = SystemDeity.GetDeities();
                if (deities != null)
                    foreach (var d in deities)
                    {
                        var starting = d != null ? d.GetStartingMonsters() : null;
                        if (starting != null)
                            foreach (var go in starting)
                            {
                                if (go == null) continue;
                                var p = go.GetComponent<Player>();
                                if (p != null) todo.Push(p);
                            }
                    }
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Library: roster scan: " + e.Message); }

            // Depth-first walk. For example, if A evolves to B and C and B evolves to C, the
            // visits are A, C, B, and B does not push C again.
            while (todo.Count > 0)
            {
                var p = todo.Pop();
                if (p == null || !seen.Add(p.gameObject)) continue;
                var to = p.GetEvolveTo();
                if (to != null)
                    foreach (var t in to)
                        if (t != null && !seen.Contains(t.gameObject)) todo.Push(t);
            }
            return seen;
        }

        /// <summary>
        /// Everything reachable, plus every secret's starting monster and what it evolves into.
        /// </summary>
        static HashSet<GameObject> Playable()
        {
            // Starts from the roster-reachable set, so deity monsters come in first and secret
            // starting monsters only add to it.
            var seen = Reachable();
            var todo = new Stack<Player>();
            // Only secrets with a starting monster known to the registry contribute.
            foreach (var se in Secrets.All)
            {
                var m = SecretMonster(se);
                if (m != null) todo.Push(m);
            }
            // The same walk as in Reachable. Any monster already reached from a deity roster stops
            // at once, so its evolutions are not walked twice.
            while (todo.Count > 0)
            {
                var p = todo.Pop();
                if (p == null || !seen.Add(p.gameObject)) continue;
                var to = p.GetEvolveTo();
                if (to != null)
                    foreach (var t in to)
                        if (t != null && !seen.Contains(t.gameObject)) todo.Push(t);
            }
            return seen;
        }

        /// <summary>A secret's starting monster, if it has one the prefab registry knows.</summary>
        public static Player SecretMonster(SecretDef se)
        {
            if (se == null || string.IsNullOrEmpty(se.id)) return null;
            // An id starting with "Mod" always counts, whatever the monster flag says. For
            // example, "ModBat" looks up "Bat", while "Bat" with the flag off returns null.
            bool mod = se.id.StartsWith("Mod", StringComparison.Ordinal);
            if (!se.monster && !mod) return null;
            Player p;
            // Substring(3) drops the "Mod" prefix, because Built is keyed by bare ids.
            return MonsterFactory.Built.TryGetValue(mod ? se.id.Substring(3) : se.id, out p) ? p : null;
        }

        /// <summary>Hands every mod monster its challenge goal, or the no-challenge value when it
        /// has none.</summary>
        public static void RefreshChallenges()
        {
            // s_lib is set only near the end of AddAll, so nothing happens here before the vault
            // has been built.
            if (s_lib == null) return;
            var played = Playable();
            // Cleared first, so a monster whose goal drops to zero loses its challenge instead of
            // keeping a stale one.
            s_challenge.Clear();

            foreach (var m in s_lib.m_monsters)
            {
                if (m == null || !s_mod.Contains(m) || m.m_prefab == null) continue;

                // GoalOf is told whether the monster is playable. For example, a goal of 3 sets
                // target 3 and a challenge, while a goal of 0 or less sets NoGoal and no
                // challenge.
                int goal = Challenges.GoalOf(m.m_prefab.GetComponent<Player>(), played.Contains(m.m_prefab));
                m.m_targetScore = goal > 0 ? goal : Challenges.NoGoal;
                if (goal > 0) s_challenge.Add(m);
            }
        }

        /// <summary>Mod challenges already passed.</summary>
        internal static int ModChallengesPassed()
        {
            int n = 0;
            foreach (var e in s_challenge)
            {
                var m = e as SystemLibrary.LibraryEntryMonster;
                // A challenge counts as passed once the stored high score reaches the target. For
                // example, target 4 with high score 4 counts.
                if (m != null && m.GetHighScore(string.Empty) >= m.m_targetScore) n++;
            }
            return n;
        }

        /// <summary>
        /// What the challenge panel shows, as (row, text) lines: the attempted or record text,
        /// the passed headings when the challenge is passed, and the panel's first heading.
        /// </summary>
        internal static List<KeyValuePair<int, string>> ChallengeLines(MenuLibrary lib, SystemLibrary.LibraryEntryMonster e)
        {
            var lines = new List<KeyValuePair<int, string>>();
            // Returns no lines for a null menu or an entry without a challenge.
            if (lib == null || !HasChallenge(e)) return lines;

            int high = e.GetHighScore(string.Empty);
            // The passed headings show only when the debug switch is not hiding them and a
            // positive high score has reached the target. For example, target 5 with high 5 shows
            // them, and high 4 does not.
            bool shownPassed = !(Singleton<SystemDebug>.HasInstance() && Singleton<SystemDebug>.Get.m_challengeModeHidePassedFeature)
                               && high > 0 && high >= e.m_targetScore;

            string raw;
            // A high score of zero counts as not attempted. Both panel strings come from the
            // menu's own fields, read by reflection.
            if (high == 0) raw = R.Get<string>(lib, "m_stringHeroChallengeNotAttempted");
            else
            {
                string format = R.Get<string>(lib, "m_stringHeroChallenge") ?? string.Empty;
                // The format receives the last score, then the high score. If the format does not
                // fit those arguments, it is shown unformatted.
                try { raw = string.Format(format, e.GetLastScore(), high); }
                catch (FormatException) { raw = format; }
            }

            var my = new List<string>();
            // Carriage returns are removed, then the text is split into trimmed, non-empty lines.
            // For example, "Last: 3\r\nBest: 5" gives two lines.
            foreach (string line in (raw ?? string.Empty).Replace("\r", string.Empty).Split('\n'))
                if (line.Trim().Length > 0) my.Add(line.Trim());
            // The last line is added first, at row 2 + count - 1. With the two lines above, "Best:
            // 5" goes to row 3.
            if (my.Count > 0) lines.Add(new KeyValuePair<int, string>(2 + my.Count - 1, my[my.Count - 1]));

            // The headings of the normal monster panel. Passed headings that repeat one of these
            // are not added again; the others go to row 1.
            var vanilla = Headings(R.Get<GUIText>(lib, "m_textDescriptionMonster"));
            if (shownPassed)
                foreach (string line in Headings(R.Get<GUIText>(lib, "m_textDescriptionMonsterPassed")))
                    if (!vanilla.Contains(line)) lines.Add(new KeyValuePair<int, string>(1, line));

            // The remaining score lines take rows 2 upward. Above, "Last: 3" goes to row 2. The
            // top normal heading is added last, at row 0.
            for (int k = 0; k < my.Count - 1; k++) lines.Add(new KeyValuePair<int, string>(2 + k, my[k]));
            if (vanilla.Count > 0) lines.Add(new KeyValuePair<int, string>(0, vanilla[0]));
            return lines;
        }

        /// <summary>
        /// Collects the text of every child TextMesh, inactive ones included. The holder's own
        /// TextMesh and empty texts are left out.
        /// </summary>
        static List<string> Headings(GUIText holder)
        {
            var found = new List<KeyValuePair<float, string>>();
            if (holder != null)
                foreach (var tm in holder.GetComponentsInChildren<TextMesh>(true))
                    if (tm != null && tm.gameObject != holder.gameObject && !string.IsNullOrEmpty(tm.text))
                    {
                        // The text's height in the holder's local space: a larger y means higher
                        // up the panel.
                        float distanceFromTop = holder.transform.InverseTransformPoint(tm.transform.position).y;
                        found.Add(new KeyValuePair<float, string>(distanceFromTop, tm.text.Replace("\r", string.Empty).Trim()));
                    }
            // Sorted by y, largest first, so headings come out top to bottom. Texts that are empty
            // after trimming are dropped.
            found.Sort((a, b) => b.Key.CompareTo(a.Key));
            var lines = new List<string>();
            foreach (var kv in found) if (kv.Value.Length > 0) lines.Add(kv.Value);
            return lines;
        }

        /// <summary>What the patches need: the fields and methods the challenge pages read,
        /// challenges given to the right monster entries and no others, and goals in range.</summary>
        public static void ChallengeSelfCheck(Action<string> bad, Action<string> note)
        {
            // Each named member is read or patched by the challenge pages. A missing one is
            // reported through bad rather than thrown.
            foreach (var f in new[] { "m_stringHeroChallenge", "m_stringHeroChallengeNotAttempted",
                "m_stringMonstersCategorySummary", "m_textDescriptionMonster", "m_textDescriptionMonsterPassed",
                "m_selectedCategory", "m_menuItemsMonster" })
                if (AccessTools.Field(typeof(MenuLibrary), f) == null) bad("MenuLibrary." + f + " not found (mod monster challenge pages)");
            if (AccessTools.Method(typeof(MenuLibrary), "StartChallenge") == null) bad("MenuLibrary.StartChallenge not found");
            if (AccessTools.Method(typeof(AchievementBase), "Unlock") == null) bad("AchievementBase.Unlock not found (no achievements in mod challenges)");
            if (AccessTools.Field(typeof(Player), "m_evolveCost") == null) bad("Player.m_evolveCost not found (challenge goals by cost)");

            // Before the vault is built, only the reflection checks above run.
            if (s_lib == null || !Singleton<SystemLibrary>.HasInstance())
            {
                note("the vault is not built yet: challenges are given when it is");
                return;
            }

            var played = Playable();
            int withChallenge = 0, without = 0;
            // Sorted by goal level, so the summary lists levels in ascending order.
            var tally = new SortedDictionary<int, int>();   // level: monsters given it
            foreach (var kv in MonsterFactory.Built)
            {
                var p = kv.Value;
                if (p == null) continue;
                string name = p.gameObject.name;
                // Mod prefab names need the "Mod" prefix, because OnLoaded keeps save records only
                // for names with that prefix.
                if (!name.StartsWith("Mod", StringComparison.Ordinal)) bad(name + ": prefab name does not start with Mod (its save key would not be a mod key)");

                // Entries are looked up through the library's own methods, so these checks confirm
                // the library itself resolves each prefab to its mod entry.
                var e = SystemLibrary.GetMonsterEntry(p.gameObject);
                if (e == null) { bad(name + ": no vault entry, so no challenge"); continue; }
                if (!IsMod(e)) bad(name + ": its vault entry is not a mod entry");
                if (e.m_prefab == null || e.m_prefab.GetComponent<Player>() != p)
                    bad(name + ": its vault entry does not resolve to its prefab");
                if (SystemLibrary.GetLibraryEntry(p.gameObject, null) != e)
                    bad(name + ": its save key does not find its vault entry");

                // Uses the same GoalOf call as RefreshChallenges. A mismatch shows the stored
                // challenge state differs from what a refresh would set now.
                bool should = Challenges.GoalOf(p, played.Contains(p.gameObject)) > 0;
                if (should != HasChallenge(e))
                    bad(name + (should ? ": should have a challenge but has none" : ": has a challenge it should not have"));

                if (HasChallenge(e))
                {
                    withChallenge++;
                    // Goals must lie between 1 and MaxGoal inclusive.
                    if (e.m_targetScore < 1 || e.m_targetScore > Challenges.MaxGoal)
                        bad(name + ": challenge goal " + e.m_targetScore + " is out of range");
                    // TryGetValue leaves c at 0 for a level not seen yet, so the first monster at
                    // a level stores 1.
                    int c; tally.TryGetValue(e.m_targetScore, out c); tally[e.m_targetScore] = c + 1;
                }
                else
                {
                    without++;
                    if (e.m_targetScore != Challenges.NoGoal) bad(name + ": no challenge, but its goal is " + e.m_targetScore);
                }
            }

            var parts = new List<string>();
            // Produces text such as "level 1 x4, level 3 x2", from the sorted tally.
            foreach (var kv in tally) parts.Add("level " + kv.Key + " x" + kv.Value);
            note(withChallenge + " mod monsters have a challenge (" + string.Join(", ", parts.ToArray()) + "), " + without + " have none (minions and blobs)");
        }

        /// <summary>The order mod monsters are added in: the vault lines, each group followed by
        /// its tips, then the remaining tips, then whatever is left.</summary>
        static List<string> MonsterOrder()
        {
            var order = new List<string>();
            var seen = new HashSet<string>();
            string current = null;

            // Vault lines are taken in their own order. Each time the tip group changes, the
            // previous group's remaining tips are appended. For example, lines A and B in group g1
            // and C in g2 give A, B, g1's other tips, C, then g2's other tips.
            foreach (var line in Vault.MonsterLines)
            {
                string group = GroupOf(line.id);
                if (group != current)
                {
                    if (current != null) AddFromTips(order, seen, current);
                    current = group;
                }
                // Ids with no built monster are skipped, and seen keeps each id to one position:
                // the first place it appears.
                if (MonsterFactory.Built.ContainsKey(line.id) && seen.Add(line.id)) order.Add(line.id);
            }
            if (current != null) AddFromTips(order, seen, current);

            // A null group removes the group filter, so every remaining "Mod" tip is added in
            // vault order.
            AddFromTips(order, seen, null);     // tips for monsters with no Vault line

            // Built monsters mentioned nowhere above come last, in the dictionary's enumeration
            // order.
            foreach (string id in MonsterFactory.Built.Keys)   // anything else
                if (seen.Add(id)) order.Add(id);

            return order;
        }

        /// <summary>The tip group a mod monster belongs to.</summary>
        static string GroupOf(string id)
        {
            string group;
            // Tip groups are keyed by the prefixed id, so "Bat" is looked up as "ModBat". An id
            // with no group gives null.
            return TipRegistry.Group.TryGetValue("Mod" + id, out group) ? group : null;
        }

        static void AddFromTips(List<string> order, HashSet<string> seen, string group)
        {
            foreach (string tip in TipRegistry.VaultOrder)
            {
                // Only tips named with the "Mod" prefix are mod monsters. Dropping the three
                // prefix letters gives the Built key.
                if (tip == null || !tip.StartsWith("Mod", StringComparison.Ordinal)) continue;

                string g;
                // With a group given, tips that are in another group or in no group at all are
                // skipped.
                if (group != null && (!TipRegistry.Group.TryGetValue(tip, out g) || g != group)) continue;

                string id = tip.Substring(3);
                if (MonsterFactory.Built.ContainsKey(id) && seen.Add(id)) order.Add(id);
            }
        }

        sealed class Info { public string name; public string desc; public Info(string n, string d) { name = n; desc = d; } }

        static Info Lookup(string id)
        {
            // Lookup order: a Vault line, then a registered "Monsters" vault entry, then the tip
            // registry's vault pair, then the monster tip, and finally the id split into words
            // with no text.
            foreach (var line in Vault.MonsterLines)
                if (line.id == id) return new Info(line.name, line.line);

            var se = Registered("Monsters", id);
            if (se != null && !string.IsNullOrEmpty(se.name)) return new Info(se.name, se.text ?? string.Empty);

            KeyValuePair<string, string> vault;
            if (TipRegistry.Vault.TryGetValue("Mod" + id, out vault) && !string.IsNullOrEmpty(vault.Key))
                return new Info(vault.Key, vault.Value);

            MonsterTip tip;
            if (TipRegistry.TryGet("Mod" + id, out tip) && !string.IsNullOrEmpty(tip.name))
            {
                FurtherCore.Log.LogWarning("Library: no vault text for " + id + ", using its monster tip");
                // Joins the attack with the special, leaving out a special that is empty or starts
                // with "none". For example, "Bites" and "Poison" give "Bites. Poison".
                string desc = tip.attack + (string.IsNullOrEmpty(tip.special) || tip.special.StartsWith("none") ? "" : ". " + tip.special);
                return new Info(tip.name, desc);
            }

            FurtherCore.Log.LogWarning("Library: no vault text for " + id);
            // For example, id "FireBat" becomes the name "Fire Bat" with an empty text.
            return new Info(Words(id), string.Empty);
        }

        /// <summary>Which of a sheet's clips is the object's picture: Portrait, then Vault, then
        /// Idle, whichever exists first.</summary>
        public static string PictureAnim(SpriteSheet sh)
        {
            if (sh == null) return null;
            // Clips are tried in this fixed order; the first one the sheet has wins, and a sheet
            // with none of them gives null.
            foreach (string clip in new[] { "Portrait", "Vault", "Idle" })
                if (sh.Has(clip)) return clip;
            return null;
        }

        /// <summary>
        /// A mod monster's vault name and text, by the same lookup its entry uses.
        /// </summary>
        public static void MonsterInfo(string id, out string name, out string text)
        {
            var info = Lookup(id);
            name = info.name;
            text = info.desc;
        }

        static VaultRegistry.Entry Registered(string category, string id)
        {
            foreach (var e in VaultRegistry.Entries)
            {
                if (e == null || e.category != category) continue;
                // Matches the id with or without the "Mod" prefix, and the first match in registry
                // order wins.
                if (e.id == id || e.id == "Mod" + id) return e;
            }
            return null;
        }

        // ===== category pages ===============================================================

        /// <summary>A mod category's page entries, or the secret pages for the secrets category.</summary>
        public static List<SystemLibrary.LibraryEntry> EntriesOf(VaultCategory c)
        {
            if (c == null) return s_none;
            // The secrets category returns the live SecretList itself, not a copy.
            if (c.secrets) return SecretList;
            List<SystemLibrary.LibraryEntry> list;
            return s_pages.TryGetValue(c, out list) ? list : s_none;
        }

        /// <summary>The mod's pages for a category, page alongside entry.</summary>
        public static List<KeyValuePair<VaultPage, SystemLibrary.LibraryEntry>> PagesOf(VaultCategory c)
        {
            var list = new List<KeyValuePair<VaultPage, SystemLibrary.LibraryEntry>>();
            foreach (var e in EntriesOf(c))
            {
                PageInfo p;
                // Only entries with page info are paired. Secret pages have none, so the secrets
                // category pairs nothing here.
                if (s_pageInfo.TryGetValue(e, out p)) list.Add(new KeyValuePair<VaultPage, SystemLibrary.LibraryEntry>(p.page, e));
            }
            return list;
        }

        static int AddPages(List<SystemLibrary.LibraryEntry> list, Dictionary<string, SystemLibrary.LibraryEntry> dict,
            List<string> users)
        {
            int added = 0;
            foreach (var c in Vault.Categories)
            {
                // The secrets category and categories with no page source get no list here.
                // EntriesOf then gives them SecretList or the empty list.
                if (c.secrets || c.pages == null) continue;
                var mine = new List<SystemLibrary.LibraryEntry>();
                // The list is stored before the pages are read, so a category whose source throws
                // or returns null still has an empty list.
                s_pages[c] = mine;
                // Page names must be unique within a category, ignoring case.
                var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                IEnumerable<VaultPage> ps;
                // A page source that throws is logged, and the build moves on to the next
                // category.
                try { ps = c.pages(); }
                catch (Exception e) { FurtherCore.Log.LogError("Vault " + c.label + " pages: " + e); continue; }
                if (ps == null) continue;

                foreach (var p in ps)
                {
                    var e = AddPage(list, dict, users, used, c, p);
                    if (e != null) { mine.Add(e); added++; }
                }
            }
            return added;
        }

        static SystemLibrary.LibraryEntry AddPage(List<SystemLibrary.LibraryEntry> list,
            Dictionary<string, SystemLibrary.LibraryEntry> dict, List<string> users, HashSet<string> names,
            VaultCategory cat, VaultPage p)
        {
            // Pages without an id or a name are dropped. So is a name already used in the
            // category, for example "Lore" after "lore".
            if (p == null || string.IsNullOrEmpty(p.id) || string.IsNullOrEmpty(p.name)) return null;
            if (!names.Add(p.name)) return null;

            // the page's key: its kind and id
            var id = KeyName("ModVault" + p.kind, p.id);
            // The holder object's name is the key itself, so Key on it with an empty type gives
            // exactly this id.
            var holder = Holder(id);

            var e = new SystemLibrary.LibraryEntry
            {
                m_prefab = holder,
                m_type = string.Empty,
                m_name = p.name,
                m_description = p.text ?? string.Empty,
                m_portrait = PageClip(p.art, "ModVault_" + holder.name),
                m_startFound = true,
            };
            // If another entry already holds this key, the page is dropped and gets no page info.
            if (!Add(list, dict, e, users)) return null;

            // The description is stored before RefreshPages can add lock text, so later refreshes
            // always start from the page's own text.
            s_pageInfo[e] = new PageInfo { cat = cat, page = p, text = e.m_description };
            return e;
        }

        /// <summary>A prefix followed by the letters and digits of an id: a safe object name.</summary>
        static string KeyName(string prefix, string id)
        {
            // Keeps only letters and digits from the id. For example, prefix "ModVaultLore" and id
            // "old-map 2" give "ModVaultLoreoldmap2".
            var sb = new System.Text.StringBuilder(prefix);
            foreach (char c in id) if (char.IsLetterOrDigit(c)) sb.Append(c);
            return sb.ToString();
        }

        // one inactive, persistent holder for every page's object
        static GameObject s_vaultHolder;

        static GameObject Holder(string name)
        {
            // The root is created once and reused by every later page and secret.
            if (s_vaultHolder == null)
            {
                s_vaultHolder = new GameObject("CrawlMod_VaultEntries");
                // The root is inactive, so its children stay inactive too. DontDestroyOnLoad keeps
                // them alive across scene loads while entries point at them.
                s_vaultHolder.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(s_vaultHolder);
            }
            var o = new GameObject(name);
            o.transform.SetParent(s_vaultHolder.transform, false);
            return o;
        }

        static exSpriteAnimClip PageClip(string art, string clipName)
        {
            var sh = string.IsNullOrEmpty(art) ? null : SpriteSheets.Get(art);
            // A sheet counts only when its atlas has a texture. Otherwise the page gets no
            // portrait.
            if (sh == null || sh.atlas == null || sh.atlas.texture == null) return null;
            string anim = PictureAnim(sh);
            var clip = anim != null ? SpriteSheets.MakeClip(sh, anim, null, clipName) : null;
            // Set to loop, so an animated picture keeps playing in the panel.
            if (clip != null) clip.wrapMode = WrapMode.Loop;
            return clip;
        }

        /// <summary>True while a page is locked: by its own condition, or by an unlock not yet
        /// earned.</summary>
        public static bool IsLocked(SystemLibrary.LibraryEntry e)
        {
            PageInfo p;
            if (e == null || !s_pageInfo.TryGetValue(e, out p)) return false;
            // A page's own condition takes priority over an unlock. A condition that throws counts
            // as unlocked.
            if (p.page.locked != null) { try { return p.page.locked(); } catch { return false; } }
            // With neither a condition nor an unlock, the page is never locked.
            return p.page.unlock != null && !Unlocks.IsUnlocked(p.page.unlock);
        }

        /// <summary>Re-reads a category's pages: a portrait clip that is gone is made again, and a
        /// page locked by an unlock shows that unlock's progress.</summary>
        public static void RefreshPages(VaultCategory c)
        {
            foreach (var e in EntriesOf(c))
            {
                PageInfo p;
                if (!s_pageInfo.TryGetValue(e, out p)) continue;

                // A portrait clip that is no longer alive is rebuilt from the page's art.
                if (!VaultGrid.Alive(e.m_portrait)) e.m_portrait = PageClip(p.page.art, "ModVault_" + p.page.kind + p.page.id);

                string text = p.text;
                // For example, a locked page whose unlock is titled "Deep Dive" reads "LOCKED:
                // Deep Dive", then the progress line, then the page's own text.
                if (IsLocked(e) && p.page.unlock != null)
                {
                    var rec = Unlocks.Find(p.page.unlock);
                    text = "LOCKED" + (rec != null && !string.IsNullOrEmpty(rec.title) ? ": " + rec.title : "")
                           + "\n" + Unlocks.ProgressText(p.page.unlock) + "\n" + text;
                }
                // Written every time, so a page that has been unlocked drops its lock lines on the
                // next refresh.
                e.m_description = text;
            }
        }

        /// <summary>Whether any page of a category is still unread.</summary>
        public static bool HasNew(VaultCategory c)
        {
            // The secrets category only counts found secrets. For other categories, an exception
            // from IsNew makes the result false.
            if (c != null && c.secrets) return SecretsHaveNew();
            try { foreach (var e in EntriesOf(c)) if (e.IsNew(string.Empty)) return true; } catch { }
            return false;
        }

        /// <summary>Checks every category's pages: names, keys, texts and pictures.</summary>
        public static void SelfCheck(Action<string> bad)
        {
            foreach (var c in Vault.Categories)
            {
                if (c.secrets) continue;
                // Names are compared ignoring case. Keys are the holder objects' names, and
                // pictures are tracked by art name, so two pages sharing art are reported.
                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var keys = new HashSet<string>();
                var arts = new HashSet<string>();
                foreach (var kv in PagesOf(c))
                {
                    var p = kv.Key;
                    var e = kv.Value;
                    string where = c.label + " " + p.kind + " " + p.id;

                    if (string.IsNullOrEmpty(e.m_name)) bad(where + ": no name");
                    if (!names.Add(e.m_name ?? "")) bad(where + ": name '" + e.m_name + "' used twice");
                    if (e.m_prefab == null || !keys.Add(e.m_prefab.name)) bad(where + ": missing or repeated key");
                    if (string.IsNullOrEmpty(p.text)) bad(where + ": no text");
                    if (!string.IsNullOrEmpty(p.art))
                    {
                        if (!arts.Add(p.art)) bad(where + ": picture " + p.art + " also used by another page");
                        var sh = SpriteSheets.Get(p.art);
                        // The portrait's first frame must come from the page's own sheet atlas. A
                        // sheet that cannot be found is not checked.
                        if (sh != null && (e.m_portrait == null || e.m_portrait.frameInfos.Count == 0
                            || e.m_portrait.frameInfos[0].atlas != sh.atlas)) bad(where + ": picture clip is not " + p.art);
                    }
                }
                // A category can add checks of its own, which report through the same callback.
                if (c.selfCheck != null) c.selfCheck(bad);
            }
        }

        // ===== other mods' entries ==========================================================

        internal static void AddExtra(GameObject prefab, string name, string description, exSpriteAnimClip portrait,
            Vector2 portraitOffset, bool isObject)
        {
            if (prefab == null) return;
            // Objects keep their name and text exactly as given; everything else is trimmed.
            var x = new Extra { prefab = prefab, name = isObject ? name : Strip(name), desc = isObject ? description : Strip(description),
                portrait = portrait, offset = portraitOffset, obj = isObject };
            // Kept in s_extra even when added at once, so a rebuild for a new library instance
            // adds it again.
            s_extra.Add(x);
            // Added immediately only when a library has already been built. Otherwise AddAll adds
            // it later.
            if (s_lib != null) AddExtra(s_lib, x);
        }

        static void AddExtra(SystemLibrary lib, Extra x)
        {
            // Returns until AddAll has captured the library's list and dictionary.
            if (s_lists == null || s_dict == null) return;
            var e = new SystemLibrary.LibraryEntry
            {
                m_prefab = x.prefab,
                m_type = string.Empty,
                m_name = string.IsNullOrEmpty(x.name) ? Words(x.prefab.name.StartsWith("Mod") ? x.prefab.name.Substring(3) : x.prefab.name) : x.name,
                m_description = x.desc ?? string.Empty,
                m_portrait = x.portrait,
                m_portraitOffset = x.offset,
                m_startFound = false,
            };
            if (!Add(s_lists, s_dict, e, s_users)) return;
            // Entries Add rejected are not listed, so a clashing key leaves neither list changed.
            if (x.obj) lib.m_props.Add(e); else lib.m_items.Add(e);
            ApplyPending();          // a save already holding this entry's record
        }

        /// <summary>How many extra entries were added as objects.</summary>
        public static int ExtraObjects
        {
            get
            {
                int n = 0;
                foreach (var x in s_extra) if (x.obj) n++;
                return n;
            }
        }

        // ===== secrets ======================================================================

        static readonly Dictionary<SystemLibrary.LibraryEntry, string> s_secretOf =
            new Dictionary<SystemLibrary.LibraryEntry, string>();
        /// <summary>
        /// One page per secret id. SyncSecrets skips ids already here, so repeated syncs only add
        /// new secrets.
        /// </summary>
        static readonly Dictionary<string, SystemLibrary.LibraryEntry> s_pageOf =
            new Dictionary<string, SystemLibrary.LibraryEntry>();
        /// <summary>
        /// Keyed by secret id, with "#sil" added for the silhouette, so the found picture and the
        /// silhouette are cached separately.
        /// </summary>
        static readonly Dictionary<string, exSpriteAnimClip> s_secretClip =
            new Dictionary<string, exSpriteAnimClip>();

        /// <summary>The mod's secrets, in the game's own order.</summary>
        public static readonly List<SystemLibrary.LibraryEntry> SecretList =
            new List<SystemLibrary.LibraryEntry>();

        /// <summary>The secret an entry is, or null.</summary>
        public static string SecretOf(SystemLibrary.LibraryEntry e)
        {
            string id;
            return e != null && s_secretOf.TryGetValue(e, out id) ? id : null;
        }

        /// <summary>Makes sure every registered secret has a page, and that the page list is in
        /// the secrets' order.</summary>
        public static void SyncSecrets()
        {
            if (s_lists == null || s_dict == null) return;
            // The found handler is set only when none is set, so an existing handler is kept.
            if (Secrets.OnFound == null) Secrets.OnFound = OnSecretFound;

            foreach (var se in Secrets.All)
            {
                // Secrets without an id, or that already have a page, are skipped.
                if (se == null || string.IsNullOrEmpty(se.id) || s_pageOf.ContainsKey(se.id)) continue;

                // Each secret gets its own child object named "ModSecret" plus the id's letters
                // and digits, and that name is the page's key.
                var holder = Holder(KeyName("ModSecret", se.id));
                var e = new SystemLibrary.LibraryEntry
                {
                    m_prefab = holder,
                    m_type = string.Empty,
                    m_name = se.name,
                    m_description = se.text,
                    m_startFound = true,
                };
                // A secret whose key is already taken gets no page, so it is tried again on the
                // next sync.
                if (!Add(s_lists, s_dict, e, s_users)) continue;

                s_secretOf[e] = se.id;
                s_pageOf[se.id] = e;

                // new only once found
                foreach (var d in e.m_usersSyncData.Values)
                    d.m_new = Secrets.IsFound(se.id);
            }

            // The list is rebuilt in the order Secrets.Ordered gives. Secrets without a page are
            // left out.
            SecretList.Clear();
            foreach (var se in Secrets.Ordered())
            {
                SystemLibrary.LibraryEntry e;
                if (s_pageOf.TryGetValue(se.id, out e)) SecretList.Add(e);
            }
            RefreshSecrets();
        }

        /// <summary>Brings every page up to date with the secret it stands for: its name, text
        /// and picture once found, its hidden title, riddle and silhouette before.</summary>
        public static void RefreshSecrets()
        {
            foreach (var e in SecretList)
            {
                var se = Secrets.Find(SecretOf(e));
                if (se == null) continue;

                bool found = Secrets.IsFound(se.id);

                // secret pages are always listed
                foreach (var d in e.m_usersSyncData.Values) d.m_found = true;

                // Before the secret is found, the page shows its group's hidden title, its riddle
                // and rarity, and a silhouette.
                e.m_name = found ? se.name : Secrets.HiddenTitle(se.group);
                e.m_description = found ? se.text : se.riddle + "\n" + se.rarity;
                // SecretClip caches both forms, so flipping between them reuses live clips.
                e.m_portrait = SecretClip(se, !found);
            }
        }

        static void OnSecretFound(string id)
        {
            SystemLibrary.LibraryEntry e;
            // An unknown id triggers a sync first. If it still has no page, nothing is marked.
            if (!s_pageOf.TryGetValue(id, out e))
            {
                SyncSecrets();                       // a secret registered after the vault was built
                if (!s_pageOf.TryGetValue(id, out e)) return;
            }
            // Marked new for every user who has sync data on the entry.
            foreach (var d in e.m_usersSyncData.Values) d.m_new = true;
            RefreshSecrets();
            // Refreshing the library's new-entry state is attempted, and any exception from it is
            // ignored.
            try { SystemLibrary.UpdateHasNewEntries(); } catch { }
        }

        /// <summary>Whether any found secret page is still unread.</summary>
        public static bool SecretsHaveNew()
        {
            try
            {
                // Only found secrets count as unread, and any exception makes the result false.
                foreach (var e in SecretList)
                    if (Secrets.IsFound(SecretOf(e)) && e.IsNew(string.Empty)) return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// A secret page's portrait: the secret's own icon sheet picture, or its silhouette while
        /// the secret is undiscovered; failing that the VaultIcons NoArt or Undiscovered slot, or
        /// null if even that sheet is missing. Clips are cached per secret while they are alive.
        /// </summary>
        static exSpriteAnimClip SecretClip(SecretDef se, bool silhouette)
        {
            // For example, secret "Gem" caches its picture as "Gem" and its silhouette as
            // "Gem#sil".
            string key = se.id + (silhouette ? "#sil" : "");
            exSpriteAnimClip done;
            // A cached clip is reused only while it is still alive; otherwise a new one is built.
            if (s_secretClip.TryGetValue(key, out done) && VaultGrid.Alive(done)) return done;
            exSpriteAnimClip clip = null;

            var sh = string.IsNullOrEmpty(se.iconSheet) ? null : SpriteSheets.Get(se.iconSheet);
            if (sh != null && sh.atlas != null && sh.atlas.texture != null)
            {
                string anim = PictureAnim(sh);
                if (anim != null)
                {
                    // A found secret gets a looping clip of its picture. A silhouette is made from
                    // that picture's first frame.
                    if (!silhouette)
                    {
                        clip = SpriteSheets.MakeClip(sh, anim, null, "ModSecret_" + se.id);
                        if (clip != null) clip.wrapMode = WrapMode.Loop;
                    }
                    else clip = Silhouette.Clip(sh, sh.Anim(anim).frames[0], "ModSecretSil_" + se.id);
                }
            }

            if (clip == null)
            {
                // no picture of its own: the VaultIcons NoArt (found) or Undiscovered (not) slot
                var sheet = SpriteSheets.Get("VaultIcons");
                // The fallback requires the sheet to have an "Undiscovered" slot, then uses either
                // "Undiscovered" or "NoArt".
                if (sheet != null && sheet.Has("Undiscovered"))
                    clip = SpriteSheets.MakeClip(sheet, silhouette ? "Undiscovered" : "NoArt", null, "ModSecretIcon_" + se.id);
            }

            // The result is cached even when it is null.
            s_secretClip[key] = clip;
            return clip;
        }

        /// <summary>
        /// Null and empty strings are returned unchanged; everything else is trimmed.
        /// </summary>
        static string Strip(string s) { return string.IsNullOrEmpty(s) ? s : s.Trim(); }

        static string Words(string id)
        {
            if (string.IsNullOrEmpty(id)) return id;
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < id.Length; i++)
            {
                // A space goes before each capital that follows a non-capital. For example,
                // "BigSlimeKing" becomes "Big Slime King", and "HPBar" stays "HPBar".
                if (i > 0 && char.IsUpper(id[i]) && !char.IsUpper(id[i - 1])) sb.Append(' ');
                sb.Append(id[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The portrait offset that centres a monster's first Run frame in the panel's picture,
        /// from the frame's bounds on its sheet and the sprite's anchor and offset.
        /// </summary>
        static Vector2 PortraitOffset(Player p)
        {
            try
            {
                var sprite = p.GetComponent<exSprite>();
                var run = R.Get<exSpriteAnimClip>(p, "m_animationRun");
                // If the sprite or the Run clip has no frames, the offset is zero. The same holds
                // below for an unknown sheet, an index out of range or missing bounds.
                if (sprite == null || run == null || run.frameInfos == null || run.frameInfos.Count == 0) return Vector2.zero;

                var fi = run.frameInfos[0];
                var sheet = SpriteSheets.ByAtlas(fi.atlas);
                if (sheet == null || fi.atlas.elements == null || fi.index < 0 || fi.index >= fi.atlas.elements.Length)
                    return Vector2.zero;

                int x, y, w, h;
                if (!MonsterFactory.Bounds(sheet, fi.index, out x, out y, out w, out h)) return Vector2.zero;

                var el = fi.atlas.elements[fi.index];
                float tw = el.trimRect.width, th = el.trimRect.height;
                // The anchor's number picks a column, anchor % 3, and a row, anchor / 3 clamped to
                // 0 through 2. For example, anchor 4 gives ax 0.5 and ay 0.5.
                int anchor = (int)sprite.anchor;
                float ax = new float[] { 0f, 0.5f, 1f }[anchor % 3];
                float ay = new float[] { 1f, 0.5f, 0f }[Mathf.Clamp(anchor / 3, 0, 2)];
                // Only a bottom-centre anchor shifts the picture, by half the trimmed height.
                float vAdj = sprite.anchor == exPlane.Anchor.BotCenter ? -th * 0.5f : 0f;

                // For example, bounds x 10, y 20, w 30, h 40 give rx -25 and ry -41. A 64 by 64
                // trim with anchor 4 then gives (7, -9), before the sprite offset is subtracted.
                float rx = Mathf.Round(0f - (x + w * 0.5f));
                float ry = Mathf.Round(-1f - (y + h * 0.5f));
                return new Vector2(rx + tw * ax, ry + th * ay) - sprite.offset - new Vector2(0f, vAdj);
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Library portrait " + p.name + ": " + e.Message); return Vector2.zero; }
        }

        // ===== save records ==================================================================

        /// <summary>
        /// Reads a user's saved records for mod entries that are not in the library yet and keeps
        /// them until the entries exist. Each record is matched by its saved name.
        /// </summary>
        internal static void OnLoaded(SystemLibrary lib, SaveHelper file)
        {
            // Once entries are built into this very library, its own load handles mod records, so
            // nothing is kept here.
            if (ReferenceEquals(s_registeredInto, lib) && HasModEntries && s_lists != null) return;
            var uid = file.GetUserData();
            if (uid == null) return;
            string user = uid.GetUid();
            if (string.IsNullOrEmpty(user)) return;

            var dict = R.Get<Dictionary<string, SystemLibrary.LibraryEntry>>(lib, "m_entries");
            int count = 0;
            // count starts at 0, and Sync reads the save's record count into it.
            file.Sync("lib.count", ref count);

            // replaced, never added to
            s_pending.Remove(user);
            // Created only when a record is kept, so a save with no pending mod records leaves no
            // entry for this user.
            Dictionary<string, SavedRec> recs = null;

            for (int i = 0; i < count; i++)
            {
                string ext = "lib." + i;
                string nameKey = null;
                file.Sync(ext + ".nm", ref nameKey);
                // Only names with the "Mod" prefix that the library cannot resolve yet are kept.
                if (string.IsNullOrEmpty(nameKey) || !nameKey.StartsWith("Mod")) continue;
                if (dict != null && dict.ContainsKey(nameKey)) continue;   // already in the library

                // These defaults are in place before each field is read from the save.
                var rec = new SavedRec { found = false, isNew = true };
                file.Sync(ext + ".f", ref rec.found);
                file.Sync(ext + ".n", ref rec.isNew);
                file.Sync(ext + ".hs", ref rec.high);
                file.Sync(ext + ".ls", ref rec.last);
                if (recs == null) { recs = new Dictionary<string, SavedRec>(); s_pending[user] = recs; }
                recs[nameKey] = rec;
            }

            if (recs != null)
                FurtherCore.Log.LogInfo("Library: kept " + recs.Count + " mod records from " + user + "'s save until the entries exist");
        }

        /// <summary>
        /// Puts pending records onto any entries that exist now, and drops the records applied.
        /// </summary>
        static void ApplyPending()
        {
            // Returns at once when no save has left records waiting.
            if (s_pending.Count == 0) return;
            int done = 0;

            foreach (var userRecs in s_pending)
            {
                string user = userRecs.Key;

                // applied records are removed after the scan
                var names = new List<string>();
                // Removing from a Dictionary while enumerating it would throw an
                // InvalidOperationException, so the names are collected and removed after the
                // scan.
                foreach (var rec in userRecs.Value)
                {
                    SystemLibrary.LibraryEntry e;
                    // s_keys holds only mod keys, so a record waits until an entry with its name
                    // is added.
                    if (!s_keys.TryGetValue(rec.Key, out e)) continue;

                    // Sync data is created for users the entry did not know when it was built.
                    if (!e.m_usersSyncData.ContainsKey(user)) e.CreateSyncData(user);

                    var sync = e.m_usersSyncData[user];
                    sync.m_found = rec.Value.found;
                    sync.m_new = rec.Value.isNew;

                    var m = e as SystemLibrary.LibraryEntryMonster;
                    // Scores are written only to monster entries that already hold score data for
                    // this user.
                    if (m != null && m.m_usersMonsterSyncData.ContainsKey(user))
                    {
                        m.m_usersMonsterSyncData[user].m_highScore = rec.Value.high;
                        m.m_usersMonsterSyncData[user].m_lastScore = rec.Value.last;
                    }

                    names.Add(rec.Key);
                    done++;
                }

                // Records that were not applied stay pending for later additions, such as extras
                // added through ApplyPending.
                foreach (var name in names) userRecs.Value.Remove(name);
            }

            if (done > 0) FurtherCore.Log.LogInfo("Library: restored " + done + " saved mod entry records");
        }

        /// <summary>
        /// Replacement for the library's completion stats update: the same ratios, over vanilla
        /// entries only. Returns whether the original should still run.
        /// </summary>
        internal static bool UpdateCompletionVanillaOnly(SystemLibrary lib, string userUid)
        {
            // The reflection lookups are made on the first call and reused afterwards.
            if (s_getStats == null)
            {
                s_getStats = AccessTools.Method(typeof(SystemLibrary), "GetCompletionStats");
                var t = AccessTools.Inner(typeof(SystemLibrary), "CompletionStats");
                s_fRatio = AccessTools.Field(t, "m_completionRatio");
                s_fRatioW = AccessTools.Field(t, "m_completionRatioWeapons");
                s_fRatioC = AccessTools.Field(t, "m_completionRatioChallenges");
                s_fCountC = AccessTools.Field(t, "m_completionCountChallenges");
            }

            var stats = s_getStats.Invoke(lib, new object[] { userUid });
            if (stats == null)
            {
                UnityEngine.Debug.LogError("Unable to update completion stats for user " + userUid);
                // Returning true lets the library's own update run when no stats object is
                // available.
                return true;
            }

            // all entries
            var lists = R.Get<List<SystemLibrary.LibraryEntry>>(lib, "m_entryList");
            int found = 0, total = 0;
            // Counts only non-mod entries. For example, 40 vanilla entries with 30 found give a
            // ratio of 0.75.
            foreach (var e in lists)
            {
                if (!s_mod.Contains(e)) { total++; if (e.IsFound(userUid)) found++; }
            }
            s_fRatio.SetValue(stats, (float)found / (float)total);

            // weapons
            found = 0; total = 0;
            foreach (var e in lib.m_weapons)
            {
                if (!s_mod.Contains(e)) { total++; if (e.IsFound(userUid)) found++; }
            }
            s_fRatioW.SetValue(stats, (float)found / (float)total);

            // monsters
            int done = 0; total = 0;
            foreach (var m in lib.m_monsters)
            {
                // A vanilla monster counts as done once its high score reaches its target.
                if (!s_mod.Contains(m)) { total++; if (m.GetHighScore(userUid) >= m.m_targetScore) done++; }
            }
            s_fCountC.SetValue(stats, done);
            s_fRatioC.SetValue(stats, (float)done / (float)total);

            // Achievements are checked against the stats that were just written.
            SystemAchievements.Check();
            // Returning false skips the library's own update, so the vanilla-only ratios stay in
            // place.
            return false;
        }

        // reflection cached for the replacement
        static MethodInfo s_getStats;
        /// <summary>
        /// Filled on the first call to the completion replacement.
        /// </summary>
        static FieldInfo s_fRatio, s_fRatioW, s_fRatioC, s_fCountC;
    }
}
