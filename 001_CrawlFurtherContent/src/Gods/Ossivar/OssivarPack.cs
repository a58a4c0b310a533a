/*
 * Builds a bone-themed monster roster, a summoned rat and a god entry, and hooks them into the
 * game when Register runs. Each kit method takes a freshly built Player and its sprite sheet. It
 * reads the prefab's existing first attack, special and voice, builds new effects and animation
 * clips through Kit and ClipBuilder, then clears and refills the attack list and installs a
 * special. Several kits also write clips into static fields of trait classes, so those fields hold
 * whatever the most recent kit call assigned. Register sets everything up in a fixed order:
 * effects, traits, the rat spawner, every monster, evolution links, the god, and finally the
 * follower portrait.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Ossivar
{
    public static class OssivarPack
    {
        /// <summary>
        /// Builds a looping clip only when the sheet contains the named animation, and otherwise
        /// returns null without touching the builder. A sheet lacking "IdleBare", for example,
        /// leaves RattleSkull.BareIdle null.
        /// </summary>
        static exSpriteAnimClip Loop(SpriteSheet sh, string anim, string name)
        {
            if (!sh.Has(anim)) return null;
            return new ClipBuilder(sh, anim, name).Loop().Build();
        }

        /// <summary>
        /// Makes the same presence check as Loop but builds a play-once clip. After Build it
        /// overwrites the stop action with DoNothing, so the returned clip ends with that stop
        /// action whatever the builder set. A missing animation gives null.
        /// </summary>
        static exSpriteAnimClip Once(SpriteSheet sh, string anim, string name)
        {
            if (!sh.Has(anim)) return null;
            var c = new ClipBuilder(sh, anim, name).Once().Build();
            c.stopAction = exSpriteAnimClip.StopAction.DoNothing;
            return c;
        }

        /// <summary>
        /// Gives the starter skeleton two attacks, a ranged lob and a close swipe, and a scripted
        /// collapse as its special. Kit.Order gets Single here, where most later kits pass NoRepeat
        /// with an extra value.
        /// </summary>
        static void RattlebonesKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            // The prefab's original first attack is saved before atks.Clear() below. Every new
            // entry is built from it, so reading index 0 after the clear would find an empty list.
            // The same capture-then-clear order holds in every kit.
            var horrify = atks[0];
            var self = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            // Both effects are added to the player before any clip that refers to them is built.
            // The skull effect passes false, false and the swipe passes true, true for the two
            // flags; the remaining floats differ per effect.
            var skull = Kit.AddEffect(p, OssivarFx.SkullLob, false, false, 10f, 1f);
            var swipe = Kit.AddEffect(p, OssivarFx.RattleSwipe, true, true, 7f, 5f);
            // The lob raises OssSkullOff on frame 1 and the swipe raises OssCallSkull on frame 3.
            // These two custom events pair up across the two attacks.
            var lob = Kit.Shot(sh, "Lob", "ModOssRattleLob", 3, voice, 0f, skull)
                         .Ev(1, "OssSkullOff").Build();
            var swing = Kit.Melee(sh, "Swipe", "ModOssRattleSwipe", voice, 2f, swipe, 60f)
                           .Ev(3, "OssCallSkull").Build();
            // Collapse timeline, traced frame by frame. Frame 0 cuts input, stops movement and
            // raises OssSkullSnap. Frame 1 starts invincibility. Frame 4 raises ModCollapseHeal
            // and plays the voice. Frame 6 raises ModDropBones. Frame 7 stops invincibility. The
            // final frame index -1 returns to AnimRun. The heal and the bone drop both sit inside
            // the frame 1 to 7 invincible window, and the stop event must stay after the start.
            var collapse = new ClipBuilder(sh, "Collapse", "ModOssRattleCollapse").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(0, "OssSkullSnap")
                .Ev(1, "AnimStartInvincibility").Ev(4, "ModCollapseHeal")
                .EvO(4, "AnimSound", voice).Ev(6, "ModDropBones")
                .Ev(7, "AnimStopInvincibility").Ev(-1, "AnimRun").Build();
            // These clips go into static fields on RattleSkull, so they are shared by every
            // Rattlebones and overwritten each time this kit runs. They are null when the sheet
            // has no bare animations.
            RattleSkull.BareIdle = Loop(sh, "IdleBare", "ModOssRattleIdleBare");
            RattleSkull.BareRun = Loop(sh, "RunBare", "ModOssRattleRunBare");
            atks.Clear();
            // Insertion order fixes the indices: the lob is entry 0 and the swipe is entry 1. Both
            // reuse horrify as their base but pass different numbers.
            atks.Add(Kit.Attack(horrify, lob, 1.6f, 24f, 62f, 18f));
            atks.Add(Kit.Attack(horrify, swing, 0.9f, 6f, 16f, 0f));
            Kit.SetSpecial(p, Kit.Attack(self, collapse, 0f, 0f, 40f, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Single);
            // The mark is taken near the top and passed back here with a per-monster value. Across
            // the roster that value runs from 4 (the rat) to 18 (Tombwright and Mammoth).
            Strike.Feet(p, strike, 9f);
        }

        /// <summary>
        /// Builds a single bite attack and a howl special. The bite reuses the prefab's first
        /// existing effect.
        /// </summary>
        static void HoundKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var bite = atks[0];
            var charm = Kit.Special(p);
            var voice = Kit.Voice(p);
            // Kit.Effects(p)[0] requires the base prefab to already carry at least one effect.
            // That effect is passed as the final argument of the fang effect below, so the bite is
            // built with it attached.
            var stun = Kit.Effects(p)[0];
            var strike = Strike.Mark(p);
            var fang = Kit.AddEffect(p, OssivarFx.HoundBite, true, true, 12f, 6f, 0f, float.NaN,
                                     DamageEffectData.eSpawnPoint.Default, stun);
            // The howl cloud is the only effect here spawned with eSpawnPoint.OnTarget, and its
            // damage-style floats are all zero.
            var cloud = Kit.AddEffect(p, OssivarFx.HoundHowl, false, false, 0f, 0f, 0f, float.NaN,
                                      DamageEffectData.eSpawnPoint.OnTarget);
            // Kit.Melee takes repeated groups of a float, an effect and a float after the voice.
            // This bite passes two groups, (2, fang, 70) and (4, fang, 50), so the same fang
            // effect appears twice in one clip.
            var nip = Kit.Melee(sh, "Bite", "ModOssHoundBite", voice, 2f, fang, 70f, 4f, fang, 50f).Build();
            // The howl stops input and movement on frame 0 and spawns the cloud with the voice on
            // frame 3. On the last frame it raises ModSprint with 2.5 before returning to AnimRun.
            var howl = new ClipBuilder(sh, "Howl", "ModOssHoundHowl").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(3, "AnimAttack", cloud, 0f).EvO(3, "AnimSound", voice)
                .EvF(-1, "ModSprint", 2.5f, 0f).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(bite, nip, 1.1f, 10f, 22f));
            Kit.SetSpecial(p, Kit.Attack(charm, howl, 0f, 0f, 34f, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Single);
            Strike.Feet(p, strike, 6f);
        }

        /// <summary>
        /// The crow has one aimed peck and a channelled caw special. Like the Rattlebones, it is
        /// ordered with Single.
        /// </summary>
        static void CrowKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var peck = atks[0];
            var dirt = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var beak = Kit.AddEffect(p, OssivarFx.CrowPeck, true, true, 12f, 6f);
            // AimLock wraps the builder before events are added. The peck then moves at 170 and
            // spawns the beak effect on frame 2, and stops moving on frame 3, so the lunge lasts
            // one frame.
            var rake = OssClips.AimLock(new ClipBuilder(sh, "Peck", "ModOssCrowPeck").Once(), 1)
                .EvF(2, "AnimMove", 170f, 0f).Ev(2, "AnimAttack", beak, 0f)
                .EvO(2, "AnimSound", voice).Ev(3, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // Channel takes the builder, the voice, a number and the custom event name. Here it
            // produces the caw special, which raises OssCaw.
            var caw = OssClips.Channel(new ClipBuilder(sh, "Caw", "ModOssCrowCaw").Once(),
                                       voice, 3, "OssCaw").Build();
            atks.Clear();
            atks.Add(Kit.Attack(peck, rake, 1.2f, 10f, 24f));
            Kit.SetSpecial(p, Kit.Attack(dirt, caw, 0f, 0f, 90f, 30f), 5f);
            Kit.Order(p, Attacks.eAttackOrderType.Single);
            Strike.Feet(p, strike, 9f);
        }

        /// <summary>
        /// The lancer gets three thrust variants and a three-spear volley special. Every variant
        /// comes from the same "Thrust" animation.
        /// </summary>
        static void LancerKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var stab = atks[0];
            var volley = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var spear = Kit.AddEffect(p, OssivarFx.LancerThrust, true, true, 24f, 12f);
            // The three BoneSpear effects are identical except for the seventh argument (-14,
            // 0.01, 14), which is symmetric about the middle one. All three are handed to a single
            // Shot below, so one volley fires all three.
            var spray0 = Kit.AddEffect(p, OssivarFx.BoneSpear, false, false, 14f, 12f, -14f);
            var spray1 = Kit.AddEffect(p, OssivarFx.BoneSpear, false, false, 14f, 12f, 0.01f);
            var spray2 = Kit.AddEffect(p, OssivarFx.BoneSpear, false, false, 14f, 12f, 14f);
            var thrust = Kit.Melee(sh, "Thrust", "ModOssLancerThrust", voice, 2f, spear, 90f).Build();
            // The second variant passes null instead of the voice and plays at 1.15 speed. The
            // quick follow-ups in most later kits follow the same pattern.
            var step = Kit.Melee(sh, "Thrust", "ModOssLancerThrust2", null, 2f, spear, 100f).Speed(1.15f).Build();
            // FxKit.Finisher wraps the existing LancerThrust effect under a new name with no
            // status and 2.4 as its last value. The wrapped result is registered like any other
            // effect, with the same floats as spear.
            var vault = Kit.AddEffect(p, FxKit.Finisher(OssivarFx.LancerThrust, "ModLancerThrustFling",
                                                        1f, 1.1f, null, 2.4f), true, true, 24f, 12f);
            // The charge's first group uses spear with 170, and its second group uses the vault
            // finisher. It plays slower, at 0.9.
            var charge = Kit.Melee(sh, "Thrust", "ModOssLancerCharge", voice, 2f, spear, 170f,
                                   4f, vault, 60f).Speed(0.9f).Build();
            var pin = Kit.Shot(sh, "Volley", "ModOssLancerVolley", 3, voice, 0f, spray0, spray1, spray2).Build();
            atks.Clear();
            // All three attacks share stab as their base. The charge differs mainly in its larger
            // third and fifth arguments (1.5 and 64, against 0.35 and 38 or 40).
            atks.Add(Kit.Attack(stab, thrust, 0.35f, 18f, 38f));
            atks.Add(Kit.Attack(stab, step, 0.35f, 18f, 40f));
            atks.Add(Kit.Attack(stab, charge, 1.5f, 18f, 64f));
            Kit.SetSpecial(p, Kit.Attack(volley, pin, 0f, 40f, 110f, 28f), 6f);
            // NoRepeat takes an extra value here (0.55). The tier-two and tier-three kits pass
            // 0.55 or 0.6.
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.55f);
            Strike.Feet(p, strike, 12f);
        }

        /// <summary>
        /// Same three-step melee shape as the lancer: a plain spade, a faster voiceless spade, and
        /// a slower finisher. The special is a long channel.
        /// </summary>
        static void GravediggerKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var cut = atks[0];
            var unearth = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var spade = Kit.AddEffect(p, OssivarFx.DigSpade, true, true, 12f, 5f);
            var scoop = Kit.Melee(sh, "Spade", "ModOssDigSpade", voice, 2f, spade, 50f).Build();
            var turn = Kit.Melee(sh, "Spade", "ModOssDigSpade2", null, 2f, spade, 60f).Speed(1.15f).Build();
            // The finisher wraps DigSpade with the status fetched by the name "StatusLavaSteveGoo"
            // and a last value of 1. GrimKit later fetches the same status.
            var backfill = Kit.AddEffect(p, FxKit.Finisher(OssivarFx.DigSpade, "ModOssDigSpadeDirt",
                1f, 1.1f, FxFactory.GetStatus("StatusLavaSteveGoo"), 1f), true, true, 12f, 5f);
            var slam = Kit.Melee(sh, "Spade", "ModOssDigBackfill", voice, 2f, spade, 90f,
                                 4f, backfill, 40f).Speed(0.9f).Build();
            // The unearth channel passes 5 and raises OssUnearth. The special's fourth float is
            // 120, the largest among the melee kits here.
            var call = OssClips.Channel(new ClipBuilder(sh, "Unearth", "ModOssUnearth").Once(),
                                        voice, 5, "OssUnearth").Build();
            atks.Clear();
            atks.Add(Kit.Attack(cut, scoop, 0.35f, 10f, 24f));
            atks.Add(Kit.Attack(cut, turn, 0.35f, 10f, 26f));
            atks.Add(Kit.Attack(cut, slam, 1.5f, 10f, 38f));
            Kit.SetSpecial(p, Kit.Attack(unearth, call, 0f, 0f, 120f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.55f);
            Strike.Feet(p, strike, 10f);
        }

        /// <summary>
        /// The tusk has three gore variants and an aimed charge special. The charge is bracketed by
        /// custom on and off events.
        /// </summary>
        static void GravetuskKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var gore = atks[0];
            var charge = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var horn = Kit.AddEffect(p, OssivarFx.TuskGore, true, true, 12f, 11f);
            var rush = Kit.AddEffect(p, OssivarFx.TuskRush, true, true, 12f, 8f);
            var pin = Kit.Melee(sh, "Gore", "ModOssTuskGore", voice, 2f, horn, 60f).Build();
            var step = Kit.Melee(sh, "Gore", "ModOssTuskGore2", null, 2f, horn, 70f).Speed(1.1f).Build();
            var vault = Kit.AddEffect(p, FxKit.Finisher(OssivarFx.TuskGore, "ModOssTuskGoreToss",
                                                        1f, 1.1f, null, 2.4f), true, true, 12f, 11f);
            // Unlike the other finishers, the toss opens with the rush effect rather than horn,
            // then follows with the vault finisher in its second group.
            var toss = Kit.Melee(sh, "Gore", "ModOssTuskToss", voice, 2f, rush, 130f,
                                 4f, vault, 40f).Speed(0.9f).Build();
            // Charge timeline: OssChargeOn on frame 1, a 230 move with the rush attack and voice
            // on frame 2, then AnimMoveStop and OssChargeOff together on frame 7. Each On needs
            // its Off in the same clip.
            var plough = OssClips.AimLock(new ClipBuilder(sh, "Charge", "ModOssTuskCharge").Once(), 1)
                .Ev(1, "OssChargeOn").EvF(2, "AnimMove", 230f, 0f).Ev(2, "AnimAttack", rush, 0f)
                .EvO(2, "AnimSound", voice).Ev(7, "AnimMoveStop").Ev(7, "OssChargeOff")
                .Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(gore, pin, 0.4f, 10f, 26f));
            atks.Add(Kit.Attack(gore, step, 0.4f, 10f, 28f));
            atks.Add(Kit.Attack(gore, toss, 1.8f, 10f, 48f));
            Kit.SetSpecial(p, Kit.Attack(charge, plough, 0f, 30f, 90f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.6f);
            Strike.Feet(p, strike, 13f);
        }

        /// <summary>
        /// Builds three bite attacks and a pounce special for a prefab whose first effect is again
        /// reused as a stun.
        /// </summary>
        static void BarghestKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var bite = atks[0];
            var pounce = Kit.Special(p);
            var voice = Kit.Voice(p);
            var stun = Kit.Effects(p)[0];
            var strike = Strike.Mark(p);
            // The first existing effect is passed both to fang and to the toll finisher. So every
            // bite variant, including the finisher group, is built with it.
            var fang = Kit.AddEffect(p, OssivarFx.BarghestBite, true, true, 13f, 12f, 0f, float.NaN,
                                     DamageEffectData.eSpawnPoint.Default, stun);
            var spring = Kit.AddEffect(p, OssivarFx.PounceBite, true, true, 12f, 9f);
            var dust = Kit.AddEffect(p, OssivarFx.PounceDust, false, false, 0f, 0f, 0f, float.NaN,
                                     DamageEffectData.eSpawnPoint.OnTarget);
            var bite1 = Kit.Melee(sh, "Bite", "ModOssBarghestBite", voice, 2f, fang, 60f, 4f, fang, 30f).Build();
            var bite2 = Kit.Melee(sh, "Bite", "ModOssBarghestBite2", null, 2f, fang, 70f, 4f, fang, 30f).Speed(1.1f).Build();
            var toll = Kit.AddEffect(p, FxKit.Finisher(OssivarFx.BarghestBite, "ModOssBarghestBiteDread",
                                                       1f, 1.1f, FxFactory.GetStatus("StatusDizzy"), 1f),
                                     true, true, 13f, 12f, 0f, float.NaN,
                                     DamageEffectData.eSpawnPoint.Default, stun);
            // The maul passes three groups: (2, spring, 120), (3, fang, 30) and (4, toll, 20). It
            // opens with the pounce effect and ends with the finisher.
            var maul = Kit.Melee(sh, "Bite", "ModOssBarghestMaul", voice, 2f, spring, 120f,
                                 3f, fang, 30f, 4f, toll, 20f).Speed(0.9f).Build();
            // The pounce is invincible from frame 2 to frame 6. OssPounce and the voice fire on
            // frame 2. On frame 6 invincibility ends in the same frame that spring and the
            // on-target dust both spawn.
            var leap = OssClips.AimLock(new ClipBuilder(sh, "Pounce", "ModOssBarghestPounce").Once(), 1)
                .Ev(2, "AnimStartInvincibility").Ev(2, "OssPounce")
                .EvO(2, "AnimSound", voice).Ev(6, "AnimStopInvincibility")
                .Ev(6, "AnimAttack", spring, 0f).Ev(6, "AnimAttack", dust, 0f)
                .Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(bite, bite1, 0.35f, 10f, 26f));
            atks.Add(Kit.Attack(bite, bite2, 0.35f, 10f, 28f));
            atks.Add(Kit.Attack(bite, maul, 1.6f, 10f, 46f));
            Kit.SetSpecial(p, Kit.Attack(pounce, leap, 0f, 30f, 88f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.55f);
            Strike.Feet(p, strike, 9f);
        }

        /// <summary>
        /// The priest uses three Shot attacks built on the "Bolt" animation and a channelled raise
        /// special.
        /// </summary>
        static void PriestKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var bolt = atks[0];
            var choir = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var shard = Kit.AddEffect(p, OssivarFx.MarrowBolt, false, false, 12f, 12f);
            var zap = Kit.Shot(sh, "Bolt", "ModOssPriestBolt", 3, voice, 0f, shard).Build();
            // The left and right bolts differ from shard only by -30 and 30 in the seventh
            // argument. The litany fires left, shard and right together, with 0.06 where the
            // single shots pass 0.
            var left = Kit.AddEffect(p, OssivarFx.MarrowBolt, false, false, 12f, 12f, -30f);
            var right = Kit.AddEffect(p, OssivarFx.MarrowBolt, false, false, 12f, 12f, 30f);
            var snap = Kit.Shot(sh, "Bolt", "ModOssPriestBolt2", 3, null, 0f, shard).Speed(1.15f).Build();
            var chant = Kit.Shot(sh, "Bolt", "ModOssPriestLitany", 3, voice, 0.06f, left, shard, right).Speed(0.85f).Build();
            var call = OssClips.Channel(new ClipBuilder(sh, "Raise", "ModOssPriestRaise").Once(),
                                        voice, 5, "OssRaise").Build();
            atks.Clear();
            // The quick bolts pass 60 as their fourth argument and the litany passes 50. The
            // remaining values are the same for all three: 120 and 45.
            atks.Add(Kit.Attack(bolt, zap, 0.45f, 60f, 120f, 45f));
            atks.Add(Kit.Attack(bolt, snap, 0.45f, 60f, 120f, 45f));
            atks.Add(Kit.Attack(bolt, chant, 2.1f, 50f, 120f, 45f));
            // With 200 as its fourth float, the priest's special has the largest value of that
            // slot in the whole roster.
            Kit.SetSpecial(p, Kit.Attack(choir, call, 0f, 40f, 200f, 40f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.6f);
            Strike.Feet(p, strike, 12f);
        }

        /// <summary>
        /// The vulture's three rakes are aimed dashes and its special is a dive that lands on the
        /// target.
        /// </summary>
        static void VultureKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var swoop = atks[0];
            var dive = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var talon = Kit.AddEffect(p, OssivarFx.VultureRake, true, true, 7f, 5f);
            var drop = Kit.AddEffect(p, OssivarFx.DiveHit, false, false, 0f, 0f, 0f, float.NaN,
                                     DamageEffectData.eSpawnPoint.OnTarget);
            var strafe = OssClips.AimLock(new ClipBuilder(sh, "Rake", "ModOssVultureRake").Once(), 1)
                .EvF(2, "AnimMove", 170f, 0f).Ev(2, "AnimAttack", talon, 0f)
                .EvO(2, "AnimSound", voice).Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            var sweep = OssClips.AimLock(new ClipBuilder(sh, "Rake", "ModOssVultureRake2").Once().Speed(1.1f), 1)
                .EvF(2, "AnimMove", 190f, 0f).Ev(2, "AnimAttack", talon, 0f)
                .Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // The double rake repeats twice at 1.2 speed. Trace: it dashes 220 and attacks on
            // frame 2, frees facing through AnimInputMultiplyFreeFace on frame 5 and ends that on
            // frame 7, then dashes and attacks again on frame 8 and stops on frame 10. The facing
            // window sits between the two passes.
            var pair = OssClips.AimLock(new ClipBuilder(sh, "Rake", "ModOssVultureDouble")
                                            .Once().Repeat(2).Speed(1.2f), 1)
                .EvF(2, "AnimMove", 220f, 0f).Ev(2, "AnimAttack", talon, 0f).EvO(2, "AnimSound", voice)
                .EvF(5, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(7, "AnimInputMultiplyStop")
                .EvF(8, "AnimMove", 220f, 0f).Ev(8, "AnimAttack", talon, 0f)
                .Ev(10, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // Plummet timeline: input and movement stop on frame 0, OssPlummetUp on frame 2, and
            // OssPlummetDown on frame 4. On frame 6 the on-target drop effect spawns together with
            // OssPlummetLand and the voice.
            var plummet = new ClipBuilder(sh, "Plummet", "ModOssVulturePlummet").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(2, "OssPlummetUp")
                .Ev(4, "OssPlummetDown").Ev(6, "AnimAttack", drop, 0f)
                .Ev(6, "OssPlummetLand").EvO(6, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(swoop, strafe, 0.4f, 12f, 36f));
            atks.Add(Kit.Attack(swoop, sweep, 0.4f, 12f, 38f));
            atks.Add(Kit.Attack(swoop, pair, 1.8f, 12f, 50f));
            Kit.SetSpecial(p, Kit.Attack(dive, plummet, 0f, 30f, 150f, 30f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.6f);
            Strike.Feet(p, strike, 10f);
        }

        /// <summary>
        /// The rider has a sweep, a thrown lance and a joust special. It also prepares the clips
        /// its RiderUnhorse trait uses once dismounted.
        /// </summary>
        static void RiderKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var sweep = atks[0];
            var joust = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var plow = Kit.AddEffect(p, OssivarFx.LanceSweep, true, true, 20f, 15f);
            var tip = Kit.AddEffect(p, OssivarFx.JoustTip, true, true, 34f, 17f);
            var trample = Kit.AddEffect(p, OssivarFx.JoustTrample, true, true, 10f, 6f);
            var fling = Kit.AddEffect(p, OssivarFx.LanceThrow, false, false, 12f, 15f);
            var foot = Kit.AddEffect(p, OssivarFx.FootThrustTip, true, true, 27f, 14f);
            var swing = Kit.Melee(sh, "Sweep", "ModOssRiderSweep", voice, 2f, plow, 40f).Build();
            // AimLock gets 2 here. On frame 3 the joust moves 230, raises OssJoustOn and spawns
            // both tip and trample. Frame 9 stops movement and raises OssJoustOff, so both hit
            // effects start within the on/off window.
            var couch = OssClips.AimLock(new ClipBuilder(sh, "Joust", "ModOssRiderJoust").Once(), 2)
                .EvF(3, "AnimMove", 230f, 0f).Ev(3, "OssJoustOn")
                .Ev(3, "AnimAttack", tip, 0f).Ev(3, "AnimAttack", trample, 0f)
                .EvO(3, "AnimSound", voice).Ev(9, "AnimMoveStop").Ev(9, "OssJoustOff")
                .Ev(-1, "AnimRun").Build();
            var lean = Kit.Shot(sh, "FootThrow", "ModOssRiderThrow", 2, voice, 0f, fling).Build();
            // The dismounted thrust uses the foot effect registered above on this same player. It
            // is stored in a static field, so the last RiderKit call decides which player's effect
            // it names.
            RiderUnhorse.FootThrust = OssClips.AimLock(
                new ClipBuilder(sh, "FootThrust", "ModOssRiderThrust").Once(), 1)
                .EvF(2, "AnimMove", 200f, 0f).Ev(2, "AnimAttack", foot, 0f)
                .EvO(2, "AnimSound", voice).Ev(6, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // All six dismount clips go through Loop or Once, so any animation missing from the
            // sheet leaves its RiderUnhorse field null.
            RiderUnhorse.CrackIdle = Loop(sh, "IdleCracked", "ModOssRiderIdleCracked");
            RiderUnhorse.CrackRun = Loop(sh, "RunCracked", "ModOssRiderRunCracked");
            RiderUnhorse.UnhorseClip = Once(sh, "Unhorse", "ModOssRiderUnhorse");
            RiderUnhorse.FootIdle = Loop(sh, "FootIdle", "ModOssRiderFootIdle");
            RiderUnhorse.FootRun = Loop(sh, "FootRun", "ModOssRiderFootRun");
            RiderUnhorse.FootDeath = Once(sh, "FootDeath", "ModOssRiderFootDeath");
            atks.Clear();
            atks.Add(Kit.Attack(sweep, swing, 1.6f, 14f, 38f));
            // The throw is the only attack here with a fourth float (20). Both attacks pass a
            // large third value (1.6 and 1.8), and the list is ordered Single.
            atks.Add(Kit.Attack(sweep, lean, 1.8f, 30f, 100f, 20f));
            Kit.SetSpecial(p, Kit.Attack(joust, couch, 0f, 40f, 130f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Single);
            Strike.Feet(p, strike, 15f);
        }

        /// <summary>
        /// The spinehook has rake variants and a harpoon shot special.
        /// </summary>
        static void SpinehookKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var rake = atks[0];
            var harpoon = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var hook = Kit.AddEffect(p, OssivarFx.HookRake, true, true, 18f, 13f);
            var barb = Kit.AddEffect(p, OssivarFx.Harpoon, false, false, 23f, 16f);
            var pin = Kit.Melee(sh, "Rake", "ModOssHookRake", voice, 2f, hook, 40f).Build();
            var jab = Kit.Melee(sh, "Rake", "ModOssHookRake2", null, 2f, hook, 50f).Speed(1.1f).Build();
            // The reel's second group reuses hook with 0 as its trailing value, where every other
            // second group in the roster passes a nonzero one.
            var reel = Kit.Melee(sh, "Rake", "ModOssHookReel", voice, 2f, hook, 110f, 4f, hook, 0f).Speed(0.9f).Build();
            var woven = Kit.Shot(sh, "Harpoon", "ModOssHookHarpoon", 3, voice, 0f, barb).Build();
            atks.Clear();
            atks.Add(Kit.Attack(rake, pin, 0.4f, 10f, 28f));
            atks.Add(Kit.Attack(rake, jab, 0.4f, 10f, 30f));
            atks.Add(Kit.Attack(rake, reel, 1.8f, 10f, 46f));
            Kit.SetSpecial(p, Kit.Attack(harpoon, woven, 0f, 30f, 100f, 24f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.6f);
            Strike.Feet(p, strike, 16f);
        }

        /// <summary>
        /// The tombwright's mallet attacks each raise OssMalletKnock. Its special raises stones.
        /// </summary>
        static void TombwrightKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var smash = atks[0];
            var chisel = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var face = Kit.AddEffect(p, OssivarFx.MalletSmash, true, true, 19f, 5f);
            var bash = Kit.Melee(sh, "Mallet", "ModOssTombMallet", voice, 3f, face, 30f)
                          .Ev(3, "OssMalletKnock").Build();
            var bash2 = Kit.Melee(sh, "Mallet", "ModOssTombMallet2", null, 3f, face, 40f)
                           .Speed(1.1f).Ev(3, "OssMalletKnock").Build();
            // The wedge wraps SpikeBurst with 0.7 in place of the 1.1 used by the other finishers.
            // It is added with false, false and 0.01 as its second float.
            var wedge = Kit.AddEffect(p, FxKit.Finisher(OssivarFx.SpikeBurst, "ModOssuarySpikeBurstChisel",
                                                        1f, 0.7f, null, 1f),
                                      false, false, 26f, 0.01f);
            // The chisel clip repeats twice at 1.2 speed. It knocks on frames 3 and 10, and on
            // frame 10 it also spawns the wedge finisher, so the spike burst comes only with the
            // second knock.
            var star = Kit.Melee(sh, "Mallet", "ModOssTombChisel", voice, 3f, face, 40f,
                                 10f, face, 70f).Repeat(2).Speed(1.2f)
                          .Ev(3, "OssMalletKnock").Ev(10, "OssMalletKnock")
                          .Ev(10, "AnimAttack", wedge, 0f).Build();
            // Raising the stones is aim-locked with 3 and fires OssRaiseStones together with the
            // voice on frame 4.
            var gather = OssClips.AimLock(new ClipBuilder(sh, "Raise", "ModOssTombRaise").Once(), 3)
                .Ev(4, "OssRaiseStones").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(smash, bash, 0.45f, 10f, 26f));
            atks.Add(Kit.Attack(smash, bash2, 0.45f, 10f, 28f));
            atks.Add(Kit.Attack(smash, star, 2f, 10f, 40f));
            Kit.SetSpecial(p, Kit.Attack(chisel, gather, 0f, 20f, 100f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.6f);
            Strike.Feet(p, strike, 18f);
        }

        /// <summary>
        /// The coffin bearer slams and has a whirl special. It also supplies the fling and dizzy
        /// clips read through BearerWhirl's static fields.
        /// </summary>
        static void CoffinBearerKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var slam = atks[0];
            var whirl = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var lid = Kit.AddEffect(p, OssivarFx.CoffinSlam, true, true, 30f, 5f);
            var shove = Kit.Melee(sh, "Slam", "ModOssCoffinSlam", voice, 3f, lid, 30f).Build();
            var patch = Kit.Melee(sh, "Slam", "ModOssCoffinSlam2", null, 3f, lid, 40f).Speed(1.1f).Build();
            var heel = Kit.AddEffect(p, FxKit.Finisher(OssivarFx.CoffinSlam, "ModOssCoffinSlamHeave",
                                                       1f, 1.1f, null, 2.2f), true, true, 30f, 5f);
            // The pall repeats twice at 1.2 speed. Its second group, at 10, uses the heave
            // finisher with 80.
            var waltz = Kit.Melee(sh, "Slam", "ModOssCoffinPall", voice, 3f, lid, 40f,
                                  10f, heel, 80f).Repeat(2).Speed(1.2f).Build();
            // The whirl repeats five times. Input and movement stop and OssWhirlOn and the voice
            // fire on frame 0. The last frame raises AnimRun and then OssWhirlEnd, in that order.
            var spin = new ClipBuilder(sh, "Whirl", "ModOssCoffinWhirl").Once().Repeat(5)
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(0, "OssWhirlOn")
                .EvO(0, "AnimSound", voice).Ev(-1, "AnimRun").Ev(-1, "OssWhirlEnd").Build();
            // The fling clip raises OssFlingHit with the voice on frame 3 and returns to AnimRun.
            // The dizzy clip is looped and is null if the sheet has no "Dizzy".
            BearerWhirl.FlingClip = new ClipBuilder(sh, "Fling", "ModOssCoffinFling").Once()
                .Ev(3, "OssFlingHit").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            BearerWhirl.DizzyClip = Loop(sh, "Dizzy", "ModOssCoffinDizzy");
            atks.Clear();
            atks.Add(Kit.Attack(slam, shove, 0.45f, 14f, 34f));
            atks.Add(Kit.Attack(slam, patch, 0.45f, 14f, 36f));
            atks.Add(Kit.Attack(slam, waltz, 2.1f, 14f, 48f));
            Kit.SetSpecial(p, Kit.Attack(whirl, spin, 0f, 0f, 60f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.6f);
            Strike.Feet(p, strike, 15f);
        }

        /// <summary>
        /// The mammoth's tusk attacks, quake channel and custom run clip all mark footfalls.
        /// </summary>
        static void MammothKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var tusk = atks[0];
            var quake = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var tip = Kit.AddEffect(p, OssivarFx.MammothTusk, true, true, 20f, 15f);
            var strike1 = Kit.Melee(sh, "Tusk", "ModOssMammothTusk", voice, 2f, tip, 30f).Build();
            var strike2 = Kit.Melee(sh, "Tusk", "ModOssMammothTusk2", null, 2f, tip, 40f).Speed(1.1f).Build();
            // The stampede raises OssFootfall on frames 2 and 4 while playing at 0.85 speed.
            var stomp = Kit.Melee(sh, "Tusk", "ModOssMammothStampede", voice, 2f, tip, 90f)
                           .Speed(0.85f).Ev(2, "OssFootfall").Ev(4, "OssFootfall").Build();
            var heave = OssClips.Channel(new ClipBuilder(sh, "Quake", "ModOssMammothQuake").Once(),
                                         voice, 4, "OssCrossQuake").Build();
            // The run loop raises OssFootfall on frames 0 and 3 of every cycle. It is passed to
            // R.Set together with the field name "m_animationRun".
            var lope = new ClipBuilder(sh, "Run", "ModOssMammothRun").Loop()
                .Ev(0, "OssFootfall").Ev(3, "OssFootfall").Build();
            R.Set(p, "m_animationRun", lope);
            atks.Clear();
            atks.Add(Kit.Attack(tusk, strike1, 0.45f, 12f, 30f));
            atks.Add(Kit.Attack(tusk, strike2, 0.45f, 12f, 32f));
            atks.Add(Kit.Attack(tusk, stomp, 2f, 12f, 44f));
            Kit.SetSpecial(p, Kit.Attack(quake, heave, 0f, 0f, 60f, 0f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.6f);
            Strike.Feet(p, strike, 18f);
        }

        /// <summary>
        /// The razorback's third slash also fires three tusk shards. Its idle and run clips come in
        /// six numbered variants for RazorQuills.
        /// </summary>
        static void RazorbackKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var slash = atks[0];
            var quills = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var blade = Kit.AddEffect(p, OssivarFx.RazorSlash, true, true, 15f, 16f);
            var gash1 = Kit.Melee(sh, "Slash", "ModOssRazorSlash", voice, 2f, blade, 50f).Build();
            var gash2 = Kit.Melee(sh, "Slash", "ModOssRazorSlash2", null, 2f, blade, 60f).Speed(1.1f).Build();
            // The loop adds effects for -20, 0.01 and 20 in that order, so shards[0], shards[1]
            // and shards[2] hold those three. The gash fires all of them on frame 4.
            var shards = new List<int>();
            foreach (var a in new[] { -20f, 0.01f, 20f })
                shards.Add(Kit.AddEffect(p, OssivarFx.TuskShard, false, false, 16f, 12f, a));
            var gash3 = Kit.Melee(sh, "Slash", "ModOssRazorGash", voice, 2f, blade, 120f, 4f, blade, 40f)
                           .Speed(0.9f).Ev(4, "AnimAttack", shards[0], 0f).Ev(4, "AnimAttack", shards[1], 0f)
                           .Ev(4, "AnimAttack", shards[2], 0f).Build();
            // AimLock gets 0 here. The skid moves 220 from frame 0, stops on frame 3 and raises
            // OssQuillFire with the voice on frame 4.
            var bristle = OssClips.AimLock(new ClipBuilder(sh, "Skid", "ModOssRazorSkid").Once(), 0)
                .EvF(0, "AnimMove", 220f, 0f).Ev(3, "AnimMoveStop").Ev(4, "OssQuillFire")
                .EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            var idles = new exSpriteAnimClip[6];
            var runs = new exSpriteAnimClip[6];
            // Trace of the names: i = 0 reads "Idle" and "Run", and i = 1 to 5 read "Idle1" to
            // "Idle5" and "Run1" to "Run5". The clip names run ModOssRazorIdle0 to 5, and any
            // missing animation leaves a null slot.
            for (int i = 0; i <= 5; i++)
            {
                idles[i] = Loop(sh, i == 0 ? "Idle" : "Idle" + i, "ModOssRazorIdle" + i);
                runs[i] = Loop(sh, i == 0 ? "Run" : "Run" + i, "ModOssRazorRun" + i);
            }
            RazorQuills.Idles = idles;
            RazorQuills.Runs = runs;
            atks.Clear();
            atks.Add(Kit.Attack(slash, gash1, 0.35f, 10f, 26f));
            atks.Add(Kit.Attack(slash, gash2, 0.35f, 10f, 28f));
            atks.Add(Kit.Attack(slash, gash3, 1.7f, 10f, 46f));
            Kit.SetSpecial(p, Kit.Attack(quills, bristle, 0f, 30f, 100f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.55f);
            Strike.Feet(p, strike, 16f);
        }

        /// <summary>
        /// The cerberus has two bites, a frenzy finisher that sets the target on fire, and a breath
        /// special driven by staged events.
        /// </summary>
        static void CerberusKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var bite = atks[0];
            var breath = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var fang = Kit.AddEffect(p, OssivarFx.CerberusBite, true, true, 21f, 17f);
            var snap1 = Kit.Melee(sh, "Bite", "ModOssCerberusBite", voice, 3f, fang, 30f).Build();
            var snap2 = Kit.Melee(sh, "Bite", "ModOssCerberusBite2", null, 3f, fang, 40f).Speed(1.1f).Build();
            var kindle = Kit.AddEffect(p, FxKit.Finisher(OssivarFx.CerberusBite, "ModOssCerberusBiteFire",
                                                         1f, 1.1f, FxFactory.GetStatus("StatusOnFire"), 1f),
                                       true, true, 21f, 17f);
            // The frenzy passes three groups, (2, fang, 90), (3, fang, 20) and (4, kindle, 20), so
            // only its last hit carries the fire status.
            var snarl = Kit.Melee(sh, "Bite", "ModOssCerberusFrenzy", voice, 2f, fang, 90f, 3f, fang, 20f,
                                  4f, kindle, 20f).Speed(0.85f).Build();
            // Breath stages: OssBreathOuter and the voice on frame 2, OssBreathMiddle on frame 3,
            // and OssBreathEnd on frame 9 before AnimRun.
            var flame = OssClips.AimLock(new ClipBuilder(sh, "Breath", "ModOssCerberusBreath").Once(), 1)
                .Ev(2, "OssBreathOuter").EvO(2, "AnimSound", voice).Ev(3, "OssBreathMiddle")
                .Ev(9, "OssBreathEnd").Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(bite, snap1, 0.4f, 10f, 28f));
            atks.Add(Kit.Attack(bite, snap2, 0.4f, 10f, 30f));
            atks.Add(Kit.Attack(bite, snarl, 1.9f, 10f, 42f));
            Kit.SetSpecial(p, Kit.Attack(breath, flame, 0f, 16f, 52f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.6f);
            Strike.Feet(p, strike, 17f);
        }

        /// <summary>
        /// The grim has bites, a lunge special, and the fall, heap and rise clips used by
        /// GrimUndying.
        /// </summary>
        static void GrimKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var bite = atks[0];
            var grasp = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var fang = Kit.AddEffect(p, OssivarFx.GrimBite, true, true, 24f, 17f);
            var lunge = Kit.AddEffect(p, OssivarFx.GrimLunge, true, true, 19f, 12f);
            var craunch1 = Kit.Melee(sh, "Bite", "ModOssGrimBite", voice, 2f, fang, 80f).Build();
            var craunch2 = Kit.Melee(sh, "Bite", "ModOssGrimBite2", null, 2f, fang, 90f).Speed(1.1f).Build();
            var crunch = Kit.AddEffect(p, FxKit.Finisher(OssivarFx.GrimBite, "ModOssGrimBiteChill",
                                                         1f, 1.1f, FxFactory.GetStatus("StatusLavaSteveGoo"), 1f),
                                       true, true, 24f, 17f);
            // The hunt opens with the lunge effect at 150 and finishes with the crunch finisher,
            // which carries the StatusLavaSteveGoo status.
            var bite3 = Kit.Melee(sh, "Bite", "ModOssGrimHunt", voice, 2f, lunge, 150f, 4f, crunch, 40f)
                           .Speed(0.9f).Build();
            var snap = OssClips.AimLock(new ClipBuilder(sh, "Lunge", "ModOssGrimLunge").Once(), 1)
                .EvF(2, "AnimMove", 250f, 0f).Ev(2, "AnimAttack", lunge, 0f)
                .EvO(2, "AnimSound", voice).Ev(6, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // Fall and Rise play once while Heap loops. Each is null when its animation is absent.
            GrimUndying.FallClip = Once(sh, "Fall", "ModOssGrimFall");
            GrimUndying.HeapClip = Loop(sh, "Heap", "ModOssGrimHeap");
            GrimUndying.RiseClip = Once(sh, "Rise", "ModOssGrimRise");
            atks.Clear();
            atks.Add(Kit.Attack(bite, craunch1, 0.4f, 12f, 32f));
            atks.Add(Kit.Attack(bite, craunch2, 0.4f, 12f, 34f));
            atks.Add(Kit.Attack(bite, bite3, 1.8f, 12f, 56f));
            Kit.SetSpecial(p, Kit.Attack(grasp, snap, 0f, 20f, 66f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.6f);
            Strike.Feet(p, strike, 13f);
        }

        /// <summary>
        /// The saint attacks only through custom events that send crows. This is the one roster kit
        /// that calls neither Strike.Mark nor Strike.Feet.
        /// </summary>
        static void SaintKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var horrify = atks[0];
            var mass = Kit.Special(p);
            var voice = Kit.Voice(p);
            var one = OssClips.AimLock(new ClipBuilder(sh, "Send", "ModOssSaintSend").Once(), 2)
                .Ev(2, "OssSendCrow").EvO(2, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            var two = OssClips.AimLock(new ClipBuilder(sh, "Send", "ModOssSaintSend2").Once().Speed(1.15f), 2)
                .Ev(2, "OssSendCrow").Ev(-1, "AnimRun").Build();
            // The pair variant raises OssSendCrow on frames 2 and 3, so it sends two crows where
            // the others send one.
            var three = OssClips.AimLock(new ClipBuilder(sh, "Send", "ModOssSaintSendPair").Once().Speed(0.85f), 2)
                .Ev(2, "OssSendCrow").Ev(3, "OssSendCrow").EvO(2, "AnimSound", voice)
                .Ev(-1, "AnimRun").Build();
            var murder = OssClips.AimLock(new ClipBuilder(sh, "Murder", "ModOssSaintMurder").Once(), 3)
                .Ev(3, "OssMurder").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            var idles = new exSpriteAnimClip[5];
            var runs = new exSpriteAnimClip[5];
            // The names are reversed relative to the razorback: i = 0 to 3 read "Idle0" to
            // "Idle3", and i = 4 reads plain "Idle". The array therefore ends with the unnumbered
            // animation.
            for (int i = 0; i <= 4; i++)
            {
                idles[i] = Loop(sh, i == 4 ? "Idle" : "Idle" + i, "ModOssSaintIdle" + i);
                runs[i] = Loop(sh, i == 4 ? "Run" : "Run" + i, "ModOssSaintRun" + i);
            }
            SaintFlock.Idles = idles;
            SaintFlock.Runs = runs;
            atks.Clear();
            atks.Add(Kit.Attack(horrify, one, 0.45f, 40f, 120f, 36f));
            atks.Add(Kit.Attack(horrify, two, 0.45f, 40f, 120f, 36f));
            atks.Add(Kit.Attack(horrify, three, 2f, 40f, 120f, 36f));
            Kit.SetSpecial(p, Kit.Attack(mass, murder, 0f, 20f, 80f, 20f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.6f);
        }

        /// <summary>
        /// The ossuary slams at a distance with an aim-tuned effect and cracks ribs as its special.
        /// </summary>
        static void OssuaryKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var slam = atks[0];
            var row = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var batter = Kit.AddEffect(p, OssivarFx.OssuarySlam, false, false, 29f, 0.01f);
            // AimReach is applied to batter only. The wider pair effect, 56 against 29 as its
            // first float, is added afterwards without it.
            Kit.AimReach(p, batter, 8f, 8f);
            var pair = Kit.AddEffect(p, OssivarFx.OssuarySlam, false, false, 56f, 0.01f);
            var one = OssClips.AimLock(new ClipBuilder(sh, "Slam", "ModOssuarySlam").Once(), 2)
                .Ev(3, "AnimAttack", batter, 0f).EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            var two = OssClips.AimLock(new ClipBuilder(sh, "Slam", "ModOssuarySlam2").Once().Speed(1.1f), 2)
                .Ev(3, "AnimAttack", batter, 0f).Ev(-1, "AnimRun").Build();
            // The procession fires batter with 0 and pair with 0.18 on the same frame 3. Every
            // slam clip is AimLocked with 2.
            var three = OssClips.AimLock(new ClipBuilder(sh, "Slam", "ModOssuaryProcession")
                                            .Once().Speed(0.85f), 2)
                .Ev(3, "AnimAttack", batter, 0f).Ev(3, "AnimAttack", pair, 0.18f)
                .EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            var pop = OssClips.Channel(new ClipBuilder(sh, "Rib", "ModOssuaryRib").Once(),
                                       voice, 2, "OssRibCrack").Build();
            atks.Clear();
            atks.Add(Kit.Attack(slam, one, 0.45f, 18f, 44f));
            atks.Add(Kit.Attack(slam, two, 0.45f, 18f, 46f));
            // The procession's 2.2 and 80 are the largest third and fifth arguments among this
            // kit's attacks.
            atks.Add(Kit.Attack(slam, three, 2.2f, 18f, 80f));
            Kit.SetSpecial(p, Kit.Attack(row, pop, 0f, 0f, 120f, 0f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.6f);
            Strike.Feet(p, strike, 10f);
        }

        /// <summary>
        /// The wyrm lunges in three variants and lashes as its special. The lash effect is shared
        /// by the coil and the special.
        /// </summary>
        static void WyrmKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var lunge = atks[0];
            var whip = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var snout = Kit.AddEffect(p, OssivarFx.WyrmBite, true, true, 29f, 15f);
            var lash = Kit.AddEffect(p, OssivarFx.WyrmLash, true, true, 17f, 13f);
            var snap = Kit.Melee(sh, "Lunge", "ModOssWyrmLunge", voice, 2f, snout, 30f).Build();
            var snap2 = Kit.Melee(sh, "Lunge", "ModOssWyrmLunge2", null, 2f, snout, 40f).Speed(1.1f).Build();
            var coil = Kit.Melee(sh, "Lunge", "ModOssWyrmCoil", voice, 2f, snout, 60f, 4f, lash, 0f)
                          .Speed(0.85f).Build();
            // AimLock gets 4, and the lash fires with the voice on frame 5, later than any other
            // aimed special here.
            var thrash = OssClips.AimLock(new ClipBuilder(sh, "Lash", "ModOssWyrmLash").Once(), 4)
                .Ev(5, "AnimAttack", lash, 0f).EvO(5, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(lunge, snap, 0.45f, 16f, 36f));
            atks.Add(Kit.Attack(lunge, snap2, 0.45f, 16f, 38f));
            atks.Add(Kit.Attack(lunge, coil, 2f, 16f, 44f));
            Kit.SetSpecial(p, Kit.Attack(whip, thrash, 0f, 0f, 34f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.6f);
            Strike.Feet(p, strike, 14f);
        }

        /// <summary>
        /// The roc stabs in three aimed dashes and has a grab special. The grab hands off to the
        /// carry and drop clips stored on RocAirlift.
        /// </summary>
        static void RocKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var stab = atks[0];
            var grab = Kit.Special(p);
            var voice = Kit.Voice(p);
            var strike = Strike.Mark(p);
            var spur = Kit.AddEffect(p, OssivarFx.RocStab, true, true, 18f, 11f);
            var one = OssClips.AimLock(new ClipBuilder(sh, "Stab", "ModOssRocStab").Once(), 1)
                .EvF(2, "AnimMove", 170f, 0f).Ev(2, "AnimAttack", spur, 0f)
                .EvO(2, "AnimSound", voice).Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            var two = OssClips.AimLock(new ClipBuilder(sh, "Stab", "ModOssRocStab2").Once().Speed(1.1f), 1)
                .EvF(2, "AnimMove", 190f, 0f).Ev(2, "AnimAttack", spur, 0f)
                .Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // Same two-pass timing as the vulture's double rake: a dash on frame 2, a free-facing
            // window from 5 to 7, a second dash on frame 8, and a stop on frame 10.
            var three = OssClips.AimLock(new ClipBuilder(sh, "Stab", "ModOssRocStrafe")
                                            .Once().Repeat(2).Speed(1.2f), 1)
                .EvF(2, "AnimMove", 220f, 0f).Ev(2, "AnimAttack", spur, 0f).EvO(2, "AnimSound", voice)
                .EvF(5, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(7, "AnimInputMultiplyStop")
                .EvF(8, "AnimMove", 220f, 0f).Ev(8, "AnimAttack", spur, 0f)
                .Ev(10, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // The grab stops input and movement, raises OssGrab with the voice on frame 2, and
            // ends with OssCarry on the last frame. HandOff is applied only to this clip in the
            // whole roster.
            var carry = new ClipBuilder(sh, "Grab", "ModOssRocGrab").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(2, "OssGrab")
                .EvO(2, "AnimSound", voice).Ev(-1, "OssCarry").HandOff().Build();
            RocAirlift.CarryClip = Loop(sh, "Carry", "ModOssRocCarry");
            RocAirlift.DropClip = new ClipBuilder(sh, "Drop", "ModOssRocDrop").Once().Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(stab, one, 0.4f, 12f, 38f));
            atks.Add(Kit.Attack(stab, two, 0.4f, 12f, 40f));
            atks.Add(Kit.Attack(stab, three, 1.9f, 12f, 52f));
            Kit.SetSpecial(p, Kit.Attack(grab, carry, 0f, 30f, 140f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.NoRepeat, 0.6f);
            Strike.Feet(p, strike, 12f);
        }

        /// <summary>
        /// The rat minion gets one bite, its minion tuning and a hit splat. It has no special and
        /// no voice.
        /// </summary>
        static void RatKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var bite = atks[0];
            var strike = Strike.Mark(p);
            var snap = Kit.AddEffect(p, OssivarFx.RatBite, true, true, 7f, 4f);
            var flick = Kit.Melee(sh, "Bite", "ModBoneRatBite", null, 2f, snap, 60f).Build();
            atks.Clear();
            // The prefab's own cooldown, read through bite.m_cooldown, is passed back in, so the
            // rebuilt bite keeps the base value where other kits supply fixed numbers.
            atks.Add(Kit.Attack(bite, flick, bite.m_cooldown, 8f, 16f, 0f));
            Strike.Feet(p, strike, 4f);
            MinionAI.Tune(p, 120f, 10f, 15f, 1.2f, 2f, 1.5f);
            // The hit-splat setter comes from the Vhorrul god's GodArt class, given this god's
            // HitSplat effect. LeaveBones calls it the same way.
            CrawlFurther.Content.Gods.Vhorrul.GodArt.UseHitSplat(p, OssivarFx.HitSplat);
        }

        /// <summary>
        /// Serves as the customize step for every roster entry, but not for the rat. It adds a
        /// BonePile death spawn, places the death at the feet through Strike, and sets the hit
        /// splat.
        /// </summary>
        static void LeaveBones(GameObject go, Player p)
        {
            Kit.AddDeathSpawn(p, OssivarFx.BonePile, 0f);
            Strike.DeathAtFeet(p);
            CrawlFurther.Content.Gods.Vhorrul.GodArt.UseHitSplat(p, OssivarFx.HitSplat);
        }

        /// <summary>
        /// Maps a roster id to the trait set registered for it. An id with no case, such as
        /// "BoneLancer", falls through the switch and gets an OssivarTraits with nothing added.
        /// </summary>
        static OssivarTraits TraitsFor(string id)
        {
            var t = new OssivarTraits();
            switch (id)
            {
                case "Rattlebones": t.Add<RattleSkull>(); break;
                // Four entries also set a flag or value beside their trait: healOnBones for
                // MarrowHound, shepherd for OssuaryPriest, pilesToCrows for OssCarrionSaint, and
                // maxPlates = 3 for Ossuary.
                case "MarrowHound": t.healOnBones = true; t.Add<HoundScent>(); break;
                case "CairnCrow": t.Add<CrowPicker>(); break;
                case "OssGravedigger": t.Add<DiggerGrave>(); break;
                case "OssGravetusk": t.Add<TuskCharge>(); break;
                case "OssBarghest": t.Add<BarghestHamstring>(); break;
                case "OssuaryPriest": t.shepherd = true; t.Add<PriestRaise>(); break;
                case "OssCarrionVulture": t.Add<VultureWatch>(); break;
                case "OssCharnelRider": t.Add<RiderUnhorse>(); break;
                case "OssSpinehook": t.Add<SpinehookReel>(); break;
                case "OssTombwright": t.Add<TombStones>(); break;
                case "OssCoffinBearer": t.Add<BearerWhirl>(); break;
                case "OssBoneMammoth": t.Add<MammothQuake>(); break;
                case "OssRazorback": t.Add<RazorQuills>(); break;
                case "OssCerberus": t.Add<CerberusBreath>(); break;
                case "OssChurchGrim": t.Add<GrimUndying>(); break;
                case "OssCarrionSaint": t.pilesToCrows = true; t.Add<SaintFlock>(); break;
                case "Ossuary": t.maxPlates = 3; t.Add<OssuaryRibs>(); break;
                case "OssMarrowWyrm": t.Add<WyrmMarrow>(); break;
                case "OssCarrionRoc": t.Add<RocAirlift>(); break;
            }
            return t;
        }

        /// <summary>
        /// Handles the global AttackSpawned event. It ignores a null owner and otherwise forwards
        /// the spawned effect and its template only to an OssBehaviour on that owner; owners
        /// without one are skipped.
        /// </summary>
        static void OnAttackSpawned(Player owner, GameObject fx, GameObject template)
        {
            if (owner == null) return;
            var ai = owner.GetComponent<OssBehaviour>();
            if (ai != null) ai.OnAttackSpawned(fx, template);
        }

        /// <summary>
        /// The rat is kept out of Monsters, so it gets no TraitsFor registration, no evolution link
        /// and no LeaveBones. Register builds it separately to make the spawner.
        /// </summary>
        public static readonly MonsterDef Rat = new MonsterDef
        {
            id = "BoneRat",
            art = "OssBoneRat",
            basePrefab = "EnemyTinyRatFodder",
            health = 1.2f,
            kit = RatKit,
        };

        /// <summary>
        /// The roster forms a three-tier tree. The three entries with evolveCost 0 each list two
        /// tier-two ids, the nine 2.5-cost entries list two 4.5-cost ids, and the 4.5-cost entries
        /// list none. Trace: Rattlebones evolves to BoneLancer, which evolves to OssCharnelRider or
        /// OssSpinehook. Each evolveTo id must match an id in this list.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            new MonsterDef { id = "Rattlebones", art = "OssRattlebones", basePrefab = "EnemySkeleton",
                health = 3.5f, evolveCost = 0f, evolveTo = new[] { "BoneLancer", "OssGravedigger" },
                kit = RattlebonesKit, customize = LeaveBones },

            new MonsterDef { id = "MarrowHound", art = "OssMarrowHound", basePrefab = "EnemyGiantRat_Fireball",
                health = 3.5f, speedMult = 1.1f, evolveCost = 0f,
                evolveTo = new[] { "OssGravetusk", "OssBarghest" },
                kit = HoundKit, customize = LeaveBones },

            new MonsterDef { id = "CairnCrow", art = "OssCairnCrow", basePrefab = "EnemyFlyingEye_Dodge",
                health = 3f, evolveCost = 0f, evolveTo = new[] { "OssuaryPriest", "OssCarrionVulture" },
                kit = CrowKit, customize = LeaveBones },

            new MonsterDef { id = "BoneLancer", art = "OssBoneLancer", basePrefab = "EnemyOrc",
                health = 7f, evolveCost = 2.5f,
                evolveTo = new[] { "OssCharnelRider", "OssSpinehook" },
                kit = LancerKit, customize = LeaveBones },

            new MonsterDef { id = "OssGravedigger", art = "OssGravedigger", basePrefab = "EnemyOrc",
                health = 6.5f, evolveCost = 2.5f, damageMult = 1.1f,
                evolveTo = new[] { "OssTombwright", "OssCoffinBearer" },
                kit = GravediggerKit, customize = LeaveBones },

            new MonsterDef { id = "OssGravetusk", art = "OssGravetusk", basePrefab = "EnemyScorpion",
                health = 6.5f, evolveCost = 2.5f, damageMult = 1.2f,
                evolveTo = new[] { "OssBoneMammoth", "OssRazorback" },
                kit = GravetuskKit, customize = LeaveBones },

            new MonsterDef { id = "OssBarghest", art = "OssBarghest", basePrefab = "EnemyGiantRat_Fireball",
                health = 6f, speedMult = 1.1f, evolveCost = 2.5f, damageMult = 0.9f,
                evolveTo = new[] { "OssCerberus", "OssChurchGrim" },
                kit = BarghestKit, customize = LeaveBones },

            new MonsterDef { id = "OssuaryPriest", art = "OssOssuaryPriest", basePrefab = "EnemyFacelessShaman",
                health = 6f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "OssCarrionSaint", "Ossuary" },
                kit = PriestKit, customize = LeaveBones },

            new MonsterDef { id = "OssCarrionVulture", art = "OssCarrionVulture", basePrefab = "EnemyFlyingEye_Rapidfire",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.3f,
                evolveTo = new[] { "OssMarrowWyrm", "OssCarrionRoc" },
                kit = VultureKit, customize = LeaveBones },

            new MonsterDef { id = "OssCharnelRider", art = "OssCharnelRider", basePrefab = "EnemyMinotaur",
                health = 13.5f, speedMult = 1.05f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = RiderKit, customize = LeaveBones },
            new MonsterDef { id = "OssSpinehook", art = "OssSpinehook", basePrefab = "EnemyCapraDemon",
                health = 13f, evolveCost = 4.5f, kit = SpinehookKit, customize = LeaveBones },
            new MonsterDef { id = "OssTombwright", art = "OssTombwright", basePrefab = "EnemyTroll",
                health = 13.5f, speedMult = 0.95f, evolveCost = 4.5f, damageMult = 1.2f,
                kit = TombwrightKit, customize = LeaveBones },
            new MonsterDef { id = "OssCoffinBearer", art = "OssCoffinBearer", basePrefab = "EnemyGhoul",
                health = 14f, speedMult = 0.95f, evolveCost = 4.5f,
                kit = CoffinBearerKit, customize = LeaveBones },
            new MonsterDef { id = "OssBoneMammoth", art = "OssBoneMammoth", basePrefab = "EnemyMinotaur",
                health = 14f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = MammothKit, customize = LeaveBones },
            new MonsterDef { id = "OssRazorback", art = "OssRazorback", basePrefab = "EnemyScorpion",
                health = 12.5f, speedMult = 1.1f, evolveCost = 4.5f,
                kit = RazorbackKit, customize = LeaveBones },
            new MonsterDef { id = "OssCerberus", art = "OssCerberus", basePrefab = "EnemySmallDragon",
                health = 13.5f, evolveCost = 4.5f, damageMult = 1.2f,
                kit = CerberusKit, customize = LeaveBones },
            new MonsterDef { id = "OssChurchGrim", art = "OssChurchGrim", basePrefab = "EnemyGiantRat_Fireball",
                health = 12.5f, speedMult = 1.15f, evolveCost = 4.5f, damageMult = 0.9f,
                kit = GrimKit, customize = LeaveBones },
            new MonsterDef { id = "OssCarrionSaint", art = "OssCarrionSaint", basePrefab = "EnemySkeletonPope",
                health = 12.5f, evolveCost = 4.5f, damageMult = 1.2f,
                kit = SaintKit, customize = LeaveBones },
            new MonsterDef { id = "Ossuary", art = "OssOssuary", basePrefab = "EnemyTroll",
                health = 14f, evolveCost = 4.5f, kit = OssuaryKit, customize = LeaveBones },
            new MonsterDef { id = "OssMarrowWyrm", art = "OssMarrowWyrm", basePrefab = "EnemySmallDragon",
                health = 13f, evolveCost = 4.5f, kit = WyrmKit, customize = LeaveBones },
            new MonsterDef { id = "OssCarrionRoc", art = "OssCarrionRoc", basePrefab = "EnemyBeholder",
                health = 13f, evolveCost = 4.5f, kit = RocKit, customize = LeaveBones },
        };

        /// <summary>
        /// startingMonsters names the three evolveCost-0 ids. The portrait wrapper in Register
        /// matches perks against this name.
        /// </summary>
        public static readonly GodDef God = new GodDef
        {
            name = "Ossivar",
            text = "Bones crawl home: block a hit",
            flavour = "Every bone is his.\nThey crawl back to him.",
            winText = "THE OSSUARY IS SEALED",
            portraitArt = "DeityOssivar",
            startingMonsters = new[] { "Rattlebones", "MarrowHound", "CairnCrow" },
        };

        // Register everything.
        public static void Register()
        {
            // Effects are built first because TraitsFor, the default plate effects, the rat
            // spawner and every kit read fields of OssivarFx.
            OssivarFx.Build();
            // Traits are keyed by the PrefabName of each definition, while evolution lists use the
            // plain id.
            foreach (var def in Monsters)
                MonsterTraits.Register(def.PrefabName, TraitsFor(def.id));
            MonsterTraits.DefaultPlateFx = OssivarFx.PlateOrbit;
            MonsterTraits.DefaultPlateBreakFx = OssivarFx.PlateShatter;
            // The handler is added with +=, so each further Register call adds another
            // subscription and OnAttackSpawned then runs once per call.
            MonsterEvents.AttackSpawned += OnAttackSpawned;

            // The rat is built before the roster, so RatSpawner is assigned before any roster
            // monster is built. If the build returns null, RatSpawner is left as it was.
            var rat = MonsterFactory.Build(Rat);
            if (rat != null)
                OssivarFx.RatSpawner = FxKit.MinionSpawner("ModBoneRatSpawner", rat.gameObject, "FxBonePile", "Rise", 0.5f);
            foreach (var def in Monsters)
                MonsterFactory.Build(def);
            // Evolutions are linked only after every Build call, so all ids named in evolveTo
            // lists have been built by then.
            MonsterFactory.LinkEvolutions(Monsters);

            DeityFactory.Register(God);
            // The existing portrait delegate is captured before being replaced, so the new lambda
            // can fall back to it. Each Register call wraps one more layer.
            var prev = SlotGods.PortraitFor;
            SlotGods.PortraitFor = (tier, perk) =>
            {
                // Only a gold-tier slot whose perk name equals "Ossivar" gets the idol clip. A
                // null perk skips the name check and falls through to the earlier delegate.
                if (tier == SlotTier.Gold && perk != null && perk.GetName() == God.name)
                    return SlotArt.Clip("DeityOssIdol", "Idle", true);
                // Without an earlier delegate, any non-matching slot gets null.
                return prev == null ? null : prev(tier, perk);
            };
            // Strike.KeepAllScales runs last, after all kits have called Strike.Feet and
            // LeaveBones has called Strike.DeathAtFeet during the builds.
            Strike.KeepAllScales();
        }
    }
}
