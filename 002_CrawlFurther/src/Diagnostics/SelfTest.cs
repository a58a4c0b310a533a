using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UI = CrawlFurther.UI;

namespace CrawlFurther.Diagnostics
{
    /// <summary>
    /// Runs in the game: walks the registered check sections in order and writes
    /// CrawlMod_selftest.txt. Other parts of the mod (and its compatibility scripts) add their
    /// own sections to the same report through AddSection.
    /// </summary>
    public static class SelfTest
    {
        /// <summary>One check to run with its place in the report.</summary>
        private class Entry
        {
            public int order;
            public int seq;
            public string name;
            public Action check;
        }
        private static readonly List<Entry> s_sections = new List<Entry>();
        private static StringBuilder s_sb;
        private static int s_problems;
        private static bool s_coreAdded;

        /// <summary>Registers a check section; sections run by order, then by the order they were added.</summary>
        public static void AddSection(int order, string name, Action check)
        {
            s_sections.Add(new Entry { order = order, seq = s_sections.Count, name = name, check = check });
        }

        /// <summary>Records a problem found by a check (from AddSection).</summary>
        public static void Bad(string msg)
        {
            if (s_sb == null)
            {
                FurtherCore.Log.LogWarning("SelfTest.Bad outside a section: " + msg);
                return;
            }
            ++s_problems;
            s_sb.AppendLine("  PROBLEM: " + msg);
        }

        /// <summary>Writes a line of information into the report.</summary>
        public static void Note(string msg)
        {
            if (s_sb != null)
                s_sb.AppendLine(msg);
        }

        /// <summary>The checks this build always runs: the mods and the content, the menu data, the game itself, other mods this one works with.</summary>
        private static void AddCoreSections()
        {
            if (s_coreAdded)
                return;
            s_coreAdded = true;

            AddSection(10, "mods started", delegate
            {
                foreach (string fail in FurtherCore.FailedStarts)
                    Bad("mod failed to start: " + fail);
                foreach (string fail in ContentManager.FailedPacks)
                    Bad("pack failed to register: " + fail);
            });
            AddSection(100, "monsters", MonsterChecks.CheckMonsters);
            AddSection(200, "menu pictures", MonsterChecks.CheckPictures);
            AddSection(1200, "branding", delegate { UI.Branding.SelfCheck(Bad); });
            AddSection(1300, "vault grid", delegate { UI.VaultGrid.SelfCheck(Bad); });
            AddSection(1310, "vault challenges", delegate { UI.LibraryEntries.ChallengeSelfCheck(Bad, Note); });
            AddSection(1400, "ghost button controls", delegate { CrawlFurther.Ghosts.GhostControls.SelfCheck(Bad); });
            AddSection(1500, "chaos spells", delegate { CrawlFurther.Game.ChaosSpells.SelfCheck(Bad, Note); });
            AddSection(1510, "continue after win", delegate { CrawlFurther.Game.ContinueGame.SelfCheck(Bad, Note); });
            AddSection(2000, "online (Crawl Online compatibility)", delegate { CrawlFurther.Compat.CompatOnline.SelfCheck(Bad, Note); });
            AddSection(2050, "CrawlAPI compatibility", delegate { CrawlFurther.Compat.CompatCrawlApi.SelfCheck(Bad, Note); });
            AddSection(2060, "boss mods (CrawlCustomBosses and others)", delegate { CrawlFurther.Compat.CompatBosses.SelfCheck(Bad, Note); });
            AddSection(2100, "harmony patch classes", CheckPatchClasses);
        }

        /// <summary>
        /// Reports patches that failed to apply, then triggers the static setup of every
        /// [HarmonyPatch] class in the mod's assemblies, so one that throws shows up in the report.
        /// </summary>
        private static void CheckPatchClasses()
        {
            foreach (string fail in FurtherCore.FailedPatches)
                Bad("patch failed to apply: " + fail);
            int count = 0;
            foreach (System.Reflection.Assembly asm in FurtherCore.Assemblies)
                foreach (Type t in asm.GetTypes())
                {
                    if (t.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0)
                        continue;
                    ++count;
                    try
                    {
                        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    }
                    catch (Exception e)
                    {
                        Bad("patch " + t.Name + " static setup throws: " + (e.InnerException ?? e).Message);
                    }
                }
            Note("  " + count + " patch classes initialised");
        }

        /// <summary>
        /// Runs every check section and writes the report, then logs a summary and adds it to
        /// the content status line.
        /// </summary>
        internal static void Run()
        {
            s_sb = new StringBuilder();
            s_problems = 0;
            Note(UI.Branding.DisplayName + " self-test " + DateTime.Now + "  (v" + UI.Branding.Version + ")");
            AddCoreSections();
            List<Entry> ordered = new List<Entry>(s_sections);
            ordered.Sort(delegate(Entry x, Entry y) { return x.order != y.order ? x.order.CompareTo(y.order) : x.seq.CompareTo(y.seq); });
            foreach (Entry e in ordered)
                Section(e.name, e.check);
            Note(s_problems == 0 ? "ALL CHECKS PASSED" : (s_problems + " problem(s)"));
            try
            {
                File.WriteAllText(Path.Combine(FurtherCore.ModDir, "CrawlMod_selftest.txt"), s_sb.ToString());
            }
            catch { }
            FurtherCore.Log.LogInfo("Self-test: " + (s_problems == 0 ? "all checks passed" : (s_problems + " problem(s), see CrawlMod_selftest.txt")));
            ContentManager.Status += s_problems == 0 ? "  self-test OK" : ("  self-test: " + s_problems + " problem(s)");
            s_sb = null;
        }

        private static void Section(string name, Action check)
        {
            Note("== " + name);
            try
            {
                check();
            }
            catch (Exception e)
            {
                Bad("self-test section '" + name + "' crashed: " + e.GetType().Name + ": " + e.Message);
                FurtherCore.Log.LogError("Self-test " + name + ": " + e);
            }
        }
    }
}
