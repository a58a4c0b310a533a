using Xunit;

namespace CrawlFurther.Tests
{
    // Job 26: the custom god of the silver idol entry on the god-select panel, its slot challenge and its editor.
    [Collection("Host")]
    public class CustomGodTests
    {
        private readonly HostFixture m_host;
        public CustomGodTests(HostFixture host) { m_host = host; }

        private void Keys(params string[] keys)
        {
            foreach (string k in keys) { m_host.Run("key " + k); m_host.Run("frames 1"); }
        }

        private void OpenEverything()
        {
            Keys("F2");
            m_host.Run("click Progress");
            m_host.Run("click Open everything for this session (nothing is saved)");
            Keys("F2");
        }

        [Fact]
        public void TheSilverIdolIsLockedByItsChallengeThenOpensTheGodEditor()
        {
            SystemPlayers.Get.UnassignAll();
            m_host.Run("open MenuJoin");
            try
            {
                Keys("Return", "RightArrow", "LeftArrow");     // P1 joins; the silver idol entry
                string locked = m_host.Run("look");
                Keys("Return");
                Assert.Contains("menu: SILVER IDOL", locked);
                Assert.Contains("Evolve your monsters 60", locked);
                Assert.DoesNotContain("menu: PERK OF", m_host.Run("look"));

                OpenEverything();
                Keys("RightArrow", "LeftArrow");
                Assert.Contains("menu: Any 3 starters, only", m_host.Run("look"));
                Keys("Return");
                string perk = m_host.Run("look");
                Keys("RightArrow");
                string next = m_host.Run("look");
                Assert.Contains("menu: PERK OF", perk);
                Assert.Contains("Only this perk", perk);
                Assert.Contains("menu: MONSTERS", perk);
                Assert.NotEqual(perk, next);                       // another god's perk
                Keys("DownArrow", "Return");
                Assert.Contains("menu: DONE", m_host.Run("look"));  // the starters page
                Keys("Escape", "Escape", "Escape");
                OpenEverything();
            }
            finally
            {
                SystemPlayers.GetPlayer(0).SetDeity(null);
                SystemPlayers.Get.UnassignAll();
                m_host.Run("open MenuMain");
            }
        }
    }
}
