using System;
using CrawlFurther.Game;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 32: continue after beating the boss.
    [Collection("Host")]
    public class ContinueGameTests
    {
        private readonly HostFixture m_host;
        public ContinueGameTests(HostFixture host) { m_host = host; }

        private static BossEncounter StartBossFight()
        {
            BossEncounter enc = SystemLevel.GetBossEncounter();
            enc.Start(SystemLevel.GetCurrentRoom(), null, null);
            return enc;
        }

        [Fact]
        public void ABossWinOffersToContinueAndTheRunGoesOn()
        {
            m_host.Run("play");
            int allowed = SystemMenu.GetBossAttemptsAllowed(), continued = -1;
            BossEncounter enc = StartBossFight();
            enc.OnBossKilled();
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

        [Fact]
        public void ALostFightWithNoEarlierWinEndsTheRun()
        {
            m_host.Run("play");
            BossEncounter enc = StartBossFight();
            enc.OnHeroKilled(SystemLevel.GetHeroObject().GetComponent<Player>(), null);
            m_host.Run("frames 200");
            Assert.DoesNotContain("Keep playing?", m_host.Run("look"));
            Assert.False(SystemGame.GetGameActive());
        }
    }
}
