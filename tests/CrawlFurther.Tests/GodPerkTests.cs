using System;
using System.Collections.Generic;
using System.Linq;
using CrawlFurther.Content.Gods.BelMora;
using CrawlFurther.Content.Gods.Jinx;
using CrawlFurther.Content.Gods.Kaurn;
using CrawlFurther.Content.Gods.Vhorrul;
using CrawlFurther.Content.Gods.Ysveld;
using CrawlFurther.Content.Gods.Zhekra;
using CrawlFurther.Monsters;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace CrawlFurther.Tests
{
    // Jobs 7-15: each god's perk or hero effect as a run meets it: P2 (the run's bot) takes the god's monster
    // on the F2 panel's Become page and fights the hero, who swings back (Space).
    [Collection("Host")]
    public class GodPerkTests
    {
        private readonly HostFixture m_host;
        private readonly GameObject m_hero;
        public GodPerkTests(HostFixture host)
        {
            m_host = host;
            m_hero = Play(host);
        }

        // A new run with P2's monster on the hero's left (the bot comes at her from there).
        internal static GameObject Play(HostFixture host)
        {
            host.Run("play");
            GameObject hero = SystemLevel.GetHeroObject();
            SystemPlayers.GetPlayer(1).GameObject.transform.position = hero.transform.position + new Vector3(-40f, 0f, 0f);
            return hero;
        }

        // The F2 panel: P2 becomes the god's monster, picked through the list's filter (or, with no monster
        // named, a ghost).
        internal static GameObject Become(HostFixture host, string god, string monster)
        {
            host.Run("key F2");
            host.Run("click Become");
            if (monster == null) host.Run("click Become a ghost");
            else
            {
                host.Run("click " + god);
                host.Run("type " + monster);
                host.Run("click " + monster);
                host.Run("type");
            }
            host.Run("frames 1");
            host.Run("key F2");
            return SystemPlayers.GetPlayer(1).GameObject;
        }

        // The F2 panel's Spawn page: the monster, picked through the list's filter, is set beside the hero.
        internal static void Spawn(HostFixture host, string monster)
        {
            host.Run("key F2");
            host.Run("click Spawn");
            host.Run("type " + monster);
            host.Run("click " + monster);
            host.Run("frames 1");
            host.Run("type");
            host.Run("key F2");
        }

        // The F2 panel's Player page: the hero's invulnerability switched (on, then off again).
        internal static void Invulnerable(HostFixture host)
        {
            host.Run("key F2");
            host.Run("click Player");
            host.Run("click Invulnerable hero");
            host.Run("key F2");
        }

        // Runs frames until the condition holds, at most `frames` of them; whether it came to hold.
        internal static bool Until(HostFixture host, Func<bool> done, int frames)
        {
            for (int i = 0; i < frames && !done(); i++) host.Run("frames 1");
            return done();
        }

        // The hero turns right (a tap of the arrow key), steps up on the body's left and swings at it (her swipe
        // comes out on the swing's 8th frame).
        internal static void Swing(HostFixture host, GameObject body)
        {
            host.Run("key RightArrow");
            SystemLevel.GetHeroObject().transform.position = body.transform.position + new Vector3(-12f, 0f, 0f);
            host.Run("key Space");
            host.Run("frames 8");
        }

        internal static List<GameObject> Named(string name, Vector2 near, float within)
        {
            return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                .Where(g => g.name == name && ((Vector2)g.transform.position - near).magnitude <= within).ToList();
        }

        [Fact]
        public void ZhekraBotflysEggDartImplantsTheHeroAndALarvaHatchesFromHer()
        {
            Become(m_host, "Zhekra", "Botfly Matron");
            Assert.True(Until(m_host, () => m_hero.GetComponent<Player>().GetStatusManager().GetHasStatusWithClass("ModZhkImplant"), 600));
            Assert.True(Until(m_host, () => Named(ZhekraFx.LarvaFree.name, m_hero.transform.position, 40f).Count > 0, 600));
        }

        [Fact]
        public void BelMoraUrchinGrippingInTheSirensBrineTakesNoKnockback()
        {
            GameObject siren = Become(m_host, "Bel'Mora", "Salt Siren");
            Invulnerable(m_host); // the brine and the monsters' hits neither fell the hero nor cut her swing short
            try
            {
                Assert.True(Until(m_host, () => Named("ModBrine", siren.transform.position, 12f).Count > 0, 600));
                m_hero.transform.position = siren.transform.position + new Vector3(-12f, 0f, 0f);
                GameObject urchin = Become(m_host, "Bel'Mora", "Bell Urchin");
                Assert.True(Until(m_host, () => urchin.GetComponent<UrchinGrip>().Gripping, 30));
                Swing(m_host, urchin);
                Assert.True(urchin.GetComponent<Health>().GetHealthCurrent() < urchin.GetComponent<Health>().GetHealthMax());
                Assert.NotEqual(Player.ePlayerState.Knockback, urchin.GetComponent<Player>().GetState());
            }
            finally { Invulnerable(m_host); }
        }

        // The tips' "a dart whose second bite bleeds" and "a lunge that lands latches on": the dart's first bite shares
        // the lunge's hit, yet only the lunge latches, so a dart that lands goes on to its bleeding bite.
        [Fact]
        public void BelMoraLampreyLatchesOnlyFromItsLungeSoALandedDartBitesTwice()
        {
            GameObject lamprey = Become(m_host, "Bel'Mora", "Brine Lamprey");
            exSpriteAnimation anim = lamprey.GetComponent<exSpriteAnimation>();
            Health hero = m_hero.GetComponent<Health>();
            string last = null;
            float before = 0f;
            bool bitTwice = false, latchedFromDart = false;
            Action<Player, GameObject, GameObject> spawned = (p, fx, template) =>
                bitTwice |= p.gameObject == lamprey && template.name == "ModLampreyBiteDrain" && hero.GetHealthCurrent() < before;
            MonsterEvents.AttackSpawned += spawned;
            try
            {
                Assert.True(Until(m_host, () =>
                {
                    string now = anim.GetCurrentAnimation()?.name;
                    if (now != "ModLampreyDart") hero.Heal(hero.GetHealthMax()); // the rasps would fell her first
                    else if (last != now) before = hero.GetHealthCurrent();
                    latchedFromDart |= now == "ModLampreyLatched" && last == "ModLampreyDart";
                    last = now;
                    return bitTwice || latchedFromDart;
                }, 3000));
                Assert.False(latchedFromDart);
            }
            finally { MonsterEvents.AttackSpawned -= spawned; }
        }

        [Fact]
        public void SylveneSeedRipensAndBurstsBesideTheHero()
        {
            GameObject body = Become(m_host, "Sylvene", "Sporeling");
            Become(m_host, "Sylvene", null);
            GameObject seed = Named("ModSeed", body.transform.position, 30f).Single();
            m_hero.transform.position = seed.transform.position;
            m_host.Run("frames 60");
            Assert.True(seed.activeInHierarchy); // unripe: the hero beside it sets nothing off
            m_hero.transform.position = seed.transform.position + new Vector3(100f, 0f, 0f);
            m_host.Run("frames 100");
            Assert.True(seed.activeInHierarchy); // ripe, but the hero is far
            m_hero.transform.position = seed.transform.position;
            m_host.Run("frames 2");
            Assert.False(seed.activeInHierarchy);
        }

        [Fact]
        public void VhorrulHitOnTheHeroSetsItsWatchOnHer()
        {
            Assert.Null(m_hero.GetComponent<VhHeroWatch>());
            Become(m_host, "Vhorrul", "Wickling");
            Assert.True(Until(m_host, () => m_hero.GetComponent<VhHeroWatch>() != null, 600));
        }

        [Fact]
        public void KaurnArcBetweenTwoUnitsShocksTheHeroStandingOnIt()
        {
            GameObject a = Become(m_host, "Kaurn", "Rivet Imp");
            Player[] before = Object.FindObjectsOfType<Player>();
            var shocks = new List<DamageInfo>(); // the arc's shocks: a unit's, with no knockback
            Action<DamageInfo> heard = d => { if (d.m_knockbackMultiplier == 0f && d.m_source?.m_sourceOwner?.GetComponent<KaurnUnit>() != null) shocks.Add(d); };
            GameEvents.HeroDamaged += heard;
            try
            {
                Spawn(m_host, "Rivet Imp");
                // While P2's unit arcs to the spawned one, the hero stands on the arc, halfway between them.
                KaurnUnit unit = a.GetComponent<KaurnUnit>();
                Assert.True(Until(m_host, () =>
                {
                    KaurnConduction.Link arc = KaurnConduction.Links.FirstOrDefault(l => l.Has(unit) && l.Other(unit).unit != null);
                    if (arc != null) m_hero.transform.position = (arc.a.Feet + arc.b.Feet) / 2f;
                    return shocks.Count > 0;
                }, 600));
            }
            finally
            {
                GameEvents.HeroDamaged -= heard;
                foreach (Player b in Object.FindObjectsOfType<Player>().Except(before)) SystemPool.Despawn(b.gameObject); // an AI monster takes no slot
            }
        }

        [Fact]
        public void JinxSpecialTurnsAWildCardOverTheHead()
        {
            GameObject sharp = Become(m_host, "Jinx", "Card Sharp");
            Invulnerable(m_host);
            try { Assert.True(Until(m_host, () => Named(JinxFx.WildCard.name, (Vector2)sharp.transform.position + new Vector2(0f, 18f), 1f).Count > 0, 600)); }
            finally { Invulnerable(m_host); }
        }

        [Fact]
        public void OssivarGravediggerUnearthsTwoBonePiles()
        {
            GameObject digger = Become(m_host, "Ossivar", "Gravedigger");
            Invulnerable(m_host);
            try { Assert.True(Until(m_host, () => Named("ModBonePile", digger.transform.position, 80f).Count >= 2, 600)); }
            finally { Invulnerable(m_host); }
        }

        [Fact]
        public void UmbraelShadeImpsHitEchoesABeatLaterInItsName()
        {
            GameObject imp = Become(m_host, "Umbrael", "Shade Imp");
            DamageEffect echo = null;
            Assert.True(Until(m_host, () => (echo = Object.FindObjectsOfType<DamageEffect>().FirstOrDefault(d => d.name.EndsWith("Echo"))) != null, 600));
            DamageSource by = FxFactory.SourceOf(echo.gameObject);
            Assert.Same(imp, by?.m_sourceOwner);
            Assert.Same(SystemPlayers.GetPlayer(1), by?.m_sourcePlayer);
        }

        [Fact]
        public void YsveldDeathIceSetsTheHeroSliding()
        {
            GameObject body = Become(m_host, "Ysveld", "Rimeling");
            m_host.Run("frames 16"); // the ice floor looks at the hero's room every quarter second: it has seen the new run's
            Become(m_host, "Ysveld", null);
            m_hero.transform.position = body.transform.position;
            m_host.Run("frames 2");
            Assert.True(m_hero.GetComponent<YsvSlide>().OnIce);
            m_hero.transform.position += new Vector3(500f, 0f, 0f);
            Until(m_host, () => SystemPlayers.GetPlayer(1).GameObject.GetComponent<Player>().GetIsGhost(), 120); // P2's ghost lands
        }
    }
}
