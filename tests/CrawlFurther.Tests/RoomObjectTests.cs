/*
 * Room-object tests run in a solo game: each test starts with Start, places an object through
 * TestGame.PlaceObject, walks the hero to it with Use and then checks gold, buffs or damage taken.
 * Bite measures a fresh Iron Snare's hit on the hero, so a buff shows as a ratio of the snare's
 * plain 0.5. The tests share the "Host" collection fixture, so each finally block destroys what it
 * placed and clears buffs it gave, leaving the host's game unchanged for the next test.
 */
using CrawlFurther.Items;
using CrawlFurther.Objects;
using CrawlFurther.Testing;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 24: room objects A and B, their spawning rules, buffs, secrets and config.
    [Collection("Host")]
    public class RoomObjectTests
    {
        private readonly HostFixture m_host;
        public RoomObjectTests(HostFixture host) { m_host = host; }

        private PlayerData Start()
        {
            // Five frames run after PlayAlone so the hero's body and data exist before tests read
            // them.
            m_host.PlayAlone();
            m_host.Run("frames 5");
            return SystemPlayers.GetHeroPlayerData();
        }

        // The hero walks to the object and presses the action key.
        private void Use(GameObject obj, PlayerData pd)
        {
            m_host.WalkTo(pd.GameObject, obj.transform.position);
            m_host.Run("key Return");
        }

        // What an Iron Snare placed beside the hero takes off her when she steps into it.
        private float Bite(PlayerData pd)
        {
            GameObject snare = TestGame.PlaceObject("IronSnare");
            Health h = pd.GameObject.GetComponent<Health>();
            float before = h.GetHealthCurrent();
            m_host.WalkTo(pd.GameObject, snare.transform.position);
            // Two frames give the snare time to strike once the hero stands in it.
            m_host.Run("frames 2");
            // The snare is removed here so a later Bite, or the next test, does not meet it.
            Object.Destroy(snare);
            // Health before minus after is the damage taken, e.g. 3 before and 2.75 after gives
            // the warded 0.25.
            return before - h.GetHealthCurrent();
        }

        [Fact]
        public void AWardShrineTakesItsPriceOnceAndWardsTheHero()
        {
            PlayerData hero = Start();
            GameObject shrine = TestGame.PlaceObject("WardShrine");
            try
            {
                // Adding 40 makes sure the hero can afford the 30 price whatever gold the run
                // began with.
                TestGame.AddGold(hero, 40);
                float gold = hero.Gold;
                Use(shrine, hero);
                Assert.Equal(gold - 30f, hero.Gold);
                Assert.True(ObjectKit.HasBuff(hero, "modobjward"));

                // A second use of the same shrine must charge nothing: gold stays at the first
                // result.
                Use(shrine, hero);
                Assert.Equal(gold - 30f, hero.Gold);
                Assert.Equal(0.25f, Bite(hero), 3); // the snare's 0.5, halved
            }
            finally { Object.Destroy(shrine); ObjectKit.ClearBuffs(hero); }
        }

        [Fact]
        public void AHeroShortOfThePriceIsRefusedAndKeepsHisGold()
        {
            PlayerData hero = Start();
            GameObject shrine = TestGame.PlaceObject("WardShrine");
            try
            {
                // All gold is spent first so the hero holds exactly 10, below the 30 price, and a
                // refusal shows as 10 unchanged.
                hero.SpendGold((int)hero.Gold);
                TestGame.AddGold(hero, 10);
                Use(shrine, hero);
                Assert.Equal(10f, hero.Gold);
                Assert.False(ObjectKit.HasBuff(hero, "modobjward"));
            }
            finally { Object.Destroy(shrine); }
        }

        [Fact]
        public void TheCursedAltarsBuffLastsTheFloorAndEndsOnTheNext()
        {
            PlayerData hero = Start();
            GameObject altar = TestGame.PlaceObject("CursedAltar");
            try
            {
                Use(altar, hero);
                Assert.True(ObjectKit.HasBuff(hero, "modobjcurse_dmg"));
                Assert.True(ObjectKit.HasBuff(hero, "modobjcurse_res"));
                Assert.Equal(0.65f, Bite(hero), 3); // the snare's 0.5, 1.3 times

                // The buffs are floor-long, so moving on and letting 30 frames pass must clear
                // both.
                TestGame.NextFloor();
                m_host.Run("frames 30");
                Assert.False(ObjectKit.HasBuff(hero, "modobjcurse_dmg"));
                Assert.False(ObjectKit.HasBuff(hero, "modobjcurse_res"));
            }
            finally { Object.Destroy(altar); ObjectKit.ClearBuffs(hero); }
        }

        // A trap bites where it is aimed: the human monster player walks to the Chain Winch, aims it up with a
        // movement key and fires it with the action key: the hook flies up.
        [Fact]
        public void AMonsterPlayerAimsAPlacedTrapAndFiresItWithTheActionKey()
        {
            SecretTests.WithHumanMonster(m_host, p3 =>
            {
                GodPerkTests.Spawn(m_host, "Chain Winch");  // the F2 panel sets it beside the hero
                // The winch's hook is found among all PropTraps by its name prefix.
                GameObject trap = System.Array.Find(Object.FindObjectsOfType<PropTrap>(), t => t.name.StartsWith("ModObjChainHook")).gameObject;
                try
                {
                    m_host.WalkTo(p3.GameObject, trap.transform.position, true);
                    m_host.Run("key Keypad8");
                    m_host.Action(true);
                    // A rotation of 90 degrees on the hook's damage effect is the upward aim set
                    // with Keypad8.
                    Assert.Contains(Object.FindObjectsOfType<DamageEffect>(), d => d.name.StartsWith("ModObjHook") && d.transform.eulerAngles.z == 90f);
                }
                finally { Object.Destroy(trap); }
            });
        }

        [Fact]
        public void TheSkeletonKeyMakesTheKeyholeTenTimesLikelierWhenARoomFills()
        {
            PlayerData hero = Start();
            Room room = SystemLevel.GetCurrentRoom();
            ObjSpawn spawn = ObjectKit.Defs["BKeyhole"].spawn;

            // The first fill, without the key, leaves the keyhole's spawn weight at its base of
            // 2.5.
            SystemLevel.Get.SpawnRoomContent(room);
            Assert.Equal(2.5f, spawn.weight);

            TestGame.GiveItem(ItemRegistry.Items["ArtifactSkeletonKey"]);
            try
            {
                SystemLevel.Get.SpawnRoomContent(room);
                // With the Skeleton Key held, the next fill raises the weight to 25, ten times the
                // base.
                Assert.Equal(25f, spawn.weight);
            }
            finally { hero.GameData.RemovePowerupPrefab(ItemRegistry.Items["ArtifactSkeletonKey"]); }
        }
    }
}
