using System.Collections.Generic;
using System.Linq;
using CrawlFurther.Content.Gods.BelMora;
using CrawlFurther.Content.Gods.Jinx;
using CrawlFurther.Content.Gods.Kaurn;
using CrawlFurther.Content.Gods.Vhorrul;
using CrawlFurther.Content.Gods.Ysveld;
using CrawlFurther.Content.Gods.Zhekra;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace CrawlFurther.Tests
{
    // Jobs 7-15: each god's perk or hero effect, acting through its patch when the game calls it.
    [Collection("Host")]
    public class GodPerkTests
    {
        private readonly HostFixture m_host;
        private GameObject m_hero;
        public GodPerkTests(HostFixture host)
        {
            m_host = host;
            m_hero = m_host.PlayAlone();
        }

        private GameObject Spawn(string god, int starter, Vector2 fromHero)
        {
            return SystemPool.Spawn(GodTests.God(god).GetStartingMonsters()[starter], m_hero.transform.position + (Vector3)fromHero);
        }

        private static bool Hit(GameObject victim, float amount, DamageSource by, float knockback = 0f)
        {
            return victim.GetComponent<Health>().Damage(new DamageInfo(amount, knockback, 0f, Vector2.right, by));
        }

        private static List<GameObject> Named(string name, Vector2 near, float within)
        {
            return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                .Where(g => g.name == name && ((Vector2)g.transform.position - near).magnitude <= within).ToList();
        }

        [Fact]
        public void ZhekraImplantHatchesALarvaWhenTheHeroIsStruck()
        {
            GameObject grub = Spawn("Zhekra", 0, new Vector2(200f, 0f));
            m_hero.GetComponent<Player>().AddStatus(ZhekraFx.Implant, ModUtil.MonsterSource(grub), "zhkimplant");
            int larvae = Named(ZhekraFx.LarvaFree.name, m_hero.transform.position, 20f).Count;
            // status damage is left alone: it hatches nothing
            Assert.True(m_hero.GetComponent<Health>().Damage(new DamageInfo(0.5f, 0f, 0f, Vector2.right, ModUtil.MonsterSource(grub)) { m_isDamageFromStatus = true }));
            Assert.Equal(larvae, Named(ZhekraFx.LarvaFree.name, m_hero.transform.position, 20f).Count);
            Assert.True(Hit(m_hero, 0.5f, ModUtil.MonsterSource(grub)));
            List<GameObject> hatched = Named(ZhekraFx.LarvaFree.name, m_hero.transform.position, 20f);
            Assert.Equal(larvae + 1, hatched.Count);
            hatched.ForEach(SystemPool.Despawn);
            m_hero.GetComponent<Player>().GetStatusManager().RemoveStatus(ZhekraFx.Implant);
            SystemPool.Despawn(grub);
        }

        [Fact]
        public void BelMoraUrchinGrippingInBrineTakesNoKnockback()
        {
            GameObject urchin = Spawn("Bel'Mora", 0, new Vector2(200f, 0f));
            GameObject brine = SystemPool.Spawn(BelMoraFx.Brine, urchin.transform.position);
            m_host.Run("frames 20");
            Assert.True(urchin.GetComponent<UrchinGrip>().Gripping);
            Assert.True(Hit(urchin, 0.1f, ModUtil.HeroSource(), 1f));
            Assert.NotEqual(Player.ePlayerState.Knockback, urchin.GetComponent<Player>().GetState());
            SystemPool.Despawn(urchin); SystemPool.Despawn(brine);
        }

        [Fact]
        public void SylveneSeedRipensAndBurstsBesideTheHero()
        {
            GameObject body = Spawn("Sylvene", 0, new Vector2(6f, 0f));
            Assert.True(Hit(body, 999f, ModUtil.HeroSource()));
            m_host.Run("frames 1");
            GameObject seed = Named("ModSeed", m_hero.transform.position, 20f).Single();
            m_hero.transform.position = seed.transform.position;
            m_host.Run("frames 60");
            Assert.True(seed.activeInHierarchy); // unripe: the hero beside it sets nothing off
            m_hero.transform.position = seed.transform.position + new Vector3(100f, 0f, 0f);
            m_host.Run("frames 100");
            Assert.True(seed.activeInHierarchy); // ripe, but the hero is far
            m_hero.transform.position = seed.transform.position;
            m_host.Run("frames 2");
            Assert.False(seed.activeInHierarchy);
            SystemPool.Despawn(body);
        }

        [Fact]
        public void VhorrulHitOnTheHeroSetsItsWatchOnHer()
        {
            Object.DestroyImmediate(m_hero.GetComponent<VhHeroWatch>());
            GameObject wick = Spawn("Vhorrul", 0, new Vector2(200f, 0f));
            Assert.True(Hit(m_hero, 0.5f, ModUtil.MonsterSource(wick)));
            Assert.NotNull(m_hero.GetComponent<VhHeroWatch>());
            SystemPool.Despawn(wick);
        }

        [Fact]
        public void KaurnArcBetweenTwoUnitsShocksTheHeroStandingOnIt()
        {
            GameObject a = Spawn("Kaurn", 0, new Vector2(-20f, 0f)), b = Spawn("Kaurn", 0, new Vector2(20f, 0f));
            Health hp = m_hero.GetComponent<Health>();
            float before = hp.GetHealthCurrent();
            m_host.Run("frames 30");
            Assert.NotEmpty(KaurnConduction.Links);
            Assert.True(hp.GetHealthCurrent() < before);
            SystemPool.Despawn(a); SystemPool.Despawn(b);
        }

        [Fact]
        public void JinxWildCardShowsItsCardOverTheHead()
        {
            GameObject imp = Spawn("Jinx", 0, new Vector2(200f, 0f));
            imp.SendMessage("ModWildCard");
            Assert.Single(Named(JinxFx.WildCard.name, (Vector2)imp.transform.position + new Vector2(0f, 18f), 1f));
            SystemPool.Despawn(imp);
        }

        [Fact]
        public void OssivarPlateBlocksTheHerosHit()
        {
            GameObject hound = Spawn("Ossivar", 1, new Vector2(200f, 0f));
            hound.SendMessage("ModGainPlates", 1);
            Health hp = hound.GetComponent<Health>();
            float before = hp.GetHealthCurrent();
            Assert.False(Hit(hound, 1f, ModUtil.HeroSource()));
            Assert.Equal(before, hp.GetHealthCurrent());
            Assert.Equal(0, hound.GetComponent<ModMonster>().Plates);
            SystemPool.Despawn(hound);
        }

        [Fact]
        public void UmbraelBasicHitEchoesABeatLater()
        {
            GameObject imp = Spawn("Umbrael", 0, new Vector2(200f, 0f));
            Attacks attacks = imp.GetComponent<Player>().GetAttackComponent();
            List<DamageEffectData> effects = R.Get<List<DamageEffectData>>(attacks, "m_effects");
            int i = effects.FindIndex(d => d != null && FxKit.FindEcho(d.m_object) != null);
            GameObject echo = FxKit.FindEcho(effects[i].m_object);
            attacks.SpawnEffect(effects[i], i);
            Assert.Empty(Named(echo.name, imp.transform.position, 100f));
            m_host.Run("frames 60");
            Assert.NotEmpty(Named(echo.name, imp.transform.position, 100f));
            SystemPool.Despawn(imp);
        }

        [Fact]
        public void YsveldDeathIceSetsTheHeroSliding()
        {
            GameObject body = Spawn("Ysveld", 0, new Vector2(4f, 0f));
            Assert.True(Hit(body, 999f, ModUtil.HeroSource()));
            m_host.Run("frames 2");
            Assert.True(m_hero.GetComponent<YsvSlide>().OnIce);
            m_hero.transform.position += new Vector3(500f, 0f, 0f);
            m_host.Run("frames 2");
            SystemPool.Despawn(body);
        }
    }
}
