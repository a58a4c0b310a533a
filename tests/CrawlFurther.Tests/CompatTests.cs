using System.Collections.Generic;
using System.IO;
using BossKit;
using CrawlAPI;
using CrawlFurther.Compat;
using CrawlFurther.Gods;
using CrawlFurther.Heroes;
using CrawlFurther.Monsters;
using CrawlFurther.UI;
using CrawlOnline.Client;
using CrawlOnline.Host;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 34: compatibility with other mods. The fixture loads the three other mods' stand-ins as the README's
    // start does; a session starts as Crawl Online's config says, a deity mod's god and a boss mod's boss reach
    // their API as those mods give them.
    [Collection("Host")]
    public class CompatTests
    {
        private readonly HostFixture m_host;
        public CompatTests(HostFixture host) { m_host = host; }

        private static List<string> Notes(System.Action<System.Action<string>, System.Action<string>> check)
        {
            List<string> bad = new List<string>(), notes = new List<string>();
            check(bad.Add, notes.Add);
            Assert.Empty(bad);
            return notes;
        }

        // A key pressed, then what the screen shows once the menus have taken it.
        private string Key(string key)
        {
            m_host.Run("key " + key);
            m_host.Run("frames 2");
            return m_host.Run("look");
        }

        // A user sets Crawl Online's session in its config.
        private static void Session(string mode) { CrawlOnline.Plugin.CfgSession.Value = mode; }

        [Fact]
        public void WithTheThreeLoadedTheModStartsWhole()
        {
            foreach (string guid in new[] { "crawl.online", "org.anumania.plugins.crawlapi", "com.zac.crawlbosskit" })
                Assert.Contains("(" + guid + ")", m_host.BootText);
            Assert.Contains("21/21 packs", m_host.BootLook);
            Assert.Contains("self-test OK", m_host.BootLook);
            string report = File.ReadAllText(Path.Combine(m_host.Root, "BepInEx/plugins/CrawlFurther/CrawlMod_selftest.txt"));
            Assert.Contains("Crawl Online 0.4.1 found (CrawlOnline)", report);
            Assert.Contains("CrawlAPI found (CrawlAPI), 0 custom deities", report);
            Assert.Contains("CrawlBossKit 1.0.0 (com.zac.crawlbosskit)", report);
        }

        // Hosting: the session's unlock-all, a remote player's ghost button, the mesh push of a monster player's tip
        // panel, the texture push of the hero's looks to a client that has them, and the rejoin fix when a client that
        // went quiet says hello again. The network's part (a client's hello, input and what it was sent) is played here.
        [Fact]
        public void HostingAsItsConfigSaysTheSessionPathsAct()
        {
            CrawlOnline.Plugin.CfgUnlockAll.Value = true;
            Session("Host");
            HostSession.Client friend = new HostSession.Client { Name = "Friend" };
            try
            {
                m_host.Run("frames 1");
                Assert.Contains("  online now: hosting; unlock-all while hosting: True", Notes(CompatOnline.SelfCheck));
                Assert.True(Unlocks.IsUnlocked(Unlocks.IdFor("God", SlotTier.Silver)));

                CrawlOnline.Online.Host.HandleHello(7, friend);  // a client joins, sends its ghost chord
                friend.Pad.m_counters[0]++;
                friend.Pad.m_counters[1]++;
                m_host.Run("frames 1");
                Assert.True(CompatOnline.GhostPressed(friend.Pad));

                int meshes = SceneCapture.UpdatedMeshes.Count;  // a second keyboard's monster gets its tip panel
                SecretTests.WithHumanMonster(m_host, p3 => m_host.Run("frames 5"));
                Assert.True(SceneCapture.UpdatedMeshes.Count > meshes);

                Texture ramp = SystemPlayers.GetPlayer(0).Setup.m_heroMaterial.GetTexture("_ColorRamp");
                int id = CrawlOnline.Online.Host.Capture.Defs.GetTextureId(ramp);
                friend.Defs.Sent[2].Add(id);                    // the friend was sent the hero's colours; P1 picks HUNTRESS
                SystemPlayers.Get.UnassignAll();
                m_host.Join(false, 2, 2);
                Assert.Contains(id, friend.TexRequests);
                Assert.Equal(TextureVersions.Get(ramp), friend.TexSentVersion[id]);

                friend.LastInputSeq = 1;                        // its last input, four seconds without, then hello again
                friend.LastClientTimeAt = Time.realtimeSinceStartup;
                m_host.Run("frames 240");
                CrawlOnline.Online.Host.HandleHello(7, friend);
                Assert.DoesNotContain(friend, CrawlOnline.Online.Host.Clients);
                Assert.Contains("Friend joined again 4.0 s after its last input; the old session was dropped", m_host.Log);
            }
            finally
            {
                Session("None");
                CrawlOnline.Plugin.CfgUnlockAll.Value = false;
                HeroClasses.Chosen.Remove(0);
                CrawlFurther.Content.Ghosts.GhostPack.Chosen.Remove(0);
                SystemPlayers.GetPlayer(0).SetDeity(null);
                SystemPlayers.Get.UnassignAll();
                m_host.Run("open MenuMain");
            }
        }

        // Joined as a client: the local player's ghost button goes out with the captured input.
        [Fact]
        public void JoiningAsItsConfigSaysSendsTheLocalGhostButton()
        {
            SystemPlayers.Get.UnassignAll();
            m_host.Run("play");                                 // P1 plays on the first keyboard
            Session("Join");
            try
            {
                m_host.Run("frames 2");
                LocalInput.Slot keys = LocalInput.Slots[4];
                byte presses = keys.Counters[0];
                m_host.Run("key C");                            // the first keyboard's ghost button
                Assert.True(keys.Engaged);
                Assert.Equal((byte)(presses + 1), keys.Counters[0]);
                Assert.Equal((byte)(presses + 1), keys.Counters[1]);
                Assert.Contains("  online now: client; unlock-all while hosting: False", Notes(CompatOnline.SelfCheck));
            }
            finally { Session("None"); }
        }

        // A deity mod's god given to CrawlAPI: a player picks the silver idol (READY) and goes back; beside the idols,
        // the Custom entry opens the list of the gods given, and the one confirmed there goes through the same origin
        // and ghost-form steps to READY. The run's hero worships it.
        [Fact]
        public void BesideThePickedIdolTheCustomEntryPicksAGodGivenToCrawlApi()
        {
            const string open = "Open everything for this session (nothing is saved)";
            Deity stranger = new Deity("THE STRANGER", "A god another mod gave.", "", new GameObject[0]);
            DeityAPI.customDeities.Add(stranger);
            SystemPlayers.Get.UnassignAll();
            m_host.Panel("Progress", open);                     // the idols open
            m_host.Run("open MenuJoin");
            try
            {
                m_host.Keys("Return", "LeftArrow", "LeftArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow");
                Assert.Contains("menu: SILVER IDOL", m_host.Run("look"));   // P1 joined; the idols' row
                m_host.Keys("Return", "DownArrow", "Return", "Return", "RightArrow", "Return", "DownArrow", "Return", "Return");
                m_host.Keys("Return", "Return");                // its perk, three starters; the origin and the ghost form
                Assert.Contains("menu: READY", m_host.Run("look"));
                Assert.Equal("Silver Idol", SystemPlayers.GetPlayer(0).GetDeity().GetName());

                m_host.Keys("Escape", "RightArrow");            // back to the strip: the gold idol, then Custom
                Assert.Contains("menu: > Custom", Key("RightArrow"));
                string look = Key("Return");
                Assert.Contains("menu: > THE STRANGER", look);
                Assert.Contains("menu: A god another mod gave.", look);
                m_host.Keys("Return", "Return", "Return");      // the god, the origin and the ghost form
                Assert.Contains("menu: READY", m_host.Run("look"));
                Assert.Contains("CrawlAPI found (CrawlAPI), 1 custom deities", Notes(CompatCrawlApi.SelfCheck));

                m_host.Run("play");
                Assert.True(SystemPlayers.GetPlayer(0).IsHero);
                Assert.Same(stranger, SystemPlayers.GetPlayer(0).GetDeity());
            }
            finally
            {
                m_host.Panel("Progress", open);
                DeityAPI.customDeities.Remove(stranger);
                SystemPlayers.GetPlayer(0).SetDeity(null);
                SystemPlayers.Get.UnassignAll();
                m_host.Run("open MenuMain");
            }
        }

        // A boss mod registers its boss with the kit: the kit's pick stays against the mod's own boss swap, and
        // the boss check lists the kit boss and the pick order.
        [Fact]
        public void ABossModsKitBossIsPickedAndStaysAndTheBossCheckListsIt()
        {
            KitBoss hydra = BossKit.Kit.Register(new BossInfo { TemplateName = "BossHydra" });
            hydra.Weight.Value = 1e9f;                          // set in the kit's config: near certain
            float chance = BossFactory.Chance;
            try
            {
                BossFactory.Chance = 1f;
                m_host.Run("play");
                Assert.Same(hydra.Template, SystemGame.Get.GetNextBoss());
                Assert.True(CompatBosses.IsForeignBoss(hydra.Template));
                List<string> notes = Notes(CompatBosses.SelfCheck);
                Assert.Contains(notes, n => n.StartsWith("  kit boss BossHydra: built, mode Normal"));
                Assert.Contains("  CalcNextBoss postfixes in order: BossPick.Postfix, Patch_CalcNextBoss.Postfix (ours)", notes);
            }
            finally
            {
                BossKit.Kit.Bosses.Remove(hydra);
                BossFactory.Chance = chance;
                Object.Destroy(hydra.Template.gameObject);
            }
        }
    }
}
