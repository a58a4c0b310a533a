using System.Text.RegularExpressions;
using Xunit;

namespace CrawlFurther.Tests
{
    [Collection("Host")]
    public class LoadTests
    {
        private readonly HostFixture m_host;
        public LoadTests(HostFixture host) { m_host = host; }

        // Job 1: both plug-ins load, every patch applies, all 21 packs register and the banner says so.
        [Fact]
        public void BothPluginsLoadPatchAndRegisterEveryPack()
        {
            Assert.Contains("loaded plug-in Crawl Further Core", m_host.BootText);
            Assert.Contains("loaded plug-in Crawl: Further", m_host.BootText);
            m_host.Run("frames 1");     // the banner shows only for the first 12 s of the game
            Assert.Matches(@"Harmony patches applied \(CrawlFurther\): \d+ ok, 0 failed", m_host.Log);
            Assert.Matches(@"Harmony patches applied \(CrawlFurther.Content\): \d+ ok, 0 failed", m_host.Log);
            Match banner = Regex.Match(m_host.Run("look"), @"Crawl: Further 1\.4\.6 loaded: 21/21 packs, (\d+) monsters");
            Assert.True(banner.Success, "banner with every pack registered");
            Assert.True(int.Parse(banner.Groups[1].Value) > 0);
        }
    }
}
