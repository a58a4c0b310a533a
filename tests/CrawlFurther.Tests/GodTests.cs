using System.Linq;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    [Collection("Host")]
    public class GodTests
    {
        private readonly HostFixture m_host;
        public GodTests(HostFixture host) { m_host = host; }

        // Jobs 7-15: each god is offered with its starters, and a starter spawned from it carries the
        // mod's monster runtime (ModMonster).
        [Theory]
        [InlineData("Zhekra")] [InlineData("Bel'Mora")] [InlineData("Sylvene")]
        [InlineData("Vhorrul")] [InlineData("Kaurn")] [InlineData("Jinx")]
        [InlineData("Ossivar")] [InlineData("Umbrael")] [InlineData("Ysveld")]
        public void GodIsOfferedAndItsMonstersCarryTheirRuntime(string god)
        {
            m_host.Run("frames 300");
            Deity deity = SystemDeity.GetDeities().FirstOrDefault(d => d.GetName() == god);
            Assert.NotNull(deity);
            GameObject[] starters = deity.GetStartingMonsters();
            Assert.NotEmpty(starters);
            GameObject body = Object.Instantiate(starters[0]);
            body.SetActive(true);
            Component runtime = body.GetComponent("ModMonster");
            Assert.NotNull(runtime);
            Assert.StartsWith("Mod", starters[0].name);
            Object.Destroy(body);
        }
    }
}
