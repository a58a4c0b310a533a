using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using CrawlFurther;
using CrawlFurther.UI;
using UnityEngine;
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
            m_host.Keys(keys);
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

        // The game's debug menu (Tab + `) runs one of its items.
        private void DebugMenu(string item)
        {
            m_host.Run("key Tab BackQuote");
            m_host.Run("click " + item);
            m_host.Run("key Tab BackQuote");
        }

        // Without test mode, the monster the monster player plays in a run is found: the vault counts it.
        [Fact]
        public void AMonsterPlayedInARunIsFoundInTheVault()
        {
            ConfigEntry<bool> testMode = Further.Config("CrawlMod.Debug.cfg").Bind("Testing", "TestMode", false, "");
            DebugMenu("Library 4. Clear Found Entries (erases your library)");
            try
            {
                testMode.Value = false;
                m_host.Run("play");
                m_host.Run("open MenuPause");
                Keys("DownArrow", "DownArrow", "Return");   // QUIT
                m_host.Run("open MenuLibrary");
                for (int i = 0; i < 8; i++) Keys("UpArrow");    // MONSTERS: the strip keeps its place from an earlier visit
                Assert.Contains("1 of " + SystemLibrary.GetMonsters().Count + " monsters found", m_host.Run("look"));
            }
            finally
            {
                testMode.Value = true;
                Keys("Escape");
                DebugMenu("Library 4. Clear Found Entries (erases your library)");
                m_host.Run("open MenuMain");
            }
        }

        // The first monster's challenge from the vault: it plays the monster against a bot hero, and when the
        // hero fells the monster the challenge ends with the level reached as its score: recorded without test mode,
        // "not recorded" with it.
        [Fact]
        public void AMonsterChallengeFromTheVaultEndsWithItsScore()
        {
            ConfigEntry<bool> testMode = Further.Config("CrawlMod.Debug.cfg").Bind("Testing", "TestMode", false, "");
            SystemLibrary.LibraryEntryMonster beholder = SystemLibrary.GetMonsters()[0];
            m_host.Run("open MenuPause");           // a run left going is quit first
            Keys("DownArrow", "DownArrow", "Return");
            DebugMenu("Library 1. Find All (writes your save)");
            try
            {
                foreach (bool on in new[] { false, true })
                {
                    testMode.Value = on;
                    m_host.Run("open MenuLibrary");
                    Keys("UpArrow", "UpArrow", "UpArrow", "UpArrow", "UpArrow", "UpArrow", "UpArrow", "Return", "Return"); // MONSTERS, its first cell
                    m_host.Run("frames 2");
                    Assert.Equal(beholder.m_prefab.name, SystemPlayers.GetPlayer(0).GameObject.name);
                    int said = m_host.Log.Length;
                    m_host.Run("frames 300");           // the bot hero hunts the challenger down
                    Assert.False(Singleton<SystemLevel>.HasInstance());
                    Assert.Equal(on ? 0 : 1, beholder.GetLastScore());
                    Assert.Equal(on, m_host.Log.Substring(said).Contains("Challenge level 1 not recorded: test mode is on"));
                    beholder.SetScores("", 0, 0);
                }
            }
            finally
            {
                testMode.Value = true;
                DebugMenu("Library 4. Clear Found Entries (erases your library)");
                m_host.Run("open MenuPause");       // the pause menu opens on RESUME again
                Keys("UpArrow", "UpArrow", "Return");
                m_host.Run("open MenuMain");
            }
        }
    }
}
