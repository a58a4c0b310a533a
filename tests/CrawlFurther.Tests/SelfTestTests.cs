/*
 * Checks the self-test report the core writes into the plugin folder. Each core section header
 * must appear in the listed order, a count of initialised patch classes must be present, and the
 * host log must carry a self-test line.
 */
using System.IO;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 2: the self-test report the core writes once the game is ready.
    [Collection("Host")]
    public class SelfTestTests
    {
        private readonly HostFixture m_host;
        public SelfTestTests(HostFixture host) { m_host = host; }

        [Fact]
        public void ReportHoldsEveryCoreSectionInOrder()
        {
            string report = File.ReadAllText(Path.Combine(m_host.Root, "BepInEx/plugins/CrawlFurther/CrawlMod_selftest.txt"));
            int at = 0;
            foreach (string section in new[] { "mods started", "monsters", "menu pictures", "branding", "vault grid",
                "vault challenges", "ghost button controls", "chaos spells", "continue after win",
                "online (Crawl Online compatibility)", "CrawlAPI compatibility", "boss mods (CrawlCustomBosses and others)",
                "harmony patch classes", "test mode" })
            {
                // Each search starts at the previous header's position. A header that occurs only
                // earlier in the report is therefore not found, and the test fails with "out of
                // order".
                int i = report.IndexOf("== " + section + "\n", at);
                Assert.True(i >= 0, "section missing or out of order: " + section);
                at = i;
            }
            Assert.Matches(@"\d+ patch classes initialised", report);
            Assert.Contains("Self-test: ", m_host.Log);
        }
    }
}
