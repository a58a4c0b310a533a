using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 30: the mod's dressing of the game's screens: the title's wordmark, version line and cursor pips,
    // and the wordmark in the credits.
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
    }
}
