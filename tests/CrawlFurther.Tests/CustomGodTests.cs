using CrawlFurther.Content.Gods;
using CrawlFurther.Gods;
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
            m_host.Keys(keys);
        }

        private void OpenEverything()
        {
            Keys("F2");
            m_host.Run("click Progress");
            m_host.Run("click Open everything for this session (nothing is saved)");
            Keys("F2");
        }

        // Locked, the silver idol entry (after the gods on the strip) shows its challenge; open, it opens the god
        // editor: Vhorrul's perk and three starters confirm through the origin picker to READY with that idol.
        [Fact]
        public void TheSilverIdolIsLockedByItsChallengeThenConfirmsAGodOfVhorrulsPerk()
        {
            SystemPlayers.Get.UnassignAll();
            m_host.Run("open MenuJoin");
            try
            {
                Keys("Return", "LeftArrow", "LeftArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow");   // P1 joins; the idols' row
                string locked = m_host.Run("look");
                Keys("Return");
                Assert.Contains("menu: SILVER IDOL", locked);
                Assert.Contains("Evolve your monsters 60", locked);
                Assert.DoesNotContain("menu: PERK OF", m_host.Run("look"));

                OpenEverything();
                Keys("UpArrow", "DownArrow");
                Assert.Contains("menu: Any 3 starters, only", m_host.Run("look"));
                Keys("Return");
                string perk = m_host.Run("look");
                Keys("RightArrow");
                Assert.Contains("menu: PERK OF", perk);
                Assert.Contains("Only this perk", perk);
                Assert.Contains("menu: VHORRUL", m_host.Run("look"));   // another god's perk
                Keys("DownArrow", "Return");
                Assert.Contains("menu: DONE", m_host.Run("look"));      // the starters page
                Keys("Return", "RightArrow", "Return", "DownArrow", "Return", "Return");   // three starters, DONE
                Keys("Return", "Return");                               // the origin and the ghost form
                Assert.Contains("menu: READY", m_host.Run("look"));
                Deity idol = SystemPlayers.GetPlayer(0).GetDeity();
                Assert.Equal("Silver Idol", idol.GetName());
                Assert.DoesNotContain(idol, SystemDeity.GetDeities());
                Assert.Equal("Vhorrul", CustomGod.Get(0, SlotTier.Silver).PerkGod.GetName());
                Assert.Equal(3, idol.GetStartingMonsters().Length);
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
