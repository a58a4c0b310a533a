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

        // The hero alone, taken to the next room (the panel's Next room), steps up level with one of its monsters, on its
        // left, and stands there till she falls to them with nobody credited: the run is lost and the main menu shows;
        // Play then starts a new run on the first floor with a hero standing.
        [Fact]
        public void AHeroFelledByARoomMonsterLosesTheRunToTheMainMenuAndPlayStartsAnew()
        {
            Health life = m_host.PlayAlone().GetComponent<Health>();
            m_host.Panel("Run", "Next room");
            GameObject foe = SystemLevel.Get.GetMonsters()[0];
            Assert.True(GodPerkTests.Until(m_host, () =>
            {
                // a step a frame while she lives (after, the arrow keys would move the main menu's cursor)
                Vector2 d = foe.transform.position - life.transform.position - new Vector3(16f, 0f, 0f);
                string key = Mathf.Abs(d.x) > Mathf.Abs(d.y) ? (d.x > 0f ? "RightArrow" : "LeftArrow") : d.y > 0f ? "UpArrow" : "DownArrow";
                if (life.IsAlive() && d.magnitude >= 4f) m_host.Run("key " + key);
                return m_host.Run("look").Contains("menu: > PLAY");
            }, 1800));
            Assert.Null(SystemLevel.GetHeroObject());
            m_host.Run("play");
            Assert.Equal(1, SystemGame.GetLevel());
            Assert.True(SystemLevel.GetHeroObject().GetComponent<Health>().IsAlive());
        }
    }
}
