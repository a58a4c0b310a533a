using System.IO;
using System.Linq;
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
    }
}
