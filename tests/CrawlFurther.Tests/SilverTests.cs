using System.Linq;
using CrawlFurther.Content.Ghosts;
using CrawlFurther.Content.Secrets;
using CrawlFurther.Gods;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 18: the silver uniques (Moonwarden, Comet Stag, Astrarch) and the silver ascended finals.
    [Collection("Host")]
    public class SilverTests
    {
        private readonly HostFixture m_host;
        public SilverTests(HostFixture host) { m_host = host; }

        private string Panel(string click)
        {
            m_host.Run("click " + click);
            return m_host.Run("frames 2");
        }

        // A silver ascends a final: 30% more health, marked as ascended; the panel also makes a player a
        // silver unique, a final that no god offers, no statue holds and nothing evolves into or from.
        [Fact]
        public void APlayerAscendsAFinalAndBecomesASilverUnique()
        {
            SecretTests.WithHumanMonster(m_host, p3 =>
            {
                m_host.Run("key F2");
                try
                {
                    Panel("Become");
                    Assert.Contains("P3 is a silver ascended Tallow Colossus", Panel("Tallow Colossus"));
                    GameObject body = p3.GameObject;
                    Assert.True(body.GetComponent<SilverAscended>().On);
                    Health health = body.GetComponent<Health>();
                    float ascended = health.GetHealthMax();
                    Assert.Equal(ascended, health.GetHealthCurrent());

                    Panel("Secrets");
                    Assert.Contains("P3 is now Moonwarden", Panel("Moonwarden"));
                    Player warden = p3.GameObject.GetComponent<Player>();
                    Assert.Equal(SilverUniques.Ids[0], warden.gameObject.name.Replace("(Clone)", "").Trim());
                    // the ascended body went back to the pool plain: its own health again
                    Assert.Null(body.GetComponent<SilverAscended>());
                    Assert.Equal(ascended, health.GetHealthMax() * 1.3f, 3);
                }
                finally { m_host.Run("key F2"); }
            });
            Assert.Equal(3, SilverUniques.Ids.Count);
            Assert.All(SilverUniques.Ids, id => Assert.True(Statues.Excluded(id)));
            Assert.DoesNotContain(SystemDeity.GetDeities().SelectMany(d => d.GetStartingMonsters()), g => SilverUniques.Ids.Contains(g.name));
        }

        // The tier-3 roll: Moonwarden 20%, Comet Stag 20%, Astrarch 4%, else no unique.
        [Fact]
        public void TheTierThreeRollKeepsItsOdds()
        {
            int[] n = new int[4];
            for (int i = 0; i < 20000; i++)
            {
                string r = SilverUniques.RollTier3("ModVhAshSeraph");
                n[r == null ? 3 : SilverUniques.Ids.IndexOf(r)]++;
            }
            Assert.InRange(n[0], 3600, 4400);
            Assert.InRange(n[1], 3600, 4400);
            Assert.InRange(n[2], 550, 1050);
            Assert.InRange(n[3], 10600, 11800);
        }
    }
}
