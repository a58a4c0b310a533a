using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using CrawlFurther.Gods;
using CrawlFurther.UI;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 29: unlock challenges, as a content mod defines and counts them.
    [Collection("Host")]
    public class UnlocksTests
    {
        private readonly HostFixture m_host;
        public UnlocksTests(HostFixture host) { m_host = host; }

        [Fact]
        public void ACountedChallengeOpensShowsItsToastAndIsSaved()
        {
            Unlocks.Add(new UnlockDef { id = "TestsGold", title = "Tests", text = "Count two", stat = "TestsCount",
                                        slot = "TEST SLOT", target = 2, tier = SlotTier.Gold });
            Unlocks.Count("TestsCount", 1);
            Assert.False(Unlocks.IsUnlocked("TestsGold"));
            Unlocks.Count("TestsCount", 1);
            Assert.True(Unlocks.IsUnlocked("TestsGold"));

            m_host.Run("frames 30");
            GameObject banner = GameObject.Find("ModUnlockBanner");
            Assert.NotNull(banner);
            Assert.Contains(banner.GetComponentsInChildren<TextMesh>(), t => t.text == "TEST SLOT UNLOCKED");
            Assert.Contains("TestsCount = 2", File.ReadAllText(Path.Combine(m_host.Root, "BepInEx/config/CrawlFurther.Unlocks.cfg")));
            m_host.Run("frames 300");
            Assert.Null(GameObject.Find("ModUnlockBanner"));
        }

        [Fact]
        public void TestModeEarnsNothingButThePanelOpensEverythingForTheSession()
        {
            Unlocks.Add(new UnlockDef { id = "TestsSilver", title = "Tests", text = "Kill a hundred", stat = Unlocks.StatHeroKills,
                                        slot = "TEST SLOT", target = 100, tier = SlotTier.Silver });
            m_host.Run("play");
            int kills = Unlocks.Get(Unlocks.StatHeroKills);
            PlayerData hero = SystemPlayers.GetHeroPlayerData();
            hero.OnKilledPlayer(SystemPlayers.GetActivePlayers().First(p => !p.IsHero), false);
            Assert.Equal(kills, Unlocks.Get(Unlocks.StatHeroKills));

            Assert.False(Unlocks.IsUnlocked("TestsSilver"));
            m_host.Run("key F2");
            m_host.Run("click Progress");
            m_host.Run("click Open everything for this session (nothing is saved)");
            m_host.Run("frames 1");
            bool open = Unlocks.IsUnlocked("TestsSilver");
            m_host.Run("click Open everything for this session (nothing is saved)");
            m_host.Run("frames 1");
            m_host.Run("key F2");
            Assert.True(open);
            Assert.False(Unlocks.IsUnlocked("TestsSilver"));
        }

        // The crown passes from P1 to the bot, P1's ghost (its god picked) gathers the ectoplasm the game puts out in
        // the room and evolves its first monster on the evolve screen: both count in the unlock file (test mode off,
        // as it earns nothing).
        [Fact]
        public void GatheredEctoplasmAndAnEvolutionCountInTheUnlockFile()
        {
            ConfigEntry<bool> testMode = Further.Config("CrawlMod.Debug.cfg").Bind("Testing", "TestMode", false, "");
            m_host.Run("play");
            PlayerData p1 = SystemPlayers.GetHeroPlayerData();
            int evolutions = Unlocks.Get("Evolutions"), ectoplasm = Unlocks.Get("Ectoplasm");
            try
            {
                m_host.Run("key F2");
                m_host.Run("click Become");
                m_host.Run("click Become the hero (kills the hero)");
                m_host.Run("frames 120");
                m_host.Run("click Run");
                m_host.Run("click Gholoth");                    // the god of P1, now a ghost
                m_host.Run("key F2");
                Assert.True(p1.GameObject.GetComponent<Player>().GetIsGhost());

                testMode.Value = false;
                System.Func<float> developed = () => p1.GameData.StatsLife.GetStat(PlayerStats.eStat.EctoplasmDeveloped);
                float had = developed();
                for (int i = 0; i < 100 && developed() < had + 5f; i++) // the ghost floats to the ectoplasm as it comes out
                {
                    Pickup[] lying = SystemLevel.GetGhostPickupManager().GetGhostPickups();
                    if (lying.Length == 0) m_host.Run("frames 10");
                    else m_host.WalkTo(p1.GameObject, lying[0].transform.position);
                }
                m_host.Run("open MenuEvolve");
                foreach (string k in new[] { "Return", "Return" }) { m_host.Run("key " + k); m_host.Run("frames 1"); }
                m_host.Run("frames 310");
                int gathered = Mathf.RoundToInt(developed() - had);   // what came out keeps coming while the ghost floats
                string saved = File.ReadAllText(Path.Combine(m_host.Root, "BepInEx/config/CrawlFurther.Unlocks.cfg"));
                // the file is written every five seconds: what the ghost gathered since may not be in it yet
                Assert.InRange(int.Parse(Regex.Match(saved, @"\bEctoplasm = (\d+)").Groups[1].Value), ectoplasm + 5, ectoplasm + gathered);
                Assert.Contains("Evolutions = " + (evolutions + 1), saved);
            }
            finally
            {
                testMode.Value = true;
                p1.SetDeity(null);
                m_host.Run("open MenuMain");
            }
        }
    }
}
