using System.Linq;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 5: test mode (TestMode=true in the fixture's CrawlMod.Debug.cfg).
    [Collection("Host")]
    public class TestModeTests
    {
        private readonly HostFixture m_host;
        public TestModeTests(HostFixture host) { m_host = host; }

        [Fact]
        public void F2PanelSpawnsAMonsterBesideTheHero()
        {
            m_host.Run("play");
            m_host.Run("frames 10");
            m_host.Run("key F2");
            Assert.Contains("button: Close (F2)", m_host.Run("look"));
            int before = Object.FindObjectsOfType<Player>().Length;
            m_host.Run("click Spawn");
            m_host.Run("click BEHOLDER");
            string said = m_host.Run("frames 2");
            int after = Object.FindObjectsOfType<Player>().Length;
            m_host.Run("click Remove the test bots");
            m_host.Run("key F2");

            Assert.Contains("BEHOLDER spawned beside the hero", said);
            Assert.Equal(before + 1, after);
            Assert.DoesNotContain("button: Close (F2)", m_host.Run("look"));
        }

        [Fact]
        public void GuardsKeepVaultFindsAndSaveWipeKeysOut()
        {
            m_host.Run("play");
            SystemLibrary.LibraryEntryMonster entry = SystemLibrary.GetMonsters().First(e => e.m_prefab != null && !e.IsFound(""));
            SystemLibrary.OnEntryFound(SystemPlayers.GetHeroPlayerData(), entry.m_prefab, entry.m_type);
            Assert.False(entry.IsFound(""));

            Input.HostPress(KeyCode.Tab);
            Input.HostPress(KeyCode.Delete);
            Assert.Contains("would wipe your save: blocked in test mode", m_host.Run("frames 1"));
        }
    }
}
