/*
 * Defines the Bel'Mora deity's roster of monster templates and wires them into the game. Register
 * builds the shared effects first, gives every MonsterDef a trait object and its quirk behaviour
 * from Quirks, builds every template, and only then links evolutions. Each def names a kit method
 * that takes a Player and its sprite sheet, reads the template's attack and special, adds effects,
 * rebuilds the attack list from new clips and stores extra clips in static fields of the behaviour
 * classes. Attack spawn events go to any BelBehaviour on the owner, and the slot portrait delegate
 * is wrapped so that only this deity's gold idol shows her portrait.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.BelMora
{
    // Bel'Mora, Mother of the Drowned: the drowning deep and its things. Every body she
    // fields leaves brine where it dies (LeaveBrine).
    public static class BelMoraPack
    {
        /// <summary>
        /// Three tiers: evolveCost 0 for the three starting roots, 2.5 for the six middle forms and
        /// 4.5 for the twelve final forms. Each root and middle form lists two evolveTo ids, which
        /// gives 3, 6 and 12. The id strings are repeated as Quirks keys, in God.startingMonsters
        /// and in the evolveTo arrays, so renaming one means renaming it everywhere. The kit and
        /// customize fields refer to static methods, so this initializer does not need any other
        /// field to be set first.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            // t0
            new MonsterDef { id="BellUrchin", art="BelUrchin", basePrefab="EnemyMushroom", health=4f,
                evolveCost=0, evolveTo=new[]{"BellDiver","Spinewalker"}, kit=UrchinKit, customize=LeaveBrine },
            new MonsterDef { id="Lurefish", art="BelLurefish", basePrefab="EnemyGiantRat_Fireball", health=3.5f,
                evolveCost=0, evolveTo=new[]{"SaltSiren","BrineLamprey"}, kit=LurefishKit, customize=LeaveBrine },
            new MonsterDef { id="BarnacleCrab", art="BelCrab", basePrefab="EnemyGnome", health=4.5f,
                speedMult=0.9f, evolveCost=0, evolveTo=new[]{"BellHermit","AnemoneBoxer"},
                kit=CrabKit, customize=LeaveBrine },

            // t1 - each evolves into two t2s
            new MonsterDef { id="BellDiver", art="BelDiver", basePrefab="EnemyOrc", health=7f, speedMult=0.9f,
                evolveCost=2.5f, damageMult=1.1f, evolveTo=new[]{"DrownedBell","DrownedCaptain"}, kit=DiverKit,
                customize=LeaveBrine },
            new MonsterDef { id="Spinewalker", art="BelSpinewalker", basePrefab="EnemyGiantSpider_Standard",
                health=6f, evolveCost=2.5f, damageMult=1.4f, evolveTo=new[]{"CrownOfThorns","BroodUrchin"},
                kit=SpinewalkerKit, customize=LeaveBrine },
            new MonsterDef { id="SaltSiren", art="BelSiren", basePrefab="EnemyWitch", health=5.5f,
                evolveCost=2.5f, damageMult=1.4f, evolveTo=new[]{"TideMatriarch","JellySiren"}, kit=SirenKit,
                customize=LeaveBrine },
            new MonsterDef { id="BrineLamprey", art="BelLamprey", basePrefab="EnemyTentacleGlutton", health=5.5f,
                evolveCost=2.5f, damageMult=1.3f, evolveTo=new[]{"GulperEel","SlimeHag"}, kit=LampreyKit,
                customize=LeaveBrine },
            new MonsterDef { id="BellHermit", art="BelHermit", basePrefab="EnemyBlobfish", health=6.5f,
                speedMult=1.35f, evolveCost=2.5f, damageMult=1.3f, evolveTo=new[]{"AbyssKraken","BelltowerHermit"},
                kit=HermitKit, customize=LeaveBrine },
            new MonsterDef { id="AnemoneBoxer", art="BelBoxer", basePrefab="EnemyScorpion", health=6.5f,
                evolveCost=2.5f, evolveTo=new[]{"AnemoneColossus","ReefChampion"}, kit=BoxerKit, customize=LeaveBrine },

            // t2
            new MonsterDef { id="DrownedBell", art="BelDrownedBell", basePrefab="EnemyTroll", health=14f,
                evolveCost=4.5f, damageMult=1.1f, kit=BellKit, customize=LeaveBrine },
            new MonsterDef { id="DrownedCaptain", art="BelCaptain", basePrefab="EnemyMinotaur", health=13f,
                evolveCost=4.5f, damageMult=1.1f, kit=CaptainKit, customize=LeaveBrine },
            new MonsterDef { id="CrownOfThorns", art="BelCrownThorns", basePrefab="EnemyCapraDemon",
                health=13f, speedMult=0.85f, evolveCost=4.5f, damageMult=1.1f, kit=CrownKit,
                customize=LeaveBrine },
            new MonsterDef { id="BroodUrchin", art="BelBrood", basePrefab="EnemyGhoul", health=13.5f,
                speedMult=0.8f, evolveCost=4.5f, damageMult=1.1f, kit=BroodKit, customize=LeaveBrine },
            new MonsterDef { id="TideMatriarch", art="BelMatriarch", basePrefab="EnemyPriestess", health=13f,
                evolveCost=4.5f, damageMult=1.1f, kit=MatriarchKit, customize=LeaveBrine },
            new MonsterDef { id="JellySiren", art="BelJellySiren", basePrefab="EnemyFacelessShaman",
                health=12.5f, evolveCost=4.5f, damageMult=1.1f, kit=JellyKit, customize=LeaveBrine },
            new MonsterDef { id="GulperEel", art="BelGulperEel", basePrefab="EnemyDemonSnake", health=12.5f,
                evolveCost=4.5f, kit=GulperKit, customize=LeaveBrine },
            new MonsterDef { id="SlimeHag", art="BelSlimeHag", basePrefab="EnemyStingerTadpole_Giant",
                health=13f, speedMult=0.9f, evolveCost=4.5f, kit=HagKit, customize=LeaveBrine },
            new MonsterDef { id="AbyssKraken", art="BelKraken", basePrefab="EnemyOctopusHead", health=13.5f,
                speedMult=0.8f, evolveCost=4.5f, damageMult=1.1f, kit=KrakenKit, customize=LeaveBrine },
            new MonsterDef { id="BelltowerHermit", art="BelBelltower", basePrefab="EnemyDarkGuardian",
                health=14f, speedMult=0.85f, evolveCost=4.5f, damageMult=1.1f, kit=BelltowerKit,
                customize=LeaveBrine },
            new MonsterDef { id="AnemoneColossus", art="BelColossus", basePrefab="EnemySkeletonGiantShield",
                health=14f, speedMult=0.8f, evolveCost=4.5f, damageMult=1.1f, kit=ColossusKit,
                customize=LeaveBrine },
            new MonsterDef { id="ReefChampion", art="BelChampion", basePrefab="EnemyEyelessBeast", health=13f,
                evolveCost=4.5f, damageMult=1.1f, kit=ChampionKit, customize=LeaveBrine },
        };

        // a looping clip, or null when the sheet lacks the animation
        static exSpriteAnimClip Looped(SpriteSheet sh, string anim, string clip)
        {
            // Checking Has first means a sheet without the animation yields null instead of a
            // built clip, so every static clip field assigned through this helper may hold null.
            return sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Loop().Build() : null;
        }

        /// <summary>
        /// Starts a play-once clip whose frame 0 turns input off and stops movement, so the monster
        /// stands still through the special. It returns the unbuilt builder, so callers can chain
        /// more events (usually AnimRun at frame -1) before calling Build.
        /// </summary>
        static ClipBuilder Still(SpriteSheet sh, string anim, string clip)
        {
            return new ClipBuilder(sh, anim, clip).Once().Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
        }

        // ---- t0 ----
        static void UrchinKit(Player p, SpriteSheet sh)
        {
            // a[0] is the template's existing attack. It is read here, before a.Clear() below, and
            // reused as the base of every new Kit.Attack; indexing the list after Clear would
            // throw. Every kit opens with this same prologue.
            var a = Kit.Attacks(p); var bite = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            // The mark is taken before the kit changes anything and is handed back to Strike.Feet
            // at the end together with this monster's own number, 6 here.
            int mark = Strike.Mark(p);
            int roll = Kit.AddEffect(p, BelMoraFx.UrchinRoll, true, true, 1f, 6f, 0f);
            var spines = new List<int>();
            // Eight spine effects spawn from the owner's transform at 0.01, 45, 90 and so on up to
            // 315, in steps of 45. The first uses 0.01 instead of 0, so none of the eight values
            // is exactly zero.
            for (int i = 0; i < 8; i++)
                spines.Add(Kit.AddEffect(p, BelMoraFx.Spine, false, false, 0f, 6f, i == 0 ? 0.01f : i * 45f, float.NaN, DamageEffectData.eSpawnPoint.OwnerTr));
            // The roll frees facing with a zero input multiplier on frame 0. On frame 2 it stops
            // that, turns input off, moves 160, fires the roll effect and plays the voice. Frame 6
            // stops the move, and the clip ends back in AnimRun.
            var rollClip = new ClipBuilder(sh, "Roll", "ModUrchinRoll").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(2, "AnimMove", 160f).Ev(2, "AnimAttack", roll).EvO(2, "AnimSound", voice)
                .Ev(6, "AnimMoveStop").Ev(-1, "AnimRun")
                .Build();
            var bristle = Still(sh, "Bristle", "ModUrchinBristle");
            // All eight spines fire together on frame 3, so the bristle releases the whole 45-step
            // ring at once instead of sweeping it.
            foreach (int sp in spines) bristle.Ev(3, "AnimAttack", sp);
            bristle.EvO(3, "AnimSound", voice).Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(bite, rollClip, 1.5f, 16f, 44f));
            Kit.SetSpecial(p, Kit.Attack(spec, bristle.Build(), 0f, 0f, 50f, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Alternate);
            Strike.Feet(p, mark, 6f);
            // Stored for UrchinGrip, the behaviour that Register attaches to BellUrchin through
            // Quirks. It is null when the sheet has no IdleGrip animation.
            UrchinGrip.GripIdle = Looped(sh, "IdleGrip", "ModUrchinIdleGrip");
        }

        static void LurefishKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var bite = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // One effect index, gulp, serves both the plain chomp and the lure special, so
            // changing its numbers changes both.
            int gulp = Kit.AddEffect(p, BelMoraFx.LureBite, true, true, 10f, 6f, 0f);
            var chomp = Kit.Melee(sh, "Chomp", "ModLureChomp", voice, 3f, gulp, 70f).Build();
            // The lure raises BelLureTug on frame 2 and bites with gulp four frames later, on
            // frame 6, together with the voice.
            var lure = Still(sh, "Lure", "ModLureLure").Ev(2, "BelLureTug")
                .Ev(6, "AnimAttack", gulp).EvO(6, "AnimSound", voice).Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(bite, chomp, 1.2f, 10f, 24f));
            Kit.SetSpecial(p, Kit.Attack(spec, lure.Build(), 0f, 20f, 70f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Alternate);
            Strike.Feet(p, mark, 7f);
            // the three lit variants, sheet-baked
            LureBait.LitIdle = new exSpriteAnimClip[3];
            LureBait.LitRun = new exSpriteAnimClip[3];
            for (int i = 0; i < 3; i++)
            {
                LureBait.LitIdle[i] = Looped(sh, "IdleLit" + (i + 1), "ModLureIdleLit" + (i + 1));
                LureBait.LitRun[i] = Looped(sh, "RunLit" + (i + 1), "ModLureRunLit" + (i + 1));
            }
        }

        static void CrabKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var pinch = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int snip = Kit.AddEffect(p, BelMoraFx.CrabPinch, true, false, 5f, 6f, 0f);
            var snipClip = Kit.Melee(sh, "Pinch", "ModCrabPinch", voice, 3f, snip, 50f).Build();
            // the shell buys one plate
            var shell = Still(sh, "Shell", "ModCrabShell").Ev(2, "AnimStartInvincibility")
                .Ev(3, "ModGainPlates", 1).EvO(3, "AnimSound", voice)
                .Ev(6, "AnimStopInvincibility").Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(pinch, snipClip, 1.2f, 10f, 22f));
            // The shell is invincible from frame 2 to frame 6 and gains its plate on frame 3,
            // inside that window. Register gives BarnacleCrab maxPlates 1, which matches the
            // single plate gained here.
            Kit.SetSpecial(p, Kit.Attack(spec, shell.Build(), 0f, 0f, 40f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Alternate);
            Strike.Feet(p, mark, 5f);
            // The sidle run goes to CrabSidle, BarnacleCrab's quirk behaviour, and is null when
            // the sheet has no Sidle animation.
            CrabSidle.SidleRun = Looped(sh, "Sidle", "ModCrabSidle");
        }

        // ---- t1 ----
        static void DiverKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var anchor = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int headStrike = Kit.AddEffect(p, BelMoraFx.AnchorSlam, true, true, 11f, 5f, 0f);
            int quake = Kit.AddEffect(p, BelMoraFx.AnchorQuake, false, false, 13f, 0.01f, 0f);
            int hookShot = Kit.AddEffect(p, BelMoraFx.Hook, false, false, 12f, 16f, 0f);
            int brine = Kit.AddEffect(p, BelMoraFx.Brine, false, false, 16f, 0.01f, 0f);
            // All three anchor clips share the Anchor animation, strike with headStrike on frame 3
            // and add the quake on frame 4. They differ in clip name, voice (null on the
            // second), speed (1, 1.1 and 0.85) and the number after headStrike (40, 50 and 100).
            var anchorClip = Kit.Melee(sh, "Anchor", "ModDiverAnchor", voice, 3f, headStrike, 40f)
                .Ev(4, "AnimAttack", quake)
                .Build();
            var dragClip = Kit.Melee(sh, "Anchor", "ModDiverAnchor2", null, 3f, headStrike, 50f)
                .Speed(1.1f).Ev(4, "AnimAttack", quake).Build();
            // The drop also leaves brine: brine is the Brine effect, fired on frame 4 after the
            // quake with the extra 0.1 argument.
            var dropClip = Kit.Melee(sh, "Anchor", "ModDiverAnchorDrop", voice, 3f, headStrike, 100f).Speed(0.85f)
                .Ev(4, "AnimAttack", quake).Ev(4, "AnimAttack", brine, 0.1f).Build();
            // The special casts the hook through Kit.Shot with hookShot as its only shot.
            var castClip = Kit.Shot(sh, "Hook", "ModDiverHook", 2, voice, effects: hookShot).Build();
            a.Clear();
            // Two quick swings share 0.4 in the third argument, and the drop takes 1.9. Most of
            // the middle and final kits below repeat this short, short, long shape.
            a.Add(Kit.Attack(anchor, anchorClip, 0.4f, 12f, 32f));
            a.Add(Kit.Attack(anchor, dragClip, 0.4f, 12f, 34f));
            a.Add(Kit.Attack(anchor, dropClip, 1.9f, 14f, 46f));
            Kit.SetSpecial(p, Kit.Attack(spec, castClip, 0f, 40f, 95f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.6f);
            Strike.Feet(p, mark, 12f);
            // DiverAnchor gets its haul loop here, or null when the sheet has no Haul animation.
            DiverAnchor.HaulClip = Looped(sh, "Haul", "ModDiverHaul");
        }

        static void SpinewalkerKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var stab = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int stabHit = Kit.AddEffect(p, BelMoraFx.StiltStab, true, true, 12f, 3f, 0f);
            var eggs = new List<int>();
            // Three eggs spawn from the owner's transform at the fixed pairs (14, 0.01), (-12, 4)
            // and (2, -9).
            foreach (var v in new[] { new Vector2(14f, 0.01f), new Vector2(-12f, 4f), new Vector2(2f, -9f) })
                eggs.Add(Kit.AddEffect(p, BelMoraFx.SpineEgg, false, false, v.x, v.y, 0f, float.NaN, DamageEffectData.eSpawnPoint.OwnerTr));
            // the walk's extra stabs spawn on the AnimEvent, not at cast
            int walkShotA = Kit.AddEffect(p, BelMoraFx.StiltStab, false, false, 26f, 3f, 0f);
            int walkShotB = Kit.AddEffect(p, BelMoraFx.StiltStab, false, false, 40f, 3f, 0f);
            var stabClip = Kit.Melee(sh, "Stab", "ModSpinewalkerStab", voice, 2f, stabHit, 40f).Build();
            var stab2Clip = Kit.Melee(sh, "Stab", "ModSpinewalkerStab2", null, 2f, stabHit, 50f)
                .Speed(1.15f).Build();
            // The walk keeps the main stab on frame 2 and adds walkShotA (26) and walkShotB (40)
            // on the same frame, delayed 0.1 and 0.2, so the three stabs land one after another.
            var walkClip = Kit.Melee(sh, "Stab", "ModSpinewalkerWalk", voice, 2f, stabHit, 70f).Speed(0.85f)
                .Ev(2, "AnimAttack", walkShotA, 0.1f).Ev(2, "AnimAttack", walkShotB, 0.2f)
                .Build();
            var sow = Still(sh, "Sow", "ModSpinewalkerSow");
            // Each egg fires on frame 4, with delays 0, 0.05 and 0.10 in list order.
            for (int i = 0; i < eggs.Count; i++) sow.Ev(4, "AnimAttack", eggs[i], i * 0.05f);
            sow.EvO(4, "AnimSound", voice).Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(stab, stabClip, 0.35f, 10f, 24f));
            a.Add(Kit.Attack(stab, stab2Clip, 0.35f, 10f, 26f));
            a.Add(Kit.Attack(stab, walkClip, 1.7f, 12f, 46f));
            Kit.SetSpecial(p, Kit.Attack(spec, sow.Build(), 0f, 0f, 60f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.55f);
            Strike.Feet(p, mark, 8f);
            // The egg clips come from their own effect sheet. When FxBelSpineEgg is missing, both
            // SpineEggFx fields keep whatever they held before.
            var egFx = SpriteSheets.Get("FxBelSpineEgg");
            if (egFx != null)
            {
                SpineEggFx.DriftClip = Looped(egFx, "Drift", "ModBelSpineEggDrift");
                SpineEggFx.IdleClip = Looped(egFx, "Idle", "ModBelSpineEggIdle");
            }
        }

        static void SirenKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var bolt = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // The bolt spawns at the default point, unlike the pulse below, which uses the Owner
            // spawn point.
            int boltShot = Kit.AddEffect(p, BelMoraFx.WaterBolt, false, false, 11f, 15f, 0f);
            int song = Kit.AddEffect(p, BelMoraFx.SongNote, true, false, 1f, 19f, 0f);
            // brine conjured at her own spawn point
            int pulse = Kit.AddEffect(p, BelMoraFx.Brine, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Owner);
            int wake = Kit.AddEffect(p, BelMoraFx.Wave, false, false, 11f, 4f, 0f);
            var boltClip = Kit.Shot(sh, "Bolt", "ModSirenBolt", 3, voice, effects: boltShot).Build();
            var bolt2Clip = Kit.Shot(sh, "Bolt", "ModSirenBolt2", 3, null, effects: boltShot).Speed(1.15f).Build();
            var waveClip = Kit.Shot(sh, "Bolt", "ModSirenWave", 3, voice, effects: wake).Speed(0.85f).Build();
            // The song effect fires twice, on frames 1 and 4, with the brine pulse between them on
            // frame 3. BelSong is raised on frame 1 alongside the first note.
            var songClip = Still(sh, "Song", "ModSirenSong").Ev(1, "BelSong")
                .Ev(1, "AnimAttack", song).EvO(1, "AnimSound", voice)
                .Ev(3, "AnimAttack", pulse).Ev(4, "AnimAttack", song).Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(bolt, boltClip, 0.4f, 50f, 110f, 40f));
            a.Add(Kit.Attack(bolt, bolt2Clip, 0.4f, 50f, 110f, 40f));
            // All three attacks and the special use 110 as their fifth argument. The wave swaps
            // the bolt for the wake effect and plays at 0.85 speed.
            a.Add(Kit.Attack(bolt, waveClip, 2.2f, 30f, 110f, 30f));
            Kit.SetSpecial(p, Kit.Attack(spec, songClip.Build(), 0f, 30f, 110f, 20f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.6f);
            Strike.Feet(p, mark, 15f);
        }

        static void LampreyKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var rasp = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, BelMoraFx.LampreyBite, true, true, 12f, 7f, 0f);
            int lungeHit = Kit.AddEffect(p, BelMoraFx.LampreyLunge, true, true, 12f, 6f, 0f);
            var chomp = Kit.Melee(sh, "Rasp", "ModLampreyRasp", voice, 3f, bite, 60f).Build();
            var chomp2 = Kit.Melee(sh, "Rasp", "ModLampreyRasp2", null, 3f, bite, 70f)
                            .Speed(1.15f).Build();
            // the draining bite finisher: inflicts bleeding
            int stab = Kit.AddEffect(p, FxKit.Finisher(BelMoraFx.LampreyBite, "ModLampreyBiteDrain",
                                                       1f, 1.2f, FxFactory.GetStatus("StatusBleeding")),
                                      true, true, 12f, 7f, 0f);
            // The dart hits with lungeHit on frame 2 and with the bleeding finisher, stab, on
            // frame 4.
            var dart = Kit.Melee(sh, "Rasp", "ModLampreyDart", voice, 2f, lungeHit, 140f, 4f, stab, 40f)
                          .Speed(0.9f).Build();
            // The lunge wraps its 440 move in BelLungeOn on frame 2 and BelLungeOff on frame 5.
            // Frame 5 is also where AnimMoveStop fires, so the flag and the move end together.
            var lunge = new ClipBuilder(sh, "Lunge", "ModLampreyLunge").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(1, "AnimInputMultiplyStop")
                .Ev(1, "AnimInputOff").Ev(2, "BelLungeOn").EvF(2, "AnimMove", 440f)
                .Ev(2, "AnimAttack", lungeHit).EvO(2, "AnimSound", voice)
                .Ev(5, "AnimMoveStop").Ev(5, "BelLungeOff").Ev(-1, "AnimRun").Build();
            a.Clear();
            a.Add(Kit.Attack(rasp, chomp, 0.35f, 10f, 26f));
            a.Add(Kit.Attack(rasp, chomp2, 0.35f, 10f, 28f));
            a.Add(Kit.Attack(rasp, dart, 1.6f, 12f, 50f));
            Kit.SetSpecial(p, Kit.Attack(spec, lunge, 0f, 30f, 80f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.55f);
            Strike.Feet(p, mark, 7f);
            // LampreyLatch gets the latched loop, or null when the sheet has no Latched animation.
            LampreyLatch.LatchedClip = Looped(sh, "Latched", "ModLampreyLatched");
        }

        static void HermitKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var crush = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int cut = Kit.AddEffect(p, BelMoraFx.HermitCrush, true, true, 15f, 4f, 0f);
            // peal is the Peal effect. Only the peal crush fires it, on frame 3, at the same frame
            // as its cut.
            int peal = Kit.AddEffect(p, BelMoraFx.Peal, false, false, 20f, 0.01f, 0f);
            var crushClip = Kit.Melee(sh, "Crush", "ModHermitCrush", voice, 3f, cut, 40f).Build();
            var crush2Clip = Kit.Melee(sh, "Crush", "ModHermitCrush2", null, 3f, cut, 50f).Speed(1.1f).Build();
            var pealClip = Kit.Melee(sh, "Crush", "ModHermitPealCrush", voice, 3f, cut, 60f).Speed(0.85f)
                              .Ev(3, "AnimAttack", peal).Build();
            // BelShellOn on frame 2 and BelShellOff on frame 7 bracket the shell. Unlike the
            // crab's shell, no invincibility events are raised here.
            var shell = Still(sh, "Shell", "ModHermitShell").Ev(2, "BelShellOn")
                .EvO(2, "AnimSound", voice).Ev(7, "BelShellOff").Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(crush, crushClip, 0.4f, 12f, 30f));
            a.Add(Kit.Attack(crush, crush2Clip, 0.4f, 12f, 32f));
            a.Add(Kit.Attack(crush, pealClip, 1.8f, 12f, 40f));
            Kit.SetSpecial(p, Kit.Attack(spec, shell.Build(), 0f, 0f, 40f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.6f);
            Strike.Feet(p, mark, 6f);
            // HermitBell keeps a second idle and run pair loaded from IdleFull and RunFull. Either
            // one may be null if the sheet lacks it.
            HermitBell.FullIdle = Looped(sh, "IdleFull", "ModHermitIdleFull");
            HermitBell.FullRun = Looped(sh, "RunFull", "ModHermitRunFull");
        }

        static void BoxerKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var jabs = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int jab = Kit.AddEffect(p, BelMoraFx.BoxerJab, true, true, 12f, 9f, 0f);
            int sting = Kit.AddEffect(p, BelMoraFx.BoxerSting, true, true, 12f, 9f, 0f);
            // stingFx is the BoxerStingFx effect, fired beside each hit on the same frames that the
            // hits use.
            int stingFx = Kit.AddEffect(p, BelMoraFx.BoxerStingFx, true, false, 13f, 9f, 0f);
            // the jabs hop back from the strike - a BelHopBack chained at the end of each one
            var jabClip = Kit.Melee(sh, "Jab", "ModBoxerJab", voice, 2f, jab, 40f, 4f, jab, 20f).Ev(2, "AnimAttack", stingFx).Ev(4, "AnimAttack", stingFx).Ev(-1, "BelHopBack");
            var jab2Clip = Kit.Melee(sh, "Jab", "ModBoxerJab2", null, 2f, jab, 40f, 4f, jab, 20f).Speed(1.15f).Ev(2, "AnimAttack", stingFx).Ev(4, "AnimAttack", stingFx).Ev(-1, "BelHopBack");
            // The flurry passes four hits, jab on frames 2, 4 and 9 and sting on frame 11, with
            // Repeat(2), and fires stingFx on each of those frames. The jab builders stay unbuilt
            // until a.Add below.
            var flurry = Kit.Melee(sh, "Jab", "ModBoxerFlurry", voice, 2f, jab, 40f, 4f, jab, 20f,
                9f, jab, 40f, 11f, sting, 70f).Repeat(2).Ev(2, "AnimAttack", stingFx).Ev(4, "AnimAttack", stingFx).Ev(9, "AnimAttack", stingFx).Ev(11, "AnimAttack", stingFx).Ev(-1, "BelHopBack");
            // The hop-in moves 300 between frames 1 and 2. It then stings three times, on frames
            // 3, 5 and 7, with stingFx beside each, and ends with BelHopBack before AnimRun.
            var hop = new ClipBuilder(sh, "HopIn", "ModBoxerHopIn").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .EvF(1, "AnimMove", 300f).Ev(2, "AnimMoveStop").EvO(1, "AnimSound", voice);
            foreach (int f in new[] { 3, 5, 7 }) hop.Ev(f, "AnimAttack", sting).Ev(f, "AnimAttack", stingFx);
            hop.Ev(-1, "BelHopBack").Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(jabs, jabClip.Build(), 0.35f, 8f, 26f));
            a.Add(Kit.Attack(jabs, jab2Clip.Build(), 0.35f, 8f, 26f));
            a.Add(Kit.Attack(jabs, flurry.Build(), 1.7f, 8f, 34f));
            Kit.SetSpecial(p, Kit.Attack(spec, hop.Build(), 0f, 20f, 50f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.55f);
            Strike.Feet(p, mark, 10f);
            // BoxerFootwork's hop-back plays once. It is the clip behind the BelHopBack event that
            // ends every boxer attack.
            BoxerFootwork.HopBackClip = new ClipBuilder(sh, "HopBack", "ModBoxerHopBack").Once().Build();
        }

        // ---- t2 ----
        static void BellKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var toll = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int ding = Kit.AddEffect(p, BelMoraFx.BellToll, false, false, 19f, 0.01f, 0f);
            // ding is the only effect in the pack passed to Kit.AimReach, here with 8 and 8.
            Kit.AimReach(p, ding, 8f, 8f);
            int punch = Kit.AddEffect(p, BelMoraFx.BellPunch, true, true, 15f, 9f, 0f);
            // The toll frees facing on frame 0 and turns input off on frame 3. On frame 4 it fires
            // ding and plays the voice.
            var tollClip = new ClipBuilder(sh, "Toll", "ModBellToll").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(3, "AnimInputMultiplyStop")
                .Ev(3, "AnimInputOff").Ev(4, "AnimAttack", ding).EvO(4, "AnimSound", voice)
                .Ev(-1, "AnimRun")
                .Build();
            var punchClip = Kit.Melee(sh, "Punch", "ModBellPunch", voice, 2f, punch, 60f).Build();
            var castClip = new ClipBuilder(sh, "Cast", "ModBellCast").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(3, "AnimInputMultiplyStop")
                .Ev(3, "AnimInputOff").Ev(4, "BelCastBell").EvO(4, "AnimSound", voice)
                .Ev(-1, "AnimRun")
                .Build();
            a.Clear();
            // Bell has only two attacks, with Alternate ordering: the toll takes 1.8 in the third
            // argument and the punch takes 0.8.
            a.Add(Kit.Attack(toll, tollClip, 1.8f, 18f, 44f));
            a.Add(Kit.Attack(toll, punchClip, 0.8f, 8f, 22f));
            Kit.SetSpecial(p, Kit.Attack(spec, castClip, 0f, 40f, 140f, 0f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Alternate);
            Strike.Feet(p, mark, 10f);
            // BellCast holds a second set of clips: a bare idle and run, a punch used as a
            // special, and a lift. BareSpecial repeats punchClip's settings under its own clip
            // name.
            BellCast.BareIdle = Looped(sh, "IdleBare", "ModBellIdleBare");
            BellCast.BareRun = Looped(sh, "RunBare", "ModBellRunBare");
            BellCast.BareSpecial = Kit.Melee(sh, "Punch", "ModBellPunchSpecial", voice, 2f, punch, 60f).Build();
            // The lift plays once and raises BelLiftToll on frame 7.
            BellCast.LiftClip = new ClipBuilder(sh, "Lift", "ModBellLift").Once()
                .Ev(7, "BelLiftToll").Build();
        }

        static void CaptainKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var gaff = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int hook = Kit.AddEffect(p, BelMoraFx.CaptainGaff, true, true, 16f, 9f, 0f);
            int kick = Kit.AddEffect(p, BelMoraFx.GrappleKick, true, true, 12f, 6f, 0f);
            var gaffClip = Kit.Melee(sh, "Gaff", "ModCaptainGaff", voice, 3f, hook, 50f).Build();
            var gaff2Clip = Kit.Melee(sh, "Gaff", "ModCaptainGaff2", null, 3f, hook, 60f).Speed(1.1f).Build();
            // The keelhaul hits with hook on frame 3 and with the kick on frame 5, at 0.9 speed.
            var hookClip = Kit.Melee(sh, "Gaff", "ModCaptainKeelhaul", voice, 3f, hook, 100f, 5f, kick, 30f)
                              .Speed(0.9f).Build();
            // the swing is airborne: invincible and without collision until it lands
            var grapple = Still(sh, "Grapple", "ModCaptainGrapple").Ev(2, "BelGrappleFire")
                .EvO(2, "AnimSound", voice).Ev(3, "AnimStartInvincibility").Ev(3, "AnimCollideOff")
                .Ev(3, "BelSwing").Ev(8, "AnimCollideOn")
                .Ev(8, "AnimStopInvincibility").Ev(8, "AnimAttack", kick).Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(gaff, gaffClip, 0.4f, 12f, 30f));
            a.Add(Kit.Attack(gaff, gaff2Clip, 0.4f, 12f, 32f));
            a.Add(Kit.Attack(gaff, hookClip, 1.9f, 14f, 46f));
            // The grapple raises BelGrappleFire on frame 2, one frame before the airborne window
            // from frame 3 to frame 8. The kick fires on frame 8, the same frame on which
            // collision and vulnerability return.
            Kit.SetSpecial(p, Kit.Attack(spec, grapple.Build(), 0f, 40f, 150f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.6f);
            Strike.Feet(p, mark, 10f);
        }

        static void CrownKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var lash = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int lashFx = Kit.AddEffect(p, BelMoraFx.CrownLash, true, true, 13f, 6f, 0f);
            // one lash and one fling per arm count, from 5 arms down to 2
            a.Clear();
            // These arrays are indexed by arm count, so size 6 covers indices 2 to 5, and indices
            // 0 and 1 stay null. ArmIdle[5] and ArmRun[5] are never filled here.
            CrownRegrowth.ArmIdle = new exSpriteAnimClip[6];
            CrownRegrowth.ArmRun = new exSpriteAnimClip[6];
            CrownRegrowth.ArmFling = new exSpriteAnimClip[6];
            // full captures the five-arm fling so it can become the special after the loop.
            exSpriteAnimClip full = null;
            for (int arms = 5; arms >= 2; arms--)
            {
                // The five-arm sheet animations take no suffix (Lash, Fling), while 4, 3 and 2
                // append the number (Lash4). Clip names always carry it, as in ModCrownLash5.
                string sfx = arms == 5 ? "" : arms.ToString();
                var shots = new List<int>();
                for (int i = 0; i < arms; i++)
                {
                    // The thorns spread evenly from -24 to 24. Five arms give -24, -12, 0, 12 and
                    // 24; four give -24, -8, 8 and 24; three give -24, 0 and 24; two give -24 and
                    // 24.
                    float spread = arms == 1 ? 0.01f : -24f + 48f * i / (arms - 1);
                    // Any spread within 0.01 of zero becomes 0.01, so the middle thorn for five or
                    // three arms is passed as 0.01.
                    shots.Add(Kit.AddEffect(p, BelMoraFx.ThornShot, false, false, 10f, 1f,
                                             Mathf.Abs(spread) < 0.01f ? 0.01f : spread));
                }
                var lashClip = Kit.Melee(sh, "Lash" + sfx, "ModCrownLash" + arms, voice, 2f, lashFx, 30f)
                                 .Build();
                // Each arm count adds its own lash, so the list ends up with four lashes in the
                // order 5, 4, 3, 2.
                a.Add(Kit.Attack(lash, lashClip, 1.5f, 10f, 26f));

                var fling = new ClipBuilder(sh, "Fling" + sfx, "ModCrownFling" + arms).Once()
                    .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(2, "AnimInputMultiplyStop")
                    .Ev(2, "AnimInputOff");
                // Thorns fire on frame 3, each 0.02 after the one before it. Five arms therefore
                // span delays 0 to 0.08.
                for (int i = 0; i < shots.Count; i++) fling.Ev(3, "AnimAttack", shots[i], i * 0.02f);
                var flingClip = fling.EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
                if (arms == 5) full = flingClip;
                CrownRegrowth.ArmFling[arms] = flingClip;
                if (arms < 5)
                {
                    CrownRegrowth.ArmIdle[arms] = Looped(sh, "Idle" + sfx, "ModCrownIdle" + arms);
                    CrownRegrowth.ArmRun[arms] = Looped(sh, "Run" + sfx, "ModCrownRun" + arms);
                }
            }
            // The special is always the five-arm fling. The lower-arm flings reach CrownRegrowth
            // only through ArmFling.
            Kit.SetSpecial(p, Kit.Attack(spec, full, 0f, 30f, 90f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Alternate);
            Strike.Feet(p, mark, 10f);
        }

        static void BroodKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var spew = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var spines = new List<int>();
            // Three spines at -16, 0.01 and 16 make up the spray fan.
            foreach (float ang in new[] { -16f, 0.01f, 16f })
                spines.Add(Kit.AddEffect(p, BelMoraFx.BroodSpine, false, false, 13f, 12f, ang));
            var spines5 = new List<int>();
            foreach (float ang in new[] { -34f, -17f, 0.01f, 17f, 34f })
                spines5.Add(Kit.AddEffect(p, BelMoraFx.BroodSpine, false, false, 13f, 12f, ang));
            // the bomb bursts into a ring of spines
            int brood = Kit.AddEffect(p, FxKit.Finisher(BelMoraFx.BroodSpine, "ModBroodSpineBomb",
                                      1.6f, 1.2f, leaves: FxKit.Emitter("ModBroodSpineRing", BelMoraFx.BroodSpine, 8),
                                      speedMult: 0.7f),
                                      false, false, 13f, 12f, 0f);
            // Both sprays pass all three spines in list order with the 0.02 argument. The second
            // plays at 1.15 speed with no voice.
            var sprayClip = Kit.Shot(sh, "Spray", "ModBroodSpray", 3, voice, 0.02f, spines.ToArray()).Build();
            var spray2Clip = Kit.Shot(sh, "Spray", "ModBroodSpray2", 3, null, 0.02f, spines.ToArray()).Speed(1.15f).Build();
            var bombClip = Kit.Shot(sh, "Spray", "ModBroodBomb", 3, voice, effects: brood).Speed(0.85f).Build();
            // The clutch raises BelClutch on frame 4 and otherwise only stands still and plays the
            // voice.
            var clutch = Still(sh, "Clutch", "ModBroodClutch").Ev(4, "BelClutch")
                .EvO(4, "AnimSound", voice).Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(spew, sprayClip, 0.45f, 40f, 100f, 30f));
            a.Add(Kit.Attack(spew, spray2Clip, 0.45f, 40f, 100f, 30f));
            a.Add(Kit.Attack(spew, bombClip, 2f, 35f, 95f, 30f));
            Kit.SetSpecial(p, Kit.Attack(spec, clutch.Build(), 0f, 30f, 150f, 30f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.6f);
            Strike.Feet(p, mark, 12f);
            // As with the spine eggs, the egg pulse clips are loaded only when FxBelBroodEgg
            // exists.
            var eggSheet = SpriteSheets.Get("FxBelBroodEgg");
            if (eggSheet != null)
            {
                BroodEggFx.SlowClip = Looped(eggSheet, "PulseSlow", "ModBelEggSlow");
                BroodEggFx.FastClip = Looped(eggSheet, "PulseFast", "ModBelEggFast");
            }
        }

        static void MatriarchKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var thrust = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int thrustHit = Kit.AddEffect(p, BelMoraFx.TridentThrust, true, true, 15f, 10f, 0f);
            // thrustHit is the only effect in the pack scaled through Kit.Scale, here by 1.3.
            Kit.Scale(p, thrustHit, 1.3f);
            int shard = Kit.AddEffect(p, BelMoraFx.CoralShard, false, false, 22f, 12f, 0f);
            int crash = Kit.AddEffect(p, BelMoraFx.Wave, false, false, 18f, 4f, 0f);
            // Both thrusts add the coral shard (22, 12) on frame 3. The wave finisher puts the
            // crash wave on that frame instead.
            var thrustClip = Kit.Melee(sh, "Thrust", "ModMatriarchThrust", voice, 3f, thrustHit, 30f).Ev(3, "AnimAttack", shard)
                .Build();
            var thrust2Clip = Kit.Melee(sh, "Thrust", "ModMatriarchThrust2", null, 3f, thrustHit, 40f).Speed(1.1f).Ev(3, "AnimAttack", shard)
                                .Build();
            var wideClip = Kit.Melee(sh, "Thrust", "ModMatriarchWave", voice, 3f, thrustHit, 50f).Speed(0.85f)
                             .Ev(3, "AnimAttack", crash).Build();
            // The plant raises BelLanes on frame 3 with the voice.
            var plant = Still(sh, "Plant", "ModMatriarchPlant").Ev(3, "BelLanes")
                .EvO(3, "AnimSound", voice).Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(thrust, thrustClip, 0.45f, 18f, 42f));
            a.Add(Kit.Attack(thrust, thrust2Clip, 0.45f, 18f, 42f));
            a.Add(Kit.Attack(thrust, wideClip, 2.2f, 18f, 100f));
            Kit.SetSpecial(p, Kit.Attack(spec, plant.Build(), 0f, 20f, 140f, 0f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.6f);
            Strike.Feet(p, mark, 12f);
            // MatriarchLanes gets the plant loop, or null when the sheet has no PlantLoop
            // animation.
            MatriarchLanes.PlantLoop = Looped(sh, "PlantLoop", "ModMatriarchPlantLoop");
        }

        static void JellyKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var lash = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int lashHit = Kit.AddEffect(p, BelMoraFx.JellyLash, true, true, 13f, 7f, 0f);
            int lashHitL = Kit.AddEffect(p, BelMoraFx.JellyLash, true, true, 13f, 7f, -28f);
            // The side lashes sit at -28 and 28 around the centre lash, and only the bloom fires
            // them.
            int lashHitR = Kit.AddEffect(p, BelMoraFx.JellyLash, true, true, 13f, 7f, 28f);
            // All three lash clips raise BelLashOut on frame 3, the frame of their main hit.
            var lashClip = Kit.Melee(sh, "Lash", "ModJellyLash", voice, 3f, lashHit, 30f).Ev(3, "BelLashOut")
                .Build();
            var lash2Clip = Kit.Melee(sh, "Lash", "ModJellyLash2", null, 3f, lashHit, 40f).Speed(1.1f).Ev(3, "BelLashOut")
                              .Build();
            var bloomClip = Kit.Melee(sh, "Lash", "ModJellyBloom", voice, 3f, lashHit, 30f).Speed(0.85f)
                               .Ev(3, "AnimAttack", lashHitL).Ev(3, "AnimAttack", lashHitR).Ev(3, "BelLashOut")
                               .Build();
            // the jet pulses three times
            var jet = Still(sh, "Jet", "ModJellyJet").Ev(1, "BelJet").Ev(5, "BelJet").Ev(9, "BelJet")
                .EvO(1, "AnimSound", voice).Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(lash, lashClip, 0.45f, 14f, 70f));
            a.Add(Kit.Attack(lash, lash2Clip, 0.45f, 14f, 70f));
            a.Add(Kit.Attack(lash, bloomClip, 2f, 14f, 66f));
            // The jet's pulses are four frames apart, on frames 1, 5 and 9, and only the first
            // plays the voice.
            Kit.SetSpecial(p, Kit.Attack(spec, jet.Build(), 0f, 10f, 60f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.6f);
            Strike.Feet(p, mark, 12f);
        }

        static void GulperKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var scoop = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, BelMoraFx.GulperScoop, true, true, 14f, 5f, 0f);
            // brine is a Brine effect at 22. The lunge fires it on frame 4, 0.05 after its
            // second bite.
            int brine = Kit.AddEffect(p, BelMoraFx.Brine, false, false, 22f, 0.01f, 0f);
            var scoopClip = Kit.Melee(sh, "Scoop", "ModGulperScoop", voice, 3f, bite, 40f).Build();
            var scoop2Clip = Kit.Melee(sh, "Scoop", "ModGulperScoop2", null, 3f, bite, 50f)
                               .Speed(1.1f).Build();
            // the lunge leaves brine where the jaw closes
            var lungeClip = Kit.Melee(sh, "Scoop", "ModGulperLunge", voice, 2f, bite, 130f, 4f, bite, 40f)
                              .Speed(0.9f).Ev(4, "AnimAttack", brine, 0.05f);
            // The unhinge frees facing until frame 3, then raises BelGulp on frame 4 with the
            // voice.
            var unhinge = new ClipBuilder(sh, "Unhinge", "ModGulperUnhinge").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(3, "AnimInputMultiplyStop")
                .Ev(3, "AnimInputOff").Ev(4, "BelGulp").EvO(4, "AnimSound", voice)
                .Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(scoop, scoopClip, 0.4f, 10f, 28f));
            a.Add(Kit.Attack(scoop, scoop2Clip, 0.4f, 10f, 30f));
            a.Add(Kit.Attack(scoop, lungeClip.Build(), 1.9f, 12f, 52f));
            Kit.SetSpecial(p, Kit.Attack(spec, unhinge.Build(), 0f, 14f, 52f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.6f);
            Strike.Feet(p, mark, 10f);
            // GulperSwallow gets three loops (full idle, full run and gag), and each may be null
            // if the sheet lacks it.
            GulperSwallow.FullIdle = Looped(sh, "IdleFull", "ModGulperIdleFull");
            GulperSwallow.FullRun = Looped(sh, "RunFull", "ModGulperRunFull");
            GulperSwallow.GagClip = Looped(sh, "Gag", "ModGulperGag");
        }

        static void HagKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var bite = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int rasp = Kit.AddEffect(p, BelMoraFx.HagRasp, true, true, 16f, 6f, 0f);
            var globs = new List<int>();
            // Three globs at -18, 0.01 and 18.
            foreach (float ang in new[] { -18f, 0.01f, 18f })
                globs.Add(Kit.AddEffect(p, BelMoraFx.HagGlob, false, false, 17f, 1f, ang));
            var biteClip = Kit.Melee(sh, "Bite", "ModHagBite", voice, 3f, rasp, 60f).Build();
            var bite2Clip = Kit.Melee(sh, "Bite", "ModHagBite2", null, 3f, rasp, 70f)
                              .Speed(1.1f).Build();
            // The lunge fires only globs[1], the middle glob, on frame 4. The spew fires all
            // three.
            var lungeClip = Kit.Melee(sh, "Bite", "ModHagSlimeLunge", voice, 3f, rasp, 120f)
                               .Speed(0.9f).Ev(4, "AnimAttack", globs[1]).Build();
            var spewClip = Kit.Shot(sh, "Spew", "ModHagSpew", 4, voice, 0.04f, globs.ToArray()).Build();
            a.Clear();
            a.Add(Kit.Attack(bite, biteClip, 0.4f, 12f, 32f));
            a.Add(Kit.Attack(bite, bite2Clip, 0.4f, 12f, 34f));
            a.Add(Kit.Attack(bite, lungeClip, 1.8f, 14f, 50f));
            Kit.SetSpecial(p, Kit.Attack(spec, spewClip, 0f, 30f, 100f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.6f);
            Strike.Feet(p, mark, 8f);
            // HagKnot's clip plays once and is built without events.
            HagKnot.KnotClip = new ClipBuilder(sh, "Knot", "ModHagKnot").Once().Build();
        }

        static void KrakenKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var slam = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int arm = Kit.AddEffect(p, BelMoraFx.KrakenSlam, true, true, 15f, 3f, 0f);
            int armL = Kit.AddEffect(p, BelMoraFx.KrakenSlam, true, true, 15f, 3f, -40f);
            int armR = Kit.AddEffect(p, BelMoraFx.KrakenSlam, true, true, 15f, 3f, 40f);
            var slamClip = Kit.Melee(sh, "Slam", "ModKrakenSlam", voice, 3f, arm, 20f).Build();
            var slam2Clip = Kit.Melee(sh, "Slam", "ModKrakenSlam2", null, 3f, arm, 30f).Speed(1.1f).Build();
            // The all-arms slam keeps the centre arm on frame 3 and adds armL (-40) and armR (40)
            // on the same frame, delayed 0.08 and 0.16.
            var allClip = Kit.Melee(sh, "Slam", "ModKrakenAllArms", voice, 3f, arm, 30f).Speed(0.85f)
                .Ev(3, "AnimAttack", armL, 0.08f).Ev(3, "AnimAttack", armR, 0.16f)
                .Build();
            // The erupt raises BelKrakenErupt on frame 3. Its special passes 0, 0 and 130 as its
            // middle numbers.
            var eruptClip = Still(sh, "Erupt", "ModKrakenErupt").Ev(3, "BelKrakenErupt")
                .EvO(3, "AnimSound", voice).Ev(-1, "AnimRun")
                .Build();
            a.Clear();
            a.Add(Kit.Attack(slam, slamClip, 0.45f, 12f, 30f));
            a.Add(Kit.Attack(slam, slam2Clip, 0.45f, 12f, 32f));
            a.Add(Kit.Attack(slam, allClip, 2f, 12f, 34f));
            Kit.SetSpecial(p, Kit.Attack(spec, eruptClip, 0f, 0f, 130f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.6f);
            Strike.Feet(p, mark, 10f);
            KrakenArms.OpenIdle = Looped(sh, "IdleOpen", "ModKrakenIdleOpen");
            KrakenArms.OpenRun = Looped(sh, "RunOpen", "ModKrakenRunOpen");
            // the conjured arms sway, swat and sink
            var tent = SpriteSheets.Get("FxTentacle");
            // The tentacle clips come from the shared FxTentacle sheet. When it is missing, all
            // three KrakenArmFx fields keep their earlier values.
            if (tent != null)
            {
                KrakenArmFx.SwayClip = Looped(tent, "Sway", "ModKrakenArmSway");
                KrakenArmFx.SwatClip = new ClipBuilder(tent, "Swat", "ModKrakenArmSwat").Once().Build();
                KrakenArmFx.SinkClip = new ClipBuilder(tent, "Sink", "ModKrakenArmSink").Once().Build();
            }
        }

        static void BelltowerKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var crush = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int crushB = Kit.AddEffect(p, BelMoraFx.BelltowerCrush, true, true, 19f, 5f, 0f);
            int secDing = Kit.AddEffect(p, BelMoraFx.Peal, false, false, 24f, 0.01f, 0f);
            // The toll rings three times: the crush at 19 on frame 3, a peal at 24 on the same
            // frame, and another at 44 delayed 0.15.
            int thirdDing = Kit.AddEffect(p, BelMoraFx.Peal, false, false, 44f, 0.01f, 0f);
            var crushClip = Kit.Melee(sh, "Crush", "ModBelltowerCrush", voice, 3f, crushB, 40f).Build();
            var crush2Clip = Kit.Melee(sh, "Crush", "ModBelltowerCrush2", null, 3f, crushB, 50f).Speed(1.1f).Build();
            var tollClip = Kit.Melee(sh, "Crush", "ModBelltowerToll", voice, 3f, crushB, 50f).Speed(0.85f)
                             .Ev(3, "AnimAttack", secDing).Ev(3, "AnimAttack", thirdDing, 0.15f)
                             .Build();
            // The peals special frees facing until frame 2, then raises BelMarch on frame 3 with
            // the voice.
            var peals = new ClipBuilder(sh, "Peals", "ModBelltowerPeals").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(2, "AnimInputMultiplyStop")
                .Ev(2, "AnimInputOff").Ev(3, "BelMarch").EvO(3, "AnimSound", voice)
                .Ev(-1, "AnimRun")
                .Build();
            a.Clear();
            a.Add(Kit.Attack(crush, crushClip, 0.4f, 12f, 32f));
            a.Add(Kit.Attack(crush, crush2Clip, 0.4f, 12f, 34f));
            a.Add(Kit.Attack(crush, tollClip, 1.9f, 12f, 56f));
            Kit.SetSpecial(p, Kit.Attack(spec, peals, 0f, 20f, 80f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.6f);
            Strike.Feet(p, mark, 8f);
        }

        static void ColossusKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var slam = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int slamC = Kit.AddEffect(p, BelMoraFx.ColossusSlam, true, true, 17f, 4f, 0f);
            // the flank buds spawn at the colossus itself
            int budL = Kit.AddEffect(p, BelMoraFx.Bud, false, false, -18f, 4f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Owner);
            // budR mirrors budL from the owner: (-18, 4) against (18, -4). budC, at (26, 0.01),
            // uses the default spawn point instead.
            int budR = Kit.AddEffect(p, BelMoraFx.Bud, false, false, 18f, -4f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Owner);
            int budC = Kit.AddEffect(p, BelMoraFx.Bud, false, false, 26f, 0.01f, 0f);
            var slamClip = Kit.Melee(sh, "Hammer", "ModColossusHammer", voice, 3f, slamC, 20f).Build();
            var slam2Clip = Kit.Melee(sh, "Hammer", "ModColossusHammer2", null, 3f, slamC, 30f).Speed(1.1f).Build();
            // The seeding slam adds budC on frame 3. Its builder stays open and is built inside
            // a.Add below.
            var seed = Kit.Melee(sh, "Hammer", "ModColossusSeeding", voice, 3f, slamC, 40f).Speed(0.85f)
                         .Ev(3, "AnimAttack", budC);
            // Both flank buds fire on frame 4, with budR 0.08 after budL.
            var budding = Still(sh, "Budding", "ModColossusBudding").Ev(4, "AnimAttack", budL)
                .Ev(4, "AnimAttack", budR, 0.08f).EvO(4, "AnimSound", voice).Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(slam, slamClip, 0.45f, 12f, 32f));
            a.Add(Kit.Attack(slam, slam2Clip, 0.45f, 12f, 34f));
            a.Add(Kit.Attack(slam, seed.Build(), 2f, 12f, 40f));
            Kit.SetSpecial(p, Kit.Attack(spec, budding.Build(), 0f, 20f, 120f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.6f);
            Strike.Feet(p, mark, 10f);
            // ColossusGarden gets an open idle and run pair, and either may be null.
            ColossusGarden.OpenIdle = Looped(sh, "IdleOpen", "ModColossusIdleOpen");
            ColossusGarden.OpenRun = Looped(sh, "RunOpen", "ModColossusRunOpen");
        }

        static void ChampionKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var blow = a[0]; var spec = Kit.Special(p); var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int punch = Kit.AddEffect(p, BelMoraFx.ChampionUpper, true, true, 12f, 10f, 0f);
            int haymaker = Kit.AddEffect(p, BelMoraFx.Haymaker, true, true, 16f, 8f, 0f);
            var upperClip = Kit.Melee(sh, "Uppercut", "ModChampionUppercut", voice, 3f, punch, 40f).Build();
            var upper2Clip = Kit.Melee(sh, "Uppercut", "ModChampionUppercut2", null, 3f, punch, 50f).Speed(1.15f).Build();
            // the rush ends in a knockout uppercut that dizzies
            int knockout = Kit.AddEffect(p, FxKit.Finisher(BelMoraFx.ChampionUpper, "ModChampionUpperKO",
                                                          1f, 1.1f, FxFactory.GetStatus("StatusDizzy")),
                                         true, true, 12f, 10f, 0f);
            // The rush hits with punch on frame 3 and with the dizzying knockout on frame 10, with
            // Repeat(2) and 1.2 speed.
            var rushClip = Kit.Melee(sh, "Uppercut", "ModChampionRush", voice, 3f, punch, 50f,
                10f, knockout, 90f).Repeat(2).Speed(1.2f).Build();
            // The haymaker steps forward 120 on frame 5 as its hit lands, and stops on frame
            // 6.
            var hay = Still(sh, "Haymaker", "ModChampionHaymaker").EvF(5, "AnimMove", 120f).Ev(5, "AnimAttack", haymaker)
                .EvO(5, "AnimSound", voice).Ev(6, "AnimMoveStop").Ev(-1, "AnimRun");
            a.Clear();
            a.Add(Kit.Attack(blow, upperClip, 0.35f, 8f, 26f));
            a.Add(Kit.Attack(blow, upper2Clip, 0.35f, 8f, 28f));
            a.Add(Kit.Attack(blow, rushClip, 1.7f, 10f, 40f));
            Kit.SetSpecial(p, Kit.Attack(spec, hay.Build(), 0f, 8f, 30f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.RandomStarting, 0.55f);
            Strike.Feet(p, mark, 14f);
            // ChampionRounds gets the rest loop, or null when the sheet has no Rest animation.
            ChampionRounds.RestClip = Looped(sh, "Rest", "ModChampionRest");
        }

        // Every body leaves brine where it fell.
        static void LeaveBrine(GameObject go, Player p)
        {
            // Every def in Monsters names this as its customize step. It registers Brine as the
            // death spawn, routes the death through Strike.DeathAtFeet and swaps in the Bel hit
            // splat.
            Kit.AddDeathSpawn(p, BelMoraFx.Brine);
            Strike.DeathAtFeet(p);
            BelArt.UseHitSplat(p, BelMoraFx.HitSplat);
        }

        public static void Register()
        {
            // The effects are built first because the crab's plate traits below and every kit
            // refer to BelMoraFx members.
            BelMoraFx.Build();

            // traits are registered before any template is built
            foreach (var d in Monsters)
            {
                // Each def gets a fresh trait object, so the crab's plate settings stay on the
                // crab. A def with no Quirks entry, such as Spinewalker, gets no behaviour type.
                var tr = new BelMoraTraits();
                if (Quirks.TryGetValue(d.id, out Type beh)) tr.behaviours.Add(beh);
                if (d.id == "BarnacleCrab")
                {
                    // the crab carries a single barnacle plate
                    tr.maxPlates = 1;
                    tr.plateFx = BelMoraFx.BarnaclePlate;
                    tr.plateBreakFx = BelMoraFx.BarnacleBreak;
                }
                // Traits are keyed by the def's PrefabName, not by its id.
                MonsterTraits.Register(d.PrefabName, tr);
            }
            // Every template is built before LinkEvolutions is called, so each id named in an
            // evolveTo array belongs to a def already passed to MonsterFactory.Build.
            foreach (var d in Monsters) MonsterFactory.Build(d);
            MonsterFactory.LinkEvolutions(Monsters);

            // Attack spawns are routed through OnAttackSpawned to the spawning monster's
            // BelBehaviour.
            MonsterEvents.AttackSpawned += OnAttackSpawned;

            // Bel'Mora
            s_deity = DeityFactory.Register(God);
            // s_deity is set just above, before the portrait hook is installed, because that
            // hook's IsBelMora test reads it.
            Strike.KeepAllScales();
            BelTide.Ensure();
            HeroStrikes.Install();

            // her own idol wears her own gold portrait
            var prev = SlotGods.PortraitFor;
            // The previous delegate is captured and called for every case this one does not
            // handle, so other gods' portraits and Bel'Mora's other tiers still come from it. With
            // no previous delegate, those cases return null.
            SlotGods.PortraitFor = (tier, god) =>
                (tier == SlotTier.Gold && IsBelMora(god))
                    ? SlotArt.Clip("DeityGoldIdolBelMora", "Idle", true)
                    : (prev == null ? null : prev(tier, god));
        }

        /// <summary>
        /// Matches by reference or, failing that, by GetName. Because &amp;&amp; binds tighter than
        /// ||, each side is a complete null-checked test, and a null d or an unset s_deity always
        /// gives false.
        /// </summary>
        static bool IsBelMora(Deity d)
        {
            return d != null && s_deity != null && (object)d == (object)s_deity
                || (d != null && s_deity != null && d.GetName() == s_deity.GetName());
        }

        /// <summary>
        /// A null owner or fx skips the component lookup, and an owner without a BelBehaviour is
        /// ignored.
        /// </summary>
        static void OnAttackSpawned(Player owner, GameObject fx, GameObject template)
        {
            var beh = owner != null && fx != null ? owner.GetComponent<BelBehaviour>() : null;
            if (beh != null) beh.OnAttackSpawned(fx, template);
        }

        /// <summary>
        /// Stays null until Register runs, so IsBelMora returns false before then.
        /// </summary>
        static Deity s_deity;
        /// <summary>
        /// Maps monster ids to the behaviour type that Register adds to that monster's traits. The
        /// kits fill static clip fields on these same types.
        /// </summary>
        static readonly Dictionary<string, Type> Quirks = new Dictionary<string, Type>
        {
            { "BellUrchin", typeof(UrchinGrip) },
            { "Lurefish", typeof(LureBait) },
            { "BarnacleCrab", typeof(CrabSidle) },
            { "BellDiver", typeof(DiverAnchor) },
            { "SaltSiren", typeof(SirenTidesong) },
            { "BrineLamprey", typeof(LampreyLatch) },
            { "BellHermit", typeof(HermitBell) },
            { "AnemoneBoxer", typeof(BoxerFootwork) },
            { "DrownedBell", typeof(BellCast) },
            { "DrownedCaptain", typeof(CaptainGrapple) },
            { "CrownOfThorns", typeof(CrownRegrowth) },
            { "BroodUrchin", typeof(BroodClutch) },
            { "TideMatriarch", typeof(MatriarchLanes) },
            { "JellySiren", typeof(JellyTrail) },
            { "GulperEel", typeof(GulperSwallow) },
            { "SlimeHag", typeof(HagKnot) },
            { "AbyssKraken", typeof(KrakenArms) },
            { "BelltowerHermit", typeof(BelltowerPeals) },
            { "AnemoneColossus", typeof(ColossusGarden) },
            { "ReefChampion", typeof(ChampionRounds) }
        };
        /// <summary>
        /// startingMonsters names the three evolveCost-0 roots by id, so these strings must match
        /// the ids in Monsters.
        /// </summary>
        public static readonly GodDef God = new GodDef
        {
            name = "Bel'Mora",
            text = "Tides leave brine: slows hero",
            flavour = "The bell sank with the town.\nIt rings at high tide.",
            winText = "THE BELL FALLS SILENT",
            portraitArt = "DeityBelMora",
            startingMonsters = new[] { "BellUrchin", "Lurefish", "BarnacleCrab" }
        };
    }
}
