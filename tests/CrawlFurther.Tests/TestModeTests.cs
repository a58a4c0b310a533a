/*
 * Drives the game through the host fixture's text commands (play, key, click, type, frames, look)
 * to exercise test mode. Each test opens either the F2 test panel or the game's Tab+BackQuote
 * debug menu, acts, and captures what the game says or shows. It then closes what it opened before
 * asserting, so the next test in the shared Host collection starts from a closed panel. Together
 * the tests cover spawning a monster, granting an item and a weapon, freezing bots, the debug
 * menu's labels, and the guards that keep vault finds and save wipes out of test mode.
 */
using System.Linq;
using CrawlFurther.Items;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 5: test mode (TestMode=true in the fixture's CrawlMod.Debug.cfg).
    [Collection("Host")]
    public class TestModeTests
    {
        private readonly HostFixture m_host;
        public TestModeTests(HostFixture host) { m_host = host; }

        [Fact]
        public void F2PanelSpawnsAHostileModMonsterBesideTheHero()
        {
            m_host.Run("play");
            m_host.Run("frames 10");
            m_host.Run("key F2");
            Assert.Contains("button: Close (F2)", m_host.Run("look"));
            // Players are captured before the spawn, so the Except below leaves only what the
            // Abyss Kraken click created.
            Player[] before = Object.FindObjectsOfType<Player>();
            m_host.Run("click Spawn");
            m_host.Run("type kraken");
            m_host.Run("click Abyss Kraken");
            // Two frames let the spawn happen, and the text returned here is what the confirmation
            // assert searches.
            string said = m_host.Run("frames 2");
            Player[] spawned = Object.FindObjectsOfType<Player>().Except(before).ToArray();
            foreach (Player p in spawned) SystemPool.Despawn(p.gameObject); // an AI monster takes no slot
            // An empty type clears the "kraken" filter typed above, before F2 closes the panel.
            m_host.Run("type");
            m_host.Run("key F2");

            // The asserts come after the cleanup above, so the extra monster and the open panel
            // are already gone even when an assert fails.
            Assert.Contains("Abyss Kraken spawned beside the hero", said);
            Assert.Single(spawned);
            Assert.DoesNotContain("button: Close (F2)", m_host.Run("look"));
        }

        [Fact]
        public void ItemsPageGivesTheHeroAModItemAndAModWeaponPickedThroughTheFilter()
        {
            m_host.Run("play");
            // The hero's data is taken before the panel is used, so the HasPowerup check reads the
            // same player the panel gave the flask to.
            PlayerData hero = SystemPlayers.GetHeroPlayerData();
            m_host.Run("key F2");
            m_host.Run("click Items");
            m_host.Run("type marrow fl");
            m_host.Run("click Marrow Flask");
            string item = m_host.Run("frames 2");
            // Tab moves to the list where the weapon is picked. On the way out, each list's filter
            // is cleared in turn with Tab between them.
            m_host.Run("key Tab");
            m_host.Run("type moonglaive");
            m_host.Run("click Moonglaive");
            string weapon = m_host.Run("frames 2");
            // The check runs while the run and the panel are still open, before the cleanup that
            // follows.
            bool has = hero.GameData.HasPowerup(ItemRegistry.Items["ArtifactMarrowFlask"]);
            m_host.Run("type");
            m_host.Run("key Tab");
            m_host.Run("type");
            m_host.Run("key F2");

            Assert.Contains("The hero has Marrow Flask", item);
            Assert.True(has);
            Assert.Contains("The hero holds Moonglaive", weapon);
        }

        // The View page's freeze, pressed while the bot's monster swings at the hero beside it: that swing ends and
        // no other starts.
        [Fact]
        public void FreezingTheBotsMidSwingStopsItsSwings()
        {
            m_host.Run("play");
            // The first active bot's Player component; its state is polled by the waits below.
            Player bot = SystemPlayers.GetActivePlayers().First(p => p.IsBot).GameObject.GetComponent<Player>();
            GameObject hero = SystemLevel.GetHeroObject();
            GodPerkTests.Invulnerable(m_host); // the bot's blows don't fell the hero
            // Waits, with a limit of 600, until the bot is in its Attack state within 30 units of
            // the hero, so the freeze is pressed during a real swing.
            bool swings = GodPerkTests.Until(m_host, () => bot.GetState() == Player.ePlayerState.Attack
                && Vector2.Distance(bot.transform.position, hero.transform.position) < 30f, 600);
            // The View button toggles: the same click further down unfreezes.
            m_host.Panel("View", "Freeze monster AI and bots");
            bool ends = GodPerkTests.Until(m_host, () => bot.GetState() != Player.ePlayerState.Attack, 120);
            // This wait is meant to run out. Any new Attack state within the 180 limit while
            // frozen would make again true.
            bool again = GodPerkTests.Until(m_host, () => bot.GetState() == Player.ePlayerState.Attack, 180);
            m_host.Panel("View", "Freeze monster AI and bots");
            // Called again after unfreezing, pairing the call made before the first wait.
            GodPerkTests.Invulnerable(m_host);

            // swings and ends together mean the freeze was pressed mid-swing and that swing then
            // finished.
            Assert.True(swings && ends);
            Assert.False(again);
        }

        [Fact]
        public void TabBackQuoteOpensTheGamesDebugMenuWithTheModsLabels()
        {
            // The output of the key chord is joined with a look, so the debug menu's labels can be
            // searched in one string.
            string menu = m_host.Run("key Tab BackQuote") + m_host.Run("look");
            // The same chord closes the menu, and the last assert checks that the mod's label is
            // gone from the screen.
            m_host.Run("key Tab BackQuote");

            Assert.Contains("button: Library 1. Find All (writes your save)", menu);
            Assert.DoesNotContain("(writes your save)", m_host.Run("look"));
        }

        // A run's start has the hero take her weapon and the monster player play its monster, which the game
        // finds in the vault; in test mode neither is written.
        [Fact]
        public void GuardsKeepVaultFindsAndSaveWipeKeysOut()
        {
            m_host.Run("play");
            WeaponData weapon = SystemPlayers.GetHeroPlayerData().GameData.GetWeaponData();
            // IsFound("") is false both for the hero's weapon with its combo and for player 1's
            // monster, so starting the run in test mode recorded neither in the vault.
            Assert.False(SystemLibrary.GetLibraryEntry(weapon.m_weapon.gameObject, weapon.m_combo.m_name).IsFound(""));
            Assert.False(SystemLibrary.GetLibraryEntry(SystemPlayers.GetPlayer(1).GameObject, null).IsFound(""));

            // Tab+Delete is the debug chord that would wipe the save; in test mode it answers with
            // a block message instead.
            Assert.Contains("would wipe your save: blocked in test mode", m_host.Run("key Tab Delete"));
        }
    }
}
