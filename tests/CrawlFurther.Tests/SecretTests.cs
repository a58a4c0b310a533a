using System;
using System.Linq;
using CrawlFurther.Content.Secrets;
using CrawlFurther.Monsters;
using CrawlFurther.Testing;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Jobs 17 and 19: the secret statues, the gold secret's Coffer Mimic line and the monster secrets.
    [Collection("Host")]
    public class SecretTests
    {
        private readonly HostFixture m_host;
        public SecretTests(HostFixture host) { m_host = host; }

        // A run with a human monster player in slot 3: a second person on keyboard 2 joins from the join menu
        // (Gholoth) beside the hero and the bot, plays the next run, and leaves again when `body` is done.
        internal static void WithHumanMonster(HostFixture host, Action<PlayerData> body)
        {
            host.Run("play");
            host.Join(true, 1);
            host.Run("play");
            PlayerData p3 = SystemPlayers.GetPlayer(2);
            Assert.True(p3.IsActive, "keyboard 2 joined as P3"); // else the panel would act for P1
            GodPerkTests.Invulnerable(host); // the bot's monster does not fell the hero and take the crown meanwhile
            try
            {
                host.Run("frames 2");
                body(p3);
            }
            finally
            {
                GodPerkTests.Invulnerable(host);
                if (p3.GameObject != null) UnityEngine.Object.Destroy(p3.GameObject);
                SystemPlayers.Get.UnassignPlayer(2);
                SystemLevel.Get.StopAllCoroutines(); // a ghost still due for a P3 that died must not land on the next test's P3
                host.Run("frames 1");
            }
        }

        private static DamageInfo Hit(float amount, GameObject by)
        {
            return new DamageInfo { m_amount = amount, m_source = new DamageSource { m_source = by, m_sourceOwner = by, m_sourceOwnerPlayer = by } };
        }

        // Job 17 in a run: with [SecretStatues] Force = Normal (the fixture's config) a statue room holds a secret
        // statue, showing its monster and closed to bots; the human monster player walks to it and wakes it with
        // the action key, becoming that secret.
        [Fact]
        public void AStatueRoomsSecretStatueWakesIntoItsMonsterForAHuman()
        {
            WithHumanMonster(m_host, p3 =>
            {
                PropMonsterStatue statue = null;
                for (int i = 0; i < 60 && statue == null; i++)
                {
                    m_host.Panel("Run", i % 3 == 2 ? "Reload this floor" : "Next room");
                    statue = SystemLevel.GetCurrentRoom().GetComponentsInChildren<PropMonsterStatue>().FirstOrDefault(s => s.GetComponent<SecretStatueMark>() != null);
                }
                m_host.Run("frames 2");
                string id = statue.GetComponent<SecretStatueMark>().Id;
                Assert.Equal(id, statue.GetMonster().gameObject.name);
                Assert.False(statue.GetCanAction(SystemPlayers.GetActivePlayers().First(p => p.IsBot), false));

                m_host.WalkTo(p3.GameObject, statue.transform.position, true);
                m_host.Action(true);
                Assert.Equal(id, p3.GameObject.name.Replace("(Clone)", "").Trim());
                Assert.NotNull(p3.GameObject.GetComponent<StmBrain>());
                Assert.Contains("Secret statue taken: " + id, m_host.Log);
            });
        }

        // The Grotesque's damage rules (Patch_StatueDamageIn): in stone a hit does no harm and is stored; out of
        // stone its first killing blow crumbles it to rubble (no harm while rubble) and it reforms with some
        // health; the next killing blow kills. The clips' events are sent as the animation would.
        [Fact]
        public void TheGrotesqueStoresHitsInStoneAndCrumblesOnceBeforeItDies()
        {
            m_host.Run("play");
            GameObject hero = SystemLevel.GetHeroObject();
            GameObject body = MonsterFactory.Built["StmGrotesque"].gameObject.Spawn(TestGame.BesideHero(), Quaternion.identity);
            try
            {
                Health health = body.GetComponent<Health>();
                StmGrotesqueBrain brain = body.GetComponent<StmGrotesqueBrain>();
                float full = health.GetHealthCurrent();
                brain.StmStoneOn();
                Assert.False(health.Damage(Hit(2f, hero)));
                Assert.Equal(full, health.GetHealthCurrent());
                body.SendMessage("StmStoneBurst");   // the stone clip's event
                Assert.False(brain.Stone);

                Assert.False(health.Damage(Hit(full + 5f, hero)));
                Assert.True(brain.Rubble);
                Assert.True(health.IsAlive());
                Assert.False(health.Damage(Hit(full + 5f, hero)));
                body.SendMessage("StmReformed");     // the reform clip's last frame
                Assert.False(brain.Rubble);
                Assert.True(health.GetHealthCurrent() >= Mathf.Min(StmGrotesqueBrain.ReformHealth, full));

                Assert.True(health.Damage(Hit(full + 50f, hero)));
                Assert.False(health.IsAlive());
            }
            finally { UnityEngine.Object.Destroy(body); }
        }

        // The Lachrymosa (Patch_StatueDamageOut): watched by the hero she is stone and takes half; once the
        // hero turns away she is unseen, takes full hits and her own hits are fiercer (other rules scale them too).
        [Fact]
        public void TheLachrymosaHitsHarderAndTakesMoreWhenUnseen()
        {
            m_host.Run("play");
            GameObject hero = SystemLevel.GetHeroObject();
            GameObject body = MonsterFactory.Built["StmLachrymosa"].gameObject.Spawn(TestGame.BesideHero(), Quaternion.identity);
            try
            {
                Health health = body.GetComponent<Health>();
                StmLachBrain brain = body.GetComponent<StmLachBrain>();
                bool right = body.transform.position.x > hero.transform.position.x;
                m_host.Run("key " + (right ? "RightArrow" : "LeftArrow"));
                m_host.Run("frames 1");
                Assert.False(brain.Unseen);
                float before = health.GetHealthCurrent();
                health.Damage(Hit(1f, hero));
                Assert.Equal(before - 0.5f, health.GetHealthCurrent(), 3);
                DamageInfo hers = Hit(1f, body);
                hero.GetComponent<Health>().Damage(hers);
                float seenHit = hers.m_amount;

                m_host.Run("key " + (right ? "LeftArrow" : "RightArrow"));
                m_host.Run("frames 1");
                Assert.True(brain.Unseen);
                before = health.GetHealthCurrent();
                health.Damage(Hit(1f, hero));
                Assert.Equal(before - 1f, health.GetHealthCurrent(), 3);
                hers = Hit(1f, body);
                hero.GetComponent<Health>().Damage(hers);
                Assert.Equal(seenHit * StmLachBrain.Fierce, hers.m_amount, 3);
            }
            finally { UnityEngine.Object.Destroy(body); }
        }

        // Job 19: the panel makes the player the Coffer Mimic, the gold secret's starter, whose line branches
        // into the Vault Warden and the Gilt Regent; every monster of the line is a registered vault secret.
        [Fact]
        public void ThePanelMakesAPlayerTheCofferMimicWithItsGoldLine()
        {
            WithHumanMonster(m_host, p3 =>
            {
                m_host.Run("key F2");
                m_host.Run("click Secrets");
                m_host.Run("click Coffer Mimic");
                string said = m_host.Run("frames 2");
                m_host.Run("key F2");
                Assert.Contains("P3 is now Coffer Mimic", said);
                Player mimic = p3.GameObject.GetComponent<Player>();
                Assert.StartsWith(GoldSecret.StarterId, mimic.gameObject.name);
                Assert.Equal(new[] { "ModGoldWarden", "ModGoldRegent" }, mimic.GetEvolveTo().Select(e => e.gameObject.name).OrderByDescending(n => n));
                Assert.Equal(7, GoldSecret.TreeIds.Count);
                Assert.All(GoldSecret.TreeIds, id => Assert.Equal("Gold", CrawlFurther.UI.Secrets.Find(id).group));
                Assert.DoesNotContain(SystemDeity.GetDeities().SelectMany(d => d.GetStartingMonsters()), g => GoldSecret.TreeIds.Contains(g.name));
            });
        }

        // The Treasurer's ledger caps every hit it takes at 1.2 (Books, written by field name).
        [Fact]
        public void TheTreasurerTakesNoMoreThanItsCapPerHit()
        {
            m_host.Run("play");
            GameObject body = MonsterFactory.Built["GoldTreasurer"].gameObject.Spawn(TestGame.BesideHero(), Quaternion.identity);
            try
            {
                Health health = body.GetComponent<Health>();
                float before = health.GetHealthCurrent();
                Assert.True(health.Damage(Hit(5f, SystemLevel.GetHeroObject())));
                Assert.Equal(before - 1.2f, health.GetHealthCurrent(), 3);
            }
            finally { UnityEngine.Object.Destroy(body); }
        }
    }
}
