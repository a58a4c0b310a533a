using CrawlFurther.Game;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 33: chaos mode, picked on the main menu, and the second spell it gives the hero.
    [Collection("Host")]
    public class ChaosTests
    {
        private readonly HostFixture m_host;
        public ChaosTests(HostFixture host) { m_host = host; }

        private static Powerup Spell(string name)
        {
            foreach (Powerup p in Resources.FindObjectsOfTypeAll<Powerup>()) if (p.name == name) return p;
            return null;
        }

        // Picks the main menu's entry at that row (0: PLAY) with the keyboard.
        private void Pick(int row)
        {
            m_host.Run("open MenuMainAgain");
            for (int i = 0; i < 5; i++) m_host.Run("key UpArrow");
            for (int i = 0; i < row; i++) m_host.Run("key DownArrow");
            m_host.Run("key Return");
        }

        [Fact]
        public void ChaosFromTheMainMenuGivesTheHeroASecondSpell()
        {
            // The content turns chaos off (ContentSetup.Install); another mod turns it on, and the entry
            // comes with the next main menu the game starts.
            GameObject menu = null;
            ChaosMode.Enabled = true;
            try
            {
                menu = Object.Instantiate(SystemMenu.Get.transform.Find("MenuMain").gameObject, SystemMenu.Get.transform);
                menu.name = "MenuMainAgain";
                m_host.Run("open MenuMainAgain");
                string look = m_host.Run("look");
                Assert.Contains("menu:   CHAOS", look);
                Assert.True(look.IndexOf("PLAY") < look.IndexOf("CHAOS"), "CHAOS sits under PLAY");
                Pick(1);
                Assert.True(ChaosMode.FromMenu);
                m_host.PlayAlone(); // no monster's blow cuts the cast short
                Assert.True(ChaosMode.Active);
                PlayerData hero = SystemPlayers.GetHeroPlayerData();
                Powerup.Collect(Spell("SpellBerserker"), hero, false, false);
                Powerup.Collect(Spell("SpellHyperdash"), hero, false, false);
                Assert.Same(Spell("SpellBerserker"), ChaosSpells.First(hero));
                Assert.Same(Spell("SpellHyperdash"), ChaosSpells.Second(hero));

                // once charged, the ghost button (C on the first keyboard) casts the second spell
                m_host.Run("frames 400");
                m_host.Run("key C");
                m_host.Run("frames 2");
                Attacks attacks = hero.GameObject.GetComponent<Player>().GetAttackComponent();
                Assert.Same(Spell("SpellHyperdash").GetSpecialAttack(), attacks.GetAttack(attacks.GetCurrAttackId()));
                m_host.Run("frames 400");

                // a third spell asks which to drop; the button named after the second one keeps the first
                Assert.Null(Powerup.Collect(Spell("SpellSpiritBow"), hero, false, false));
                m_host.Run("frames 1");
                Assert.Contains("_Drop a spell_", m_host.Run("look"));
                SystemMenu.Get.SendMessage("MsgPromptOption2");
                Assert.Same(Spell("SpellBerserker"), ChaosSpells.First(hero));
                Assert.Same(Spell("SpellSpiritBow"), ChaosSpells.Second(hero));

                // a level-up while the second spell is cast trades the charges back too: the first, never cast, stays full
                m_host.Run("key C");
                m_host.Run("frames 2");
                m_host.Panel("Player", "Everyone: +1 level and evolve");
                m_host.Run("frames 30");
                Assert.Equal(1f, ChaosSpells.Ratio(hero, false));
                Assert.Same(Spell("SpellSpiritBow"), ChaosSpells.Second(hero));

                // a Play pick turns chaos off again, and a new run holds one spell
                Pick(0);
                Assert.False(ChaosMode.FromMenu);
                m_host.Run("play");
                Assert.False(ChaosMode.Active);
                PlayerData again = SystemPlayers.GetHeroPlayerData();
                Powerup.Collect(Spell("SpellBerserker"), again, false, false);
                Powerup.Collect(Spell("SpellHyperdash"), again, false, false);
                Assert.Same(Spell("SpellHyperdash"), ChaosSpells.First(again));   // the game's swap
                Assert.Null(ChaosSpells.Second(again));
            }
            finally
            {
                ChaosMode.Enabled = false;
                if (menu != null) Object.Destroy(menu);
                m_host.Run("frames 1");
            }
        }
    }
}
