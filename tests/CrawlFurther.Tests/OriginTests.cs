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
