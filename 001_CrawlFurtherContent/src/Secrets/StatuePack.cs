/*
 * Defines five statue monsters as data plus kit methods, builds them once, and then verifies the
 * result. Register builds the shared statue effects and hands each MonsterDef to MonsterFactory.
 * It then fills SecretStatues.Ids only from what the factory actually produced, and adds the
 * statue secrets. Each def points at a kit method that replaces the base prefab's attack list and
 * special, and at Statue for the shared death and plinth setup. SelfCheck runs afterwards and
 * reports every mismatch it finds through its callback: missing builds, evolution links, costs,
 * effects, spawn groups, god starters, room odds and secret registration.
 */
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Content.Gods.Vhorrul;
using CrawlFurther.Monsters;
using CrawlFurther.UI;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Secrets
{
    // Secret statue monsters. They are NOT in any spawn group and have no parent, so no
    // existing monster ever evolves into one.
    public static class StatuePack
    {
        /// <summary>
        /// Register builds these in list order and SelfCheck walks the same list. SelfCheck expects
        /// exactly five registered ids and an evolveCost of 4.5 to within 0.01, so changing a count
        /// or a cost here also means changing those checks.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            // Rake, its faster second rake, a pounce, and a stone throw.
            new MonsterDef
            {
                // id is the key looked up in MonsterFactory.Built. kit and customize are passed as
                // delegates with the signatures of the kit methods and Statue below.
                id = "StmGrotesque",
                art = "StmGrotesque",
                basePrefab = "EnemyCapraDemon",
                health = 12.5f,
                speedMult = 1.05f,
                evolveCost = 4.5f,
                kit = GrotesqueKit,
                customize = Statue,
            },
            // A cut, a slam, a thrust, a whirl, and an idol rite.
            new MonsterDef
            {
                id = "StmSixfold",
                art = "StmSixfold",
                basePrefab = "EnemyTroll",
                health = 13f,
                speedMult = 0.92f,
                evolveCost = 4.5f,
                kit = SixfoldKit,
                customize = Statue,
            },
            // Slams, a check slam, and a three-leap tour.
            new MonsterDef
            {
                id = "StmGambit",
                art = "StmGambit",
                basePrefab = "EnemyMinotaur",
                health = 12.5f,
                speedMult = 1f,
                evolveCost = 4.5f,
                kit = GambitKit,
                customize = Statue,
            },
            // Smashes, a wider fault smash, and the raised column.
            new MonsterDef
            {
                id = "StmCaryatid",
                art = "StmCaryatid",
                basePrefab = "EnemyDarkGuardian",
                health = 13f,
                speedMult = 0.9f,
                evolveCost = 4.5f,
                kit = CaryatidKit,
                customize = Statue,
            },
            // Laments, a weep, and lights out.
            new MonsterDef
            {
                id = "StmLachrymosa",
                art = "StmLachrymosa",
                basePrefab = "EnemyPriestess",
                health = 13.5f,
                speedMult = 1f,
                evolveCost = 4.5f,
                kit = LachrymosaKit,
                customize = Statue,
            },
        };

        /// <summary>
        /// Set on the first Register call before any building starts, so later calls return at once
        /// even if that first call threw partway through.
        /// </summary>
        static bool s_done;


        // --- Monster design ----------------------------------------------------

        // Cast poses: played once, facing locked and input off just before the release frame.
        static ClipBuilder Cast(SpriteSheet sh, string anim, string clip, int release)
        {
            // Facing is freed at frame 0. Movement input stops and input turns off one frame
            // before release, and movement stops on the release frame. Mathf.Max keeps the early
            // events at frame 0 or later: release 5 puts them at 4, and release 0 puts them at 0.
            // Callers add their own release events and the closing AnimRun, then call Build.
            return new ClipBuilder(sh, anim, clip).Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(Mathf.Max(0, release - 1), "AnimInputMultiplyStop")
                .Ev(Mathf.Max(0, release - 1), "AnimInputOff")
                .Ev(release, "AnimMoveStop");
        }


        // --- Grotesque ---------------------------------------------------------

        // A rake, a faster second rake, a pounce that ends in a bleeding gash, and a stone
        // throw as the special.
        static void GrotesqueKit(Player p, SpriteSheet sh)
        {
            // The first existing attack is kept as rake and passed as the first argument of every
            // Kit.Attack below, so it must be read before a.Clear() empties the list.
            var a = Kit.Attacks(p); var rake = a[0]; var special = Kit.Special(p);
            // Strike.Mark is taken before any effect is added, and its result is handed to
            // Strike.Feet at the very end together with this kit's value of 10.
            var voice = Kit.Voice(p); int strike = Strike.Mark(p);
            // This hitbox is shared by both rakes and by the first hit of the pounce; trail is the
            // visual swipe fired on the same frame.
            int hit = Kit.AddEffect(p, StmFx.RakeHit, attach: true, destroyOnAnimEnd: true, offsetX: 14f, offsetY: 8f);
            int trail = Kit.AddEffect(p, StmFx.RakeFx, offsetX: 12f, offsetY: 9f);
            // r stays unbuilt here and is built when it is added to the list. The second rake uses
            // the same 3 and hit but no voice, 65 instead of 55, and speed 1.1.
            var r = Kit.Melee(sh, "Rake", "ModStmGrotesqueRake", voice, 3, hit, 55f)
                .Ev(3, "AnimAttack", trail);
            var r2 = Kit.Melee(sh, "Rake", "ModStmGrotesqueRake2", null, 3, hit, 65f)
                .Speed(1.1f).Ev(3, "AnimAttack", trail).Build();
            // gash is a second hitbox made by FxKit.Finisher over the same RakeHit art, with
            // StatusBleeding attached. It is used only by the pounce.
            int gash = Kit.AddEffect(p, FxKit.Finisher(StmFx.RakeHit, "ModStmRakeHitGash", 1f, 1.1f,
                FxFactory.GetStatus("StatusBleeding"), 1f), attach: true, destroyOnAnimEnd: true, offsetX: 14f, offsetY: 8f);
            // The pounce passes a second pair, 4 and gash with 30, after its first hit on frame 2,
            // and fires the trail on both frames 2 and 4.
            var slam = Kit.Melee(sh, "Rake", "ModStmGrotesquePounce", voice, 2, hit, 130f, 4, gash, 30f)
                .Speed(0.9f).Ev(2, "AnimAttack", trail).Ev(4, "AnimAttack", trail)
                .Build();
            // The throw chains StoneOn, StoneHold with 5 and StoneBurst with 1. All input and
            // movement stop at frame 0, the stone appears on frame 3 with the voice, and it bursts
            // on frame 15.
            var thrw = new ClipBuilder(sh, "StoneOn", "ModStmGrotesqueStone").Once()
                .Then("StoneHold", 5).Then("StoneBurst", 1)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(0, "AnimInputMultiplyStop").Ev(0, "AnimInputOff")
                .Ev(0, "AnimMoveStop")
                .Ev(3, "StmStoneOn").EvO(3, "AnimSound", voice)
                .Ev(15, "StmStoneBurst").Ev(-1, "AnimRun").Build();
            // The base prefab's attacks are dropped, so the list holds exactly the three below, in
            // this order.
            a.Clear();
            a.Add(Kit.Attack(rake, r.Build(), 0.4f, 10f, 34f));
            a.Add(Kit.Attack(rake, r2, 0.4f, 10f, 36f));
            a.Add(Kit.Attack(rake, slam, 1.8f, 10f, 54f));
            Kit.SetSpecial(p, Kit.Attack(special, thrw, 0f, 0f, 60f, 0f), 6.5f);
            // Every kit except Sixfold uses AttackAfterMove, with 0.6, or 0.65 for Caryatid.
            Kit.Order(p, Attacks.eAttackOrderType.AttackAfterMove, 0.6f);
            Strike.Feet(p, strike, 10f);
        }


        // --- Sixfold -----------------------------------------------------------

        // A cut, a slam, a thrust and a whirl, each rerolling the idol, and an idol rite as
        // the special.
        static void SixfoldKit(Player p, SpriteSheet sh)
        {
            // strike0 is captured before the clear for the same reason as in GrotesqueKit: it is
            // the template for every new attack.
            var a = Kit.Attacks(p); var strike0 = a[0]; var special = Kit.Special(p);
            var voice = Kit.Voice(p); int strike = Strike.Mark(p);
            // Each of the four strikes has its own hitbox and visual pair. The whirl's pair has
            // htX 0, matching its 0 value in Melee and in Kit.Attack.
            int cutHit = Kit.AddEffect(p, StmFx.CutHit, attach: true, destroyOnAnimEnd: true, offsetX: 12f, offsetY: 11f);
            int cutFx = Kit.AddEffect(p, StmFx.CutFx, offsetX: 10f, offsetY: 14f);
            int slamHit = Kit.AddEffect(p, StmFx.SlamHit, attach: true, destroyOnAnimEnd: true, offsetX: 16f, offsetY: 4f);
            int slamFx = Kit.AddEffect(p, StmFx.SlamFx, false, false, 17f);
            int thrHit = Kit.AddEffect(p, StmFx.ThrustHit, attach: true, destroyOnAnimEnd: true, offsetX: 22f, offsetY: 13f);
            int thrFx = Kit.AddEffect(p, StmFx.ThrustFx, offsetX: 6f, offsetY: 17f);
            int whlHit = Kit.AddEffect(p, StmFx.WhirlHit, attach: true, destroyOnAnimEnd: true, offsetX: 0f, offsetY: 9f);
            int whlFx = Kit.AddEffect(p, StmFx.WhirlFx, offsetX: 0f, offsetY: 7f);
            // Every strike fires StmIdolReroll at frame 0, so the idol changes at the start of
            // whichever strike runs.
            var cut = Kit.Melee(sh, "Cut", "ModStmSixfoldCut", voice, 3, cutHit, 40f)
                .Ev(3, "AnimAttack", cutFx).Ev(0, "StmIdolReroll");
            var slam = Kit.Melee(sh, "Slam", "ModStmSixfoldSlam", voice, 3, slamHit, 30f)
                .Ev(3, "AnimAttack", slamFx).Ev(0, "StmIdolReroll");
            var thrust = Kit.Melee(sh, "Thrust", "ModStmSixfoldThrust", voice, 3, thrHit, 60f)
                .Ev(3, "AnimAttack", thrFx).Ev(0, "StmIdolReroll");
            var whirl = Kit.Melee(sh, "Whirl", "ModStmSixfoldWhirl", voice, 2, whlHit, 0f)
                .Ev(2, "AnimAttack", whlFx).Ev(0, "StmIdolReroll");
            // The rite is a Cast with release 5. StmIdolRite fires at frame 0, while StmIdolFire
            // and the voice land on frame 5, together with AnimMoveStop.
            var rite = Cast(sh, "Cast", "ModStmSixfoldRite", 5)
                .Ev(0, "StmIdolRite").Ev(5, "StmIdolFire").EvO(5, "AnimSound", voice)
                .Ev(-1, "AnimRun").Build();
            a.Clear();
            a.Add(Kit.Attack(strike0, cut.Build(), 1.4f, 8f, 30f));
            a.Add(Kit.Attack(strike0, slam.Build(), 1.4f, 8f, 28f));
            a.Add(Kit.Attack(strike0, thrust.Build(), 1.4f, 14f, 44f));
            a.Add(Kit.Attack(strike0, whirl.Build(), 1.4f, 0f, 26f));
            Kit.SetSpecial(p, Kit.Attack(special, rite, 0f, 30f, 130f, 20f), 7f);
            // Unlike the other kits, StrikeInOrder takes no second value here. The list order,
            // cut, slam, thrust, whirl, is the order set just above.
            Kit.Order(p, Attacks.eAttackOrderType.StrikeInOrder);
            Strike.Feet(p, strike, 13f);
        }


        // --- Gambit ------------------------------------------------------------

        // A slam, a faster second slam, a check slam with a wider follow-up, and a tour of
        // three leaps as the special.
        static void GambitKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var strike0 = a[0]; var special = Kit.Special(p);
            var voice = Kit.Voice(p); int strike = Strike.Mark(p);
            int hit = Kit.AddEffect(p, StmFx.StampHit, attach: true, destroyOnAnimEnd: true, offsetX: 14f, offsetY: 8f);
            int fx = Kit.AddEffect(p, StmFx.StampFx, false, false, 14f);
            // drive, back and score all fire AnimAttack with fx and StmGambitSlam on frame 3. Only
            // the check slam adds the wider fx2 on frame 4, with 0.1.
            var drive = Kit.Melee(sh, "Slam", "ModStmGambitSlam", voice, 3, hit, 45f)
                .Ev(3, "AnimAttack", fx).Ev(3, "StmGambitSlam");
            // fx2 is a second StampFx effect with 40 in place of 14, used only by the check slam.
            int fx2 = Kit.AddEffect(p, StmFx.StampFx, false, false, 40f);
            var back = Kit.Melee(sh, "Slam", "ModStmGambitSlam2", null, 3, hit, 55f).Speed(1.1f)
                .Ev(3, "AnimAttack", fx).Ev(3, "StmGambitSlam").Build();
            var score = Kit.Melee(sh, "Slam", "ModStmGambitCheck", voice, 3, hit, 90f).Speed(0.85f)
                .Ev(3, "AnimAttack", fx).Ev(3, "StmGambitSlam")
                .Ev(4, "AnimAttack", fx2, 0.1f).Build();
            // The tour clip has nine sections, crouch, air and land three times over. Input and
            // movement all stop at frame 0.
            var tour = new ClipBuilder(sh, "TourCrouch", "ModStmGambitTour").Once()
                .Then("TourAir", 1).Then("TourLand", 1).Then("TourCrouch", 1)
                .Then("TourAir", 1).Then("TourLand", 1).Then("TourCrouch", 1)
                .Then("TourAir", 1).Then("TourLand", 1)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(0, "AnimInputMultiplyStop").Ev(0, "AnimInputOff")
                .Ev(0, "AnimMoveStop");
            // Each leg's events sit nine frames after the previous leg's. Leg 0 marks at 0, jumps
            // at 3 and lands at 6; leg 1 uses 9, 12 and 15; leg 2 uses 18, 21 and 24. Between each
            // jump and its landing the monster is invincible with collision off, and both are
            // restored on the landing frame.
            for (int leg = 0; (leg < 3); leg++)
            {
                int b = leg * 9;
                tour.Ev(b, "StmTourMark").Ev(b + 3, "AnimStartInvincibility")
                    .Ev(b + 3, "AnimCollideOff").Ev(b + 3, "StmTourJump")
                    .Ev(b + 6, "StmTourLand").Ev(b + 6, "AnimCollideOn")
                    .Ev(b + 6, "AnimStopInvincibility");
                // Only the first jump plays the voice, so the sound is not repeated on every leg.
                if (leg == 0) tour.EvO(b + 3, "AnimSound", voice);
            }
            // StmTourEnd and AnimRun are added after the loop, so every leg's events are already
            // in place before the tour is built.
            var swing = tour.Ev(-1, "StmTourEnd").Ev(-1, "AnimRun").Build();
            a.Clear();
            a.Add(Kit.Attack(strike0, drive.Build(), 0.4f, 8f, 32f));
            a.Add(Kit.Attack(strike0, back, 0.4f, 8f, 34f));
            a.Add(Kit.Attack(strike0, score, 1.9f, 8f, 56f));
            Kit.SetSpecial(p, Kit.Attack(special, swing, 0f, 30f, 140f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.AttackAfterMove, 0.6f);
            Strike.Feet(p, strike, 9f);
        }


        // --- Caryatid ----------------------------------------------------------

        // A smash, a faster second smash, a wider fault smash with a follow-up, and the raised
        // column as the special.
        static void CaryatidKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var strike0 = a[0]; var special = Kit.Special(p);
            var voice = Kit.Voice(p); int strike = Strike.Mark(p);
            int hit = Kit.AddEffect(p, StmFx.SmashHit, attach: true, destroyOnAnimEnd: true, offsetX: 15f, offsetY: 5f);
            int fx = Kit.AddEffect(p, StmFx.CapitalFx, false, false, 15f);
            // The smash hit and its fx come on frame 4, one frame later than the first hits of
            // Grotesque and Gambit.
            var smash = Kit.Melee(sh, "Smash", "ModStmCaryatidSmash", voice, 4, hit, 40f)
                .Ev(4, "AnimAttack", fx);
            // fx2 is CapitalFx again with 42 in place of 15, used only by the fault smash on frame
            // 5 with 0.1.
            int fx2 = Kit.AddEffect(p, StmFx.CapitalFx, false, false, 42f);
            var back = Kit.Melee(sh, "Smash", "ModStmCaryatidSmash2", null, 4, hit, 45f).Speed(1.1f)
                .Ev(4, "AnimAttack", fx).Build();
            var wide = Kit.Melee(sh, "Smash", "ModStmCaryatidFault", voice, 4, hit, 50f).Speed(0.85f)
                .Ev(4, "AnimAttack", fx).Ev(5, "AnimAttack", fx2, 0.1f).Build();
            // Raise is a Cast with release 4, so input stops at frame 3 and the column rises with
            // the voice on frame 4.
            var raise = Cast(sh, "Raise", "ModStmCaryatidRaise", 4)
                .Ev(4, "StmRaiseColumn").EvO(4, "AnimSound", voice)
                .Ev(-1, "AnimRun").Build();
            a.Clear();
            a.Add(Kit.Attack(strike0, smash.Build(), 0.45f, 10f, 34f));
            a.Add(Kit.Attack(strike0, back, 0.45f, 10f, 36f));
            a.Add(Kit.Attack(strike0, wide, 2.2f, 10f, 58f));
            Kit.SetSpecial(p, Kit.Attack(special, raise, 0f, 20f, 140f, 30f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.AttackAfterMove, 0.65f);
            // This kit passes 14 to Strike.Feet, against 10 for Grotesque, 13 for Sixfold and 9
            // for Gambit.
            Strike.Feet(p, strike, 14f);
        }


        // --- Lachrymosa --------------------------------------------------------

        // A lament, a faster second lament, a weep that finishes with a goo status, and lights
        // out as the special, with the lights-out cue when it is available.
        static void LachrymosaKit(Player p, SpriteSheet sh)
        {
            var a = Kit.Attacks(p); var strike0 = a[0]; var special = Kit.Special(p);
            var voice = Kit.Voice(p); int strike = Strike.Mark(p);
            int hit = Kit.AddEffect(p, StmFx.LamentHit, attach: true, destroyOnAnimEnd: true, offsetX: 13f, offsetY: 13f);
            int fx = Kit.AddEffect(p, StmFx.LamentFx, offsetX: 12f, offsetY: 14f);
            var lament = Kit.Melee(sh, "Lament", "ModStmLachrymosaLament", voice, 4, hit, 50f)
                .Ev(4, "AnimAttack", fx);
            var griever = Kit.Melee(sh, "Lament", "ModStmLachrymosaLament2", null, 4, hit, 60f)
                .Speed(1.1f).Ev(4, "AnimAttack", fx).Build();
            // grief is a finisher over the LamentHit art carrying StatusLavaSteveGoo, used only by
            // the weep's second hit.
            int grief = Kit.AddEffect(p, FxKit.Finisher(StmFx.LamentHit, "ModStmLamentHitGrief", 1f,
                1.1f, FxFactory.GetStatus("StatusLavaSteveGoo"), 1f), attach: true, destroyOnAnimEnd: true, offsetX: 13f,
                offsetY: 13f);
            // The weep hits on frame 3 with hit and 120, then on frame 5 with grief and 30, and
            // plays fx on both frames at speed 0.9.
            var weep = Kit.Melee(sh, "Lament", "ModStmLachrymosaWeep", voice,
                3, hit, 120f, 5, grief, 30f).Speed(0.9f)
                .Ev(3, "AnimAttack", fx).Ev(5, "AnimAttack", fx).Build();
            // LightsOut.Cue may be null, so its sound is added only when present. The voice is
            // also added only when non-null, on frame 1 rather than on the release frame.
            var go = LightsOut.Cue;
            var dim = Cast(sh, "Snuff", "ModStmLachrymosaLightsOut", 4).Ev(4, "StmLightsOut");
            if (go != null) dim.EvO(4, "AnimSound", go);
            if (voice != null) dim.EvO(1, "AnimSound", voice);
            // The clip is built only after both optional sounds are attached.
            var cast = dim.Ev(-1, "AnimRun").Build();
            a.Clear();
            a.Add(Kit.Attack(strike0, lament.Build(), 0.4f, 10f, 36f));
            a.Add(Kit.Attack(strike0, griever, 0.4f, 10f, 38f));
            a.Add(Kit.Attack(strike0, weep, 1.9f, 10f, 56f));
            Kit.SetSpecial(p, Kit.Attack(special, cast, 0f, 30f, 180f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.AttackAfterMove, 0.6f);
            Strike.Feet(p, strike, 14f);
        }


        // --- Behaviour ---------------------------------------------------------

        // Shared setup: the stone death effect at the feet, the pack's hit splat, and the
        // secret's own plinth clip.
        static void Statue(GameObject go, Player p)
        {
            // Takes the built GameObject and Player. The death spawn and hit splat are the same
            // for all five statues.
            Kit.AddDeathSpawn(p, StmFx.DeathFx, 0f);
            Strike.DeathAtFeet(p);
            GodArt.UseHitSplat(p, StmFx.HitSplat);

            // The statue's plinth uses the secret's own clip.
            var plinth = StatueFound.PlinthClip(go.name);
            // The lookup uses go.name, and when it yields no clip nothing is set. SelfCheck
            // repeats the lookup by PrefabName and reports a null clip.
            if (plinth != null) R.Set(p, "m_animationStatue", plinth);
        }


        // --- Registration ------------------------------------------------------

        public static void Register()
        {
            if (s_done) return;
            s_done = true;
            // The effects are built before any monster, since the kit methods read StmFx fields.
            StmFx.Build();
            // The next loop counts only the defs whose id appears in MonsterFactory.Built.
            foreach (MonsterDef m in Monsters) MonsterFactory.Build(m);

            // The statue group, from what the factory actually built.
            SecretStatues.Ids.Clear();
            foreach (MonsterDef m in Monsters)
                if (MonsterFactory.Built.ContainsKey(m.id)) SecretStatues.Ids.Add(m.PrefabName);
            // A shortfall is logged rather than thrown, so registration continues with the statues
            // that did build. With two failures the log reads 3 of 5.
            if (SecretStatues.Ids.Count != Monsters.Count)
                Plugin.Log.LogError("Secret statues: only " + SecretStatues.Ids.Count + " of "
                    + Monsters.Count + " built");

            // The secrets are added after the ids are filled in. Strike.KeepAllScales runs last,
            // after every monster has been built.
            foreach (SecretDef d in StatueSecrets.Entries()) CrawlFurther.UI.Secrets.Add(d);
            Strike.KeepAllScales();
        }

        // Reports every way the secret statues are not wired up as intended.
        public static void SelfCheck(System.Action<string> bad)
        {
            // The expected count of 5 is fixed here, independent of Monsters.Count.
            if (SecretStatues.Ids.Count != 5) bad("secret statues: " + SecretStatues.Ids.Count
                + " of 5 registered");

            // No secret statue evolves further, and no evolution offers one.
            var offered = new HashSet<string>();
            // offered collects the name of every monster that any built monster can evolve into,
            // skipping null entries. A statue found in it below is the target of some evolution.
            foreach (var kv in MonsterFactory.Built)
            {
                var tos = kv.Value != null ? kv.Value.GetEvolveTo() : null;
                if (tos != null) foreach (Player to in tos)
                    if (to != null) offered.Add(to.gameObject.name);
            }

            foreach (MonsterDef m in Monsters)
            {
                Player p;
                // A missing or null build is reported, and the remaining checks for that statue
                // are skipped because they all need p.
                if (!MonsterFactory.Built.TryGetValue(m.id, out p) || p == null)
                {
                    bad("secret statue " + m.id + " failed to build");
                    continue;
                }
                var tos = p.GetEvolveTo();
                if (tos != null && tos.Length > 0) bad(m.PrefabName + " evolves further ("
                    + tos.Length + ")");
                if (offered.Contains(m.PrefabName)) bad(m.PrefabName
                    + " is offered by an evolution (secret statues have no parent)");
                // The cost is compared with 4.5 to within 0.01 to allow for float error, so 4.45
                // or 4.6 would be reported.
                if (Mathf.Abs(R.Get<float>(p, "m_evolveCost") - 4.5f) > 0.01f)
                    bad(m.PrefabName + " is not a tier-3 cost");
                if (StatueFound.PlinthClip(m.PrefabName) == null)
                    bad(m.PrefabName + ": no secret plinth (art/out_statuemon StmStatues)");
                MonsterTip tip;
                if (!Tips.MonsterTipsData.TryGet(m.PrefabName, out tip)) bad(m.PrefabName + " has no monster tip");
                if (!SecretStatues.Is(m.PrefabName)) bad(m.PrefabName + " is not recognised by SecretStatues.Is");
                // Each statue must also be excluded from the gods' statue group, the reverse of
                // the SecretStatues.Is check above.
                if (!CrawlFurther.Gods.Statues.Excluded(m.PrefabName))
                    bad(m.PrefabName + " is not excluded from the statue group");
            }

            // Lists every StmFx field that must exist after StmFx.Build, keyed through nameof so a
            // report names the field.
            var fx = new Dictionary<string, object>
            {
                { nameof(StmFx.HitSplat), StmFx.HitSplat },
                { nameof(StmFx.DeathFx), StmFx.DeathFx },
                { nameof(StmFx.Awaken), StmFx.Awaken },
                { nameof(StmFx.Arrival), StmFx.Arrival },
                { nameof(StmFx.RakeHit), StmFx.RakeHit },
                { nameof(StmFx.RakeFx), StmFx.RakeFx },
                { nameof(StmFx.Dust), StmFx.Dust },
                { nameof(StmFx.Shard), StmFx.Shard },
                { nameof(StmFx.Shell), StmFx.Shell },
                { nameof(StmFx.Chip), StmFx.Chip },
                { nameof(StmFx.Keystone), StmFx.Keystone },
                { nameof(StmFx.CutHit), StmFx.CutHit },
                { nameof(StmFx.CutFx), StmFx.CutFx },
                { nameof(StmFx.SlamHit), StmFx.SlamHit },
                { nameof(StmFx.SlamFx), StmFx.SlamFx },
                { nameof(StmFx.ThrustHit), StmFx.ThrustHit },
                { nameof(StmFx.ThrustFx), StmFx.ThrustFx },
                { nameof(StmFx.WhirlHit), StmFx.WhirlHit },
                { nameof(StmFx.WhirlFx), StmFx.WhirlFx },
                { nameof(StmFx.Orb), StmFx.Orb },
                { nameof(StmFx.OrbSmall), StmFx.OrbSmall },
                { nameof(StmFx.Pillar), StmFx.Pillar },
                { nameof(StmFx.StampHit), StmFx.StampHit },
                { nameof(StmFx.StampFx), StmFx.StampFx },
                { nameof(StmFx.KnightMark), StmFx.KnightMark },
                { nameof(StmFx.Landing), StmFx.Landing },
                { nameof(StmFx.LeapDust), StmFx.LeapDust },
                { nameof(StmFx.Checkmate), StmFx.Checkmate },
                { nameof(StmFx.Check), StmFx.Check },
                { nameof(StmFx.SmashHit), StmFx.SmashHit },
                { nameof(StmFx.CapitalFx), StmFx.CapitalFx },
                { nameof(StmFx.ColumnBurst), StmFx.ColumnBurst },
                { nameof(StmFx.Column), StmFx.Column },
                { nameof(StmFx.Shelter), StmFx.Shelter },
                { nameof(StmFx.LamentHit), StmFx.LamentHit },
                { nameof(StmFx.LamentFx), StmFx.LamentFx },
                { nameof(StmFx.Snuff), StmFx.Snuff },
                { nameof(StmFx.Seen), StmFx.Seen },
                { nameof(StmFx.Unseen), StmFx.Unseen },
            };
            foreach (var kv in fx)
                if (kv.Value == null || (kv.Value is Object && (Object)kv.Value == null)) bad("secret statue FX " + kv.Key + " missing");
            // Crack and Sigil are arrays, so both a null array and any null element are reported.
            if (StmFx.Crack == null || System.Array.Exists(StmFx.Crack, d => d == null))
                bad("Grotesque crack indicators missing");
            if (StmFx.Sigil == null || System.Array.Exists(StmFx.Sigil, d => d == null))
                bad("Sixfold sigil indicators missing");

            // Not in any spawn group asset.
            foreach (SpawnGroup sg in Resources.FindObjectsOfTypeAll<SpawnGroup>())
            {
                // Objects in a valid scene are skipped, so only spawn group assets are scanned and
                // live instances are not. A group with no item list is skipped too.
                if (sg == null || sg.gameObject.scene.IsValid()) continue;
                var items = R.Get<List<SpawnItem>>(sg, "m_items");
                if (items == null) continue;
                foreach (SpawnItem it in items)
                    if (it != null && it.m_object != null && SecretStatues.Is(it.m_object.name))
                        bad(it.m_object.name + " is in spawn group " + sg.gameObject.name
                            + " (secret statues only)");
            }

            // Not a god's starter.
            var deities = SystemDeity.GetDeities();
            // Both the deity list and each deity's starter list may be null; nulls are skipped
            // rather than reported.
            if (deities != null) foreach (Deity d in deities)
            {
                var starters = d != null ? d.GetStartingMonsters() : null;
                if (starters != null) foreach (GameObject go in starters)
                    if (go != null && SecretStatues.Is(go.name))
                        bad(go.name + " is a starter of " + d.GetName());
            }

            if (StatuePlacement.Prop == null) bad("secret statues: the vanilla MonsterStatue prop was not found");

            // Odds: 1/12 normal, 1/200 legendary.
            if (SecretStatues.Ids.Count == 5 && StatuePlacement.Force == "Off")
            {
                // Runs only when all five statues are registered and StatuePlacement.Force is
                // "Off". With 120000 rolls, 1200 rolls make one percent, so normals should land
                // near 10000 and the legendary near 600.
                int normals = 0, legends = 0; const int trials = 120000;
                for (int i = 0; i < trials; i++)
                {
                    string r = StatuePlacement.RollRoom();
                    // Only ModStmLachrymosa counts as legendary. Any other non-null roll counts as
                    // normal, and null means no statue.
                    if (r == "ModStmLachrymosa") legends++;
                    else if (r != null) normals++;
                }
                // Rates are per 100 rooms. 100/12 is about 8.33 with a 0.4 margin, so 9520 to
                // 10480 normals pass; 10000 normals give exactly 8.33.
                if (Mathf.Abs(normals * 100f / trials - 100f / 12f) > 0.4f)
                    bad("secret statue odds: normal " + (normals * 100f / trials) + " in 100 rooms, want 8.3");
                // The legendary target is 0.5 per 100 rooms with a 0.12 margin, so 456 to 744 of
                // the 120000 rolls pass.
                if (Mathf.Abs(legends * 100f / trials - 0.5f) > 0.12f)
                    bad("secret statue odds: legendary " + (legends * 100f / trials)
                        + " in 100 rooms, want 0.5");
            }

            // The secret system agrees with StatueSecrets.
            foreach (SecretDef def in StatueSecrets.Entries())
            {
                SecretDef found = null;
                // Secrets.All is scanned in full for a matching id, and a duplicate id still
                // counts as found.
                foreach (SecretDef s in CrawlFurther.UI.Secrets.All) if (s.id == def.id) found = s;
                if (found == null) bad("secret " + def.id + " is not registered");
            }
        }
    }
}
