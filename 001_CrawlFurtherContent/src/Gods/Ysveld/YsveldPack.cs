/*
 * Builds the frost deity's monster roster, its two minions, its portrait hook and its two shop
 * items, and hands them to the mod's shared factories. Register is the single entry point, and its
 * order matters. Effects are built first and traits are registered by prefab name. The minions are
 * built next so that the spawner effects other kits read are assigned. Then the main roster is
 * built and its evolutions linked. Each kit method rebuilds one monster's attack list in place
 * from the base prefab's first attack. It also stores clips in static fields of that monster's
 * behaviour class, so every instance of the monster shares them.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Content.Gods.Ossivar;
using CrawlFurther.Content.Items;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Gods;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Ysveld
{
    /// <summary>
    /// Holds no instance state. The only mutable fields of its own are s_deity and s_idol; the kits
    /// and Register also assign static fields on other classes.
    /// </summary>
    public static class YsveldPack
    {
        /// <summary>
        /// Shorthand for the sequential ordering. Every kit that uses it passes -1 as the last
        /// Kit.Order argument, while the kits that use Random pass 0.55 or 0.6 there instead.
        /// </summary>
        private static Attacks.eAttackOrderType InOrder
        { get { return Attacks.eAttackOrderType.OneAfterAnother; } }

        /// <summary>
        /// Starts every special clip the same way: a clip played once that fires AnimInputOff and
        /// AnimMoveStop at 0, so the creature is halted before any later event. Callers chain their
        /// own events onto the returned builder and call Build themselves. Nearly all of them close
        /// with an AnimRun event at -1.
        /// </summary>
        private static ClipBuilder Special(SpriteSheet sh, string anim, string clip)
        {
            return new ClipBuilder(sh, anim, clip).Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
        }

        /// <summary>
        /// Builds a looping clip only when the sheet has the named animation and returns null
        /// otherwise. A monster whose art lacks an optional pose therefore leaves the receiving
        /// static field null instead of failing the whole kit.
        /// </summary>
        private static exSpriteAnimClip Looped(SpriteSheet sh, string anim,
            string clip)
        {
            return sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Loop().Build() : null;
        }

        // t1 ---------------------------------------------------------------

        private static void RimelingKit(Player p, SpriteSheet sh)
        {
            // Every kit follows this shape. It takes the base prefab's attack list and keeps its
            // first entry, registers this monster's effects, builds the clips, then clears the
            // list and refills it. Effect indices and the Strike.Mark index are obtained before
            // any clip is built, because the clip builders take those indices as arguments.
            var list = Kit.Attacks(p);
            // Read before list.Clear below, because this base entry is the template argument of
            // every Kit.Attack in the kit. The base prefab must have at least one attack, or this
            // index throws before anything has been changed.
            var attack = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            // The index from Strike.Mark goes to Strike.Feet only after the AddEffect calls, here
            // with 5. Every kit in this class keeps this Mark, AddEffect, Feet order.
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, YsveldFx.Bite, true, true, 9f, 3f);
            int glob = Kit.AddEffect(p, YsveldFx.Glob, false, false, 9f, 5f);
            Strike.Feet(p, mark, 5f);

            var melee = Kit.Melee(sh, "Bite", "ModYsvRimelingBite", voice,
                3f, bite, 70f).Build();
            var shot = Kit.Shot(sh, "Spit", "ModYsvRimelingSpit", 3, voice,
                0f, glob).Build();
            // From here the list holds only the attacks this kit adds. The base prefab's own
            // attacks are dropped, and the entry kept in attack is the only one of them still used.
            list.Clear();
            list.Add(Kit.Attack(attack, melee, 1.3f, 10f, 24f, -1f));
            // The special is built on the value Kit.Special returned. The 5.5 passed alongside it
            // is the same for all three first-tier kits, while the later tiers pass values from 6
            // to 7.5.
            Kit.SetSpecial(p, Kit.Attack(special, shot, 0f, 30f, 90f, 0f), 5.5f);
            Kit.Order(p, InOrder, -1f);

            // Static, so this clip is shared by every Rimeling and is overwritten each time this
            // kit runs. Looped leaves it null when the sheet has no IdleSnap animation; the same
            // holds for SnapRun.
            RimelingSnap.SnapIdle = Looped(sh, "IdleSnap", "ModYsvRimelingIdleSnap");
            RimelingSnap.SnapRun = Looped(sh, "RunSnap", "ModYsvRimelingRunSnap");
        }

        private static void HoarmothKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // One Mote effect per array value, all alike except for the last argument: -16, 0.01
            // and 16. The Dust shot below receives all three indices at once.
            var dust = new List<int>();
            foreach (float y in new float[] { -16f, 0.01f, 16f })
                dust.Add(Kit.AddEffect(p, YsveldFx.Mote, false, false, 6f, 8f, y));
            int gust = Kit.AddEffect(p, YsveldFx.Gust, false, false, 8f, 7f);
            Strike.Feet(p, mark, 8f);

            var dustBurst = Kit.Shot(sh, "Dust", "ModYsvHoarmothDust", 3, voice,
                0.03f, dust.ToArray()).Build();
            var waft = Kit.Shot(sh, "Gust", "ModYsvHoarmothGust", 3, voice,
                0f, gust).Build();
            list.Clear();
            list.Add(Kit.Attack(attack, dustBurst, 1.5f, 30f, 80f, 25f));
            // Hoarmoth makes no Kit.Special call, so the base entry attack is also the template for
            // its special.
            Kit.EnableSpecial(p, Kit.Attack(attack, waft, 0f, 0f, 50f, 0f), 5.5f);
            Kit.Order(p, InOrder, -1f);
        }

        private static void ShardlingKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int ramHit = Kit.AddEffect(p, YsveldFx.Ram, true, true, 8f, 5f);
            // Registered with the AtTargetPosition spawn point, zero values and NaN. The Icicle
            // special below is the only clip that fires this index.
            int spawn = Kit.AddEffect(p, YsveldFx.IcicleMark, false, false, 0f, 0f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.AtTargetPosition);
            Strike.Feet(p, mark, 6f);

            var melee = Kit.Melee(sh, "Ram", "ModYsvShardlingRam", voice,
                3f, ramHit, 90f).Build();
            // The icicle effect and the voice fire together at 4, after Special has already halted
            // input and movement at 0. AnimRun at -1 ends the clip.
            var shot = Special(sh, "Icicle", "ModYsvShardlingIcicle")
                .Ev(4, "AnimAttack", spawn, 0f)
                .EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(attack, melee, 1.4f, 12f, 27f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, shot, 0f, 20f, 120f, 0f), 5.5f);
            Kit.Order(p, InOrder, -1f);
        }

        private static void WeaverKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, YsveldFx.Fangs, true, true, 11f, 4f);
            int thread = Kit.AddEffect(p, YsveldFx.Thread, false, false, 6f, 12f);
            Strike.Feet(p, mark, 12f);

            var melee = Kit.Melee(sh, "Fangs", "ModYsvWeaverFangs", voice,
                3f, bite, 60f).Build();
            // The follow-up reuses the Fangs animation and the bite effect, with null in place of
            // the voice and Speed 1.1. The bind below runs at 0.9 and adds the thread effect at 4
            // on top of its bite.
            var combo = Kit.Melee(sh, "Fangs", "ModYsvWeaverFangs2", null,
                3f, bite, 70f).Speed(1.1f).Build();
            var bind = Kit.Melee(sh, "Fangs", "ModYsvWeaverBind", voice,
                3f, bite, 100f).Speed(0.9f).Ev(4, "AnimAttack", thread, 0f).Build();
            var tether = Kit.Shot(sh, "Tether", "ModYsvWeaverTether", 3, voice, 0f,
                thread).Build();
            // Three entries share one template. Their first numbers are 0.4, 0.4 and 1.9, with the
            // largest on the slower bind, and Kit.Order selects Random with 0.6.
            list.Clear();
            list.Add(Kit.Attack(attack, melee, 0.4f, 14f, 32f, -1f));
            list.Add(Kit.Attack(attack, combo, 0.4f, 14f, 34f, -1f));
            list.Add(Kit.Attack(attack, bind, 1.9f, 14f, 46f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, tether, 0f, 40f, 110f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);
        }

        // t2 ---------------------------------------------------------------

        private static void LurkerKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            // Falls back to the base entry when Kit.Special returns null, so EnableSpecial below
            // always receives a template.
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, YsveldFx.LurkBite, true, true, 11f, 4f);
            int ringFx = Kit.AddEffect(p, YsveldFx.SnareRing, false, false, 0f, 0f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.AtTargetPosition);
            Strike.Feet(p, mark, 5f);

            var melee = Kit.Melee(sh, "Bite", "ModYsvLurkerBite", voice,
                3f, bite, 70f).Build();
            var combo = Kit.Melee(sh, "Bite", "ModYsvLurkerBite2", null,
                3f, bite, 80f).Speed(1.1f).Build();
            // Wraps LurkBite in a separate finisher effect named ModYsvLurkBiteHold that carries
            // ModStatus.Root. It is registered with the same flags, 11 and 4, as the plain bite,
            // so only the finisher settings differ.
            int pin = Kit.AddEffect(p, FxKit.Finisher(YsveldFx.LurkBite, "ModYsvLurkBiteHold", 1f,
                1.1f, ModStatus.Root, 1f, null, 1f, null, 18f),
                true, true, 11f, 4f);
            // The trailing arguments of Kit.Melee come in triples of number, effect index, number.
            // This call has two of them: the plain bite with 2 and 140, then the rooting pin with
            // 4 and 40. The opening bites have a single triple.
            var hold = Kit.Melee(sh, "Bite", "ModYsvLurkerAmbush", voice,
                2f, bite, 140f, 4f, pin, 40f).Speed(0.9f).Build();
            var ring = Special(sh, "Snare", "ModYsvLurkerSnare")
                .Ev(4, "AnimAttack", ringFx, 0f)
                .EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(attack, melee, 0.4f, 14f, 32f, -1f));
            list.Add(Kit.Attack(attack, combo, 0.4f, 14f, 34f, -1f));
            list.Add(Kit.Attack(attack, hold, 1.8f, 14f, 52f, -1f));
            Kit.EnableSpecial(p, Kit.Attack(special, ring, 0f, 30f, 110f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);
        }

        private static void SilkmothKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var needles = new List<int>();
            foreach (float y in new float[] { -14f, 0.01f, 14f })
                needles.Add(Kit.AddEffect(p, YsveldFx.Needle, false, false, 8f, 10f, y));
            int dive = Kit.AddEffect(p, YsveldFx.Dive, true, true, 4f, 8f);
            int webWake = Kit.AddEffect(p, YsveldFx.Wake, true, false, 0f, 0f, 0f, float.NaN,
                DamageEffectData.eSpawnPoint.AtTarget);
            Strike.Feet(p, mark, 10f);

            var volley = Kit.Shot(sh, "Volley", "ModYsvSilkmothVolley", 3, voice,
                0.03f, needles.ToArray()).Build();
            // This five-value list feeds only the flurry below. The volley and volley2 shots both
            // take the three needles built above.
            var more = new List<int>();
            foreach (float y in new float[] { -30f, -15f, 0.01f, 15f, 30f })
                more.Add(Kit.AddEffect(p, YsveldFx.Needle, false, false, 8f, 10f, y));
            var volley2 = Kit.Shot(sh, "Volley", "ModYsvSilkmothVolley2", 3, null,
                0.03f, needles.ToArray()).Speed(1.15f).Build();
            var flurry = Kit.Shot(sh, "Volley", "ModYsvSilkmothFlurry", 3, voice,
                0.05f, more.ToArray()).Speed(0.85f).Build();
            // Built directly rather than through Special, so 0 carries only the free-facing event.
            // At 2 the multiplier and input are shut off. At 3 the move of 210, the dive hit, the
            // web wake and the voice all fire, and the move stops at 6 before AnimRun.
            var dip = new ClipBuilder(sh, "Dive", "ModYsvSilkmothDive").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(3, "AnimMove", 210f, 0f)
                .Ev(3, "AnimAttack", dive, 0f)
                .Ev(3, "AnimAttack", webWake, 0f)
                .EvO(3, "AnimSound", voice, 0f)
                .Ev(6, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(attack, volley, 0.45f, 35f, 95f, 30f));
            list.Add(Kit.Attack(attack, volley2, 0.45f, 35f, 95f, 30f));
            list.Add(Kit.Attack(attack, flurry, 2f, 30f, 90f, 30f));

            // Silkmoth makes no Kit.Special call either, so its dive special uses the base entry
            // as its template.
            Kit.EnableSpecial(p, Kit.Attack(attack, dip, 0f, 25f, 80f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);
        }

        private static void WitchKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int shard = Kit.AddEffect(p, YsveldFx.Shard, false, false, 13f, 12f);
            int ringFx = Kit.AddEffect(p, YsveldFx.CrystalRing, false, false, 0f, 0f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.AtTargetPosition);
            Strike.Feet(p, mark, 12f);

            var bolt = Kit.Shot(sh, "Shard", "ModYsvWitchShard", 3, voice, 0f,
                shard).Build();
            Kit.AddEffect(p, YsveldFx.Shard, false, false, 13f, 12f, -12f);
            Kit.AddEffect(p, YsveldFx.Shard, false, false, 13f, 12f, 12f);
            var spread = Kit.Shot(sh, "Shard", "ModYsvWitchShard2", 3, null, 0f,
                shard).Speed(1.15f).Build();
            // A finisher variant of Shard named ModYsvShardShatter that also names CrystalRing
            // with 0.8. Only the slow third attack fires it.
            int boom = Kit.AddEffect(p, FxKit.Finisher(YsveldFx.Shard, "ModYsvShardShatter", 1.5f,
                1.1f, null, 1f, YsveldFx.CrystalRing, 0.8f), false, false, 13f, 12f);
            var slow = Kit.Shot(sh, "Shard", "ModYsvWitchShatter", 3, voice, 0f,
                boom).Speed(0.85f).Build();
            var ring = Special(sh, "Crystals", "ModYsvWitchCrystals")
                .Ev(4, "AnimAttack", ringFx, 0f)
                .EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            // Ranged kits such as this one pass a positive last number to Kit.Attack, 40 here. The
            // melee kits pass -1 in that place.
            list.Add(Kit.Attack(attack, bolt, 0.4f, 50f, 120f, 40f));
            list.Add(Kit.Attack(attack, spread, 0.4f, 50f, 120f, 40f));
            list.Add(Kit.Attack(attack, slow, 1.9f, 45f, 115f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, ring, 0f, 40f, 140f, 30f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);
        }

        private static void KnightKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int cut = Kit.AddEffect(p, YsveldFx.Cleave, true, true, 3f, 8f);
            // Registered with a single number after the two flags, 20. The edge2 registered
            // further down is the same EdgeIce effect with 36.
            int edge = Kit.AddEffect(p, YsveldFx.EdgeIce, false, false, 20f);
            int radial = Kit.AddEffect(p, YsveldFx.Puff, false, false, 5f, 12f);
            Strike.Feet(p, mark, 12f);

            var side = Kit.Melee(sh, "Cleave", "ModYsvKnightCleave", voice,
                4f, cut, 40f).Ev(4, "AnimAttack", edge, 0f).Build();
            int edge2 = Kit.AddEffect(p, YsveldFx.EdgeIce, false, false, 36f);
            var backhand = Kit.Melee(sh, "Cleave", "ModYsvKnightCleave2", null,
                4f, cut, 50f).Speed(1.1f).Ev(4, "AnimAttack", edge, 0f).Build();
            // The sweep fires edge and edge2 at the same index 4, with 0 and 0.12 as the last
            // argument. The two EdgeIce effects are therefore staggered by 0.12 within one swing.
            var sweep = Kit.Melee(sh, "Cleave", "ModYsvKnightRimeLine", voice,
                4f, cut, 60f).Speed(0.85f)
                .Ev(4, "AnimAttack", edge, 0f).Ev(4, "AnimAttack", edge2, 0.12f).Build();
            // The guard special fires ModGainPlates with 2 at 4, together with the radial Puff and
            // the voice. This matches the maxPlates of 2 that TraitsFor grants only to
            // YsvRimeKnight.
            var guard = Special(sh, "Plate", "ModYsvKnightPlate")
                .Ev(4, "ModGainPlates", 2, 0f)
                .Ev(4, "AnimAttack", radial, 0f)
                .EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(attack, side, 0.4f, 14f, 30f, -1f));
            list.Add(Kit.Attack(attack, backhand, 0.4f, 14f, 32f, -1f));
            list.Add(Kit.Attack(attack, sweep, 1.9f, 14f, 44f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, guard, 0f, 0f, 60f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);
        }

        private static void HermitKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int frost = Kit.AddEffect(p, YsveldFx.Jab, true, true, 16f, 10f);
            Strike.Feet(p, mark, 10f);

            var hook = Kit.Melee(sh, "Jab", "ModYsvHermitJab", voice,
                3f, frost, 60f).Build();
            var cross = Kit.Melee(sh, "Jab", "ModYsvHermitJab2", null,
                3f, frost, 70f).Speed(1.15f).Build();
            // A finisher variant of the jab that carries the status FxFactory returns for
            // StatusLavaSteveGoo. It appears only as the third triple of the flurry.
            int slow = Kit.AddEffect(p, FxKit.Finisher(YsveldFx.Jab, "ModYsvJabFrost", 1f,
                1.1f, FxFactory.GetStatus("StatusLavaSteveGoo"), 1f, null, 1f, null, 18f),
                true, true, 16f, 10f);
            // Three triples, with first numbers 2, 3 and 5: the plain jab twice, then the status
            // finisher. The finisher is therefore the last entry of the flurry.
            var flurry = Kit.Melee(sh, "Jab", "ModYsvHermitFlurry", voice,
                2f, frost, 90f, 3f, frost, 20f, 5f, slow, 30f).Speed(0.9f).Build();
            // Fires only the YsvPlantCrystal event at 4, plus the voice, with no effect index
            // attached. Its result rests on whatever handles that event; HermitTriangle is the
            // quirk type Quirks maps to YsvHermit.
            var spike = Special(sh, "Plant", "ModYsvHermitPlant")
                .Ev(4, "YsvPlantCrystal")
                .EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(attack, hook, 0.35f, 12f, 30f, -1f));
            list.Add(Kit.Attack(attack, cross, 0.35f, 12f, 32f, -1f));
            list.Add(Kit.Attack(attack, flurry, 1.7f, 12f, 42f, -1f));
            Kit.EnableSpecial(p, Kit.Attack(special, spike, 0f, 20f, 130f, 20f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.55f);
        }

        // t3 ---------------------------------------------------------------

        private static void MatronKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int impale = Kit.AddEffect(p, YsveldFx.Impale, true, true, 22f, 4f);
            int wrap = Kit.AddEffect(p, YsveldFx.ImpaleDouble, true, true, 22f, 4f);
            // Two EggSac effects set at -14 and 14, with 0 and 6 as the following value, both
            // using the target-position spawn point. Register assigns YsveldFx.EggSac from the
            // built Broodling before it builds this roster, so this reads the assigned spawner.
            int left = Kit.AddEffect(p, YsveldFx.EggSac, false, false, -14f, 0f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.AtTargetPosition);
            int right = Kit.AddEffect(p, YsveldFx.EggSac, false, false, 14f, 6f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.AtTargetPosition);
            Strike.Feet(p, mark, 8f);

            var lunge = Kit.Melee(sh, "Impale", "ModYsvMatronImpale", voice,
                4f, impale, 50f).Build();
            var heavy = Kit.Melee(sh, "Impale", "ModYsvMatronImpaleWrapped", voice,
                4f, wrap, 50f).Build();
            // Both sacs fire at 5, the second one with 0.12 as its last argument. The voice plays
            // alongside the first.
            var store = Special(sh, "Brood", "ModYsvMatronBrood")
                .Ev(5, "AnimAttack", left, 0f).Ev(5, "AnimAttack", right, 0.12f)
                .EvO(5, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(attack, lunge, 1.6f, 16f, 34f, -1f));
            list.Add(Kit.Attack(attack, heavy, 1.6f, 16f, 34f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, store, 0f, 20f, 120f, 0f), 7f);
            Kit.Order(p, InOrder, -1f);

            // Shared statics for MatronWrap. DoubleImpale receives the same ImpaleDouble effect
            // that the wrap index was registered from.
            MatronWrap.WrapIdle = Looped(sh, "IdleWrap", "ModYsvMatronIdleWrap");
            MatronWrap.WrapRun = Looped(sh, "RunWrap", "ModYsvMatronRunWrap");
            MatronWrap.DoubleImpale = YsveldFx.ImpaleDouble;
        }

        private static void LoomKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int thrust = Kit.AddEffect(p, YsveldFx.Lash, true, true, 20f, 6f);
            int pin = Kit.AddEffect(p, YsveldFx.LashPin, true, true, 20f, 6f);
            int spinFx = Kit.AddEffect(p, YsveldFx.Spool, false, false, 14f, 14f);
            Strike.Feet(p, mark, 14f);

            var sweep = Kit.Melee(sh, "Lash", "ModYsvLoomLash", voice,
                3f, thrust, 30f).Build();
            var snag = Kit.Melee(sh, "Lash", "ModYsvLoomLashPin", voice,
                3f, pin, 30f).Build();
            var spun = Kit.Shot(sh, "Spool", "ModYsvLoomSpool", 3, voice, 0f,
                spinFx).Build();
            list.Clear();
            list.Add(Kit.Attack(attack, sweep, 1.6f, 16f, 40f, -1f));
            list.Add(Kit.Attack(attack, snag, 1.6f, 16f, 40f, -1f));
            Kit.EnableSpecial(p, Kit.Attack(special, spun, 0f, 40f, 120f, 0f), 7f);
            Kit.Order(p, InOrder, -1f);
            // LoomSpool receives the same LashPin effect that the snag attack was registered from.
            LoomSpool.PinLash = YsveldFx.LashPin;
        }

        private static void TarantulaKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, YsveldFx.TarBite, true, true, 14f, 5f);
            var hairs = new List<int>();
            foreach (float y in new float[] { -24f, -12f, 0.01f, 12f, 24f })
                hairs.Add(Kit.AddEffect(p, YsveldFx.Hairs, false, false, 12f, 9f, y));
            Strike.Feet(p, mark, 9f);

            var melee = Kit.Melee(sh, "Bite", "ModYsvTarantulaBite", voice,
                3f, bite, 50f).Build();
            var combo = Kit.Melee(sh, "Bite", "ModYsvTarantulaBite2", null,
                3f, bite, 60f).Speed(1.1f).Build();
            // The flick fires hairs[1], hairs[2] and hairs[3], the middle three of the five (-12,
            // 0.01 and 12), all at 4 on top of the bite.
            var flurry = Kit.Melee(sh, "Bite", "ModYsvTarantulaFlick", voice,
                3f, bite, 100f).Speed(0.9f)
                .Ev(4, "AnimAttack", hairs[1], 0f).Ev(4, "AnimAttack", hairs[2], 0f)
                .Ev(4, "AnimAttack", hairs[3], 0f).Build();
            // The special hands over all five hair effects and passes 4 where every other Shot
            // call passes 3.
            var brood = Kit.Shot(sh, "Flick", "ModYsvTarantulaFlick", 4, voice,
                0.02f, hairs.ToArray()).Build();
            list.Clear();
            list.Add(Kit.Attack(attack, melee, 0.45f, 16f, 34f, -1f));
            list.Add(Kit.Attack(attack, combo, 0.45f, 16f, 36f, -1f));
            list.Add(Kit.Attack(attack, flurry, 2f, 16f, 50f, -1f));
            Kit.EnableSpecial(p, Kit.Attack(special, brood, 0f, 10f, 46f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);

            // Three idle and three run variants are stored by index, and each animation missing
            // from the sheet leaves its slot null. Both arrays are replaced with new ones every
            // time this kit runs.
            string[] idle = { "Idle0", "Idle1", "Idle2" };
            string[] run = { "Run0", "Run1", "Run2" };
            TarantulaBrood.BroodIdle = new exSpriteAnimClip[3];
            TarantulaBrood.BroodRun = new exSpriteAnimClip[3];
            for (int i = 0; i < 3; i++)
            {
                TarantulaBrood.BroodIdle[i] = Looped(sh, idle[i],
                    "ModYsvTarantula" + idle[i]);
                TarantulaBrood.BroodRun[i] = Looped(sh, run[i],
                    "ModYsvTarantula" + run[i]);
            }
        }

        private static void HoarclawKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int snap = Kit.AddEffect(p, YsveldFx.ClawSnap, true, true, 20f, 8f);
            int grab = Kit.AddEffect(p, YsveldFx.ClawGrab, true, true, 21f, 8f);
            Strike.Feet(p, mark, 8f);

            var stab = Kit.Melee(sh, "Snap", "ModYsvHoarclawSnap", voice,
                3f, snap, 40f).Build();
            var combo = Kit.Melee(sh, "Snap", "ModYsvHoarclawSnap2", null,
                3f, snap, 50f).Speed(1.1f).Build();
            // A finisher of ClawGrab named ModYsvClawGrabCrush. It passes 1.6 where the other
            // finishers pass 1.1, and carries the same looked-up status as the Hermit's jab.
            int grip = Kit.AddEffect(p, FxKit.Finisher(YsveldFx.ClawGrab, "ModYsvClawGrabCrush", 1f,
                1.6f, FxFactory.GetStatus("StatusLavaSteveGoo"), 1f, null, 1f, null, 18f),
                true, true, 21f, 8f);
            var crush = Kit.Melee(sh, "Snap", "ModYsvHoarclawCrush", voice,
                2f, snap, 100f, 4f, grip, 30f).Speed(0.9f).Build();
            // Built directly rather than through Special. Facing is freed at 0 and input is shut
            // off at 1. The stick-move of 140, the grab and the voice fire at 2, and movement
            // stops at 3.
            var seize = new ClipBuilder(sh, "Seize", "ModYsvHoarclawSeize").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .EvF(2, "AnimMoveStick", 140f, 0f)
                .Ev(2, "AnimAttack", grab, 0f).EvO(2, "AnimSound", voice, 0f)
                .Ev(3, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(attack, stab, 0.4f, 14f, 36f, -1f));
            list.Add(Kit.Attack(attack, combo, 0.4f, 14f, 38f, -1f));
            list.Add(Kit.Attack(attack, crush, 1.9f, 14f, 50f, -1f));
            Kit.EnableSpecial(p, Kit.Attack(special, seize, 0f, 10f, 46f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);
        }

        private static void EmpressKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var aura = new List<int>();
            foreach (float y in new float[] { -28f, -14f, 0.01f, 14f, 28f })
                aura.Add(Kit.AddEffect(p, YsveldFx.AuroraMote, false, false, 10f, 16f, y));
            int storm = Kit.AddEffect(p, YsveldFx.Storm, false, false, 14f, 14f);
            Strike.Feet(p, mark, 16f);

            var flower = Kit.Shot(sh, "Aurora", "ModYsvEmpressAurora", 3, voice,
                0.02f, aura.ToArray()).Build();
            // Ten AuroraMote effects whose last value steps by 36, from 0.01 through 36.01 to
            // 324.01; ten steps of 36 add up to 360. Only the corona attack fires them, while the
            // two flower shots use the five-entry aura list.
            var ring = new List<int>();
            for (int i = 0; i < 10; i++)
                ring.Add(Kit.AddEffect(p, YsveldFx.AuroraMote, false, false, 0f, 16f,
                    i * 36f + 0.01f));
            var flower2 = Kit.Shot(sh, "Aurora", "ModYsvEmpressAurora2", 3, null,
                0.02f, aura.ToArray()).Speed(1.15f).Build();
            var corona = Kit.Shot(sh, "Aurora", "ModYsvEmpressCorona", 3, voice,
                0.015f, ring.ToArray()).Speed(0.85f).Build();
            var blizzard = Special(sh, "Blizzard", "ModYsvEmpressBlizzard")
                .Ev(4, "AnimAttack", storm, 0f)
                .EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(attack, flower, 0.45f, 40f, 110f, 35f));
            list.Add(Kit.Attack(attack, flower2, 0.45f, 40f, 110f, 35f));
            list.Add(Kit.Attack(attack, corona, 2.2f, 0f, 80f, 20f));

            // The Empress makes no Kit.Special call, so the blizzard special uses the base entry
            // as its template.
            Kit.EnableSpecial(p, Kit.Attack(attack, blizzard, 0f, 20f, 150f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);
        }

        private static void GlasswingKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int slash = Kit.AddEffect(p, YsveldFx.GlassSlash, true, true, 16f, 9f);
            int twice = Kit.AddEffect(p, YsveldFx.GlassDouble, true, true, 16f, 9f);
            Strike.Feet(p, mark, 10f);

            var swipe = Kit.Melee(sh, "Slash", "ModYsvGlasswingSlash", voice,
                3f, slash, 80f).Build();
            var rush = Kit.Melee(sh, "Slash", "ModYsvGlasswingSlashKeen", voice,
                3f, twice, 80f).Build();
            // The voice plays at 1, ahead of the YsvCocoon event at 4. The cocoon has no effect
            // index and relies on that event; GlasswingCocoon is the quirk type for YsvGlasswing.
            var cocoon = Special(sh, "Cocoon", "ModYsvGlasswingCocoon")
                .EvO(1, "AnimSound", voice, 0f)
                .Ev(4, "YsvCocoon")
                .Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(attack, swipe, 1.4f, 14f, 34f, -1f));
            list.Add(Kit.Attack(attack, rush, 1.4f, 14f, 34f, -1f));
            Kit.EnableSpecial(p, Kit.Attack(attack, cocoon, 0f, 0f, 50f, 0f), 7f);
            Kit.Order(p, InOrder, -1f);

            // All four poses are shared statics and stay null when the sheet lacks them.
            // DoubleSlash receives the same GlassDouble effect that the rush attack was registered
            // from.
            GlasswingCocoon.CurledClip = Looped(sh, "Curled", "ModYsvGlasswingCurled");
            GlasswingCocoon.StunnedClip = Looped(sh, "Stunned", "ModYsvGlasswingStunned");
            GlasswingCocoon.KeenIdle = Looped(sh, "IdleKeen", "ModYsvGlasswingIdleKeen");
            GlasswingCocoon.KeenRun = Looped(sh, "RunKeen", "ModYsvGlasswingRunKeen");
            GlasswingCocoon.DoubleSlash = YsveldFx.GlassDouble;
        }

        private static void BrideKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var breath = new List<int>();
            var mourn = new List<int>();
            foreach (float y in new float[] { -12f, 0.01f, 12f })
            {
                // Both lists are filled in the same loop, so breath and mourn each end up with
                // exactly three entries in matching order.
                breath.Add(Kit.AddEffect(p, YsveldFx.Breath, false, false, 12f, 14f, y));
                mourn.Add(Kit.AddEffect(p, YsveldFx.BlackBreath, false, false, 12f, 14f, y));
            }
            int sweep = Kit.AddEffect(p, YsveldFx.TrainSweep, false, false, 0f, 0f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.AtTarget);
            Strike.Feet(p, mark, 14f);

            // Shared timing for both breath clips. Facing is freed at 0 and input is shut off at
            // 2. The three effects of the passed list then fire at 3, 4 and 5, with the voice on
            // the first. A list with fewer than three entries would throw inside this lambda.
            Func<ClipBuilder, List<int>, exSpriteAnimClip> gust = (c, fx) => c.Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(3, "AnimAttack", fx[0], 0f).EvO(3, "AnimSound", voice, 0f)
                .Ev(4, "AnimAttack", fx[1], 0f)
                .Ev(5, "AnimAttack", fx[2], 0f).Ev(-1, "AnimRun").Build();
            var whole = gust(new ClipBuilder(sh, "Breath", "ModYsvBrideBreath"), breath);
            var veiled = gust(new ClipBuilder(sh, "BreathWidow", "ModYsvBrideBreathWidow"), mourn);
            list.Clear();
            list.Add(Kit.Attack(attack, whole, 1.8f, 14f, 50f, -1f));
            list.Add(Kit.Attack(attack, veiled, 1.8f, 14f, 90f, -1f));
            // Sweep timing that is used twice: for the normal special and for
            // BrideWidowed.WidowSweep. Both clips fire the same sweep effect and the voice at 3.
            Func<ClipBuilder, exSpriteAnimClip> pass = (c) => c.Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(3, "AnimAttack", sweep, 0f).EvO(3, "AnimSound", voice, 0f)
                .Ev(-1, "AnimRun").Build();
            Kit.SetSpecial(p, Kit.Attack(special, pass(
                new ClipBuilder(sh, "Sweep", "ModYsvBrideSweep")), 0f, 0f, 40f, 0f), 7f);
            Kit.Order(p, InOrder, -1f);

            // Widow poses are shared statics. WidowSweep is built from the SweepWidow animation
            // but keeps the same events as the normal sweep.
            BrideWidowed.WidowIdle = Looped(sh, "IdleWidow", "ModYsvBrideIdleWidow");
            BrideWidowed.WidowRun = Looped(sh, "RunWidow", "ModYsvBrideRunWidow");
            BrideWidowed.WidowSweep = pass(new ClipBuilder(sh, "SweepWidow", "ModYsvBrideSweepWidow"));
        }

        private static void WraithKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int slash = Kit.AddEffect(p, YsveldFx.WraithClaw, true, true, 13f, 12f);
            int vortex = Kit.AddEffect(p, YsveldFx.Vortex, false, false, 0f, 0f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.AtTargetPosition);
            Strike.Feet(p, mark, 12f);

            var raven = Kit.Melee(sh, "Claw", "ModYsvWraithClaw", voice,
                3f, slash, 60f).Build();
            var wake = Kit.Melee(sh, "Claw", "ModYsvWraithClaw2", null,
                3f, slash, 70f).Speed(1.1f).Build();
            // A second Vortex registration with 6 and 0.01 that the gale fires at 4, with 0.1 as
            // its last argument. The maelstrom special fires the target-position Vortex instead.
            int whirl = Kit.AddEffect(p, YsveldFx.Vortex, false, false, 6f, 0.01f);
            var wheel = Kit.Melee(sh, "Claw", "ModYsvWraithGale", voice,
                2f, slash, 140f, 4f, slash, 50f).Speed(0.9f)
                .Ev(4, "AnimAttack", whirl, 0.1f).Build();
            var stir = Special(sh, "Maelstrom", "ModYsvWraithMaelstrom")
                .Ev(4, "AnimAttack", vortex, 0f)
                .EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(attack, raven, 0.4f, 14f, 34f, -1f));
            list.Add(Kit.Attack(attack, wake, 0.4f, 14f, 36f, -1f));
            list.Add(Kit.Attack(attack, wheel, 1.9f, 14f, 54f, -1f));
            Kit.EnableSpecial(p, Kit.Attack(special, stir, 0f, 20f, 130f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);
        }

        private static void ColossusKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int slam = Kit.AddEffect(p, YsveldFx.Slam, true, true, 18f, 6f);
            int slamIce = Kit.AddEffect(p, YsveldFx.SlamIce, true, true, 18f, 6f);
            int quake = Kit.AddEffect(p, YsveldFx.Quake, false, false, 18f);
            int wave = Kit.AddEffect(p, YsveldFx.GlacierRunner, false, false, 18f);
            int bruise = Kit.AddEffect(p, YsveldFx.BellyHit, true, true, 14f, 8f);
            int splash = Kit.AddEffect(p, YsveldFx.BellySpray, true, true, 0f, 0f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.AtTarget);
            Strike.Feet(p, mark, 12f);

            // Both slams fire the same Quake effect at 3 on top of their hit. They differ only in
            // the hit effect and in the clip name.
            var mashed = Kit.Melee(sh, "Slam", "ModYsvColossusSlam", voice,
                3f, slam, 30f).Ev(3, "AnimAttack", quake, 0f).Build();
            var chilled = Kit.Melee(sh, "Slam", "ModYsvColossusSlamIce", voice,
                3f, slamIce, 30f).Ev(3, "AnimAttack", quake, 0f).Build();
            // The downhill special builds on the halt Special places at 0. Facing is freed at 0
            // and the multiplier stopped at 1. The GlacierRunner wave and the voice fire at 2. At
            // 5 a stick-move of 230 starts, together with both belly effects and a second voice,
            // and it stops at 9.
            var downhill = Special(sh, "Glacier", "ModYsvColossusGlacier")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(1, "AnimInputMultiplyStop")
                .Ev(2, "AnimAttack", wave, 0f).EvO(2, "AnimSound", voice, 0f)
                .EvF(5, "AnimMoveStick", 230f, 0f)
                .Ev(5, "AnimAttack", bruise, 0f).Ev(5, "AnimAttack", splash, 0f)
                .EvO(5, "AnimSound", voice, 0f)
                .Ev(9, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(attack, mashed, 1.8f, 18f, 40f, -1f));
            list.Add(Kit.Attack(attack, chilled, 1.8f, 18f, 40f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, downhill, 0f, 40f, 130f, 0f), 7.5f);
            Kit.Order(p, InOrder, -1f);

            ColossusDownhill.IceIdle = Looped(sh, "IdleIce", "ModYsvColossusIdleIce");
            ColossusDownhill.IceRun = Looped(sh, "RunIce", "ModYsvColossusRunIce");
        }

        private static void WardenKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int smash = Kit.AddEffect(p, YsveldFx.Smash, true, true, 18f, 6f);
            int hit = Kit.AddEffect(p, YsveldFx.RushHit, true, true, 14f, 10f);
            Strike.Feet(p, mark, 12f);

            var heavy = Kit.Melee(sh, "Smash", "ModYsvWardenSmash", voice,
                4f, smash, 40f).Build();
            var combo = Kit.Melee(sh, "Smash", "ModYsvWardenSmash2", null,
                4f, smash, 50f).Speed(1.1f).Build();
            var slam = Kit.Melee(sh, "Smash", "ModYsvWardenBash", voice,
                2f, hit, 110f, 4f, smash, 30f).Speed(0.9f).Build();
            // YsvShieldUp at 0 and YsvShieldDown at 7 bracket the whole rush. That includes the
            // stick-move of 180 from 2 to 6 and the hit at 2.
            var rush = Special(sh, "Rush", "ModYsvWardenRush")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(0, "YsvShieldUp")
                .Ev(1, "AnimInputMultiplyStop")
                .EvF(2, "AnimMoveStick", 180f, 0f)
                .Ev(2, "AnimAttack", hit, 0f).EvO(2, "AnimSound", voice, 0f)
                .Ev(6, "AnimMoveStop").Ev(7, "YsvShieldDown")
                .Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(attack, heavy, 0.45f, 16f, 36f, -1f));
            list.Add(Kit.Attack(attack, combo, 0.45f, 16f, 38f, -1f));
            list.Add(Kit.Attack(attack, slam, 2.1f, 16f, 52f, -1f));
            Kit.EnableSpecial(p, Kit.Attack(special, rush, 0f, 30f, 70f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);

            // Built only if the sheet has a Challenge animation; otherwise the field is left null,
            // like the fields filled by Looped.
            WardenChallenge.ChallengeClip = sh.Has("Challenge")
                ? new ClipBuilder(sh, "Challenge", "ModYsvWardenChallenge").Once().Build() : null;
        }

        private static void GeodeKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int whole = Kit.AddEffect(p, YsveldFx.GeodeSlam, true, true, 15f, 5f);
            int half = Kit.AddEffect(p, YsveldFx.HalfSlam, true, true, 10f, 4f);
            var shards = new List<int>();
            foreach (float y in new float[] { -18f, -6f, 6f, 18f })
                shards.Add(Kit.AddEffect(p, YsveldFx.GeodeShard, false, false, 14f, 10f, y));
            Strike.Feet(p, mark, 10f);

            var pound = Kit.Melee(sh, "Slam", "ModYsvGeodeSlam", voice,
                3f, whole, 30f).Build();
            var chip = Kit.Melee(sh, "HalfSlam", "ModYsvGeodeHalfSlam", voice,
                3f, half, 40f).Build();
            // Shared builder for the whole Geode's burst and the half's burst. Each shard fires at
            // 3 with i * 0.03 as its last argument, so the four shards get 0, 0.03, 0.06 and 0.09.
            // Both clips reuse the shard indices registered on this Geode.
            Func<string, string, exSpriteAnimClip> burst = (anim, clip) =>
            {
                var cb = Special(sh, anim, clip)
                    .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                    .Ev(2, "AnimInputMultiplyStop");
                for (int i = 0; i < shards.Count; i++)
                    cb.Ev(3, "AnimAttack", shards[i], i * 0.03f);
                return cb.EvO(3, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            };
            list.Clear();
            list.Add(Kit.Attack(attack, pound, 1.8f, 16f, 34f, -1f));
            list.Add(Kit.Attack(attack, chip, 1.5f, 12f, 26f, -1f));
            Kit.EnableSpecial(p, Kit.Attack(special, burst("Burst", "ModYsvGeodeBurst"), 0f,
                20f, 90f, 0f), 7f);
            Kit.Order(p, InOrder, -1f);

            // GeodeSplit receives the whole creature's seam poses, the split clip and the half's
            // poses. Its OtherHalf spawner is assigned separately, in Register, from the built
            // GeodeHalf.
            GeodeSplit.SeamIdle = Looped(sh, "IdleSeam", "ModYsvGeodeIdleSeam");
            GeodeSplit.SeamRun = Looped(sh, "RunSeam", "ModYsvGeodeRunSeam");
            GeodeSplit.SplitClip = sh.Has("Split")
                ? new ClipBuilder(sh, "Split", "ModYsvGeodeSplit").Once().Build() : null;
            GeodeSplit.HalfIdle = Looped(sh, "HalfIdle", "ModYsvGeodeHalfIdle");
            GeodeSplit.HalfRun = Looped(sh, "HalfRun", "ModYsvGeodeHalfRun");
            // The half's burst is built here, from the Geode's own sheet and effects, and not in
            // GeodeHalfKit.
            GeodeSplit.HalfBurst = burst("HalfBurst", "ModYsvGeodeHalfBurst");
        }

        private static void OracleKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bolt = Kit.AddEffect(p, YsveldFx.PrismBolt, false, false, 9f, 14f);
            Strike.Feet(p, mark, 14f);

            var lance = Kit.Shot(sh, "Bolt", "ModYsvOracleBolt", 3, voice, 0f,
                bolt).Build();
            Kit.AddEffect(p, YsveldFx.PrismBolt, false, false, 9f, 14f, -18f);
            Kit.AddEffect(p, YsveldFx.PrismBolt, false, false, 9f, 14f, 18f);
            var shiver = Kit.Shot(sh, "Bolt", "ModYsvOracleBolt2", 3, null, 0f,
                bolt).Speed(1.15f).Build();
            // A finisher of PrismBolt named ModYsvPrismBoltSpectrum that also names an emitter of
            // PrismBolt built with 5. Only the slow third attack fires it.
            int spectrum = Kit.AddEffect(p, FxKit.Finisher(YsveldFx.PrismBolt, "ModYsvPrismBoltSpectrum",
                1.5f, 1.1f, null, 1f, FxKit.Emitter("ModYsvPrismSplit", YsveldFx.PrismBolt, 5),
                0.75f), false, false, 9f, 14f);
            var bloom = Kit.Shot(sh, "Bolt", "ModYsvOracleSpectrum", 3, voice, 0f,
                spectrum).Speed(0.85f).Build();
            // The sunburst fires the YsvSunburst event at 3 with no effect index. OracleSunburst
            // is the quirk type for YsvOracle.
            var sun = Special(sh, "Sunburst", "ModYsvOracleSunburst")
                .Ev(3, "YsvSunburst").EvO(3, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(attack, lance, 0.45f, 40f, 110f, 35f));
            list.Add(Kit.Attack(attack, shiver, 0.45f, 40f, 110f, 35f));
            list.Add(Kit.Attack(attack, bloom, 2f, 40f, 105f, 35f));
            Kit.EnableSpecial(p, Kit.Attack(special, sun, 0f, 0f, 80f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random, 0.6f);
        }

        // Minions ------------------------------------------------------

        private static void BroodlingKit(Player p, SpriteSheet sh)
        {
            // The minion kit sets a single bite and no special. MinionAI.Tune receives the
            // Broodling's own numbers, and GeodeHalfKit passes a different set.
            var list = Kit.Attacks(p);
            var attack = list[0];
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, YsveldFx.BroodBite, true, true, 6f, 2f);
            Strike.Feet(p, mark, 3f);

            var melee = Kit.Melee(sh, "Bite", "ModYsvBroodlingBite", voice,
                3f, bite, 60f).Build();
            list.Clear();
            list.Add(Kit.Attack(attack, melee, 1.4f, 8f, 18f, -1f));
            MinionAI.Tune(p, 120f, 8f, 12f, 1.2f, 1.8f, 1.5f);
        }

        private static void GeodeHalfKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var attack = list[0];
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // Registers HalfSlam with the same 10 and 4 as the Geode's chip attack, so the
            // split-off half hits with the same effect.
            int frost = Kit.AddEffect(p, YsveldFx.HalfSlam, true, true, 10f, 4f);
            Strike.Feet(p, mark, 6f);

            var smash = Kit.Melee(sh, "Slam", "ModYsvGeodeHalfMinionSlam", voice,
                3f, frost, 40f).Build();
            list.Clear();
            list.Add(Kit.Attack(attack, smash, 1.6f, 10f, 22f, -1f));
            R.Set(p, "m_hasSpecialAttack", false);
            MinionAI.Tune(p, 160f, 12f, 18f, 1.4f, 2f, 1.2f);
        }

        /// <summary>
        /// Customize step shared by the whole roster and by GeodeHalf, but not by Broodling. It
        /// adds the DeathIce death spawn and hooks YsveldFx so a YsvMonster component is attached.
        /// </summary>
        private static void Frostbound(UnityEngine.GameObject go, Player p)
        {
            Kit.AddDeathSpawn(p, YsveldFx.DeathIce);
            Strike.DeathAtFeet(p);
            YsveldFx.Hook(go, i =>
            {
                // Checked first so that a hook firing more than once on the same object never adds
                // a second YsvMonster.
                if (i.GetComponent<YsvMonster>() == null) i.AddComponent<YsvMonster>();
            });
        }

        /// <summary>
        /// Used only by the Requiem item's customize step, which reads the first entry of the
        /// returned list.
        /// </summary>
        private static List<DamageEffectData> SpecialFx(Powerup pu)
        {
            return R.Get<List<DamageEffectData>>(pu, "m_specialAttackDamageEffects");
        }

        /// <summary>
        /// Has no customize step, so it gets no death spawn and no YsvMonster component. Register
        /// gives it a lifetime of 8 and the Puff expire effect.
        /// </summary>
        public static readonly MonsterDef Broodling = new MonsterDef
        {
            id = "YsvBroodling",
            art = "YsvBroodling",
            basePrefab = "EnemyTinyRatFodder",
            health = 0.6f,
            speedMult = 1.25f,
            kit = BroodlingKit
        };

        /// <summary>
        /// Kept out of Monsters and built on its own in Register. Its traits still go through
        /// TraitsFor, which attaches GeodeHalfCore.
        /// </summary>
        public static readonly MonsterDef GeodeHalf = new MonsterDef
        {
            id = "YsvGeodeHalf",
            art = "YsvGeodeHalf",
            basePrefab = "EnemyTinyRatFodder",
            health = 3f,
            kit = GeodeHalfKit,
            customize = Frostbound
        };

        /// <summary>
        /// Three first-tier entries with evolveCost 0, six second-tier entries at 2.5 and twelve
        /// third-tier entries at 4.5. Each lower entry names two evolveTo targets, giving 3, 6 and
        /// 12. Every evolveTo id matches another entry of this list, and the third tier names no
        /// evolveTo. YsvVeilWitch and YsvRimeKnight use WitchKit and KnightKit.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            // t1
            new MonsterDef { id = "YsvRimeling", art = "YsvRimeling", basePrefab = "EnemyGiantSpider_Standard",
                health = 3.5f, evolveCost = 0f, evolveTo = new[] { "YsvWeaver", "YsvLurker" },
                kit = RimelingKit, customize = Frostbound },
            new MonsterDef { id = "YsvHoarmoth", art = "YsvHoarmoth", basePrefab = "EnemyFlyingEye_Dodge",
                health = 3f, evolveCost = 0f, evolveTo = new[] { "YsvSilkmoth", "YsvVeilWitch" },
                kit = HoarmothKit, customize = Frostbound },
            new MonsterDef { id = "YsvShardling", art = "YsvShardling", basePrefab = "EnemyGnome",
                health = 4.5f, speedMult = 0.9f, evolveCost = 0f, evolveTo = new[] { "YsvRimeKnight", "YsvHermit" },
                kit = ShardlingKit, customize = Frostbound },
            new MonsterDef { id = "YsvWeaver", art = "YsvWeaver", basePrefab = "EnemyGiantSpider_SpitWebs",
                health = 6f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "YsvMatron", "YsvLoom" },
                kit = WeaverKit, customize = Frostbound },
            new MonsterDef { id = "YsvLurker", art = "YsvLurker", basePrefab = "EnemyGiantSpider_Standard",
                health = 6.5f, speedMult = 0.95f, evolveCost = 2.5f, damageMult = 1.3f,
                evolveTo = new[] { "YsvTarantula", "YsvHoarclaw" },
                kit = LurkerKit, customize = Frostbound },
            new MonsterDef { id = "YsvSilkmoth", art = "YsvSilkmoth", basePrefab = "EnemyFlyingEye_Rapidfire",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "YsvEmpress", "YsvGlasswing" },
                kit = SilkmothKit, customize = Frostbound },
            new MonsterDef { id = "YsvVeilWitch", art = "YsvVeilWitch", basePrefab = "EnemySkeletonMage",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "YsvBride", "YsvWraith" },
                kit = WitchKit, customize = Frostbound },
            new MonsterDef { id = "YsvRimeKnight", art = "YsvRimeKnight", basePrefab = "EnemyOrc",
                health = 7f, speedMult = 0.9f, evolveCost = 2.5f, damageMult = 1.2f,
                evolveTo = new[] { "YsvColossus", "YsvWarden" },
                kit = KnightKit, customize = Frostbound },
            new MonsterDef { id = "YsvHermit", art = "YsvHermit", basePrefab = "EnemyWildShaman",
                health = 6f, speedMult = 0.9f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "YsvGeode", "YsvOracle" },
                kit = HermitKit, customize = Frostbound },
            // t3
            new MonsterDef { id = "YsvMatron", art = "YsvMatron", basePrefab = "EnemyScorpion",
                health = 13.5f, speedMult = 0.85f, evolveCost = 4.5f,
                kit = MatronKit, customize = Frostbound },
            new MonsterDef { id = "YsvLoom", art = "YsvLoom", basePrefab = "EnemyPriestess",
                health = 13f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.3f,
                kit = LoomKit, customize = Frostbound },
            new MonsterDef { id = "YsvTarantula", art = "YsvTarantula", basePrefab = "EnemyGhoul",
                health = 14f, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = TarantulaKit, customize = Frostbound },
            new MonsterDef { id = "YsvHoarclaw", art = "YsvHoarclaw", basePrefab = "EnemyScorpion",
                health = 13.5f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = HoarclawKit, customize = Frostbound },
            new MonsterDef { id = "YsvEmpress", art = "YsvEmpress", basePrefab = "EnemyFlyingEye_Red",
                health = 12.5f, speedMult = 0.85f, evolveCost = 4.5f,
                kit = EmpressKit, customize = Frostbound },
            new MonsterDef { id = "YsvGlasswing", art = "YsvGlasswing", basePrefab = "EnemyBeholder",
                health = 12.5f, evolveCost = 4.5f, damageMult = 0.9f,
                kit = GlasswingKit, customize = Frostbound },
            new MonsterDef { id = "YsvBride", art = "YsvBride", basePrefab = "EnemySkeletonPope",
                health = 13f, speedMult = 0.8f, evolveCost = 4.5f, damageMult = 1.3f,
                kit = BrideKit, customize = Frostbound },
            new MonsterDef { id = "YsvWraith", art = "YsvWraith", basePrefab = "EnemyFacelessShaman",
                health = 12.5f, speedMult = 0.95f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = WraithKit, customize = Frostbound },
            new MonsterDef { id = "YsvColossus", art = "YsvColossus", basePrefab = "EnemyTroll",
                health = 14f, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = ColossusKit, customize = Frostbound },
            new MonsterDef { id = "YsvWarden", art = "YsvWarden", basePrefab = "EnemyDarkGuardian",
                health = 14f, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = WardenKit, customize = Frostbound },
            new MonsterDef { id = "YsvGeode", art = "YsvGeode", basePrefab = "EnemyMinotaur",
                health = 14f, speedMult = 0.8f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = GeodeKit, customize = Frostbound },
            new MonsterDef { id = "YsvOracle", art = "YsvOracle", basePrefab = "EnemyWitch",
                health = 12.5f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.2f,
                kit = OracleKit, customize = Frostbound }
        };

        /// <summary>
        /// Consulted only by TraitsFor. Ids missing here, such as YsvHoarclaw or the first-tier
        /// Hoarmoth and Shardling, get no extra behaviour. A duplicate key would throw when the
        /// class is initialised.
        /// </summary>
        private static readonly Dictionary<string, Type> Quirks = new Dictionary<string, Type>
        {
            { "YsvRimeling", typeof(RimelingSnap) },
            { "YsvHermit", typeof(HermitTriangle) },
            { "YsvMatron", typeof(MatronWrap) },
            { "YsvLoom", typeof(LoomSpool) },
            { "YsvTarantula", typeof(TarantulaBrood) },
            { "YsvEmpress", typeof(EmpressStormQueen) },
            { "YsvGlasswing", typeof(GlasswingCocoon) },
            { "YsvBride", typeof(BrideWidowed) },
            { "YsvWraith", typeof(WraithPresence) },
            { "YsvColossus", typeof(ColossusDownhill) },
            { "YsvWarden", typeof(WardenChallenge) },
            { "YsvGeode", typeof(GeodeSplit) },
            { "YsvOracle", typeof(OracleSunburst) },
            { "YsvGeodeHalf", typeof(GeodeHalfCore) }
        };

        /// <summary>
        /// startingMonsters lists exactly the three first-tier ids with evolveCost 0.
        /// </summary>
        public static readonly GodDef God = new GodDef
        {
            name = "Ysveld",
            text = "Blizzards lay sliding ice",
            flavour = "The Frost Widow's web\nis made of ice.",
            winText = "THE WIDOW'S VEIL IS LIFTED",
            portraitArt = "DeityYsveld",
            startingMonsters = new[] { "YsvRimeling", "YsvHoarmoth", "YsvShardling" }
        };

        public static readonly List<ItemDef> Items = new List<ItemDef>
        {
            new ItemDef
            {
                // Cloned from SpellTribalShield; its customize step swaps only the first special
                // effect.
                id = "SpellYsvRequiem",
                cloneFrom = "SpellTribalShield",
                cost = 45f,
                group = "GroupSpellsPurchasable",
                name = "Icicle Requiem",
                description = "A ring of icicles falls around you a moment later",
                bubbleArt = "IconYsvRequiemBubble",
                customize = (go, pu) =>
                {
                    var specials = SpecialFx(pu);
                    // Stops before any art is changed when the cloned list is empty or HeroRequiem
                    // was not built, leaving the clone's own effect in place.
                    if (specials.Count == 0 || YsveldFx.HeroRequiem == null) return;
                    ItemArt.Wear(YsveldFx.HeroIcicleMark, "FxItemIcicle", "Fall");
                    ItemArt.Wear(YsveldFx.HeroIcicleHit, "FxItemIcicle", "Shatter");
                    // Replaces the first special effect's object and sets both offsets to the
                    // range of 0, so the requiem is placed with no offset.
                    specials[0].m_object = YsveldFx.HeroRequiem;
                    specials[0].m_offsetX = new MinMaxRange(0f);
                    specials[0].m_offsetY = new MinMaxRange(0f);
                }
            },
            new ItemDef
            {
                id = "ArtifactYsvShawl",
                cloneFrom = "PowerupAcidBlood",
                cost = 40f,
                group = "GroupArtifactsPurchasable",
                name = "Widow's Shawl",
                description = "Frost silk bursts out when you are hit, slowing monsters",
                bubbleArt = "IconYsvShawlBubble",
                hudArt = "IconYsvShawlHud",
                customize = (go, pu) =>
                {
                    // Only a null list stops this step; the Wear call and the Visual lookup below
                    // still run when the list is empty.
                    var effects = R.Get<System.Collections.IList>(pu, "m_effects");
                    if (effects == null) return;
                    ItemArt.Wear(YsveldFx.HeroNova, "FxItemShawl", "Nova");
                    var trail = ItemArt.Visual("ModItemShawlPuff", "FxItemShawl", "Puff");
                    // Each index is changed only when it exists and holds a DamageEffectData.
                    // Entry 0 takes HeroNova and entry 1 takes the puff.
                    if (effects.Count > 0 && effects[0] is DamageEffectData dash)
                    {
                        dash.m_object = YsveldFx.HeroNova;
                        dash.m_attach = false;
                    }
                    if (effects.Count > 1 && effects[1] is DamageEffectData chill)
                    {
                        // Falls back to YsveldFx.Puff when ItemArt.Visual returns null. Both
                        // changed entries have m_attach set to false.
                        chill.m_object = trail ?? YsveldFx.Puff;
                        chill.m_attach = false;
                    }
                }
            }
        };

        /// <summary>
        /// Assigned once in Register and compared by reference in the portrait lambda; it is null
        /// until Register has run.
        /// </summary>
        private static Deity s_deity;
        /// <summary>
        /// Cached by Idol on its first successful call.
        /// </summary>
        private static exSpriteAnimClip s_idol;

        public static void Register()
        {
            // Must come first. TraitsFor and the item hooks read YsveldFx fields such as Plates,
            // PlateBreak and Puff that this call fills in.
            YsveldFx.Build();
            // Traits are keyed by PrefabName and registered before any build. Each roster entry
            // goes through TraitsFor, which adds plates or a quirk type as needed.
            foreach (var def in Monsters)
                MonsterTraits.Register(def.PrefabName, TraitsFor(def.id));
            // The Broodling's traits are set directly rather than through TraitsFor, so it gets
            // the lifetime and expire effect but no quirk.
            MonsterTraits.Register(Broodling.PrefabName, new MonsterTraits
            {
                lifetime = 8f, expireFx = YsveldFx.Puff
            });
            MonsterTraits.Register(GeodeHalf.PrefabName, TraitsFor(GeodeHalf.id));
            // The minions are built before the roster. When this build returns null, EggSac and
            // BroodShake are not assigned here and keep whatever value YsveldFx.Build gave them.
            var built = MonsterFactory.Build(Broodling);
            if (built != null)
            {
                YsveldFx.EggSac = FxKit.MinionSpawner("ModYsvEggSac",
                    built.gameObject, "FxYsvEggSac", "Hatch", 0.5f);
                Strike.ArtAt(YsveldFx.EggSac, "FxYsvEggSac", 14, 18);
                YsveldFx.BroodShake = FxKit.MinionSpawner("ModYsvBroodShake",
                    built.gameObject, "FxYsvBroodFur", "Drop", 0.5f);
                Strike.ArtAt(YsveldFx.BroodShake, "FxYsvBroodFur", 10, 17);
            }
            // Same pattern for the half: OtherHalf is assigned only when the build succeeds.
            var half = MonsterFactory.Build(GeodeHalf);
            if (half != null)
            {
                GeodeSplit.OtherHalf = FxKit.MinionSpawner("ModYsvGeodeHalfSpawn",
                    half.gameObject, "FxYsvGeodeCrack", "Play", 0.5f);
                Strike.ArtAt(GeodeSplit.OtherHalf, "FxYsvGeodeCrack", 26, 36);
            }
            // The build results are discarded. Every roster entry is built before LinkEvolutions
            // connects the evolveTo ids.
            foreach (var def in Monsters) MonsterFactory.Build(def);
            MonsterFactory.LinkEvolutions(Monsters);
            s_deity = DeityFactory.Register(God);
            MonsterEvents.AttackSpawned += OnAttackSpawned;
            // Chains onto the existing portrait provider. A Perk-tier request for this deity
            // returns the idol clip. Any other request goes to the previous provider, or returns
            // null when there was none.
            var prev = SlotGods.PortraitFor;
            SlotGods.PortraitFor = (tier, perk) =>
            {
                if (tier == SlotTier.Perk && perk != null && perk == s_deity)
                    return Idol();
                return prev == null ? null : prev(tier, perk);
            };
            Strike.KeepAllScales();
            // Items go to ItemRegistry only when ItemPack.Built has SpellWickwalk. Either way each
            // item is added to ItemPack.Items once, because the Contains check skips an item
            // already present.
            bool wickwalk = ItemPack.Built.ContainsKey("SpellWickwalk");
            foreach (var item in Items)
            {
                if (wickwalk)
                {
                    // A failure is logged for that item alone, and the loop carries on with the
                    // rest.
                    try { ItemRegistry.Register(item); }
                    catch (Exception e) { Plugin.Log.LogError("Item " + item.id + " failed: " + e); }
                }
                if (!ItemPack.Items.Contains(item)) ItemPack.Items.Add(item);
            }
        }

        private static MonsterTraits TraitsFor(string id)
        {
            // Only YsvRimeKnight gets plates, 2 of them. It has no Quirks entry, so its traits
            // carry the plates and no behaviour; YsvGeode instead gets plain traits with
            // GeodeSplit added.
            var traits = id == "YsvRimeKnight"
                ? new MonsterTraits { maxPlates = 2, plateFx = YsveldFx.Plates,
                    plateBreakFx = YsveldFx.PlateBreak }
                : new MonsterTraits();
            Type quirk;
            if (Quirks.TryGetValue(id, out quirk)) traits.behaviours.Add(quirk);
            return traits;
        }

        private static exSpriteAnimClip Idol()
        {
            // Caches the clip after the first lookup. If SlotArt.Clip returns null, the lookup is
            // tried again on the next call.
            if (s_idol == null) s_idol = SlotArt.Clip("DeityYsvIdol", "Idle", true);
            return s_idol;
        }

        private static void OnAttackSpawned(Player owner, UnityEngine.GameObject fx,
            UnityEngine.GameObject template)
        {
            // Forwards the spawned attack and its template to the owner's YsveldBehaviour. Owners
            // without that component are skipped, as are calls with a null owner or null fx.
            var behaviour = owner == null || fx == null
                ? null : owner.GetComponent<YsveldBehaviour>();
            if (behaviour != null) behaviour.OnAttackSpawned(fx, template);
        }
    }
}
