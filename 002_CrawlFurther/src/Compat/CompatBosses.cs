/*
 * Detects which boss mods are running through BepInEx's plugin table. It sorts a Boss into the
 * game's own, the ones this mod built, and everyone else's. It reads the current encounter's
 * private boss and room fields through Harmony field references. SelfCheck is the report entry
 * point: it notes each running boss plugin and each outside Harmony owner of CalcNextBoss, and
 * stops there if there are none. Otherwise it lists the kit's bosses, the CalcNextBoss postfix
 * order and the methods both sides patch, sending warnings to bad and facts to note.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using BepInEx.Configuration;
using CrawlFurther.Monsters;

namespace CrawlFurther.Compat
{
    /// <summary>
    /// Boss mods: Crawl Custom Bosses and CrawlBossKit. Tells the game's bosses, this mod's
    /// bosses and bosses added by other mods apart, and checks how the patches get along.
    /// </summary>
    public static class CompatBosses
    {
        public const string KitGuid = "com.zac.crawlbosskit";
        public const string LabyrinthGuid = "com.zac.labyrinthboss";

        /// <summary>
        /// Plugin GUIDs looked up in BepInEx's plugin table. Present reports only on these ids,
        /// while SelfCheck also picks up other mods through their CalcNextBoss patches.
        /// </summary>
        private static readonly string[] s_knownGuids = new string[] {
            "com.zac.crawlbosskit", "com.zac.labyrinthboss",
            "com.zac.boss.cthulhu", "com.zac.boss.dragon", "com.zac.boss.goblinking",
            "com.zac.boss.kraken", "com.zac.boss.wizard",
        };
        /// <summary>
        /// Typed accessors to BossEncounter's private prefab boss and arena room, created once with
        /// the class and shared by EncounterBoss and IsBossArena.
        /// </summary>
        private static readonly AccessTools.FieldRef<BossEncounter, Boss> s_encounterBoss =
            AccessTools.FieldRefAccess<BossEncounter, Boss>("m_prefabBoss");
        private static readonly AccessTools.FieldRef<BossEncounter, Room> s_encounterRoom =
            AccessTools.FieldRefAccess<BossEncounter, Room>("m_bossRoom");
        /// <summary>
        /// Looked up by name and may be null; ForeignBossOwners then returns an empty list and
        /// CheckBossPickOrder reports the method as unpatched.
        /// </summary>
        private static readonly MethodInfo m_calcNextBoss =
            AccessTools.Method(typeof(SystemGame), "CalcNextBoss");

        /// <summary>True if one of the known boss mods is loaded and running.</summary>
        public static bool Present
        {
            get
            {
                foreach (string guid in s_knownGuids)
                    if (Loaded(guid) != null)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// A plugin counts only if it is in the chainloader's table and has a live instance, so one
        /// that is listed but was never instantiated gives null.
        /// </summary>
        private static PluginInfo Loaded(string guid)
        {
            PluginInfo info;
            return Chainloader.PluginInfos.TryGetValue(guid, out info) && info != null && info.Instance != null ? info : null;
        }

        /// <summary>True if the boss is one of the game's own bosses.</summary>
        public static bool IsVanillaBoss(Boss boss)
        {
            if (boss == null)
                return false;
            // Compares by reference against the game's boss array in Constants. Any exception
            // while reading it is swallowed, so the boss is then reported as not the game's.
            try
            {
                Boss[] all = Singleton<Constants>.Get.m_bosses;
                if (all != null)
                    foreach (Boss b in all)
                        if (b == boss)
                            return true;
            }
            catch { }
            return false;
        }

        /// <summary>A boss that is neither the game's own nor one this mod built.</summary>
        public static bool IsForeignBoss(Boss boss)
        {
            // A boss is foreign when it is in neither the game's array nor BossFactory.Built; null
            // is never foreign, and while Constants cannot be read, every boss this mod did not
            // build counts as foreign.
            return boss != null && !IsVanillaBoss(boss) && !BossFactory.Built.Contains(boss);
        }

        /// <summary>The boss behind the current encounter, this build's own or another mod's.</summary>
        public static Boss EncounterBoss
        {
            get
            {
                try
                {
                    // Gives null when there is no encounter or reading the field throws, so
                    // callers have to allow for null.
                    BossEncounter be = SystemLevel.GetBossEncounter();
                    return be != null ? s_encounterBoss(be) : null;
                }
                catch { return null; }
            }
        }

        /// <summary>True during an active boss fight against a boss another mod added.</summary>
        public static bool ForeignFight
        {
            get
            {
                try
                {
                    // IsForeignBoss returns false for a null boss, so a missing encounter also
                    // yields false here.
                    return SystemLevel.GetBossEncounterActive() && IsForeignBoss(EncounterBoss);
                }
                catch { return false; }
            }
        }

        /// <summary>True for the room a boss fight happens in, whether the game made it or another mod did.</summary>
        public static bool IsBossArena(Room room)
        {
            if (room == null)
                return false;
            // The game's own flag decides first; otherwise the room matches only if it is the
            // current encounter's room, which covers an arena set up without the flag.
            if (room.m_bossRoom)
                return true;
            try
            {
                BossEncounter be = SystemLevel.GetBossEncounter();
                return be != null && s_encounterRoom(be) == room;
            }
            catch { return false; }
        }

        /// <summary>The self-test section for boss mods. Warnings come back through <paramref name="bad" />.</summary>
        public static void SelfCheck(Action<string> bad, Action<string> note)
        {
            // Outside owners of CalcNextBoss join the same set as the running known plugins;
            // HashSet.Add returns false for an id already present, so no id is noted twice.
            List<string> foreignOwners = ForeignBossOwners();
            HashSet<string> loaded = new HashSet<string>();
            foreach (string guid in s_knownGuids)
            {
                PluginInfo info = Loaded(guid);
                if (info == null)
                    continue;
                loaded.Add(guid);
                note(info.Metadata.Name + " " + info.Metadata.Version + " (" + guid + ")");
            }
            foreach (string id in foreignOwners)
                if (loaded.Add(id))
                    note("another mod picks final bosses: Harmony id " + id);
            // With no known plugin and no outside CalcNextBoss owner, the kit, patch-order and
            // overlap scans are skipped entirely.
            if (loaded.Count == 0)
            {
                note("no other boss mod installed: nothing to check");
                return;
            }
            ListKitBosses(bad, note);
            CheckBossPickOrder(bad, note);
            // The collected ids become the "theirs" set, so a method counts as shared only when
            // one of these ids and this mod both patch it.
            SharedPatches(bad, note, loaded);
            note("  check by hand in game: docs/compat.md, Boss mods");
        }

        private static List<string> ForeignBossOwners()
        {
            List<string> ids = new List<string>();
            // Owners covers every patch kind on the method, not just postfixes. This mod's ids are
            // filtered out and repeats kept once, giving an empty list when nothing else touches
            // it.
            Patches patches = m_calcNextBoss != null ? HarmonyLib.Harmony.GetPatchInfo(m_calcNextBoss) : null;
            if (patches == null)
                return ids;
            foreach (string id in patches.Owners)
                if (!FurtherCore.IsOurHarmonyId(id) && !ids.Contains(id))
                    ids.Add(id);
            return ids;
        }

        /// <summary>CrawlBossKit registers kit bosses through a list on itself.</summary>
        private static void ListKitBosses(Action<string> bad, Action<string> note)
        {
            PluginInfo info = Loaded(KitGuid);
            if (info == null)
                return;
            try
            {
                // The kit is reached only by reflection: its type and its static Bosses property
                // are looked up by name in the plugin's own assembly, so a missing member ends in
                // the "not found" note.
                Type kitType = ((BaseUnityPlugin)info.Instance).GetType().Assembly.GetType("BossKit.Kit");
                PropertyInfo pBosses = kitType != null ? kitType.GetProperty("Bosses",
                    BindingFlags.Static | BindingFlags.Public) : null;
                IEnumerable bosses = pBosses != null ? pBosses.GetValue(null, null) as IEnumerable : null;
                if (bosses == null)
                {
                    note("  CrawlBossKit's boss list (BossKit.Kit.Bosses) not found: bosses not listed");
                    return;
                }
                int n = 0;
                // Each entry is read through public properties by name; missing ones come back
                // null and print as "?" or "-", so a partly different kit still lists.
                foreach (object pb in bosses)
                {
                    ++n;
                    object bossInfo = Prop(pb, "Info");
                    string tmpl = bossInfo != null ? Field(bossInfo, "TemplateName") as string : null;
                    object ready = Prop(pb, "Ready");
                    object failure = Prop(pb, "Failure");
                    // Equals(ready, true) holds only for a boxed true, so a null or non-bool Ready
                    // reads as not built; the failure text is appended only when present.
                    note("  kit boss " + (tmpl ?? "?") + ": " + (Equals(ready, true) ? "built" : "not built" + (failure != null ? " (" + failure + ")" : ""))
                        + ", mode " + Entry(Prop(pb, "Mode")) + ", weight " + Entry(Prop(pb, "Weight"))
                        + ", enabled " + Entry(Prop(pb, "Enabled")));
                    // A kit boss that IsForeignBoss rejects would be handled as the game's or this
                    // mod's own, and only that case is reported through bad.
                    Boss template = Prop(pb, "Template") as Boss;
                    if (template != null && !IsForeignBoss(template))
                        bad("kit boss " + tmpl + " is not recognised as another mod's boss");
                }
                note("  " + n + " kit boss(es) registered");
            }
            catch (Exception e)
            {
                // Failures while reading the kit go only to note, not to bad.
                note("  CrawlBossKit's bosses could not be read: " + e.Message);
            }
        }

        /// <summary>
        /// Lists the CalcNextBoss postfixes in the order Harmony runs them, and warns when another
        /// mod's postfix runs after the last of ours.
        /// </summary>
        private static void CheckBossPickOrder(Action<string> bad, Action<string> note)
        {
            Patches patches = m_calcNextBoss != null ? HarmonyLib.Harmony.GetPatchInfo(m_calcNextBoss) : null;
            if (patches == null)
            {
                note("  SystemGame.CalcNextBoss is not patched");
                return;
            }
            // GetSortedPatchMethods orders the postfixes as Harmony will run them, by priority and
            // before/after hints, which can differ from the order they were added in.
            List<MethodInfo> sorted = PatchProcessor.GetSortedPatchMethods(m_calcNextBoss, new List<Patch>(patches.Postfixes).ToArray());
            List<string> order = new List<string>();
            int lastOurs = -1, lastTheirs = -1;
            for (int i = 0; i < sorted.Count; ++i)
            {
                string owner = null;
                // The owner is found by matching the sorted method back to its Patch; a postfix
                // with no match keeps owner null and counts as another mod's.
                foreach (Patch p in patches.Postfixes)
                    if (p.PatchMethod == sorted[i])
                        owner = p.owner;
                bool ours = owner != null && FurtherCore.IsOurHarmonyId(owner);
                if (ours)
                    lastOurs = i;
                else
                    lastTheirs = i;
                order.Add(sorted[i].DeclaringType.Name + "." + sorted[i].Name + (ours ? " (ours)" : ""));
            }
            note("  CalcNextBoss postfixes in order: " + string.Join(", ", order.ToArray()));
            // Warns only when a postfix of ours exists and another mod's runs after the last of
            // ours. For example, the order A(ours), B(theirs) gives lastOurs 0 and lastTheirs 1,
            // so it warns. B, A gives 1 and 0, so it does not. With no postfix of ours, lastOurs
            // stays -1 and nothing is reported.
            if (lastOurs >= 0 && lastOurs < lastTheirs)
                bad("our CalcNextBoss postfix runs before another mod's: it could swap out their boss or be undone");
        }

        /// <summary>
        /// Patches from both mods on the same method. A prefix returning bool can cut the
        /// other mod's patches and the original off.
        /// </summary>
        private static void SharedPatches(Action<string> bad, Action<string> note, HashSet<string> theirs)
        {
            try
            {
                int both = 0;
                // GetAllPatchedMethods spans every Harmony instance, so each patched method in the
                // process is checked for an owner of ours alongside an owner from theirs.
                foreach (MethodBase m in HarmonyLib.Harmony.GetAllPatchedMethods())
                {
                    Patches pats = HarmonyLib.Harmony.GetPatchInfo(m);
                    if (pats == null)
                        continue;
                    bool ours = false, their = false;
                    foreach (string id in pats.Owners)
                    {
                        if (FurtherCore.IsOurHarmonyId(id))
                            ours = true;
                        else if (theirs.Contains(id))
                            their = true;
                    }
                    if (!ours || !their)
                        continue;
                    ++both;
                    bool theirsCanSkip = false;
                    // Only bool-returning prefixes from their side are flagged, since a void
                    // prefix has no way to skip the original.
                    foreach (Patch p in pats.Prefixes)
                        if (theirs.Contains(p.owner) && p.PatchMethod.ReturnType == typeof(bool))
                            theirsCanSkip = true;
                    note("  shared patch: " + m.DeclaringType.Name + "." + m.Name + (theirsCanSkip ? "  (theirs can skip it)" : ""));
                    // Each bool prefix of ours without a __runOriginal parameter is reported,
                    // because it cannot see that an earlier prefix already skipped the original,
                    // the way Patch_CrawlApiDeityUpdate checks it.
                    foreach (Patch p in pats.Prefixes)
                        if (FurtherCore.IsOurHarmonyId(p.owner) && p.PatchMethod.ReturnType == typeof(bool))
                        {
                            bool reads = false;
                            foreach (ParameterInfo arg in p.PatchMethod.GetParameters())
                                if (arg.Name == "__runOriginal")
                                    reads = true;
                            if (!reads)
                                bad("our prefix " + p.PatchMethod.DeclaringType.Name + " on " + m.DeclaringType.Name + "." + m.Name
                                    + " ignores __runOriginal");
                        }
                }
                note("  " + both + " method(s) patched by both");
            }
            catch (Exception e)
            {
                // Unlike the kit listing, a failure in this scan goes through bad and counts as a
                // problem.
                bad("patch overlap scan failed: " + e.Message);
            }
        }

        /// <summary>
        /// Prop and Field read a public instance member by name, giving null for a null object or a
        /// missing member instead of throwing.
        /// </summary>
        private static object Prop(object o, string name)
        {
            PropertyInfo p = o != null ? o.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance) : null;
            return p != null ? p.GetValue(o, null) : null;
        }
        private static object Field(object o, string name)
        {
            FieldInfo f = o != null ? o.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance) : null;
            return f != null ? f.GetValue(o) : null;
        }
        /// <summary>
        /// Shows a BepInEx config entry's current value as text, or "-" for anything that is not an
        /// entry or has no value.
        /// </summary>
        private static string Entry(object entry)
        {
            ConfigEntryBase conf = entry as ConfigEntryBase;
            return conf != null && conf.BoxedValue != null ? conf.BoxedValue.ToString() : "-";
        }
    }
}
