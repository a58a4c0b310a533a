using System;
using BepInEx.Configuration;
using CrawlFurther.Compat;
using CrawlFurther.Game;
using CrawlFurther.UI;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 32: continue after beating the boss.
    [Collection("Host")]
    public class ContinueGameTests
    {
        private readonly HostFixture m_host;
        public ContinueGameTests(HostFixture host) { m_host = host; }

        // The boss fight as test mode starts it ("Go to the boss now", the game's pick).
        private BossEncounter Fight()
        {
            m_host.Panel("Run", "The game's pick");
            m_host.Panel("Run", "Go to the boss now");
            return SystemLevel.GetBossEncounter();
        }

        // The body falls to blows from the other.
        private void Fell(GameObject body, GameObject by)
        {
            Health health = body.GetComponent<Health>();
            for (int i = 0; i < 50 && health.IsAlive(); i++)
            {
                health.Damage(new DamageInfo(999f, 0f, 0f, Vector2.zero, new DamageSource(by, by, null)));
                m_host.Run("frames 1");
            }
        }

        [Fact]
        public void ABossWinOffersToContinueAndTheRunGoesOn()
        {
            GameObject hero = m_host.PlayAlone();
            int allowed = SystemMenu.GetBossAttemptsAllowed(), continued = -1;
            BossEncounter enc = Fight();
            Assert.Same(SystemGame.Get.GetNextBoss(), CompatBosses.EncounterBoss);
            Fell(enc.GetBoss(), hero);
            m_host.Run("frames 2");
            string look = m_host.Run("look");
            Assert.Contains("Keep playing?", look);
            Assert.Contains("Continue", look);

            Action<int> heard = n => continued = n;
            GameEvents.GameContinued += heard;
            try { m_host.Run("key Return"); m_host.Run("frames 400"); }
            finally { GameEvents.GameContinued -= heard; }
            Assert.Equal(1, continued);
            Assert.Equal(allowed + ContinueGame.ExtraBossAttempts, SystemMenu.GetBossAttemptsAllowed());
            Assert.False(enc.GetActive());
            Assert.True(SystemGame.GetGameActive());
        }

        // Keyboard 2's person plays a monster beside the hero and the bot; after the won fight's Continue that
        // person is still in the run, in the same body.
        [Fact]
        public void AContinueKeepsKeyboardTwosPlayerInTheRun()
        {
            SecretTests.WithHumanMonster(m_host, p3 =>
            {
                GameObject hero = SystemLevel.GetHeroObject(), body = p3.GameObject;
                Fell(Fight().GetBoss(), hero);
                m_host.Run("frames 2");
                m_host.Run("key Return");
                m_host.Run("frames 400");
                Assert.True(SystemGame.GetGameActive());
                Assert.Same(body, p3.GameObject);
            });
        }

        // A try lost while the game's tries last takes the hero home beside the portal, alive, with the boss gone and
        // the run on, and the portal takes her to the next try; the third lost try ends the run to the main menu.
        [Fact]
        public void ALostTryGoesHomeToThePortalAndTheLastTryEndsTheRun()
        {
            GameObject hero = m_host.PlayAlone();
            for (int tries = 1; tries < 3; tries++)
            {
                BossTests.ThroughThePortal(m_host, hero);
                GameObject boss = SystemLevel.GetBossEncounter().GetBoss();
                Fell(hero, boss);
                m_host.Run("frames 200");
                hero = SystemLevel.GetHeroObject();
                Assert.True(hero.GetComponent<Health>().IsAlive());
                Assert.True(SystemLevel.GetCurrentRoom().m_isPortalRoom);
                Assert.False(SystemLevel.GetBossEncounterActive());
                Assert.True(boss == null);
                Assert.True(SystemGame.GetGameActive());
            }
            BossTests.ThroughThePortal(m_host, hero);
            Fell(hero, SystemLevel.GetBossEncounter().GetBoss());
            m_host.Run("frames 200");
            string look = m_host.Run("look");
            Assert.DoesNotContain("Keep playing?", look);
            Assert.Contains("VAULT", look); // the main menu
            Assert.False(SystemGame.GetGameActive());
        }

        private static ConfigEntry<bool> TestMode
        {
            get { return Further.Config("CrawlMod.Debug.cfg").Bind("Testing", "TestMode", false, ""); }
        }

        // The panel takes the hero to the portal at level 10; test mode stays as asked from there. She wins, Continue walks
        // her back, and the portal takes her to tries that she loses until they are used up: the mod offers to play on.
        private BossEncounter WinThenLoseTheTries(bool testMode)
        {
            GameObject hero = m_host.PlayAlone();
            BossTests.ThroughThePortal(m_host, hero);
            TestMode.Value = testMode;
            BossEncounter enc = SystemLevel.GetBossEncounter();
            Fell(enc.GetBoss(), hero);
            m_host.Run("frames 2");
            m_host.Run("key Return");
            m_host.Run("frames 400");
            for (int left = SystemMenu.GetBossAttemptsAllowed() - SystemPlayers.GetTotalBossAttempts(); left > 0; left--)
            {
                hero = SystemLevel.GetHeroObject();
                BossTests.IntoThePortal(m_host, hero);
                Fell(hero, enc.GetBoss());
                m_host.Run("frames 200");
            }
            Assert.Equal(SystemMenu.GetBossAttemptsAllowed(), SystemPlayers.GetTotalBossAttempts());
            Assert.Contains("keeps the win", m_host.Run("look"));
            return enc;
        }

        // After a win and a continue, the last lost try offers to play on again; ending there (test mode off) keeps the
        // win, counted once in the unlock file.
        [Fact]
        public void ALostFightAfterAWinOffersToPlayOnAndEndingKeepsTheWinOnce()
        {
            int wins = Unlocks.Get("HeroWins");
            try
            {
                BossEncounter enc = WinThenLoseTheTries(false);
                m_host.Run("key DownArrow");
                m_host.Run("key Return");
                m_host.Run("frames 2");
                Assert.True(enc.GetWon());
                Assert.False(SystemGame.GetGameActive());
                Assert.Contains("VAULT", m_host.Run("look")); // the main menu
                Assert.Equal(wins + 1, Unlocks.Get("HeroWins"));
            }
            finally { TestMode.Value = true; }
        }

        // Continue there takes the hero home alive with two more tries, and the run goes on to another fight.
        [Fact]
        public void AContinueAfterTheLastLostTryTakesTheHeroHomeAndTheRunGoesOn()
        {
            WinThenLoseTheTries(true);
            int continued = -1;
            Action<int> heard = n => continued = n;
            GameEvents.GameContinued += heard;
            try { m_host.Run("key Return"); m_host.Run("frames 200"); }
            finally { GameEvents.GameContinued -= heard; }
            Assert.Equal(2, continued);
            Assert.True(SystemLevel.GetHeroObject().GetComponent<Health>().IsAlive());
            Assert.True(SystemGame.GetGameActive());
            Assert.True(Fight().GetActive());
        }
    }
}
