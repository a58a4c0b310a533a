using System.Collections.Generic;
using System.Linq;
using CrawlFurther.Compat;
using CrawlFurther.Monsters;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Jobs 3 and 21: the mod's bosses (Bosses.Enabled in the fixture's config), F10 and the game's boss pick.
    [Collection("Host")]
    public class BossTests
    {
        private readonly HostFixture m_host;
        public BossTests(HostFixture host) { m_host = host; }

        private static Boss Built(string displayName)
        {
            return BossFactory.Built.Single(b => b.GetDisplayName() == displayName);
        }

        private static List<DamageEffectData> Slots(Boss boss, string part)
        {
            PropTrap trap = boss.GetComponentsInChildren<PropTrap>(true).Single(t => t.name == part);
            return Traverse.Create(trap).Field("m_attackDamageEffects").GetValue<List<DamageEffectData>>();
        }

        // The hero, at level 10 by the F2 panel, goes through the portal room's portal to the boss fight.
        internal static void ThroughThePortal(HostFixture host, GameObject hero)
        {
            host.Panel("Player", "Everyone: skip to level 10");
            host.Panel("Run", "Go to the portal room");
            IntoThePortal(host, hero);
        }

        // The hero, in the portal room, walks to its portal and uses it with Accept.
        internal static void IntoThePortal(HostFixture host, GameObject hero)
        {
            host.WalkTo(hero, SystemLevel.GetCurrentRoom().GetComponentInChildren<PropPortal>().transform.position);
            host.Action();
        }

        // Job 3: each F10 steps the forced boss through the built bosses and back to random; a run
        // started while one is forced gets it as its boss.
        [Fact]
        public void F10ForcesAModBossAndTheNextRunGetsIt()
        {
            Assert.Null(BossFactory.Forced);
            m_host.Run("key F10");
            Assert.Contains("Next boss: - Challenge THE LEVIATHAN -", m_host.Run("look"));
            m_host.Run("key F10");
            Assert.Contains("Next boss: - Challenge PANDEMONIUM -", m_host.Run("look"));
            m_host.Run("play");
            Assert.Same(Built("- Challenge PANDEMONIUM -"), SystemGame.Get.GetNextBoss());
            m_host.Run("key F10");
            Assert.Contains("Next boss: random", m_host.Run("look"));
            Assert.Null(BossFactory.Forced);
        }

        // Job 3: F10's note stays up the four seconds it is promised: three seconds (180 frames) on, it still shows.
        [Fact]
        public void TheF10NoteStaysUpFourSeconds()
        {
            m_host.Run("key F10");
            try
            {
                m_host.Run("frames 180");
                Assert.Contains("Next boss: - Challenge THE LEVIATHAN -", m_host.Run("look"));
            }
            finally { m_host.Run("key F10"); m_host.Run("key F10"); }
        }

        // Job 21 in a run: with the Leviathan forced (F10), the hero at level 10 goes through the portal room's
        // portal; the fight is the Leviathan's, in the boss room, its intro shows its name and the game's hydra
        // drawn from its atlas with the hydra's three heads, all dressed in the Leviathan's art, and her swing hurts
        // it. The fight stays open: the next run ends it.
        [Fact]
        public void TheRunsBossFightIsTheForcedLeviathanWithItsIntro()
        {
            m_host.Run("key F10");
            try
            {
                int said = m_host.Log.Length;
                ThroughThePortal(m_host, m_host.PlayAlone());
                m_host.Run("frames 1");
                Assert.True(SystemLevel.GetBossEncounterActive());
                Assert.Contains("Boss scene dressed with BossLeviathanArt: 4 frames, 4 sprites", m_host.Log.Substring(said));
                exAtlas art = BossFactory.ArtOf[Built("- Challenge THE LEVIATHAN -")].atlas;
                exSpriteAnimation[] heads = Object.FindObjectsOfType<MenuBossHydraParts>().Single().GetComponentsInChildren<exSpriteAnimation>(true);
                Assert.Equal(3, heads.Length);
                Assert.All(heads, h => { Assert.Same(art, h.GetComponent<exSprite>().atlas); Assert.Same(art, h.defaultAnimation.frameInfos[0].atlas); });
                Assert.True(SystemLevel.GetCurrentRoom().m_bossRoom);
                Assert.Same(Built("- Challenge THE LEVIATHAN -"), CompatBosses.EncounterBoss);
                Assert.Contains("menu: - Challenge THE LEVIATHAN -", m_host.Run("look"));
                Health boss = SystemLevel.GetBossEncounter().GetBoss().GetComponent<Health>();
                GodPerkTests.Swing(m_host, boss.gameObject); // the hero's blow lands on the boss
                Assert.True(boss.GetHealthCurrent() < boss.GetHealthMax());
            }
            finally { m_host.Run("key F10"); m_host.Run("key F10"); }
        }

        // Job 21: the boss takes the hero side's hits only: in Pandemonium's fight (F10 twice), which the hero
        // (invulnerable) leaves alone for 600 frames, the bot's monster, hostile spawns and its jacks leave it whole.
        [Fact]
        public void TheBossKeepsItsHealthWhileTheHeroLeavesItAlone()
        {
            m_host.Run("key F10"); m_host.Run("key F10");
            GodPerkTests.Invulnerable(m_host);
            try
            {
                ThroughThePortal(m_host, GodPerkTests.Play(m_host));
                GodPerkTests.Spawn(m_host, "Rivet Imp");
                GodPerkTests.Spawn(m_host, "Acid Grub");
                Health boss = SystemLevel.GetBossEncounter().GetBoss().GetComponent<Health>();
                m_host.Run("frames 600");
                Assert.Equal(boss.GetHealthMax(), boss.GetHealthCurrent());
            }
            finally { GodPerkTests.Invulnerable(m_host); m_host.Run("key F10"); }
        }

        // The hero gains a level for each monster she kills: at level 9 the portal waits; once she has felled the
        // monster player's body she is level 10 and it takes her to the boss fight.
        [Fact]
        public void KillsRaiseTheHerosLevelAndAtTenThePortalTakesHer()
        {
            GameObject hero = GodPerkTests.Play(m_host);
            GodPerkTests.Invulnerable(m_host); // the bot's blows neither fell the hero nor cut her swing short
            try
            {
                m_host.Run("key F2"); m_host.Run("click Player"); m_host.Run("type 9"); m_host.Run("click Go"); m_host.Run("key F2");
                m_host.Panel("Run", "Go to the portal room");
                Vector2 portal = SystemLevel.GetCurrentRoom().GetComponentInChildren<PropPortal>().transform.position;
                m_host.WalkTo(hero, portal);
                m_host.Run("key Return");
                Assert.False(SystemLevel.GetBossEncounterActive());
                Health foe = SystemPlayers.GetPlayer(1).GameObject.GetComponent<Health>();
                for (int i = 0; i < 20 && foe.IsAlive(); i++) GodPerkTests.Swing(m_host, foe.gameObject);
                Assert.Equal(10, SystemPlayers.GetHeroPlayerData().GameData.Level);
                m_host.WalkTo(hero, portal);
                m_host.Run("key Return");
                Assert.True(SystemLevel.GetBossEncounterActive());
            }
            finally { GodPerkTests.Invulnerable(m_host); }
        }

        // With none forced, the game's own boss gives way to a built one at BossFactory.Chance.
        [Fact]
        public void WithoutAForcedBossTheGamesPickIsReplacedAtTheChance()
        {
            float chance = BossFactory.Chance;
            try
            {
                // one draw per place in the boss order: the second run is the one drawn at the new chance
                BossFactory.Chance = 1f;
                m_host.Run("play"); m_host.Run("play");
                Assert.Contains(SystemGame.Get.GetNextBoss(), BossFactory.Built);
                BossFactory.Chance = 0f;
                m_host.Run("play"); m_host.Run("play");
                Assert.True(CompatBosses.IsVanillaBoss(SystemGame.Get.GetNextBoss()));
            }
            finally { BossFactory.Chance = chance; }
        }

        // Job 21: both bosses are built from the game's bosses, their parts fire the mod's effects,
        // the game's own bosses keep theirs, and a spawned boss runs the mod's boss brain.
        [Fact]
        public void LeviathanAndPandemoniumAreBuiltWithTheirAttacks()
        {
            Boss leviathan = Built("- Challenge THE LEVIATHAN -"), pandemonium = Built("- Challenge PANDEMONIUM -");
            Assert.Equal(2, BossFactory.Built.Count);
            Assert.All(Slots(leviathan, "TrapA").Skip(1).Take(6), d => Assert.Equal("ModLevBrineJet", d.m_object.name));
            Assert.Equal("ModAnchorHook", Slots(leviathan, "TrapB")[4].m_object.name);
            Assert.False(Slots(leviathan, "TrapB")[4].m_attach);
            Assert.Equal("ModJuggleBall", Slots(pandemonium, "TentacleL")[0].m_object.name);
            Assert.Equal("ModBossDie", Slots(pandemonium, "TentacleR")[2].m_object.name);
            Assert.Equal("ModSpotlightBeam", Slots(pandemonium, "Eye")[0].m_object.name);

            Boss hydra = Resources.FindObjectsOfTypeAll<Boss>().Single(b => b.name == "BossHydra");
            Assert.DoesNotContain(Slots(hydra, "TrapA"), d => d.m_object.name.StartsWith("Mod"));

            GameObject body = SystemPool.Spawn(pandemonium.gameObject, Vector3.zero);
            try { Assert.Equal("Pandemonium", Traverse.Create(body.GetComponent("BossBrain")).Field("kind").GetValue().ToString()); }
            finally { SystemPool.Despawn(body); }
        }
    }
}
