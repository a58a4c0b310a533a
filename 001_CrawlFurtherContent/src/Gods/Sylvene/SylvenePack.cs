/*
 * Defines one god's full monster set and the single entry point that installs it. Static
 * MonsterDef records give each monster its art, base prefab, stats, evolution targets and two
 * delegates: a kit that rebuilds the Player's attacks from sprite clips and effect handles, and a
 * customize hook that adds a death spawn. Register drives the setup. It builds the effect assets,
 * attaches a shared trait plus a signature behaviour looked up by id, and builds the two minions
 * first so their spawner effects exist. Only then does it build the roster, link evolutions,
 * register the god and chain the altar portrait. Several kits also store clips in static fields on
 * behaviour types, so the last kit run decides what those fields hold.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Content.Gods.Ossivar;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

// Sylvene's bestiary: three starters (Sporeling, Thornbiter, Rotfly), each
// evolving into two stage-2 monsters, each of which evolves into two finals,
// plus the Sprout and Shambler minions. Every corpse drops a seed.
namespace CrawlFurther.Content.Gods.Sylvene
{
    /// <summary>
    /// Holds only static data and static methods. Apart from the field initialisers that create the
    /// MonsterDef, dictionary and GodDef objects, nothing here runs until Register is called.
    /// </summary>
    public static class SylvenePack
    {
        /// <summary>
        /// Summonable minion kept out of Monsters, so the roster loop in Register gives it no
        /// SylveneMonster trait and no signature lookup. It has no customize hook, so, unlike the
        /// roster, it drops no seed on death.
        /// </summary>
        public static readonly MonsterDef Sprout =
            new MonsterDef { id = "Sprout", art = "SylSprout", basePrefab = "EnemyTinyRatFodder", health = 1.2f, kit = SproutKit };
        /// <summary>
        /// Second minion, also outside Monsters. Register gives it its own traits, a 4.0 lifetime
        /// with ShamblerBurst as expireFx. Its customize hook, ShamblerBursts, drops a burst
        /// instead of a seed.
        /// </summary>
        public static readonly MonsterDef Shambler =
            new MonsterDef { id = "SylShambler", art = "SylShambler", basePrefab = "EnemyTinyRatFodder", health = 1f, kit = ShamblerKit, customize = ShamblerBursts };
        /// <summary>
        /// Roster in tier order: three starters at evolveCost 0, six middle forms at 2.5, twelve
        /// finals at 4.5. Each evolveTo id is also an id in this list, which Register passes whole
        /// to LinkEvolutions. For example, Sporeling names SylSporeHusk and BloomWitch, and
        /// SylSporeHusk names SylPuffball and SylCordyceps. Entries without speedMult or damageMult
        /// keep the MonsterDef defaults. Every entry uses FallowGround, so every roster corpse
        /// drops a seed.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            new MonsterDef { id = "Sporeling", art = "SylSporeling", basePrefab = "EnemyMushroom", health = 4f, evolveCost = 0f,
                evolveTo = new[] { "SylSporeHusk", "BloomWitch" }, kit = SporelingKit, customize = FallowGround },
            new MonsterDef { id = "Thornbiter", art = "SylThornbiter", basePrefab = "EnemyGnome", health = 4f, evolveCost = 0f,
                evolveTo = new[] { "BrambleKnight", "SylStrangler" }, kit = ThornbiterKit, customize = FallowGround },
            new MonsterDef { id = "Rotfly", art = "SylRotfly", basePrefab = "EnemyFlyingEye_Dodge", health = 3f, evolveCost = 0f,
                evolveTo = new[] { "SylGallWasp", "SylBloatfly" }, kit = RotflyKit, customize = FallowGround },
            new MonsterDef { id = "SylSporeHusk", art = "SylSporeHusk", basePrefab = "EnemyMinotaur", health = 6.5f, speedMult = 0.85f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "SylPuffball", "SylCordyceps" }, kit = SporeHuskKit, customize = FallowGround },
            new MonsterDef { id = "BloomWitch", art = "SylBloomWitch", basePrefab = "EnemyWitch", health = 5.5f, evolveCost = 2.5f, damageMult = 1.3f,
                evolveTo = new[] { "RotMother", "SylNightshade" }, kit = BloomWitchKit, customize = FallowGround },
            new MonsterDef { id = "BrambleKnight", art = "SylBrambleKnight", basePrefab = "EnemyOrc", health = 7f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "SylBriarBehemoth", "SylBriarChampion" }, kit = BrambleKnightKit, customize = FallowGround },
            new MonsterDef { id = "SylStrangler", art = "SylStrangler", basePrefab = "EnemyDemonSnake", health = 6f, evolveCost = 2.5f, damageMult = 1.3f,
                evolveTo = new[] { "SylCarrionLily", "SylBriarWyrm" }, kit = StranglerKit, customize = FallowGround },
            new MonsterDef { id = "SylGallWasp", art = "SylGallWasp", basePrefab = "EnemyFlyingEyeBomber", health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "SylPollenMonarch", "SylSower" }, kit = GallWaspKit, customize = FallowGround },
            new MonsterDef { id = "SylBloatfly", art = "SylBloatfly", basePrefab = "EnemyFlyingEye_Red", health = 6.5f, speedMult = 0.9f, evolveCost = 2.5f, damageMult = 1.2f,
                evolveTo = new[] { "SylBlightBellows", "SylCarrionQueen" }, kit = BloatflyKit, customize = FallowGround },
            // Stage 4
            new MonsterDef { id = "SylBriarBehemoth", art = "SylBriarBehemoth", basePrefab = "EnemyCapraDemon", health = 14f, speedMult = 0.9f, evolveCost = 4.5f,
                kit = BriarBehemothKit, customize = FallowGround },
            new MonsterDef { id = "SylBriarChampion", art = "SylBriarChampion", basePrefab = "EnemyDarkGuardian", health = 13.5f, evolveCost = 4.5f, damageMult = 1.2f,
                kit = BriarChampionKit, customize = FallowGround },
            new MonsterDef { id = "SylPuffball", art = "SylPuffball", basePrefab = "EnemyGhoul", health = 14f, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = PuffballKit, customize = FallowGround },
            new MonsterDef { id = "SylCordyceps", art = "SylCordyceps", basePrefab = "EnemySkeletonPope", health = 12.5f, evolveCost = 4.5f, damageMult = 1.2f,
                kit = CordycepsKit, customize = FallowGround },
            new MonsterDef { id = "RotMother", art = "SylRotMother", basePrefab = "EnemyPriestess", health = 13.5f, speedMult = 0.85f, evolveCost = 4.5f,
                kit = RotMotherKit, customize = FallowGround },
            new MonsterDef { id = "SylNightshade", art = "SylNightshade", basePrefab = "EnemyPrincess", health = 12.5f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.2f,
                kit = NightshadeKit, customize = FallowGround },
            new MonsterDef { id = "SylPollenMonarch", art = "SylPollenMonarch", basePrefab = "EnemyBeholder", health = 12.5f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = PollenMonarchKit, customize = FallowGround },
            new MonsterDef { id = "SylSower", art = "SylSower", basePrefab = "EnemyFlyingEye_Rapidfire", health = 12.5f, evolveCost = 4.5f, damageMult = 1.3f,
                kit = SowerKit, customize = FallowGround },
            new MonsterDef { id = "SylCarrionLily", art = "SylCarrionLily", basePrefab = "EnemyTroll", health = 13f, speedMult = 0.75f, evolveCost = 4.5f, damageMult = 1.3f,
                kit = CarrionLilyKit, customize = FallowGround },
            new MonsterDef { id = "SylBriarWyrm", art = "SylBriarWyrm", basePrefab = "EnemySmallDragon", health = 14f, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 0.9f,
                kit = BriarWyrmKit, customize = FallowGround },
            new MonsterDef { id = "SylBlightBellows", art = "SylBlightBellows", basePrefab = "EnemyFlyingEyeBomber", health = 13.5f, speedMult = 0.8f, evolveCost = 4.5f, damageMult = 1.3f,
                kit = BlightBellowsKit, customize = FallowGround },
            new MonsterDef { id = "SylCarrionQueen", art = "SylCarrionQueen", basePrefab = "EnemyDarkHaunt", health = 13f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = CarrionQueenKit, customize = FallowGround },
        };
        /// <summary>
        /// Maps a MonsterDef.id to the behaviour type Register adds beside SylveneMonster. Lookup
        /// is an exact TryGetValue on id, so a renamed id silently loses its signature. Thornbiter,
        /// Rotfly, BrambleKnight and SylGallWasp have no entry and get only the shared trait.
        /// Sprout and Shambler are never looked up, because the loop walks only Monsters.
        /// </summary>
        private static readonly Dictionary<string, Type> Signatures = new Dictionary<string, Type>
        {
            { "Sporeling", typeof(SporelingTend) }, { "SylSporeHusk", typeof(HuskShake) }, { "BloomWitch", typeof(WitchGraft) },
            { "SylStrangler", typeof(StranglerSling) }, { "SylBloatfly", typeof(BloatflyRain) }, { "SylBriarBehemoth", typeof(BehemothBush) },
            { "SylBriarChampion", typeof(ChampionLance) }, { "SylPuffball", typeof(PuffballRebound) },
            { "SylCordyceps", typeof(CordycepsInfect) }, { "RotMother", typeof(MotherFeed) },
            { "SylNightshade", typeof(NightshadeGarden) }, { "SylPollenMonarch", typeof(MonarchDust) },
            { "SylSower", typeof(SowerFurrow) }, { "SylCarrionLily", typeof(LilyPlanted) },
            { "SylBriarWyrm", typeof(WyrmSpiral) }, { "SylBlightBellows", typeof(BellowsGas) },
            { "SylCarrionQueen", typeof(QueenDrone) },
        };
        /// <summary>
        /// Passed to DeityFactory.Register. startingMonsters repeats the three starter ids from
        /// Monsters. RegisterIdol also compares name against a perk's m_name, so changing it
        /// changes which altar perks show the idol.
        /// </summary>
        public static readonly GodDef God = new GodDef
        {
            name = "Sylvene", text = "Dead drop seeds: poison pods",
            flavour = "Every corpse in the orchard\nbecomes a seed.", winText = "THE ORCHARD WITHERS",
            portraitArt = "DeitySylvene", startingMonsters = new[] { "Sporeling", "Thornbiter", "Rotfly" },
        };
        /// <summary>
        /// Base for every special clip: a one-shot clip whose frame-0 events send AnimInputOff and
        /// AnimMoveStop, so input and movement are off from the first frame. It returns the
        /// builder, not a clip, so callers can add events before calling Build themselves.
        /// </summary>
        private static ClipBuilder Special(SpriteSheet sh, string anim, string clip)
        { return new ClipBuilder(sh, anim, clip).Once().Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop"); }
        /// <summary>
        /// Builds nothing and returns null when the sheet has no animation of that name. The
        /// optional loops it makes (the Champion's idles and runs, the Lily's planted idle, the
        /// Queen's blur clips) therefore leave their target field null on sheets without them.
        /// </summary>
        private static exSpriteAnimClip Looped(SpriteSheet sh, string anim, string clip)
        { return sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Loop().Build() : null; }
        /// <summary>
        /// One-shot twin of Looped, with the same null result for a missing animation. It makes the
        /// Puffball squash, RotMother feed and Lily plant clips.
        /// </summary>
        private static exSpriteAnimClip Once(SpriteSheet sh, string anim, string clip)
        { return sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Once().Build() : null; }

        // Sporeling: a spore puff and a seed-scattering special.
        private static void SporelingKit(Player p, SpriteSheet sh)
        {
            // atts[0] is read before atts.Clear below, so basic keeps the base prefab's first
            // attack and is the first argument to each Kit.Attack call. A base prefab with no
            // attacks would throw here. Every kit opens this way.
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            // AddEffect returns an int handle that clip events refer to. RotMotherKit indexes
            // Kit.Effects(p) with such a handle, so the handle is a position in the player's
            // effect list.
            int puff = Kit.AddEffect(p, SylveneFx.SporePuff, false, false, 9.0f, 7.0f);
            var puff1 = Kit.Shot(sh, "Puff", "ModSporelingPuff", 2, snd, 0, puff).Build();
            // Seed sowing and the voice share frame 3, so the sound lands with the scatter. Input
            // and movement are already off from frame 0 through Special.
            var scatter = Special(sh, "Scatter", "ModSporelingScatter").Ev(3, "ModSowSeeds").EvO(3, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            // Clearing drops every inherited basic attack, leaving the puff as the only one. The
            // third argument is the slot SproutKit fills with basic.m_cooldown, so the puff's
            // cooldown is 1.3.
            atts.Clear(); atts.Add(Kit.Attack(basic, puff1, 1.3f, 10, 28));
            // The last SetSpecial argument rises by tier across the file: 5 to 5.5 for starters, 6
            // to 6.5 for middle forms, 7 for finals.
            Kit.SetSpecial(p, Kit.Attack(special, scatter, 0, 0, 120, 20), 5.5f);
            // With one basic attack, InOrder just repeats it. Strike.Feet takes the mark from the
            // top of the kit plus a per-monster value. That value runs from 5 on Sprout to 24 on
            // the largest finals.
            Kit.Order(p, Attacks.eAttackOrderType.InOrder); Strike.Feet(p, mark, 7f);
        }
        // Thornbiter: a thorn lash and a taproot runner.
        private static void ThornbiterKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            // Melee effects across the file pass true, true, while projectiles, clouds and patches
            // pass false, false.
            int whip = Kit.AddEffect(p, SylveneFx.ThornLash, true, true, 15, 9);
            // The taproot handle is fired only by the special shot below, never by the basic whip.
            int root = Kit.AddEffect(p, SylveneFx.TaprootRunner, false, false, 10f, 0.01f);
            var whip1 = Kit.Melee(sh, "Whip", "ModThornbiterWhip", snd, 3, whip, 20).Build();
            var briar = Kit.Shot(sh, "RootRun", "ModThornbiterRootRun", 2, snd, 0, root).Build();
            // The melee attack takes five values, while ranged attacks such as Rotfly's spit pass
            // a sixth, 30 there.
            atts.Clear(); atts.Add(Kit.Attack(basic, whip1, 1.2f, 8, 24));
            Kit.SetSpecial(p, Kit.Attack(special, briar, 0f, 30, 95, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.InOrder); Strike.Feet(p, mark, 9f);
        }
        // Rotfly: an acid glob and a dive.
        private static void RotflyKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            int spit = Kit.AddEffect(p, SylveneFx.SpitGlob, false, false, 9.0f, 10f);
            // An effect that needs a spawn point also has to spell out the two arguments before
            // it, 0 and float.NaN. Every Entity and Hazard effect below repeats them.
            int dive = Kit.AddEffect(p, SylveneFx.DivePuff, false, false, 6f, 0.01f, 0, float.NaN, DamageEffectData.eSpawnPoint.Entity);
            var spitR = Kit.Shot(sh, "Spit", "ModRotflySpit", 2, snd, 0, spit).Build();
            // Built by hand rather than through Special, so input stays on until frame 2. Frame 2
            // turns input off and drives a 240 stick move with the sound. Frame 4 stops the move
            // and fires the dive puff, and frame 5 sends ModSylRecoil with 150.
            var diveR = new ClipBuilder(sh, "Dive", "ModRotflyDive").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(2, "AnimMoveStick", 240f, 0f).EvO(2, "AnimSound", snd).Ev(4, "AnimMoveStop").Ev(4, "AnimAttack", dive)
                .EvF(5, "ModSylRecoil", 150f, 0f).Ev(-1, "AnimRun").Build();
            atts.Clear(); atts.Add(Kit.Attack(basic, spitR, 1.3f, 40, 80, 30));
            // The dive is the special, so Rotfly's only basic attack is the spit.
            Kit.SetSpecial(p, Kit.Attack(special, diveR, 0f, 10, 38, 0f), 5f);
            Kit.Order(p, Attacks.eAttackOrderType.InOrder); Strike.Feet(p, mark, 10);
        }
        // SporeHusk - stage-2 grunt: club smashes, a ground-breaker that
        // shakes the ground and sows, and a belch of three clouds.
        private static void SporeHuskKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            int club = Kit.AddEffect(p, SylveneFx.HuskClub, true, true, 15, 4f);
            int drop = Kit.AddEffect(p, SylveneFx.SporePuff, false, false, 17, 3f);
            int shake = Kit.AddEffect(p, SylveneFx.ShakeRing, false, false, 17, 0.01f, 0, float.NaN, DamageEffectData.eSpawnPoint.Entity);
            // One BelchCloud handle per value in the array gives three handles, which the belch
            // shot fires together with its 0.03 argument.
            var belch = new List<int>();
            foreach (float x in new[] { -24f, 0.01f, 24f })
                belch.Add(Kit.AddEffect(p, SylveneFx.BelchCloud, false, false, 9, 14, x));
            // Each smash variant also fires the spore drop on frame 3, the same frame as its club
            // hit.
            var smash = Kit.Melee(sh, "Smash", "ModHuskSmash", snd, 3, club, 30).Ev(3, "AnimAttack", drop).Build();
            // The second smash has a null voice, so it is silent. Across the file the "2" variants
            // drop the sound and most also run faster.
            var smashB = Kit.Melee(sh, "Smash", "ModHuskSmash2", null, 3, club, 40).Ev(3, "AnimAttack", drop).Build();
            // The groundbreaker stacks the club hit, the drop, the shake ring and ModSylShake on
            // frame 3, then sows on frame 4, all at 0.85 speed.
            var ground = Kit.Melee(sh, "Smash", "ModHuskGroundbreaker", snd, 3, club, 50).Speed(0.85f)
                .Ev(3, "AnimAttack", drop).Ev(3, "AnimAttack", shake).Ev(3, "ModSylShake")
                .Ev(4, "ModSylHuskSow").Build();
            var burst = Kit.Shot(sh, "Belch", "ModHuskBelch", 3, snd, 0.03f, belch.ToArray()).Build();
            // Two quick smashes at 0.35 and the groundbreaker at 1.6, which RandomNoBlock then
            // picks among.
            atts.Clear(); atts.Add(Kit.Attack(basic, smash, 0.35f, 10, 26));
            atts.Add(Kit.Attack(basic, smashB, 0.35f, 10, 28));
            atts.Add(Kit.Attack(basic, ground, 1.6f, 10, 30));
            Kit.SetSpecial(p, Kit.Attack(special, burst, 0f, 10, 45, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.55f); Strike.Feet(p, mark, 12);
        }
        // BloomWitch - stage-2 caster: lance volleys and its graft.
        private static void BloomWitchKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            int lance = Kit.AddEffect(p, SylveneFx.PollenLance, false, false, 9.0f, 15);
            var spread = new List<int>();
            // Three LanceBloom handles for the bouquet. The two plain volleys reuse the single
            // lance handle.
            foreach (float x in new[] { -13f, 0.01f, 13f })
                spread.Add(Kit.AddEffect(p, SylveneFx.LanceBloom, false, false, 9, 15, x));
            var volley = Kit.Shot(sh, "Lance", "ModBloomLance", 2, snd, 0, lance).Build();
            var volley2 = Kit.Shot(sh, "Lance", "ModBloomLance2", 2, null, 0, lance).Speed(1.15f).Build();
            var bouquet = Kit.Shot(sh, "Lance", "ModBloomBouquet", 2, snd, 0.04f, spread.ToArray())
                .Speed(0.85f).Build();
            // The graft event and the voice share frame 4.
            var graft = Special(sh, "Graft", "ModBloomGraft").Ev(4, "ModSylGraft").EvO(4, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            atts.Clear(); atts.Add(Kit.Attack(basic, volley, 0.4f, 50, 120, 40));
            atts.Add(Kit.Attack(basic, volley2, 0.4f, 50, 120, 40));
            atts.Add(Kit.Attack(basic, bouquet, 1.8f, 40, 110, 40));
            Kit.SetSpecial(p, Kit.Attack(special, graft, 0f, 0f, 160, 30), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.6f); Strike.Feet(p, mark, 15);
        }
        // BrambleKnight - stage-2 tank: a two-swing sweep, a driving sweep
        // that lays patches ahead, and an overgrowth special.
        private static void BrambleKnightKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            // effTag is taken before this kit adds any effect, so it is whatever the base prefab
            // held at index 0. It is passed to both swipe effects.
            var snd = Kit.Voice(p); var eff = Kit.Effects(p); var effTag = eff[0]; var mark = Strike.Mark(p);
            int swipeA = Kit.AddEffect(p, SylveneFx.ThornSwipeA, true, false, 2f, 10f, 0, float.NaN, default(DamageEffectData.eSpawnPoint), effTag);
            int swipeB = Kit.AddEffect(p, SylveneFx.ThornSwipeB, true, false, 4f, 6f, 0, float.NaN, default(DamageEffectData.eSpawnPoint), effTag);
            int patch = Kit.AddEffect(p, SylveneFx.SweepPatch, false, false, 22f, 0.01f); // under the last strike
            var bud = new List<int>();
            foreach (var o in new[] { new Vector2(-16, 6), new Vector2(-16, -8), new Vector2(17, 6), new Vector2(17, -8) })
                bud.Add(Kit.AddEffect(p, SylveneFx.OvergrowPatch, false, false, o.x, o.y, 0, float.NaN, DamageEffectData.eSpawnPoint.Entity));
            // bud1 and bud2 differ from patch only in their first value: 22, 34 and 48.
            int bud1 = Kit.AddEffect(p, SylveneFx.SweepPatch, false, false, 34f, 0.01f); // ahead per swing
            int bud2 = Kit.AddEffect(p, SylveneFx.SweepPatch, false, false, 48f, 0.01f);
            // Two hits in one clip: swipeA on frame 2 with 50, then swipeB on frame 4 with 30.
            var swipe = Kit.Melee(sh, "Sweep", "ModBrambleSweep", snd, 2, swipeA, 50f, 4, swipeB, 30f).Build();
            // The drive reuses both swipes with larger values (110 and 60), then on frame 4 fires
            // patch, bud1 and bud2 at delays 0, 0.07 and 0.14.
            var drive = Kit.Melee(sh, "Sweep", "ModBrambleDrive", snd, 2, swipeA, 110f, 4, swipeB, 60f).Speed(0.9f)
                .Ev(4, "AnimAttack", patch).Ev(4, "AnimAttack", bud1, 0.07f).Ev(4, "AnimAttack", bud2, 0.14f).Build();
            var overgrow = Special(sh, "Overgrow", "ModBrambleOvergrow").EvO(3, "AnimSound", snd);
            // The return value of Ev is ignored here, so this relies on Ev adding to the builder
            // it is called on. The four patches fire on frame 4 at delays 0, 0.05, 0.10 and 0.15.
            for (int i = 0; i < bud.Count; i++) overgrow.Ev(4, "AnimAttack", bud[i], i * 0.05f);
            // AnimRun is added only after the loop, so it follows every patch event, and Build is
            // deferred to SetSpecial below.
            overgrow.Ev(-1, "AnimRun");
            atts.Clear(); atts.Add(Kit.Attack(basic, swipe, 0.4f, 10, 26));
            atts.Add(Kit.Attack(basic, drive, 1.6f, 14, 40));
            Kit.SetSpecial(p, Kit.Attack(special, overgrow.Build(), 0f, 0, 30, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.55f); Strike.Feet(p, mark, 10);
        }
        // Strangler - stage-2 bruiser/grabber: bites, a constrict, a lasso
        // and a lash.
        private static void StranglerKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            int biteHit = Kit.AddEffect(p, SylveneFx.StranglerBite, true, true, 20f, 6f);
            // The constrict effect has the same values as the bite and differs only in the
            // SylveneFx source.
            int constrictHit = Kit.AddEffect(p, SylveneFx.Constrict, true, true, 20f, 6f);
            var bite = Kit.Melee(sh, "Bite", "ModSylStranglerBite", snd, 3, biteHit, 30f).Build();
            var bite2 = Kit.Melee(sh, "Bite", "ModSylStranglerBite2", null, 3, biteHit, 40f).Speed(1.15f).Build();
            // The constrict is the slow heavy option: 75 at 0.85 speed, with the 1.6 cooldown
            // below.
            var constrict = Kit.Melee(sh, "Bite", "ModSylStranglerConstrict", snd, 3, constrictHit, 75f).Speed(0.85f).Build();
            // The lasso catches on frame 3 and slings on frame 7; both clips
            // are handed to StranglerSling.
            var lasso = Special(sh, "Lasso", "ModSylStranglerLasso").EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(3, "ModSylCatch").EvO(7, "AnimSound", snd).Ev(7, "ModSylSling")
                .Ev(-1, "AnimInputMultiplyStop").Ev(-1, "AnimRun").Build();
            // The lash mirrors the lasso's input handling: it frees input at frame 0, sends
            // ModSylLash on frame 3, and sends AnimInputMultiplyStop before AnimRun.
            var lash = Special(sh, "Lash", "ModSylStranglerLash").EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .EvO(3, "AnimSound", snd).Ev(3, "ModSylLash")
                .Ev(-1, "AnimInputMultiplyStop").Ev(-1, "AnimRun").Build();
            atts.Clear(); atts.Add(Kit.Attack(basic, bite, 0.35f, 10, 28));
            atts.Add(Kit.Attack(basic, bite2, 0.35f, 10, 30));
            atts.Add(Kit.Attack(basic, constrict, 1.6f, 12, 42));
            // Only the lash becomes the special. The lasso is in no attack list, so it is
            // reachable only through the StranglerSling hand-off at the end of this kit.
            Kit.SetSpecial(p, Kit.Attack(special, lash, 0f, 20, 60, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.55f); Strike.Feet(p, mark, 12);
            // These are static fields, so every Strangler shares the clips from the last time this
            // kit ran.
            StranglerSling.LassoClip = lasso; StranglerSling.LashClip = lash;
        }
        // GallWasp - stage-2 sniper: a three-needle volley and a dart that
        // scatters seeds behind it.
        private static void GallWaspKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            int needle = Kit.AddEffect(p, SylveneFx.GallNeedle, false, false, 9.0f, 5);
            // drift and spread are the same NeedlePlain effect at -9 and 9, flanking the
            // GallNeedle in the middle.
            int drift = Kit.AddEffect(p, SylveneFx.NeedlePlain, false, false, 9.0f, 5, -9f);
            int spread = Kit.AddEffect(p, SylveneFx.NeedlePlain, false, false, 9.0f, 5, 9f);
            int dash = Kit.AddEffect(p, SylveneFx.WaspDash, true, true, 2f, 10f);
            // Two separate handles with identical settings. The dart fires one on frame 2 and the
            // other on frame 4.
            int burst = Kit.AddEffect(p, SylveneFx.SeedFast, false, false, -4f, 0.01f, 0, float.NaN, DamageEffectData.eSpawnPoint.Entity);
            int burst2 = Kit.AddEffect(p, SylveneFx.SeedFast, false, false, -4f, 0.01f, 0, float.NaN, DamageEffectData.eSpawnPoint.Entity);
            // The volley fires its handles in the order drift, needle, spread, with the 0.07
            // argument.
            var three = Kit.Shot(sh, "Needle", "ModWaspNeedle", 2, snd, 0.07f, drift, needle, spread).Build();
            // Frame 1 ends the input multiply and turns input off. Frame 2 starts a 220 stick move
            // and fires the dash hit, the first seed burst and the sound together. Frame 4 fires
            // the second burst, and frame 5 stops the move.
            var dart = new ClipBuilder(sh, "Dart", "ModWaspDart").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .EvF(2, "AnimMoveStick", 220f, 0f).Ev(2, "AnimAttack", dash).Ev(2, "AnimAttack", burst).EvO(2, "AnimSound", snd)
                .Ev(4, "AnimAttack", burst2).Ev(5, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            atts.Clear(); atts.Add(Kit.Attack(basic, three, 1.4f, 40, 90, 35));
            Kit.SetSpecial(p, Kit.Attack(special, dart, 0f, 12, 45, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.InOrder); Strike.Feet(p, mark, 6);
        }
        // Bloatfly - stage-2 marauder: a triple retch, a heavy lob, and a
        // rising rain special.
        private static void BloatflyKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            var drops = new List<int>();
            // Three BileDrop handles, reused by both retch clips below.
            foreach (float x in new[] { -16f, 0.01f, 16f })
                drops.Add(Kit.AddEffect(p, SylveneFx.BileDrop, false, false, 10, 14, x));
            int retch = Kit.AddEffect(p, SylveneFx.BileLob, false, false, 10, 14, 0);
            var threeR = Kit.Shot(sh, "Retch", "ModSylBloatRetch", 2, snd, 0, drops.ToArray()).Build();
            var retch2 = Kit.Shot(sh, "Retch", "ModSylBloatRetch2", 2, null, 0, drops.ToArray()).Speed(1.15f).Build();
            // The heave fires the single BileLob on frame 3 at 0.8 speed.
            var lob = Kit.Shot(sh, "Retch", "ModSylBloatHeave", 3, snd, 0, retch).Speed(0.8f).Build();
            // Special turns input off at frame 0, and AnimInputOn gives it back at frame 2 at a
            // 0.5 multiplier. Meanwhile ModSylRainRise fires on frame 0.
            var rainB = Special(sh, "Rain", "ModSylBloatRain")
                .Ev(0, "ModSylRainRise").EvO(2, "AnimSound", snd).Ev(2, "AnimInputOn").EvF(2, "AnimInputMultiply", 0.5f, 0f);
            // Inclusive bounds: frames 2, 3, 4, 5, 6 and 7, so six ModSylRain events.
            for (int f = 2; f <= 7; f++) rainB.Ev(f, "ModSylRain");
            // Frame 8 stops the multiplier and turns input off again, ending the window opened at
            // frame 2.
            rainB.Ev(8, "AnimInputMultiplyStop").Ev(8, "AnimInputOff").Ev(-1, "AnimRun");
            atts.Clear(); atts.Add(Kit.Attack(basic, threeR, 0.45f, 18, 55, 15));
            atts.Add(Kit.Attack(basic, retch2, 0.45f, 18, 55, 15));
            atts.Add(Kit.Attack(basic, lob, 1.8f, 30, 75, 20));
            Kit.SetSpecial(p, Kit.Attack(special, rainB.Build(), 0f, 0f, 50, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.6f); Strike.Feet(p, mark, 14);
        }

        // Stage 4 ---------------------------------------------------------
        // BriarBehemoth (ex BrambleKnight): hooks, a bush whip, and a ram
        // charge that ends in a slam.
        private static void BriarBehemothKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            int gore = Kit.AddEffect(p, SylveneFx.BehemothGore, true, false, 10, 12);       // upper hook
            int ram = Kit.AddEffect(p, SylveneFx.BehemothRam, true, true, 12, 9f); // ram at the end
            var hook = Kit.Melee(sh, "Hook", "ModBehemothHook", snd, 2, gore, 40).Build();
            var hook2 = Kit.Melee(sh, "Hook", "ModBehemothHook2", null, 2, gore, 50).Speed(1.1f).Build();
            // The bush whip reuses the gore hit on frame 2 with 60 and adds ModSylBushWhip on
            // frame 4.
            var swing = Kit.Melee(sh, "Hook", "ModBehemothBushWhip", snd, 2, gore, 60).Ev(4, "ModSylBushWhip").Build();
            // Input is free until frame 2. Frame 3 starts a 240 move with the ram hit and sound,
            // and frame 8 stops it and sends ModSylBushSlam.
            var charge = new ClipBuilder(sh, "Charge", "ModBehemothCharge").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop")
                .Ev(2, "AnimInputOff").EvF(3, "AnimMoveStick", 240f, 0f).Ev(3, "AnimAttack", ram).EvO(3, "AnimSound", snd)
                .Ev(8, "AnimMoveStop").Ev(8, "ModSylBushSlam").Ev(-1, "AnimRun").Build();
            atts.Clear(); atts.Add(Kit.Attack(basic, hook, 0.4f, 12, 32));
            atts.Add(Kit.Attack(basic, hook2, 0.4f, 12, 34));
            atts.Add(Kit.Attack(basic, swing, 1.9f, 12, 36));
            Kit.SetSpecial(p, Kit.Attack(special, charge, 0f, 25, 75, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.55f); Strike.Feet(p, mark, 12f);
        }
        // BriarChampion (ex BrambleKnight): four lance lengths, each with its
        // thrust, lunge, idle and run.
        private static void BriarChampionKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            var thrusts = new List<AttackData>();
            AttackData spec = null;
            // One pass per lance length, indices 0 to 3. ChampionLance.Lunge, Idle and Run must
            // each hold at least four slots.
            for (int i = 0; i < 4; i++)
            {
                // Index 0 uses the base animation names, and 1 to 3 append the digit, e.g.
                // "Thrust", "Thrust1", "Thrust2", "Thrust3".
                var suffix = i == 0 ? "" : i.ToString();
                float len = ChampionLance.LanceLength(i);
                // Both hit values grow with the lance length. With a length of 8, pierce gets 12 +
                // 4 = 16 and the lunge hit 14 + 7 = 21.
                int pierce = Kit.AddEffect(p, SylveneFx.Lance[i], true, true, 12.0f + len * 0.5f, 15);
                int lungeHit = Kit.AddEffect(p, SylveneFx.Lunge[i], true, true, 14.0f + (len + 6) * 0.5f, 14);
                var thrust = Kit.Melee(sh, "Thrust" + suffix, "ModSylChampThrust" + suffix, snd, 2, pierce, 25).Build();
                var lunge = Special(sh, "Lunge" + suffix, "ModSylChampLunge" + suffix)
                    .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(3, "AnimInputMultiplyStop")
                    .EvF(4, "AnimMoveStick", 200f, 0f).Ev(4, "AnimAttack", lungeHit).EvO(4, "AnimSound", snd)
                    .Ev(5, "AnimMoveStop").Ev(-1, "AnimRun").Build();
                // The thrust's last value is 14 + len, 22 for a length of 8. All four thrusts
                // become basic attacks, played InOrder below.
                thrusts.Add(Kit.Attack(basic, thrust, 1.5f, 10, 14 + len));
                // Only the first length's lunge becomes the attack special, with 34 + len as its
                // value. The other lunges are reachable only through ChampionLance.Lunge.
                if (i == 0) spec = Kit.Attack(special, lunge, 0f, 20, 34 + len, 0f);
                ChampionLance.Lunge[i] = lunge;
                // Slot 0 is always null here. Slots 1 to 3 are null too when the sheet lacks that
                // Idle or Run animation.
                ChampionLance.Idle[i] = i == 0 ? null : Looped(sh, "Idle" + suffix, "ModSylChampIdle" + suffix);
                ChampionLance.Run[i] = i == 0 ? null : Looped(sh, "Run" + suffix, "ModSylChampRun" + suffix);
            }
            atts.Clear(); atts.AddRange(thrusts);
            // spec is set on the first pass and never cleared, so it is not null here.
            Kit.SetSpecial(p, spec, 7f);
            Kit.Order(p, Attacks.eAttackOrderType.InOrder); Strike.Feet(p, mark, 15);
        }
        // Puffball (ex Spore Husk): slams and a rebounding roll.
        private static void PuffballKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            // slam and aftershock are the same PuffRing at the Entity point, differing only in
            // their first value, 16 against 48.
            int slam = Kit.AddEffect(p, SylveneFx.PuffRing, false, false, 16, 0.01f, 0, float.NaN, DamageEffectData.eSpawnPoint.Entity);
            int land = Kit.AddEffect(p, SylveneFx.PuffLand, false, false, 0.01f, 0.01f, 0, float.NaN, DamageEffectData.eSpawnPoint.Entity);  // landing puff
            int roll = Kit.AddEffect(p, SylveneFx.PuffRoll, true, true, 0.01f, 0.01f, 0, float.NaN, DamageEffectData.eSpawnPoint.Entity);  // rolling wall-hit
            int aftershock = Kit.AddEffect(p, SylveneFx.PuffRing, false, false, 48, 0.01f, 0, float.NaN, DamageEffectData.eSpawnPoint.Entity);
            var slam1 = Kit.Melee(sh, "Slam", "ModSylPuffSlam", snd, 2, slam, 15).Build();
            var slam2 = Kit.Melee(sh, "Slam", "ModSylPuffSlam2", null, 2, slam, 25).Speed(1.1f).Build();
            // The aftershock clip fires its ring on frame 2, 0.18 after the slam hit on the same
            // frame.
            var slam3 = Kit.Melee(sh, "Slam", "ModSylPuffAftershock", snd, 2, slam, 30)
                .Speed(0.85f).Ev(2, "AnimAttack", aftershock, 0.18f).Build();
            // Frame 2 starts invincibility, a 230 stick move and the rolling hit. Frame 6 stops
            // the move, ends invincibility and fires the landing puff, so the Puffball cannot be
            // hit for the whole roll.
            var bounce = new ClipBuilder(sh, "Bounce", "ModSylPuffBounce").Once().EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(0, "AnimMoveStop").Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimStartInvincibility")
                .EvF(2, "AnimMoveStick", 230f, 0f).EvO(2, "AnimSound", snd).Ev(2, "AnimAttack", roll).Ev(6, "AnimMoveStop")
                .Ev(6, "AnimStopInvincibility").Ev(6, "AnimAttack", land).Ev(-1, "AnimRun").Build();
            atts.Clear(); atts.Add(Kit.Attack(basic, slam1, 0.45f, 8, 40));
            atts.Add(Kit.Attack(basic, slam2, 0.45f, 8, 40));
            atts.Add(Kit.Attack(basic, slam3, 1.9f, 8, 70));
            Kit.SetSpecial(p, Kit.Attack(special, bounce, 0f, 20, 55, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.6f); Strike.Feet(p, mark, 12f);
            // May be null if the sheet has no WallSquash animation.
            PuffballRebound.SquashClip = Once(sh, "WallSquash", "ModSylPuffSquash");
        }
        // Cordyceps (ex Spore Husk).
        private static void CordycepsKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            int bolt = Kit.AddEffect(p, SylveneFx.Spine, false, false, 11, 22);
            // Three SporeSpine handles at -16, 0 and 16, all fired together on frame 4 of the
            // infect clip.
            int burst = Kit.AddEffect(p, SylveneFx.SporeSpine, false, false, -2, 30, -16);
            int burst2 = Kit.AddEffect(p, SylveneFx.SporeSpine, false, false, -2, 30, 0);
            int burst3 = Kit.AddEffect(p, SylveneFx.SporeSpine, false, false, -2, 30, 16f);
            // The volley's side spines flank the plain bolt at -10 and 10.
            int spray = Kit.AddEffect(p, SylveneFx.Spine, false, false, 11.0f, 22, -10);
            int spray2 = Kit.AddEffect(p, SylveneFx.Spine, false, false, 11.0f, 22, 10);
            var flick = Kit.Shot(sh, "Flick", "ModSylCordFlick", 2, snd, 0, bolt).Build();
            var flick2 = Kit.Shot(sh, "Flick", "ModSylCordFlick2", 2, null, 0, bolt).Speed(1.15f).Build();
            var volley = Kit.Shot(sh, "Flick", "ModSylCordVolley", 2, snd, 0.08f, spray, bolt, spray2).Speed(0.85f).Build();
            // Frame 0 stops movement but leaves input on until frame 3. Frame 4 fires all three
            // spine bursts, ModSylInfect and the sound at once.
            var infect = new ClipBuilder(sh, "Infect", "ModSylCordInfect").Once().Ev(0, "AnimMoveStop")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(3, "AnimInputMultiplyStop")
                .Ev(3, "AnimInputOff").Ev(4, "AnimAttack", burst).Ev(4, "AnimAttack", burst2)
                .Ev(4, "AnimAttack", burst3).Ev(4, "ModSylInfect").EvO(4, "AnimSound", snd)
                .Ev(-1, "AnimRun").Build();
            atts.Clear(); atts.Add(Kit.Attack(basic, flick, 0.4f, 45, 120, 40));
            atts.Add(Kit.Attack(basic, flick2, 0.4f, 45, 120, 40));
            atts.Add(Kit.Attack(basic, volley, 1.9f, 40, 110, 40));
            Kit.SetSpecial(p, Kit.Attack(special, infect, 0f, 30, 110, 20), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.6f); Strike.Feet(p, mark, 22);
        }
        // RotMother (ex Bloom Witch): an eruption and its overgrowth endgame.
        private static void RotMotherKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            // erupt and crown both spawn at the Hazard point and differ only in their second
            // value, -2 against 2.0.
            int erupt = Kit.AddEffect(p, SylveneFx.RootEruption, false, false, 0, -2, 0, float.NaN, DamageEffectData.eSpawnPoint.Hazard);
            int crown = Kit.AddEffect(p, SylveneFx.RootEruption, false, false, 0, 2.0f, 0, float.NaN, DamageEffectData.eSpawnPoint.Hazard);
            // The handle indexes Kit.Effects(p) directly, so this overrides the crown entry just
            // added and leaves erupt's offset untouched.
            Kit.Effects(p)[crown].m_offsetX = new MinMaxRange(-8, 8); // jittered sideways
            var sprouts = new List<int>();
            // Each position adds two handles, a SproutRise and then a SproutSpawner, so sprouts
            // ends with six entries in rise, spawner pairs. SylveneFx.SproutSpawner is assigned in
            // Register after the Sprout build, which runs before the roster builds.
            foreach (var o in new[] { new Vector2(-20, 6), new Vector2(20, 6), new Vector2(0.01f, -16) })
            {
                sprouts.Add(Kit.AddEffect(p, SylveneFx.SproutRise, false, false, o.x, o.y, 0, float.NaN, DamageEffectData.eSpawnPoint.Hazard));
                sprouts.Add(Kit.AddEffect(p, SylveneFx.SproutSpawner, false, false, o.x, o.y, 0, float.NaN, DamageEffectData.eSpawnPoint.Hazard));
            }
            var erupt1 = new ClipBuilder(sh, "Erupt", "ModRotMotherErupt").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(2, "AnimAttack", erupt).EvO(2, "AnimSound", snd).Ev(4, "AnimAttack", crown).Ev(-1, "AnimRun").Build();
            // Handle order in the list does not matter, since every event uses the returned
            // handle, not a position.
            int root = Kit.AddEffect(p, SylveneFx.TaprootRunner, false, false, 10f, 0.01f);
            // The faster copy of the eruption has no sound event.
            var erupt2 = new ClipBuilder(sh, "Erupt", "ModRotMotherErupt2").Once().Speed(1.15f).Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(2, "AnimAttack", erupt).Ev(4, "AnimAttack", crown).Ev(-1, "AnimRun").Build();
            // The root run fires the taproot on frame 2, then erupt and crown on frame 4 at delays
            // 0.25 and 0.45.
            var roots = new ClipBuilder(sh, "Erupt", "ModRotMotherRootRun").Once().Ev(0, "AnimMoveStop")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(2, "AnimAttack", root).EvO(2, "AnimSound", snd).Ev(4, "AnimAttack", erupt, 0.25f).Ev(4, "AnimAttack", crown, 0.45f)
                .Ev(-1, "AnimRun").Build();
            var overgrow = Special(sh, "Sprouting", "ModRotMotherSprouting").EvO(4, "AnimSound", snd);
            // Integer division pairs each rise with its spawner. i = 0 and 1 give 0, i = 2 and 3
            // give 0.06, and i = 4 and 5 give 0.12.
            for (int i = 0; i < sprouts.Count; i++) overgrow.Ev(4, "AnimAttack", sprouts[i], (i / 2) * 0.06f);
            overgrow.Ev(-1, "AnimRun");
            atts.Clear(); atts.Add(Kit.Attack(basic, erupt1, 0.5f, 40, 150, 30));
            atts.Add(Kit.Attack(basic, erupt2, 0.5f, 40, 150, 30));
            atts.Add(Kit.Attack(basic, roots, 2.4f, 30, 100, 30));
            Kit.SetSpecial(p, Kit.Attack(special, overgrow.Build(), 0f, 0f, 160, 30), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.65f); Strike.Feet(p, mark, 16);
            // May be null if the sheet has no Feed animation.
            MotherFeed.FeedClip = Once(sh, "Feed", "ModRotMotherFeed");
        }
        // Nightshade (ex Bloom Witch).
        private static void NightshadeKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            // Only this centre berry's handle is kept, and both tosses fire it on frame 3.
            int berry = Kit.AddEffect(p, SylveneFx.Berry, false, false, 11, 25f, 0);
            Kit.AddEffect(p, SylveneFx.Berry, false, false, 11, 25f, -16);
            Kit.AddEffect(p, SylveneFx.Berry, false, false, 11, 25f, 16);
            var toss = Kit.Shot(sh, "Toss", "ModSylShadeToss", 3, snd, 0, berry).Build();
            var toss2 = Kit.Shot(sh, "Toss", "ModSylShadeToss2", 3, null, 0, berry).Speed(1.15f).Build();
            // Nightfall: an oversized berry finisher that bursts into a rot cloud.
            int fall = Kit.AddEffect(p, FxKit.Finisher(SylveneFx.Berry, "ModSylBerryNightfall", 1.6f,
                1.2f, null, 1f, SylveneFx.RotCloud, 0.8f, null, 18f), false, false, 11, 25);
            var fall1 = Kit.Shot(sh, "Toss", "ModSylShadeNightfall", 3, snd, 0, fall).Speed(0.85f).Build();
            // The garden event and the sound share frame 4, and ModSylPlantTwo follows on frame 5.
            var nightshade = Special(sh, "Garden", "ModSylShadeGarden").Ev(4, "ModSylShade").EvO(4, "AnimSound", snd)
                .Ev(5, "ModSylPlantTwo").Ev(-1, "AnimRun").Build();
            atts.Clear(); atts.Add(Kit.Attack(basic, toss, 0.45f, 45, 110, 40));
            atts.Add(Kit.Attack(basic, toss2, 0.45f, 45, 110, 40));
            atts.Add(Kit.Attack(basic, fall1, 2.0f, 40, 100, 40));
            Kit.SetSpecial(p, Kit.Attack(special, nightshade, 0, 0, 120, 30), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.6f); Strike.Feet(p, mark, 24);
        }
        // PollenMonarch (ex Gall Wasp).
        private static void PollenMonarchKit(Player p, SpriteSheet sh)
        {
            // Wing-flap foley where available, else the monster's voice.
            var wings = Kit.SoundGO("SoundEyelessWingFlapHard");
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            // The cast to UnityEngine.Object makes the null test use Unity's equality. When the
            // wing sound is not found, snd falls back to the voice.
            var snd = (UnityEngine.Object)wings != null ? wings : Kit.Voice(p); var mark = Strike.Mark(p);
            var dust = new List<int>();
            foreach (float x in new[] { -14f, 0.01f, 14f })
                dust.Add(Kit.AddEffect(p, SylveneFx.PollenDart, false, false, 12, 24, x));
            // clap and gust are separate PollenCloud handles with equal settings. The storm
            // special fires clap, and the gust clip fires gust.
            int clap = Kit.AddEffect(p, SylveneFx.PollenCloud, false, false, 30, 0.01f);
            var storm = new List<int>();
            foreach (float x in new[] { -28f, -14f, 0.01f, 14f, 28f })
                storm.Add(Kit.AddEffect(p, SylveneFx.PollenDart, false, false, 12, 24, x));
            int gust = Kit.AddEffect(p, SylveneFx.PollenCloud, false, false, 30, 0.01f);
            var clap1 = Kit.Shot(sh, "Clap", "ModMonarchClap", 2, snd, 0, dust.ToArray()).Build();
            // The second clap fires five darts from storm, while the first clap and the gust fire
            // the three from dust.
            var clap2 = Kit.Shot(sh, "Clap", "ModMonarchClap2", 2, snd, 0, storm.ToArray()).Build();
            var gust1 = Kit.Shot(sh, "Clap", "ModMonarchGust", 2, snd, 0, dust.ToArray())
                .Speed(0.85f).Ev(3, "AnimAttack", gust).Build();
            var storm1 = Special(sh, "Storm", "ModMonarchStorm").EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimAttack", clap).EvO(3, "AnimSound", snd)
                .Ev(4, "ModSylStormSeeds").Ev(-1, "AnimRun").Build();
            atts.Clear();
            var first = Kit.Attack(basic, clap1, 0.45f, 45, 110, 40);
            var second = Kit.Attack(basic, clap2, 0.45f, 40, 100, 40);
            var third = Kit.Attack(basic, gust1, 2.2f, 20, 70, 30);
            // specialAtk is the special: it is passed to SetSpecial, not added to atts.
            var specialAtk = Kit.Attack(special, storm1, 0, 0, 52, 0f);
            // cue is null whenever wings is, so the four assignments below then store null into
            // m_sound.
            var cue = (UnityEngine.Object)wings != null ? wings.GetComponent<AudioCue>() : null;
            first.m_sound = cue; second.m_sound = cue;
            third.m_sound = cue; specialAtk.m_sound = cue;
            atts.Add(first); atts.Add(second); atts.Add(third);
            Kit.SetSpecial(p, specialAtk, 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.65f); Strike.Feet(p, mark, 24);
        }
        // Sower (ex Gall Wasp).
        private static void SowerKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            int seed = Kit.AddEffect(p, SylveneFx.SeedShot, false, false, 14.0f, 14);
            var shot = Kit.Shot(sh, "Shot", "ModSylSowerShot", 2, snd, 0, seed).Build();
            var shot2 = Kit.Shot(sh, "Shot", "ModSylSowerShot2", 2, null, 0, seed).Speed(1.15f).Build();
            // The harvest clip adds ModSylHarvest on frame 3 to the same seed shot, at 0.85 speed.
            var harvest = Kit.Shot(sh, "Shot", "ModSylSowerHarvest", 2, snd, 0, seed)
                .Speed(0.85f).Ev(3, "ModSylHarvest").Build();
            // The strafe stops movement on frame 0, sets a 0.4 input multiplier and sends
            // ModSylStrafe. The multiplier is stopped by the closing AnimInputMultiplyStop.
            var strafe = new ClipBuilder(sh, "Strafe", "ModSylSowerStrafe").Once().Ev(0, "AnimMoveStop")
                .EvF(0, "AnimInputMultiply", 0.4f, 0f).Ev(0, "ModSylStrafe")
                .EvO(1, "AnimSound", snd).Ev(-1, "AnimInputMultiplyStop").Ev(-1, "AnimRun").Build();
            atts.Clear(); atts.Add(Kit.Attack(basic, shot, 0.4f, 40, 100, 35)); atts.Add(Kit.Attack(basic, shot2, 0.4f, 40, 100, 35));
            atts.Add(Kit.Attack(basic, harvest, 1.9f, 40, 100, 35));
            Kit.SetSpecial(p, Kit.Attack(special, strafe, 0, 30, 90, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.6f); Strike.Feet(p, mark, 14);
        }
        // CarrionLily (ex Strangler).
        private static void CarrionLilyKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, SylveneFx.LilyBite, true, true, 20.0f, 11f);
            // biteFar differs from bite in its first two values, 34 against 20 and 10 against 11.
            int biteFar = Kit.AddEffect(p, SylveneFx.LilyBite, true, true, 34.0f, 10, 0f);
            var cloud = new List<int>();
            // Five RotCloud handles for the bloom special, from -60 to 60 in steps of 30.
            foreach (float x in new[] { -60f, -30f, 0.01f, 30f, 60f })
                cloud.Add(Kit.AddEffect(p, SylveneFx.RotCloud, false, false, 12, 24, x));
            int puff = Kit.AddEffect(p, SylveneFx.RotCloud, false, false, 22, 12, 0);
            var kiss = new List<int>();
            // Two clouds at -22 and 22 that only the rot kiss fires, each 0.05 after its frame-3
            // bite.
            foreach (float x in new[] { -22f, 22f })
                kiss.Add(Kit.AddEffect(p, SylveneFx.RotCloud, false, false, 34.0f, 12, x));
            // Each lunge also fires the central puff on frame 3 beside its bite.
            var lunge = Kit.Melee(sh, "Lunge", "ModLilyLunge", snd, 3, bite, 0f).Ev(3, "AnimAttack", puff).Build();
            var lungeFar = Kit.Melee(sh, "LungeFar", "ModLilyLungeFar", snd, 3, biteFar, 0f).Ev(3, "AnimAttack", puff).Build();
            var kissB = Kit.Melee(sh, "LungeFar", "ModLilyRotKiss", snd, 3, biteFar, 0f).Speed(0.85f)
                .Ev(3, "AnimAttack", puff).Ev(3, "AnimAttack", kiss[0], 0.05f).Ev(3, "AnimAttack", kiss[1], 0.05f).Build();
            // The bloom fires all five clouds on frame 4 with the 0.02 argument, and the extra
            // frame-0 event stops movement.
            var bloom = Kit.Shot(sh, "Bloom", "ModLilyBloom", 4, snd, 0.02f, cloud.ToArray()).Ev(0, "AnimMoveStop").Build();
            atts.Clear(); atts.Add(Kit.Attack(basic, lunge, 0.45f, 12, 30));
            atts.Add(Kit.Attack(basic, lungeFar, 0.45f, 12, 46));
            atts.Add(Kit.Attack(basic, kissB, 2f, 12, 50));
            Kit.SetSpecial(p, Kit.Attack(special, bloom, 0, 0, 50, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.6f); Strike.Feet(p, mark, 24);
            // Either field may be null when the sheet lacks the animation.
            LilyPlanted.PlantedIdle = Looped(sh, "IdlePlanted", "ModLilyIdlePlanted");
            LilyPlanted.PlantClip = Once(sh, "Plant", "ModLilyPlant");
        }
        // BriarWyrm (ex Strangler).
        private static void BriarWyrmKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            int front = Kit.AddEffect(p, SylveneFx.WyrmFront, true, true, 19f, 6);
            // The back hit takes a negative first value, -21.0, against the front's 19.
            int back = Kit.AddEffect(p, SylveneFx.WyrmBack, true, true, -21.0f, 6, 0);
            var flail = new List<int>();
            foreach (float s in new[] { -25f, 0f, 25f })
                flail.Add(Kit.AddEffect(p, SylveneFx.Thorn, false, false, -21.0f, 8, 180 + s));
            // Two hits per mace clip: front on frame 3, back on frame 6.
            var mace = Kit.Melee(sh, "Mace", "ModSylWyrmMace", snd, 3, front, 10f, 6, back, 0f).Build();
            var mace2 = Kit.Melee(sh, "Mace", "ModSylWyrmMace2", null, 3, front, 20f, 6, back, 0f).Speed(1.1f).Build();
            // The flail adds all three thorns on frame 6, the same frame as the back hit.
            var mace3 = Kit.Melee(sh, "Mace", "ModSylWyrmFlail", snd, 3, front, 20f, 6, back, 0f).Speed(0.9f)
                .Ev(6, "AnimAttack", flail[0]).Ev(6, "AnimAttack", flail[1]).Ev(6, "AnimAttack", flail[2]).Build();
            var spin = Special(sh, "Spiral", "ModSylWyrmSpiral").Ev(2, "ModSylSpiral").EvO(2, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            atts.Clear(); atts.Add(Kit.Attack(basic, mace, 0.45f, 8, 30));
            atts.Add(Kit.Attack(basic, mace2, 0.45f, 8, 30));
            atts.Add(Kit.Attack(basic, mace3, 2.0f, 8, 30));
            Kit.SetSpecial(p, Kit.Attack(special, spin, 0, 0, 80, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.6f); Strike.Feet(p, mark, 10f);
        }
        // BlightBellows (ex Bloatfly).
        private static void BlightBellowsKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            // The lob clips fire no effect handle. Their frame-2 ModSylLob or ModSylLobPair event
            // does the work, so this kit adds no effects.
            var rot = new ClipBuilder(sh, "Lob", "ModSylBellowsLob").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(2, "ModSylLob").EvO(2, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            // The fast lob repeats the first without a sound event.
            var rot2 = new ClipBuilder(sh, "Lob", "ModSylBellowsLob2").Once().Speed(1.1f)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(2, "ModSylLob").Ev(-1, "AnimRun").Build();
            var pair = new ClipBuilder(sh, "Lob", "ModSylBellowsLobPair").Once().Speed(0.85f)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(2, "ModSylLobPair").EvO(2, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            var pulses = new ClipBuilder(sh, "Pump", "ModSylBellowsPump").Once().Ev(0, "AnimMoveStop")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f);
            // Three ModSylLane events at frames 0, 3 and 6, and the sound joins the first.
            foreach (int f in new[] { 0, 3, 6 }) pulses.Ev(f, "ModSylLane"); // three lane waves
            pulses.EvO(0, "AnimSound", snd).Ev(-1, "AnimInputMultiplyStop").Ev(-1, "AnimRun");
            atts.Clear(); atts.Add(Kit.Attack(basic, rot, 0.5f, 40, 90, 35));
            atts.Add(Kit.Attack(basic, rot2, 0.5f, 40, 90, 35));
            atts.Add(Kit.Attack(basic, pair, 2.2f, 40, 90, 35));
            Kit.SetSpecial(p, Kit.Attack(special, pulses.Build(), 0f, 0f, 65, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.65f); Strike.Feet(p, mark, 18);
        }
        // CarrionQueen (ex Bloatfly).
        private static void CarrionQueenKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var special = Kit.Special(p);
            var snd = Kit.Voice(p); var mark = Strike.Mark(p);
            int stab = Kit.AddEffect(p, SylveneFx.QueenStab, true, true, 15, 24f);
            int dive = Kit.AddEffect(p, SylveneFx.QueenDive, true, true, 14, 14f);
            int siphon = Kit.AddEffect(p, SylveneFx.QueenSiphon, true, true, 15, 24f);
            var stab1 = Kit.Melee(sh, "Stab", "ModSylQueenStab", snd, 2, stab, 20).Build();
            var stab2 = Kit.Melee(sh, "Stab", "ModSylQueenStab2", null, 2, stab, 30).Speed(1.15f).Build();
            var siphonStab = Kit.Melee(sh, "Stab", "ModSylQueenSiphonStab", snd, 2, siphon, 70).Speed(0.85f).Build();
            // Special turns input off at frame 0, and AnimInputOn gives it back at frame 1 for the
            // dive. A 260 move with the dive hit runs from frame 2 to 6, and input goes off again
            // at frame 6.
            var vampire = Special(sh, "Dive", "ModSylQueenDive").Ev(1, "AnimInputOn")
                .EvF(2, "AnimMoveStick", 260f, 0f).Ev(2, "AnimAttack", dive).EvO(2, "AnimSound", snd).Ev(6, "AnimMoveStop")
                .Ev(6, "AnimInputOff").Ev(-1, "AnimRun").Build();
            atts.Clear(); atts.Add(Kit.Attack(basic, stab1, 0.35f, 10, 28));
            atts.Add(Kit.Attack(basic, stab2, 0.35f, 10, 30));
            // The siphon stab is the heavy option, with 70 at 0.85 speed and the 1.8 cooldown.
            atts.Add(Kit.Attack(basic, siphonStab, 1.8f, 12, 44));
            Kit.SetSpecial(p, Kit.Attack(special, vampire, 0f, 20, 75, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomNoBlock, 0.55f); Strike.Feet(p, mark, 20);
            // Static fields again. Either may be null on a sheet without the blur animations.
            QueenDrone.BlurIdle = Looped(sh, "IdleBlur", "ModSylQueenIdleBlur");
            QueenDrone.BlurRun = Looped(sh, "RunBlur", "ModSylQueenRunBlur");
        }
        // Summon Sprout: a weak fodder minion with a single puff.
        private static void SproutKit(Player p, SpriteSheet sh)
        {
            // Unlike the roster kits, there is no special and no voice, and the puff clip gets a
            // null sound.
            var atts = Kit.Attacks(p); var basic = atts[0]; var mark = Strike.Mark(p);
            int puff = Kit.AddEffect(p, SylveneFx.SproutPuff, false, false, 7.0f, 5);
            var puff1 = Kit.Shot(sh, "Puff", "ModSproutPuff", 2, null, 0, puff).Build();
            // basic.m_cooldown keeps the base prefab's cooldown, and the last value is 0 where the
            // roster's ranged attacks use 15 to 40.
            atts.Clear(); atts.Add(Kit.Attack(basic, puff1, basic.m_cooldown, 8, 22, 0));
            Strike.Feet(p, mark, 5);
            // A bot: drift toward the hero instead of standing and puffing (slow: Sprout is fodder).
            MinionAI.Tune(p, 120f, 16f, 24f, 1.2f, 2f, 1.5f);
        }
        // Summon Shambler: medium bruiser with no special attack.
        private static void ShamblerKit(Player p, SpriteSheet sh)
        {
            var atts = Kit.Attacks(p); var basic = atts[0]; var mark = Strike.Mark(p);
            int puff = Kit.AddEffect(p, SylveneFx.SporePuff, false, false, 6.0f, 8);
            var puff1 = Kit.Shot(sh, "Puff", "ModSylShamblerPuff", 2, null, 0, puff).Build();
            // The cooldown here is a fixed 1.
            atts.Clear(); atts.Add(Kit.Attack(basic, puff1, 1, 8, 26, 0));
            // This kit never calls Kit.Special or SetSpecial.
            R.Set(p, "m_hasSpecialAttack", false);
            Strike.Feet(p, mark, 8);
            // A bot: a heavier gait; guard the player at arm's reach rather than standing and puffing.
            MinionAI.Tune(p, 140f, 14f, 24f, 0.9f, 1.4f, 1.3f);
        }
        // A corpse takes root: a seed drops on death.
        private static void FallowGround(GameObject go, Player p)
        {
            // The seed is the only spawn added. Shared by every roster entry, so changing it
            // changes every roster monster's death.
            Kit.AddDeathSpawn(p, SylveneFx.Seed, 0f);
            // Called after AddDeathSpawn in both death hooks.
            Strike.DeathAtFeet(p);
        }
        // Shamblers burst on death.
        private static void ShamblerBursts(GameObject go, Player p)
        {
            // Same shape as FallowGround but with ShamblerBurst, the effect Register also sets as
            // the Shambler's expireFx.
            Kit.AddDeathSpawn(p, SylveneFx.ShamblerBurst, 0f);
            Strike.DeathAtFeet(p);
        }

        /// <summary>
        /// Must run once. A second call would repeat every registration and wrap PortraitFor again.
        /// </summary>
        public static void Register()
        {
            // Runs first because the kits and death hooks read SylveneFx fields, and the builds
            // below may invoke them.
            SylveneFx.Build();
            // Every monster gets the shared trait plus its signature behaviour, if any.
            foreach (var d in Monsters)
            {
                // A fresh MonsterTraits per monster, so the signature added below goes only to
                // that id.
                var t = new MonsterTraits().Add<SylveneMonster>();
                Type signature;
                if (Signatures.TryGetValue(d.id, out signature)) t.behaviours.Add(signature);
                // Traits are registered before the builds at the end of this method, keyed by
                // PrefabName.
                MonsterTraits.Register(d.PrefabName, t);
            }
            // The Sprout is built before the roster because RotMotherKit passes
            // SylveneFx.SproutSpawner to AddEffect. A null build leaves that field as it was.
            var sprout = MonsterFactory.Build(Sprout);
            if (sprout != null)
                SylveneFx.SproutSpawner = FxKit.MinionSpawner("ModSproutSpawner", sprout.gameObject,
                    "FxSylSproutBurst", "Play", 0.5f);
            // The Shambler's traits are registered before its build, as the roster's are, and
            // carry a 4.0 lifetime ending in ShamblerBurst.
            MonsterTraits.Register(Shambler.PrefabName, new MonsterTraits { lifetime = 4.0f, expireFx = SylveneFx.ShamblerBurst });
            var shambler = MonsterFactory.Build(Shambler);
            if (shambler != null)
                SylveneFx.ShamblerSpawner = FxKit.MinionSpawner("ModSylShamblerSpawner", shambler.gameObject,
                    "FxSylSproutBurst", "Play", 0.5f);
            // The build results are discarded here, unlike for the minions.
            foreach (var d in Monsters) MonsterFactory.Build(d);
            // Run after every build so each evolveTo id can be found.
            MonsterFactory.LinkEvolutions(Monsters);
            // s_deity is set before RegisterIdol. The portrait check also matches by name, so it
            // still works if this returns null.
            s_deity = DeityFactory.Register(God);
            RegisterIdol();
            Strike.KeepAllScales();
        }
        // ---- Altar idol ------------------------------------------------
        // Shown for Sylvene on her slot.
        private static global::Deity s_deity;
        private static global::exSpriteAnimClip s_idol;

        private static void RegisterIdol()
        {
            // The true argument matches Looped's flag use, so the idol clip is a loop.
            s_idol = SlotArt.Clip("DeityGoldIdolSylvene", "Idle", true);
            // With no idol clip the hook is not installed, and earlier PortraitFor handlers stay
            // as they were.
            if (s_idol == null) return;
            // The current handler is captured so the new one can pass on every case it does not
            // claim.
            var prev = SlotGods.PortraitFor;
            // Returns the idol only for Gold-tier perks that are s_deity itself or whose m_name,
            // read through R.Get, equals "Sylvene". Any other tier or perk goes to the earlier
            // handler, or gives null when there is none.
            SlotGods.PortraitFor = (tier, perk) =>
                tier == SlotTier.Gold && (object)perk != null &&
                    ((object)perk == s_deity || R.Get<string>(perk, "m_name") == God.name)
                    ? s_idol : (prev == null ? null : prev(tier, perk));
        }
    }
}
