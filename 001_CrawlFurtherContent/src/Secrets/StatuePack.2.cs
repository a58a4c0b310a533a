/*
 * Defines five statue monsters, builds each one's attack kit, registers them once, and checks the
 * result. Each MonsterDef names a kit method, which replaces the prototype's attack list with one
 * or four melees and sets a special clip. Each also names the shared Statue customizer, which adds
 * death effects, a hit splat and a plinth animation. Register calls StmFx.Build before any
 * MonsterFactory.Build, because the kits read StmFx fields. It then fills SecretStatues.Ids with
 * the monsters that built and adds the secret entries. SelfCheck reads that state after Register
 * and passes every broken rule to its callback as text; it throws nothing itself.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Content.Gods.Vhorrul;
using CrawlFurther.Monsters;
using CrawlFurther.UI;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Secrets
{
    /// <summary>
    /// Five secret statue monsters, gained only at a rare, randomly placed plinth. They cost 4.5
    /// points, have no parent evolution, and are never offered as evolutions, starters or
    /// spawn group members.
    /// </summary>
    public static class StatuePack
    {
        /// <summary>
        /// All five share evolveCost 4.5, which SelfCheck compares within 0.01 against m_evolveCost
        /// on each built prototype. Register compares against Monsters.Count, but SelfCheck expects
        /// exactly 5, so adding or removing an entry also means changing that literal.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            new MonsterDef
            {
                // MonsterFactory.Built is keyed by def.id, while SecretStatues.Ids, plinth
                // lookups, tips and every SelfCheck message use def.PrefabName.
                id = "StmGrotesque", art = "StmGrotesque", basePrefab = "EnemyCapraDemon",
                health = 11f, speedMult = 1.05f, evolveCost = 4.5f,
                kit = GrotesqueKit, customize = Statue,
            },
            new MonsterDef
            {
                id = "StmSixfold", art = "StmSixfold", basePrefab = "EnemyTroll",
                health = 11.5f, speedMult = 0.92f, evolveCost = 4.5f,
                kit = SixfoldKit, customize = Statue,
            },
            new MonsterDef
            {
                id = "StmGambit", art = "StmGambit", basePrefab = "EnemyMinotaur",
                health = 11f, speedMult = 1f, evolveCost = 4.5f,
                kit = GambitKit, customize = Statue,
            },
            new MonsterDef
            {
                id = "StmCaryatid", art = "StmCaryatid", basePrefab = "EnemyDarkGuardian",
                health = 11.5f, speedMult = 0.9f, evolveCost = 4.5f,
                kit = CaryatidKit, customize = Statue,
            },
            new MonsterDef
            {
                id = "StmLachrymosa", art = "StmLachrymosa", basePrefab = "EnemyPriestess",
                health = 12.5f, speedMult = 1f, evolveCost = 4.5f,
                kit = LachrymosaKit, customize = Statue,
            },
        };

        /// <summary>
        /// Returns an unbuilt play-once builder, so callers can append their own events and must
        /// call Build. At frame 0 it queues AnimInputMultiplyFreeFace with two zero floats. One
        /// frame before release it queues AnimInputMultiplyStop and AnimInputOff, and at release it
        /// queues AnimMoveStop. For release 5 that gives frames 0, 4, 4 and 5.
        /// </summary>
        static ClipBuilder Cast(SpriteSheet sh, string anim, string clip, int release)
        {
            // Mathf.Max keeps the early events at frame 0 or later; a release of 0 puts both at
            // frame 0 instead of -1.
            return new ClipBuilder(sh, anim, clip).Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(Mathf.Max(0, release - 1), "AnimInputMultiplyStop")
                .Ev(Mathf.Max(0, release - 1), "AnimInputOff")
                .Ev(release, "AnimMoveStop");
        }

        /* ---- The statues ---- */

        /// Rake melee and a stone special.
        static void GrotesqueKit(Player p, SpriteSheet sh)
        {
            // attacks[0] is read before attacks.Clear further down and kept as the template for
            // Kit.Attack. This needs at least one existing attack, since indexing an empty List
            // throws.
            var attacks = Kit.Attacks(p); var a1 = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            // The mark from Strike.Mark is taken before the attacks are rebuilt and handed to
            // Strike.Feet at the end, with a per-statue value (10 here, 9 to 14 in the others).
            var step = Strike.Mark(p);
            // Hit entries pass true for both flags; the visual-only entries pass false for the
            // second flag, and sometimes for the first too.
            var rake = Kit.AddEffect(p, StmFx.RakeHit, true, true, 14f, 8f, 0f);
            var fx = Kit.AddEffect(p, StmFx.RakeFx, true, false, 12f, 9f, 0f);
            // The array's first entry, frame 3, matches the AnimAttack event below, so the visual
            // starts on the same frame as the hit data that carries rake.
            var a2 = Kit.Melee(sh, "Rake", "ModStmGrotesqueRake", voice, new float[] { 3, rake, 55 })
                .Ev(3, "AnimAttack", fx);
            // Chains StoneOn, StoneHold for 5 and StoneBurst for 1. All input and movement stops
            // at frame 0, StmStoneOn and the voice fire at frame 3, and StmStoneBurst fires at
            // frame 15.
            var toss = new ClipBuilder(sh, "StoneOn", "ModStmGrotesqueStone").Once()
                .Then("StoneHold", 5).Then("StoneBurst", 1)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(0, "AnimInputMultiplyStop").Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(3, "StmStoneOn").EvO(3, "AnimSound", voice).Ev(15, "StmStoneBurst")
                .Ev(-1, "AnimRun").Build();
            // Clearing after a1 is captured drops the prototype's own attacks, leaving a1 only as
            // a template.
            attacks.Clear();
            attacks.Add(Kit.Attack(a1, a2.Build(), 1.3f, 10f, 32f));
            // This special gets the toss clip with zero for the first two numbers and 60 for the
            // third; 6.5 is passed separately to SetSpecial.
            Kit.SetSpecial(p, Kit.Attack(special, toss, 0f, 0f, 60f), 6.5f);
            // All five statues use SpecialRandom ordering.
            Kit.Order(p, Attacks.eAttackOrderType.SpecialRandom);
            Strike.Feet(p, step, 10f);
        }

        /// Four melees that each reroll the idol, and a rite special.
        static void SixfoldKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p); var a1 = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var step = Strike.Mark(p);
            var cut = Kit.AddEffect(p, StmFx.CutHit, true, true, 12f, 11f, 0f);
            var cutFx = Kit.AddEffect(p, StmFx.CutFx, true, false, 10f, 14f, 0f);
            var slam = Kit.AddEffect(p, StmFx.SlamHit, true, true, 16f, 4f, 0f);
            var slamFx = Kit.AddEffect(p, StmFx.SlamFx, false, false, 17f, 1f, 0f);
            var thrust = Kit.AddEffect(p, StmFx.ThrustHit, true, true, 22f, 13f, 0f);
            var thrustFx = Kit.AddEffect(p, StmFx.ThrustFx, true, false, 6f, 17f, 0f);
            var whirl = Kit.AddEffect(p, StmFx.WhirlHit, true, true, 0f, 9f, 0f);
            var whirlFx = Kit.AddEffect(p, StmFx.WhirlFx, true, false, 0f, 7f, 0f);
            // Every Sixfold melee also fires StmIdolReroll at frame 0, so the reroll happens when
            // the swing starts, whether or not it hits.
            var a2 = Kit.Melee(sh, "Cut", "ModStmSixfoldCut", voice, new float[] { 3, cut, 40 })
                .Ev(3, "AnimAttack", cutFx).Ev(0, "StmIdolReroll");
            var a3 = Kit.Melee(sh, "Slam", "ModStmSixfoldSlam", voice, new float[] { 3, slam, 30 })
                .Ev(3, "AnimAttack", slamFx).Ev(0, "StmIdolReroll");
            var a4 = Kit.Melee(sh, "Thrust", "ModStmSixfoldThrust", voice, new float[] { 3, thrust, 60 })
                .Ev(3, "AnimAttack", thrustFx).Ev(0, "StmIdolReroll");
            // Whirl hits on frame 2, not 3, and its array's third value is 0, matching the zeros
            // given to its effects and to its Kit.Attack.
            var a5 = Kit.Melee(sh, "Whirl", "ModStmSixfoldWhirl", voice, new float[] { 2, whirl, 0 })
                .Ev(2, "AnimAttack", whirlFx).Ev(0, "StmIdolReroll");
            // Release 5 puts input off at frame 4 and StmIdolFire plus the voice at frame 5.
            // StmIdolRite fires at frame 0, before the input events that Cast queued.
            var cast = Cast(sh, "Cast", "ModStmSixfoldRite", 5)
                .Ev(0, "StmIdolRite").Ev(5, "StmIdolFire").EvO(5, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(a1, a2.Build(), 1.4f, 8f, 30f));
            attacks.Add(Kit.Attack(a1, a3.Build(), 1.4f, 8f, 28f));
            attacks.Add(Kit.Attack(a1, a4.Build(), 1.4f, 14f, 44f));
            attacks.Add(Kit.Attack(a1, a5.Build(), 1.4f, 0f, 26f));
            // The Sixfold special passes a fifth number, 20, to Kit.Attack, as the Caryatid does
            // with 30; the other specials pass four.
            Kit.SetSpecial(p, Kit.Attack(special, cast, 0f, 30f, 130f, 20f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.SpecialRandom);
            Strike.Feet(p, step, 13f);
        }

        /// Slam melee and a three-jump tour special.
        static void GambitKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p); var a1 = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var step = Strike.Mark(p);
            var stamp = Kit.AddEffect(p, StmFx.StampHit, true, true, 14f, 8f, 0f);
            var stampFx = Kit.AddEffect(p, StmFx.StampFx, false, false, 14f, 1f, 0f);
            var a2 = Kit.Melee(sh, "Slam", "ModStmGambitSlam", voice, new float[] { 3, stamp, 45 })
                .Ev(3, "AnimAttack", stampFx).Ev(3, "StmGambitSlam");
            /// Three jumps, each marked first, invincible and without collision in the air.
            var tour = new ClipBuilder(sh, "TourCrouch", "ModStmGambitTour").Once()
                .Then("TourAir", 1).Then("TourLand", 1)
                .Then("TourCrouch", 1).Then("TourAir", 1).Then("TourLand", 1)
                .Then("TourCrouch", 1).Then("TourAir", 1).Then("TourLand", 1)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(0, "AnimInputMultiplyStop").Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
            // Each jump spans 9 frames: crouch, air and land. Jump i starts at i*9, so marks fall
            // on frames 0, 9 and 18, take-offs on 3, 12 and 21, and landings on 6, 15 and 24.
            for (int i = 0; i < 3; i++)
            {
                int at = i * 9;
                // Invincibility and collision are turned off at each take-off and restored at the
                // same jump's landing. Between a landing and the next take-off the statue is
                // hittable and collides again.
                tour.Ev(at, "StmTourMark").Ev(at + 3, "AnimStartInvincibility").Ev(at + 3, "AnimCollideOff")
                    .Ev(at + 3, "StmTourJump").Ev(at + 6, "StmTourLand").Ev(at + 6, "AnimCollideOn")
                    .Ev(at + 6, "AnimStopInvincibility");
                // The voice plays only on the first take-off, at frame 3.
                if (i == 0) tour.EvO(at + 3, "AnimSound", voice);
            }
            // StmTourEnd is queued with the same -1 frame as AnimRun and ahead of it, as the other
            // clips do with their closing events.
            var sweep = tour.Ev(-1, "StmTourEnd").Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(a1, a2.Build(), 1.3f, 8f, 30f));
            Kit.SetSpecial(p, Kit.Attack(special, sweep, 0f, 30f, 140f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.SpecialRandom);
            Strike.Feet(p, step, 9f);
        }

        /// Smash melee and a raised column special.
        static void CaryatidKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p); var a1 = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var step = Strike.Mark(p);
            var smash = Kit.AddEffect(p, StmFx.SmashHit, true, true, 15f, 5f, 0f);
            var fx = Kit.AddEffect(p, StmFx.CapitalFx, false, false, 15f, 1f, 0f);
            // Smash hits on frame 4, one later than the Grotesque rake.
            var a2 = Kit.Melee(sh, "Smash", "ModStmCaryatidSmash", voice, new float[] { 4, smash, 40 })
                .Ev(4, "AnimAttack", fx);
            // Release 4 stops input at frame 3 and raises the column on frame 4.
            var raise = Cast(sh, "Raise", "ModStmCaryatidRaise", 4)
                .Ev(4, "StmRaiseColumn").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(a1, a2.Build(), 1.5f, 10f, 32f));
            Kit.SetSpecial(p, Kit.Attack(special, raise, 0f, 20f, 140f, 30f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.SpecialRandom);
            Strike.Feet(p, step, 14f);
        }

        /// Lament melee and a lights-out special.
        static void LachrymosaKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p); var a1 = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var step = Strike.Mark(p);
            var lament = Kit.AddEffect(p, StmFx.LamentHit, true, true, 13f, 13f, 0f);
            var lamentFx = Kit.AddEffect(p, StmFx.LamentFx, true, false, 12f, 14f, 0f);
            var a2 = Kit.Melee(sh, "Lament", "ModStmLachrymosaLament", voice, new float[] { 4, lament, 50 })
                .Ev(4, "AnimAttack", lamentFx);
            // LightsOut.Cue can be null, so both sounds below are added only when present.
            var lightout = LightsOut.Cue;
            var snuff = Cast(sh, "Snuff", "ModStmLachrymosaLightsOut", 4).Ev(4, "StmLightsOut");
            if (lightout != null) snuff.EvO(4, "AnimSound", lightout);
            // The voice plays at frame 1, ahead of the frame-4 release where the other statues
            // play theirs.
            if (voice != null) snuff.EvO(1, "AnimSound", voice);
            var snuffClip = snuff.Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(a1, a2.Build(), 1.4f, 10f, 34f));
            Kit.SetSpecial(p, Kit.Attack(special, snuffClip, 0f, 30f, 180f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.SpecialRandom);
            Strike.Feet(p, step, 14f);
        }

        /* ---- Shared traits ---- */

        static void Statue(GameObject go, Player p)
        {
            // Runs for every statue def after its prefab object exists, adding a death spawn, a
            // death marker at the feet and a hit splat.
            Kit.AddDeathSpawn(p, StmFx.DeathFx);
            Strike.DeathAtFeet(p);
            GodArt.UseHitSplat(p, StmFx.HitSplat);
            // The plinth clip is looked up by the game object's name. When none is found,
            // m_animationStatue keeps its previous value; SelfCheck reports that case by
            // PrefabName.
            var plinth = StatueFound.PlinthClip(go.name);
            if (plinth != null) p.Set("m_animationStatue", plinth);
        }

        /* ---- Registration ---- */

        static bool s_done;

        /// <summary>Idempotent entry point.</summary>
        public static void Register()
        {
            // s_done is set before any building, so a throw partway through still blocks a later
            // retry.
            if (s_done) return;
            s_done = true;

            StmFx.Build();
            foreach (var def in Monsters) MonsterFactory.Build(def);

            /// Only the variants that came out working get a plinth to be found at.
            SecretStatues.Ids.Clear();
            // Ids is cleared first, then rebuilt only from defs whose id reached
            // MonsterFactory.Built.
            foreach (var def in Monsters)
                if (MonsterFactory.Built.ContainsKey(def.id))
                    SecretStatues.Ids.Add(def.PrefabName);
            // A shortfall is only logged; registration still goes on with the statues that did
            // build.
            if (SecretStatues.Ids.Count != Monsters.Count)
                Plugin.Log.LogError("Secret statues: only " + SecretStatues.Ids.Count
                    + " of " + Monsters.Count + " built");

            // Guarded by s_done, so each secret entry is added once per process.
            foreach (var secret in StatueSecrets.Entries()) CrawlFurther.UI.Secrets.Add(secret);

            Strike.KeepAllScales();
        }

        /// <summary>
        /// The content tests.
        /// </summary>
        public static void SelfCheck(Action<string> bad)
        {
            // With fewer than five ids the odds test further down is skipped, so this message is
            // the only sign of the shortfall.
            if (SecretStatues.Ids.Count != 5)
                bad("secret statues: " + SecretStatues.Ids.Count + " of 5 registered");

            /// Nothing offers one of these as an evolution - the plinth is the only way.
            var offered = new HashSet<string>();
            foreach (var entry in MonsterFactory.Built)
            {
                // Null prototypes and null option arrays are skipped, and null options are
                // ignored, so only real names reach offered.
                var options = entry.Value == null ? null : entry.Value.GetEvolveTo();
                if (options == null) continue;
                foreach (var option in options)
                    if (option != null) offered.Add(option.name);
            }

            /// Each statue is built, has no evolutions, no parent and a tier-3 cost.
            foreach (var def in Monsters)
            {
                // A failed or null build reports once and skips the remaining checks for that def.
                if (!MonsterFactory.Built.TryGetValue(def.id, out var proto) || proto == null)
                {
                    bad("secret statue " + def.id + " failed to build");
                    continue;
                }
                var further = proto.GetEvolveTo();
                if (further != null && further.Length > 0)
                    bad(def.PrefabName + " evolves further (" + further.Length + ")");
                if (offered.Contains(def.PrefabName))
                    bad(def.PrefabName + " is offered by an evolution (secret statues have no parent)");
                // The 0.01 tolerance absorbs float rounding around 4.5.
                if (Mathf.Abs(proto.Get<float>("m_evolveCost") - 4.5f) > 0.01f)
                    bad(def.PrefabName + " is not a tier-3 cost");
                if (StatueFound.PlinthClip(def.PrefabName) == null)
                    bad(def.PrefabName + ": no secret plinth (art/out_statuemon StmStatues)");
                MonsterTip tip;
                // Only presence matters here; tip is never read.
                if (!Content.Tips.MonsterTipsData.TryGet(def.PrefabName, out tip))
                    bad(def.PrefabName + " has no monster tip");
                if (!SecretStatues.Is(def.PrefabName))
                    bad(def.PrefabName + " is not recognised by SecretStatues.Is");
                if (!CrawlFurther.Gods.Statues.Excluded(def.PrefabName))
                    bad(def.PrefabName + " is not excluded from the statue group");
            }

            /// Each missing VFX is reported explicitly.
            var required = new Dictionary<string, object>
            {
                { "HitSplat", StmFx.HitSplat }, { "DeathFx", StmFx.DeathFx },
                { "Awaken", StmFx.Awaken }, { "Arrival", StmFx.Arrival },
                { "RakeHit", StmFx.RakeHit }, { "RakeFx", StmFx.RakeFx },
                { "Dust", StmFx.Dust }, { "Shard", StmFx.Shard }, { "Shell", StmFx.Shell },
                { "Chip", StmFx.Chip }, { "Keystone", StmFx.Keystone },
                { "CutHit", StmFx.CutHit }, { "CutFx", StmFx.CutFx },
                { "SlamHit", StmFx.SlamHit }, { "SlamFx", StmFx.SlamFx },
                { "ThrustHit", StmFx.ThrustHit }, { "ThrustFx", StmFx.ThrustFx },
                { "WhirlHit", StmFx.WhirlHit }, { "WhirlFx", StmFx.WhirlFx },
                { "Orb", StmFx.Orb }, { "OrbSmall", StmFx.OrbSmall },
                { "Pillar", StmFx.Pillar },
                { "StampHit", StmFx.StampHit }, { "StampFx", StmFx.StampFx },
                { "KnightMark", StmFx.KnightMark }, { "Landing", StmFx.Landing },
                { "LeapDust", StmFx.LeapDust },
                { "Checkmate", StmFx.Checkmate }, { "Check", StmFx.Check },
                { "SmashHit", StmFx.SmashHit }, { "CapitalFx", StmFx.CapitalFx },
                { "ColumnBurst", StmFx.ColumnBurst }, { "Column", StmFx.Column },
                { "Shelter", StmFx.Shelter },
                { "LamentHit", StmFx.LamentHit }, { "LamentFx", StmFx.LamentFx },
                { "Snuff", StmFx.Snuff }, { "Seen", StmFx.Seen }, { "Unseen", StmFx.Unseen },
            };
            // The second test catches Unity objects that were destroyed. Because the dictionary
            // holds object, a plain null comparison would miss them, so the value is cast back to
            // UnityEngine.Object to use its overloaded ==.
            foreach (var fx in required)
                if (fx.Value == null || (fx.Value is UnityEngine.Object o && o == null))
                    bad("secret statue FX " + fx.Key + " missing");
            // Array.Exists flags the array when any single element is null, as well as when the
            // whole array is null.
            if (StmFx.Crack == null || Array.Exists(StmFx.Crack, d => d == null))
                bad("Grotesque crack indicators missing");
            if (StmFx.Sigil == null || Array.Exists(StmFx.Sigil, d => d == null))
                bad("Sixfold sigil indicators missing");

            /// Secret statues live on their plinths only - never in spawn groups.
            foreach (var group in Resources.FindObjectsOfTypeAll<SpawnGroup>())
            {
                // FindObjectsOfTypeAll also returns assets. Groups whose game object is in a valid
                // scene are skipped, so only prefab or asset spawn groups are examined.
                if (group == null || group.gameObject.scene.IsValid()) continue;
                var items = group.Get<List<SpawnItem>>("m_items");
                if (items == null) continue;
                foreach (var item in items)
                    if (item != null && item.m_object != null && SecretStatues.Is(item.m_object.name))
                        bad(item.m_object.name + " is in spawn group " + group.name + " (secret statues only)");
            }

            /// ...and never as a starter.
            var deities = SystemDeity.GetDeities();
            if (deities != null) foreach (var deity in deities)
            {
                var starters = deity == null ? null : deity.GetStartingMonsters();
                if (starters == null) continue;
                foreach (var mon in starters)
                    if (mon != null && SecretStatues.Is(mon.name))
                        bad(mon.name + " is a starter of " + deity.GetName());
            }

            /// The vanilla prop set is reused, some prototype must have it.
            if (StatuePlacement.Prop == null) bad("secret statues: the vanilla MonsterStatue prop was not found");

            /// The roll: about 8.3 normal and 0.5 legendary statues per 100 rooms.
            if (SecretStatues.Ids.Count == 5 && StatuePlacement.Force == "Off")
            {
                // RollRoom returns one id or null per call, and Lachrymosa is counted apart from
                // the rest. At 120000 runs, 8.333 per 100 means about 10000 normal hits, and the
                // 0.4 tolerance allows ±480, about five standard deviations of roughly 96. The 0.5
                // legendary rate means about 600 hits, and ±0.12 allows ±144, about six deviations
                // of roughly 24.
                int secret = 0, rare = 0, runs = 120000;
                for (int i = 0; i < runs; i++)
                {
                    // The roll is only checked when Force is "Off", so a forced placement mode
                    // does not skew the counts.
                    var keep = StatuePlacement.RollRoom();
                    if (keep == "ModStmLachrymosa") rare++;
                    else if (keep != null) secret++;
                }
                if (Mathf.Abs(secret * 100f / runs - 8.333333f) > 0.4f)
                    bad("secret statue odds: normal " + (secret * 100f / runs) + " in 100 rooms, want 8.3");
                if (Mathf.Abs(rare * 100f / runs - 0.5f) > 0.12f)
                    bad("secret statue odds: legendary " + (rare * 100f / runs) + " in 100 rooms, want 0.5");
            }

            // Each entry is matched by id through a linear scan of Secrets.All; only presence is
            // checked, and with duplicates the last match wins.
            foreach (var secret in StatueSecrets.Entries())
            {
                SecretDef registered = null;
                foreach (var candidate in CrawlFurther.UI.Secrets.All)
                    if (candidate.id == secret.id) registered = candidate;
                if (registered == null) bad("secret " + secret.id + " is not registered");
            }
        }
    }
}
