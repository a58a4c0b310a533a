using System.Linq;
using System.Text.RegularExpressions;
using CrawlFurther.UI;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 28: the vault as a player opens it from the main menu.
    [Collection("Host")]
    public class VaultTests
    {
        private readonly HostFixture m_host;
        public VaultTests(HostFixture host) { m_host = host; }

        private void Keys(params string[] keys)
        {
            foreach (string k in keys) { m_host.Run("key " + k); m_host.Run("frames 1"); }
        }

        [Fact]
        public void TheVaultCountsModEntriesAndShowsTheFurtherAndSecretsPages()
        {
            m_host.Run("open MenuLibrary");
            m_host.Run("frames 1");
            try
            {
                string strip = m_host.Run("look");
                Assert.Contains("menu:   FURTHER", strip);
                Assert.Contains("menu:   SECRETS", strip);
                // the monster count takes in every mod monster beside the game's own
                int total = int.Parse(Regex.Match(strip, @"\d+ of (\d+) monsters found").Groups[1].Value);
                Assert.Equal(SystemLibrary.GetMonsters().Count, total);
                Assert.Contains(SystemLibrary.GetMonsters(), e => LibraryEntries.IsMod(e));
                Assert.True(SystemLibrary.GetMonsters().Count(e => !LibraryEntries.IsMod(e)) < total);

                Keys("DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow");
                Assert.Matches(@"\d+ / \d+ entries found", m_host.Run("look"));
                Keys("Return");
                string god = m_host.Run("look");
                Keys("RightArrow");
                string next = m_host.Run("look");
                Assert.Contains("menu: VHORRUL", god);
                Assert.Contains("menu: OSSIVAR", next);

                Keys("Escape", "DownArrow");
                Assert.Matches(@"\d+ / 25 secrets found", m_host.Run("look"));
                Keys("Return");
                Assert.Contains("menu: A SILVER SECRET", m_host.Run("look"));
            }
            finally { Keys("Escape"); m_host.Run("open MenuMain"); }
        }

        // After the MONSTERS page, the WEAPONS grid shows its own first weapon, not the monster page's challenge.
        [Fact]
        public void TheWeaponsPageAfterTheMonstersPageShowsAWeapon()
        {
            m_host.Run("open MenuLibrary");
            m_host.Run("frames 1");
            try
            {
                for (int i = 0; i < 8; i++) Keys("UpArrow");    // the strip keeps its place from an earlier visit
                Keys("Return", "Escape", "DownArrow", "Return");
                string weapons = m_host.Run("look");
                Assert.Contains("menu: STARTINGTHIEVINGKNIFE", weapons);
                Assert.DoesNotContain("CHALLENGE", weapons);
            }
            finally { Keys("Escape", "UpArrow"); m_host.Run("open MenuMain"); }
        }
    }
}
