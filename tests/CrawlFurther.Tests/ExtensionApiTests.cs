/*
 * Plays another mod's part against the extension API: a plug-in is registered, its Harmony patch
 * classes are applied by name, a config file is bound and run-start listeners are attached. The
 * shared Calls list records the order in which both OnStartGame prefixes and a RunStart listener
 * fire. A second test checks that a throwing RunStart handler is logged while later handlers still
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 6: the extension API as another mod's plug-in uses it.
    [Collection("Host")]
    public class ExtensionApiTests
    {
        /// <summary>
        /// The patch prefixes below and the first test's listener append here, and the test asserts
        /// the order.
        /// </summary>
        internal static readonly List<string> Calls = new List<string>();
        private readonly HostFixture m_host;
        public ExtensionApiTests(HostFixture host) { m_host = host; }

        [Fact]
        public void AnotherModPatchesConfiguresAndHearsRunStart()
        {
            ApiTestMod plugin = new GameObject("ApiTestMod").AddComponent<ApiTestMod>();
            FurtherMod mod = Further.AddMod(plugin, null);
            // Patch_ApiMissing targets a method SystemGame lacks, so its failure is expected in
            // the log.
            mod.PatchAll("Patch_ApiMissing", "Patch_ApiB");
            Assert.Contains("Patch Patch_ApiMissing failed", m_host.Log);

            Action onRun = () => Calls.Add("RunStart");
            GameEvents.RunStart += onRun;
            try { m_host.Run("play"); }
            finally { GameEvents.RunStart -= onRun; }
            // listed classes first in the given order (a failing one does not stop the rest), then the others
            Assert.Equal(new[] { "B", "A", "RunStart" }, Calls);

            // The same config comes back with or without the .cfg ending and in any letter case.
            Assert.Same(Further.Config("ApiTestMod.cfg"), Further.Config("apitestmod"));
            Further.Config("ApiTestMod").Bind("General", "Level", 3, "a setting");
            Assert.Contains("Level = 3", File.ReadAllText(Path.Combine(m_host.Root, "BepInEx/config/ApiTestMod.cfg")));

            Assert.True(Further.IsReady);
            Assert.Matches(@"^\d+/\d+ packs, \d+ monsters.*self-test", Further.Status);
        }

        [Fact]
        public void AFailingEventHandlerIsLoggedAndTheOthersStillRun()
        {
            int heard = 0;
            // The throwing handler is added first, so a count of 1 shows the others still ran.
            Action bad = () => { throw new InvalidOperationException("handler fault"); };
            Action good = () => heard++;
            GameEvents.RunStart += bad;
            GameEvents.RunStart += good;
            string printed;
            try { printed = m_host.Run("play"); }
            finally { GameEvents.RunStart -= bad; GameEvents.RunStart -= good; }
            Assert.Equal(1, heard);
            Assert.Contains("RunStart handler", printed);
            Assert.Contains("handler fault", printed);
            Assert.DoesNotContain("Host: error", printed);
        }
    }

    [BepInPlugin("tests.apitestmod", "Api Test Mod", "1.0.0")]
    public class ApiTestMod : BaseUnityPlugin { }

    [HarmonyPatch(typeof(SystemGame), "OnStartGame")]
    static class Patch_ApiA { static void Prefix() { ExtensionApiTests.Calls.Add("A"); } }

    [HarmonyPatch(typeof(SystemGame), "OnStartGame")]
    static class Patch_ApiB { static void Prefix() { ExtensionApiTests.Calls.Add("B"); } }

    [HarmonyPatch(typeof(SystemGame), "NoSuchMethod")]
    static class Patch_ApiMissing { static void Prefix() { } }
}
