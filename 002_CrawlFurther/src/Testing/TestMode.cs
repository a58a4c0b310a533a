using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using CrawlFurther.Compat;
using CrawlFurther.Diagnostics;
using UnityEngine;

namespace CrawlFurther.Testing
{
    /// <summary>
    /// Test mode. A panel for trying things without playing whole runs, with sections of
    /// actions, toggles, numbers, choices and lists registered by the core and by modules,
    /// and the game's own debug menu (Tab + `). Off by default, and off in online matches.
    /// </summary>
    public static class TestMode
    {
        const string ConfigFileName = "CrawlMod.Debug.cfg";
        const float MessageSeconds  = 6f;

        static ConfigEntry<bool>    s_on;
        static ConfigEntry<KeyCode> s_key;
        static bool s_read;
        static bool s_started;
        static int  s_slot = -1;
        static string s_message;
        static float  s_messageAt = -100f;

        internal static readonly List<TestSection> Sections = new List<TestSection>();

        /// <summary>Whether test mode is switched on in the config. Not whether it is Active.</summary>
        public static bool On
        {
            get { Read(); return s_on != null && s_on.Value; }
        }

        /// <summary>True in an online match, host or client.</summary>
        public static bool Online
        {
            get { return CompatOnline.IsHost || CompatOnline.IsClient; }
        }

        /// <summary>On, and not in an online match: the panel, the cheats and the menu all act on it.</summary>
        public static bool Active
        {
            get { return On && !Online; }
        }

        /// <summary>The key that opens and closes the panel.</summary>
        public static KeyCode PanelKey
        {
            get { Read(); return s_key == null ? KeyCode.F2 : s_key.Value; }
        }

        /// <summary>The line for the main menu and the message log when test mode is on, else null.</summary>
        public static string Banner
        {
            get
            {
                if (!On) return null;
                if (Online) return "Test mode is off online";
                return "Test mode on: "
                       + PanelKey + " opens the test panel, Tab + ` the game's debug menu";
            }
        }

        /// <summary>
        /// Who the tools act on. The player chosen on the panel while they are active; else
        /// the first active human player who is not the hero, else the first active non-hero.
        /// </summary>
        public static PlayerData Player
        {
            get
            {
                if (!Singleton<SystemPlayers>.HasInstance()) return null;

                if (s_slot >= 0)
                {
                    PlayerData chosen = SystemPlayers.GetPlayer(s_slot);
                    if (chosen != null && chosen.IsActive) return chosen;
                }

                PlayerData fallback = null;
                foreach (PlayerData p in SystemPlayers.GetPlayers())
                {
                    if (p == null || !p.IsActive || p.IsHero) continue;
                    if (p.IsHuman) return p;
                    if (fallback == null) fallback = p;
                }
                return fallback;
            }
        }

        internal static int Slot
        {
            get { return s_slot; }
            set { s_slot = value; }
        }

        /// <summary>
        /// Fires when test mode's tools are switched off, after the held cheats are reset.
        /// Handlers that hold on to game state must drop it.
        /// </summary>
        public static event Action SwitchedOff;

        internal static void SwitchOff()
        {
            TestCheats.Reset();
            CoreTestActions.Reset();
            if (SwitchedOff == null) return;
            foreach (Action handler in SwitchedOff.GetInvocationList())
                try { handler(); }
                catch (Exception e) { FurtherCore.Log.LogError("Test mode SwitchedOff handler failed: " + e); }
        }

        /// <summary>Drop and redo every list's contents, so what's there is what's there now.</summary>
        internal static void RefreshLists()
        {
            foreach (TestSection section in Sections)
                foreach (TestList list in section.Lists)
                    list.Refresh();
        }

        /// <summary>
        /// Say something: on screen for a few seconds, and in the log. Modules can use it.
        /// </summary>
        public static void Say(string text)
        {
            s_message = text;
            s_messageAt = Time.unscaledTime;
            FurtherCore.Log.LogInfo("Test mode: " + text);
        }

        internal static string Message
        {
            get { return Time.unscaledTime - s_messageAt < MessageSeconds ? s_message : null; }
        }

        /// <summary>A button in a section's column: run does whatever is wanted.</summary>
        public static void AddAction(string section, string name, Action run)
        {
            if (!On) return;
            Section(section).Controls.Add(new TestAction { Name = name, Run = run });
        }

        /// <summary>A checkbox: get and set carry the truth, the panel only reads and pokes.</summary>
        public static void AddToggle(string section, string name, Func<bool> get, Action<bool> set)
        {
            if (!On) return;
            Section(section).Controls.Add(new TestToggle { Name = name, Get = get, Set = set });
        }

        /// <summary>A number box with a Go button: run gets the typed number, clamped to min..max.</summary>
        public static void AddNumber(string section, string name, int min, int max, int start,
                                     Action<int> run)
        {
            if (!On) return;
            Section(section).Controls.Add(new TestNumber
                { Name = name, Min = min, Max = max, Value = Mathf.Clamp(start, min, max), Run = run });
        }

        /// <summary>A row of buttons under their name, one button lit for get: set gets its index.</summary>
        public static void AddChoice(string section, string name, string[] options,
                                     Func<int> get, Action<int> set)
        {
            if (!On) return;
            Section(section).Controls.Add(new TestChoice
                { Name = name, Options = options, Get = get, Set = set });
        }

        /// <summary>
        /// A searchable list, e.g. every monster prefab name: items is fetched again each
        /// time the panel opens, pick gets the one clicked. Returned so the caller can
        /// Refresh it later if the game gains things while the panel is open.
        /// </summary>
        public static TestList AddList(string section, string name,
                                       Func<IEnumerable<TestItem>> items, Action<TestItem> pick)
        {
            TestList list = new TestList(name, items, pick);
            if (On) Section(section).Lists.Add(list);
            return list;
        }

        /// <summary>
        /// Run one: nothing when test mode is off or online, errors caught and said rather
        /// than thrown into Unity's update loop.
        /// </summary>
        internal static void Run(string what, Action action)
        {
            if (!Active)
            {
                Say(Online ? "Test mode is off online" : "Test mode is off");
                return;
            }
            try
            {
                action();
            }
            catch (TestModeException e)
            {
                Say(e.Message);
            }
            catch (Exception e)
            {
                Say(what + " failed: " + e.Message);
                FurtherCore.Log.LogError("Test mode: " + what + ": " + e);
            }
        }

        static TestSection Section(string name)
        {
            TestSection section = Sections.Find(x => x.Name == name);
            if (section == null) Sections.Add(section = new TestSection(name));
            return section;
        }

        static void Read()
        {
            if (s_read) return;
            s_read = true;
            try
            {
                ConfigFile file = Further.Config(ConfigFileName);
                s_on = file.Bind("Testing", "TestMode", false,
                    "Test mode: a panel for trying gods, monsters, items and bosses without "
                    + "playing whole runs, and the game's own debug menu (Tab + `). Off in "
                    + "online matches. Leave off for normal play.");
                s_key = file.Bind("Testing", "PanelKey", KeyCode.F2,
                                  "The key that opens and closes the test panel.");
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogWarning("Test mode config: " + e.Message);
            }
        }

        /// <summary>Wire up the panel, the core's tools and the self test. Does nothing when off.</summary>
        internal static void Start()
        {
            if (s_started || !On) return;
            s_started = true;

            VanillaDebug.Enable();
            TestPanel.Create();
            CoreTestActions.Register();
            SelfTest.AddSection(2200, "test mode", TestChecks.Run);
            FurtherCore.Log.LogInfo("Test mode is on: " + PanelKey + " opens the test panel");
        }
    }
}
