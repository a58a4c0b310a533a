/*
 * Defines the Ossivar content pack: a bone rat minion, twenty-one evolvable monster definitions
 * and the god that starts with three of them. The static constructor fills Rat, Monsters and God
 * before any member of the class is used. Each definition names a kit method that rebuilds its
 * prefab's attacks and special from the sprite sheet. Every entry in Monsters, but not the rat,
 * also runs LeaveBones as its customize step. Register ties it together in a fixed order: effects,
 * traits per prefab, the attack-spawned hook, the rat spawner, the monsters and their evolution
 * links, the deity, and its slot portrait. Several trait types get their extra clips through
 * static fields that the kits assign.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Content.Gods.Vhorrul;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Ossivar
{
    /// Ossivar the Bone God: reanimation and material. Kills scatter bones.
    public static class OssivarPack
    {
        /// <summary>
        /// Fodder minion kept out of Monsters, so it gets no trait registration. Register builds it
        /// on its own, and its prefab serves only as the object the bone-rat spawner raises.
        /// </summary>
        public static readonly MonsterDef Rat;
        /// <summary>
        /// Monster entries in tree order. Three starters cost 0 and each names two successors. Six
        /// second-stage forms cost 2.5 and each names two successors. Twelve final forms cost 4.5
        /// and have no evolveTo, for 21 entries in all.
        /// </summary>
        public static readonly List<MonsterDef> Monsters;
        /// <summary>
        /// The deity whose name the slot portrait override compares against. Its startingMonsters
        /// lists the three cost-zero roots of the tree.
        /// </summary>
        public static readonly GodDef God;

        /// <summary>
        /// Builds a looping clip for an optional animation. It returns null when the sheet has no
        /// such animation, so any trait field filled from this may hold null.
        /// </summary>
        private static exSpriteAnimClip Loop(SpriteSheet sh, string anim, string name)
        {
            if (!sh.Has(anim)) return null;
            return new ClipBuilder(sh, anim, name).Loop().Build();
        }
        /// <summary>
        /// One-shot counterpart of Loop. It gives the same null result when the animation is
        /// missing.
        /// </summary>
        private static exSpriteAnimClip Once(SpriteSheet sh, string anim, string name)
        {
            if (!sh.Has(anim)) return null;
            exSpriteAnimClip c = new ClipBuilder(sh, anim, name).Once().Build();
            // Assigned after Build, so DoNothing replaces whatever stop action the builder left on
            // the clip.
            c.stopAction = exSpriteAnimClip.StopAction.DoNothing;
            return c;
        }

        // --- kits ---------------------------------------------------------

        private static void RattlebonesKit(Player p, SpriteSheet sh)
        {
            // Every kit follows the same order. It reads the prefab's first attack and its special
            // as templates, adds its new damage effects, builds clips that fire those effects,
            // then clears the attack list and refills it. The templates stay in locals, so
            // clearing the list does not lose them.
            var attacks = Kit.Attacks(p);
            AttackData lob = attacks[0];
            AttackData collapse = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            // Read before the kit changes anything. It is handed back to Strike.Feet at the end
            // together with this monster's own number, 9 for Rattlebones.
            int mark = Strike.Mark(p);
            // AddEffect returns an int that the clips below use to name the effect. For that
            // reason each effect must be added before any clip that fires it is built.
            int lobFx = Kit.AddEffect(p, OssivarFx.SkullLob, false, false, 10f, 1f);
            int swipeFx = Kit.AddEffect(p, OssivarFx.RattleSwipe, true, true, 7f, 5f);

            // The lob shot fires lobFx and also raises OssSkullOff on frame 1. The swipe below
            // raises OssCallSkull on frame 3, so the two attacks pair up around the skull events.
            exSpriteAnimClip lobClip = Kit.Shot(sh, "Lob", "ModOssRattleLob", 3, voice, 0f,
                                                new int[] { lobFx }).Ev(1, "OssSkullOff").Build();
            exSpriteAnimClip swipeClip = Kit.Melee(sh, "Swipe", "ModOssRattleSwipe", voice,
                                                   2F, swipeFx, 60f).Ev(3, "OssCallSkull").Build();
            // Collapse stops input and movement on frame 0. The invincibility events on frames 1
            // and 7 enclose the heal on frame 4 and the bone drop on frame 6, so the monster
            // cannot be hit while it heals and scatters bones.
            exSpriteAnimClip collClip = new ClipBuilder(sh, "Collapse", "ModOssRattleCollapse").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(0, "OssSkullSnap")
                .Ev(1, "AnimStartInvincibility").Ev(4, "ModCollapseHeal")
                .EvO(4, "AnimSound", voice).Ev(6, "ModDropBones")
                .Ev(7, "AnimStopInvincibility").Ev(-1, "AnimRun").Build();

            // Static fields, so every Rattlebones shares these clips. Either one is null if the
            // sheet lacks IdleBare or RunBare.
            RattleSkull.BareIdle = Loop(sh, "IdleBare", "ModOssRattleIdleBare");
            RattleSkull.BareRun = Loop(sh, "RunBare", "ModOssRattleRunBare");

            // Both new normal attacks are built from the lob template, including the melee swipe.
            // No second prefab attack is read.
            attacks.Clear();
            attacks.Add(Kit.Attack(lob, lobClip, 1.6f, 24f, 62f, 18f));
            attacks.Add(Kit.Attack(lob, swipeClip, 0.9f, 6f, 16f, 0f));
            // The collapse replaces the prefab special but keeps the original special entry as its
            // template. 5.5f is passed with it to SetSpecial.
            Kit.SetSpecial(p, Kit.Attack(collapse, collClip, 0f, 0f, 40f, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 9f);
        }

        private static void HoundKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData bite = attacks[0];
            AttackData howl = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            // Read before any AddEffect call, so index 0 is still the prefab's own first effect.
            // It is passed as the last argument of the bite effect.
            DamageEffectData sick = Kit.Effects(p)[0];
            int mark = Strike.Mark(p);
            int biteFx = Kit.AddEffect(p, OssivarFx.HoundBite, true, true, 12f, 6f, 0f,
                                       float.NaN, DamageEffectData.eSpawnPoint.DEFAULT, sick);
            // The howl effect uses the PLAYER spawn point, unlike the bite, which uses DEFAULT.
            int howlFx = Kit.AddEffect(p, OssivarFx.HoundHowl, false, false, 0f, 0f, 0f,
                                       float.NaN, DamageEffectData.eSpawnPoint.PLAYER);

            // Two-hit bite.
            exSpriteAnimClip biteClip = Kit.Melee(sh, "Bite", "ModOssHoundBite", voice,
                2F, biteFx, 70f, 4F, biteFx, 50f).Build();
            // Frame 3 fires the howl effect and the voice. ModSprint carries howlSpeed, 2.5, as
            // its float payload.
            exSpriteAnimClip howlClip = new ClipBuilder(sh, "Howl", "ModOssHoundHowl").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(3, "AnimAttack", howlFx).EvO(3, "AnimSound", voice)
                .EvF(-1, "ModSprint", howlSpeed).Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(bite, biteClip, 1.1f, 10f, 22f, -1f));
            Kit.SetSpecial(p, Kit.Attack(howl, howlClip, 0f, 0f, 34f, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 6f);
        }
        /// <summary>
        /// Float payload of the howl's ModSprint event. Being a const, it may be declared after the
        /// method that reads it.
        /// </summary>
        private const float howlSpeed = 2.5f;

        private static void CrowKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData peck = attacks[0];
            AttackData chain = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int peckFx = Kit.AddEffect(p, OssivarFx.CrowPeck, true, true, 12f, 6f);

            // AimLock wraps the builder first, with 1 as its number. The lunge then starts on
            // frame 2 with peckLunge as its AnimMove value, together with the hit and the voice,
            // and movement stops on frame 3.
            exSpriteAnimClip peckClip = OssClips.AimLock(new ClipBuilder(sh, "Peck", "ModOssCrowPeck").Once(), 1)
                .EvF(2, "AnimMove", peckLunge).Ev(2, "AnimAttack", peckFx)
                .EvO(2, "AnimSound", voice).Ev(3, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // The caw is a channelled clip from OssClips.Channel with 3 and the OssCaw event. No
            // damage effect is added for this special in this kit.
            exSpriteAnimClip cawClip = OssClips.Channel(new ClipBuilder(sh, "Caw", "ModOssCrowCaw").Once(),
                                                        voice, 3, "OssCaw").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(peck, peckClip, 1.2f, 10f, 24f, -1f));
            Kit.SetSpecial(p, Kit.Attack(chain, cawClip, 0F, 0f, 90f, 30f), 5f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 9f);
        }
        /// <summary>
        /// AnimMove value for the peck lunge. The vulture's rakeLunge and the roc's inline stab
        /// value use the same 170.
        /// </summary>
        private const float peckLunge = 170f;

        private static void LancerKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData thrust = attacks[0];
            AttackData volley = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int thrustFx = Kit.AddEffect(p, OssivarFx.LancerThrust, true, true, 24f, 12f);
            // The three spears differ only in their last number: -14, 0.01 and 14. The volley shot
            // fires all three from one effect list.
            int sp0 = Kit.AddEffect(p, OssivarFx.BoneSpear, false, false, 14f, 12f, -14f);
            int sp1 = Kit.AddEffect(p, OssivarFx.BoneSpear, false, false, 14f, 12f, 0.01f);
            int sp2 = Kit.AddEffect(p, OssivarFx.BoneSpear, false, false, 14f, 12f, 14f);

            exSpriteAnimClip thrustClip = Kit.Melee(sh, "Thrust", "ModOssLancerThrust", voice,
                                                    2F, thrustFx, 90f).Build();
            exSpriteAnimClip volleyClip = Kit.Shot(sh, "Volley", "ModOssLancerVolley", 3, voice, 0f,
                                                   new int[] { sp0, sp1, sp2 }).Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(thrust, thrustClip, 1f, 18f, 36f, -1f));
            // volleyMin, 40, fills the second number of the special. Most other kits pass this
            // slot inline.
            Kit.SetSpecial(p, Kit.Attack(volley, volleyClip, 0F, volleyMin, 110f, 28f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 12f);
        }
        private const float volleyMin = 40f;

        private static void GravediggerKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData spade = attacks[0];
            AttackData revive = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int spadeFx = Kit.AddEffect(p, OssivarFx.DigSpade, true, true, 12f, 5f);

            exSpriteAnimClip spadeClip = Kit.Melee(sh, "Spade", "ModOssDigSpade", voice,
                                                   2F, spadeFx, 50f).Build();
            // The unearth special is a channelled clip with 5 and the OssUnearth event.
            exSpriteAnimClip unearthClip = OssClips.Channel(new ClipBuilder(sh, "Unearth", "ModOssUnearth").Once(),
                                                            voice, 5, "OssUnearth").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(spade, spadeClip, 1f, 10f, 22f, -1f));
            Kit.SetSpecial(p, Kit.Attack(revive, unearthClip, 0f, 0f, 120f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 10f);
        }

        private static void GravetuskKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData gore = attacks[0];
            AttackData charge = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int goreFx = Kit.AddEffect(p, OssivarFx.TuskGore, true, true, 12f, 11f);
            int rushFx = Kit.AddEffect(p, OssivarFx.TuskRush, true, true, 12f, 8f);

            exSpriteAnimClip goreClip = Kit.Melee(sh, "Gore", "ModOssTuskGore", voice,
                                                  2F, goreFx, 60f).Build();
            // OssChargeOn on frame 1 and OssChargeOff on frame 7 bracket the charge. Movement at
            // chargeSpeed and the rush hit both start on frame 2, and movement stops on frame 7
            // together with OssChargeOff.
            exSpriteAnimClip chargeClip = OssClips.AimLock(new ClipBuilder(sh, "Charge", "ModOssTuskCharge").Once(), 1)
                .Ev(1, "OssChargeOn").EvF(2, "AnimMove", chargeSpeed)
                .Ev(2, "AnimAttack", rushFx).EvO(2, "AnimSound", voice)
                .Ev(7, "AnimMoveStop").Ev(7, "OssChargeOff").Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(gore, goreClip, 1.3f, 10f, 24f, -1f));
            Kit.SetSpecial(p, Kit.Attack(charge, chargeClip, 0F, chargeMin, 90f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 13f);
        }
        /// <summary>
        /// AnimMove value for the charge, 230. The rider's joust passes the same value inline.
        /// </summary>
        private const float chargeSpeed = 230f;
        /// <summary>
        /// Second number of the charge special. The capital F suffix means the same as lowercase f.
        /// </summary>
        private const float chargeMin = 30F;

        private static void BarghestKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData bite = attacks[0];
            AttackData pounce = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            // Same as in HoundKit: read before AddEffect, so the bite carries the prefab's own
            // first effect.
            DamageEffectData sick = Kit.Effects(p)[0];
            int mark = Strike.Mark(p);
            int biteFx = Kit.AddEffect(p, OssivarFx.BarghestBite, true, true, 13f, 12f, 0f,
                                       float.NaN, DamageEffectData.eSpawnPoint.DEFAULT, sick);
            int pounceFx = Kit.AddEffect(p, OssivarFx.PounceBite, true, true, 12f, 9f);
            int dustFx = Kit.AddEffect(p, OssivarFx.PounceDust, false, false, 0f, 0f, 0f,
                                       float.NaN, DamageEffectData.eSpawnPoint.PLAYER);

            exSpriteAnimClip biteClip = Kit.Melee(sh, "Bite", "ModOssBarghestBite", voice,
                2F, biteFx, 60f, 4F, biteFx, 30f).Build();
            // The pounce is invincible from frame 2 to frame 6. On frame 6, as invincibility ends,
            // both the pounce bite and the dust effect fire.
            exSpriteAnimClip pounceClip = OssClips.AimLock(new ClipBuilder(sh, "Pounce", "ModOssBarghestPounce").Once(), 1)
                .Ev(2, "AnimStartInvincibility").Ev(2, "OssPounce")
                .EvO(2, "AnimSound", voice).Ev(6, "AnimStopInvincibility")
                .Ev(6, "AnimAttack", pounceFx).Ev(6, "AnimAttack", dustFx).Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(bite, biteClip, 1.1f, 10f, 24f, -1f));
            Kit.SetSpecial(p, Kit.Attack(pounce, pounceClip, 0f, 30f, 88f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 9f);
        }

        private static void PriestKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData bolt = attacks[0];
            AttackData raise = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int boltFx = Kit.AddEffect(p, OssivarFx.MarrowBolt, false, false, 12f, 12f);

            exSpriteAnimClip boltClip = Kit.Shot(sh, "Bolt", "ModOssPriestBolt", 3, voice, 0f,
                                                 new int[] { boltFx }).Build();
            // The raise special is a channelled clip with 5 and the OssRaise event.
            exSpriteAnimClip raiseClip = OssClips.Channel(new ClipBuilder(sh, "Raise", "ModOssPriestRaise").Once(),
                                                          voice, 5, "OssRaise").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(bolt, boltClip, 1.6f, 60f, 120f, 45f));
            // raiseMin, 40, fills the special's second number.
            Kit.SetSpecial(p, Kit.Attack(raise, raiseClip, 0F, raiseMin, 200f, 40f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 12f);
        }
        private const float raiseMin = 40f;

        private static void VultureKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData rake = attacks[0];
            AttackData plummet = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int rakeFx = Kit.AddEffect(p, OssivarFx.VultureRake, true, true, 7f, 5f);
            // The dive effect spawns at the PLAYER point, as the hound's howl does.
            int diveFx = Kit.AddEffect(p, OssivarFx.DiveHit, false, false, 0f, 0f, 0f,
                                       float.NaN, DamageEffectData.eSpawnPoint.PLAYER);

            exSpriteAnimClip rakeClip = OssClips.AimLock(new ClipBuilder(sh, "Rake", "ModOssVultureRake").Once(), 1)
                .EvF(2, "AnimMove", rakeLunge).Ev(2, "AnimAttack", rakeFx)
                .EvO(2, "AnimSound", voice).Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // The plummet stops input on frame 0. It raises OssPlummetUp on frame 2 and
            // OssPlummetDown on frame 4. On frame 6 it fires the dive effect, OssPlummetLand and
            // the voice together.
            exSpriteAnimClip plummetClip = new ClipBuilder(sh, "Plummet", "ModOssVulturePlummet").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(2, "OssPlummetUp")
                .Ev(4, "OssPlummetDown").Ev(6, "AnimAttack", diveFx)
                .Ev(6, "OssPlummetLand").EvO(6, "AnimSound", voice).Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(rake, rakeClip, 1.2f, 12f, 34f, -1f));
            Kit.SetSpecial(p, Kit.Attack(plummet, plummetClip, 0F, plummetMin, 150f, 30f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 10f);
        }
        private const float rakeLunge = 170f;
        /// <summary>
        /// Without a modifier this constant is private, like the others.
        /// </summary>
        const float plummetMin = 30f;

        private static void RiderKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData sweep = attacks[0];
            AttackData joust = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // The rider adds five effects: sweep, joust tip, trample, throw and foot thrust. The
            // foot thrust is fired only by the dismounted FootThrust clip below.
            int sweepFx = Kit.AddEffect(p, OssivarFx.LanceSweep, true, true, 20f, 15f);
            int tipFx = Kit.AddEffect(p, OssivarFx.JoustTip, true, true, 34f, 17f);
            int stampFx = Kit.AddEffect(p, OssivarFx.JoustTrample, true, true, 10f, 6f);
            int throwFx = Kit.AddEffect(p, OssivarFx.LanceThrow, false, false,
                                        12f, 15f, 0f);
            int thrustFx = Kit.AddEffect(p, OssivarFx.FootThrustTip, true, true, 27f, 14f);

            exSpriteAnimClip sweepClip = Kit.Melee(sh, "Sweep", "ModOssRiderSweep", voice,
                                                   2F, sweepFx, 40f).Build();
            // AimLock with 2. On frame 3 the joust starts moving at 230, raises OssJoustOn and
            // fires both the tip and trample hits. Movement and OssJoustOff both come on frame 9.
            exSpriteAnimClip joustClip = OssClips.AimLock(new ClipBuilder(sh, "Joust", "ModOssRiderJoust").Once(), 2)
                .EvF(3, "AnimMove", 230f).Ev(3, "OssJoustOn")
                .Ev(3, "AnimAttack", tipFx).Ev(3, "AnimAttack", stampFx)
                .EvO(3, "AnimSound", voice)
                .Ev(9, "AnimMoveStop").Ev(9, "OssJoustOff").Ev(-1, "AnimRun").Build();
            exSpriteAnimClip throwClip = Kit.Shot(sh, "FootThrow", "ModOssRiderThrow", 2, voice, 0f,
                                                  new int[] { throwFx }).Build();

            // Dismounted kit, handed to the unhorse trait.
            RiderUnhorse.FootThrust = OssClips.AimLock(new ClipBuilder(sh, "FootThrust", "ModOssRiderThrust").Once(), 1)
                .EvF(2, "AnimMove", 200f).Ev(2, "AnimAttack", thrustFx)
                .EvO(2, "AnimSound", voice).Ev(6, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // Optional clips from Loop and Once. Any animation the sheet lacks is stored as null
            // in the RiderUnhorse static field.
            RiderUnhorse.CrackIdle = Loop(sh, "IdleCracked", "ModOssRiderIdleCracked");
            RiderUnhorse.CrackRun = Loop(sh, "RunCracked", "ModOssRiderRunCracked");
            // Built through Once, so the unhorse and the foot death clips both end with stop
            // action DoNothing.
            RiderUnhorse.UnhorseClip = Once(sh, "Unhorse", "ModOssRiderUnhorse");
            RiderUnhorse.FootIdle = Loop(sh, "FootIdle", "ModOssRiderFootIdle");
            RiderUnhorse.FootRun = Loop(sh, "FootRun", "ModOssRiderFootRun");
            RiderUnhorse.FootDeath = Once(sh, "FootDeath", "ModOssRiderFootDeath");

            attacks.Clear();
            attacks.Add(Kit.Attack(sweep, sweepClip, 1.6f, 14f, 38f, -1f));
            // The throw is a second normal attack, yet it also uses the sweep entry as its
            // template. Its first number, 1.8, is above the sweep's 1.6.
            attacks.Add(Kit.Attack(sweep, throwClip, 1.8f, 30f, 100f, 20f));
            Kit.SetSpecial(p, Kit.Attack(joust, joustClip, 0f, 40f, 130f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 15f);
        }

        private static void SpinehookKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData rake = attacks[0];
            AttackData harpoon = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int rakeFx = Kit.AddEffect(p, OssivarFx.HookRake, true, true, 18f, 13f);
            // The harpoon is a shot effect, so its two flags are false, as with the lob, bolt and
            // spears.
            int harpoonFx = Kit.AddEffect(p, OssivarFx.Harpoon, false, false, 23f, 16f);

            exSpriteAnimClip rakeClip = Kit.Melee(sh, "Rake", "ModOssHookRake", voice,
                                                  2F, rakeFx, 40f).Build();
            exSpriteAnimClip harpoonClip = Kit.Shot(sh, "Harpoon", "ModOssHookHarpoon", 3, voice, 0f,
                                                    new int[] { harpoonFx }).Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(rake, rakeClip, 1.4f, 10f, 26f, -1f));
            Kit.SetSpecial(p, Kit.Attack(harpoon, harpoonClip, 0f, 30f, 100f, 24f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 16f);
        }

        private static void TombwrightKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData mallet = attacks[0];
            AttackData stones = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int malletFx = Kit.AddEffect(p, OssivarFx.MalletSmash, true, true, 19f, 5f);

            exSpriteAnimClip malletClip = Kit.Melee(sh, "Mallet", "ModOssTombMallet", voice,
                                                    3F, malletFx, 30f).Ev(3, "OssMalletKnock").Build();
            // AimLock with 3. OssRaiseStones and the voice fire on frame 4, and no damage effect
            // is attached.
            exSpriteAnimClip raiseClip = OssClips.AimLock(new ClipBuilder(sh, "Raise", "ModOssTombRaise").Once(), 3)
                .Ev(4, "OssRaiseStones").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(mallet, malletClip, 1.6f, 10f, 24f, -1f));
            Kit.SetSpecial(p, Kit.Attack(stones, raiseClip, 0f, 20f, 100f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 18f);
        }

        private static void CoffinBearerKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData slam = attacks[0];
            AttackData whirl = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int slamFx = Kit.AddEffect(p, OssivarFx.CoffinSlam, true, true, 30f, 5f);

            exSpriteAnimClip slamClip = Kit.Melee(sh, "Slam", "ModOssCoffinSlam", voice,
                                                  3F, slamFx, 30f).Build();
            // Repeat(5) is applied to a one-shot clip. Frame 0 stops input and movement and raises
            // OssWhirlOn. OssWhirlEnd is registered under -1 after AnimRun.
            exSpriteAnimClip whirlClip = new ClipBuilder(sh, "Whirl", "ModOssCoffinWhirl").Once().Repeat(5)
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(0, "OssWhirlOn")
                .EvO(0, "AnimSound", voice).Ev(-1, "AnimRun").Ev(-1, "OssWhirlEnd").Build();
            // Static fields shared by every bearer. The fling raises OssFlingHit on frame 3. The
            // dizzy loop is null if the sheet lacks it.
            BearerWhirl.FlingClip = new ClipBuilder(sh, "Fling", "ModOssCoffinFling").Once()
                .Ev(3, "OssFlingHit").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            BearerWhirl.DizzyClip = Loop(sh, "Dizzy", "ModOssCoffinDizzy");

            attacks.Clear();
            attacks.Add(Kit.Attack(slam, slamClip, 1.7f, 14f, 32f, -1f));
            Kit.SetSpecial(p, Kit.Attack(whirl, whirlClip, 0f, 0f, 60f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 15f);
        }

        private static void MammothKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData tusk = attacks[0];
            AttackData quake = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int tuskFx = Kit.AddEffect(p, OssivarFx.MammothTusk, true, true, 20f, 15f);

            exSpriteAnimClip tuskClip = Kit.Melee(sh, "Tusk", "ModOssMammothTusk", voice,
                                                  2F, tuskFx, 30f).Build();
            // The quake is a channelled clip with 4 and the OssCrossQuake event.
            exSpriteAnimClip quakeClip = OssClips.Channel(new ClipBuilder(sh, "Quake", "ModOssMammothQuake").Once(),
                                                          voice, 4, "OssCrossQuake").Build();
            // A looping run clip that raises OssFootfall twice per cycle, on frames 0 and 3. It is
            // stored on the player under m_animationRun.
            exSpriteAnimClip runClip = new ClipBuilder(sh, "Run", "ModOssMammothRun").Loop()
                .Ev(0, "OssFootfall").Ev(3, "OssFootfall").Build();
            R.Set(p, "m_animationRun", runClip);

            attacks.Clear();
            attacks.Add(Kit.Attack(tusk, tuskClip, 1.5f, 12f, 28f, -1f));
            Kit.SetSpecial(p, Kit.Attack(quake, quakeClip, 0f, 0f, 60f, 0f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 18f);
        }

        private static void RazorbackKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData slash = attacks[0];
            AttackData skid = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int slashFx = Kit.AddEffect(p, OssivarFx.RazorSlash, true, true, 15f, 16f);

            exSpriteAnimClip slashClip = Kit.Melee(sh, "Slash", "ModOssRazorSlash", voice,
                                                   2F, slashFx, 50f).Build();
            // AimLock with 0. Movement at 220 starts on frame 0 and stops on frame 3, and
            // OssQuillFire comes one frame later on frame 4.
            exSpriteAnimClip skidClip = OssClips.AimLock(new ClipBuilder(sh, "Skid", "ModOssRazorSkid").Once(), 0)
                .EvF(0, "AnimMove", 220f).Ev(3, "AnimMoveStop").Ev(4, "OssQuillFire")
                .EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();

            // One idle and run per quill count.
            exSpriteAnimClip[] idles = new exSpriteAnimClip[6];
            exSpriteAnimClip[] runs = new exSpriteAnimClip[6];
            // The array length of 6 matches n from 0 to 5.
            for (int n = 0; n <= 5; n++)
            {
                // n of 0 reads the plain Idle and Run animations. Other values append the count,
                // so n = 3 asks for Idle3 and names the clip ModOssRazorIdle3.
                idles[n] = Loop(sh, n == 0 ? "Idle" : "Idle" + n, "ModOssRazorIdle" + n);
                runs[n] = Loop(sh, n == 0 ? "Run" : "Run" + n, "ModOssRazorRun" + n);
            }
            // Static arrays shared by all razorbacks. Any slot whose animation is missing holds
            // null.
            RazorQuills.Idles = idles;
            RazorQuills.Runs = runs;

            attacks.Clear();
            attacks.Add(Kit.Attack(slash, slashClip, 1.2f, 10f, 24f, -1f));
            Kit.SetSpecial(p, Kit.Attack(skid, skidClip, 0f, 30f, 100f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 16f);
        }

        private static void CerberusKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData bite = attacks[0];
            AttackData breath = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int biteFx = Kit.AddEffect(p, OssivarFx.CerberusBite, true, true, 21f, 17f);

            exSpriteAnimClip biteClip = Kit.Melee(sh, "Bite", "ModOssCerberusBite", voice,
                                                  3F, biteFx, 30f).Build();
            // AimLock with 1. OssBreathOuter and the voice come on frame 2, OssBreathMiddle on
            // frame 3, and OssBreathEnd on frame 9.
            exSpriteAnimClip breathClip = OssClips.AimLock(new ClipBuilder(sh, "Breath", "ModOssCerberusBreath").Once(), 1)
                .Ev(2, "OssBreathOuter").EvO(2, "AnimSound", voice)
                .Ev(3, "OssBreathMiddle").Ev(9, "OssBreathEnd").Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(bite, biteClip, 1.4f, 10f, 26f, -1f));
            Kit.SetSpecial(p, Kit.Attack(breath, breathClip, 0f, 16f, 52f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 17f);
        }

        private static void GrimKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData bite = attacks[0];
            AttackData lunge = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int biteFx = Kit.AddEffect(p, OssivarFx.GrimBite, true, true, 24f, 17f);
            int lungeFx = Kit.AddEffect(p, OssivarFx.GrimLunge, true, true, 19f, 12f);

            exSpriteAnimClip biteClip = Kit.Melee(sh, "Bite", "ModOssGrimBite", voice,
                                                  2F, biteFx, 80f).Build();
            // The lunge moves at 250 from frame 2, together with the hit and the voice, until
            // frame 6.
            exSpriteAnimClip lungeClip = OssClips.AimLock(new ClipBuilder(sh, "Lunge", "ModOssGrimLunge").Once(), 1)
                .EvF(2, "AnimMove", 250f).Ev(2, "AnimAttack", lungeFx)
                .EvO(2, "AnimSound", voice).Ev(6, "AnimMoveStop").Ev(-1, "AnimRun").Build();

            // Static clips for the GrimUndying trait. Fall and Rise are one-shot with DoNothing,
            // Heap loops, and any of them is null if missing.
            GrimUndying.FallClip = Once(sh, "Fall", "ModOssGrimFall");
            GrimUndying.HeapClip = Loop(sh, "Heap", "ModOssGrimHeap");
            GrimUndying.RiseClip = Once(sh, "Rise", "ModOssGrimRise");

            attacks.Clear();
            attacks.Add(Kit.Attack(bite, biteClip, 1.3f, 12f, 30f, -1f));
            Kit.SetSpecial(p, Kit.Attack(lunge, lungeClip, 0f, 20f, 66f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 13f);
        }

        private static void SaintKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData send = attacks[0];
            AttackData murder = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);

            // No Kit.AddEffect call is made for the saint. Both attacks are AimLock clips whose
            // only payload is a named event: OssSendCrow on frame 2 and OssMurder on frame 3.
            exSpriteAnimClip sendClip = OssClips.AimLock(new ClipBuilder(sh, "Send", "ModOssSaintSend").Once(), 2)
                .Ev(2, "OssSendCrow").EvO(2, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            exSpriteAnimClip murderClip = OssClips.AimLock(new ClipBuilder(sh, "Murder", "ModOssSaintMurder").Once(), 3)
                .Ev(3, "OssMurder").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();

            // One idle and run per flock size; the full flock uses the plain clips.
            exSpriteAnimClip[] idles = new exSpriteAnimClip[5];
            exSpriteAnimClip[] runs = new exSpriteAnimClip[5];
            // Here the plain clips go in the last slot instead of the first. n = 4 reads Idle and
            // Run, while n = 2 reads Idle2 and is named ModOssSaintIdle2.
            for (int n = 0; n <= 4; n++)
            {
                idles[n] = Loop(sh, n == 4 ? "Idle" : "Idle" + n, "ModOssSaintIdle" + n);
                runs[n] = Loop(sh, n == 4 ? "Run" : "Run" + n, "ModOssSaintRun" + n);
            }
            // Static arrays of length 5 shared by all saints. Any missing animation leaves null in
            // its slot.
            SaintFlock.Idles = idles;
            SaintFlock.Runs = runs;

            attacks.Clear();
            attacks.Add(Kit.Attack(send, sendClip, 1.5f, 40f, 120f, 36f));
            Kit.SetSpecial(p, Kit.Attack(murder, murderClip, 0f, 20f, 80f, 20f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
        }

        private static void OssuaryKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData slam = attacks[0];
            AttackData rib = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // The slam effect is added with its flags false, then Kit.AimReach is applied to the
            // same index with 8 and 8.
            int slamFx = Kit.AddEffect(p, OssivarFx.OssuarySlam, false, false, 29f, 0.01f);
            Kit.AimReach(p, slamFx, 8f, 8f);

            // AimLock with 2. The slam hit and the voice fire on frame 3.
            exSpriteAnimClip slamClip = OssClips.AimLock(new ClipBuilder(sh, "Slam", "ModOssuarySlam").Once(), 2)
                .Ev(3, "AnimAttack", slamFx).EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            // The rib special is a channelled clip with 2 and the OssRibCrack event.
            exSpriteAnimClip ribClip = OssClips.Channel(new ClipBuilder(sh, "Rib", "ModOssuaryRib").Once(),
                                                        voice, 2, "OssRibCrack").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(slam, slamClip, 1.6f, 18f, 42f, -1f));
            Kit.SetSpecial(p, Kit.Attack(rib, ribClip, 0f, 0f, 120f, 0f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 10f);
        }

        private static void WyrmKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData bite = attacks[0];
            AttackData lash = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int biteFx = Kit.AddEffect(p, OssivarFx.WyrmBite, true, true, 29f, 15f);
            int lashFx = Kit.AddEffect(p, OssivarFx.WyrmLash, true, true, 17f, 13f);

            exSpriteAnimClip biteClip = Kit.Melee(sh, "Lunge", "ModOssWyrmLunge", voice,
                                                  2F, biteFx, 30f).Build();
            // AimLock with 4. The lash hit and the voice fire on frame 5.
            exSpriteAnimClip lashClip = OssClips.AimLock(new ClipBuilder(sh, "Lash", "ModOssWyrmLash").Once(), 4)
                .Ev(5, "AnimAttack", lashFx).EvO(5, "AnimSound", voice).Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(bite, biteClip, 1.5f, 16f, 34f, -1f));
            Kit.SetSpecial(p, Kit.Attack(lash, lashClip, 0f, 0f, 34f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 14f);
        }

        private static void RocKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData stab = attacks[0];
            AttackData grab = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int stabFx = Kit.AddEffect(p, OssivarFx.RocStab, true, true, 18f, 11f);

            exSpriteAnimClip stabClip = OssClips.AimLock(new ClipBuilder(sh, "Stab", "ModOssRocStab").Once(), 1)
                .EvF(2, "AnimMove", 170f).Ev(2, "AnimAttack", stabFx)
                .EvO(2, "AnimSound", voice).Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // Unlike the other specials, the grab ends with OssCarry instead of AnimRun. The drop
            // clip below is the one that carries AnimRun.
            exSpriteAnimClip grabClip = new ClipBuilder(sh, "Grab", "ModOssRocGrab").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(2, "OssGrab")
                .EvO(2, "AnimSound", voice).Ev(-1, "OssCarry").Build();
            // Static clips for RocAirlift. The carry loop is null if the sheet lacks it.
            RocAirlift.CarryClip = Loop(sh, "Carry", "ModOssRocCarry");
            RocAirlift.DropClip = new ClipBuilder(sh, "Drop", "ModOssRocDrop").Once().Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(stab, stabClip, 1.3f, 12f, 36f, -1f));
            Kit.SetSpecial(p, Kit.Attack(grab, grabClip, 0f, 30f, 140f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.STANDARD);
            Strike.Feet(p, mark, 12f);
        }

        private static void RatKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData bite = attacks[0];
            int mark = Strike.Mark(p);
            int biteFx = Kit.AddEffect(p, OssivarFx.RatBite, true, true, 7f, 4f);

            // Null voice, so the bite plays no voice sound. The rat reads no special and sets
            // none.
            exSpriteAnimClip biteClip = Kit.Melee(sh, "Bite", "ModBoneRatBite", null,
                                                  2F, biteFx, 60f).Build();

            attacks.Clear();
            // Keeps the template's own m_cooldown as the first number. Kit.Order is not called for
            // the rat.
            attacks.Add(Kit.Attack(bite, biteClip, bite.m_cooldown, 8f, 16f, 0f));
            Strike.Feet(p, mark, 4f);
            // Only the rat is tuned through MinionAI here. It sets its hit splat in the kit
            // because it does not run LeaveBones.
            MinionAI.Tune(p, 120f, 10f, 15f, 1.2f, 2f, 1.5f);
            GodArt.UseHitSplat(p, OssivarFx.HitSplat);
        }

        // --- shared -------------------------------------------------------

        private static void LeaveBones(GameObject go, Player p)
        {
            // Customize step for every entry in Monsters. It adds OssivarFx.BonePile as a death
            // spawn with 0, then sets the same hit splat the rat kit uses.
            Kit.AddDeathSpawn(p, OssivarFx.BonePile, 0f);
            Strike.DeathAtFeet(p);
            GodArt.UseHitSplat(p, OssivarFx.HitSplat);
        }

        private static OssivarTraits TraitsFor(string id)
        {
            // A fresh OssivarTraits is made per call, so no two prefabs share one. An id with no
            // case, such as BoneLancer, gets the object with nothing added.
            OssivarTraits traits = new OssivarTraits();
            switch (id)
            {
                case "Rattlebones":
                    traits.Add<RattleSkull>();
                    break;
                // Besides their trait component, four ids also set a field: healOnBones here,
                // shepherd for the priest, pilesToCrows for the saint, and maxPlates of 3 for the
                // Ossuary.
                case "MarrowHound":
                    traits.healOnBones = true;
                    traits.Add<HoundScent>();
                    break;
                case "CairnCrow":
                    traits.Add<CrowPicker>();
                    break;
                case "OssGravedigger":
                    traits.Add<DiggerGrave>();
                    break;
                case "OssGravetusk":
                    traits.Add<TuskCharge>();
                    break;
                case "OssBarghest":
                    traits.Add<BarghestHamstring>();
                    break;
                case "OssuaryPriest":
                    traits.shepherd = true;
                    traits.Add<PriestRaise>();
                    break;
                case "OssCarrionVulture":
                    traits.Add<VultureWatch>();
                    break;
                case "OssCharnelRider":
                    traits.Add<RiderUnhorse>();
                    break;
                case "OssSpinehook":
                    traits.Add<SpinehookReel>();
                    break;
                case "OssTombwright":
                    traits.Add<TombStones>();
                    break;
                case "OssCoffinBearer":
                    traits.Add<BearerWhirl>();
                    break;
                case "OssBoneMammoth":
                    traits.Add<MammothQuake>();
                    break;
                case "OssRazorback":
                    traits.Add<RazorQuills>();
                    break;
                case "OssCerberus":
                    traits.Add<CerberusBreath>();
                    break;
                case "OssChurchGrim":
                    traits.Add<GrimUndying>();
                    break;
                case "OssCarrionSaint":
                    traits.pilesToCrows = true;
                    traits.Add<SaintFlock>();
                    break;
                case "Ossuary":
                    traits.maxPlates = 3;
                    traits.Add<OssuaryRibs>();
                    break;
                case "OssMarrowWyrm":
                    traits.Add<WyrmMarrow>();
                    break;
                case "OssCarrionRoc":
                    traits.Add<RocAirlift>();
                    break;
            }
            return traits;
        }

        private static void OnAttackSpawned(Player owner, GameObject fx, GameObject template)
        {
            // Handler for MonsterEvents.AttackSpawned. A spawn with no owner, or an owner without
            // an OssBehaviour, is ignored. Otherwise both the spawned object and its template are
            // forwarded.
            if (owner == null) return;
            OssBehaviour behaviour = owner.GetComponent<OssBehaviour>();
            if (behaviour != null)
                behaviour.OnAttackSpawned(fx, template);
        }

        public static void Register()
        {
            // Runs first, before anything below reads OssivarFx fields for plate defaults, the rat
            // spawner or the kits.
            OssivarFx.Build();
            // Traits are registered under each prefab name and chosen by the def's id. This
            // happens before any monster in the list is built.
            foreach (MonsterDef def in Monsters)
                MonsterTraits.Register(def.PrefabName, TraitsFor(def.id));
            MonsterTraits.DefaultPlateFx = OssivarFx.PlateOrbit;
            MonsterTraits.DefaultPlateBreakFx = OssivarFx.PlateShatter;
            // A C# event keeps duplicate subscriptions. A second Register call would therefore add
            // this handler twice, and it would also wrap the portrait lookup again.
            MonsterEvents.AttackSpawned += OnAttackSpawned;

            // The rat is built before the monsters. If Build returns null, RatSpawner is left as
            // it was.
            Player rat = MonsterFactory.Build(Rat);
            if (rat != null)
                OssivarFx.RatSpawner = FxKit.MinionSpawner("ModBoneRatSpawner", rat.gameObject,
                                                           "FxBonePile", "Rise", 0.5f);

            // Every def is built before LinkEvolutions is called with the whole list, so every
            // evolveTo id has been built by the time links are made.
            foreach (MonsterDef def in Monsters)
                MonsterFactory.Build(def);
            MonsterFactory.LinkEvolutions(Monsters);
            DeityFactory.Register(God);

            // Keeps the previous lookup so the new one can fall back to it and portraits set
            // before this pack stay in effect.
            Func<SlotTier, Deity, exSpriteAnimClip> prev = SlotGods.PortraitFor;
            SlotGods.PortraitFor = (tier, perk) =>
            {
                // Only the Deity tier with a perk named Ossivar gets the idol clip. Any other tier
                // or deity goes to the previous lookup, or gets null if there was none.
                if (tier == SlotTier.Deity && perk != null && perk.GetName() == God.name)
                    return SlotArt.Clip("DeityOssIdol", "Idle", true);
                return prev == null ? null : prev(tier, perk);
            };
            // Called last, after the monsters, deity and portrait have been registered.
            Strike.KeepAllScales();
        }

        /// <summary>
        /// Runs before the first access to any member of the class, so Rat, Monsters and God are
        /// set before Register reads them.
        /// </summary>
        static OssivarPack()
        {
            // The rat has health 1.2 and no customize step, so it leaves no bone pile through
            // LeaveBones.
            Rat = new MonsterDef
            {
                id = "BoneRat", art = "OssBoneRat", basePrefab = "EnemyTinyRatFodder",
                health = 1.2f, kit = RatKit
            };

            Monsters = new List<MonsterDef>
            {
                new MonsterDef
                {
                    // First of the three roots. Its two successors are BoneLancer and
                    // OssGravedigger, which appear next in the list with cost 2.5.
                    id = "Rattlebones", art = "OssRattlebones", basePrefab = "EnemySkeleton",
                    health = 3.5f, evolveCost = 0f,
                    evolveTo = new string[] { "BoneLancer", "OssGravedigger" },
                    kit = RattlebonesKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "MarrowHound", art = "OssMarrowHound", basePrefab = "EnemyGiantRat_Fireball",
                    health = 3.5f, speedMult = 1.1f, evolveCost = 0f,
                    evolveTo = new string[] { "OssGravetusk", "OssBarghest" },
                    kit = HoundKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "CairnCrow", art = "OssCairnCrow", basePrefab = "EnemyFlyingEye_Dodge",
                    health = 3f, evolveCost = 0f,
                    evolveTo = new string[] { "OssuaryPriest", "OssCarrionVulture" },
                    kit = CrowKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "BoneLancer", art = "OssBoneLancer", basePrefab = "EnemyOrc",
                    health = 7f, evolveCost = 2.5f,
                    evolveTo = new string[] { "OssCharnelRider", "OssSpinehook" },
                    kit = LancerKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssGravedigger", art = "OssGravedigger", basePrefab = "EnemyOrc",
                    health = 6.5f, evolveCost = 2.5f, damageMult = 1.1f,
                    evolveTo = new string[] { "OssTombwright", "OssCoffinBearer" },
                    kit = GravediggerKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssGravetusk", art = "OssGravetusk", basePrefab = "EnemyScorpion",
                    health = 6.5f, evolveCost = 2.5f, damageMult = 1.2f,
                    evolveTo = new string[] { "OssBoneMammoth", "OssRazorback" },
                    kit = GravetuskKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssBarghest", art = "OssBarghest", basePrefab = "EnemyGiantRat_Fireball",
                    health = 6f, speedMult = 1.1f, evolveCost = 2.5f, damageMult = 0.9f,
                    evolveTo = new string[] { "OssCerberus", "OssChurchGrim" },
                    kit = BarghestKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssuaryPriest", art = "OssOssuaryPriest", basePrefab = "EnemyFacelessShaman",
                    health = 6f, evolveCost = 2.5f, damageMult = 1.4f,
                    evolveTo = new string[] { "OssCarrionSaint", "Ossuary" },
                    kit = PriestKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssCarrionVulture", art = "OssCarrionVulture", basePrefab = "EnemyFlyingEye_Rapidfire",
                    health = 5.5f, evolveCost = 2.5f, damageMult = 1.3f,
                    evolveTo = new string[] { "OssMarrowWyrm", "OssCarrionRoc" },
                    kit = VultureKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssCharnelRider", art = "OssCharnelRider", basePrefab = "EnemyMinotaur",
                    health = 13.5f, speedMult = 1.05f, evolveCost = 4.5f, damageMult = 1.1f,
                    kit = RiderKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssSpinehook", art = "OssSpinehook", basePrefab = "EnemyCapraDemon",
                    health = 13f, evolveCost = 4.5f,
                    kit = SpinehookKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssTombwright", art = "OssTombwright", basePrefab = "EnemyTroll",
                    health = 13.5f, speedMult = 0.95f, evolveCost = 4.5f, damageMult = 1.2f,
                    kit = TombwrightKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssCoffinBearer", art = "OssCoffinBearer", basePrefab = "EnemyGhoul",
                    health = 14f, speedMult = 0.95f, evolveCost = 4.5f,
                    kit = CoffinBearerKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssBoneMammoth", art = "OssBoneMammoth", basePrefab = "EnemyMinotaur",
                    health = 14f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.1f,
                    kit = MammothKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssRazorback", art = "OssRazorback", basePrefab = "EnemyScorpion",
                    health = 12.5f, speedMult = 1.1f, evolveCost = 4.5f,
                    kit = RazorbackKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssCerberus", art = "OssCerberus", basePrefab = "EnemySmallDragon",
                    health = 13.5f, evolveCost = 4.5f, damageMult = 1.2f,
                    kit = CerberusKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssChurchGrim", art = "OssChurchGrim", basePrefab = "EnemyGiantRat_Fireball",
                    health = 12.5f, speedMult = 1.15f, evolveCost = 4.5f, damageMult = 0.9f,
                    kit = GrimKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssCarrionSaint", art = "OssCarrionSaint", basePrefab = "EnemySkeletonPope",
                    health = 12.5f, evolveCost = 4.5f, damageMult = 1.2f,
                    kit = SaintKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "Ossuary", art = "OssOssuary", basePrefab = "EnemyTroll",
                    health = 14f, evolveCost = 4.5f,
                    kit = OssuaryKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssMarrowWyrm", art = "OssMarrowWyrm", basePrefab = "EnemySmallDragon",
                    health = 13f, evolveCost = 4.5f,
                    kit = WyrmKit, customize = LeaveBones
                },
                new MonsterDef
                {
                    id = "OssCarrionRoc", art = "OssCarrionRoc", basePrefab = "EnemyBeholder",
                    health = 13f, evolveCost = 4.5f,
                    kit = RocKit, customize = LeaveBones
                },
            };

            // startingMonsters names the three cost-zero roots of the Monsters tree. name is the
            // value the slot portrait override compares.
            God = new GodDef
            {
                name = "Ossivar",
                text = "Bones crawl home: block a hit",
                flavour = "Every bone is his.\nThey crawl back to him.",
                winText = "THE OSSUARY IS SEALED",
                portraitArt = "DeityOssivar",
                startingMonsters = new string[] { "Rattlebones", "MarrowHound", "CairnCrow" }
            };
        }
    }
}
