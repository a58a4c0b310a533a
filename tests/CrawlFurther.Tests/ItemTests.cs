/*
 * Tests the mod's shop items and the hero perks they drive, all on the shared host, whose state
 * carries over from one test to the next. The perk tests start a hero-only run, give items through
 * TestGame and then call Health.Damage or OnKilledPlayer directly with DamageInfo built by Hit.
 * They read the results from Health, HeroPerks and the DamageInfo itself. The other tests drive
 * the game through host commands, using the shop, the F2 panel and the vault's menu keys. Tests
 * that give lasting items remove them in finally blocks through Drop, so later tests start without
 * those perks.
 */
using System.Linq;
using CrawlFurther.Content.Items;
using CrawlFurther.Items;
using CrawlFurther.Testing;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 22: shop items and the hero perks they drive (HeroItemHooks, HeroPerks, HeroPerks2, HeroPerks3).
    [Collection("Host")]
    public class ItemTests
    {
        private readonly HostFixture m_host;
        public ItemTests(HostFixture host) { m_host = host; }

        /// <summary>
        /// PlayAlone clears leftover hitboxes and the bot's body, and five frames let the run
        /// settle. An unknown id throws from the registry's indexer.
        /// </summary>
        private PlayerData StartWith(params string[] items)
        {
            m_host.PlayAlone();
            m_host.Run("frames 5");
            PlayerData hero = SystemPlayers.GetHeroPlayerData();
            foreach (string id in items) TestGame.GiveItem(ItemRegistry.Items[id]);
            return hero;
        }

        private static void Drop(PlayerData hero, params string[] items)
        {
            foreach (string id in items) hero.GameData.RemovePowerupPrefab(ItemRegistry.Items[id]);
        }

        private static PlayerData Monster()
        {
            // The monster player's data outlives its despawned body, so it can still be passed as
            // a kill victim. First throws when no non-hero player exists.
            return SystemPlayers.GetPlayers().First(p => p != null && !p.IsHero);
        }

        private static DamageInfo Hit(GameObject from, float amount, bool status = false)
        {
            // Passing the hero's body as the source makes the hit the hero's own, which the bell
            // test relies on.
            DamageInfo d = new DamageInfo(amount, 0f, 0f, Vector2.zero, new DamageSource(from, from, null));
            // Marks the hit as status damage, which plates let through.
            d.m_isDamageFromStatus = status;
            return d;
        }

        // The game's shop: "Go to the shop" leads to pedestals stocked from the shop groups, mod items among
        // them. The hero walks to the potion pedestal and buys with the action key; as the game hands the potion
        // over (Powerup.Collect), the mod's potion perk acts: its burst pops at the hero.
        [Fact]
        public void TheShopSellsModItemsAndABoughtPotionActs()
        {
            // The order must match ItemPack3.Quaff, which is indexed by the same position: if
            // WyrmBlood is stocked, its burst is Quaff[1].
            Powerup[] potions = { ItemPack3.TrollMarrow, ItemPack3.WyrmBlood, ItemPack3.HaresDew, ItemPack3.BerserkerGrog,
                ItemPack3.Stoneskin, ItemPack3.Quicksilver, ItemPack3.ChaosBrew };
            PlayerData hero = StartWith();
            PropPurchasable pedestal = null;
            // Stops at the first shop whose pedestals include one of these potions, checking at
            // most five shops.
            for (int floor = 0; floor < 5 && pedestal == null; floor++)
            {
                if (floor > 0) m_host.PlayAlone(); // a new floor would bring the monster player's bot back
                m_host.Panel("Run", "Go to the shop");
                PropPurchasable[] shop = SystemLevel.GetCurrentRoom().GetComponentsInChildren<PropPurchasable>();
                Assert.Equal(4, shop.Length);
                Assert.Contains(shop, p => ItemRegistry.Items.ContainsValue(p.GetPurchasable() as Powerup));
                // The `as` cast gives null for anything that is not a Powerup, so such pedestals
                // never match.
                pedestal = shop.FirstOrDefault(p => potions.Contains(p.GetPurchasable() as Powerup)); // now and then a vanilla one
            }
            Powerup potion = (Powerup)pedestal.GetPurchasable();
            TestGame.AddGold(hero, 100);
            // The balance is read after the top-up, so the expected result is measured from the
            // real total.
            float gold = hero.Gold;

            m_host.WalkTo(hero.GameObject, pedestal.transform.position);
            m_host.Run("key Return");
            // The purchase takes exactly the cost; for example, 150 gold less a cost of 40 leaves
            // 110.
            Assert.Equal(gold - potion.GetCost(), hero.Gold);
            string burst = ItemPack3.Quaff[System.Array.IndexOf(potions, potion)].name;
            // Matched by prefix so that an instance name with a suffix still counts.
            Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith(burst));
        }

        // A potion counts down in fights only: Troll Marrow (the F2 panel's Items page) runs its HUD timer while the
        // next room's monsters are fought behind its locked doors, and stops once the hero has cut them all down.
        [Fact]
        public void TrollMarrowsTimerRunsWhileTheRoomsMonstersAreFought()
        {
            m_host.PlayAlone();
            foreach (string c in new[] { "key F2", "click Items", "type Troll Marrow", "click Troll Marrow", "frames 1", "type", "key F2" }) m_host.Run(c);
            // Single throws unless exactly one Countdown text exists.
            System.Func<int> shown = () => int.Parse(Object.FindObjectsOfType<TextMesh>().Single(t => t.name == "Text" && t.transform.parent.name == "Countdown").text);
            // Invulnerable is a toggle, and the call in finally switches it back.
            GodPerkTests.Invulnerable(m_host);
            try
            {
                m_host.Panel("Run", "Next room");
                m_host.Run("frames 120");
                Assert.True(shown() < 15);
                Player[] monsters = SystemLevel.GetCurrentRoom().GetComponentsInChildren<Player>();
                // Swings at the first monster still alive, at most 60 times, waiting 12 frames
                // after each swing.
                for (int i = 0; i < 60 && monsters.Any(m => m.GetComponent<Health>().IsAlive()); i++)
                {
                    GodPerkTests.Swing(m_host, monsters.First(m => m.GetComponent<Health>().IsAlive()).gameObject);
                    m_host.Run("frames 12");
                }
                // If the number shown is unchanged after 120 more frames, the timer has stopped.
                int left = shown();
                m_host.Run("frames 120");
                Assert.Equal(left, shown());
            }
            finally { GodPerkTests.Invulnerable(m_host); }
        }

        // The vault's ITEMS page, walked cell by cell (a row to its end, back, then down), holds one Wickwalk: the mod's.
        [Fact]
        public void TheItemsPageListsOneWickwalk()
        {
            m_host.Run("open MenuLibrary");
            m_host.Run("frames 1");
            try
            {
                for (int i = 0; i < 8; i++) m_host.Keys("UpArrow");    // the strip keeps its place from an earlier visit
                m_host.Keys("DownArrow", "DownArrow", "Return");
                int wickwalks = 0;
                // The outer loop ends when pressing down leaves the first cell's title unchanged,
                // which means the last row has been reached.
                for (string row = null, first; (first = Title()) != row; m_host.Keys("DownArrow"))
                {
                    row = first;
                    // For a row A B C, the titles go A, B, C, and then C again; the repeated title
                    // ends the row.
                    for (string cell = null; Title() != cell; m_host.Keys("RightArrow"))
                        if ((cell = Title()) == "WICKWALK") wickwalks++;
                    for (int i = 0; i < 8; i++) m_host.Keys("LeftArrow");
                }
                Assert.Equal(1, wickwalks);
            }
            finally { m_host.Keys("Escape"); m_host.Run("open MenuMain"); }
        }

        // The selected vault entry's name, as the page shows it.
        private static string Title()
        {
            return GameObject.Find("TextTitleAchievement").GetComponent<TextMesh>().text;
        }

        [Fact]
        public void MarrowFlaskKillsGrowAPlateThatTakesTheNextBlow()
        {
            PlayerData hero = StartWith("ArtifactMarrowFlask");
            GameObject foe = new GameObject("ItemTestFoe");
            try
            {
                // Four monster kills grow one plate.
                for (int i = 0; i < 4; i++) hero.OnKilledPlayer(Monster(), false);
                Health health = hero.GameObject.GetComponent<Health>();
                float before = health.GetHealthCurrent();
                Assert.Equal(1, hero.GameObject.GetComponent<HeroPerks>().plates);

                // The plate soaks the whole hit, so Damage reports false, health is unchanged and
                // the plate is used up.
                Assert.False(health.Damage(Hit(foe, 1f)));
                Assert.Equal(before, health.GetHealthCurrent());
                Assert.Equal(0, hero.GameObject.GetComponent<HeroPerks>().plates);
                Assert.True(health.Damage(Hit(foe, 1f)));
                Assert.True(health.GetHealthCurrent() < before);
            }
            finally { Object.Destroy(foe); Drop(hero, "ArtifactMarrowFlask"); }
        }

        [Fact]
        public void PlatesCapAtTwoCountOnlyMonsterKillsAndLetStatusDamageThrough()
        {
            PlayerData hero = StartWith("ArtifactMarrowFlask");
            GameObject foe = new GameObject("ItemTestFoe");
            try
            {
                HeroPerks perks = hero.GameObject.GetComponent<HeroPerks>();
                // Kills whose victim is the hero grow no plate.
                for (int i = 0; i < 4; i++) hero.OnKilledPlayer(hero, true);
                Assert.Equal(0, perks.plates);
                // At one plate per four kills, 16 kills would give four plates, but the count
                // stops at two.
                for (int i = 0; i < 16; i++) hero.OnKilledPlayer(Monster(), false);
                Assert.Equal(2, perks.plates);

                Health health = hero.GameObject.GetComponent<Health>();
                Assert.True(health.Damage(Hit(foe, .25f, true)));
                Assert.Equal(2, perks.plates);
            }
            finally { Object.Destroy(foe); Drop(hero, "ArtifactMarrowFlask"); }
        }

        [Fact]
        public void JestersBellDoublesEverySixthOfTheHerosHits()
        {
            PlayerData hero = StartWith("ArtifactJestersBell");
            GameObject foe = new GameObject("ItemTestFoe");
            // The extra health keeps the foe standing through six small hits.
            foe.AddComponent<Health>().ChangeHealth(3f);
            try
            {
                float[] dealt = new float[6];
                for (int i = 0; i < 6; i++)
                {
                    DamageInfo d = Hit(hero.GameObject, .1f);
                    foe.GetComponent<Health>().Damage(d);
                    // The amount is read back after Damage because the bell perk rewrites it in
                    // place.
                    dealt[i] = d.m_amount;
                }
                Assert.Equal(new[] { .1f, .1f, .1f, .1f, .1f, .2f }, dealt);
            }
            finally { Object.Destroy(foe); Drop(hero, "ArtifactJestersBell"); }
        }

        [Fact]
        public void PhoenixFeatherRefusesOneDeadlyHitAndIsUsedUp()
        {
            PlayerData hero = StartWith("ArtifactPhoenixFeather");
            GameObject foe = new GameObject("ItemTestFoe");
            try
            {
                Health health = hero.GameObject.GetComponent<Health>();
                // A 99 hit is refused and leaves .5 health. The feather is consumed, so finally
                // needs no Drop.
                Assert.False(health.Damage(Hit(foe, 99f)));
                Assert.Equal(.5f, health.GetHealthCurrent());
                Assert.False(hero.GameData.HasPowerup(ItemRegistry.Items["ArtifactPhoenixFeather"]));
            }
            finally { Object.Destroy(foe); }
        }
    }
}
