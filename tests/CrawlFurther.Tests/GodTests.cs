/*
 * Checks, on the one host shared through the "Host" collection, that each listed god can be found
 * by its exact name among the game's deities and offers at least one starter. The first test
 * spawns that starter through SystemPool and checks that it carries ModMonster, every component
 * type its traits list, and the god's brain type. The second test kills a spawned starter with a
 * hero-sourced hit, waits one frame, and looks for the god's named remains near where it stood.
 * Every pooled object a test creates is despawned at the end so the shared scene stays usable for
 * later tests.
 */
using System;
using System.Linq;
using CrawlFurther.Content.Gods.BelMora;
using CrawlFurther.Content.Gods.Jinx;
using CrawlFurther.Content.Gods.Kaurn;
using CrawlFurther.Content.Gods.Ossivar;
using CrawlFurther.Content.Gods.Sylvene;
using CrawlFurther.Content.Gods.Umbrael;
using CrawlFurther.Content.Gods.Vhorrul;
using CrawlFurther.Content.Gods.Ysveld;
using CrawlFurther.Content.Gods.Zhekra;
using CrawlFurther.Monsters;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace CrawlFurther.Tests
{
    [Collection("Host")]
    public class GodTests
    {
        private readonly HostFixture m_host;
        public GodTests(HostFixture host) { m_host = host; }

        /// <summary>
        /// Returns the first deity whose GetName matches exactly, or null when none does.
        /// </summary>
        internal static Deity God(string god) { return SystemDeity.GetDeities().FirstOrDefault(d => d.GetName() == god); }

        // Jobs 7-15: each god is offered with its starters; a starter spawned as the game's pool does carries
        // the mod's monster runtime, every behaviour its traits name and the god's own brain.
        [Theory]
        [InlineData("Zhekra", typeof(ZhkBrain))] [InlineData("Bel'Mora", typeof(BelBehaviour))]
        [InlineData("Sylvene", typeof(SylveneMonster))] [InlineData("Vhorrul", typeof(VhorrulBehaviour))]
        [InlineData("Kaurn", typeof(KaurnUnit))] [InlineData("Jinx", typeof(JinxMonster))]
        [InlineData("Ossivar", typeof(OssivarMonster))] [InlineData("Umbrael", typeof(UmbraelMonster))]
        [InlineData("Ysveld", typeof(YsvMonster))]
        public void GodIsOfferedAndItsMonstersCarryTheirRuntime(string god, Type brain)
        {
            m_host.Run("frames 300");
            Deity deity = God(god);
            Assert.NotNull(deity);
            GameObject[] starters = deity.GetStartingMonsters();
            Assert.NotEmpty(starters);
            // Starters are the mod's prefabs, told apart from vanilla ones by the "Mod" prefix on
            // the prefab name.
            Assert.StartsWith("Mod", starters[0].name);
            GameObject body = SystemPool.Spawn(starters[0], Vector3.zero);
            ModMonster runtime = body.GetComponent<ModMonster>();
            Assert.NotNull(runtime);
            // Traits.behaviours holds component types; a trait set with no behaviours passes this
            // check trivially.
            Assert.All(runtime.Traits.behaviours, t => Assert.NotNull(body.GetComponent(t)));
            Assert.NotNull(body.GetComponent(brain));
            SystemPool.Despawn(body);
        }

        // The god's death perk: a starter the hero kills leaves the god's remains where it fell.
        [Theory]
        [InlineData("Zhekra", "ModZhkLarvaHatch")] [InlineData("Bel'Mora", "ModBrine")]
        [InlineData("Sylvene", "ModSeed")] [InlineData("Vhorrul", "ModVhPyre")] [InlineData("Kaurn", "ModKrnSlagRod")]
        [InlineData("Ossivar", "ModBonePile")] [InlineData("Ysveld", "ModYsvDeathIce")]
        public void AMonsterOfTheGodLeavesItsRemainsOnDeath(string god, string remains)
        {
            m_host.Run("play");
            Vector3 at = new Vector3(300f, 300f, 0f);
            GameObject body = SystemPool.Spawn(God(god).GetStartingMonsters()[0], at);
            // A 999 hit credited to the hero is enough to kill, and Damage returning true shows
            // the hit counted.
            Assert.True(body.GetComponent<Health>().Damage(new DamageInfo(999f, 0f, 0f, Vector2.right, Util.ModUtil.HeroSource())));
            // One frame lets the death run and the remains appear.
            m_host.Run("frames 1");
            // The Vector2 cast drops z, so only the x/y distance matters: remains at (310, 320, 5)
            // are about 22.4 away and count, while ones at (330, 300) are 30 away and do not.
            GameObject[] left = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                .Where(g => g.name == remains && ((Vector2)(g.transform.position - at)).magnitude < 30f).ToArray();
            Assert.NotEmpty(left);
            foreach (GameObject g in left) SystemPool.Despawn(g);
            SystemPool.Despawn(body);
        }
    }
}
