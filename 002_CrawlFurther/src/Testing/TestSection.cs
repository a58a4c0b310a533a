/*
 * Keeps a named group of test controls and lists, and switches on the game's own debug menu for
 * test mode. Enable first clears leftover debug settings, then calls the game's private
 * OnDebuggingEnabled through reflection. It then adds the game's unlock and library debug commands
 * to the menu, and Relabel tags the ones that change saved progress. SetActive then flips the
 * private enabled field directly, without rerunning the enable method. WipeKeyDown reads the key
 * chord for a wipe. The reflected members are looked up once, when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Testing
{
    internal sealed class TestSection
    {
        public readonly string Name;
        public readonly List<TestControl> Controls = new List<TestControl>();
        public readonly List<TestList> Lists = new List<TestList>();

        public TestSection(string name) { Name = name; }
    }

    internal static class VanillaDebug
    {
        internal static readonly MethodInfo OnEnabled =
            AccessTools.Method(typeof(SystemDebug), "OnDebuggingEnabled");
        internal static readonly FieldInfo EnabledField =
            AccessTools.Field(typeof(SystemDebug), "m_enabled");
        internal static readonly FieldInfo ItemsField =
            AccessTools.Field(typeof(SystemDebug), "m_menuItems");
        internal static readonly FieldInfo MenuPrefabField =
            AccessTools.Field(typeof(SystemDebug), "m_prefabDebugMenu");

        /// <summary>
        /// Suffix for commands that write progress; the two print commands have no entry in the map
        /// below, so they keep their plain names.
        /// </summary>
        private const string Writes = " (writes your save)";

        // only these write progress; the plain reads keep their name
        private static readonly Dictionary<string, string> s_labels = new Dictionary<string, string>
        {
            { "Unlocks 1. Unlock All", "Unlocks 1. Unlock All" + Writes },
            { "Unlocks 2. Clear Unlocks", "Unlocks 2. Clear Unlocks (erases your unlocks)" },
            { "Unlocks 3. Simulate Unlocks", "Unlocks 3. Simulate Unlocks (erases your unlocks)" },
            { "Library 1. Find All", "Library 1. Find All" + Writes },
            { "Library 2. Find Random 20", "Library 2. Find Random 20" + Writes },
            { "Library 3. Find Weapons", "Library 3. Find Weapons" + Writes },
            { "Library 4. Clear Found Entries", "Library 4. Clear Found Entries (erases your library)" }
        };

        internal static void Enable()
        {
            // With no SystemDebug, only a warning is logged and nothing else is set up.
            if (!SystemDebug.HasInstance())
            {
                FurtherCore.Log.LogWarning("Test mode: the game's SystemDebug is missing");
                return;
            }

            SystemDebug dbg = SystemDebug.Get;
            // Cleared before enabling, so no leftover setting is active once the menu is up.
            ClearDevSettings(dbg);

            // raises SystemDebug.m_enabled with the game's own method
            if (!SystemDebug.Enabled)
                OnEnabled.Invoke(dbg, null);

            // the game's own debug items, by the game's own calls
            if (Singleton<SystemUnlocks>.HasInstance())
            {
                SystemUnlocks unlocks = Singleton<SystemUnlocks>.Get;
                // Add skips commands already in the menu, so running Enable twice adds no
                // duplicates.
                Add("Unlocks", "Unlocks 1. Unlock All", unlocks.DebugUnlockAll);
                Add("Unlocks", "Unlocks 2. Clear Unlocks", unlocks.DebugClearUnlocks);
                Add("Unlocks", "Unlocks 3. Simulate Unlocks", unlocks.DebugPrintUnlockSimulation);
                Add("Unlocks", "Unlocks 4. Print Unlocks", unlocks.DebugPrintUnlocks);
            }
            if (Singleton<SystemLibrary>.HasInstance())
            {
                SystemLibrary library = Singleton<SystemLibrary>.Get;
                Add("Library", "Library 1. Find All", library.DebugFindAll);
                // Wrapped in a lambda because DebugFindRandom takes a count.
                Add("Library", "Library 2. Find Random 20", () => library.DebugFindRandom(20));
                Add("Library", "Library 3. Find Weapons", library.DebugFindAllWeapons);
                Add("Library", "Library 4. Clear Found Entries", library.DebugClearFoundEntries);
            }

            // Also tags matching items that were already in the menu under their plain names.
            Relabel();
        }

        internal static void SetActive(bool on)
        {
            // Does nothing when already in the requested state, and writes the field without
            // calling OnDebuggingEnabled again.
            if (!SystemDebug.HasInstance() || SystemDebug.Enabled == on) return;
            EnabledField.SetValue(SystemDebug.Get, on);
        }

        /// <summary>
        /// the unlock and library commands write progress. they keep their name with a
        /// warning attached.
        /// </summary>
        internal static void Relabel()
        {
            List<DebugMenuItem> items = Items();
            if (items == null) return;

            foreach (DebugMenuItem item in items)
            {
                string label;
                // Warning labels are not keys in the map, so running this again does not append a
                // second warning.
                if (item != null && item.m_name != null && s_labels.TryGetValue(item.m_name, out label))
                    item.m_name = label;
            }
        }

        private static List<DebugMenuItem> Items()
        {
            if (!SystemDebug.HasInstance()) return null;
            return ItemsField.GetValue(SystemDebug.Get) as List<DebugMenuItem>;
        }

        private static void Add(string type, string name, Action action)
        {
            List<DebugMenuItem> items = Items();
            // Both the plain name and the warning label count as already present, so an item
            // renamed by Relabel still blocks a second add.
            string label = s_labels.ContainsKey(name) ? s_labels[name] : name;
            // If the item list can't be read, nothing is added.
            if (items == null || items.Exists(delegate(DebugMenuItem i)
                {
                    return i != null && (i.m_name == name || i.m_name == label);
                })) return;

            SystemDebug.AddDebugItem(type, label, action);
        }

        /// <summary>
        /// clears the game's own debug settings, so none of them carries into a test session.
        /// </summary>
        private static void ClearDevSettings(SystemDebug dbg)
        {
            // Each cleared setting is named in one info line; nothing is logged when none was set.
            List<string> cleared = new List<string>();
            if (dbg.m_weaponOverride != null) { cleared.Add("forced weapon"); dbg.m_weaponOverride = null; }
            if (dbg.m_debugChallengeMode) { cleared.Add("challenge mode"); dbg.m_debugChallengeMode = false; }
            if (dbg.m_debugChallengeModePlayer != null) { cleared.Add("challenge player"); dbg.m_debugChallengeModePlayer = null; }
            if (dbg.m_debugTutorialMode) { cleared.Add("tutorial mode"); dbg.m_debugTutorialMode = false; }
            if (!string.IsNullOrEmpty(dbg.m_startAtTutorialSequence)) { cleared.Add("tutorial start point"); dbg.m_startAtTutorialSequence = null; }
            if (dbg.m_debugHeroBattle) { cleared.Add("hero battle"); dbg.m_debugHeroBattle = false; }
            if (dbg.m_debugHeroBattleOverride != null) { cleared.Add("hero battle scene"); dbg.m_debugHeroBattleOverride = null; }
            if (dbg.m_achievementPlayerReqDisabled) { cleared.Add("achievement player rules off"); dbg.m_achievementPlayerReqDisabled = false; }

            if (cleared.Count > 0)
                FurtherCore.Log.LogInfo("Test mode: cleared the game's debug settings: "
                    + string.Join(", ", cleared.ToArray()));
        }

        /// <summary>Tab held with Delete pressed, or with Left Shift held and U pressed</summary>
        internal static bool WipeKeyDown()
        {
            // Tab must be held, and Delete or U must go down in this frame, so holding the keys
            // fires only once.
            if (!Input.GetKey(KeyCode.Tab)) return false;
            return Input.GetKeyDown(KeyCode.Delete)
                || (Input.GetKeyDown(KeyCode.U) && Input.GetKey(KeyCode.LeftShift));
        }
    }
}
