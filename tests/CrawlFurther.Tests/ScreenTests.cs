using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 30: the mod's dressing of the game's screens: the title's wordmark, version line and cursor pips,
    // the wordmark in the credits, and the god grid's pages.
    [Collection("Host")]
    public class ScreenTests
    {
        private readonly HostFixture m_host;
        public ScreenTests(HostFixture host) { m_host = host; }

        private static Renderer Drawn(Transform under, string name)
        {
            foreach (Transform t in under.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t.GetComponent<Renderer>();
            return null;
        }

        [Fact]
        public void TheTitleCarriesTheWordmarkTheVersionLineAndPipsBesideTheSelectedRow()
        {
            m_host.Run("open MenuMain");
            m_host.Run("frames 2");
            Transform title = SystemMenu.Get.transform.Find("MenuMain");
            Assert.Contains("menu: Crawl: Further 1.4.6", m_host.Run("look"));
            Assert.NotNull(title.Find("Title/ModWordmark"));
            Renderer pip = Drawn(title, "ModPipL");
            Assert.True(pip != null && pip.enabled, "a pip burns beside the selected row");
            Assert.Contains("Menu refresh: pips True, motes True, footer True", m_host.Log);

            m_host.Run("open MenuCredits");
            try
            {
                Transform logo = SystemMenu.Get.transform.Find("MenuCredits/Scroll/Logo");
                Assert.NotNull(logo.Find("ModWordmark"));
                Assert.Equal(1, logo.GetComponentsInChildren<CrawlFurther.UI.TitleWordmark>(true).Length);
            }
            finally { m_host.Run("open MenuMain"); }
        }

        // The god grid reads Random, the gods (Gholoth first) and the idols after them, three to a row and three
        // rows to a page: its 14 entries show 9, then the last 5 on the second page.
        [Fact]
        public void TheGodGridReadsRandomTheGodsThenTheIdolsOnTwoPages()
        {
            SystemPlayers.Get.UnassignAll();
            m_host.Run("open MenuJoin");
            Transform strip = SystemMenu.Get.transform.Find("MenuJoin/MenuJoinPlayer1/DeitySelect/Menu");
            try
            {
                m_host.Keys("Return", "UpArrow", "UpArrow", "UpArrow", "UpArrow", "LeftArrow", "LeftArrow");
                Assert.Contains("menu: RANDOM", m_host.Run("look"));
                m_host.Keys("RightArrow");
                Assert.Contains("menu: Gholoth", m_host.Run("look"));
                Assert.Equal(9, strip.GetComponentsInChildren<MenuItemImage>().Length);
                m_host.Keys("DownArrow", "DownArrow", "DownArrow", "RightArrow");
                Assert.Contains("menu: TRIALS", m_host.Run("look"));
                m_host.Keys("LeftArrow", "LeftArrow", "DownArrow");
                Assert.Contains("menu: SILVER IDOL", m_host.Run("look"));
                m_host.Keys("RightArrow");
                Assert.Contains("menu: GOLD IDOL", m_host.Run("look"));
                Assert.Equal(5, strip.GetComponentsInChildren<MenuItemImage>().Length);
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
