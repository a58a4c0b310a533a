using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using CrawlFurther.Combat;
using CrawlFurther.Monsters;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 16: the monster core, through monsters built from MonsterDefs as a pack builds them, spawned
    // as the game spawns them and hit through Health.Damage as the game hits.
    [Collection("Host")]
    public class MonsterCoreTests
    {
        private static bool s_regenHere;
        private readonly HostFixture m_host;
        public MonsterCoreTests(HostFixture host) { m_host = host; }

        private static GameObject Spawn(MonsterDef def)
        {
            Player prefab = MonsterFactory.Build(def);
            return SystemPool.Spawn(prefab.gameObject, SystemLevel.GetHeroObject().transform.position + new Vector3(400f, 0f, 0f));
        }

        // The test's monsters leave the mod's list of built monsters again.
        private static void Forget(params string[] ids)
        {
            foreach (string id in ids) MonsterFactory.Built.Remove(id);
        }

        private static bool Hit(GameObject victim, GameObject by, float amount)
        {
            return victim.GetComponent<Health>().Damage(new DamageInfo(amount, 0f, 0f, Vector2.zero, new DamageSource(by)), false);
        }

        private static bool Showing(string overlay)
        {
            return Resources.FindObjectsOfTypeAll<GameObject>().Any(g => g.name.StartsWith(overlay) && g.activeInHierarchy);
        }

        // TierRules as the content sets them: a starter gets the health floor and the starter damage,
        // a tier-3 monster the tier's health and damage on top of its own; its plate takes one hit.
        [Fact]
        public void MonstersAreTunedByTierAndAPlateBlocksTheHerosHit()
        {
            m_host.Run("play");
            GameObject hero = SystemLevel.GetHeroObject();
            Health heroHealth = hero.GetComponent<Health>();
            heroHealth.ResetHealth();
            GameObject starter = Spawn(new MonsterDef { id = "TestCoreStarter", basePrefab = "EnemySkeleton", evolveCost = 0f,
                                                        traits = new MonsterTraits { maxPlates = 1, showPlateCount = true } });
            GameObject brute = Spawn(new MonsterDef { id = "TestCoreBrute", basePrefab = "EnemySkeleton", evolveCost = 4.5f, health = 10f, damageMult = 1.5f });
            try
            {
                Assert.Equal(TierRules.StarterMinHealth, starter.GetComponent<Health>().GetHealthMax());
                Assert.Equal(10f * TierRules.T3Health, brute.GetComponent<Health>().GetHealthMax(), 3);

                float before = heroHealth.GetHealthCurrent();
                Assert.True(Hit(hero, brute, 1f));
                Assert.Equal(before - 1.5f * TierRules.T3Damage, heroHealth.GetHealthCurrent(), 3);
                before = heroHealth.GetHealthCurrent();
                Assert.True(Hit(hero, starter, 1f));
                Assert.Equal(before - TierRules.StarterDamage, heroHealth.GetHealthCurrent(), 3);

                starter.SendMessage("ModGainPlates", 1);
                Assert.Equal(1, starter.GetComponent<ModMonster>().Plates);
                Assert.True(Showing("ModIndPlates1"));
                Assert.False(Hit(starter, hero, 1f));
                Assert.Equal(TierRules.StarterMinHealth, starter.GetComponent<Health>().GetHealthCurrent());
                Assert.False(Showing("ModIndPlates1"));
                Assert.True(Hit(starter, hero, 1f));
                Assert.Equal(TierRules.StarterMinHealth - 1f, starter.GetComponent<Health>().GetHealthCurrent());
            }
            finally { SystemPool.Despawn(starter); SystemPool.Despawn(brute); heroHealth.ResetHealth(); Forget("TestCoreStarter", "TestCoreBrute"); }
        }

        // Regen heals at regenPerSecond up to full health only while regenAt holds, with its mark shown.
        [Fact]
        public void RegenHealsWhereItsRuleHoldsAndShowsItsMark()
        {
            m_host.Run("play");
            GameObject body = Spawn(new MonsterDef { id = "TestCoreRegen", basePrefab = "EnemySkeleton", evolveCost = 2.5f, health = 5f,
                                                     traits = new MonsterTraits { regenAt = p => s_regenHere, regenPerSecond = 1f } });
            Health health = body.GetComponent<Health>();
            try
            {
                Hit(body, SystemLevel.GetHeroObject(), 2f);
                float hurt = health.GetHealthCurrent();
                m_host.Run("frames 60");
                Assert.Equal(hurt, health.GetHealthCurrent());
                Assert.False(Showing("ModIndRegen"));

                s_regenHere = true;
                m_host.Run("frames 60");
                Assert.Equal(hurt + 1f, health.GetHealthCurrent(), 1);
                Assert.True(Showing("ModIndRegen"));
                m_host.Run("frames 120");
                Assert.Equal(health.GetHealthMax(), health.GetHealthCurrent());

                s_regenHere = false;
                m_host.Run("frames 2");
                Assert.False(Showing("ModIndRegen"));
            }
            finally { s_regenHere = false; SystemPool.Despawn(body); Forget("TestCoreRegen"); }
        }

        // A monster with the echo trait repeats its attack's effect after echoDelay; one without does not.
        [Fact]
        public void AnEchoingMonsterRepeatsItsAttackAfterTheDelay()
        {
            m_host.Run("play");
            int echoes = 0;
            GameObject swipe = FxFactory.Clone("DamageGiantRatAttack", "ModTestCoreSwipe");
            GameObject echo = FxKit.EchoOf(swipe);
            FxFactory.OnSpawn[echo] = i => echoes++;
            MonsterDef def = new MonsterDef { id = "TestCoreEcho", basePrefab = "EnemySkeleton", evolveCost = 2.5f,
                                              traits = new MonsterTraits { echo = true, echoDelay = 0.5f },
                                              customize = (go, p) => Traverse.Create(p).Field("m_attackDamageEffects").GetValue<List<DamageEffectData>>()[0].m_object = swipe };
            GameObject body = Spawn(def);
            try
            {
                body.SendMessage("AnimAttack", 0);
                m_host.Run("frames 20");
                Assert.Equal(0, echoes);
                m_host.Run("frames 20");
                Assert.Equal(1, echoes);
            }
            finally { SystemPool.Despawn(body); FxFactory.OnSpawn.Remove(echo); Forget("TestCoreEcho"); }
        }

        // A gold thief's hit takes one gold from the hero and floats a number over the thief.
        [Fact]
        public void AGoldThiefsHitTakesOneGoldAndFloatsANumber()
        {
            m_host.Run("play");
            GameObject hero = SystemLevel.GetHeroObject();
            hero.GetComponent<Health>().ResetHealth();
            PlayerData heroData = SystemPlayers.GetHeroPlayerData();
            heroData.OnGoldCollected(3);
            float gold = heroData.Gold;
            GameObject thief = Spawn(new MonsterDef { id = "TestCoreThief", basePrefab = "EnemySkeleton", evolveCost = 0f,
                                                      traits = new MonsterTraits { stealsGold = true } });
            try
            {
                Assert.False(Showing("ModFloatNumber"));
                Assert.True(Hit(hero, thief, 0.5f));
                Assert.Equal(gold - 1f, heroData.Gold);
                Assert.True(Showing("ModFloatNumber"));
            }
            finally { SystemPool.Despawn(thief); hero.GetComponent<Health>().ResetHealth(); Forget("TestCoreThief"); }
        }

        // The evolve challenge goal of a mod monster: its own goal (at most MaxGoal), none, or one by its cost.
        [Fact]
        public void AModMonstersChallengeGoalFollowsItsDef()
        {
            Player byCost = MonsterFactory.Build(new MonsterDef { id = "TestGoalCost", basePrefab = "EnemySkeleton", evolveCost = 4.5f, challenge = new ChallengeDef() });
            Player own = MonsterFactory.Build(new MonsterDef { id = "TestGoalOwn", basePrefab = "EnemySkeleton", evolveCost = 0f, challenge = new ChallengeDef { goal = 50 } });
            Player none = MonsterFactory.Build(new MonsterDef { id = "TestGoalNone", basePrefab = "EnemySkeleton", evolveCost = 0f, challenge = new ChallengeDef { none = true } });
            Player unlisted = MonsterFactory.Build(new MonsterDef { id = "TestGoalUnlisted", basePrefab = "EnemySkeleton", evolveCost = 1f });
            Assert.Equal(10, Challenges.GoalOf(byCost, true));
            Assert.Equal(Challenges.MaxGoal, Challenges.GoalOf(own, true));
            Assert.Equal(0, Challenges.GoalOf(none, true));
            Assert.Equal(5, Challenges.GoalOf(unlisted, true));
            Assert.Equal(0, Challenges.GoalOf(unlisted, false));
            Forget("TestGoalCost", "TestGoalOwn", "TestGoalNone", "TestGoalUnlisted");
        }
    }
}
