using Xunit;

namespace CrawlFurther.Tests
{
    [Collection("Host")]
    public class LoadTests
    {
        private readonly HostFixture m_host;
        public LoadTests(HostFixture host) { m_host = host; }

        [Fact]
        public void HostStartsAndReportsItsPlugins()
        {
            Assert.Contains("Chainloader startup complete", m_host.BootText);
            Assert.Matches("found no plug-ins|loaded plug-in", m_host.BootText);
        }
    }
}
