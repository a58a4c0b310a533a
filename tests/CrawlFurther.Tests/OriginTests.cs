using System.Collections.Generic;
using System.Linq;
using CrawlFurther.Heroes;
using CrawlFurther.Testing;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 25: origins and custom heroes (origin gear, the god choice applying it, kill credit handover).
    [Collection("Host")]
    public class OriginTests
    {
        private readonly HostFixture m_host;
        public OriginTests(HostFixture host) { m_host = host; }

        private static int Origin(string id) { return HeroClasses.All.FindIndex(o => o.id == id); }

        private static PlayerData Bot() { return SystemPlayers.GetActivePlayers().First(p => !p.IsHero); }

        // HUNTRESS picked on Vhorrul on the god-select menu confirms to READY and is the hero's origin in the run
        // (her bow, her gear); the run starts before its first floor does.
        [Fact]
        public void TheHuntressPickedOnTheGodMenuIsTheHerosOriginInTheRun()
        {
            List<string> heard = new List<string>();
            System.Action run = () => heard.Add("RunStart"), floor = () => heard.Add("FloorStart");
            SystemPlayers.Get.UnassignAll();
            PlayerData p1 = SystemPlayers.GetPlayer(0);
            try
            {
                m_host.Join(false, 2, 2);
                Assert.Contains("menu: READY", m_host.Run("look"));
                GameEvents.RunStart += run;
                GameEvents.FloorStart += floor;
                m_host.Run("play");
                Assert.Equal(new[] { "RunStart", "FloorStart" }, heard);
                Assert.True(p1.IsHero);
                Assert.Equal("Vhorrul", p1.GetDeity().GetName());
                Assert.Equal("Huntress", HeroClasses.For(p1).id);
                Assert.Equal("WeaponBowStarting", p1.GameData.GetWeaponData().m_weapon.name);
                m_host.Run("frames 1");
                Assert.Contains("GearHuntress", p1.GameObject.transform.Find("ModHeroGear").GetComponent<exSprite>().atlas.name);
            }
            finally
            {
                GameEvents.RunStart -= run;
                GameEvents.FloorStart -= floor;
                HeroClasses.Chosen.Remove(0);
                CrawlFurther.Content.Ghosts.GhostPack.Chosen.Remove(0);
                if (p1.GameObject != null) SystemPool.Despawn(p1.GameObject);
                p1.SetDeity(null);
                SystemPlayers.Get.UnassignAll();
                m_host.Run("open MenuMain");
            }
        }

        [Fact]
        public void AHeroGivenTheSellswordOriginCarriesItsShieldSpell()
        {
            m_host.Run("play");
            PlayerData hero = SystemPlayers.GetHeroPlayerData();
            Powerup shield = HeroClasses.FindPrefab<Powerup>("SpellTribalShield");
            try
            {
                Assert.Equal(13, HeroClasses.All.Count);
                TestGame.SetOrigin(hero, Origin("Sellsword"));
                Assert.Equal("Sellsword", HeroClasses.For(hero).id);
                Assert.True(hero.GameData.HasPowerup(shield));
            }
            finally { HeroClasses.Chosen.Remove(hero.Id); hero.GameData.RemovePowerupPrefab(shield); }
        }

        [Fact]
        public void ChoosingAGodArmsAPlayerWithoutAHeroBodyWithTheOriginsWeaponAndStats()
        {
            m_host.Run("play");
            PlayerData bot = Bot();
            Deity god = bot.GetDeity();
            WeaponData before = bot.GameData.GetWeaponData();
            try
            {
                HeroClasses.Chosen[bot.Id] = Origin("Reaver");
                bot.SetDeity(god);
                Assert.Equal("WeaponBattleAxe", bot.GameData.GetWeaponData().m_weapon.name);
                int reaver = bot.GameData.GetHeroStat(eHeroStatTypes.Vitality);
                HeroClasses.Chosen[bot.Id] = Origin("Sellsword");
                bot.SetDeity(god);
                Assert.Equal(reaver + 3, bot.GameData.GetHeroStat(eHeroStatTypes.Vitality));
            }
            finally { HeroClasses.Chosen.Remove(bot.Id); bot.SetDeity(god); bot.GameData.SetWeaponData(before); }
        }

        [Fact]
        public void AHeroKilledByAnOwnedEffectIsCreditedToThePlayerBehindIt()
        {
            m_host.Run("play");
            m_host.Run("frames 5");
            PlayerData bot = Bot();
            Player hero = SystemPlayers.GetHeroPlayerData().GameObject.GetComponent<Player>();
            GameObject echo = new GameObject("OriginTestEcho");
            try
            {
                int kills = bot.GetKills();
                DamageInfo blow = new DamageInfo(99f, 0f, 0f, Vector2.zero, new DamageSource(echo, bot.GameObject, null));
                SystemLevel.Get.OnPlayerKilled(hero, blow);
                Assert.Equal(kills + 1, bot.GetKills());

                blow = new DamageInfo(99f, 0f, 0f, Vector2.zero, new DamageSource(echo, echo, null));
                SystemLevel.Get.OnPlayerKilled(hero, blow);
                Assert.Equal(kills + 1, bot.GetKills());
            }
            finally { Object.Destroy(echo); }
        }
    }
}
