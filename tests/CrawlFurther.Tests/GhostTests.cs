using System.IO;
using System.Linq;
using CrawlFurther.Content.Ghosts;
using CrawlFurther.Ghosts;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 20: ghost forms, their blobs and fodder, and the ghost button on the menus and in its config.
    [Collection("Host")]
    public class GhostTests
    {
        private readonly HostFixture m_host;
        public GhostTests(HostFixture host) { m_host = host; }

        private string Panel(string click)
        {
            m_host.Run("click " + click);
            return m_host.Run("frames 2");
        }

        // A player picks a form on the panel and becomes that ghost, with the form's body and powers; the game's
        // fodder call gives the form's own blob once that is open (the game's blob till then); a form that picks
        // its own blob refuses another, and the silver slot stays locked until it is open, then picks any blob.
        [Fact]
        public void APlayerBecomesAGhostOfTheChosenFormAndSpawnsItsBlob()
        {
            bool opened = false;
            SecretTests.WithHumanMonster(m_host, p3 =>
            {
                m_host.Run("key F2");
                m_host.Run("click Become");
                try
                {
                    Assert.Contains("P3 is a POLTERGEIST ghost", Panel("POLTERGEIST"));
                    Panel("Become a ghost");
                    Assert.False(p3.IsAlive);
                    Assert.NotNull(p3.GameObject);
                    Assert.Equal(GhostForm.Poltergeist, GhostPack.FormOf(p3));
                    Assert.Equal(GhostForm.Poltergeist, p3.GameObject.GetComponent<GhostFormFx>().form);
                    Assert.NotNull(p3.GameObject.GetComponent<GhostAbilityFx>());
                    // its own Spitter is still locked: the game's own blob
                    Assert.Same(GhostPack.PlainBlob(p3), p3.GetFodderPrefab());
                    Assert.Contains("The POLTERGEIST ghost cannot pick Gel Blob", Panel("Gel Blob"));
                    Assert.Contains("P3 is a BANSHEE ghost", Panel("BANSHEE"));
                    Assert.Same(GhostFodder.Keener.gameObject, p3.GetFodderPrefab());
                    Assert.Contains("SILVER SHADE is still locked", Panel("SILVER SHADE"));
                    Assert.Equal(GhostForm.Banshee, GhostPack.FormOf(p3));

                    Panel("Progress");
                    opened = Panel("Open everything for this session (nothing is saved)").Contains("Everything is open");
                    Panel("Become");
                    Panel("POLTERGEIST");
                    Assert.Same(GhostPack.Spitter.gameObject, p3.GetFodderPrefab());
                    Assert.Contains("P3 is a SILVER SHADE ghost", Panel("SILVER SHADE"));
                    Assert.Contains("P3's ghost spawns the Gel Blob", Panel("Gel Blob"));
                    Assert.Same(GhostPack.Gel.gameObject, p3.GetFodderPrefab());
                }
                finally
                {
                    if (opened) { Panel("Progress"); Panel("Open everything for this session (nothing is saved)"); }
                    GhostPack.Chosen.Remove(p3.Id);
                    GhostBlobs.Chosen.Remove(p3.Id);
                    m_host.Run("key F2");
                }
            });
        }

        private static int Count(string name)
        {
            return Object.FindObjectsOfType<GameObject>().Count(g => g.activeInHierarchy && g.name.StartsWith(name));
        }

        // Keyboard 2's ghost presses Attack; what its ability spawns shows a third of a second in.
        private int Attack(string spawned)
        {
            m_host.Keys("Keypad5");
            m_host.Run("frames 20");
            return Count(spawned);
        }

        // The test panel's endless ectoplasm, switched back when the test ends (and what it gave spent).
        private bool m_endless;
        private void Endless()
        {
            Panel("Player");
            Panel("Endless ectoplasm for ghosts");
            m_endless = !m_endless;
        }

        // Keyboard 2's player, joined from the join menu with its monster in the run, becomes a ghost of the form
        // on the test panel (left open); the bot's body is taken out, so the hero it would hit stays in her room.
        private void AsGhost(string form, System.Action<PlayerData> body)
        {
            SecretTests.WithHumanMonster(m_host, p3 =>
            {
                SystemPool.Despawn(SystemPlayers.GetPlayer(1).GameObject);
                m_host.Run("key F2");
                m_host.Run("click Become");
                try
                {
                    Panel(form);
                    Panel("Become a ghost");
                    m_host.Run("frames 150");
                    body(p3);
                }
                finally
                {
                    if (m_endless) Endless();
                    p3.SpendEctoplasm(p3.Ectoplasm);
                    GhostPack.Chosen.Remove(p3.Id);
                    m_host.Run("key F2");
                }
            });
        }

        // A ghost's Attack is its form's ability: a Poltergeist's throws a hex bolt (away from the hero), a
        // Banshee's wails when it has ectoplasm and only fizzles without.
        [Fact]
        public void AGhostsAttackIsItsFormsAbility()
        {
            AsGhost("POLTERGEIST", p3 =>
            {
                m_host.WalkTo(p3.GameObject, SystemLevel.GetHeroObject().transform.position + new Vector3(80f, 0f), true);
                int bolts = Count("ModHexBolt");
                Assert.True(Attack("ModHexBolt") > bolts);

                Panel("BANSHEE");
                Panel("Become a ghost");
                m_host.Run("frames 90");
                p3.SpendEctoplasm(p3.Ectoplasm); // what it gathered as a ghost (the game puts it out): it wails with none
                int fizzles = Count("ModGhostWailFizzle"), rings = Count("ModGhostWailRing");
                Assert.True(Attack("ModGhostWailFizzle") > fizzles);
                Assert.Equal(rings, Count("ModGhostWailRing"));
                Endless();
                m_host.Run("frames 300");
                Assert.True(Attack("ModGhostWailRing") > rings);
            });
        }

        // A Banshee ghost's Special spawns its Keener in the room it floats in, and its Attack over the Keener takes
        // that body over.
        [Fact]
        public void AGhostsFodderStandsInItsRoomAndAttackTakesItOver()
        {
            AsGhost("BANSHEE", p3 =>
            {
                Endless();
                m_host.Run("frames 40");
                m_host.Keys("Keypad9");
                Player keener = SystemLevel.GetCurrentRoom().GetComponentsInChildren<Player>().FirstOrDefault(p => p.name.StartsWith(GhostFodder.Keener.name));
                Assert.NotNull(keener);
                m_host.Keys("Keypad5");
                Assert.Same(keener.gameObject, p3.GameObject);
            });
        }

        // Keyboard 2's player, become a Brute Blob on the test panel with its special charged, presses its ghost
        // button (B): the blob starts its special, the bounce that lands its quake.
        [Fact]
        public void ABruteBlobsPressStartsItsQuake()
        {
            SecretTests.WithHumanMonster(m_host, p3 =>
            {
                m_host.Run("key F2");
                m_host.Run("click Become");
                Panel("Brute Blob");
                m_host.Run("key F2");
                int quakes = Count("ModBruteQuake");
                m_host.Keys("B");
                Attacks attacks = p3.GameObject.GetComponent<Player>().GetAttackComponent();
                Assert.Equal(attacks.GetSpecialAttackId(), attacks.GetCurrAttackId());
                m_host.Run("frames 30");
                Assert.True(Count("ModBruteQuake") > quakes);
            });
        }

        // The gold slot: a gold spectre in a living monster presses its ghost button (keyboard 2: B) and jumps
        // out as a ghost, leaving the monster behind as its thrall.
        [Fact]
        public void AGoldSpectreLeavesItsMonsterBehindAsAThrall()
        {
            GameObject thrall = null;
            bool opened = false;
            SecretTests.WithHumanMonster(m_host, p3 =>
            {
                m_host.Run("key F2");
                try
                {
                    Panel("Progress");
                    opened = Panel("Open everything for this session (nothing is saved)").Contains("Everything is open");
                    Panel("Become");
                    Assert.Contains("P3 is a GOLD SPECTRE ghost", Panel("GOLD SPECTRE"));
                    Panel("Secrets");
                    Panel("Gambit");
                    thrall = p3.GameObject;
                    Assert.True(p3.IsAlive);
                    m_host.Run("frames 30");
                    m_host.Run("key B");
                    m_host.Run("frames 2");
                    Assert.False(p3.IsAlive);
                    Assert.NotSame(thrall, p3.GameObject);
                    Assert.NotNull(thrall.GetComponent<ThrallMark>());
                    Assert.True(thrall.GetComponent<Health>().IsAlive());
                }
                finally
                {
                    if (opened) { Panel("Progress"); Panel("Open everything for this session (nothing is saved)"); }
                    m_host.Run("key F2");
                    GhostPack.Chosen.Remove(p3.Id);
                    if (thrall != null) Object.Destroy(thrall);
                }
            });
        }

        // A second person sets keyboard 2's keys, joins from the join menu with a god and the BINDER form, plays a
        // monster in the run with those keys, on its death becomes a BINDER ghost, and has a body again on the
        // next floor.
        [Fact]
        public void ASecondKeyboardJoinsPlaysAMonsterAndDiesIntoItsChosenGhost()
        {
            m_host.Run("play");
            m_host.Join(true, 1, 0, 2);
            m_host.Run("play");
            PlayerData p3 = SystemPlayers.GetPlayer(2);
            try
            {
                Assert.Equal(eController.Keyboard + 1, p3.ControllerId);
                Player monster = p3.GameObject.GetComponent<Player>();
                Assert.Contains(SystemDeity.GetDeity(0).GetStartingMonsters(), m => m.name == monster.name);
                float x = monster.transform.position.x;
                m_host.Run("key Keypad6");
                Assert.True(monster.transform.position.x > x);
                m_host.Run("key Keypad5");
                Assert.True(monster.GetInAttackState());

                monster.GetComponent<Health>().Damage(new DamageInfo(999f, 0f, 0f, Vector2.zero, new DamageSource(SystemLevel.GetHeroObject(), SystemLevel.GetHeroObject(), null)));
                m_host.Run("frames 70");
                Assert.Equal(GhostForm.Binder, GhostPack.FormOf(p3));
                Assert.Equal(GhostForm.Binder, p3.GameObject.GetComponent<GhostFormFx>().form);

                m_host.Run("key F2");
                Panel("Run");
                Panel("Next floor");
                m_host.Run("key F2");
                Assert.True(p3.IsAlive);
            }
            finally
            {
                GhostPack.Chosen.Remove(p3.Id);
                if (p3.GameObject != null) Object.Destroy(p3.GameObject);
                SystemPlayers.Get.UnassignPlayer(2);
                m_host.Run("frames 1");
            }
        }

        // The keyboards page lists each keyboard's ghost button; holding a key on a row binds it, the choice
        // is saved in the controls config and named for that keyboard's player; no other keyboard may take
        // it, nor a game key; the mouse always uses the middle click.
        [Fact]
        public void TheGhostButtonIsBoundOnTheKeyboardsPageAndSaved()
        {
            m_host.Run("open MenuKeyboards");
            m_host.Run("frames 2");
            Assert.Contains("Ghost 1:C", m_host.Run("look"));
            for (int i = 0; i < 7; i++) { m_host.Run("key DownArrow"); m_host.Run("frames 10"); }
            m_host.Run("key Return");
            m_host.Run("frames 5");
            try
            {
                for (int i = 0; i < 50; i++) { Input.HostPress(KeyCode.G); m_host.Run("frames 1"); }
                m_host.Run("frames 30");
                Assert.Contains("Ghost 1:G", m_host.Run("look"));
                Assert.Contains("Keyboard1 = G", File.ReadAllText(Path.Combine(m_host.Root, "BepInEx/config", GhostControls.FILE)));
                Assert.Equal("G", GhostControls.NameOf((int)eController.Keyboard));
                Assert.Equal("keys 1 has G", GhostControls.Refuse(5, (int)KeyCode.G));
                Assert.Equal("X is taken", GhostControls.Refuse(5, (int)KeyCode.X));
                Assert.Equal("middle click", GhostControls.NameOf((int)eController.Mouse));
            }
            finally { GhostControls.ResetAll(); m_host.Run("open MenuMain"); }
            Assert.Contains("Keyboard1 = auto", File.ReadAllText(Path.Combine(m_host.Root, "BepInEx/config", GhostControls.FILE)));
        }

        // A player who joins on the keyboard finds the ghost row on the join page's controls, and the input
        // diagram pictures the keys with the ghost button drawn in (so no line names it).
        [Fact]
        public void TheJoinPageShowsTheGhostRowAndTheDiagramLine()
        {
            SystemPlayers.Get.UnassignAll();
            try
            {
                m_host.Run("open MenuJoin");
                m_host.Run("frames 2");
                m_host.Run("key Return");
                m_host.Run("frames 5");
                m_host.Run("key K");
                m_host.Run("frames 5");
                for (int i = 0; i < 2; i++) { m_host.Run("key DownArrow"); m_host.Run("frames 10"); }
                m_host.Run("key Return");
                m_host.Run("frames 5");
                exSpriteAnimation diagram = SystemMenu.Get.transform.Find("MenuJoin/MenuJoinPlayer1/InputDiagram").GetComponent<exSpriteAnimation>();
                Assert.Equal("InputDiagramKeys_ModGhost", diagram.GetCurrentAnimation().clip.name);
                Assert.DoesNotContain("Ghost power, blob special", m_host.Run("look"));
                m_host.Run("key Escape");
                m_host.Run("frames 10");
                for (int i = 0; i < 2; i++) { m_host.Run("key UpArrow"); m_host.Run("frames 10"); }
                m_host.Run("key Return");
                m_host.Run("frames 5");
                Assert.Contains("Ghost:C", m_host.Run("look"));
            }
            finally { SystemPlayers.GetPlayer(0).SetDeity(null); SystemPlayers.Get.UnassignAll(); m_host.Run("open MenuMain"); }
        }

        // A ghost form picked on the panel for the hero is refused, and the player keeps the form chosen before.
        [Fact]
        public void AGhostFormPickRefusedForTheHeroLeavesTheEarlierForm()
        {
            m_host.Run("play");
            PlayerData hero = SystemPlayers.GetHeroPlayerData();
            int before;
            bool had = GhostPack.Chosen.TryGetValue(hero.Id, out before);
            m_host.Run("key F2");
            m_host.Run("click Become");
            m_host.Run("click P" + (hero.Id + 1) + " hero");
            string said = Panel("BANSHEE");
            int after;
            bool has = GhostPack.Chosen.TryGetValue(hero.Id, out after);
            m_host.Run("click Auto");
            m_host.Run("key F2");

            Assert.Contains("That player is the hero", said);
            Assert.Equal(had, has);
            Assert.Equal(before, after);
        }
    }
}
