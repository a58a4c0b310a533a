/*
 * Defines the Vhorrul monster roster as data and the methods that fit each monster out: twenty-one
 * MonsterDef entries in three tiers, each naming a base prefab, stats, any ids it can evolve into,
 * a kit method and a death hook. Register ties these together: it builds the effects and the
 * anoint indicator, registers traits per prefab (a quirk behaviour from the Quirks table or plain
 * VhorrulMonster, plus wax regeneration for the ids in Tallow), builds every def, links the
 * evolutions, registers the god and wraps the portrait lookup. Every kit method follows one
 * pattern: read the base prefab's attacks, special and voice, register effect slots, build clips
 * whose frame events fire those slots, then replace the attack list and install a special. Attacks
 * spawned at run time come back through OnAttackSpawned, which hands them to the hero's poppet
 * watcher or to the owning monster's behaviour.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    /// <summary>Vhorrul, the Tallow Saint: the pyre and the candle.
    /// The dead burn here as pyres.</summary>
    public static class VhorrulPack
    {
        /// <summary>Status indicator for the anoint effect, created in Register().</summary>
        public static StatusOverlayDef AnointInd;

        /// <summary>
        /// Deity handle returned by DeityFactory.Register inside Register; the portrait hook
        /// installed there matches perks against it by reference, so the idol can only be chosen
        /// once this is set.
        /// </summary>
        private static Deity s_deity;
        /// <summary>
        /// Cache for Idol(): stays null until a lookup returns a clip, and is then reused by every
        /// later portrait request.
        /// </summary>
        private static exSpriteAnimClip s_idol;

        /// <summary>
        /// Three tiers joined through evolveTo: the three starters (evolveCost 0) each name two
        /// second-tier ids, the six second-tier defs (evolveCost 2.5) each name two of the twelve
        /// third-tier defs, and the third-tier defs (evolveCost 4.5) name none. These id strings
        /// are the keys that Quirks, Tallow and God.startingMonsters match against, so renaming one
        /// means renaming it in each of those places. Every entry uses PyreOnDeath as its death
        /// hook except VhBroodMother, which uses BroodOnDeath; kit and customize hold method
        /// groups, so the methods run only when something invokes the def.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            new MonsterDef
            {
                // Fields an entry leaves out keep whatever MonsterDef gives by default; this
                // starter sets no damageMult, while most second-tier defs set one between 1.1 and
                // 1.4.
                id = "Wickling", basePrefab = "EnemyGiantRat_Fireball", health = 3.5f,
                speedMult = 1.05f, evolveCost = 0f,
                evolveTo = new[] { "WaxenKnight", "Chandler" },
                kit = WicklingKit,
                customize = PyreOnDeath,
            },
            new MonsterDef
            {
                id = "TallowGrub", basePrefab = "EnemyMushroom", health = 4.5f,
                speedMult = 0.9f, evolveCost = 0f,
                evolveTo = new[] { "VhWickworm", "VhTallowSow" },
                kit = GrubKit,
                customize = PyreOnDeath,
            },
            new MonsterDef
            {
                id = "AshMoth", basePrefab = "EnemyFlyingEye_Dodge", health = 3.0f,
                speedMult = 1.1f, evolveCost = 0f,
                evolveTo = new[] { "MothMatron", "Candelabra" },
                kit = AshMothKit,
                customize = PyreOnDeath,
            },

            new MonsterDef
            {
                id = "WaxenKnight", basePrefab = "EnemyOrc", health = 7.0f,
                evolveCost = 2.5f,
                evolveTo = new[] { "TallowColossus", "VhPyreWarden" },
                kit = WaxenKnightKit,
                customize = PyreOnDeath,
            },
            new MonsterDef
            {
                id = "Chandler", basePrefab = "EnemySkeletonMage", health = 5.5f,
                evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "VhRenderer", "VhWickHag" },
                kit = ChandlerKit,
                customize = PyreOnDeath,
            },
            new MonsterDef
            {
                id = "VhWickworm", basePrefab = "EnemyDemonSnake", health = 6.0f,
                speedMult = 1.05f, evolveCost = 2.5f, damageMult = 1.2f,
                evolveTo = new[] { "VhCandleWyrm", "VhFuseScorpion" },
                kit = WickwormKit,
                customize = PyreOnDeath,
            },
            new MonsterDef
            {
                id = "VhTallowSow", basePrefab = "EnemyBlobfish", health = 6.5f,
                evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "VhBroodMother", "VhPyreTick" },
                kit = SowKit,
                customize = PyreOnDeath,
            },
            new MonsterDef
            {
                id = "MothMatron", basePrefab = "EnemyWildShaman", health = 5.5f,
                evolveCost = 2.5f, damageMult = 1.3f,
                evolveTo = new[] { "VhAshSeraph", "LanternWraith" },
                kit = MatronKit,
                customize = PyreOnDeath,
            },
            new MonsterDef
            {
                id = "Candelabra", basePrefab = "EnemySkeletonPope", health = 7.0f,
                speedMult = 0.85f, evolveCost = 2.5f, damageMult = 1.1f,
                evolveTo = new[] { "VhChandelier", "VhReliquary" },
                kit = CandelabraKit,
                customize = PyreOnDeath,
            },

            new MonsterDef {
                id = "TallowColossus", basePrefab = "EnemyTroll", health = 14f,
                evolveCost = 4.5f, damageMult = 0.9f, kit = ColossusKit,
                customize = PyreOnDeath,
            },
            new MonsterDef {
                id = "VhPyreWarden", basePrefab = "EnemySkeletonGiantShield",
                health = 14f, speedMult = 0.85f, evolveCost = 4.5f,
                damageMult = 1.1f, kit = PyreWardenKit,
                customize = PyreOnDeath,
            },
            new MonsterDef {
                id = "VhRenderer", basePrefab = "EnemyGhoul", health = 13.5f,
                speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = RendererKit,
                customize = PyreOnDeath,
            },
            new MonsterDef {
                id = "VhWickHag", basePrefab = "EnemyWitch", health = 12.5f,
                evolveCost = 4.5f, damageMult = 1.2f, kit = WickHagKit,
                customize = PyreOnDeath,
            },
            new MonsterDef {
                id = "VhCandleWyrm", basePrefab = "EnemySmallDragon",
                health = 13.5f, speedMult = 0.9f, evolveCost = 4.5f,
                kit = CandleWyrmKit,
                customize = PyreOnDeath,
            },
            new MonsterDef {
                id = "VhFuseScorpion", basePrefab = "EnemyScorpion", health = 13f,
                evolveCost = 4.5f, kit = FuseScorpionKit,
                customize = PyreOnDeath,
            },
            new MonsterDef {
                id = "VhBroodMother", basePrefab = "EnemyGiantBlobfish",
                health = 14f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = BroodMotherKit,
                customize = BroodOnDeath,
            },
            new MonsterDef {
                id = "VhPyreTick", basePrefab = "EnemyGiantSpider_SpitWebs",
                health = 13f, evolveCost = 4.5f, damageMult = 1.1f, kit = PyreTickKit,
                customize = PyreOnDeath,
            },
            new MonsterDef {
                id = "VhAshSeraph", art = "VhAshSeraph", basePrefab = "EnemyCapraDemon",
                health = 12.5f, evolveCost = 4.5f, damageMult = 1.1f, kit = SeraphKit,
                customize = PyreOnDeath,
            },
            new MonsterDef {
                id = "LanternWraith", basePrefab = "EnemyPriestess", health = 12.5f,
                evolveCost = 4.5f, damageMult = 1.2f, kit = WraithKit,
                customize = PyreOnDeath,
            },
            new MonsterDef {
                id = "VhChandelier", art = "VhChandelier", basePrefab = "EnemyDarkGuardian",
                health = 14f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.2f, kit = ChandelierKit,
                customize = PyreOnDeath,
            },
            new MonsterDef {
                id = "VhReliquary", basePrefab = "EnemyFacelessShaman", health = 13f,
                speedMult = 0.9f, evolveCost = 4.5f, damageMult = 0.9f,
                kit = ReliquaryKit,
                customize = PyreOnDeath,
            },
        };

        // ---- Quirk registry ------------------------------------------------

        /// <summary>Each monster's signature quirk. Monsters without an entry
        /// get the plain VhorrulMonster behaviour.</summary>
        private static readonly Dictionary<string, Func<MonsterTraits, MonsterTraits>> Quirks =
            new Dictionary<string, Func<MonsterTraits, MonsterTraits>>
            {
                { "Wickling", t => t.Add<WicklingRelight>() },
                { "TallowGrub", t => t.Add<GrubGlide>() },
                { "AshMoth", t => t.Add<MothDrawn>() },
                { "WaxenKnight", t => t.Add<KnightKindle>() },
                { "VhWickworm", t => t.Add<WaxSwimmer>() },
                { "VhTallowSow", t => t.Add<SowGreased>() },
                { "TallowColossus", t => t.Add<ColossusAccrete>() },
                { "VhPyreWarden", t => t.Add<WardenKeeper>() },
                { "VhRenderer", t => t.Add<RendererRide>() },
                { "VhWickHag", t => t.Add<HagSympathy>() },
                { "VhCandleWyrm", t => t.Add<WyrmCoil>() },
                { "VhFuseScorpion", t => t.Add<ScorpionFuse>() },
                { "VhAshSeraph", t => t.Add<SeraphSmother>() },
                { "LanternWraith", t => t.Add<WraithLantern>() },
                { "VhChandelier", t => t.Add<ChandelierHang>() },
                { "VhReliquary", t => t.Add<ReliquaryAnoint>() },
            };

        /// <summary>Monsters that regenerate while standing in wax.</summary>
        private static readonly string[] Tallow =
        {
            "TallowGrub", "Chandler", "TallowColossus", "VhTallowSow", "VhBroodMother", "VhRenderer",
        };

        // ---- The shared pyre idiom -----------------------------------------

        /// <summary>Whether the hero currently has the on-fire status.</summary>
        public static bool HeroBurning()
        {
            // Each step is null-guarded, so with no hero object, no Player component on it or no
            // status manager the method returns false rather than throwing.
            var hero = ModUtil.Hero();
            Player p = hero != null ? hero.GetComponent<Player>() : null;
            PlayerStatusManager sm = p != null ? p.GetStatusManager() : null;
            // Also false while VhorrulFx.OnFire is null, as before VhorrulFx.Build has run; the
            // match is made on the status class taken from OnFire, so any status sharing that
            // class counts as burning.
            return sm != null && VhorrulFx.OnFire != null
                && sm.GetHasStatusWithClass(VhorrulFx.OnFire.m_class);
        }

        // ---- The families ---------------------------------------------------

        private static void WicklingKit(Player p, SpriteSheet sh)
        {
            // ats is the base prefab's attack list, edited in place; its first entry and the
            // special are read into locals first because the list is cleared further down and they
            // serve as templates for the replacements.
            var ats = Kit.Attacks(p);
            var snap = ats[0];
            var dash = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            // The base prefab's first damage effect is passed as the last argument to the bite and
            // dash-hit slots below, so the base must have at least one effect or this index
            // throws.
            var bite = Kit.Effects(p)[0];
            // burst comes from Strike.Mark before any effect is added and is handed to Strike.Feet
            // at the end with a per-monster value (6 here); every kit in this class brackets its
            // work between these two calls the same way.
            int burst = Strike.Mark(p);

            // AddEffect returns a slot number, and the clip events below refer to the effect only
            // by that number; the bite, the dash hit and the dash trail each get their own slot.
            int bite4 = Kit.AddEffect(p, VhorrulFx.WickBite, true, true, 10f, 6f, 0f, float.NaN,
                default(global::DamageEffectData.eSpawnPoint), bite);
            int dash3 = Kit.AddEffect(p, VhorrulFx.WickDashHit, true, true,
                4f, 6f, 0f, float.NaN, default(global::DamageEffectData.eSpawnPoint), bite);
            int burn = Kit.AddEffect(p, VhorrulFx.WickDashTrail, true, true, 0f, 0f);
            // Bite timeline: input off at frame 0, a forward stick move of 85 at frame 1, the bite
            // slot and voice at frame 3, stop at 4 and back to running at 5.
            exSpriteAnimClip wickBite = new ClipBuilder(sh, "Bite", "ModWicklingBite").Once()
                .Ev(0, "AnimInputOff")
                .EvF(1, "AnimMoveStick", 85f, 0f)
                .Ev(3, "AnimAttack", bite4).EvO(3, "AnimSound", voice, 0f)
                .Ev(4, "AnimMoveStop").Ev(5, "AnimRun").Build();
            // Dash timeline: frame 0 frees facing, frame 2 locks input, starts a 330 move with
            // collision off and fires the hit and trail slots together, frame 6 stops and turns
            // collision back on, and frame 7 raises VhGutter; the collision toggles are paired
            // within this one clip.
            exSpriteAnimClip wickDash = new ClipBuilder(sh, "Dash", "ModWicklingDash").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(2, "AnimMove", 330f, 0f).Ev(2, "AnimCollideOff")
                .Ev(2, "AnimAttack", dash3).Ev(2, "AnimAttack", burn).EvO(2, "AnimSound", voice, 0f)
                .Ev(6, "AnimMoveStop").Ev(6, "AnimCollideOn")
                .Ev(7, "VhGutter").Ev(-1, "AnimRun").Build();
            // Four looping clips stored on WicklingRelight statics, out and hot variants of idle
            // and run; being static, they are shared by every Wickling and overwritten each time
            // this kit runs.
            WicklingRelight.IdleOut = new ClipBuilder(sh, "IdleOut", "ModWicklingIdleOut").Loop().Build();
            WicklingRelight.RunOut = new ClipBuilder(sh, "RunOut", "ModWicklingRunOut").Loop().Build();
            WicklingRelight.IdleHot = new ClipBuilder(sh, "IdleHot", "ModWicklingIdleHot").Loop().Build();
            WicklingRelight.RunHot = new ClipBuilder(sh, "RunHot", "ModWicklingRunHot").Loop().Build();

            // Clearing drops all base attacks so the single bite is the only one left; no
            // Kit.Order call follows, so the attack order is not set by this kit.
            ats.Clear();
            ats.Add(Kit.Attack(snap, wickBite, 1.2f, 14f, 30f, -1f));
            // SetSpecial installs the dash built on the base special template; kits whose template
            // falls back with ?? use EnableSpecial instead.
            Kit.SetSpecial(p, Kit.Attack(dash, wickDash,
                0f, 25f, 66f), 5.5f);
            Strike.Feet(p, burst, 6f);
        }

        private static void GrubKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var worm = ats[0];
            var melt = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            // Both slots pass false for the two flags that the melee slots in this class pass
            // true; glob is fired by the spit clip and upwell by the Rise clip handed to
            // GrubGlide.
            int glob = Kit.AddEffect(p, VhorrulFx.WaxGlob, false, false, 12f, 1f);
            int upwell = Kit.AddEffect(p, VhorrulFx.Upwell, false, false, 0.01f, 4f);

            // Kit.Shot returns a builder for a ranged clip that fires glob on frame 3; a backward
            // impulse of -40 on that same frame is appended before Build.
            var shotClip = Kit.Shot(sh, "Spit", "ModGrubSpit", 3,
                    voice, 0f, glob)
                .EvF(3, "AddImpulseForwards", -40f, 0f)
                .Build();
            // Melt sinks the grub: input off, stop and invincibility at frame 0, collision off at
            // 2, shadow alpha 0 at 3, then input back on and VhGlide raised at 4 before the clip
            // returns to running.
            var meltClip = new ClipBuilder(sh, "Melt", "ModGrubMelt").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(0, "AnimStartInvincibility")
                .Ev(2, "AnimCollideOff")
                .EvF(3, "AnimShadowAlpha", 0f, 0f).Ev(4, "AnimInputOn")
                .Ev(4, "VhGlide").Ev(-1, "AnimRun").Build();
            // Rise and Pop both put shadow alpha back to 1 and collision back on; Rise does so at
            // frame 2 together with the upwell slot and the voice, Pop at frame 0 with no attack
            // at all.
            GrubGlide.Puddle = new ClipBuilder(sh, "Puddle", "ModGrubPuddle").Loop().Build();
            GrubGlide.Glide = new ClipBuilder(sh, "Glide", "ModGrubGlide").Loop().Build();
            GrubGlide.Rise = new ClipBuilder(sh, "Rise", "ModGrubRise").Once()
                .EvF(2, "AnimShadowAlpha", 1f, 0f).Ev(2, "AnimCollideOn")
                .Ev(2, "AnimAttack", upwell).EvO(2, "AnimSound", voice, 0f)
                .Build();
            // Pop reuses the Rise frames under its own clip name with six explicit durations, 0.05
            // + 0.05 + 0.06 + 0.08 + 0.1 + 0.1 = 0.44 in total.
            GrubGlide.Pop = new ClipBuilder(sh, "Rise", "ModGrubPop").Once()
                .Durations(0.05f, 0.05f, 0.06f, 0.08f, 0.1f, 0.1f)
                .EvF(0, "AnimShadowAlpha", 1f, 0f).Ev(0, "AnimCollideOn")
                .Build();

            ats.Clear();
            // The only attack left is the spit shot on the base template, called with an extra
            // true argument that the other attacks in this class do not pass.
            ats.Add(Kit.Attack(worm, shotClip, 1.6f, 45f, 70f, -1f, true));
            Kit.SetSpecial(p, Kit.Attack(melt, meltClip,
                0f, 0f, 110f), 5.5f);
            Strike.Feet(p, burst, 6f);
        }

        private static void AshMothKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var power = ats[0];
            var dive = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            int ashPuff = Kit.AddEffect(p, VhorrulFx.AshPuff, false, false, 7f, 9f);
            int emberPuff = Kit.AddEffect(p, VhorrulFx.EmberPuff, false, false, 7f, 9f);
            int diveSlot = Kit.AddEffect(p, VhorrulFx.MothDive, true, true,
                3f, 7f);
            int slump = Kit.AddEffect(p, VhorrulFx.AshPuff, false, false,
                4f, 6f);

            // puffClip is a local factory so both puffs share one timeline, a shot on frame 3 with
            // a -30 backward impulse, and differ only in slot and clip name.
            Func<int, string, exSpriteAnimClip> puffClip = (slot, name) =>
                Kit.Shot(sh, "Puff", name, 3, voice, 0f, slot)
                    .EvF(3, "AddImpulseForwards", -30f, 0f).Build();
            // VhAimAtFlame is raised on frames 1 and 3, either side of the launch on frame 2 where
            // the 230 move, the dive slot and the voice start; at frame 5 the move stops and the
            // slump puff fires.
            var diveClip = new ClipBuilder(sh, "Dive", "ModAshMothDive").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "VhAimAtFlame")
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(2, "AnimMove", 230f, 0f).Ev(2, "AnimAttack", diveSlot)
                .EvO(2, "AnimSound", voice, 0f)
                .Ev(3, "VhAimAtFlame").Ev(5, "AnimMoveStop").Ev(5, "AnimAttack", slump)
                .Ev(-1, "AnimRun").Build();
            // Glowing idle and run loops stored on MothDrawn statics, shared by every AshMoth.
            MothDrawn.IdleGlow = new ClipBuilder(sh, "IdleGlow", "ModAshMothIdleGlow")
                .Loop().Build();
            MothDrawn.RunGlow = new ClipBuilder(sh, "RunGlow", "ModAshMothRunGlow")
                .Loop().Build();

            // Both attacks use the same template and the same numbers, so with Random order the
            // only difference between them is whether an ash or an ember puff comes out.
            ats.Clear();
            ats.Add(Kit.Attack(power, puffClip(ashPuff, "ModAshMothPuff"),
                1.4f, 26f, 44f, 18f));
            ats.Add(Kit.Attack(power, puffClip(emberPuff, "ModAshMothEmberPuff"),
                1.4f, 26f, 44f, 18f));
            Kit.SetSpecial(p, Kit.Attack(dive, diveClip,
                0f, 15f, 46f), 5f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 8f);
        }

        private static void WaxenKnightKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var chop = ats[0];
            var seal = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            // slash serves the first two combo cuts and slash3 the third, each with its own pair
            // of values.
            int slash = Kit.AddEffect(p, VhorrulFx.KnightCut, true, true,
                10f, 11f);
            int slash3 = Kit.AddEffect(p, VhorrulFx.KnightCut3, true, true,
                11f, 9f);
            // These four slot numbers go into KnightKindle statics instead of into a clip, a plain
            // and a kindled spill plus a plain and a lit ring; the clips here only raise
            // VhKnightSpill and VhKnightRing.
            KnightKindle.SpillSlot = Kit.AddEffect(p, VhorrulFx.WaxPuddle,
                false, false, 18f, 0.01f);
            KnightKindle.BurnSpillSlot = Kit.AddEffect(p, VhorrulFx.KindledSpill,
                false, false, 18f, 0.01f);
            // Both ring slots spawn at the Beneath point and pass 0 for their two distance values.
            KnightKindle.RingSlot = Kit.AddEffect(p, VhorrulFx.SealRing,
                false, false, 0f, 0f, 0f, float.NaN, global::DamageEffectData.eSpawnPoint.Beneath);
            KnightKindle.LitRingSlot = Kit.AddEffect(p, VhorrulFx.LitRing,
                false, false, 0f, 0f, 0f, float.NaN, global::DamageEffectData.eSpawnPoint.Beneath);
            // Combos 1 and 3 carry the voice while combo 2 passes null and stays silent; the third
            // cut uses the heavier slash3 slot with 95 instead of 70 and raises VhKnightSpill at
            // frame 3.
            var comboClip1 = Kit.Melee(sh, "Combo1", "ModKnightCombo1", voice,
                2f, slash, 70f).Build();
            var comboClip2 = Kit.Melee(sh, "Combo2", "ModKnightCombo2", null,
                2f, slash, 70f).Build();
            var comboClip3 = Kit.Melee(sh, "Combo3", "ModKnightCombo3", voice,
                3f, slash3, 95f)
                .Ev(3, "VhKnightSpill").Build();
            // Invincibility runs from frame 1 to frame 4, and the ring event and voice fire on
            // frame 4 together with its end.
            var sealClip = new ClipBuilder(sh, "Seal", "ModKnightSeal").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(1, "AnimStartInvincibility")
                .Ev(4, "AnimStopInvincibility").Ev(4, "VhKnightRing").EvO(4, "AnimSound", voice, 0f)
                .Ev(-1, "AnimRun").Build();

            ats.Clear();
            // List order is the combo order: Sequential with 0.5 is set below, and the third cut
            // carries 1.5 where the first two carry 0.3.
            ats.Add(Kit.Attack(chop, comboClip1, 0.3f, 12f, 26f, -1f));
            ats.Add(Kit.Attack(chop, comboClip2, 0.3f, 12f, 26f, -1f));
            ats.Add(Kit.Attack(chop, comboClip3, 1.5f, 12f, 28f, -1f));
            Kit.SetSpecial(p, Kit.Attack(seal, sealClip,
                0f, 0f, 30f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Sequential, 0.5f);
            Strike.Feet(p, burst, 9f);
        }

        private static void ChandlerKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var cast = ats[0];
            var pour = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            // The tossed glob lands at 15.7, the same first distance as the innermost wax line
            // below.
            int poured = Kit.AddEffect(p, VhorrulFx.MoltenGlob, false, false, 15.7f, 1.1f);
            // The pour lays five lines of wax, ten apart, from 15.7 out.
            var lines = new List<int>();
            // For i from 0 to 4 the distances are 15.7, 25.7, 35.7, 45.7 and 55.7, each with 0.01
            // as its second value.
            for (int i = 0; i < 5; i++)
                lines.Add(Kit.AddEffect(p, VhorrulFx.WaxLine, false, false,
                    15.7f + i * 10f, 0.01f));

            var shotClip = Kit.Shot(sh, "Toss", "ModChandlerToss", 3,
                    voice, 0f, poured)
                .Build();
            // VhNewLine is raised on frame 2 before any line event, all on that same frame, and
            // the builder stays open so the loop can append to it.
            var pourBuilder = new ClipBuilder(sh, "Pour", "ModChandlerPour").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(2, "VhNewLine").EvO(2, "AnimSound", voice, 0f);
            // Each line event carries i * 0.06, giving 0, 0.06, 0.12, 0.18 and 0.24, in the same
            // order as the lines run outward from 15.7.
            for (int i = 0; i < lines.Count; i++)
                pourBuilder.Ev(2, "AnimAttack", lines[i], i * 0.06f);
            var pourClip = pourBuilder.Ev(-1, "AnimRun").Build();

            ats.Clear();
            // The cast shot takes the base attack as template; Random order is set below even
            // though this is the only attack in the list.
            ats.Add(Kit.Attack(cast, shotClip, 1.4f, 40f, 66f, 32f));
            Kit.SetSpecial(p, Kit.Attack(pour, pourClip,
                0f, 25f, 66f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 10.1f);
        }

        private static void WickwormKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var nip = ats[0];
            // ?? falls back to the bite template when the base prefab has no special, and this kit
            // then calls EnableSpecial rather than SetSpecial, as does every kit here that uses
            // that fallback.
            var road = Kit.Special(p) ?? nip;
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            int bite = Kit.AddEffect(p, VhorrulFx.WormBite, true, true,
                13f, 4f);
            // The road slot passes true then false for its two flags and 0 for both distances.
            int waxRoad = Kit.AddEffect(p, VhorrulFx.WaxRoad, true, false, 0f, 0f);

            var biteClip = Kit.Melee(sh, "Bite", "ModVhWormBite", voice,
                3f, bite, 80f).Build();
            // ModSprint with 2 and the road slot fire together on frame 0, so the wax road begins
            // on the very frame the sprint starts.
            var roadClip = new ClipBuilder(sh, "Road", "ModVhWormRoad").Once()
                .EvF(0, "ModSprint", 2f, 0f)
                .Ev(0, "AnimAttack", waxRoad).EvO(0, "AnimSound", voice, 0f)
                .Ev(-1, "AnimRun").Build();
            // Swim idle and run loops stored on WaxSwimmer statics, shared by every VhWickworm.
            WaxSwimmer.SwimIdle = new ClipBuilder(sh, "Swim", "ModVhWormSwim").Loop().Build();
            WaxSwimmer.SwimRun = new ClipBuilder(sh, "SwimRun", "ModVhWormSwimRun").Loop().Build();

            ats.Clear();
            ats.Add(Kit.Attack(nip, biteClip, 1.1f, 10f, 28f));
            Kit.EnableSpecial(p, Kit.Attack(road, roadClip,
                0f, 20f, 140f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 6f);
        }

        private static void SowKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var spit = ats[0];
            var lay = Kit.Special(p) ?? spit;
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            var arcs = new List<int>();
            // Three spray arcs, all 13 out with 7 as their second value, at lateral -14, 0.01 and
            // 14; the Shot below fires the whole array on frame 3.
            foreach (float lat in new[] { -14f, 0.01f, 14f })
                arcs.Add(Kit.AddEffect(p, VhorrulFx.SowDrop, false, false,
                    13f, 7f, lat));
            // The eggs drop behind the sow.
            var eggs = new List<int>();
            // Each Vector2 is an x,y pair for AddEffect: one egg at x -10 on the centre line and
            // two at x -13 with y 6 and -6, the negative x placing them behind as the comment
            // above says.
            foreach (Vector2 at in new[] { new Vector2(-10f, 0.01f),
                                           new Vector2(-13f, 6f),
                                           new Vector2(-13f, -6f) })
                eggs.Add(Kit.AddEffect(p, VhorrulFx.WaxEgg, false, false,
                    at.x, at.y));

            var sprayClip = Kit.Shot(sh, "Spray", "ModVhSowSpray", 3,
                    voice, 0.02f, arcs.ToArray())
                .Build();
            var layBuilder = new ClipBuilder(sh, "Lay", "ModVhSowLay").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
            // All three eggs fire on frame 4, their events carrying 0, 0.08 and 0.16.
            for (int i = 0; i < eggs.Count; i++)
                layBuilder.Ev(4, "AnimAttack", eggs[i], i * 0.08f);
            var layClip = layBuilder.EvO(4, "AnimSound", voice, 0f)
                .Ev(-1, "AnimRun").Build();

            SowGreased.IdleCoat = new ClipBuilder(sh, "IdleCoat", "ModVhSowIdleCoat").Loop().Build();
            SowGreased.RunCoat = new ClipBuilder(sh, "RunCoat", "ModVhSowRunCoat").Loop().Build();

            ats.Clear();
            ats.Add(Kit.Attack(spit, sprayClip, 1.5f, 30f, 72f, 26f));
            // The lay special is built on the base special or, without one, the spit template, and
            // unlike most specials here gets a fourth value, 20.
            Kit.EnableSpecial(p, Kit.Attack(lay, layClip,
                0f, 25f, 120f, 20f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 6f);
        }

        private static void MatronKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var rake = ats[0];
            var lamp = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            // swipe is the melee hit and spurt an ash puff the rake adds on the same clip; the
            // ember moths below are only used by the lamp special.
            int swipe = Kit.AddEffect(p, VhorrulFx.MatronRake, true, true,
                10.8f, 9.7f);
            int spurt = Kit.AddEffect(p, VhorrulFx.AshPuff, false, false,
                13f, 7.6f);
            var embers = new List<int>();
            // Three ember moths at lateral -40, 0.01 and 40, each 6.5 and 20.5 for its first two
            // values.
            foreach (float lat in new[] { -40f, 0.01f, 40f })
                embers.Add(Kit.AddEffect(p, VhorrulFx.EmberMoth,
                    false, false, 6.5f, 20.5f, lat));

            var rakeClip = Kit.Melee(sh, "Rake", "ModMatronRake", voice,
                2f, swipe, 80f)
                .Ev(3, "AnimAttack", spurt).Build();
            // VhFaceHero on frame 2 comes one frame before the moths fire on frame 3, whose events
            // carry 0, 0.06 and 0.12.
            var lampBuilder = new ClipBuilder(sh, "Lamp", "ModMatronLamp").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(2, "VhFaceHero");
            for (int i = 0; i < embers.Count; i++)
                lampBuilder.Ev(3, "AnimAttack", embers[i], i * 0.06f);
            var lampClip = lampBuilder.EvO(3, "AnimSound", voice, 0f).Ev(-1, "AnimRun")
                .Build();

            ats.Clear();
            ats.Add(Kit.Attack(rake, rakeClip, 1.1f, 14f, 30f));
            Kit.SetSpecial(p, Kit.Attack(lamp, lampClip,
                0f, 30f, 110f, 25f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 13f);
        }

        private static void CandelabraKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var weak = ats[0];
            var fan = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            var arcs = new List<int>();
            // Five fan flames at lateral -30 to 30 in steps of 15; vigilFlame is a separate single
            // slot from the same effect with -5 and an extra 5 as its last values.
            foreach (float lat in new[] { -30f, -15f, 0.01f, 15f, 30f })
                arcs.Add(Kit.AddEffect(p, VhorrulFx.CandelabraFlame,
                    false, false, 7f, 17f, lat));
            int vigilFlame = Kit.AddEffect(p, VhorrulFx.CandelabraFlame,
                false, false, 7f, 17f, -5f, 5f);

            // The fan shot fires all five flames on frame 3 through one Shot call.
            var fanClip = Kit.Shot(sh, "Fan", "ModCandelabraFan", 3,
                    voice, 0f, arcs.ToArray())
                .Build();
            // The vigil lights the wax, then turns to the hero before each of three flames.
            var vigilBuilder = new ClipBuilder(sh, "Vigil", "ModCandelabraVigil").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .EvF(1, "VhLightWax", 40f, 0f).EvO(1, "AnimSound", voice, 0f);
            // Frames 3, 5 and 7 each get VhFaceHero one frame earlier, on 2, 4 and 6, then the
            // same vigilFlame slot, so one slot yields three separately aimed flames.
            foreach (int frame in new[] { 3, 5, 7 })
                vigilBuilder.Ev(frame - 1, "VhFaceHero").Ev(frame, "AnimAttack", vigilFlame);
            var vigil = vigilBuilder.Ev(-1, "AnimRun").Build();

            ats.Clear();
            ats.Add(Kit.Attack(weak, fanClip, 1.8f, 45f, 105f, 38f));
            Kit.SetSpecial(p, Kit.Attack(fan, vigil,
                0f, 30f, 120f, 30f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 15f);
        }
        /// <summary>
        /// Colossus kit: a two-hit fist attack plus a topple special whose ground hits are handed
        /// to ColossusAccrete rather than fired from a clip.
        /// </summary>
        private static void ColossusKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var nurl = ats[0];
            var rear = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            // A single fist slot serves both hits of the melee clip.
            int fist = Kit.AddEffect(p, VhorrulFx.ColossusFist, true, true,
                13.2f, 13.2f);
            // One ground hit per topple track, each further out.
            var hits = new int[VhorrulFx.ToppleHit.Length];
            // One slot per entry of VhorrulFx.ToppleHit at distance (4 + (28 + 10i) * 0.5) * 1.1,
            // so i = 0, 1, 2 give 19.8, 25.3 and 30.8, all with 6.6 as the second value.
            for (int i = 0; i < hits.Length; i++)
                hits[i] = Kit.AddEffect(p, VhorrulFx.ToppleHit[i], false, false,
                    (4f + (28f + 10f * i) * 0.5f) * 1.1f, 6.6f);
            // The slot array is stored on ColossusAccrete and its length always follows
            // VhorrulFx.ToppleHit; the rear clip itself only raises VhToppleShadow and
            // VhToppleLand.
            ColossusAccrete.ToppleSlots = hits;

            // Index 0 is left null and only indices 1 to 3 hold clips, in both Idles and Runs, so
            // ColossusAccrete has no clip to switch to at index 0.
            ColossusAccrete.Idles = new[] { null,
                new ClipBuilder(sh, "Idle1", "ModColossusIdle1").Loop().Build(),
                new ClipBuilder(sh, "Idle2", "ModColossusIdle2").Loop().Build(),
                new ClipBuilder(sh, "Idle3", "ModColossusIdle3").Loop().Build() };
            ColossusAccrete.Runs = new[] { null,
                new ClipBuilder(sh, "Run1", "ModColossusRun1").Loop().Build(),
                new ClipBuilder(sh, "Run2", "ModColossusRun2").Loop().Build(),
                new ClipBuilder(sh, "Run3", "ModColossusRun3").Loop().Build() };

            // The same fist slot fires twice, at frames 2 and 4, with 45 each time.
            var fists = Kit.Melee(sh, "Fists", "ModColossusFists", voice,
                2f, fist, 45f, 4f, fist, 45f).Build();
            // Rear chains Fall, Prone and GetUp after its own frames; facing is freed and
            // VhToppleShadow raised with the voice at frame 0, and input is locked at frame 3.
            var rearClip = new ClipBuilder(sh, "Rear", "ModColossusTopple").Once()
                .Then("Fall", 1).Then("Prone", 2).Then("GetUp", 1)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(0, "VhToppleShadow").EvO(0, "AnimSound", voice, 0f)
                .Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimInputOff");
            // rearClip is still a builder at this point; Build is called inside the SetSpecial
            // call below, after this last event has been appended.
            rearClip.Ev(5, "VhToppleLand").Ev(-1, "AnimRun");

            ats.Clear();
            ats.Add(Kit.Attack(nurl, fists, 1f, 14f, 30f, -1f));
            Kit.SetSpecial(p, Kit.Attack(rear, rearClip.Build(),
                default(float), 12f, 34f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 11f);
        }

        private static void PyreWardenKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var heft = ats[0];
            var feed = Kit.Special(p) ?? heft;
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            // The smash is a single slot at 23.9 out, not flagged as melee.
            int smash = Kit.AddEffect(p, VhorrulFx.CenserSmash, false, false,
                23.9f, 0.01f);
            // AimReach adjusts the smash slot with 5 and 5 immediately after it is added and
            // before any clip refers to it.
            Kit.AimReach(p, smash, 5f, 5f);
            var smashClip = new ClipBuilder(sh, "Smash", "ModVhWardenSmash").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(4, "AnimAttack", smash).EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            // Stoke fires no slot of its own; it stops the warden and raises VhStoke with the
            // voice on frame 4.
            var stokeClip = new ClipBuilder(sh, "Stoke", "ModVhWardenStoke").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(4, "VhStoke").EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun")
                .Build();

            ats.Clear();
            ats.Add(Kit.Attack(heft, smashClip, 1.6f, 10f, 30f));
            Kit.EnableSpecial(p, Kit.Attack(feed, stokeClip,
                0f, 0f, 80f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 17.6f);
        }
        private static void RendererKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var stir = ats[0];
            var boil = Kit.Special(p) ?? stir;
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            // Three slots: thrust for the stir attack, ride for the wave laid during the boil and
            // swing for the blow that ends it.
            int thrust = Kit.AddEffect(p, VhorrulFx.LadleFan, true, true,
                29f, 14.5f);
            int ride = Kit.AddEffect(p, VhorrulFx.BoilWave, false, false,
                17.4f, 11.6f);
            int swing = Kit.AddEffect(p, VhorrulFx.LadleSwing, true, true,
                20.3f, 14.5f);
            // Stir is a single melee thrust at frame 3; in the boil clip below, the ride wave,
            // VhRide and a 112 move all start on frame 3, the stop and VhRideEnd come together on
            // frame 12, and the swing fires on frame 14, so VhRide and VhRideEnd bracket the whole
            // move.
            var stirClip = Kit.Melee(sh, "Ladle", "ModVhRendererLadle", voice,
                3f, thrust, 0f).Build();
            // Ladle tip, then a ride on the broth, then the swing.
            var boilClip = new ClipBuilder(sh, "Tip", "ModVhRendererBoil").Once()
                .Then("Ride", 2)
                .Then("Swing", 1)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(3, "AnimAttack", ride).EvO(3, "AnimSound", voice, 0f)
                .Ev(3, "VhRide").EvF(3, "AnimMove", 112f, 0f)
                .Ev(12, "AnimMoveStop").Ev(12, "VhRideEnd")
                .Ev(14, "AnimAttack", swing)
                .Ev(-1, "AnimRun").Build();

            ats.Clear();
            ats.Add(Kit.Attack(stir, stirClip, 1.4f, 14f, 34f));
            Kit.EnableSpecial(p, Kit.Attack(boil, boilClip,
                0f, 20f, 80f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 14.5f);
        }

        private static void WickHagKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var hex = ats[0];
            var poppet = Kit.Special(p) ?? hex;
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            // The hex is one ranged flame fired on frame 3 of the shot clip.
            int flame = Kit.AddEffect(p, VhorrulFx.HexFlame, false, false,
                13.9f, 11.6f);
            var hexClip = Kit.Shot(sh, "Hex", "ModVhHagHex", 3, voice,
                0f, flame).Build();

            // Poppet fires no slot; it only raises VhPoppet on frame 4, and the hero's own attacks
            // later reach VhPoppetFx.HeroStruck through OnAttackSpawned.
            var poppetClip = new ClipBuilder(sh, "Poppet", "ModVhHagPoppet").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(4, "VhPoppet")
                .EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();

            ats.Clear();
            ats.Add(Kit.Attack(hex, hexClip, 1.3f, 40f, 100f, 30f));
            Kit.EnableSpecial(p, Kit.Attack(poppet, poppetClip,
                0f, 30f, 120f, 25f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 11.6f);
        }

        private static void CandleWyrmKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var bite = ats[0];
            var coil = Kit.Special(p) ?? bite;
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            int strike = Kit.AddEffect(p, VhorrulFx.WyrmStrike, true, true,
                25.1f, 6.8f);

            // The strike fires on frame 3, one frame after input is locked on frame 2.
            var biteClip = new ClipBuilder(sh, "Strike", "ModVhWyrmStrike").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(3, "AnimAttack", strike).EvO(3, "AnimSound", voice, 0f).Ev(-1, "AnimRun")
                .Build();
            // Coil locks input, raises VhCoil and plays the voice all on frame 0, then returns to
            // running; the looping coil and swim clips are stored on WyrmCoil statics below.
            var coilClip = new ClipBuilder(sh, "Coil", "ModVhWyrmCoil").Once()
                .Ev(0, "AnimInputOff").Ev(0, "VhCoil")
                .EvO(0, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            WyrmCoil.CoilLoop = new ClipBuilder(sh, "Coil", "ModVhWyrmCoilLoop")
                .Loop().Build();
            WyrmCoil.WyrmSwim = new ClipBuilder(sh, "Swim", "ModVhWyrmSwim").Loop().Build();
            WyrmCoil.WyrmSwimRun = new ClipBuilder(sh, "SwimRun", "ModVhWyrmSwimRun")
                .Loop().Build();

            ats.Clear();
            ats.Add(Kit.Attack(bite, biteClip, 1.2f, 16f, 34f));
            Kit.EnableSpecial(p, Kit.Attack(coil, coilClip,
                0f, 10f, 70f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 11.4f);
        }

        private static void FuseScorpionKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var snap = ats[0];
            var sting = Kit.Special(p) ?? snap;
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            // The pinch slot backs the snap melee; the sting special fires no slot.
            int pinch = Kit.AddEffect(p, VhorrulFx.ScorpSnap, true, true,
                21.6f, 6.8f);
            var snapClip = Kit.Melee(sh, "Snap", "ModVhScorpSnap", voice,
                3f, pinch, 70f).Build();
            // Sting locks input on frame 2 and raises VhLightFuse with the voice on frame 3 in
            // place of an attack slot.
            var stingClip = new ClipBuilder(sh, "Sting", "ModVhScorpSting").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(3, "VhLightFuse").EvO(3, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();

            ats.Clear();
            ats.Add(Kit.Attack(snap, snapClip, 1f, 12f, 30f));
            Kit.EnableSpecial(p, Kit.Attack(sting, stingClip,
                0f, 30f, 110f, 20f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 8.1f);
        }

        private static void BroodMotherKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var slam = ats[0];
            var spit = Kit.Special(p) ?? slam;
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            // body is the slam hit and puddle a wax puddle at 18 out fired alongside it on frame
            // 3.
            int body = Kit.AddEffect(p, VhorrulFx.MotherSlam, true, true,
                16f, 4f);
            int puddle = Kit.AddEffect(p, VhorrulFx.WaxPuddle, false, false, 18f, 0.01f);
            var grubs = new List<int>();
            // Grublings spawn from the Body point at (14, 8), (-14, 8) and (0.01, -14); their
            // events on frame 4 carry 0, 0.08 and 0.16.
            foreach (var at in new[] { new Vector2(14f, 8f),
                                       new Vector2(-14f, 8f),
                                       new Vector2(0.01f, -14f) })
                grubs.Add(Kit.AddEffect(p, VhorrulFx.Grubling, false,
                    false, at.x, at.y, 0f, float.NaN, global::DamageEffectData.eSpawnPoint.Body));

            var slamClip = Kit.Melee(sh, "Slam", "ModVhBroodSlam", voice,
                    3f, body, 0f).Ev(3, "AnimAttack", puddle).Build();
            var spitBuilder = new ClipBuilder(sh, "Spit", "ModVhBroodSpit").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
            for (int i = 0; i < grubs.Count; i++)
                spitBuilder.Ev(4, "AnimAttack", grubs[i], i * 0.08f);
            var spitClip = spitBuilder.EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun")
                .Build();

            ats.Clear();
            ats.Add(Kit.Attack(slam, slamClip, 1.4f, 12f, 30f));
            Kit.EnableSpecial(p, Kit.Attack(spit, spitClip,
                0f, 20f, 130f, 25f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 8f);
        }

        private static void PyreTickKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var nip = ats[0];
            var lay = Kit.Special(p) ?? nip;
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            int bite = Kit.AddEffect(p, VhorrulFx.TickBite, true, true,
                19.6f, 12.6f);
            var drops = new List<int>();
            // Five drops at lateral -30 to 30 in steps of 15, each 19.6 out, the same first value
            // as the bite slot; the shot fires them all on frame 4 with 0.03.
            foreach (float lat in new[] { -30f, -15f, 0.01f, 15f, 30f })
                drops.Add(Kit.AddEffect(p, VhorrulFx.TickDrop, false, false,
                    19.6f, 1.4f, lat));

            var biteClip = Kit.Melee(sh, "Bite", "ModVhTickBite", voice,
                3f, bite, 75f).Build();
            var sprayClip = Kit.Shot(sh, "Spray", "ModVhTickSpray", 4, voice,
                0.03f, drops.ToArray()).Build();

            ats.Clear();
            ats.Add(Kit.Attack(nip, biteClip, 1.1f, 12f, 28f));
            // The spray is the special here, built on the base special or, without one, the nip
            // template.
            Kit.EnableSpecial(p, Kit.Attack(lay, sprayClip,
                0f, 15f, 60f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 11.2f);
        }
        private static void SeraphKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var lunge = ats[0];
            var smother = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            int thrust = Kit.AddEffect(p, VhorrulFx.SeraphLance, true, true,
                20.2f, 16.7f);
            var lungeClip = Kit.Melee(sh, "Lance", "ModSeraphLance", voice,
                3f, thrust, 120f).Build();
            // Beat stops the seraph and raises VhSmother with the voice on frame 2; it fires no
            // slot.
            var beatClip = new ClipBuilder(sh, "Beat", "ModSeraphBeat").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(2, "VhSmother").EvO(2, "AnimSound", voice, 0f).Ev(-1, "AnimRun")
                .Build();

            ats.Clear();
            ats.Add(Kit.Attack(lunge, lungeClip, 1.3f, 18f, 40f));
            Kit.SetSpecial(p, Kit.Attack(smother, beatClip,
                0f, 0f, 70f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 16.7f);
        }

        private static void WraithKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var fling = ats[0];
            var take = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            // A single lantern orb, whose 23.2 is also the value this kit passes to Strike.Feet
            // below.
            int orb = Kit.AddEffect(p, VhorrulFx.LanternOrb, false, false, 23.2f, 26.1f);
            var throwClip = Kit.Shot(sh, "Swing", "ModWraithSwing", 3,
                    voice, 0f, orb).Build();
            // Take frees facing, locks input on frame 2 and raises VhTakeLight with the voice on
            // frame 3; the full-lantern loops below go to WraithLantern statics.
            var takeClip = new ClipBuilder(sh, "Take", "ModWraithTake").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(3, "VhTakeLight").EvO(3, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            WraithLantern.IdleFull = new ClipBuilder(sh, "IdleFull", "ModWraithIdleFull")
                .Loop().Build();
            WraithLantern.RunFull = new ClipBuilder(sh, "RunFull", "ModWraithRunFull")
                .Loop().Build();

            ats.Clear();
            ats.Add(Kit.Attack(fling, throwClip, 1.6f, 45f, 82f, 38f));
            Kit.SetSpecial(p, Kit.Attack(take, takeClip,
                0f, 10f, 46f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 23.2f);
        }

        private static void ChandelierKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var drip = ats[0];
            var flare = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            // The wheel flame sits at 0.01 out with 15 as its second value and fires on frame 2 of
            // the wheel clip.
            int flame = Kit.AddEffect(p, VhorrulFx.WheelFire, true, true, 0.01f, 15f);
            var slags = new List<int>();
            // Four globs at lateral 35, 145, -35 and -145, all at 0.01 out, fired on frame 5 with
            // events carrying 0, 0.01, 0.02 and 0.03.
            foreach (float lat in new float[] { 35f, 145f, -35f, -145f })
                slags.Add(Kit.AddEffect(p, VhorrulFx.WaxGlob, false, false,
                    0.01f, 1f, lat));

            var wheelClip = new ClipBuilder(sh, "Wheel", "ModChandelierWheel").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(2, "AnimAttack", flame).EvO(2, "AnimSound", voice, 0f);
            for (int i = 0; i < slags.Count; i++)
                wheelClip.Ev(5, "AnimAttack", slags[i], i * 0.01f);
            var wheel = wheelClip.Ev(-1, "AnimRun").Build();

            // Drip then Flare: VhDrip on frame 0 and VhFlare with the voice on frame 7; the high
            // idle and run loops go to ChandelierHang statics.
            var flareClip = new ClipBuilder(sh, "Drip", "ModChandelierDripFlare").Once()
                .Then("Flare", 1)
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(0, "VhDrip")
                .Ev(7, "VhFlare").EvO(7, "AnimSound", voice, 0f).Ev(-1, "AnimRun")
                .Build();
            ChandelierHang.IdleHigh = new ClipBuilder(sh, "IdleHigh", "ModChandelierIdleHigh")
                .Loop().Build();
            ChandelierHang.RunHigh = new ClipBuilder(sh, "RunHigh", "ModChandelierRunHigh")
                .Loop().Build();

            ats.Clear();
            // The wheel is the only attack and is built on the base attack template with 0 as its
            // second value.
            ats.Add(Kit.Attack(drip, wheel, 1.6f, 0f, 20f));
            Kit.SetSpecial(p, Kit.Attack(flare, flareClip,
                0f, 18f, 38f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 14f);
        }

        private static void ReliquaryKit(Player p, SpriteSheet sh)
        {
            var ats = Kit.Attacks(p);
            var knuckle = ats[0];
            var anoint = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int burst = Strike.Mark(p);

            var fans = new List<int>();
            // Three flames at -12, 0.01 and 12 for one attack and five at -24 to 24 in steps of 12
            // for the other, all from the same VotiveFlame values 6.7 and 17.9.
            foreach (float lat in new[] { -12f, 0.01f, 12f })
                fans.Add(Kit.AddEffect(p, VhorrulFx.VotiveFlame, false, false,
                    6.7f, 17.9f, lat));
            var mass = new List<int>();
            foreach (float lat in new[] { -24f, -12f, 0.01f, 12f, 24f })
                mass.Add(Kit.AddEffect(p, VhorrulFx.VotiveFlame, false, false,
                    6.7f, 17.9f, lat));

            var fanClip = Kit.Shot(sh, "Fan", "ModVhReliquaryFan", 2,
                    voice, 0.04f, fans.ToArray()).Build();
            var massClip = Kit.Shot(sh, "Fan", "ModVhReliquaryFan5", 2,
                    voice, 0.03f, mass.ToArray()).Build();
            var annointClip = new ClipBuilder(sh, "Anoint", "ModVhReliquaryAnoint").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(3, "VhAnoint")
                .EvO(3, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();

            // Both attacks share the knuckle template and identical numbers, so Random order
            // chooses only between the three-flame and the five-flame fan.
            ats.Clear();
            ats.Add(Kit.Attack(knuckle, fanClip, 1.5f, 40f, 100f, 32f));
            ats.Add(Kit.Attack(knuckle, massClip, 1.5f, 40f, 100f, 32f));
            Kit.SetSpecial(p, Kit.Attack(anoint, annointClip,
                0f, 0f, 140f, 30f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Random);
            Strike.Feet(p, burst, 17.9f);
        }

        /// <summary>Every Vhorrul monster leaves a pyre where it dies.</summary>
        private static void PyreOnDeath(GameObject go, Player p)
        {
            // Falls back to BurningPool when VhorrulFx.Pyre is null; the death spawn, the feet
            // marker and the hit splat are set per Player.
            Kit.AddDeathSpawn(p, VhorrulFx.Pyre ?? VhorrulFx.BurningPool);
            Strike.DeathAtFeet(p);
            GodArt.UseHitSplat(p, VhorrulFx.HitSplat);
        }

        /// <summary>The brood mother also leaves a grub brood on top of
        /// its pyre.</summary>
        private static void BroodOnDeath(GameObject go, Player p)
        {
            // The grub brood spawn is added first and the pyre spawn second, through PyreOnDeath,
            // which also applies the feet marker and hit splat the other monsters get.
            Kit.AddDeathSpawn(p, VhorrulFx.GrubBrood);
            PyreOnDeath(go, p);
        }

        /// <summary>
        /// startingMonsters names the three evolveCost 0 defs; these strings must match MonsterDef
        /// ids exactly.
        /// </summary>
        public static readonly GodDef God = new GodDef
        {
            name = "Vhorrul",
            text = "Dead burn as pyres, then wax",
            flavour = "The Tallow Saint burns\nthe dead and keeps the wax.",
            winText = "THE CANDLES GUTTER OUT",
            portraitArt = "DeityVhorrul",
            startingMonsters = new[] { "Wickling", "TallowGrub", "AshMoth" },
        };

        /// <summary>Builds the effects and the anoint indicator, registers each
        /// monster with its quirk and wax regeneration, builds and links the
        /// monsters, registers the god and hooks its portrait and spawned attacks.</summary>
        public static void Register()
        {
            // Runs before both monster loops, ahead of MonsterFactory.Build, which is handed the
            // defs whose kit and death methods read VhorrulFx members.
            VhorrulFx.Build();
            AnointInd = ModStatus.Indicator("ModIndVhAnoint", "FxVhAnoint");

            foreach (var def in Monsters)
            {
                // A fresh MonsterTraits per def: quirk(traits) adds to it in place and its return
                // value is ignored; Chandler, MothMatron, Candelabra, VhBroodMother and VhPyreTick
                // have no entry and get plain VhorrulMonster.
                var traits = new MonsterTraits();
                Func<MonsterTraits, MonsterTraits> quirk;
                if (Quirks.TryGetValue(def.id, out quirk))
                    quirk(traits);
                else
                    traits.Add<VhorrulMonster>();
                // The six Tallow ids get regenAt on top of their quirk; TallowGrub, for example,
                // ends up with both GrubGlide and wax regeneration, while Chandler gets
                // VhorrulMonster plus regeneration.
                if (Array.IndexOf(Tallow, def.id) >= 0)
                    traits.regenAt = WaxPuddleFx.HealsAt;
                // Traits are keyed by the def's PrefabName, not by its id.
                MonsterTraits.Register(def.PrefabName, traits);
            }
            // A separate second loop, so the traits for every def are registered before any def is
            // built; evolutions are linked only after every def has been built.
            foreach (var def in Monsters)
                MonsterFactory.Build(def);
            MonsterFactory.LinkEvolutions(Monsters);

            s_deity = DeityFactory.Register(God);
            // Called once the deity is registered and before the attack hook goes in.
            Strike.KeepAllScales();
            MonsterEvents.AttackSpawned += OnAttackSpawned;
            // prev captures whatever portrait lookup was installed earlier; the new lambda returns
            // the idol only for the Gold tier with this deity as the perk, and otherwise passes
            // the call to prev or yields null when there was none.
            var prev = SlotGods.PortraitFor;
            SlotGods.PortraitFor = (tier, perk) =>
                tier == SlotTier.Gold && perk != null && perk == s_deity
                    ? Idol() : prev?.Invoke(tier, perk);
        }

        /// <summary>The god's gold idol clip, loaded on first use.</summary>
        private static exSpriteAnimClip Idol()
        {
            // A null result is not cached, so the lookup is retried on the next call until
            // SlotArt.Clip returns a clip.
            if (s_idol == null)
                s_idol = SlotArt.Clip("DeityGoldIdolVhorrul", "Idle", true);
            return s_idol;
        }

        /// <summary>Attacks spawned by the hero go to the poppet watcher;
        /// those spawned by a Vhorrul monster go to its behaviour.</summary>
        private static void OnAttackSpawned(Player owner, GameObject fx,
            GameObject template)
        {
            // Spawns with no owner or no effect object are dropped before any lookup.
            if (owner == null || fx == null) return;
            // The owner counts as the hero when its GameObject is the one ModUtil.Hero returns;
            // the poppet watcher then gets the spawn position and nothing goes to a behaviour.
            if (owner.gameObject == ModUtil.Hero())
            {
                VhPoppetFx.HeroStruck(fx.transform.position);
                return;
            }
            // Owners without a VhorrulBehaviour, such as monsters from other gods, are ignored;
            // Vhorrul monsters receive both the spawned effect and the template it came from.
            var behaviour = owner.GetComponent<VhorrulBehaviour>();
            if (behaviour != null) behaviour.OnAttackSpawned(fx, template);
        }
    }
}
