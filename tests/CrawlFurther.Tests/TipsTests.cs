/*
 * Checks monster tips through the host fixture: the tip panel a human-played monster gets, the
 * Options rows that choose who sees tips, and the pause menu's tip pages. The menus are driven
 * with key presses and read back with look, and the tests compare MonsterTips.ShowFor and the tips
 * config file against what the rows show. Each test leaves the menus it used, and the Options rows
 * are cycled back to ALL and ALWAYS.
 */
using System.IO;
using CrawlFurther.UI;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 27: monster tips (the panel and its Options rows) and the pause menu's tip pages.
    [Collection("Host")]
    public class TipsTests
    {
        private readonly HostFixture m_host;
        public TipsTests(HostFixture host) { m_host = host; }

        private void Keys(params string[] keys)
        {
            m_host.Keys(keys);
        }

        [Fact]
        public void AHumanMonsterPlayerGetsItsTipAndTheOptionsRowsCycleWhoSeesThem()
        {
            string tip = null;
            // The screen is captured inside the lambda, because the tip panel exists only while P3
            // is a human monster player.
            SecretTests.WithHumanMonster(m_host, p3 => { m_host.Run("frames 5"); tip = m_host.Run("look"); });
            Assert.Contains("menu: P3 - ", tip);          // the panel over the player's HUD: who, the monster
            Assert.Contains("menu: Attack: ", tip);

            m_host.Run("open MenuOptions");
            Assert.Contains("menu:   Tips: ALL", m_host.Run("look"));
            // Five DownArrows reach the Tips row of MenuOptions, and Return cycles it from ALL to
            // P1 ONLY.
            Keys("DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return");
            // The file is read straight after the change, so the assert on it shows the choice is
            // already written.
            string cfg = File.ReadAllText(Path.Combine(m_host.Root, "BepInEx/config/CrawlMod.Tips.cfg"));
            // ShowFor takes a player index: 0 is P1 and 1 is P2. Under P1 ONLY, only index 0
            // should be true.
            bool p2 = MonsterTips.ShowFor(1), p1 = MonsterTips.ShowFor(0);
            string row = m_host.Run("look");
            // Two more Returns cycle to OFF and then back to ALL.
            Keys("Return");
            Assert.Contains("menu: > Tips: OFF", m_host.Run("look"));
            Keys("Return");
            Assert.Contains("menu: > Tips: ALL", m_host.Run("look"));
            // DownArrow moves to the Tooltips row, and two Returns take it to OFF.
            Keys("DownArrow", "Return", "Return");
            bool off = MonsterTips.ShowFor(0);
            Assert.Contains("menu: > Tooltips: OFF", m_host.Run("look"));
            // One more Return cycles Tooltips to ALWAYS before the menu is left.
            Keys("Return");
            Assert.Contains("menu: > Tooltips: ALWAYS", m_host.Run("look"));
            m_host.Run("open MenuMain");

            Assert.False(off);      // Tooltips OFF hides tips whatever Tips says
            Assert.Contains("menu: > Tips: P1 ONLY", row);
            Assert.Contains("TipsFor = P1", cfg);
            Assert.True(p1);
            Assert.False(p2);
        }

        // The panel fades out after its time and is no longer drawn.
        [Fact]
        public void AMonsterPlayersTipPanelLeavesTheScreenOnceFaded()
        {
            string shown = null, faded = null;
            // Both looks happen inside the lambda while P3 is still a monster. The 900 frames
            // between them outlast the panel's fade.
            SecretTests.WithHumanMonster(m_host, p3 => { m_host.Run("frames 5"); shown = m_host.Run("look"); m_host.Run("frames 900"); faded = m_host.Run("look"); });
            Assert.Contains("menu: P3 - ", shown);
            Assert.DoesNotContain("menu: P3 - ", faded);
        }

        // Escape in a run opens the pause menu (the run paused).
        [Fact]
        public void ThePauseTipsGoOnPastTheGamesPagesIntoTheModsTopics()
        {
            m_host.Run("play");
            Keys("Escape");
            // Escape during the run must pause game time before any tip page is opened.
            Assert.True(SystemTime.Paused);
            try
            {
                // DownArrow then Return opens TIPS, whose first page is VITAE.
                Keys("DownArrow", "Return");
                Assert.Contains("menu: VITAE", m_host.Run("look"));
                // Two Returns move on to STATUS, which has two pages (1/2).
                Keys("Return", "Return");
                string first = m_host.Run("look");
                Assert.Contains("menu: STATUS", first);
                Assert.Contains("menu: 1/2", first);
                Keys("DownArrow");      // the next topic, past the second STATUS page
                Assert.Contains("menu: ICONS", m_host.Run("look"));
                // Four Escapes climb back out to the pause menu, where TIPS is still selected.
                Keys("Escape", "Escape", "Escape", "Escape");
                Assert.Contains("menu: > TIPS", m_host.Run("look"));
            }
            finally { m_host.Run("open MenuMain"); }
        }
    }
}
