/*
 * Defines the Umbrael roster as data and wires it into the game during Register. Monsters is a
 * three-tier evolution tree: three starters at evolveCost 0, six middle forms at 2.5 and twelve
 * finals at 4.5 with no evolveTo. Each definition names a kit method that receives a player and
 * its sprite sheet, keeps the first existing attack as a template, clears the list and rebuilds it
 * from registered effect indices and ClipBuilder clips. Register then builds effects, registers
 * traits per prefab, builds the decoy prototype, all monsters and their evolution links, and hooks
 * attack-spawn events and the idol portrait. Several kits also fill static clip slots on behaviour
 * classes; these can be null when the sheet lacks that animation.
 */
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Umbrael
{
    public static class UmbraelPack
    {
        /// <summary>
        /// Short-lived minion that is kept out of Monsters. It therefore never goes through the
        /// per-monster traits loop or LinkEvolutions, and Register gives it a separate trait set
        /// with a lifetime and an expiry effect.
        /// </summary>
        public static readonly MonsterDef Decoy = new MonsterDef
        {
            id = "GlimmerDecoy", art = "UmbGlimmerDecoy",
            basePrefab = "EnemyTinyRatFodder", health = .6f, speedMult = 1.3f, kit = DecoyKit
        };

        /// <summary>
        /// Every evolveTo id names a later entry in this same list: 3 starters branch to 6 middle
        /// forms, which branch to 12 finals. God.startingMonsters repeats the three starter ids, so
        /// renaming an id means changing it in every place it is referenced, including the Quirks
        /// keys.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            new MonsterDef
            {
                // kit is assigned a method group, so each definition carries a callback of the
                // form (Player, SpriteSheet) that is run with the creature's player and sheet.
                id = "ShadeImp", art = "UmbShadeImp",
                basePrefab = "EnemyDarkServant", health = 3.5f,
                evolveCost = 0, evolveTo = new[] { "Twinned", "Nailshade" }, kit = ImpKit
            },
            new MonsterDef
            {
                id = "Glimmer", art = "UmbGlimmer",
                basePrefab = "EnemyFlyingEye_Dodge", health = 3f,
                evolveCost = 0, evolveTo = new[] { "Glassmoth", "Hourglass" }, kit = GlimmerKit
            },
            new MonsterDef
            {
                id = "GloomLurker", art = "UmbGloomLurker",
                basePrefab = "EnemyGiantSpider_Standard", health = 4f,
                evolveCost = 0, evolveTo = new[] { "MirrorWitch", "Gloamcoil" }, kit = LurkerKit
            },

            new MonsterDef
            {
                id = "Twinned", art = "UmbTwinned", basePrefab = "EnemyOrc", health = 7f,
                evolveCost = 2.5f, damageMult = .9f,
                evolveTo = new[] { "HollowKing", "Sundered" }, kit = TwinnedKit
            },
            new MonsterDef
            {
                id = "Nailshade", art = "UmbNailshade", basePrefab = "EnemyRatman", health = 6f,
                evolveCost = 2.5f, damageMult = 1.3f,
                evolveTo = new[] { "GlassSeraph", "Bristleback" }, kit = NailshadeKit
            },
            new MonsterDef
            {
                id = "MirrorWitch", art = "UmbMirrorWitch", basePrefab = "EnemyWitch",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "Unblinking", "GlassWidow" }, kit = WitchKit
            },
            new MonsterDef
            {
                id = "Gloamcoil", art = "UmbGloamcoil", basePrefab = "EnemyDemonSnake",
                health = 6.5f, evolveCost = 2.5f, damageMult = 1.2f,
                evolveTo = new[] { "EclipseWyrm", "Undertow" }, kit = GloamcoilKit
            },
            new MonsterDef
            {
                id = "Glassmoth", art = "UmbGlassmoth", basePrefab = "EnemyFlyingEye_Rapidfire",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "ArgusMoth", "Glitterswarm" }, kit = GlassmothKit
            },
            new MonsterDef
            {
                id = "Hourglass", art = "UmbHourglass", basePrefab = "EnemyFlyingEye_Dodge",
                health = 6f, speedMult = .9f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "Pendulum", "SandWraith" }, kit = HourglassKit
            },

            new MonsterDef
            {
                id = "EclipseWyrm", art = "UmbEclipseWyrm", basePrefab = "EnemySmallDragon",
                health = 14f, speedMult = .85f, evolveCost = 4.5f, damageMult = .9f, kit = WyrmKit
            },
            new MonsterDef
            {
                id = "HollowKing", art = "UmbHollowKing", basePrefab = "EnemyPriestess",
                health = 13.5f, evolveCost = 4.5f, kit = KingKit
            },
            new MonsterDef
            {
                id = "GlassSeraph", art = "UmbGlassSeraph", basePrefab = "EnemySkeletonPope",
                health = 12.5f, evolveCost = 4.5f, kit = SeraphKit
            },
            new MonsterDef
            {
                id = "Unblinking", art = "UmbUnblinking", basePrefab = "EnemyBeholder", health = 13f,
                evolveCost = 4.5f, damageMult = 1.2f, kit = EyeKit
            },
            new MonsterDef
            {
                id = "Sundered", art = "UmbSundered", basePrefab = "EnemyMinotaur", health = 13f,
                evolveCost = 4.5f, damageMult = 1.2f, kit = SunderedKit
            },
            new MonsterDef
            {
                id = "Bristleback", art = "UmbBristleback", basePrefab = "EnemyCapraDemon",
                health = 14f, speedMult = .9f, evolveCost = 4.5f, kit = BristlebackKit
            },
            new MonsterDef
            {
                id = "GlassWidow", art = "UmbGlassWidow", basePrefab = "EnemyGiantSpider_SpitWebs",
                health = 13.5f, evolveCost = 4.5f, damageMult = 1.1f, kit = WidowKit
            },
            new MonsterDef
            {
                id = "Undertow", art = "UmbUndertow", basePrefab = "EnemyDemonSnake", health = 13.5f,
                speedMult = .9f, evolveCost = 4.5f, damageMult = 1.2f, kit = UndertowKit
            },
            new MonsterDef
            {
                id = "ArgusMoth", art = "UmbArgusMoth", basePrefab = "EnemyFlyingEye_Red",
                health = 12.5f, speedMult = .9f, evolveCost = 4.5f, kit = ArgusKit
            },
            new MonsterDef
            {
                id = "Glitterswarm", art = "UmbGlitterswarm", basePrefab = "EnemyFlyingEye_Red",
                health = 12.5f, evolveCost = 4.5f, damageMult = 1.1f, kit = SwarmKit
            },
            new MonsterDef
            {
                id = "Pendulum", art = "UmbPendulum", basePrefab = "EnemyBeholder", health = 13.5f,
                evolveCost = 4.5f, damageMult = 1.1f, kit = PendulumKit
            },
            new MonsterDef
            {
                id = "SandWraith", art = "UmbSandWraith", basePrefab = "EnemySkeletonPope",
                health = 13f, speedMult = .9f, evolveCost = 4.5f, damageMult = 1.2f, kit = WraithKit
            },
        };

        /// <summary>
        /// Maps monster id to the behaviour type added to that creature's traits in Register.
        /// Glimmer and Glassmoth have no entry and get only the shared echo traits, because the
        /// lookup uses TryGetValue and a missing key is simply skipped.
        /// </summary>
        static readonly Dictionary<string, System.Type> Quirks = new Dictionary<string, System.Type>
        {
            { "ShadeImp", typeof(ImpQuickShadow) }, { "GloomLurker", typeof(LurkerEyes) },
            { "Twinned", typeof(TwinnedCrossed) }, { "Nailshade", typeof(NailshadeNarrowing) },
            { "MirrorWitch", typeof(WitchLookingGlass) }, { "Gloamcoil", typeof(GloamcoilDusk) },
            { "Hourglass", typeof(HourglassRewind) }, { "HollowKing", typeof(KingCrown) },
            { "Sundered", typeof(SunderedTorn) }, { "GlassSeraph", typeof(SeraphLight) },
            { "Bristleback", typeof(BristlePincushion) }, { "Unblinking", typeof(UnblinkingEye) },
            { "GlassWidow", typeof(WidowBrittle) }, { "EclipseWyrm", typeof(WyrmEclipse) },
            { "Undertow", typeof(UndertowLurk) }, { "ArgusMoth", typeof(ArgusEyes) },
            { "Glitterswarm", typeof(SwarmSurge) }, { "Pendulum", typeof(PendulumClock) },
            { "SandWraith", typeof(WraithHeldTime) },
        };

        /// <summary>
        /// Returns the builder unbuilt, with input switched off and movement stopped on frame 0, so
        /// callers can chain more events before calling Build themselves. Every special clip in
        /// this file starts from this helper except the ones that build their own clip with free
        /// facing during the wind-up.
        /// </summary>
        static ClipBuilder Special(SpriteSheet sh, string anim, string clip) =>
            new ClipBuilder(sh, anim, clip).Once().Ev(0, "AnimInputOff")
                .Ev(0, "AnimMoveStop");

        /// <summary>
        /// Yields null rather than throwing when the sheet has no such animation. Callers that
        /// store the result in static slots therefore have to test for null, as SunderedKit does
        /// before using its clips.
        /// </summary>
        static exSpriteAnimClip Looped(SpriteSheet sh, string anim, string clip) =>
            sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Loop().Build() : null;

        /// <summary>
        /// Same null-on-missing rule as Looped, but the clip plays once instead of looping.
        /// </summary>
        static exSpriteAnimClip Once(SpriteSheet sh, string anim, string clip) =>
            sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Once().Build() : null;

        /// <summary>
        /// Every kit follows one shape: read the player's attack list, special, voice and effect
        /// state first, register effects to get their indices, build clips whose frame events refer
        /// to those indices, then clear the list and add the new attacks.
        /// </summary>
        static void ImpKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            // The template attack is read before attacks.Clear() further down. Reading it after
            // the clear would fail on an empty list, and every Kit.Attack call below passes it as
            // the base.
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            // Strike.Mark is taken before any effect is registered, and the value goes to
            // Strike.Feet as the kit's last step.
            var mark = Strike.Mark(p);

            // The returned int is the effect's index, which later clip events and Kit.Melee use to
            // refer to it. claw2 differs from claw only in its seventh argument (14f against 0).
            int claw = Kit.AddEffect(p, UmbraelFx.ImpClaw, true, false, 4f, 7, 0, float.NaN,
                global::DamageEffectData.eSpawnPoint.None);
            int claw2 = Kit.AddEffect(p, UmbraelFx.ImpClaw, true, false, 4f, 7, 14f, float.NaN,
                global::DamageEffectData.eSpawnPoint.None);
            // Kit.Melee takes hits as groups of three after the voice: a frame, an effect index
            // and a number. Here claw lands on frame 2 with 60f and claw2 on frame 4 with 40f.
            var rake = Kit.Melee(sh, "Rake", "ModImpRake", voice,
                2, claw, 60f, 4, claw2, 40f).Build();

            // Invincibility runs from frame 1 to 7 and collision is off from 2 to 6, with the
            // shadow hidden over the same span. Each off or start event has a matching on or stop
            // event later in the clip, so moving one frame means moving its partner too.
            var step = Special(sh, "Step", "ModImpStep")
                .Ev(1, "AnimStartInvincibility").Ev(2, "AnimCollideOff")
                .EvF(2, "AnimShadowAlpha", 0f).Ev(4, "ModUmbSmokeStep")
                .EvO(4, "AnimSound", voice).Ev(6, "AnimCollideOn")
                .EvF(6, "AnimShadowAlpha", 1f).Ev(7, "AnimStopInvincibility")
                .Ev(-1, "AnimRun").Build();

            // Drops the creature's base attacks. From here on the list holds only what this kit
            // adds, and melee still holds the old first entry as the template.
            attacks.Clear();
            attacks.Add(Kit.Attack(melee, rake, 1.1f, 8, 22));
            // Specials pass 0 where regular attacks pass a positive first number. The last
            // argument to SetSpecial rises with tier in this file: 5 to 5.5 for starters, 5 to 6.5
            // for middle forms, 7 to 7.5 for finals.
            Kit.SetSpecial(p, Kit.Attack(special, step, 0, 35, 90), 5.5f);
            // Kits that end with a single attack, or with two like KingKit and WyrmKit, use Random
            // order. The three-attack kits use Cycle with an extra value.
            Kit.Order(p, global::Attacks.eAttackOrderType.Random);
            Strike.Feet(p, mark, 7);
        }

        /// <summary>
        /// A ranged starter: one shard shot and a special that fires the ModMirrorImage event on
        /// frame 3.
        /// </summary>
        static void GlimmerKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            // Shot effects pass false for both flags, while the melee effects above pass true for
            // the first one.
            int shard = Kit.AddEffect(p, UmbraelFx.MirrorShard, false, false, 4f, 9);
            var shot = Kit.Shot(sh, "Shard", "ModGlimmerShard", 2, voice, 0, shard).Build();

            // Its sound is tied to the same frame as the image event, so the two stay in sync if
            // the frame changes.
            var split = Special(sh, "Split", "ModGlimmerSplit")
                .Ev(3, "ModMirrorImage").EvO(3, "AnimSound", voice)
                .Ev(-1, "AnimRun").Build();

            attacks.Clear();
            // Ranged Kit.Attack calls take one more integer than melee ones (45, 100f, 40 here
            // against 8, 22 for the imp).
            attacks.Add(Kit.Attack(melee, shot, 1.3f, 45, 100f, 40));
            Kit.SetSpecial(p, Kit.Attack(special, split, 0, 30, 160f, 30), 5);
            Kit.Order(p, global::Attacks.eAttackOrderType.Random);
            Strike.Feet(p, mark, 9);
        }

        /// <summary>
        /// Kit for the Decoy minion. It takes no special or voice, and its shot passes null for the
        /// voice, so it makes no sound.
        /// </summary>
        static void DecoyKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var mark = Strike.Mark(p);

            // Uses RingShard rather than the Glimmer's MirrorShard, so the two shots can be
            // changed on their own.
            int shard = Kit.AddEffect(p, UmbraelFx.RingShard, false, false, 4f, 9);
            var shot = Kit.Shot(sh, "Shard", "ModDecoyShard", 2, null, 0, shard).Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, shot, 1.6f, 40, 110f, 30));
            // DecoyBurst is also the expiry effect set on this minion's traits in Register, so the
            // same effect plays when the decoy dies and when it expires.
            Kit.AddDeathSpawn(p, UmbraelFx.DecoyBurst);
            Strike.Feet(p, mark, 9);
            // Runs after Strike.Feet, and only this kit calls it.
            Strike.DeathAtFeet(p);
        }

        /// <summary>
        /// The first existing effect is reused as the state for both bite effects, so they share
        /// whatever the base prefab's first effect carries.
        /// </summary>
        static void LurkerKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            // Indexes the player's current effects before any AddEffect call in this kit, so it
            // refers to the base prefab's effect and not one added here.
            var state = Kit.Effects(p)[0];
            var mark = Strike.Mark(p);

            int bite = Kit.AddEffect(p, UmbraelFx.LurkerBite, true, true, 12f, 5f, 0, float.NaN,
                global::DamageEffectData.eSpawnPoint.None, state);
            Kit.AddEffect(p, UmbraelFx.LurkerAmbush, true, true, 12f, 5f, 0, float.NaN,
                global::DamageEffectData.eSpawnPoint.None, state);
            // Darkness is the only effect here fired by the Gloom special, on frame 3.
            int dark = Kit.AddEffect(p, UmbraelFx.Darkness, false, false, 10f, .01f);

            // Facing stays free during frames 0 to 2, then input turns off and the creature moves
            // from frame 3 to 4. ModAmbush carries the bite index as its argument, not a plain
            // AnimAttack.
            var ambush = new ClipBuilder(sh, "Ambush", "ModLurkerAmbush").Once()
                .EvF(0, "AnimInputMultiplyFreeFace").Ev(2, "AnimInputMultiplyStop")
                .Ev(2, "AnimInputOff").EvF(3, "AnimMoveStick", 110).Ev(3, "ModAmbush", bite)
                .EvO(3, "AnimSound", voice).Ev(4, "AnimMoveStop")
                .Ev(-1, "AnimRun").Build();
            var gloom = Special(sh, "Gloom", "ModLurkerGloom")
                .Ev(3, "AnimAttack", dark).EvO(3, "AnimSound", voice)
                .Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, ambush, 1.2f, 12, 30));
            Kit.SetSpecial(p, Kit.Attack(special, gloom, 0, 0, 80), 5.5f);
            Kit.Order(p, global::Attacks.eAttackOrderType.Random);
            Strike.Feet(p, mark, 5);
        }

        /// <summary>
        /// Three cuts with rising cost (.35, .35, 1.7), played in Cycle order, plus a swap special
        /// that lunges and hits with the swap effect.
        /// </summary>
        static void TwinnedKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            // As in LurkerKit, the base prefab's first effect is passed as state to all three cut
            // effects.
            var state = Kit.Effects(p)[0];
            var mark = Strike.Mark(p);

            int hit = Kit.AddEffect(p, UmbraelFx.TwinCut, true, false, 8, 12, 0, float.NaN,
                global::DamageEffectData.eSpawnPoint.None, state);
            // Mirror of hit: the first number's sign is flipped (-8 against 8) and the seventh
            // argument is 180f against 0.
            int hit2 = Kit.AddEffect(p, UmbraelFx.TwinCut, true, false, -8, 12, 180f,
                float.NaN, global::DamageEffectData.eSpawnPoint.None, state);
            int swap = Kit.AddEffect(p, UmbraelFx.TwinSwapCut, true, false, 8, 12, 0, float.NaN,
                global::DamageEffectData.eSpawnPoint.None, state);

            var cut = Kit.Melee(sh, "Cut", "ModTwinnedCut", voice,
                2, hit, 60f, 4, hit2, 0).Build();
            // Passing null for the voice leaves this follow-up silent, so the sound plays only on
            // the first and last cuts of the cycle.
            var reap = Kit.Melee(sh, "Cut", "ModTwinnedCut2", null,
                2, hit, 70f, 4, hit2, 0).Speed(1.1f).Build();
            // A third group adds the swap effect on frame 5 after the two cuts on 2 and 4, and the
            // slower Speed(.9f) stretches the clip to fit it.
            var cross = Kit.Melee(sh, "Cut", "ModTwinnedCross", voice,
                2, hit, 120f, 4, hit2, 0, 5, swap, 40f).Speed(.9f).Build();
            // The swap event and its sound fire on frame 3. The lunge starts on 6 with
            // AnimMoveStick 50 and the swap hit, and stops on 7.
            var swapC = Special(sh, "Swap", "ModTwinnedSwap")
                .Ev(3, "ModUmbTwinSwap").EvO(3, "AnimSound", voice)
                .EvF(6, "AnimMoveStick", 50).Ev(6, "AnimAttack", swap).Ev(7, "AnimMoveStop")
                .Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, cut, .35f, 10, 28));
            attacks.Add(Kit.Attack(melee, reap, .35f, 10, 30));
            attacks.Add(Kit.Attack(melee, cross, 1.7f, 12, 44));
            Kit.SetSpecial(p, Kit.Attack(special, swapC, 0, 40, 150), 6.5f);
            // Cycle with .55f. The same value appears in the other melee-cycle kits (Gloamcoil,
            // Widow, Undertow, Swarm), while the ranged ones use .6f.
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .55f);
            Strike.Feet(p, mark, 12);
        }

        /// <summary>
        /// Builds three fling variants that narrow from a wide to a tight spread, plus a pin
        /// special. It also stores matching idle and run clips for NailshadeNarrowing.
        /// </summary>
        static void NailshadeKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            // tags and cones are read by the same index: i=0 gives clip ModNailshadeFling with
            // ±15, i=1 ModNailshadeFlingMid with ±10, i=2 ModNailshadeFlingTight with ±5.
            var tags = new[] { "", "Mid", "Tight" };
            var cones = new[] { 15f, 10f, 5f };
            var flings = new List<exSpriteAnimClip>();
            for (int i = 0; i < 3; i++)
            {
                // The centre nail passes .01f, the same near-zero centre used by the other fans in
                // this file. The two side nails take +cone and -cone.
                int a = Kit.AddEffect(p, UmbraelFx.Nail, false, false, 10, 13, .01f);
                int b = Kit.AddEffect(p, UmbraelFx.Nail, false, false, 10, 13, cones[i]);
                int c = Kit.AddEffect(p, UmbraelFx.Nail, false, false, 10, 13, -cones[i]);
                // Each iteration registers three new effects, so nine nail effects exist in total
                // and each fling owns its own trio.
                flings.Add(Kit.Shot(sh, "Fling" + tags[i], "ModNailshadeFling" + tags[i],
                    2, voice, 0, a, b, c).Build());
            }

            int pin = Kit.AddEffect(p, UmbraelFx.Pin, false, false, 10, 14);
            int rake = Kit.AddEffect(p, UmbraelFx.NailRake, true, false, 9, 9);
            // Pin hits on frame 3, then the creature is invincible, without collision and with its
            // shadow hidden from frame 4 to 6 around ModUmbPinPounce. It moves and rakes on frame
            // 7 and stops on 8.
            var pinC = new ClipBuilder(sh, "Pin", "ModNailshadePin").Once()
                .EvF(0, "AnimInputMultiplyFreeFace").Ev(3, "AnimInputMultiplyStop")
                .Ev(3, "AnimInputOff").Ev(3, "AnimAttack", pin).EvO(3, "AnimSound", voice)
                .Ev(4, "AnimMoveStop").Ev(4, "AnimStartInvincibility").Ev(4, "AnimCollideOff")
                .EvF(4, "AnimShadowAlpha", 0f).Ev(6, "ModUmbPinPounce").Ev(6, "AnimCollideOn")
                .EvF(6, "AnimShadowAlpha", 1).Ev(6, "AnimStopInvincibility")
                .EvF(7, "AnimMoveStick", 50).Ev(7, "AnimAttack", rake).Ev(8, "AnimMoveStop")
                .Ev(-1, "AnimRun").Build();

            attacks.Clear();
            foreach (var fling in flings)
            {
                // Adds the three flings as separate attacks with identical numbers; they differ
                // only in their clips and spreads.
                attacks.Add(Kit.Attack(melee, fling, 1.3f, 30, 90, 25));
            }
            Kit.SetSpecial(p, Kit.Attack(special, pinC, 0, 30, 130), 6);
            Kit.Order(p, global::Attacks.eAttackOrderType.Random);
            Strike.Feet(p, mark, 13);

            // Slot 0 is left null, and slots 1 and 2 line up with the Mid and Tight tags. Either
            // slot may also be null if the sheet lacks that animation, because Looped returns null
            // then.
            NailshadeNarrowing.Idles =
                new[] { null, Looped(sh, "IdleMid", "ModNailshadeIdleMid"), Looped(sh, "IdleTight", "ModNailshadeIdleTight") };
            NailshadeNarrowing.Runs =
                new[] { null, Looped(sh, "RunMid", "ModNailshadeRunMid"), Looped(sh, "RunTight", "ModNailshadeRunTight") };
        }

        /// <summary>
        /// Single bolts alternate with a three-bolt spread in Cycle order. The special fires the
        /// ModUmbStandingMirror event.
        /// </summary>
        static void WitchKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            // The side bolts differ from the centre only in their seventh argument, -18f and 18f.
            int bolt = Kit.AddEffect(p, UmbraelFx.ReflectBolt, false, false, 11, 16);
            int boltL = Kit.AddEffect(p, UmbraelFx.ReflectBolt, false, false, 11, 16, -18f);
            int boltR = Kit.AddEffect(p, UmbraelFx.ReflectBolt, false, false, 11, 16, 18f);
            var hurl = Kit.Shot(sh, "Reflect", "ModWitchReflect", 3, voice, 0, bolt).Build();
            var hurl2 = Kit.Shot(sh, "Reflect", "ModWitchReflect2", 3, null, 0, bolt).Speed(1.15f).Build();
            // Fires boltL, bolt and boltR with .04f instead of 0 before the indices, and
            // Speed(.85f) slows the clip.
            var hall = Kit.Shot(sh, "Reflect", "ModWitchHall", 3, voice, .04f,
                boltL, bolt, boltR).Speed(.85f).Build();
            var mirror = Special(sh, "Mirror", "ModWitchMirror")
                .Ev(3, "ModUmbStandingMirror").EvO(3, "AnimSound", voice)
                .Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, hurl, .4f, 55, 120f, 40));
            attacks.Add(Kit.Attack(melee, hurl2, .4f, 55, 120f, 40));
            attacks.Add(Kit.Attack(melee, hall, 1.9f, 40, 110f, 40));
            Kit.SetSpecial(p, Kit.Attack(special, mirror, 0, 30, 120, 20), 6.5f);
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .6f);
            Strike.Feet(p, mark, 16);
        }

        /// <summary>
        /// Three strikes, the last of which also fires the pool effect on frames 1 and 5, and a
        /// slither special that drops pools on frames 2, 4 and 6.
        /// </summary>
        static void GloamcoilKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            int hit = Kit.AddEffect(p, UmbraelFx.CoilBite, true, true, 14f, 10f);
            int slither = Kit.AddEffect(p, UmbraelFx.CoilSlither, true, true, 4f, 4f);
            // Registered once and referenced by index from two clips, so changing its arguments
            // changes the pools in both the Dusk strike and the slither.
            int pool = Kit.AddEffect(p, UmbraelFx.GloamPool, false, false, -6f, .01f);

            var strike = Kit.Melee(sh, "Strike", "ModGloamcoilStrike", voice,
                3, hit, 70f).Build();
            var strike2 = Kit.Melee(sh, "Strike", "ModGloamcoilStrike2", null,
                3, hit, 80f).Speed(1.1f).Build();
            // Extra frame events can be chained after Kit.Melee's own hit on frame 3, here pool on
            // frames 1 and 5.
            var strike3 = Kit.Melee(sh, "Strike", "ModGloamcoilDusk", voice,
                3, hit, 130f).Speed(.9f).Ev(1, "AnimAttack", pool).Ev(5, "AnimAttack", pool).Build();
            // Uses AnimMove 230 where the other dashes use AnimMoveStick. The slither hit and the
            // first pool share frame 2 with the sound.
            var slide = new ClipBuilder(sh, "Slither", "ModGloamcoilSlither").Once()
                .EvF(0, "AnimInputMultiplyFreeFace").Ev(1, "AnimInputMultiplyStop")
                .Ev(1, "AnimInputOff").EvF(2, "AnimMove", 230).Ev(2, "AnimAttack", slither)
                .Ev(2, "AnimAttack", pool).EvO(2, "AnimSound", voice).Ev(4, "AnimAttack", pool)
                .Ev(6, "AnimMoveStop").Ev(6, "AnimAttack", pool).Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, strike, .35f, 12, 30));
            attacks.Add(Kit.Attack(melee, strike2, .35f, 12, 32));
            attacks.Add(Kit.Attack(melee, strike3, 1.7f, 14, 46));
            Kit.SetSpecial(p, Kit.Attack(special, slide, 0, 25, 85), 6);
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .55f);
            Strike.Feet(p, mark, 9);
        }

        /// <summary>
        /// Two scale pairs, a five-way shower and a glitter-dust special, played in Cycle order.
        /// </summary>
        static void GlassmothKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            // The pair sits at +9 and -9, so both scales fly off-centre with no middle shot.
            int scaleL = Kit.AddEffect(p, UmbraelFx.MothScale, false, false, 8, 12, 9f);
            int scaleR = Kit.AddEffect(p, UmbraelFx.MothScale, false, false, 8, 12, -9f);
            int glitter = Kit.AddEffect(p, UmbraelFx.Glitter, false, false, 10, 4f);
            var shower = new List<int>();
            // Five spread values: -30, -15, near-zero .01, 15 and 30. Each adds a new effect, so
            // the shower owns five indices apart from the pair.
            foreach (var cone in new[] { -30f, -15f, .01f, 15f, 30f })
            {
                shower.Add(Kit.AddEffect(p, UmbraelFx.MothScale, false, false, 8, 12, cone));
            }

            var fan = Kit.Shot(sh, "Scales", "ModGlassmothScales", 2, voice, 0, scaleL, scaleR).Build();
            var fan2 = Kit.Shot(sh, "Scales", "ModGlassmothScales2", 2, null, 0, scaleL, scaleR).Speed(1.15f).Build();
            // ToArray turns the collected indices into the effect arguments. The .05f before them
            // and Speed(.85f) set this heavier variant apart from the two fans.
            var shower2 = Kit.Shot(sh, "Scales", "ModGlassmothShower", 2, voice, .05f,
                shower.ToArray()).Speed(.85f).Build();
            // The special reuses Kit.Shot on the Dust animation with frame 3, so it is built as a
            // shot rather than through Special.
            var dust = Kit.Shot(sh, "Dust", "ModGlassmothDust", 3, voice, 0, glitter).Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, fan, .4f, 40, 95f, 35));
            attacks.Add(Kit.Attack(melee, fan2, .4f, 40, 95f, 35));
            attacks.Add(Kit.Attack(melee, shower2, 1.8f, 35, 90f, 35));
            Kit.SetSpecial(p, Kit.Attack(special, dust, 0, 20, 90, 20), 6f);
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .6f);
            Strike.Feet(p, mark, 12);
        }

        /// <summary>
        /// Two shard shots and a heavier finishing shard, with a rewind special that fires
        /// ModUmbRewindMark on frame 1. The Snap clip is kept for HourglassRewind.
        /// </summary>
        static void HourglassKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            int grain = Kit.AddEffect(p, UmbraelFx.SandShard, false, false, 5f, 16);
            var shot = Kit.Shot(sh, "Shard", "ModHourglassShard", 2, voice, 0, grain).Build();
            var shot2 = Kit.Shot(sh, "Shard", "ModHourglassShard2", 2, null, 0, grain)
                .Speed(1.15f).Build();
            // FxKit.Finisher wraps SandShard under the new name ModSandShardGrain together with a
            // status fetched by name, and the result is registered like any other effect. grain
            // and grain6 are therefore two separate indices.
            int grain6 = Kit.AddEffect(p, FxKit.Finisher(UmbraelFx.SandShard, "ModSandShardGrain",
                    1.6f, 1.2f, FxFactory.GetStatus("StatusLavaSteveGoo"), 1, null, .75f, null, 18f),
                false, false, 5f, 16);
            var sharp = Kit.Shot(sh, "Shard", "ModHourglassLastGrain", 2, voice, 0, grain6)
                .Speed(.85f).Build();
            // The mark event and its sound are both on frame 1, the earliest special event in this
            // file.
            var rewind = Special(sh, "Rewind", "ModHourglassRewind")
                .Ev(1, "ModUmbRewindMark").EvO(1, "AnimSound", voice).Ev(-1, "AnimRun")
                .Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, shot, .4f, 45, 100f, 35));
            attacks.Add(Kit.Attack(melee, shot2, .4f, 45, 100f, 35));
            attacks.Add(Kit.Attack(melee, sharp, 1.8f, 45, 100f, 35));
            Kit.SetSpecial(p, Kit.Attack(special, rewind, 0, 0, 140), 6);
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .6f);
            Strike.Feet(p, mark, 16);

            // Once returns null when the sheet has no Snap animation, so HourglassRewind.SnapClip
            // can be null.
            HourglassRewind.SnapClip = Once(sh, "Snap", "ModHourglassSnap");
        }

        /// <summary>
        /// Two cleaves on different animations, Cleave and CleaveBare, with the same effect and
        /// numbers, plus a crown-throw special. The bare idle and run clips go to KingCrown.
        /// </summary>
        static void KingKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            int cleave = Kit.AddEffect(p, UmbraelFx.KingCleave, true, false, 10, 16);
            var hit = Kit.Melee(sh, "Cleave", "ModKingCleave", voice, 4, cleave, 70).Build();
            // Same cleave index and frame as hit, so the two attacks differ only in the animation
            // played.
            var hit2 = Kit.Melee(sh, "CleaveBare", "ModKingCleaveBare", voice,
                4, cleave, 70).Build();
            var throwC = Special(sh, "Throw", "ModKingThrow")
                .Ev(4, "ModUmbThrowCrown").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun")
                .Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, hit, 1.5f, 16, 38));
            attacks.Add(Kit.Attack(melee, hit2, 1.5f, 16, 38));
            Kit.SetSpecial(p, Kit.Attack(special, throwC, 0, 30, 110), 7);
            Kit.Order(p, global::Attacks.eAttackOrderType.Random);
            Strike.Feet(p, mark, 16);

            // Either slot is null when the sheet lacks the animation.
            KingCrown.BareIdle = Looped(sh, "IdleBare", "ModKingIdleBare");
            KingCrown.BareRun = Looped(sh, "RunBare", "ModKingRunBare");
        }

        /// <summary>
        /// Builds the cut and rejoin kit, then swaps the player's idle and run animations to the
        /// solo clips when the sheet has them.
        /// </summary>
        static void SunderedKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            int scissor = Kit.AddEffect(p, UmbraelFx.Scissor, true, false, 8, 14);
            // ModUmbPaleCut fires on frame 2, one frame before the scissor hit on frame 3.
            var cut = Kit.Melee(sh, "Cross", "ModSunderedCross", voice,
                3, scissor, 60f).Ev(2, "ModUmbPaleCut").Build();
            // ModUmbRejoinSet runs on frame 0, before ModUmbRejoin on frame 2, so the set step
            // always comes first within the clip.
            var rejoin = Special(sh, "Rejoin", "ModSunderedRejoin")
                .Ev(0, "ModUmbRejoinSet").Ev(2, "ModUmbRejoin").EvO(2, "AnimSound", voice)
                .Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, cut, 1.3f, 12, 30));
            // This Kit.Attack takes an extra trailing 0 compared with the other melee specials.
            Kit.SetSpecial(p, Kit.Attack(special, rejoin, 0, 0, 45, 0), 7);
            Kit.Order(p, global::Attacks.eAttackOrderType.Random);
            Strike.Feet(p, mark, 14);

            // The same clips are stored on SunderedTorn and written to the player below, so both
            // refer to the same objects.
            SunderedTorn.SoloIdle = Looped(sh, "IdleSolo", "ModSunderedIdleSolo");
            SunderedTorn.SoloRun = Looped(sh, "RunSolo", "ModSunderedRunSolo");
            // The fields are written through Util.R.Set only when a clip was found. Otherwise the
            // base prefab's idle and run animations stay in place rather than being replaced with
            // null.
            if (SunderedTorn.SoloIdle != null)
            {
                Util.R.Set(p, "m_animationIdle", SunderedTorn.SoloIdle);
            }
            if (SunderedTorn.SoloRun != null)
            {
                Util.R.Set(p, "m_animationRun", SunderedTorn.SoloRun);
            }
        }

        /// <summary>
        /// Feather fans in Cycle order, an eight-feather ring as the heavy attack and a five-way
        /// prism special.
        /// </summary>
        static void SeraphKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            var cones = new List<int>();
            // Three values at -14, .01 and 14, with 12 as the first number. The ring below uses 0
            // there instead.
            foreach (var cone in new[] { -14f, .01f, 14f })
            {
                cones.Add(Kit.AddEffect(p, UmbraelFx.Feather, false, false, 12, 20, cone));
            }
            var prism = new List<int>();
            foreach (var cone in new[] { -30f, -15f, .01f, 15f, 30f })
            {
                prism.Add(Kit.AddEffect(p, UmbraelFx.PrismFeather, false, false, 12, 20, cone));
            }

            var halo = new List<int>();
            // i*45f + .01f gives .01, 45.01, 90.01 and so on up to 315.01: eight directions evenly
            // spaced around a full turn.
            for (int i = 0; i < 8; i++)
            {
                halo.Add(Kit.AddEffect(p, UmbraelFx.Feather, false, false, 0, 20,
                    i * 45f + .01f));
            }

            var fan = Kit.Shot(sh, "Feathers", "ModSeraphFeathers", 3, voice, 0,
                cones.ToArray()).Build();
            var fan2 = Kit.Shot(sh, "Feathers", "ModSeraphFeathers2", 3, null, 0,
                cones.ToArray()).Speed(1.15f).Build();
            var ring = Kit.Shot(sh, "Feathers", "ModSeraphHalo", 3, voice, 0,
                halo.ToArray()).Speed(.85f).Build();
            // The prism uses frame 5 and .03f before its five indices, while the fans use frame 3
            // and 0.
            var prismC = Kit.Shot(sh, "Prism", "ModSeraphPrism", 5, voice, .03f,
                prism.ToArray()).Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, fan, .45f, 50, 110f, 40));
            attacks.Add(Kit.Attack(melee, fan2, .45f, 50, 110f, 40));
            // The ring passes 0 and 70 where the fans pass 50 and 110f.
            attacks.Add(Kit.Attack(melee, ring, 2f, 0, 70, 20));
            Kit.SetSpecial(p, Kit.Attack(special, prismC, 0, 30, 130, 20), 7);
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .6f);
            Strike.Feet(p, mark, 20);
        }

        /// <summary>
        /// Quill lobs in Cycle order and a shake special that fires six nails in a staggered burst
        /// on frame 3.
        /// </summary>
        static void BristlebackKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            var fan = new List<int>();
            foreach (var cone in new[] { -22f, .01f, 22f })
            {
                fan.Add(Kit.AddEffect(p, UmbraelFx.Quill, false, false, 2f, 3, cone));
            }
            var nails = new List<int>();
            // Directions 70, 110 and 150 and their negatives give three nails on each side, with
            // none straight ahead or behind.
            foreach (var dir in new[] { 70f, 110f, 150f, -70f, -110f, -150f })
            {
                nails.Add(Kit.AddEffect(p, UmbraelFx.ShakeNail, false, false, 0, 10, dir));
            }
            var spray = new List<int>();
            foreach (var cone in new[] { -40f, -20f, .01f, 20f, 40f })
            {
                spray.Add(Kit.AddEffect(p, UmbraelFx.Quill, false, false, 2f, 3, cone));
            }

            var lob = Kit.Shot(sh, "Lob", "ModBristleLob", 3, voice, .05f, fan.ToArray()).Build();
            var lob2 = Kit.Shot(sh, "Lob", "ModBristleLob2", 3, null, .05f, fan.ToArray())
                .Speed(1.1f).Build();
            var sprayC = Kit.Shot(sh, "Lob", "ModBristleSpray", 3, voice, .04f,
                spray.ToArray()).Speed(.85f).Build();
            // The builder is kept unbuilt here so the loop can add one event per nail. Build is
            // called later, inside SetSpecial.
            var shakeC = Special(sh, "Shake", "ModBristleShake");
            // The fourth argument staggers the nails on the same frame by i*.03f: 0, .03, .06,
            // .09, .12 and .15 for the six nails.
            for (int i = 0; i < nails.Count; i++)
            {
                shakeC.Ev(3, "AnimAttack", nails[i], i * .03f);
            }
            shakeC.EvO(3, "AnimSound", voice).Ev(-1, "AnimRun");

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, lob, .45f, 25, 70f, 15));
            attacks.Add(Kit.Attack(melee, lob2, .45f, 25, 70f, 15));
            attacks.Add(Kit.Attack(melee, sprayC, 2f, 20, 65f, 15));
            // shakeC.Build() runs here, after every event has been added. Calling it earlier would
            // leave the later events out of the clip.
            Kit.SetSpecial(p, Kit.Attack(special, shakeC.Build(), 0, 0, 45), 7);
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .6f);
            Strike.Feet(p, mark, 10);
        }

        /// <summary>
        /// Single gaze beams and a three-beam sweep in Cycle order, with a blackout special. The
        /// shut and crack clips are kept for UnblinkingEye.
        /// </summary>
        static void EyeKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            int beam = Kit.AddEffect(p, UmbraelFx.GazeBeam, true, false, 9, 18);
            int beamL = Kit.AddEffect(p, UmbraelFx.GazeBeam, true, false, 9, 18, -26f);
            int beamR = Kit.AddEffect(p, UmbraelFx.GazeBeam, true, false, 9, 18, 26f);
            var stare = Kit.Shot(sh, "Gaze", "ModEyeGaze", 3, voice, 0, beam).Build();
            var stare2 = Kit.Shot(sh, "Gaze", "ModEyeGaze2", 3, null, 0, beam).Speed(1.1f).Build();
            // The sweep passes .12f before beamL, beam and beamR, the largest such value in this
            // file, and plays at Speed(.8f).
            var sweep = Kit.Shot(sh, "Gaze", "ModEyeSweep", 3, voice, .12f,
                beamL, beam, beamR).Speed(.8f).Build();
            // The sound comes on frame 1, three frames before ModUmbLightsOut on frame 4.
            var blackout = Special(sh, "Blackout", "ModEyeBlackout").EvO(1, "AnimSound", voice)
                .Ev(4, "ModUmbLightsOut").Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, stare, .45f, 20, 55f, 15));
            attacks.Add(Kit.Attack(melee, stare2, .45f, 20, 55f, 15));
            attacks.Add(Kit.Attack(melee, sweep, 2f, 15, 55f, 15));
            Kit.SetSpecial(p, Kit.Attack(special, blackout, 0, 0, 80), 7.5f);
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .6f);
            Strike.Feet(p, mark, 18);

            // ShutClip loops and CrackClip plays once, and either is null if the sheet lacks the
            // animation.
            UnblinkingEye.ShutClip = Looped(sh, "Shut", "ModEyeShut");
            UnblinkingEye.CrackClip = Once(sh, "Crack", "ModEyeCrack");
        }

        /// <summary>
        /// Two fang bites and a frenzy that ends in a venom finisher, plus a web special that fires
        /// ModUmbGlazeWeb.
        /// </summary>
        static void WidowKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            int bite = Kit.AddEffect(p, UmbraelFx.WidowFang, true, false, 12, 7);
            var hit = Kit.Melee(sh, "Fang", "ModWidowFang", voice, 3, bite, 50f).Build();
            var hit2 = Kit.Melee(sh, "Fang", "ModWidowFang2", null, 3, bite, 60f)
                .Speed(1.1f).Build();
            // Like grain6 in HourglassKit, this is a new effect wrapping WidowFang with a status
            // looked up by name. It gets its own index, apart from bite.
            int venom = Kit.AddEffect(p, FxKit.Finisher(UmbraelFx.WidowFang, "ModWidowFangVenom",
                    1f, 1.1f, FxFactory.GetStatus("StatusPoisoned"), 1, null, 1, null, 18f),
                true, false, 12, 7);
            // The bite lands on frame 3 and the venom finisher on frame 5 in the same clip.
            var frenzy = Kit.Melee(sh, "Fang", "ModWidowFrenzy", voice,
                3, bite, 110f, 5, venom, 40f).Speed(.9f).Build();
            var web = Special(sh, "Web", "ModWidowWeb")
                .Ev(3, "ModUmbGlazeWeb").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun")
                .Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, hit, .35f, 12, 30));
            attacks.Add(Kit.Attack(melee, hit2, .35f, 12, 32));
            attacks.Add(Kit.Attack(melee, frenzy, 1.7f, 14, 44));
            Kit.SetSpecial(p, Kit.Attack(special, web, 0, 20, 120), 7f);
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .55f);
            Strike.Feet(p, mark, 8);
        }

        /// <summary>
        /// A two-hit fang snap and a disc roll in Random order, with a swallow special that fires
        /// ModUmbEclipse on frame 7.
        /// </summary>
        static void WyrmKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            int bite = Kit.AddEffect(p, UmbraelFx.WyrmBite, true, true, 18f, 16f);
            int glass = Kit.AddEffect(p, UmbraelFx.WyrmGlassBite, true, true, 18f, 20f);
            var snap = Kit.Melee(sh, "Fangs", "ModWyrmFangs", voice,
                3, bite, 60f, 5, glass, 30f).Build();
            // Passes no hit groups, so this clip has no hits from Kit.Melee. It plays the Disc
            // animation once as an attack.
            var roll = Kit.Melee(sh, "Disc", "ModWyrmDiscRoll", null).Build();
            var swallow = Special(sh, "Swallow", "ModWyrmSwallow")
                .EvO(3, "AnimSound", voice).Ev(7, "ModUmbEclipse").Ev(-1, "AnimRun")
                .Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, snap, 1.6f, 14, 32));
            attacks.Add(Kit.Attack(melee, roll, .6f, 0, 20));
            Kit.SetSpecial(p, Kit.Attack(special, swallow, 0, 0, 60), 7f);
            Kit.Order(p, global::Attacks.eAttackOrderType.Random);
            Strike.Feet(p, mark, 18);

            // The same Disc animation also becomes a looped clip for WyrmEclipse, apart from the
            // melee clip above.
            WyrmEclipse.DiscClip = Looped(sh, "Disc", "ModWyrmDisc");
            WyrmEclipse.BurstClip = Once(sh, "Burst", "ModWyrmBurst");
        }

        /// <summary>
        /// Venom bites and a riptide, with a dive special that fires ModUmbLurk on frame 6. Three
        /// clips are stored on UndertowLurk.
        /// </summary>
        static void UndertowKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            int venom = Kit.AddEffect(p, UmbraelFx.VenomBite, true, false, 13, 13);
            // Applied to the venom index after it is registered, so every clip that uses venom
            // gets the 1.35 scale.
            Kit.Scale(p, venom, 1.35f);
            var bite = Kit.Melee(sh, "Venom", "ModUndertowVenom", voice, 3, venom,
                60f).Build();
            var bite2 = Kit.Melee(sh, "Venom", "ModUndertowVenom2", null, 3, venom,
                70f).Speed(1.1f).Build();
            // ModUmbRiptide fires on frame 1, before the venom hit on frame 3.
            var swell = Kit.Melee(sh, "Venom", "ModUndertowRiptide", voice,
                3, venom, 110f).Speed(.85f).Ev(1, "ModUmbRiptide")
                .Build();
            var dive = Special(sh, "Dive", "ModUndertowDive")
                .EvO(2, "AnimSound", voice).Ev(6, "ModUmbLurk").Ev(-1, "AnimRun")
                .Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, bite, .4f, 12, 32));
            attacks.Add(Kit.Attack(melee, bite2, .4f, 12, 34));
            attacks.Add(Kit.Attack(melee, swell, 1.8f, 14, 60));
            Kit.SetSpecial(p, Kit.Attack(special, dive, 0, 0, 120), 7f);
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .55f);
            Strike.Feet(p, mark, 13);

            // Any of the three slots can be null when its animation is missing from the sheet.
            UndertowLurk.LurkClip = Looped(sh, "Lurk", "ModUndertowLurk");
            UndertowLurk.BiteClip = Once(sh, "LurkBite", "ModUndertowLurkBite");
            UndertowLurk.SurfaceClip = Once(sh, "Surface", "ModUndertowSurface");
        }

        /// <summary>
        /// A three-scale volley, an eight-scale wheel and a storm special that fires three waves of
        /// three scales each.
        /// </summary>
        static void ArgusKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            var volley = new List<int>();
            foreach (var cone in new[] { -14f, .01f, 14f })
            {
                volley.Add(Kit.AddEffect(p, UmbraelFx.ArgusScale, false, false, 8, 18, cone));
            }
            // the storm fires as three waves, three scales each
            var storm = new List<int[]>();
            // Wave spreads widen from ±10 to ±20 to ±30. Each wave is its own three-index array,
            // so storm[w] refers to wave w.
            foreach (var cone in new[] { 10f, 20f, 30f })
            {
                storm.Add(new[]{ Kit.AddEffect(p, UmbraelFx.ArgusScale, false, false, 8, 18, -cone),
                                 Kit.AddEffect(p, UmbraelFx.ArgusScale, false, false, 8, 18, .01f),
                                 Kit.AddEffect(p, UmbraelFx.ArgusScale, false, false, 8, 18, cone) });
            }
            var full = new List<int>();
            // i*45f + 360f/16 puts the first scale at 22.5 and the rest at 67.5, 112.5 and so on
            // up to 337.5, offset half a step from the Seraph halo's directions.
            for (int i = 0; i < 8; i++)
            {
                full.Add(Kit.AddEffect(p, UmbraelFx.ArgusScale, false, false, 0, 18,
                    i * 45f + 360f / 16));
            }

            var fan = Kit.Shot(sh, "Volley", "ModArgusVolley", 2, voice, 0,
                volley.ToArray()).Build();
            var fan2 = Kit.Shot(sh, "Volley", "ModArgusVolley2", 2, null, 0,
                volley.ToArray()).Speed(1.15f).Build();
            var wheel = Kit.Shot(sh, "Volley", "ModArgusWheel", 2, voice, 0,
                full.ToArray()).Speed(.85f).Build();
            // This builder stays open so the loop below can add the waves. Build is called inside
            // SetSpecial.
            var barrage = new ClipBuilder(sh, "Storm", "ModArgusStorm").Once()
                .EvF(0, "AnimInputMultiplyFreeFace").Ev(1, "AnimInputMultiplyStop")
                .Ev(1, "AnimInputOff").Ev(0, "AnimMoveStop");
            // Wave w fires on frame 1 + w*3: frames 1, 4 and 7. For example, w=1 fires at frame 4
            // at -20, .01 and 20.
            for (int w = 0; w < 3; w++)
            {
                foreach (var id in storm[w])
                {
                    barrage.Ev(1 + w * 3, "AnimAttack", id);
                }
            }
            // The sound is on frame 1 with the first wave only, not on each wave.
            barrage.EvO(1, "AnimSound", voice).Ev(-1, "AnimRun");

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, fan, .4f, 50, 110f, 40));
            attacks.Add(Kit.Attack(melee, fan2, .4f, 50, 110f, 40));
            attacks.Add(Kit.Attack(melee, wheel, 2f, 0, 70, 20));
            Kit.SetSpecial(p, Kit.Attack(special, barrage.Build(), 0, 30, 120, 20), 7f);
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .6f);
            Strike.Feet(p, mark, 18);

            ArgusEyes.CatchClip = Once(sh, "Catch", "ModArgusCatch");
        }

        /// <summary>
        /// Bites, an engulf that adds three draw hits, and a surge special that dashes while
        /// drawing.
        /// </summary>
        static void SwarmKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            int bite = Kit.AddEffect(p, UmbraelFx.SwarmBite, true, false, 6, 16);
            // draw is fired from two clips, frames 3 to 5 of the engulf and frames 2 to 4 of the
            // surge, so its arguments affect both.
            int draw = Kit.AddEffect(p, UmbraelFx.SurgeBite, true, true, 4f, 6);
            var snap = Kit.Melee(sh, "Bite", "ModSwarmBite", voice, 2, bite, 60f).Build();
            var snap2 = Kit.Melee(sh, "Bite", "ModSwarmBite2", null, 2, bite, 70f)
                .Speed(1.1f).Build();
            var hounded = Kit.Melee(sh, "Bite", "ModSwarmEngulf", voice,
                2, bite, 120f).Speed(.85f).Ev(3, "AnimAttack", draw).Ev(4, "AnimAttack", draw)
                .Ev(5, "AnimAttack", draw).Build();
            // ModUmbSurgeStart on frame 2 and ModUmbSurgeEnd on frame 6 bracket the dash and the
            // three draw hits. The end event shares its frame with AnimMoveStop, so keep them
            // together if the dash length changes.
            var surgeC = new ClipBuilder(sh, "Surge", "ModSwarmSurge").Once()
                .EvF(0, "AnimInputMultiplyFreeFace").Ev(2, "AnimInputMultiplyStop")
                .Ev(2, "ModUmbSurgeStart").EvF(2, "AnimMoveStick", 260).EvO(2, "AnimSound", voice)
                .Ev(2, "AnimAttack", draw).Ev(3, "AnimAttack", draw)
                .Ev(4, "AnimAttack", draw).Ev(6, "AnimMoveStop")
                .Ev(6, "ModUmbSurgeEnd").Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, snap, .4f, 12, 34));
            attacks.Add(Kit.Attack(melee, snap2, .4f, 12, 36));
            attacks.Add(Kit.Attack(melee, hounded, 1.9f, 14, 50));
            Kit.SetSpecial(p, Kit.Attack(special, surgeC, 0, 10, 50), 7f);
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .55f);
            Strike.Feet(p, mark, 18);
        }

        /// <summary>
        /// Swings in Cycle order and a stop-clock special. All regular attacks pass 0 as the first
        /// number.
        /// </summary>
        static void PendulumKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            int swing = Kit.AddEffect(p, UmbraelFx.PendulumSpin, false, false, 0, 11);
            // Scaled after registration, so all three swing clips use the 1.3 scale.
            Kit.Scale(p, swing, 1.3f);
            var push = Kit.Melee(sh, "Swing", "ModPendulumSwing", voice,
                2, swing, 0).Build();
            var push2 = Kit.Melee(sh, "Swing", "ModPendulumSwing2", null, 2, swing, 30f)
                .Speed(1.1f).Build();
            // Repeat(2) is set on the builder, and the clip hits twice, on frames 2 and 9, each
            // with its own sound. The move on frames 7 to 8 sits between the hits.
            var farSwing = new ClipBuilder(sh, "Swing", "ModPendulumHour").Once().Repeat(2)
                .EvF(0, "AnimInputMultiplyFreeFace").Ev(1, "AnimInputMultiplyStop")
                .Ev(1, "AnimInputOff").EvO(2, "AnimSound", voice).Ev(2, "AnimAttack", swing)
                .EvF(7, "AnimMoveStick", 90).Ev(8, "AnimMoveStop")
                .EvO(9, "AnimSound", voice).Ev(9, "AnimAttack", swing)
                .Ev(-1, "AnimRun").Build();
            // ModUmbStopClock and its sound share frame 1.
            var stopC = Special(sh, "Stop", "ModPendulumStop")
                .Ev(1, "ModUmbStopClock").EvO(1, "AnimSound", voice).Ev(-1, "AnimRun")
                .Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, push, .45f, 0, 22));
            attacks.Add(Kit.Attack(melee, push2, .45f, 0, 24));
            attacks.Add(Kit.Attack(melee, farSwing, 2f, 0, 30));
            Kit.SetSpecial(p, Kit.Attack(special, stopC, 0, 0, 36), 7f);
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .6f);
            Strike.Feet(p, mark, 14);
        }

        /// <summary>
        /// Sand fist shots and a sandfall variant in Cycle order, with a time-out special that
        /// fires ModUmbTimeOut on frame 4.
        /// </summary>
        static void WraithKit(global::Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var melee = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var mark = Strike.Mark(p);

            int ball = Kit.AddEffect(p, UmbraelFx.SandBall, false, false, 13, 18);
            var fist = Kit.Shot(sh, "Fist", "ModWraithFist", 2, voice, 0, ball).Build();
            var fist2 = Kit.Shot(sh, "Fist", "ModWraithFist2", 2, null, 0, ball)
                .Speed(1.15f).Build();
            // Same ball effect as the plain fists, with ModUmbSandfall added on frame 3.
            var burial = Kit.Shot(sh, "Fist", "ModWraithSandfall", 2, voice, 0, ball)
                .Speed(.85f).Ev(3, "ModUmbSandfall").Build();
            // The sound comes on frame 2, two frames before the time-out event.
            var timeOut = Special(sh, "TimeOut", "ModWraithTimeOut")
                .EvO(2, "AnimSound", voice).Ev(4, "ModUmbTimeOut").Ev(-1, "AnimRun")
                .Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(melee, fist, .4f, 35, 100f, 30));
            attacks.Add(Kit.Attack(melee, fist2, .4f, 35, 100f, 30));
            attacks.Add(Kit.Attack(melee, burial, 2f, 35, 110f, 30));
            Kit.SetSpecial(p, Kit.Attack(special, timeOut, 0, 20, 120), 7f);
            Kit.Order(p, global::Attacks.eAttackOrderType.Cycle, .6f);
            Strike.Feet(p, mark, 18);
        }

        /// <summary>
        /// name is also what the portrait hook in Register compares against a perk's GetName(), so
        /// renaming the deity changes which perk gets the idol portrait.
        /// </summary>
        public static readonly GodDef God = new GodDef
        {
            name = "Umbrael",
            text = "Basic hits echo a beat later",
            flavour = "Every blow in the mirror\nlands twice.",
            winText = "THE MIRROR CRACKS",
            portraitArt = "DeityUmbrael",
            startingMonsters = new[] { "ShadeImp", "Glimmer", "GloomLurker" }
        };

        /// <summary>
        /// The order matters. Effects are built first because the traits, the decoy spawner and the
        /// kits all read UmbraelFx fields. The decoy spawner is set before the roster is built.
        /// Event and portrait hooks are added after every monster exists.
        /// </summary>
        public static void Register()
        {
            UmbraelFx.Build();

            // Called once, before any traits are registered.
            UmbraelEcho.Index();
            foreach (var def in Monsters)
            {
                // A new traits object for each definition, so a quirk added for one creature never
                // lands in another's behaviours list. All roster creatures share the same echo
                // delay of .6f and echo effect.
                var traits = new UmbraelTraits
                {
                    echo = true, echoDelay = .6f, echoFx = UmbraelFx.EchoSmear
                };
                // At most one quirk type per id comes from the table; ids without an entry keep an
                // empty list from this loop.
                if (Quirks.TryGetValue(def.id, out var quirk))
                {
                    traits.behaviours.Add(quirk);
                }
                // GloomLurker is the only creature given stealth, on top of its LurkerEyes quirk.
                if (def.id == "GloomLurker")
                {
                    traits.stealth = true;
                }
                // Keyed by PrefabName, not by id.
                MonsterTraits.Register(def.PrefabName, traits);
            }
            // The decoy is keyed by a literal name rather than Decoy.PrefabName, and gets no echo:
            // only a 4-second lifetime and the DecoyBurst expiry effect.
            MonsterTraits.Register("ModGlimmerDecoy", new UmbraelTraits
            {
                lifetime = 4f, expireFx = UmbraelFx.DecoyBurst
            });

            // Built before the roster loop, so DecoySpawner already holds its value when the
            // roster monsters and their kits are built.
            var proto = MonsterFactory.Build(Decoy);
            // If the build returns null, DecoySpawner is left unassigned and the rest of Register
            // continues.
            if (proto != null)
            {
                UmbraelFx.DecoySpawner = FxKit.MinionSpawner(
                    "ModDecoySpawner", proto.gameObject, "FxShadowPuff", "Play", .5f);
            }

            // Builds every roster monster, which runs each definition's kit. That is when the
            // static clip slots on the behaviour classes get filled.
            foreach (var def in Monsters)
            {
                MonsterFactory.Build(def);
            }
            // Runs after every definition has been built, so each evolveTo id resolves to a built
            // monster.
            MonsterFactory.LinkEvolutions(Monsters);
            // Two handlers are added: this class's forwarder and HeroShots.OnAttackSpawned. Both
            // run for every spawned attack.
            MonsterEvents.AttackSpawned += OnAttackSpawned;
            MonsterEvents.AttackSpawned += HeroShots.OnAttackSpawned;

            DeityFactory.Register(God);

            // The previous portrait delegate is captured so that every other deity's portraits
            // still resolve through it.
            var chain = SlotGods.PortraitFor;
            // Returns the Umbrael idol only for the Idol tier when the perk is non-null and its
            // name matches God.name. Every other request goes to the earlier delegate, or returns
            // null if none was set.
            SlotGods.PortraitFor = (tier, perk) =>
                tier == SlotTier.Idol && perk != null && perk.GetName() == God.name
                    ? Idol() : chain?.Invoke(tier, perk);

            // Runs last, after every monster and kit has been built.
            Strike.KeepAllScales();
        }

        /// <summary>
        /// Cache for the idol clip; it is filled on first use.
        /// </summary>
        static exSpriteAnimClip s_idol;

        /// <summary>
        /// The cached clip is reused while it tests true under Unity's object check. Once it tests
        /// false it is loaded again from SlotArt.
        /// </summary>
        static exSpriteAnimClip Idol() =>
            s_idol ? s_idol : s_idol = SlotArt.Clip("DeityGoldIdolUmbrael", "Idle", true);

        /// <summary>
        /// Forwards spawned attacks to the owner's UmbraelBehaviour, if it has one. Owners from
        /// other deities have no such component and are ignored.
        /// </summary>
        static void OnAttackSpawned(global::Player owner, GameObject fx,
            GameObject template)
        {
            // Both owner and fx must test true under Unity's object check before GetComponent is
            // tried. Otherwise behaviour is null and nothing is forwarded.
            var behaviour = owner && fx ? owner.GetComponent<UmbraelBehaviour>() : null;
            if (behaviour)
            {
                behaviour.OnAttackSpawned(fx, template);
            }
        }
    }
}
