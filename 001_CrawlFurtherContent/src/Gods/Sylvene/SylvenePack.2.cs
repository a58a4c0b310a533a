/*
 * Defines the Sylvene god's content and wires it into the game: two minion definitions, twenty-one
 * brood monsters in a three-root evolution tree, one attack kit per monster, death spawns and the
 * god's gold idol portrait. Each MonsterDef names a kit method, which rewires a Player's normal
 * and special attacks from a sprite sheet. It also names a customize hook, which adds a death
 * spawn. Register drives the whole path in a fixed order: build effects, register traits, build
 * the two minions to make their spawner effects, build every monster, link evolutions, register
 * the deity, then chain the idol into the portrait lookup. Several kits also leave clips in static
 * fields of behaviour types such as ChampionLance, MotherFeed and QueenDrone.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    /// <summary>
    /// Sylvene – every corpse becomes a seed. The monster tree:
    ///
    ///   Sporeling (Mushroom) → Husk | Witch
    ///   Thornbiter (Gnome)   → Briar Knight | Strangler
    ///   Rotfly (Eye)         → Gall Wasp | Bloatfly
    ///       Husk      → Puffball | Cordyceps    Briar Knight → Behemoth | Champion
    ///       Witch     → Mother  | Nightshade    Strangler    → Lily | Wyrm
    ///       Gall Wasp → Monarch | Sower         Bloatfly     → Bellows | Queen
    /// </summary>
    public static class SylvenePack
    {
        /// <summary>
        /// Minion definition kept outside Monsters, so Register's trait loop, build loop and
        /// evolution linking all skip it. Register builds it separately and wraps the built object
        /// in SylveneFx.SproutSpawner, the effect RotMotherKit places at each nest. It has a kit
        /// but no customize hook, so no seed or burst is added on death.
        /// </summary>
        public static readonly MonsterDef Sprout = new MonsterDef
        {
            id = "Sprout", art = "SylSprout", basePrefab = "EnemyTinyRatFodder",
            health = 1.2f, kit = SproutKit,
        };

        /// <summary>
        /// Second minion, also outside Monsters. Register gives it traits with lifetime 4 and
        /// expireFx ShamblerBurst, and ShamblerBursts adds the same ShamblerBurst as its death
        /// spawn. Its built object becomes SylveneFx.ShamblerSpawner.
        /// </summary>
        public static readonly MonsterDef Shambler = new MonsterDef
        {
            id = "SylShambler", art = "SylShambler", basePrefab = "EnemyTinyRatFodder",
            health = 1.0f, kit = ShamblerKit, customize = ShamblerBursts,
        };

        /// <summary>
        /// Twenty-one entries: three roots with evolveCost 0, six tier-1 forms at 2.5 that each
        /// name two tier-2 ids, and twelve tier-2 forms at 4.5 with no evolveTo. Every evolveTo
        /// string and every Signatures key is matched to an id here by exact text. Three ids lack
        /// the Syl prefix (BloomWitch, BrambleKnight, RotMother), so renaming an id means changing
        /// each string that repeats it. Every entry uses FallowGround, so each brood monster drops
        /// a seed.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            // roots -----------------------------------------------------------
            new MonsterDef
            {
                // The three roots are the ids God.startingMonsters lists. If a root id is renamed
                // here, the starting list has to match it.
                id = "Sporeling", art = "SylSporeling", basePrefab = "EnemyMushroom",
                health = 4f, evolveCost = 0f, evolveTo = new[] { "SylSporeHusk", "BloomWitch" },
                kit = SporelingKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "Thornbiter", art = "SylThornbiter", basePrefab = "EnemyGnome",
                health = 4f, evolveCost = 0f, evolveTo = new[] { "BrambleKnight", "SylStrangler" },
                kit = ThornbiterKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "Rotfly", art = "SylRotfly", basePrefab = "EnemyFlyingEye_Dodge",
                health = 3f, evolveCost = 0f, evolveTo = new[] { "SylGallWasp", "SylBloatfly" },
                kit = RotflyKit, customize = FallowGround,
            },

            // tier 1 from Sporeling -------------------------------------------
            new MonsterDef
            {
                id = "SylSporeHusk", art = "SylSporeHusk", basePrefab = "EnemyMinotaur",
                health = 6.5f, speedMult = 0.85f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "SylPuffball", "SylCordyceps" },
                kit = SporeHuskKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "BloomWitch", art = "SylBloomWitch", basePrefab = "EnemyWitch",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.3f,
                evolveTo = new[] { "RotMother", "SylNightshade" },
                kit = BloomWitchKit, customize = FallowGround,
            },

            // tier 1 from Thornbiter ------------------------------------------
            new MonsterDef
            {
                id = "BrambleKnight", art = "SylBrambleKnight", basePrefab = "EnemyOrc",
                health = 7f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "SylBriarBehemoth", "SylBriarChampion" },
                kit = BrambleKnightKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "SylStrangler", art = "SylStrangler", basePrefab = "EnemyDemonSnake",
                health = 6f, evolveCost = 2.5f, damageMult = 1.3f,
                evolveTo = new[] { "SylCarrionLily", "SylBriarWyrm" },
                kit = StranglerKit, customize = FallowGround,
            },

            // tier 1 from Rotfly ----------------------------------------------
            new MonsterDef
            {
                id = "SylGallWasp", art = "SylGallWasp", basePrefab = "EnemyFlyingEyeBomber",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "SylPollenMonarch", "SylSower" },
                kit = GallWaspKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "SylBloatfly", art = "SylBloatfly", basePrefab = "EnemyFlyingEye_Red",
                health = 6.5f, speedMult = 0.9f, evolveCost = 2.5f, damageMult = 1.2f,
                evolveTo = new[] { "SylBlightBellows", "SylCarrionQueen" },
                kit = BloatflyKit, customize = FallowGround,
            },

            // tier 2 ---------------------------------------------------------
            new MonsterDef
            {
                id = "SylBriarBehemoth", art = "SylBriarBehemoth", basePrefab = "EnemyCapraDemon",
                health = 14f, speedMult = 0.9f, evolveCost = 4.5f,
                kit = BriarBehemothKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "SylBriarChampion", art = "SylBriarChampion", basePrefab = "EnemyDarkGuardian",
                health = 13.5f, evolveCost = 4.5f, damageMult = 1.2f,
                kit = BriarChampionKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "SylPuffball", art = "SylPuffball", basePrefab = "EnemyGhoul",
                health = 14f, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = PuffballKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "SylCordyceps", art = "SylCordyceps", basePrefab = "EnemySkeletonPope",
                health = 12.5f, evolveCost = 4.5f, damageMult = 1.2f,
                kit = CordycepsKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "RotMother", art = "SylRotMother", basePrefab = "EnemyPriestess",
                health = 13.5f, speedMult = 0.85f, evolveCost = 4.5f,
                kit = RotMotherKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "SylNightshade", art = "SylNightshade", basePrefab = "EnemyPrincess",
                health = 12.5f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.2f,
                kit = NightshadeKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "SylPollenMonarch", art = "SylPollenMonarch", basePrefab = "EnemyBeholder",
                health = 12.5f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = PollenMonarchKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "SylSower", art = "SylSower", basePrefab = "EnemyFlyingEye_Rapidfire",
                health = 12.5f, evolveCost = 4.5f, damageMult = 1.3f,
                kit = SowerKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "SylCarrionLily", art = "SylCarrionLily", basePrefab = "EnemyTroll",
                health = 13f, speedMult = 0.75f, evolveCost = 4.5f, damageMult = 1.3f,
                kit = CarrionLilyKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "SylBriarWyrm", art = "SylBriarWyrm", basePrefab = "EnemySmallDragon",
                health = 14f, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 0.9f,
                kit = BriarWyrmKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "SylBlightBellows", art = "SylBlightBellows", basePrefab = "EnemyFlyingEyeBomber",
                health = 13.5f, speedMult = 0.8f, evolveCost = 4.5f, damageMult = 1.3f,
                kit = BlightBellowsKit, customize = FallowGround,
            },
            new MonsterDef
            {
                id = "SylCarrionQueen", art = "SylCarrionQueen", basePrefab = "EnemyDarkHaunt",
                health = 13f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = CarrionQueenKit, customize = FallowGround,
            },
        };

        /// <summary>
        /// Maps a monster id to one extra behaviour type, which Register adds to that monster's
        /// traits next to SylveneMonster. Seventeen of the twenty-one ids have an entry;
        /// Thornbiter, Rotfly, BrambleKnight and SylGallWasp get SylveneMonster alone. A key that
        /// matches no id is never looked up, so a typo here silently drops the behaviour.
        /// </summary>
        private static readonly Dictionary<string, Type> Signatures = new Dictionary<string, Type>
        {
            { "Sporeling", typeof(SporelingTend) },
            { "SylSporeHusk", typeof(HuskShake) },
            { "BloomWitch", typeof(WitchGraft) },
            { "SylStrangler", typeof(StranglerSling) },
            { "SylBloatfly", typeof(BloatflyRain) },
            { "SylBriarBehemoth", typeof(BehemothBush) },
            { "SylBriarChampion", typeof(ChampionLance) },
            { "SylPuffball", typeof(PuffballRebound) },
            { "SylCordyceps", typeof(CordycepsInfect) },
            { "RotMother", typeof(MotherFeed) },
            { "SylNightshade", typeof(NightshadeGarden) },
            { "SylPollenMonarch", typeof(MonarchDust) },
            { "SylSower", typeof(SowerFurrow) },
            { "SylCarrionLily", typeof(LilyPlanted) },
            { "SylBriarWyrm", typeof(WyrmSpiral) },
            { "SylBlightBellows", typeof(BellowsGas) },
            { "SylCarrionQueen", typeof(QueenDrone) },
        };

        /// <summary>
        /// Register passes this definition to DeityFactory.Register. The idol delegate in
        /// RegisterIdol also compares this name against a deity's m_name, so changing name changes
        /// which deity gets the gold idol.
        /// </summary>
        public static readonly GodDef God = new GodDef
        {
            name = "Sylvene",
            text = "Dead drop seeds: poison pods",
            flavour = "Every corpse in the orchard\nbecomes a seed.",
            winText = "THE ORCHARD WITHERS",
            portraitArt = "DeitySylvene",
            startingMonsters = new[] { "Sporeling", "Thornbiter", "Rotfly" },
        };

        /// <summary>
        /// Set by Register from DeityFactory.Register just before RegisterIdol. The portrait
        /// delegate reads it when it is called, not when it is created.
        /// </summary>
        private static Deity s_deity;
        /// <summary>
        /// Gold idol clip. When SlotArt.Clip finds nothing it stays null and RegisterIdol leaves
        /// the portrait lookup untouched.
        /// </summary>
        private static exSpriteAnimClip s_idol;

        // ---- clip helpers --------------------------------------------------

        private static ClipBuilder Special(SpriteSheet sh, string anim, string clip)
        {
            // Input and movement stop at the first frame.
            return new ClipBuilder(sh, anim, clip).Once().Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
        }

        /// <summary>
        /// Returns null instead of building when the sheet has no animation of that name. The
        /// champion idle and run clips, the lily's planted idle and the queen's blur clips all come
        /// from here, so those static fields can hold null.
        /// </summary>
        private static exSpriteAnimClip Looped(SpriteSheet sh, string anim, string clip)
        {
            // Has is checked first so that a missing animation yields null rather than a
            // ClipBuilder for an absent animation.
            return sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Loop().Build() : null;
        }

        /// <summary>
        /// Same null rule as Looped, but the clip plays once. It supplies the puffball squash, the
        /// mother's feed clip and the lily's plant clip.
        /// </summary>
        private static exSpriteAnimClip Once(SpriteSheet sh, string anim, string clip)
        {
            // A sheet without the named animation gives null here too, so
            // PuffballRebound.SquashClip, MotherFeed.FeedClip and LilyPlanted.PlantClip can each
            // be null.
            return sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Once().Build() : null;
        }

        // ---- kits ----------------------------------------------------------

        // Sporeling: spore puff shot; the special scatters seeds.
        private static void SporelingKit(Player p, SpriteSheet sh)
        {
            // Every kit follows one order: read the prefab's existing normal and special
            // AttackData, add effects, build clips, then clear and refill the normal list and set
            // the special. This list is the one cleared and refilled below.
            List<AttackData> norms = Kit.Attacks(p);
            // The first normal attack is read before norms.Clear() and used as the template for
            // the replacement. If the two steps were swapped, the list would be empty and this
            // index would throw.
            AttackData normal = norms[0];

            // The prefab's existing special serves as the template for the new special passed to
            // Kit.SetSpecial.
            AttackData special = Kit.Special(p);

            // This object is handed to every AnimSound event in the kit and to Kit.Shot or
            // Kit.Melee.
            UnityEngine.Object voice = Kit.Voice(p);
            // The mark is taken before this kit adds any effect and is passed back to Strike.Feet
            // as the kit's last step. Every kit in this class keeps this bracket around its
            // AddEffect calls.
            int mark = Strike.Mark(p);

            // AddEffect returns an int index for the new effect entry. Clip events refer to the
            // entry by this index, and RotMotherKit shows the same index working with
            // Kit.Effects(p). Both hurt flags are false for this puff.
            int spore = Kit.AddEffect(p, SylveneFx.SporePuff, hurtPlayer: false, hurtEnemies: false,
                9f, 7f);

            // The spore index is passed as the effect Kit.Shot uses. The clip is built here,
            // before the attack lists are touched.
            exSpriteAnimClip puff = Kit.Shot(sh, "Puff", "ModSporelingPuff", 2, voice, 0f, spore).Build();

            // Frame 3 fires ModSowSeeds and the voice together. Special has already turned input
            // and movement off at frame 0.
            exSpriteAnimClip scatter = Special(sh, "Scatter", "ModSporelingScatter")
                .Ev(3, "ModSowSeeds")
                .EvO(3, "AnimSound", voice, 0f)
                .Ev(-1, "AnimRun")
                .Build();

            // The prefab's original normal attacks are dropped here. Only the template read above
            // survives, as the base for the new attack.
            norms.Clear();
            // The third argument of Kit.Attack is a cooldown; SproutKit passes normal.m_cooldown
            // in that slot. Here it is 1.3.
            norms.Add(Kit.Attack(normal, puff, 1.3f, 10f, 28f, -1f));
            // The special's cooldown slot is 0, and the separate 5.5 goes to SetSpecial instead.
            Kit.SetSpecial(p, Kit.Attack(special, scatter, 0f, 0f, 120f, 20f), 5.5f);
            // Every brood kit in this class sets NormalAttackOnly; the two minion kits leave the
            // attack order as the prefab had it.
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            // Closes the bracket opened by Strike.Mark, with 7 as this monster's value.
            Strike.Feet(p, mark, 7f);
        }

        // Thornbiter: thorn whip; the special is a root run.
        private static void ThornbiterKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // The whip sets both hurt flags, unlike the Sporeling's puff, which sets neither.
            int whip = Kit.AddEffect(p, SylveneFx.ThornLash, hurtPlayer: true, hurtEnemies: true,
                15f, 9f);

            // A second effect index for the special; its second float is 0.01 rather than 0.
            int runner = Kit.AddEffect(p, SylveneFx.TaprootRunner, hurtPlayer: false, hurtEnemies: false,
                10f, 0.01f);

            exSpriteAnimClip whipClip = Kit.Melee(sh, "Whip", "ModThornbiterWhip", voice,
                3f, whip, 20f).Build();

            // The runner is fired through Kit.Shot, the same helper the normal shots use, rather
            // than through a Special clip.
            exSpriteAnimClip runClip = Kit.Shot(sh, "RootRun", "ModThornbiterRootRun", 2, voice, 0f, runner).Build();

            norms.Clear();
            norms.Add(Kit.Attack(normal, whipClip, 1.2f, 8f, 24f, -1f));
            // The special's cooldown slot is 0 as in the other kits; 5.5 goes to SetSpecial.
            Kit.SetSpecial(p, Kit.Attack(special, runClip, 0f, 30f, 95f, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 9f);
        }

        // Rotfly: spit shot; the special is a dive that bursts on landing and recoils.
        private static void RotflyKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // The spit shot uses neither hurt flag, like the other projectile effects in this
            // class.
            int spit = Kit.AddEffect(p, SylveneFx.SpitGlob, hurtPlayer: false, hurtEnemies: false,
                9f, 10f);

            // Overload with a spawn point: the extra 0f and float.NaN appear unchanged in every
            // call that names eSpawnPoint. This puff spawns at Bottom.
            int blast = Kit.AddEffect(p, SylveneFx.DivePuff, hurtPlayer: false, hurtEnemies: false,
                6f, 0.01f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Bottom);

            exSpriteAnimClip spitClip = Kit.Shot(sh, "Spit", "ModRotflySpit", 2, voice, 0f, spit).Build();

            // Trace of the dive: frame 0 frees facing, frame 2 stops the input multiply, turns
            // input off, drives the move stick at 240 and plays the voice. Frame 4 stops movement
            // and fires the blast. Frame 5 sends ModSylRecoil with 150. It is built without
            // Special, so input stays on until frame 2.
            exSpriteAnimClip bombClip = new ClipBuilder(sh, "Dive", "ModRotflyDive").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(2, "AnimMoveStick", 240f, 0f).EvO(2, "AnimSound", voice, 0f)
                .Ev(4, "AnimMoveStop")
                .Ev(4, "AnimAttack", blast, 0f)
                .EvF(5, "ModSylRecoil", 150f, 0f)
                .Ev(-1, "AnimRun").Build();

            norms.Clear();
            // Unlike the melee kits, which pass -1 in the last Kit.Attack slot, the shot attacks
            // pass positive values, here 40, 80 and 30.
            norms.Add(Kit.Attack(normal, spitClip, 1.3f, 40f, 80f, 30f));
            // The dive's special cooldown is 5 instead of the 5.5 Sporeling and Thornbiter use.
            Kit.SetSpecial(p, Kit.Attack(special, bombClip, 0f, 10f, 38f, 0f), 5f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 10f);
        }

        // Spore Husk: club smash with a spore puff and a shake ring; the special belches three clouds.
        private static void SporeHuskKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // Both hurt flags are set on the club. The spore puff and shake ring that follow set
            // neither.
            int club = Kit.AddEffect(p, SylveneFx.HuskClub, hurtPlayer: true, hurtEnemies: true,
                15f, 4f);

            int spore = Kit.AddEffect(p, SylveneFx.SporePuff, hurtPlayer: false, hurtEnemies: false,
                17f, 3f);

            // The shake ring spawns at Bottom and fires on the same frame as the club's spore
            // puff.
            int shake = Kit.AddEffect(p, SylveneFx.ShakeRing, hurtPlayer: false, hurtEnemies: false,
                17f, 0.01f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Bottom);

            // Holds one index per belch cloud in offset order. Kit.Shot receives all of them as
            // one array.
            List<int> puffs = new List<int>();

            // Three values for the third float of AddEffect: left, centre and right. The centre
            // uses 0.01 instead of 0.
            float[] offsets = { -24f, 0.01f, 24f };

            for (int i = 0; i < offsets.Length; i++)
            {
                puffs.Add(Kit.AddEffect(p, SylveneFx.BelchCloud, hurtPlayer: false, hurtEnemies: false,
                    9f, 14f, offsets[i]));
            }

            // Frame 3 fires the spore puff, the shake ring and ModSylShake together, all chained
            // after the Melee hit on the club index.
            exSpriteAnimClip smashClip = Kit.Melee(sh, "Smash", "ModHuskSmash", voice,
                3f, club, 20f).Ev(3, "AnimAttack", spore, 0f).Ev(3, "AnimAttack", shake, 0f)
                .Ev(3, "ModSylShake").Build();

            // Three clouds with 0.03 as the Shot float; Sporeling and the other single shots pass
            // 0 there.
            exSpriteAnimClip belchClip = Kit.Shot(sh, "Belch", "ModHuskBelch", 3, voice, 0.03f, puffs.ToArray()).Build();

            norms.Clear();
            norms.Add(Kit.Attack(normal, smashClip, 1.5f, 10f, 24f, -1f));
            // Special cooldown 6 here; the tier-1 kits use 6 to 6.5, the roots 5 to 5.5.
            Kit.SetSpecial(p, Kit.Attack(special, belchClip, 0f, 10f, 45f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 12f);
        }

        // Bloom Witch: pollen lance shot; the special is a graft (<c>ModSylGraft</c>).
        private static void BloomWitchKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // Single lance effect fired by Kit.Shot, with neither hurt flag set.
            int lance = Kit.AddEffect(p, SylveneFx.PollenLance, hurtPlayer: false, hurtEnemies: false,
                9f, 15f);

            exSpriteAnimClip shotClip = Kit.Shot(sh, "Lance", "ModBloomLance", 2, voice, 0f, lance).Build();

            // The graft itself is the ModSylGraft event at frame 4. Its behaviour lives with
            // WitchGraft, which Signatures attaches to BloomWitch.
            exSpriteAnimClip graftClip = Special(sh, "Graft", "ModBloomGraft")
                .Ev(4, "ModSylGraft")
                .EvO(4, "AnimSound", voice, 0f)
                .Ev(-1, "AnimRun")
                .Build();

            norms.Clear();
            // The cooldown is 1.4, slower than the Sporeling's 1.3.
            norms.Add(Kit.Attack(normal, shotClip, 1.4f, 50f, 120f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, graftClip, 0f, 0f, 160f, 30f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 15f);
        }

        // Bramble Knight: two-swipe sweep that leaves a patch; the special grows four
        // overgrowth patches around the feet.
        private static void BrambleKnightKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);

            // Read before this kit adds its own effects, so it is the prefab's first effect entry.
            // Both thorn swipes receive it as their last AddEffect argument.
            DamageEffectData damage = Kit.Effects(p)[0];

            int mark = Strike.Mark(p);

            // Swipe A hurts only the player flag. Swipe B below sits at 4 and 6 instead of 2 and
            // 10.
            int swipeA = Kit.AddEffect(p, SylveneFx.ThornSwipeA, hurtPlayer: true, hurtEnemies: false,
                2f, 10f, 0f, float.NaN, default(DamageEffectData.eSpawnPoint), damage);

            int swipeB = Kit.AddEffect(p, SylveneFx.ThornSwipeB, hurtPlayer: true, hurtEnemies: false,
                4f, 6f, 0f, float.NaN, default(DamageEffectData.eSpawnPoint), damage);

            int patch = Kit.AddEffect(p, SylveneFx.SweepPatch, hurtPlayer: false, hurtEnemies: false,
                22f, 0.01f);

            // Two hits from one Melee call: swipeA on frame 2 and swipeB on frame 4. The patch is
            // added on frame 4 as well.
            exSpriteAnimClip sweepClip = Kit.Melee(sh, "Sweep", "ModBrambleSweep", voice,
                2f, swipeA, 50f, 4f, swipeB, 30f).Ev(4, "AnimAttack", patch, 0f).Build();

            // Indices of the four overgrowth patches, kept in spot order for the staggered events
            // below.
            List<int> patches = new List<int>();

            // Two spots on each side of the feet. Each spot's x and y go into AddEffect's two
            // float slots.
            Vector2[] spots = { new Vector2(-16f, 6f), new Vector2(-16f, -8f), new Vector2(17f, 6f), new Vector2(17f, -8f) };

            for (int i = 0; i < spots.Length; i++)
            {
                patches.Add(Kit.AddEffect(p, SylveneFx.OvergrowPatch, hurtPlayer: false, hurtEnemies: false,
                    spots[i].x, spots[i].y, 0f, float.NaN, DamageEffectData.eSpawnPoint.Bottom));
            }

            ClipBuilder healBuilder = Special(sh, "Overgrow", "ModBrambleOvergrow").EvO(3, "AnimSound", voice, 0f);

            // Every patch fires on frame 4. The last argument grows by 0.05 per patch, giving 0,
            // 0.05, 0.10 and 0.15 in spot order.
            for (int i = 0; i < patches.Count; i++)
            {
                healBuilder.Ev(4, "AnimAttack", patches[i], i * 0.05f);
            }

            // Added after the patch loop, so it follows the four patch events in the builder.
            healBuilder.Ev(-1, "AnimRun");

            norms.Clear();
            norms.Add(Kit.Attack(normal, sweepClip, 1.3f, 10f, 24f, -1f));
            // The special's third slot is 0, as in every kit, and its fifth value is 30.
            Kit.SetSpecial(p, Kit.Attack(special, healBuilder.Build(), 0f, 0f, 30f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 10f);
        }

        // Strangler: bite; the special is a lash. The lasso and lash clips go to <see cref="StranglerSling"/>.
        private static void StranglerKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            int bite = Kit.AddEffect(p, SylveneFx.StranglerBite, hurtPlayer: true, hurtEnemies: true,
                20f, 6f);

            exSpriteAnimClip biteClip = Kit.Melee(sh, "Bite", "ModSylStranglerBite", voice,
                3f, bite, 30f).Build();

            // Built and handed to StranglerSling but never set as this kit's special; the lash
            // below is. The catch fires on frame 3, the sling and the voice on frame 7.
            exSpriteAnimClip lassoClip = Special(sh, "Lasso", "ModSylStranglerLasso")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(3, "ModSylCatch").EvO(7, "AnimSound", voice, 0f).Ev(7, "ModSylSling")
                .Ev(-1, "AnimInputMultiplyStop").Ev(-1, "AnimRun")
                .Build();

            // Set as the special below. ModSylLash and the voice both fire on frame 3, after the
            // facing is freed on frame 0.
            exSpriteAnimClip lashClip = Special(sh, "Lash", "ModSylStranglerLash")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .EvO(3, "AnimSound", voice, 0f).Ev(3, "ModSylLash")
                .Ev(-1, "AnimInputMultiplyStop").Ev(-1, "AnimRun")
                .Build();

            norms.Clear();
            norms.Add(Kit.Attack(normal, biteClip, 1.3f, 10f, 28f, -1f));
            // Uses lashClip; lassoClip reaches play only through StranglerSling.
            Kit.SetSpecial(p, Kit.Attack(special, lashClip, 0f, 20f, 60f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 12f);

            // Static fields, so the last Strangler kit to run decides which clips StranglerSling
            // holds.
            StranglerSling.LassoClip = lassoClip;
            StranglerSling.LashClip = lashClip;
        }

        // Gall Wasp: needle shot; the special is a dart dash that scatters seeds.
        private static void GallWaspKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            int needle = Kit.AddEffect(p, SylveneFx.GallNeedle, hurtPlayer: false, hurtEnemies: false,
                9f, 5f);

            // The dash effect sets both hurt flags, unlike the needle.
            int dash = Kit.AddEffect(p, SylveneFx.WaspDash, hurtPlayer: true, hurtEnemies: true,
                2f, 10f);

            // seedBurst and puff are two separate entries made with identical settings. The dart
            // fires the first on frame 2 and the second on frame 4.
            int seedBurst = Kit.AddEffect(p, SylveneFx.SeedFast, hurtPlayer: false, hurtEnemies: false,
                -4f, 0.01f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Bottom);

            int puff = Kit.AddEffect(p, SylveneFx.SeedFast, hurtPlayer: false, hurtEnemies: false,
                -4f, 0.01f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Bottom);

            exSpriteAnimClip volleyClip = Kit.Shot(sh, "Needle", "ModWaspNeedle", 2, voice, 0f, needle).Build();

            // Trace: frame 0 frees facing; frame 1 stops the multiply and turns input off; frame 2
            // drives the stick at 220 and fires the dash, the first seed burst and the voice;
            // frame 4 fires the second burst; frame 5 stops movement.
            exSpriteAnimClip dartClip = new ClipBuilder(sh, "Dart", "ModWaspDart").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .EvF(2, "AnimMoveStick", 220f, 0f).Ev(2, "AnimAttack", dash, 0f).Ev(2, "AnimAttack", seedBurst, 0f)
                .EvO(2, "AnimSound", voice, 0f)
                .Ev(4, "AnimAttack", puff, 0f)
                .Ev(5, "AnimMoveStop")
                .Ev(-1, "AnimRun").Build();

            norms.Clear();
            norms.Add(Kit.Attack(normal, volleyClip, 1.3f, 40f, 90f, 35f));
            Kit.SetSpecial(p, Kit.Attack(special, dartClip, 0f, 12f, 45f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            // The smallest Feet value among the brood kits, 6.
            Strike.Feet(p, mark, 6f);
        }

        // Bloatfly: retch of three bile drops; the special is a slowed rain
        // (<c>ModSylBloatRain</c>).
        private static void BloatflyKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // Indices of the three bile drops, in offset order.
            List<int> globes = new List<int>();

            // Left, centre and right values for AddEffect's third float; the centre is 0.01, not
            // 0.
            float[] offsets = { -16f, 0.01f, 16f };

            for (int i = 0; i < offsets.Length; i++)
            {
                globes.Add(Kit.AddEffect(p, SylveneFx.BileDrop, hurtPlayer: false, hurtEnemies: false,
                    10f, 14f, offsets[i]));
            }

            exSpriteAnimClip retchClip = Kit.Shot(sh, "Retch", "ModSylBloatRetch", 2,
                voice, 0f, globes.ToArray()).Build();

            // Special turns input off at frame 0. Frame 2 turns it back on at half strength, so
            // the bloatfly can steer slowly during the rain.
            ClipBuilder rainBuilder = Special(sh, "Rain", "ModSylBloatRain")
                .Ev(0, "ModSylRainRise").EvO(2, "AnimSound", voice, 0f)
                .Ev(2, "AnimInputOn").EvF(2, "AnimInputMultiply", 0.5f, 0f);

            // Inclusive bounds, so ModSylRain fires six times, once on each frame from 2 to 7.
            for (int i = 2; i <= 7; i++)
            {
                rainBuilder.Ev(i, "ModSylRain");
            }

            // Frame 8 ends the half-speed input and turns input off again before the run event.
            rainBuilder.Ev(8, "AnimInputMultiplyStop").Ev(8, "AnimInputOff").Ev(-1, "AnimRun");

            norms.Clear();
            norms.Add(Kit.Attack(normal, retchClip, 1.4f, 18f, 55f, 15f));
            Kit.SetSpecial(p, Kit.Attack(special, rainBuilder.Build(), 0f, 0f, 50f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 14f);
        }

        // Briar Behemoth: hook; the special is a charge that ends in a bush slam
        // (<c>ModSylBushSlam</c>).
        private static void BriarBehemothKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // The hook hurts only the player flag. The charge below sets both flags.
            int hook = Kit.AddEffect(p, SylveneFx.BehemothGore, hurtPlayer: true, hurtEnemies: false,
                10f, 12f);

            int charge = Kit.AddEffect(p, SylveneFx.BehemothRam, hurtPlayer: true, hurtEnemies: true,
                12f, 9f);

            exSpriteAnimClip hookClip = Kit.Melee(sh, "Hook", "ModBehemothHook", voice,
                2f, hook, 40f).Build();

            // Trace: frame 0 frees facing; frame 2 stops the multiply and turns input off; frame 3
            // drives the stick at 240, fires the ram and plays the voice; frame 8 stops movement
            // and fires ModSylBushSlam.
            exSpriteAnimClip chargeClip = new ClipBuilder(sh, "Charge", "ModBehemothCharge")
                .Once().EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(3, "AnimMoveStick", 240f, 0f).Ev(3, "AnimAttack", charge, 0f)
                .EvO(3, "AnimSound", voice, 0f)
                .Ev(8, "AnimMoveStop")
                .Ev(8, "ModSylBushSlam")
                .Ev(-1, "AnimRun").Build();

            norms.Clear();
            norms.Add(Kit.Attack(normal, hookClip, 1.6f, 12f, 30f, -1f));
            // Special cooldown 7, the value every tier-2 kit passes to SetSpecial.
            Kit.SetSpecial(p, Kit.Attack(special, chargeClip, 0f, 25f, 75f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 12f);
        }

        // Briar Champion: a thrust and a lunge for each of FOUR lance lengths, switched
        // by <see cref="ChampionLance"/>.
        private static void BriarChampionKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // Collects four thrust attacks, one per lance length. All of them replace the normal
            // list.
            List<AttackData> reaches = new List<AttackData>();
            // Filled only on the first pass. The other three lunge clips go to ChampionLance
            // instead of becoming specials.
            AttackData lunge = null;

            // Four passes. SylveneFx.Lance, SylveneFx.Lunge and ChampionLance's Lunge, Idle and
            // Run arrays must each hold at least four entries.
            for (int i = 0; i < 4; i++)
            {
                // Index 0 uses the unsuffixed names, such as Thrust and Idle; indices 1 to 3
                // append the digit, such as Thrust2.
                string skin = i == 0 ? "" : i.ToString();
                // Positions and ranges below scale with this reach. If LanceLength returned 10,
                // the thrust effect gets 12 + 10 × 0.5 = 17, the lunge effect 14 + 16 × 0.5 = 22,
                // the thrust attack 14 + 10 = 24 and the index-0 lunge attack 34 + 10 = 44.
                float reach = ChampionLance.LanceLength(i);

                int thrust = Kit.AddEffect(p, SylveneFx.Lance[i], hurtPlayer: true, hurtEnemies: true,
                    12f + reach * 0.5f, 15f);

                int lungeEffect = Kit.AddEffect(p, SylveneFx.Lunge[i], hurtPlayer: true, hurtEnemies: true,
                    14f + (reach + 6f) * 0.5f, 14f);

                exSpriteAnimClip thrustClip = Kit.Melee(sh, "Thrust" + skin, "ModSylChampThrust" + skin, voice,
                    2f, thrust, 25f).Build();

                // Input is not turned off after the multiply stops on frame 3. Frame 4 drives the
                // stick at 200 and fires the lunge effect.
                exSpriteAnimClip lungeClip = Special(sh, "Lunge" + skin, "ModSylChampLunge" + skin)
                    .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                    .Ev(3, "AnimInputMultiplyStop")
                    .EvF(4, "AnimMoveStick", 200f, 0f).Ev(4, "AnimAttack", lungeEffect, 0f)
                    .EvO(4, "AnimSound", voice, 0f)
                    .Ev(5, "AnimMoveStop")
                    .Ev(-1, "AnimRun").Build();

                // Every length adds one normal attack, so the normal list ends with four entries
                // in index order.
                reaches.Add(Kit.Attack(normal, thrustClip, 1.5f, 10f, 14f + reach, -1f));

                // The special is set once, from the unsuffixed lunge; the other lengths reach play
                // only through ChampionLance.Lunge.
                if (i == 0)
                {
                    lunge = Kit.Attack(special, lungeClip, 0f, 20f, 34f + reach, 0f);
                }

                ChampionLance.Lunge[i] = lungeClip;
                // Index 0 stores null for both idle and run, because the prefab's own clips serve
                // the base length. Longer lengths store their looped clip, or null when the sheet
                // lacks it.
                ChampionLance.Idle[i] = i == 0 ? null : Looped(sh, "Idle" + skin, "ModSylChampIdle" + skin);
                ChampionLance.Run[i] = i == 0 ? null : Looped(sh, "Run" + skin, "ModSylChampRun" + skin);
            }

            norms.Clear();
            norms.AddRange(reaches);
            // If the loop ran no passes, lunge would still be null here; with four passes it
            // always holds the index-0 lunge.
            Kit.SetSpecial(p, lunge, 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 15f);
        }

        // Puffball: ground slam; the special is an invincible bounce with a landing puff.
        private static void PuffballKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // The slam ring spawns at Bottom with neither hurt flag set.
            int slam = Kit.AddEffect(p, SylveneFx.PuffRing, hurtPlayer: false, hurtEnemies: false,
                16f, 0.01f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Bottom);

            // The landing puff uses 0.01 for both floats and spawns at Bottom.
            int land = Kit.AddEffect(p, SylveneFx.PuffLand, hurtPlayer: false, hurtEnemies: false,
                0.01f, 0.01f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Bottom);

            exSpriteAnimClip slamClip = Kit.Melee(sh, "Slam", "ModSylPuffSlam", voice,
                2f, slam, 15f).Build();

            // Invincibility starts on frame 2, with the 230 stick move, and ends on frame 6, with
            // the move stop and the landing puff. The whole bounce is covered.
            exSpriteAnimClip bounceClip = new ClipBuilder(sh, "Bounce", "ModSylPuffBounce")
                .Once().EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(0, "AnimMoveStop")
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimStartInvincibility").EvF(2, "AnimMoveStick", 230f, 0f)
                .EvO(2, "AnimSound", voice, 0f)
                .Ev(6, "AnimMoveStop").Ev(6, "AnimStopInvincibility")
                .Ev(6, "AnimAttack", land, 0f)
                .Ev(-1, "AnimRun").Build();

            norms.Clear();
            norms.Add(Kit.Attack(normal, slamClip, 1.6f, 8f, 24f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, bounceClip, 0f, 20f, 55f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 12f);

            // Null when the sheet has no WallSquash animation, following Once's rule.
            PuffballRebound.SquashClip = Once(sh, "WallSquash", "ModSylPuffSquash");
        }

        // Cordyceps: spine flick shot; the special infects (<c>ModSylInfect</c>).
        private static void CordycepsKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // A single spine effect with neither hurt flag, fired by the flick shot.
            int flick = Kit.AddEffect(p, SylveneFx.Spine, hurtPlayer: false, hurtEnemies: false,
                11f, 22f);

            exSpriteAnimClip mistClip = Kit.Shot(sh, "Flick", "ModSylCordFlick", 2, voice, 0f, flick).Build();

            // ModSylInfect and the voice fire on frame 4; what the infection does sits with
            // CordycepsInfect.
            exSpriteAnimClip aura = Special(sh, "Infect", "ModSylCordInfect")
                .Ev(4, "ModSylInfect").EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();

            norms.Clear();
            norms.Add(Kit.Attack(normal, mistClip, 1.5f, 45f, 120f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, aura, 0f, 0f, 150f, 30f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 22f);
        }

        // Rot Mother: root eruption; the special raises sprout nests that spawn sprouts.
        private static void RotMotherKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // Two entries of the same eruption effect, both at Top: rise at y -2 and patch at y 2.
            int rise = Kit.AddEffect(p, SylveneFx.RootEruption, hurtPlayer: false, hurtEnemies: false,
                0f, -2f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Top);

            int patch = Kit.AddEffect(p, SylveneFx.RootEruption, hurtPlayer: false, hurtEnemies: false,
                0f, 2f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Top);

            // The index AddEffect returned works directly as an index into Kit.Effects(p). This
            // gives the patch a horizontal offset range of -8 to 8, while the rise keeps its fixed
            // offset.
            Kit.Effects(p)[patch].m_offsetX = new MinMaxRange(-8f, 8f);

            List<int> sprouts = new List<int>();

            // Three nests: left, right and one below the centre, whose x is 0.01 instead of 0.
            Vector2[] nests = { new Vector2(-20f, 6f), new Vector2(20f, 6f), new Vector2(0.01f, -16f) };

            for (int i = 0; i < nests.Length; i++)
            {
                sprouts.Add(Kit.AddEffect(p, SylveneFx.SproutRise, hurtPlayer: false, hurtEnemies: false,
                    nests[i].x, nests[i].y, 0f, float.NaN, DamageEffectData.eSpawnPoint.Top));

                // SylveneFx.SproutSpawner is read at this point. When Register's sprout build
                // failed, it holds whatever value it had before.
                sprouts.Add(Kit.AddEffect(p, SylveneFx.SproutSpawner, hurtPlayer: false, hurtEnemies: false,
                    nests[i].x, nests[i].y, 0f, float.NaN, DamageEffectData.eSpawnPoint.Top));
            }

            // Not built through Special, but it turns input off and stops movement on frame 0 by
            // itself. The rise fires on frame 2 and the patch on frame 4.
            exSpriteAnimClip eruptClip = new ClipBuilder(sh, "Erupt", "ModRotMotherErupt").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(2, "AnimAttack", rise, 0f).EvO(2, "AnimSound", voice, 0f)
                .Ev(4, "AnimAttack", patch, 0f).Ev(-1, "AnimRun").Build();

            ClipBuilder feedBuilder = Special(sh, "Sprouting", "ModRotMotherSprouting")
                .EvO(4, "AnimSound", voice, 0f);

            for (int i = 0; i < sprouts.Count; i++)
            {
                // sprouts holds rise and spawner pairs in nest order, so integer i / 2 gives 0, 0,
                // 1, 1, 2, 2. Each nest's pair shares a value of 0, 0.06 or 0.12.
                feedBuilder.Ev(4, "AnimAttack", sprouts[i], (i / 2) * 0.06f);
            }

            feedBuilder.Ev(-1, "AnimRun");

            norms.Clear();
            // Cooldown 2, the highest normal cooldown in this class.
            norms.Add(Kit.Attack(normal, eruptClip, 2f, 40f, 150f, 30f));
            Kit.SetSpecial(p, Kit.Attack(special, feedBuilder.Build(), 0f, 0f, 160f, 30f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 16f);

            // Null when the sheet has no Feed animation.
            MotherFeed.FeedClip = Once(sh, "Feed", "ModRotMotherFeed");
        }

        // Nightshade: berry toss; the special plants a garden (<c>ModSylShade</c>, <c>ModSylPlantTwo</c>).
        private static void NightshadeKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            int berry = Kit.AddEffect(p, SylveneFx.Berry, hurtPlayer: false, hurtEnemies: false,
                11f, 25f);

            // Kit.Shot's int argument is 3 here, where most shots pass 2.
            exSpriteAnimClip tossClip = Kit.Shot(sh, "Toss", "ModSylShadeToss", 3, voice, 0f, berry).Build();

            // ModSylShade and the voice fire on frame 4, ModSylPlantTwo on frame 5; the garden's
            // behaviour sits with NightshadeGarden.
            exSpriteAnimClip gardenClip = Special(sh, "Garden", "ModSylShadeGarden")
                .Ev(4, "ModSylShade").EvO(4, "AnimSound", voice, 0f).Ev(5, "ModSylPlantTwo").Ev(-1, "AnimRun")
                .Build();

            norms.Clear();
            norms.Add(Kit.Attack(normal, tossClip, 1.5f, 45f, 110f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, gardenClip, 0f, 0f, 120f, 30f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 24f);
        }

        // Pollen Monarch: a clap of three pollen darts; the special is a pollen storm cloud.
        private static void PollenMonarchKit(Player p, SpriteSheet sh)
        {
            // The hard wing-flap sound is used for both attacks when it can be found.
            GameObject clapCue = Kit.SoundGO("SoundEyelessWingFlapHard");

            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            // Uses the wing-flap object for the clip sound events when present, otherwise the
            // prefab's own voice.
            UnityEngine.Object voice = clapCue != null ? clapCue : Kit.Voice(p);
            int mark = Strike.Mark(p);

            List<int> lances = new List<int>();

            // Three lanes for the third AddEffect float. The centre is 0.01, not 0.
            float[] lanes = { -14f, 0.01f, 14f };

            for (int i = 0; i < lanes.Length; i++)
            {
                lances.Add(Kit.AddEffect(p, SylveneFx.PollenDart, hurtPlayer: false, hurtEnemies: false,
                    12f, 24f, lanes[i]));
            }

            int cloud = Kit.AddEffect(p, SylveneFx.PollenCloud, hurtPlayer: false, hurtEnemies: false,
                30f, 0.01f);

            exSpriteAnimClip clapClip = Kit.Shot(sh, "Clap", "ModMonarchClap", 2,
                voice, 0f, lances.ToArray()).Build();

            // On frame 3 the multiply stops, the cloud fires and the sound plays; ModSylStormSeeds
            // follows on frame 4.
            exSpriteAnimClip stormClip = Special(sh, "Storm", "ModMonarchStorm")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimAttack", cloud, 0f).EvO(3, "AnimSound", voice, 0f)
                .Ev(4, "ModSylStormSeeds")
                .Ev(-1, "AnimRun").Build();

            norms.Clear();
            AttackData shot = Kit.Attack(normal, clapClip, 1.8f, 45f, 110f, 40f);
            AttackData burst = Kit.Attack(special, stormClip, 0f, 0f, 52f, 0f);
            // When the wing-flap object is missing, the cue is null.
            AudioCue cue = clapCue != null ? clapCue.GetComponent<AudioCue>() : null;

            // Assigned unconditionally. Without the wing-flap object, both attacks end with
            // m_sound null whatever Kit.Attack gave them.
            shot.m_sound = cue;
            burst.m_sound = cue;

            norms.Add(shot);
            Kit.SetSpecial(p, burst, 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 24f);
        }

        // Sower: seed shot; the special is a slowed strafe (<c>ModSylStrafe</c>).
        private static void SowerKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            int shot = Kit.AddEffect(p, SylveneFx.SeedShot, hurtPlayer: false, hurtEnemies: false,
                14f, 14f);

            exSpriteAnimClip shotClip = Kit.Shot(sh, "Shot", "ModSylSowerShot", 2, voice, 0f, shot).Build();

            // Not a Special clip, so input stays on at 0.4 strength from frame 0 while
            // ModSylStrafe runs. The multiply is cleared before the run event.
            exSpriteAnimClip walkClip = new ClipBuilder(sh, "Strafe", "ModSylSowerStrafe").Once()
                .Ev(0, "AnimMoveStop").EvF(0, "AnimInputMultiply", 0.4f, 0f)
                .Ev(0, "ModSylStrafe").EvO(1, "AnimSound", voice, 0f)
                .Ev(-1, "AnimInputMultiplyStop").Ev(-1, "AnimRun").Build();

            norms.Clear();
            norms.Add(Kit.Attack(normal, shotClip, 1.4f, 40f, 100f, 35f));
            // Special cooldown 7; its fourth and fifth values are 30 and 90.
            Kit.SetSpecial(p, Kit.Attack(special, walkClip, 0f, 30f, 90f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 14f);
        }

        // Carrion Lily: a near and a far lunge bite; the special blooms five rot clouds.
        private static void CarrionLilyKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // Near and far bites share the LilyBite effect but are separate entries, at 20 and 34.
            int bite = Kit.AddEffect(p, SylveneFx.LilyBite, hurtPlayer: true, hurtEnemies: true,
                20f, 11f);

            int lungeBite = Kit.AddEffect(p, SylveneFx.LilyBite, hurtPlayer: true, hurtEnemies: true,
                34f, 10f);

            List<int> pods = new List<int>();

            // Five values for the third AddEffect float, symmetric around the centre, which is
            // 0.01 instead of 0.
            float[] angles = { -60f, -30f, 0.01f, 30f, 60f };

            for (int i = 0; i < angles.Length; i++)
            {
                pods.Add(Kit.AddEffect(p, SylveneFx.RotCloud, hurtPlayer: false, hurtEnemies: false,
                    12f, 24f, angles[i]));
            }

            exSpriteAnimClip landClip = Kit.Melee(sh, "Lunge", "ModLilyLunge", voice,
                3f, bite, 0f).Build();

            exSpriteAnimClip longClip = Kit.Melee(sh, "LungeFar", "ModLilyLungeFar", voice,
                3f, lungeBite, 0f).Build();

            // Fires all five rot clouds with 0.02 as the Shot float, and adds a movement stop on
            // frame 0.
            exSpriteAnimClip bloomClip = Kit.Shot(sh, "Bloom", "ModLilyBloom", 4, voice, 0.02f, pods.ToArray())
                .Ev(0, "AnimMoveStop").Build();

            norms.Clear();
            // Two normal attacks on the same template: near range 28 and far range 44, each with
            // cooldown 1.6.
            norms.Add(Kit.Attack(normal, landClip, 1.6f, 12f, 28f, -1f));
            norms.Add(Kit.Attack(normal, longClip, 1.6f, 12f, 44f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, bloomClip, 0f, 0f, 50f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 24f);

            // Both fields are null when the sheet lacks the named animation.
            LilyPlanted.PlantedIdle = Looped(sh, "IdlePlanted", "ModLilyIdlePlanted");
            LilyPlanted.PlantClip = Once(sh, "Plant", "ModLilyPlant");
        }

        // Briar Wyrm: a mace that hits front and back; the special is a spiral (<c>ModSylSpiral</c>).
        private static void BriarWyrmKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            int front = Kit.AddEffect(p, SylveneFx.WyrmFront, hurtPlayer: true, hurtEnemies: true,
                19f, 6f);

            // The rear hit sits at -21, behind the wyrm, while the front hit sits at 19.
            int rear = Kit.AddEffect(p, SylveneFx.WyrmBack, hurtPlayer: true, hurtEnemies: true,
                -21f, 6f);

            // Two hits from one Melee call: front on frame 3 and rear on frame 6.
            exSpriteAnimClip maceClip = Kit.Melee(sh, "Mace", "ModSylWyrmMace", voice,
                3f, front, 10f, 6f, rear, 0f).Build();

            // ModSylSpiral and the voice fire on frame 2; the spiral's behaviour sits with
            // WyrmSpiral.
            exSpriteAnimClip spiralClip = Special(sh, "Spiral", "ModSylWyrmSpiral")
                .Ev(2, "ModSylSpiral").EvO(2, "AnimSound", voice, 0f).Ev(-1, "AnimRun")
                .Build();

            norms.Clear();
            norms.Add(Kit.Attack(normal, maceClip, 1.7f, 8f, 28f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, spiralClip, 0f, 0f, 80f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 10f);
        }

        // Blight Bellows: a lob (<c>ModSylLob</c>); the special pumps out three lanes
        // (<c>ModSylLane</c>).
        private static void BlightBellowsKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // The lob uses no effect index. The throw is the ModSylLob event on frame 2, fired
            // after input is turned off.
            exSpriteAnimClip lobClip = new ClipBuilder(sh, "Lob", "ModSylBellowsLob").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff").Ev(2, "ModSylLob")
                .EvO(2, "AnimSound", voice, 0f)
                .Ev(-1, "AnimRun").Build();

            // Built without Special, so input stays on under FreeFace while the bellows pumps.
            ClipBuilder pumpBuilder = new ClipBuilder(sh, "Pump", "ModSylBellowsPump").Once()
                .Ev(0, "AnimMoveStop").EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f);

            // Frame numbers, not effect indices: ModSylLane fires on frames 0, 3 and 6.
            int[] lanes = { 0, 3, 6 };

            for (int i = 0; i < lanes.Length; i++)
            {
                pumpBuilder.Ev(lanes[i], "ModSylLane");
            }

            // The sound is added after the lanes but is still pinned to frame 0.
            pumpBuilder.EvO(0, "AnimSound", voice, 0f)
                .Ev(-1, "AnimInputMultiplyStop").Ev(-1, "AnimRun");

            norms.Clear();
            norms.Add(Kit.Attack(normal, lobClip, 1.7f, 40f, 90f, 35f));
            Kit.SetSpecial(p, Kit.Attack(special, pumpBuilder.Build(), 0f, 0f, 65f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 18f);
        }

        // Carrion Queen: a stab; the special is a dive. The blurred idle and run clips go
        // to <see cref="QueenDrone"/>.
        private static void CarrionQueenKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            AttackData special = Kit.Special(p);

            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // Both queen effects set both hurt flags.
            int stab = Kit.AddEffect(p, SylveneFx.QueenStab, hurtPlayer: true, hurtEnemies: true,
                15f, 24f);

            int dive = Kit.AddEffect(p, SylveneFx.QueenDive, hurtPlayer: true, hurtEnemies: true,
                14f, 14f);

            exSpriteAnimClip stabClip = Kit.Melee(sh, "Stab", "ModSylQueenStab", voice,
                2f, stab, 20f).Build();

            // Special turns input off on frame 0; frame 1 turns it back on and frame 6 turns it
            // off again. The queen can steer during the 260 stick move from frame 2 to 6.
            exSpriteAnimClip diveClip = Special(sh, "Dive", "ModSylQueenDive")
                .Ev(1, "AnimInputOn")
                .EvF(2, "AnimMoveStick", 260f, 0f).Ev(2, "AnimAttack", dive, 0f).EvO(2, "AnimSound", voice, 0f)
                .Ev(6, "AnimMoveStop")
                .Ev(6, "AnimInputOff")
                .Ev(-1, "AnimRun").Build();

            norms.Clear();
            norms.Add(Kit.Attack(normal, stabClip, 1.4f, 10f, 26f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, diveClip, 0f, 20f, 75f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NormalAttackOnly);

            Strike.Feet(p, mark, 20f);

            // Either field is null when the sheet lacks the blur animation.
            QueenDrone.BlurIdle = Looped(sh, "IdleBlur", "ModSylQueenIdleBlur");
            QueenDrone.BlurRun = Looped(sh, "RunBlur", "ModSylQueenRunBlur");
        }

        // -------- minions ------------------------------------------------------

        // Sprout: a small spore puff.
        private static void SproutKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            int mark = Strike.Mark(p);

            int spore = Kit.AddEffect(p, SylveneFx.SproutPuff, hurtPlayer: false, hurtEnemies: false,
                7f, 5f);

            // A null voice is passed, so the sprout's shot carries no voice object.
            exSpriteAnimClip puffClip = Kit.Shot(sh, "Puff", "ModSproutPuff", 2, null, 0f, spore).Build();

            norms.Clear();
            // The prefab's own cooldown is kept, which is why this slot is known to be the
            // cooldown.
            norms.Add(Kit.Attack(normal, puffClip, normal.m_cooldown, 8f, 22f, 0f));
            Strike.Feet(p, mark, 5f);
            // Uses the MinionAI tuning helper from the Ossivar content namespace. The Sprout gets
            // no special and no attack order call.
            Content.Gods.Ossivar.MinionAI.Tune(p, 120f, 16f, 24f, 1.2f, 2f, 1.5f);
        }

        // Shambler: a spore puff and no special attack.
        private static void ShamblerKit(Player p, SpriteSheet sh)
        {
            List<AttackData> norms = Kit.Attacks(p);
            AttackData normal = norms[0];

            int mark = Strike.Mark(p);

            // Reuses the SporePuff effect the brood uses, at 6 and 8.
            int lash = Kit.AddEffect(p, SylveneFx.SporePuff, hurtPlayer: false, hurtEnemies: false,
                6f, 8f);

            exSpriteAnimClip squirmClip = Kit.Shot(sh, "Puff", "ModSylShamblerPuff", 2, null, 0f, lash).Build();

            norms.Clear();
            norms.Add(Kit.Attack(normal, squirmClip, 1f, 8f, 26f, 0f));
            // Turns off the special attack flag directly, since this kit never calls
            // Kit.SetSpecial.
            R.Set(p, "m_hasSpecialAttack", false);
            Strike.Feet(p, mark, 8f);
            // Same tuner as the sprout, with a different set of values.
            Content.Gods.Ossivar.MinionAI.Tune(p, 140f, 14f, 24f, 0.9f, 1.4f, 1.3f);
        }

        // Every brood monster leaves a seed when it dies.
        private static void FallowGround(GameObject go, Player p)
        {
            // Every entry in Monsters uses this hook, so every brood monster gets a seed death
            // spawn.
            Kit.AddDeathSpawn(p, SylveneFx.Seed, 0f);
            Strike.DeathAtFeet(p);
        }

        // A shambler bursts when it dies.
        private static void ShamblerBursts(GameObject go, Player p)
        {
            // Matches the expireFx Register gives the shambler's traits, so both paths use
            // ShamblerBurst.
            Kit.AddDeathSpawn(p, SylveneFx.ShamblerBurst, 0f);
            Strike.DeathAtFeet(p);
        }

        /// <summary>
        /// Call once at content load. Each step depends on the ones before it, so the order below
        /// matters.
        /// </summary>
        public static void Register()
        {
            // Runs first so the SylveneFx members that traits, kits and death spawns read are set
            // before anything else here.
            SylveneFx.Build();

            // Traits are registered for all twenty-one brood monsters before any of them is built.
            foreach (MonsterDef def in Monsters)
            {
                // Every brood monster gets SylveneMonster. The minions are handled separately and
                // do not get it.
                MonsterTraits traits = new MonsterTraits().Add<SylveneMonster>();

                Type sig;

                // Only ids listed in Signatures get a second behaviour; the other four keep
                // SylveneMonster alone.
                if (Signatures.TryGetValue(def.id, out sig))
                {
                    traits.behaviours.Add(sig);
                }

                // Registered under the def's prefab name, not its id.
                MonsterTraits.Register(def.PrefabName, traits);
            }

            // The sprout is built before the brood so that SylveneFx.SproutSpawner already exists
            // when RotMotherKit's def is built.
            Player sprout = MonsterFactory.Build(Sprout);
            // If the build returns null, SproutSpawner is not set here.
            if (sprout != null)
            {
                SylveneFx.SproutSpawner = FxKit.MinionSpawner(
                    "ModSproutSpawner", sprout.gameObject, "FxSylSproutBurst", "Play", 0.5f);
            }

            // The shambler's traits are registered before its build, matching the order used for
            // the brood.
            MonsterTraits.Register(Shambler.PrefabName,
                new MonsterTraits { lifetime = 4f, expireFx = SylveneFx.ShamblerBurst });

            // If this build returns null, ShamblerSpawner is not set here.
            Player shambler = MonsterFactory.Build(Shambler);
            if (shambler != null)
            {
                SylveneFx.ShamblerSpawner = FxKit.MinionSpawner(
                    "ModSylShamblerSpawner", shambler.gameObject, "FxSylSproutBurst", "Play", 0.5f);
            }

            // Builds every brood monster after both spawners exist. Return values are ignored.
            foreach (MonsterDef def in Monsters)
            {
                MonsterFactory.Build(def);
            }

            // Runs after the build loop, so every evolveTo id has a built def to link to.
            MonsterFactory.LinkEvolutions(Monsters);

            // Stored for RegisterIdol's delegate, which compares deities against it.
            s_deity = DeityFactory.Register(God);

            // Must follow the deity registration so that s_deity is set before the portrait lookup
            // is replaced.
            RegisterIdol();
            Strike.KeepAllScales();
        }

        /// <summary>
        /// Shows this god's gold idol in gold slots; every other slot falls back to the
        /// previous portrait lookup.
        /// </summary>
        private static void RegisterIdol()
        {
            // A missing clip ends the method below, so no lookup change happens without an idol.
            s_idol = SlotArt.Clip("DeityGoldIdolSylvene", "Idle", true);

            if (s_idol == null)
            {
                return;
            }

            // Captures the current lookup so the chain can fall back to it; this can also be null.
            Func<SlotTier, Deity, exSpriteAnimClip> prev = SlotGods.PortraitFor;

            // Replaces the global lookup with a delegate that wraps the previous one.
            SlotGods.PortraitFor = delegate(SlotTier tier, Deity perk)
            {
                // Matches either the stored deity by reference or any deity whose m_name equals
                // God.name. Only gold-tier slots are affected.
                if (tier == SlotTier.Gold && perk != null &&
                    (perk == s_deity || R.Get<string>(perk, "m_name") == God.name))
                {
                    return s_idol;
                }

                // Every other tier or deity goes to the previous lookup, or gets null when there
                // was none.
                return prev == null ? null : prev(tier, perk);
            };
        }
    }
}
