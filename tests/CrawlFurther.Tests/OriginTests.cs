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
        // (her bow, her gear, her clothes' colours); the run starts before its first floor does.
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
                ColorSwap cloth = HeroLooks.Tables["Huntress#" + HeroLooks.SlotOf(p1)][0];    // her clothes' colour on the ramp
                Texture2D ramp = (Texture2D)p1.Setup.m_heroMaterial.GetTexture("_ColorRamp");
                Assert.Equal((Color32)cloth.m_to, ramp.GetPixels32()[HeroLooks.Slot(cloth.m_from)]);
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

        // Keyboard 2's Back (keypad -) on the join menu steps back a page, the player still joined: from the
        // SILVER SHADE editor's power page to its looks, from the origin step to the god select, from the Trials
        // list and CrawlAPI's (empty) list to the strip; on the strip it leaves.
        [Fact]
        public void BackOnTheGodSelectsPagesStepsBackAndOnTheStripLeaves()
        {
            const string open = "Open everything for this session (nothing is saved)";
            PlayerData p1 = SystemPlayers.GetPlayer(0);
            System.Func<string, string> look = keys => { m_host.Keys(keys.Split(' ')); return m_host.Run("look"); };
            m_host.SetKeyboard2();
            SystemPlayers.Get.UnassignAll();
            m_host.Panel("Progress", open);
            m_host.Run("open MenuJoin");
            try
            {
                // joins; a god, the first origin, SILVER SHADE (fourth row), its looks' two pages, POWER
                look("KeypadPlus Keypad8 Keypad8 Keypad8 Keypad8 Keypad4 Keypad4 Keypad6 KeypadPlus KeypadPlus Keypad2 Keypad2 Keypad2 Keypad6");
                Assert.Contains("menu: ASCENSION", look("KeypadPlus Keypad2 Keypad2 KeypadPlus Keypad2 Keypad2 KeypadPlus"));
                Assert.Contains("menu: POWER", look("KeypadMinus"));
                Assert.Contains("menu: WANDERER", look("KeypadMinus KeypadMinus KeypadMinus"));   // the looks' first page, the forms, the origins
                Assert.Contains("menu: Gholoth", look("KeypadMinus"));
                Assert.DoesNotContain("menu:   Custom", look("Keypad4 Keypad2 Keypad2 Keypad2 Keypad6 Keypad6 KeypadPlus"));   // Trials
                Assert.Contains("menu:   Custom", look("KeypadMinus"));
                Assert.DoesNotContain("menu:   Custom", look("Keypad2 KeypadPlus"));   // the next row's Custom
                Assert.Contains("menu: > Custom", look("KeypadMinus"));
                Assert.True(p1.IsActive);
                m_host.Keys("KeypadMinus");
                Assert.False(p1.IsActive);
            }
            finally
            {
                m_host.Panel("Progress", open);
                HeroClasses.Chosen.Remove(0);
                CrawlFurther.Content.Ghosts.GhostPack.Chosen.Remove(0);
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

        // The GAMBLER's starting gold, picked for the bot on the F2 panel, is given once however often its god
        // is set again, and anew in a new game.
        [Fact]
        public void TheGamblersStartingGoldIsGivenOnceAGame()
        {
            m_host.Run("play");
            PlayerData bot = Bot();
            System.Func<float> gold = () => bot.GameData.StatsGame.GetStat(PlayerStats.eStat.Gold);
            try
            {
                m_host.Panel("Become", "GAMBLER");
                m_host.Panel("Run", bot.GetDeity().GetName());   // its god set again
                Assert.Equal(15f, gold());
                m_host.Run("play");
                Assert.Equal(15f, gold());
            }
            finally { HeroClasses.Chosen.Remove(bot.Id); bot.GameData.RemovePowerupPrefab(HeroClasses.FindPrefab<Powerup>("ArtifactLuckyClaw")); }
        }

        // The kill credit handover: a hero killed by a player's own effect (an echo that carries no player)
        // is credited to the player behind it, who takes the crown a moment later in a hero body made from
        // its own game data: the weapon and clothes' colours of the origin picked for it.
        [Fact]
        public void AHeroKilledByAnOwnedEffectPassesTheCrownToThePlayerBehindIt()
        {
            m_host.Run("play");
            m_host.Run("frames 5");
            PlayerData bot = Bot(), hero = SystemPlayers.GetHeroPlayerData();
            Texture2D ramp = (Texture2D)bot.Setup.m_heroMaterial.GetTexture("_ColorRamp");
            Color32[] plain = ramp.GetPixels32();
            GameObject echo = new GameObject("OriginTestEcho");
            try
            {
                m_host.Run("key F2");
                m_host.Run("click Become");
                m_host.Run("click REAVER");              // the bot's origin
                m_host.Run("key F2");
                int kills = bot.GetKills();
                hero.GameObject.GetComponent<Health>().Damage(new DamageInfo(99f, 0f, 0f, Vector2.zero, new DamageSource(echo, bot.GameObject, null)));
                Assert.Equal(kills + 1, bot.GetKills());
                m_host.Run("frames 120");
                Assert.True(bot.IsHero);
                Assert.True(hero.GameObject.GetComponent<Player>().GetIsGhost());
                Player body = bot.GameObject.GetComponent<Player>();
                Assert.True(body.GetIsHero());
                Assert.Equal("WeaponBattleAxeIdle", body.GetIdleAnim().name);
                Assert.NotEqual(plain, ramp.GetPixels32());
            }
            finally { Object.Destroy(echo); HeroClasses.Chosen.Remove(bot.Id); }
        }

        // The gold hero: GOLD HERO picked on the god-select menu opens the hero editor; the spell picked there
        // (Tribal Shield) is the hero's in the run and is cast with the special key once charged.
        [Fact]
        public void TheGoldHerosSpellIsCastWithTheSpecialKey()
        {
            m_host.Run("open MenuPause");                       // a run left going is quit first (its bodies go)
            m_host.Keys("DownArrow", "DownArrow", "Return");
            m_host.Run("open MenuPause");                       // the pause menu opens on RESUME again
            m_host.Keys("UpArrow", "UpArrow", "Return");
            SystemPlayers.Get.UnassignAll();
            PlayerData p1 = SystemPlayers.GetPlayer(0);
            Deity god = p1.GetDeity();
            m_host.Panel("Progress", "Open everything for this session (nothing is saved)");
            try
            {
                m_host.Run("open MenuJoin");
                m_host.Keys("Return", "UpArrow", "UpArrow", "UpArrow", "UpArrow", "LeftArrow", "LeftArrow", "Return");  // joins; a god
                m_host.Keys("DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return");  // GOLD HERO: its editor
                for (int page = 0; page < 4; page++) m_host.Keys("DownArrow", "DownArrow", "DownArrow", "Return");  // the looks, the weapon
                m_host.Keys("RightArrow", "DownArrow", "Return", "Return");  // TRIBAL SHIELD, DONE; the ghost form
                Assert.Contains("menu: READY", m_host.Run("look"));
                m_host.Run("play");
                Player body = p1.GameObject.GetComponent<Player>();
                m_host.Run("frames 320");
                Assert.True(body.GetSpecialReady());
                m_host.Run("key LeftShift");
                Attacks attacks = body.GetAttackComponent();
                Powerup spell = p1.GameData.GetPowerupSwappable();
                Assert.Equal("SpellTribalShield", spell.name);
                Assert.Same(spell.GetSpecialAttack(), attacks.GetAttack(attacks.GetCurrAttackId()));
                Assert.False(body.GetSpecialReady());
            }
            finally
            {
                HeroClasses.Chosen.Remove(0);
                CrawlFurther.Content.Ghosts.GhostPack.Chosen.Remove(0);
                if (p1.GameObject != null) SystemPool.Despawn(p1.GameObject);
                p1.SetDeity(god);
                SystemPlayers.Get.UnassignAll();
                m_host.Panel("Progress", "Open everything for this session (nothing is saved)");
                m_host.Run("open MenuMain");
            }
        }
    }
}
