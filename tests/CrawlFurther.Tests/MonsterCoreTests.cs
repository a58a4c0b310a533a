using System.Collections.Generic;
using System.Linq;
using CrawlFurther.Combat;
using CrawlFurther.Monsters;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 16: the monster core on the mod's own monsters as a run meets them: P2 (the run's bot) takes one on
    // the F2 panel's Become page, or the Spawn page sets one beside the hero, and the hero swings (Space).
    [Collection("Host")]
    public class MonsterCoreTests
    {
        private readonly HostFixture m_host;
        private readonly GameObject m_hero;
        public MonsterCoreTests(HostFixture host)
        {
            m_host = host;
            m_hero = GodPerkTests.Play(host);
        }

        private static bool Showing(string overlay)
        {
            return Resources.FindObjectsOfTypeAll<GameObject>().Any(g => g.name.StartsWith(overlay) && g.activeInHierarchy);
        }

        // A starter gets the starter health floor; the shards its special throws about it are in its name
        // (P2's) and never hurt it.
        [Fact]
        public void AModMonstersOwnShardsAreInItsNameAndNeverHurtIt()
        {
            GameObject imp = GodPerkTests.Become(m_host, "Jinx", "Dice Imp");
            Health health = imp.GetComponent<Health>();
            List<DamageSource> shards = null;
            GodPerkTests.Invulnerable(m_host);
            try
            {
                Assert.True(GodPerkTests.Until(m_host, () => (shards = UnityEngine.Object.FindObjectsOfType<DamageEffect>()
                    .Where(d => d.name == "ModDieShard").Select(d => FxFactory.SourceOf(d.gameObject)).ToList()).Count > 0, 600));
                m_host.Run("frames 30");
            }
            finally { GodPerkTests.Invulnerable(m_host); }

            Assert.Equal(TierRules.StarterMinHealth, health.GetHealthMax());
            Assert.Equal(health.GetHealthMax(), health.GetHealthCurrent());
            Assert.All(shards, s => { Assert.Same(imp, s?.m_sourceOwner); Assert.Same(SystemPlayers.GetPlayer(1), s?.m_sourcePlayer); });
        }

        // The crab's shell special buys a plate: the hero's next swing breaks it and takes nothing, then or on
        // the frames after; her swing after that lands.
        [Fact]
        public void APlateTakesTheHerosWholeSwingAndHerNextSwingLands()
        {
            GameObject crab = GodPerkTests.Become(m_host, "Bel'Mora", "Barnacle Crab");
            ModMonster runtime = crab.GetComponent<ModMonster>();
            Health health = crab.GetComponent<Health>();
            GodPerkTests.Invulnerable(m_host); // the crab's pinches cut none of the hero's swings short
            try
            {
                Assert.True(GodPerkTests.Until(m_host, () => runtime.Plates == 1 && !crab.GetComponent<Player>().GetInAttackState(), 600));
                GodPerkTests.Swing(m_host, crab);
                Assert.Equal(0, runtime.Plates);
                Assert.Equal(health.GetHealthMax(), health.GetHealthCurrent());
                m_host.Run("frames 5");
                Assert.Equal(health.GetHealthMax(), health.GetHealthCurrent());
                m_host.Run("frames 20");
                GodPerkTests.Swing(m_host, crab);
                Assert.True(health.GetHealthCurrent() < health.GetHealthMax());
            }
            finally { GodPerkTests.Invulnerable(m_host); }
        }

        // Hurt, the Salt Siren heals in the brine her song pours at her feet, with the regen mark shown: her health
        // rises while the brine lies under her (a Bel'Mora tide pool heals none who carry it; one that heals her
        // whole first, the hero hurts her again).
        [Fact]
        public void TheSaltSirensBrineHealsHerWithTheRegenMarkShown()
        {
            GameObject siren = GodPerkTests.Become(m_host, "Bel'Mora", "Salt Siren");
            Health health = siren.GetComponent<Health>();
            GodPerkTests.Invulnerable(m_host); // the siren's hits cut none of the hero's swing short
            try
            {
                GodPerkTests.Swing(m_host, siren);
                float hurt = health.GetHealthCurrent(), last = hurt;
                bool healed = false;
                Assert.True(hurt < health.GetHealthMax());
                Assert.False(Showing("ModIndRegen"));
                Assert.True(GodPerkTests.Until(m_host, () =>
                {
                    if (health.GetHealthCurrent() >= health.GetHealthMax()) GodPerkTests.Swing(m_host, siren);
                    healed |= health.GetHealthCurrent() > last && GodPerkTests.Named("ModBrine", siren.transform.position, 12f).Count > 0;
                    last = health.GetHealthCurrent();
                    return healed;
                }, 900));
            }
            finally { GodPerkTests.Invulnerable(m_host); }
            Assert.True(Showing("ModIndRegen"));
        }

        // The Salt Siren's bolt turns her input off as it flies; once her attack is over she walks after the hero
        // again.
        [Fact]
        public void TheSaltSirenWalksAgainAfterHerBolt()
        {
            GameObject siren = GodPerkTests.Become(m_host, "Bel'Mora", "Salt Siren");
            Player player = siren.GetComponent<Player>();
            GodPerkTests.Invulnerable(m_host);
            try
            {
                Assert.True(GodPerkTests.Until(m_host, () => player.GetInAttackState(), 600));
                m_host.Run("frames 30");
                m_hero.transform.position = siren.transform.position + new Vector3(100f, 0f, 0f);
                float x = siren.transform.position.x;
                Assert.True(GodPerkTests.Until(m_host, () => siren.transform.position.x > x + 40f, 300));
            }
            finally { GodPerkTests.Invulnerable(m_host); }
        }

        // A monster below the hero aims its blow up at her, and it lands (the Card King's club reaches far to its
        // side, and aimed up it reaches up).
        [Fact]
        public void AMonsterBelowTheHeroLandsItsBlowUpward()
        {
            GameObject king = GodPerkTests.Become(m_host, "Jinx", "Card King");
            bool struck = false;
            System.Action<DamageInfo> heard = d => struck |= d.m_source?.m_sourceOwner == king;
            GameEvents.HeroDamaged += heard;
            try
            {
                king.transform.position = m_hero.transform.position + new Vector3(0f, -30f, 0f);
                Assert.True(GodPerkTests.Until(m_host, () => struck, 300));
            }
            finally { GameEvents.HeroDamaged -= heard; }
        }

        // A run where keyboard 2's monster player (P3) becomes the god's monster on the F2 panel and fights the hero,
        // who can be hurt meanwhile; the bot's body stands aside.
        private void Fight(string god, string monster, System.Action<GameObject> fight)
        {
            SecretTests.WithHumanMonster(m_host, p3 =>
            {
                GodPerkTests.Become(m_host, god, monster);
                GameObject bot = SystemPlayers.GetPlayer(1).GameObject;
                bot.SetActive(false);
                GodPerkTests.Invulnerable(m_host);
                try { fight(p3.GameObject); }
                finally { GodPerkTests.Invulnerable(m_host); bot.SetActive(true); }
            });
        }

        // The monster, having last walked one way, stands 20 above the hero (where a bot stops), aims down and
        // attacks: whether its blow lands on her.
        private bool StrikesDown(GameObject body, string walked)
        {
            bool struck = false;
            System.Action<DamageInfo> heard = d => struck |= d.m_source?.m_sourceOwner == body;
            GameEvents.HeroDamaged += heard;
            try
            {
                m_host.Run("frames 90"); // its last blow's cooldown runs out
                m_host.Run("key " + walked);
                body.transform.position = SystemLevel.GetHeroObject().transform.position + new Vector3(0f, 20f, 0f);
                m_host.Run("key Keypad2 Keypad5");
                return GodPerkTests.Until(m_host, () => struck, 120);
            }
            finally { GameEvents.HeroDamaged -= heard; }
        }

        // A blow comes out on the side it faces: keyboard 2's Hollow King above the hero cleaves down onto her
        // whichever way it last walked, and the hero's Gravehook (the F2 panel's Items page) swung left jabs it on
        // her left.
        [Fact]
        public void ABlowComesOutOnTheSideItFaces()
        {
            Fight("Umbrael", "The Hollow King", king =>
            {
                Assert.True(StrikesDown(king, "Keypad4"));
                Assert.True(StrikesDown(king, "Keypad6"));
                foreach (string c in new[] { "key F2", "click Items", "key Tab", "type gravehook", "click Gravehook", "frames 1", "type", "key Tab", "key F2" })
                    m_host.Run(c);
                Health health = king.GetComponent<Health>();
                m_host.Run("key LeftArrow");
                king.transform.position = SystemLevel.GetHeroObject().transform.position + new Vector3(-16f, 0f, 0f);
                m_host.Run("key Space");
                Assert.True(GodPerkTests.Until(m_host, () => health.GetHealthCurrent() < health.GetHealthMax(), 30));
            });
        }

        // The attack node keeps its height whatever the aim: keyboard 2's Salt Siren, hurt, having last walked down,
        // sings at the hero below her, and she heals in the brine her song pours at her feet.
        [Fact]
        public void TheSirenSingingDownHealsInTheBrineAtHerFeet()
        {
            Fight("Bel'Mora", "Salt Siren", siren =>
            {
                Health health = siren.GetComponent<Health>();
                Assert.True(GodPerkTests.Until(m_host, () => siren.GetComponent<Player>().GetSpecialReady(), 600));
                GodPerkTests.Swing(m_host, siren);
                float hurt = health.GetHealthCurrent();
                Assert.True(hurt < health.GetHealthMax());
                m_host.Run("frames 60"); // her stagger passes
                m_host.Run("key Keypad2");
                siren.transform.position = SystemLevel.GetHeroObject().transform.position + new Vector3(0f, 20f, 0f);
                m_host.Run("key Keypad2 Keypad9");
                Assert.True(GodPerkTests.Until(m_host, () => GodPerkTests.Named("ModBrine", siren.transform.position, 12f).Count > 0
                    && Showing("ModIndRegen") && health.GetHealthCurrent() > hurt, 120));
            });
        }

        // A monster the hero cuts down lies still: it neither chases her nor starts an attack.
        [Fact]
        public void ADeadMonsterNeitherChasesNorAttacks()
        {
            Player[] before = UnityEngine.Object.FindObjectsOfType<Player>();
            GodPerkTests.Spawn(m_host, "Acid Grub");
            Player grub = UnityEngine.Object.FindObjectsOfType<Player>().Except(before).Single();
            Health health = grub.GetComponent<Health>();
            for (int i = 0; i < 12 && health.IsAlive(); i++)
            {
                GodPerkTests.Swing(m_host, grub.gameObject);
                m_host.Run("frames 12");
            }
            Assert.False(health.IsAlive());
            m_hero.transform.position = grub.transform.position + new Vector3(-20f, 0f, 0f);
            m_host.Run("frames 20");
            Vector3 fell = grub.transform.position;
            bool attacked = false;
            for (int i = 0; i < 60; i++)
            {
                m_host.Run("frames 1");
                attacked |= grub.GetInAttackState();
            }
            Assert.Equal(fell, grub.transform.position);
            Assert.False(attacked);
            SystemPool.Despawn(grub.gameObject);
        }

        // The evolve challenge goal of the mod's own monsters: its registered goal, else (once played) one by
        // its evolve cost, else none.
        [Fact]
        public void AModMonstersChallengeGoalIsItsOwnElseByItsCostOncePlayed()
        {
            Assert.Equal(12, Challenges.GoalOf(MonsterFactory.Built["TallowColossus"], false));
            Assert.Equal(10, Challenges.GoalOf(MonsterFactory.Built["BlobMote"], true));
            Assert.Equal(4, Challenges.GoalOf(MonsterFactory.Built["ZhkLarva"], true));
            Assert.Equal(0, Challenges.GoalOf(MonsterFactory.Built["ZhkLarva"], false));
        }
    }
}
