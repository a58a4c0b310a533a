using System.Collections.Generic;
using System.Linq;
using CrawlFurther.Compat;
using CrawlFurther.Monsters;
using CrawlFurther.Testing;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 34: compatibility with other mods. The host loads plug-ins only at its start and the fixture
    // starts without the other mods' stand-ins, so their own paths are not reached here: the tests run
    // a boss mod's pick as any boss mod makes it (its own Harmony postfix on the game's boss choice), and
    // what the compat code does while the other mods are absent.
    [Collection("Host")]
    public class CompatTests
    {
        internal static Boss s_theirBoss;
        private readonly HostFixture m_host;
        public CompatTests(HostFixture host) { m_host = host; }

        [Fact]
        public void AnotherBossModsPickStaysAndTheBossCheckNamesIt()
        {
            Boss hydra = Resources.FindObjectsOfTypeAll<Boss>().First(b => b.name == "BossHydra");
            s_theirBoss = Object.Instantiate(hydra);
            s_theirBoss.gameObject.SetActive(false);
            Harmony theirs = new Harmony("tests.bossmod");
            float chance = BossFactory.Chance;
            try
            {
                theirs.Patch(AccessTools.Method(typeof(SystemGame), "CalcNextBoss"),
                    postfix: new HarmonyMethod(typeof(TheirBossPick), nameof(TheirBossPick.Postfix)));
                BossFactory.Chance = 1f;
                m_host.Run("play");
                Assert.Same(s_theirBoss, SystemGame.Get.GetNextBoss());
                Assert.True(CompatBosses.IsForeignBoss(s_theirBoss));
                Assert.False(CompatBosses.IsForeignBoss(BossFactory.Built[0]));

                List<string> bad = new List<string>(), notes = new List<string>();
                CompatBosses.SelfCheck(bad.Add, notes.Add);
                Assert.Contains("another mod picks final bosses: Harmony id tests.bossmod", notes);
                Assert.Contains(notes, n => n.StartsWith("  CalcNextBoss postfixes in order: TheirBossPick.Postfix, ") && n.EndsWith("(ours)"));
                Assert.Empty(bad);
            }
            finally
            {
                theirs.UnpatchAll("tests.bossmod");
                BossFactory.Chance = chance;
                Object.Destroy(s_theirBoss.gameObject);
            }
        }

        [Fact]
        public void WithoutTheOtherModsTheirChecksFindNothingAndTestModeStaysActive()
        {
            List<string> bad = new List<string>(), notes = new List<string>();
            CompatOnline.SelfCheck(bad.Add, notes.Add);
            CompatCrawlApi.SelfCheck(bad.Add, notes.Add);
            CompatBosses.SelfCheck(bad.Add, notes.Add);
            Assert.Equal(new[] { "Crawl Online not installed: nothing to check", "CrawlAPI not installed: nothing to check",
                                 "no other boss mod installed: nothing to check" }, notes);
            Assert.Empty(bad);
            Assert.Empty(CompatCrawlApi.CustomDeities);
            Assert.True(TestMode.Active);
        }
    }

    // Patched by hand (no HarmonyPatch attribute), so that a PatchAll over this assembly leaves it out.
    static class TheirBossPick
    {
        internal static void Postfix(ref Boss __result) { __result = CompatTests.s_theirBoss; }
    }
}
