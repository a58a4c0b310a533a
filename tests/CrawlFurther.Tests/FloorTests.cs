using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // A run's floors: the stairs down to the next one.
    [Collection("Host")]
    public class FloorTests
    {
        private readonly HostFixture m_host;
        public FloorTests(HostFixture host) { m_host = host; }

        // The hero fells the bot's monster (the bot is a ghost), walks to the portal room's stairs and uses them with
        // Accept: the run's second floor starts in its own environment, and the bot is in its next monster's body there.
        [Fact]
        public void TheStairsTakeTheHeroDownAndTheMonsterPlayersGetTheirNextBodies()
        {
            GameObject hero = GodPerkTests.Play(m_host);
            GodPerkTests.Invulnerable(m_host); // the bot's blows neither fell the hero nor cut her swing short
            try
            {
                PlayerData bot = SystemPlayers.GetPlayer(1);
                Health foe = bot.GameObject.GetComponent<Health>();
                for (int i = 0; i < 20 && foe.IsAlive(); i++) GodPerkTests.Swing(m_host, foe.gameObject);
                Assert.True(GodPerkTests.Until(m_host, () => bot.GameObject.GetComponent<Player>().GetIsGhost(), 120));
                m_host.Panel("Run", "Go to the portal room");
                m_host.WalkTo(hero, SystemLevel.GetCurrentRoom().GetComponentInChildren<PropStairs>().transform.position);
                m_host.Action();
                Assert.Equal(2, SystemGame.GetLevel());
                Assert.Equal("EnvironmentCrypt", SystemGame.GetEnvironment().name);
                Player body = bot.GameObject.GetComponent<Player>();
                Assert.False(body.GetIsGhost());
                Assert.True(body.GetComponent<Health>().IsAlive());
                Assert.True(SystemLevel.GetInCurrentRoom(body.transform.position));
            }
            finally { GodPerkTests.Invulnerable(m_host); }
        }
    }
}
