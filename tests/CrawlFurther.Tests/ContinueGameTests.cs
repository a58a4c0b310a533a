using System;
using CrawlFurther.Compat;
using CrawlFurther.Game;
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

        [Fact]
        public void ALostFightWithNoEarlierWinEndsTheRun()
        {
            GameObject hero = m_host.PlayAlone();
            Fell(hero, Fight().GetBoss());
            m_host.Run("frames 200");
            Assert.DoesNotContain("Keep playing?", m_host.Run("look"));
            Assert.False(SystemGame.GetGameActive());
        }

        // After a win and a continue, a lost fight offers to play on again; ending there keeps the win.
        [Fact]
        public void ALostFightAfterAWinOffersToPlayOnAndEndingKeepsTheWin()
        {
            GameObject hero = m_host.PlayAlone();
            BossEncounter enc = Fight();
            Fell(enc.GetBoss(), hero);
            m_host.Run("frames 2");
            m_host.Run("key Return");
            m_host.Run("frames 400");

            Fell(hero, Fight().GetBoss());
            m_host.Run("frames 200");
            Assert.Contains("keeps the win", m_host.Run("look"));
            m_host.Run("key DownArrow");
            m_host.Run("key Return");
            m_host.Run("frames 2");
            Assert.True(enc.GetWon());
            Assert.False(SystemGame.GetGameActive());
            Assert.Contains("VAULT", m_host.Run("look")); // the main menu
        }
    }
}
