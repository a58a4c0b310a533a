/*
 * Tests the mod's weapons by holding one in a live run and hitting or being hit. Hold starts a
 * run, gives the hero the weapon, and switches off the other monster players' bodies, recording
 * them in m_away. Back switches those bodies back on and removes test bots, so each test calls
 * Back in its finally. Foe spawns a still vanilla skeleton near the hero, and Blow builds a small
 * hit attributed to a chosen object, optionally marked as status damage. With these the tests
 * check the Bulwark guard, the Heartseeker pierce, and Grudgestone's reaper stacks and grudge
 * target.
 */
using System.Linq;
using CrawlFurther.Content.Weapons;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Testing;
using UnityEngine;
using Xunit;

namespace CrawlFurther.Tests
{
    // Job 23: the 25 weapons, their in-hand redraws and their runtime behaviours.
    [Collection("Host")]
    public class WeaponTests
    {
        private readonly HostFixture m_host;
        public WeaponTests(HostFixture host) { m_host = host; }

        /// <summary>
        /// Bodies switched off by the last Hold call; Back switches on exactly these, so Back must
        /// follow the Hold of the same test.
        /// </summary>
        private GameObject[] m_away;

        // A run with the weapon in hand and the monster players' bodies out of reach (their blows would spend a guard).
        private Player Hold(string id)
        {
            m_host.Run("play");
            m_host.Run("frames 5");
            TestGame.GiveWeapon(ItemRegistry.Weapons[id]);
            // Only active non-hero bodies are collected, so Back re-enables nothing that was
            // already off.
            m_away = SystemPlayers.GetActivePlayers().Where(p => !p.IsHero && p.GameObject != null && p.GameObject.activeSelf)
                .Select(p => p.GameObject).ToArray();
            foreach (GameObject body in m_away) body.SetActive(false);
            return SystemPlayers.GetHeroPlayerData().GameObject.GetComponent<Player>();
        }

        private void Back()
        {
            TestGame.RemoveTestBots();
            foreach (GameObject body in m_away) body.SetActive(true);
        }

        private static GameObject Foe(Player hero)
        {
            // The skeleton is placed six units to the hero's right with its AI disabled, so it
            // stays in reach of a swing and never strikes back.
            GameObject foe = TestGame.SpawnHostile(FxFactory.Vanilla("EnemySkeleton"));
            foe.transform.position = hero.transform.position + new Vector3(6f, 0f, 0f);
            foe.GetComponent<PlayerAI>().enabled = false;
            return foe;
        }

        private static DamageInfo Blow(GameObject from, bool status = false)
        {
            // The first argument is .5 and the others are zero. from fills both object slots of
            // the DamageSource, so the hit is attributed to that object.
            DamageInfo d = new DamageInfo(.5f, 0f, 0f, Vector2.zero, new DamageSource(from, from, null));
            // Status damage is flagged so tests can tell it apart from a direct blow.
            d.m_isDamageFromStatus = status;
            return d;
        }

        [Fact]
        public void BulwarkMaceInHandRaisesAGuardAfterThreeHitsThatBlocksAndStrikesBack()
        {
            // The registry must hold exactly 25 weapons.
            Assert.Equal(25, ItemRegistry.Weapons.Count);
            Player hero = Hold("Bulwark");
            WeaponRuntime rt = hero.GetComponent<WeaponRuntime>();
            Assert.Equal("Bulwark", rt.HeldId());
            Assert.Equal("ModW_Bulwark_idle", ItemRegistry.Weapons["Bulwark"].m_animationIdle.name);

            GameObject other = null;
            try
            {
                // Three swings, each at a fresh monster in front of the hero.
                for (int i = 0; i < 3; i++)
                {
                    GameObject foe = Foe(hero);
                    // Space swings, and 40 frames let the swing land before the foe is destroyed
                    // and a fresh one is placed.
                    m_host.Run("key Space");
                    m_host.Run("frames 40");
                    Object.Destroy(foe);
                }
                // Three landed swings must have raised the guard.
                Assert.True(rt.GuardUp);

                other = Foe(hero);
                Health mine = hero.GetComponent<Health>(), theirs = other.GetComponent<Health>();
                float heroHp = mine.GetHealthCurrent(), foeHp = theirs.GetHealthCurrent();
                // Damage returns false when the guard blocks: the hero's health is unchanged, the
                // attacker loses health from the strike back, and the guard is spent.
                Assert.False(mine.Damage(Blow(other)));
                Assert.Equal(heroHp, mine.GetHealthCurrent());
                Assert.True(theirs.GetHealthCurrent() < foeHp);
                Assert.False(rt.GuardUp);
            }
            finally { Back(); Object.Destroy(other); }
        }

        // A Heartseeker bolt pierces the first monster in its path and hits a second one behind it.
        [Fact]
        public void HeartseekerBoltPiercesThroughAFoeToHitTheOneBehind()
        {
            Player hero = Hold("Heartseeker");
            GameObject near = Foe(hero), far = Foe(hero);
            try
            {
                // The foes are lined up 30 and 60 units to the hero's right, so the far one can
                // only be hit by a bolt that passes the near one.
                near.transform.position = hero.transform.position + new Vector3(30f, 0f, 0f);
                far.transform.position = hero.transform.position + new Vector3(60f, 0f, 0f);
                Health first = near.GetComponent<Health>(), second = far.GetComponent<Health>();
                float firstHp = first.GetHealthCurrent(), secondHp = second.GetHealthCurrent();
                m_host.Run("key Space");
                // Sixty frames give the bolt time to travel past both foes.
                m_host.Run("frames 60");
                Assert.True(first.GetHealthCurrent() < firstHp);
                Assert.True(second.GetHealthCurrent() < secondHp);
            }
            finally { Back(); Object.Destroy(near); Object.Destroy(far); }
        }

        [Fact]
        public void ALandedHitClearsReaperStacksAndOnlyACharactersHitBecomesTheGrudge()
        {
            Player hero = Hold("Grudgestone");
            WeaponRuntime rt = hero.GetComponent<WeaponRuntime>();
            GameObject foe = Foe(hero), rock = new GameObject("WeaponTestRock");
            try
            {
                Health mine = hero.GetComponent<Health>();
                // The grudge before any hit, compared by reference in the checks below.
                GameObject grudge = rt.grudge;
                // Three stacks are set by hand, so clearing them to 0 can be seen.
                rt.reapStacks = 3;
                // A hit from a bare GameObject, which is not a character, still lands (Damage is
                // true) and clears the stacks, but leaves the grudge as it was.
                Assert.True(mine.Damage(Blow(rock)));
                Assert.Equal(0, rt.reapStacks);
                Assert.Same(grudge, rt.grudge);

                // Status damage from the foe does not change the grudge.
                Assert.True(mine.Damage(Blow(foe, true)));
                Assert.Same(grudge, rt.grudge);
                // A direct blow from the foe makes it the grudge.
                Assert.True(mine.Damage(Blow(foe)));
                Assert.Same(foe, rt.grudge);
            }
            finally
            {
                Back(); Object.Destroy(foe); Object.Destroy(rock);
                // Switching the hero off and on again runs its disable and enable handlers after
                // the runtime values set by hand above.
                hero.gameObject.SetActive(false); hero.gameObject.SetActive(true);
            }
        }
    }
}
