/*
 * Registers the Vhorrul deity and its monster roster, and routes attack effects as they spawn.
 * Register must run once and in order. It builds the shared effects and the anoint indicator. It
 * then gives each monster prefab its trait set, builds every monster and links the evolutions.
 * Next it registers the deity, subscribes to attack-spawn events and wraps the altar-portrait
 * delegate. The kit methods all follow one pattern. Each reads the prefab's first attack and its
 * special, registers effect slots and builds clips whose frame events fire those slots. It then
 * refills the attack list and sets a special with its cooldown.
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
    /// <summary>
    /// All state here is static, so every kit call writes into fields shared by all monsters of
    /// that kind.
    /// </summary>
    public static class VhorrulPack
    {
        /// <summary>
        /// Stays null until Register assigns it from ModStatus.Indicator.
        /// </summary>
        public static StatusOverlayDef AnointInd;

        /// <summary>
        /// Walks from the hero to its Player component and then to the status manager. A null at
        /// any step gives false instead of throwing. A match is by status class, so any status
        /// whose m_class equals OnFire's counts.
        /// </summary>
        public static bool HeroBurning()
        {
            var h = ModUtil.Hero();
            var p = h != null ? h.GetComponent<Player>() : null;
            var sm = p != null ? p.GetStatusManager() : null;
            // The VhorrulFx.OnFire null test comes before reading m_class, so calling this before
            // VhorrulFx.Build returns false rather than throwing.
            return sm != null && VhorrulFx.OnFire != null && sm.GetHasStatusWithClass(VhorrulFx.OnFire.m_class);
        }

        /// <summary>
        /// Three tiers: the evolveCost 0 starters, the 2.5 middle forms and the 4.5 final forms.
        /// Final forms have no evolveTo. Every evolveTo entry names another id in this list; for
        /// example, Wickling leads to WaxenKnight and Chandler. The kit and customize values are
        /// static method groups, so they can be referenced here even though they are declared
        /// further down. VhBroodMother is the only entry whose death handler is BroodOnDeath.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            new MonsterDef {
                // Only VhAshSeraph and VhChandelier set art; the other entries leave it unset.
                id = "Wickling", basePrefab = "EnemyGiantRat_Fireball",
                health = 3.5f, speedMult = 1.05f, evolveCost = 0,
                evolveTo = new[] { "WaxenKnight", "Chandler" },
                kit = WicklingKit,
                customize = PyreOnDeath
            },
            new MonsterDef {
                id = "TallowGrub", basePrefab = "EnemyMushroom",
                health = 4.5f, evolveCost = 0,
                evolveTo = new[] { "VhWickworm", "VhTallowSow" },
                kit = GrubKit,
                customize = PyreOnDeath
            },
            new MonsterDef {
                id = "AshMoth", basePrefab = "EnemyFlyingEye_Dodge",
                health = 3, speedMult = 1.1f, evolveCost = 0,
                evolveTo = new[] { "MothMatron", "Candelabra" },
                kit = AshMothKit,
                customize = PyreOnDeath
            },
            new MonsterDef {
                id = "WaxenKnight", basePrefab = "EnemyOrc",
                health = 7f, evolveCost = 2.5f,
                evolveTo = new[] { "TallowColossus", "VhPyreWarden" },
                kit = WaxenKnightKit,
                customize = PyreOnDeath
            },
            new MonsterDef {
                id = "Chandler", basePrefab = "EnemySkeletonMage",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "VhRenderer", "VhWickHag" },
                kit = ChandlerKit,
                customize = PyreOnDeath
            },
            new MonsterDef {
                id = "VhWickworm", basePrefab = "EnemyDemonSnake",
                health = 6f, speedMult = 1.05f, evolveCost = 2.5f, damageMult = 1.2f,
                evolveTo = new[] { "VhCandleWyrm", "VhFuseScorpion" },
                kit = WickwormKit,
                customize = PyreOnDeath
            },
            new MonsterDef {
                id = "VhTallowSow", basePrefab = "EnemyBlobfish",
                health = 6.5f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "VhBroodMother", "VhPyreTick" },
                kit = SowKit,
                customize = PyreOnDeath
            },
            new MonsterDef {
                id = "MothMatron", basePrefab = "EnemyWildShaman",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.3f,
                evolveTo = new[] { "VhAshSeraph", "LanternWraith" },
                kit = MatronKit,
                customize = PyreOnDeath
            },
            new MonsterDef {
                id = "Candelabra", basePrefab = "EnemySkeletonPope",
                health = 7f, evolveCost = 2.5f, damageMult = 1.1f, speedMult = 0.85f,
                evolveTo = new[] { "VhChandelier", "VhReliquary" },
                kit = CandelabraKit,
                customize = PyreOnDeath
            },
            new MonsterDef {
                id = "TallowColossus", basePrefab = "EnemyTroll",
                health = 14f, evolveCost = 4.5f, damageMult = 0.9f,
                kit = ColossusKit, customize = PyreOnDeath
            },
            new MonsterDef {
                id = "VhPyreWarden", basePrefab = "EnemySkeletonGiantShield",
                health = 14f, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = PyreWardenKit, customize = PyreOnDeath
            },
            new MonsterDef {
                id = "VhRenderer", basePrefab = "EnemyGhoul",
                health = 13.5f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = RendererKit, customize = PyreOnDeath
            },
            new MonsterDef {
                id = "VhWickHag", basePrefab = "EnemyWitch",
                health = 12.5f, evolveCost = 4.5f, damageMult = 1.2f,
                kit = WickHagKit, customize = PyreOnDeath
            },
            new MonsterDef {
                id = "VhCandleWyrm", basePrefab = "EnemySmallDragon",
                health = 13.5f, speedMult = 0.9f, evolveCost = 4.5f,
                kit = CandleWyrmKit, customize = PyreOnDeath
            },
            new MonsterDef {
                id = "VhFuseScorpion", basePrefab = "EnemyScorpion",
                health = 13f, evolveCost = 4.5f,
                kit = FuseScorpionKit, customize = PyreOnDeath
            },
            new MonsterDef {
                id = "VhBroodMother", basePrefab = "EnemyGiantBlobfish",
                health = 14f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = BroodMotherKit, customize = BroodOnDeath
            },
            new MonsterDef {
                id = "VhPyreTick", basePrefab = "EnemyGiantSpider_SpitWebs",
                health = 13f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = PyreTickKit, customize = PyreOnDeath
            },
            new MonsterDef {
                id = "VhAshSeraph", art = "VhAshSeraph", basePrefab = "EnemyCapraDemon",
                health = 12.5f, evolveCost = 4.5f, damageMult = 1.1f,
                kit = SeraphKit, customize = PyreOnDeath
            },
            new MonsterDef {
                id = "LanternWraith", basePrefab = "EnemyPriestess",
                health = 12.5f, evolveCost = 4.5f, damageMult = 1.2f,
                kit = WraithKit, customize = PyreOnDeath
            },
            new MonsterDef {
                id = "VhChandelier", art = "VhChandelier", basePrefab = "EnemyDarkGuardian",
                health = 14f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.2f,
                kit = ChandelierKit, customize = PyreOnDeath
            },
            new MonsterDef {
                id = "VhReliquary", basePrefab = "EnemyFacelessShaman",
                health = 13f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 0.9f,
                kit = ReliquaryKit, customize = PyreOnDeath
            }
        };

        /// <summary>
        /// Register looks up each monster id here and calls the function on a new MonsterTraits. It
        /// ignores the return value and registers that same instance, so each entry works only
        /// through what Add does to the object it is given. Lookup is exact and case-sensitive.
        /// Chandler, MothMatron, Candelabra, VhBroodMother and VhPyreTick have no entry and get
        /// VhorrulMonster instead.
        /// </summary>
        static readonly Dictionary<string, Func<MonsterTraits, MonsterTraits>> Quirks =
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
            { "VhReliquary", t => t.Add<ReliquaryAnoint>() }
        };

        /// <summary>
        /// Ids matched by Array.IndexOf, so exact and case-sensitive, to receive regenAt =
        /// WaxPuddleFx.HealsAt. Membership here is separate from Quirks. TallowGrub gets both
        /// GrubGlide and regenAt, and VhBroodMother gets both VhorrulMonster and regenAt.
        /// </summary>
        static readonly string[] Tallow =
        {
            "TallowGrub", "Chandler", "TallowColossus", "VhTallowSow", "VhBroodMother", "VhRenderer"
        };

        /// <summary>
        /// The three startingMonsters are exactly the evolveCost 0 forms at the head of Monsters.
        /// The "\n" in flavour splits the text over two lines.
        /// </summary>
        public static readonly GodDef God = new GodDef
        {
            name = "Vhorrul",
            text = "Dead burn as pyres, then wax",
            flavour = "The Tallow Saint burns\nthe dead and keeps the wax.",
            winText = "THE CANDLES GUTTER OUT",
            portraitArt = "DeityVhorrul",
            startingMonsters = new[] { "Wickling", "TallowGrub", "AshMoth" }
        };

        /// <summary>
        /// Set once by Register from DeityFactory.Register. The portrait delegate compares offered
        /// perks against it.
        /// </summary>
        static Deity s_deity;
        /// <summary>
        /// Cached idol clip. Idol fills it on the first request, not during Register.
        /// </summary>
        static exSpriteAnimClip s_idol;

        /// <summary>
        /// Has to be called exactly once. A second call would subscribe OnAttackSpawned again and
        /// wrap the portrait delegate around the wrapper this call installed.
        /// </summary>
        public static void Register()
        {
            // Runs first because the kits, death handlers and HeroBurning all read VhorrulFx
            // fields.
            VhorrulFx.Build();
            AnointInd = ModStatus.Indicator("ModIndVhAnoint", "FxVhAnoint", "Loop", 1f, OverlayAt.Chest);
            foreach (var m in Monsters)
            {
                // Each monster gets its own MonsterTraits. A shared instance would let one
                // monster's quirk or regenAt reach another.
                var t = new MonsterTraits();
                Func<MonsterTraits, MonsterTraits> q;
                // With no quirk the traits fall back to plain VhorrulMonster behaviour.
                if (Quirks.TryGetValue(m.id, out q)) q(t);
                else t.Add<VhorrulMonster>();
                // Checked after the quirk, so regenAt is set on top of whichever behaviour was
                // added.
                if (Array.IndexOf(Tallow, m.id) >= 0)
                    t.regenAt = WaxPuddleFx.HealsAt;

                // Keyed by the definition's PrefabName rather than its id.
                MonsterTraits.Register(m.PrefabName, t);
            }
            // All trait sets are registered in the first loop before any MonsterFactory.Build call
            // in this second loop.
            foreach (var m in Monsters) MonsterFactory.Build(m);
            // Runs after every monster is built, because many evolveTo names point to entries
            // later in the list.
            MonsterFactory.LinkEvolutions(Monsters);
            s_deity = DeityFactory.Register(God);

            Strike.KeepAllScales();
            MonsterEvents.AttackSpawned += OnAttackSpawned;

            // Captures whatever portrait function was installed before, so other content keeps its
            // portraits. For example, an AltarOffering slot whose perk is this deity gets the
            // idol. The same tier with another deity, or any other tier, goes to prev, and to null
            // if nothing was installed.
            var prev = SlotGods.PortraitFor;
            // The perk != null test stops a null perk from matching if s_deity itself is null.
            SlotGods.PortraitFor = (tier, perk) =>
                tier == SlotTier.AltarOffering && perk != null && perk == s_deity
                    ? Idol() : prev != null ? prev(tier, perk) : null;
        }

        /// <summary>
        /// Built lazily on first request. If SlotArt.Clip returns null the field stays null, and
        /// the build is tried again on the next call.
        /// </summary>
        static exSpriteAnimClip Idol()
        {
            if (s_idol == null)
                s_idol = SlotArt.Clip("DeityGoldIdolVhorrul", "Idle", true);
            return s_idol;
        }

        /// <summary>
        /// Runs for every spawned attack effect. Attacks from the hero go to VhPoppetFx.HeroStruck
        /// at the effect's position and stop there. Attacks from other owners reach their
        /// VhorrulBehaviour, if they have one.
        /// </summary>
        static void OnAttackSpawned(Player owner, GameObject fx, GameObject template)
        {
            if (owner == null || fx == null) return;
            // Identity test against the hero's GameObject. The hero never reaches the behaviour
            // branch, even if it carries a VhorrulBehaviour.
            if (owner.gameObject == ModUtil.Hero())
            {
                VhPoppetFx.HeroStruck(fx.transform.position);
                return;
            }
            // Unity's GetComponent also returns components derived from VhorrulBehaviour. Owners
            // without one are ignored.
            var b = owner.GetComponent<VhorrulBehaviour>();
            if (b != null) b.OnAttackSpawned(fx, template);
        }

        // ---- kits ----

        static void WicklingKit(Player p, SpriteSheet sh)
        {
            // attacks is the monster's live attack list. Element 0 is read before attacks.Clear(),
            // so it survives as the base for every new Kit.Attack. An empty list would throw here.
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var bite = Kit.Effects(p)[0];
            // The index from Strike.Mark is handed to Strike.Feet at the end of the kit, together
            // with this monster's number (6 here).
            int mark = Strike.Mark(p);
            // Both hit effects are copied from the prefab's first effect, and they sit at
            // different forward offsets: 10 for the bite and 4 for the dash.
            int wick = Kit.AddEffect(p, VhorrulFx.WickBite, true, destroyOnAnimEnd: true, offsetX: 10f, offsetY: 6f, like: bite);
            int dash = Kit.AddEffect(p, VhorrulFx.WickDashHit, true, destroyOnAnimEnd: true, offsetX: 4f, offsetY: 6f, like: bite);
            int trail = Kit.AddEffect(p, VhorrulFx.WickDashTrail, true, destroyOnAnimEnd: true);

            // Input is off from frame 0. The bite moves forward at frame 1 and fires the wick slot
            // with the voice at frame 3. Movement stops at frame 4.
            var bite1 = new ClipBuilder(sh, "Bite", "ModWicklingBite").Once()
                .Ev(0, "AnimInputOff").EvF(1, "AnimMoveStick", 85f).Ev(3, "AnimAttack", wick).EvO(3, "AnimSound", voice)
                .Ev(4, "AnimMoveStop").Ev(5, "AnimRun").Build();
            // Facing stays free at frame 0. From frame 2 input is off, collision is off and the
            // monster moves at 330 while the dash hit and trail spawn together. Movement stops and
            // collision returns at frame 6. VhGutter fires at frame 7, after collision is back.
            var bite2 = new ClipBuilder(sh, "Dash", "ModWicklingDash").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(2, "AnimMove", 330f).Ev(2, "AnimCollideOff").Ev(2, "AnimAttack", dash).Ev(2, "AnimAttack", trail)
                .EvO(2, "AnimSound", voice)
                .Ev(6, "AnimMoveStop").Ev(6, "AnimCollideOn")
                .Ev(7, "VhGutter").Ev(-1, "AnimRun").Build();

            // Static clips, rebuilt on every WicklingKit call and shared by every WicklingRelight.
            // The last call's clips are the ones in use.
            WicklingRelight.IdleOut = new ClipBuilder(sh, "IdleOut", "ModWicklingIdleOut").Loop().Build();
            WicklingRelight.RunOut = new ClipBuilder(sh, "RunOut", "ModWicklingRunOut").Loop().Build();
            WicklingRelight.IdleHot = new ClipBuilder(sh, "IdleHot", "ModWicklingIdleHot").Loop().Build();
            WicklingRelight.RunHot = new ClipBuilder(sh, "RunHot", "ModWicklingRunHot").Loop().Build();

            // The list now holds one attack: the bite clip built from the saved base attack. The
            // dash becomes the special with a 5.5 cooldown.
            attacks.Clear();
            attacks.Add(Kit.Attack(attack, bite1, 1.2f, 14f, 30f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, bite2, 0f, 25f, 66f), 5.5f);
            Strike.Feet(p, mark, 6f);
        }

        static void GrubKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // Neither slot is attached or ended with the clip. The upwell sits almost on the monster, at
            // x 0.01 and y 4, for the Rise clip to fire.
            int spit = Kit.AddEffect(p, VhorrulFx.WaxGlob, offsetX: 12f, offsetY: 1f);
            int up = Kit.AddEffect(p, VhorrulFx.Upwell, offsetX: 0.01f, offsetY: 4f);

            // The spit fires at frame 3, and in the same frame AddImpulseForwards receives -40.
            var clip = Kit.Shot(sh, "Spit", "ModGrubSpit", 3, voice, 0f, spit)
                .EvF(3, "AddImpulseForwards", -40f).Build();
            // Invincibility starts at frame 0, collision goes off at frame 2 and the shadow fades
            // out at frame 3. VhGlide fires at frame 4 with input back on. Nothing in this clip
            // ends invincibility or restores collision or shadow. The Rise and Pop clips below
            // both set shadow alpha back to 1 and collision on.
            var glide = new ClipBuilder(sh, "Melt", "ModGrubMelt").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(0, "AnimStartInvincibility")
                .Ev(2, "AnimCollideOff").EvF(3, "AnimShadowAlpha", 0f)
                .Ev(4, "AnimInputOn").Ev(4, "VhGlide").Ev(-1, "AnimRun").Build();

            GrubGlide.Puddle = new ClipBuilder(sh, "Puddle", "ModGrubPuddle").Loop().Build();
            GrubGlide.Glide = new ClipBuilder(sh, "Glide", "ModGrubGlide").Loop().Build();
            // Rise restores shadow and collision at frame 2, in the same frame as the upwell
            // attack and the voice.
            GrubGlide.Rise = new ClipBuilder(sh, "Rise", "ModGrubRise").Once()
                .EvF(2, "AnimShadowAlpha", 1f).Ev(2, "AnimCollideOn").Ev(2, "AnimAttack", up)
                .EvO(2, "AnimSound", voice).Build();
            // Pop reuses the Rise frames with six explicit durations and restores shadow and
            // collision at frame 0, without the upwell attack.
            GrubGlide.Pop = new ClipBuilder(sh, "Rise", "ModGrubPop").Once()
                .Durations(0.05f, 0.05f, 0.06f, 0.08f, 0.1f, 0.1f)
                .EvF(0, "AnimShadowAlpha", 1f).Ev(0, "AnimCollideOn").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 1.3f, 45f, 80f, -1f, true));
            Kit.SetSpecial(p, Kit.Attack(special, glide, 0f, 0f, 110f), 4.5f);
            Strike.Feet(p, mark, 6f);
        }

        static void AshMothKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // AshPuff is registered twice, here and as rise, at different offsets. They are
            // separate slots with separate indices.
            int ash = Kit.AddEffect(p, VhorrulFx.AshPuff, offsetX: 7f, offsetY: 9f);
            int ember = Kit.AddEffect(p, VhorrulFx.EmberPuff, offsetX: 7f, offsetY: 9f);
            int dive = Kit.AddEffect(p, VhorrulFx.MothDive, true, destroyOnAnimEnd: true, offsetX: 3f, offsetY: 7f);
            int rise = Kit.AddEffect(p, VhorrulFx.AshPuff, offsetX: 4f, offsetY: 6f);

            // Builds a puff clip for a given slot, so the two attacks below differ only in the
            // effect they fire and in the clip name.
            Func<int, string, exSpriteAnimClip> puff = (slot, name) =>
                Kit.Shot(sh, "Puff", name, 3, voice, 0f, slot).EvF(3, "AddImpulseForwards", -30f).Build();
            // VhAimAtFlame fires at frame 1, before the dash starts at frame 2, and again at frame
            // 3 while moving at 230. The dive hit spawns at frame 2 and the ash rise at frame 5,
            // when movement stops.
            var dive1 = new ClipBuilder(sh, "Dive", "ModAshMothDive").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(1, "VhAimAtFlame")
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(2, "AnimMove", 230f).Ev(2, "AnimAttack", dive).EvO(2, "AnimSound", voice)
                .Ev(3, "VhAimAtFlame").Ev(5, "AnimMoveStop").Ev(5, "AnimAttack", rise).Ev(-1, "AnimRun").Build();

            MothDrawn.IdleGlow = new ClipBuilder(sh, "IdleGlow", "ModAshMothIdleGlow").Loop().Build();
            MothDrawn.RunGlow = new ClipBuilder(sh, "RunGlow", "ModAshMothRunGlow").Loop().Build();

            attacks.Clear();
            // Two attack entries with identical numbers. One fires ash and the other fires embers.
            attacks.Add(Kit.Attack(attack, puff(ash, "ModAshMothPuff"), 1.4f, 26f, 44f, 18f));
            attacks.Add(Kit.Attack(attack, puff(ember, "ModAshMothEmberPuff"), 1.4f, 26f, 44f, 18f));
            Kit.SetSpecial(p, Kit.Attack(special, dive1, 0f, 15f, 46f), 5f);
            Kit.Order(p);
            Strike.Feet(p, mark, 8f);
        }

        static void WaxenKnightKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int cut = Kit.AddEffect(p, VhorrulFx.KnightCut, true, destroyOnAnimEnd: true, offsetX: 10f, offsetY: 11f);
            int cut3 = Kit.AddEffect(p, VhorrulFx.KnightCut3, true, destroyOnAnimEnd: true, offsetX: 11f, offsetY: 9f);
            // Slot indices are kept in KnightKindle's static fields for it to read. Being static,
            // they hold the values from the most recent WaxenKnightKit call for every knight.
            KnightKindle.SpillSlot = Kit.AddEffect(p, VhorrulFx.WaxPuddle, offsetX: 18f, offsetY: 0.01f);
            KnightKindle.BurnSpillSlot = Kit.AddEffect(p, VhorrulFx.KindledSpill, offsetX: 18f, offsetY: 0.01f);
            // Both rings use SelfOrientedCenter instead of a forward offset.
            KnightKindle.RingSlot = Kit.AddEffect(p, VhorrulFx.SealRing, spawnPoint: DamageEffectData.eSpawnPoint.SelfOrientedCenter);
            KnightKindle.LitRingSlot = Kit.AddEffect(p, VhorrulFx.LitRing, spawnPoint: DamageEffectData.eSpawnPoint.SelfOrientedCenter);

            // 5f * 14f is 70 for the first two combo hits and 5f * 19f is 95 for the third. The
            // second hit passes null for the voice, so only the first and third cry out.
            var clip = Kit.Melee(sh, "Combo1", "ModKnightCombo1", voice, 2f, cut, 5f * 14f).Build();
            var combo2 = Kit.Melee(sh, "Combo2", "ModKnightCombo2", null, 2f, cut, 5f * 14f).Build();
            // The third hit also raises VhKnightSpill at frame 3.
            var combo3 = Kit.Melee(sh, "Combo3", "ModKnightCombo3", voice, 3f, cut3, 5f * 19f)
                .Ev(3, "VhKnightSpill").Build();
            // Invincibility lasts from frame 1 to frame 4. VhKnightRing fires in the same frame it
            // ends, together with the voice.
            var seal = new ClipBuilder(sh, "Seal", "ModKnightSeal").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(1, "AnimStartInvincibility")
                .Ev(4, "AnimStopInvincibility").Ev(4, "VhKnightRing").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 0.3f, 12f, 26f, -1f));
            attacks.Add(Kit.Attack(attack, combo2, 0.3f, 12f, 26f, -1f));
            // The third entry's first number, 1.5, is five times the 0.3 of the first two.
            attacks.Add(Kit.Attack(attack, combo3, 1.5f, 12f, 28f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, seal, 0f, 0f, 30f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.5f);
            Strike.Feet(p, mark, 9f);
        }

        static void ChandlerKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int glob = Kit.AddEffect(p, VhorrulFx.MoltenGlob, offsetX: 15.7f, offsetY: 1.1f);

            // Five WaxLine slots step 10 units forward from 15.7: x is 15.7, 25.7, 35.7, 45.7 and
            // 55.7 for i = 1 to 5, all at y 0.01.
            var lines = new List<int>();
            for (int i = 1; i <= 5; i++)
                lines.Add(Kit.AddEffect(p, VhorrulFx.WaxLine, offsetX: 15.7f + (i - 1) * 10f,
                    offsetY: 0.01f));

            var clip = Kit.Shot(sh, "Toss", "ModChandlerToss", 3, voice, 0f, glob).Build();
            // The side globs are angled -20 and 20. They are registered after the single toss clip
            // is built, and only the spill clip uses them.
            int side = Kit.AddEffect(p, VhorrulFx.MoltenGlob, offsetX: 15.7f, offsetY: 1.1f, angle: -20f);
            int side2 = Kit.AddEffect(p, VhorrulFx.MoltenGlob, offsetX: 15.7f, offsetY: 1.1f, angle: 20f);
            // The second toss reuses glob with no voice, at 1.15 speed.
            var toss2 = Kit.Shot(sh, "Toss", "ModChandlerToss2", 3, null, 0f, glob).Speed(1.15f).Build();
            // Spawns side, glob and side2 in that order with the 0.05 value, at 0.85 speed.
            var fan = Kit.Shot(sh, "Toss", "ModChandlerSpill", 3, voice, 0.05f, side, glob, side2).Speed(0.85f).Build();
            // Left unbuilt so the loop below can add one attack event per line. Build is called
            // when the special is set.
            var line = new ClipBuilder(sh, "Pour", "ModChandlerPour").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff").Ev(2, "VhNewLine").EvO(2, "AnimSound", voice);
            // All five lines fire at frame 2, staggered by i * 0.06: 0, 0.06, 0.12, 0.18 and 0.24.
            // The nearest line comes first and the farthest last.
            for (int i = 0; i < lines.Count; i++)
                line.Ev(2, "AnimAttack", lines[i], i * 0.06f);
            // AnimRun is added only after the loop, so it follows every line event.
            line.Ev(-1, "AnimRun");

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 0.4f, 40f, 66f, 32f));
            attacks.Add(Kit.Attack(attack, toss2, 0.4f, 40f, 66f, 32f));
            attacks.Add(Kit.Attack(attack, fan, 1.9f, 35f, 66f, 30f));
            Kit.SetSpecial(p, Kit.Attack(special, line.Build(), 0f, 25f, 66f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.6f);
            // Evaluates to 10.1.
            Strike.Feet(p, mark, 8.5f + 1.6f);
        }

        static void WickwormKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            // Falls back to the base attack when the prefab has no special. Kits with this
            // fallback turn their special on with EnableSpecial instead of SetSpecial.
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, VhorrulFx.WormBite, true, destroyOnAnimEnd: true, offsetX: 13f, offsetY: 4f);
            int road = Kit.AddEffect(p, VhorrulFx.WaxRoad, true);

            var clip = Kit.Melee(sh, "Bite", "ModVhWormBite", voice, 3f, bite, 80f).Build();
            var bite2 = Kit.Melee(sh, "Bite", "ModVhWormBite2", null, 3f, bite, 90f).Speed(1.1f).Build();
            int seam = Kit.AddEffect(p, VhorrulFx.BurningPool, offsetX: 16f, offsetY: 0.01f);
            // The trailing arguments come in threes, a frame, a slot and a number, as in the other
            // Melee calls. Here bite fires at frame 2 with 150 and at frame 4 with 40, and the
            // burning seam joins at frame 4 staggered by 0.05.
            var strikeC = Kit.Melee(sh, "Bite", "ModVhWormStrike", voice, 2f, bite, 150f, 4f, bite, 40f).Speed(0.9f)
                .Ev(4, "AnimAttack", seam, 0.05f).Build();
            // ModSprint receives 2, and the road effect spawns at frame 0 with the voice.
            var roadClip = new ClipBuilder(sh, "Road", "ModVhWormRoad").Once()
                .EvF(0, "ModSprint", 2f)
                .Ev(0, "AnimAttack", road).EvO(0, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            // WaxSwimmer's static clips, shared by every wickworm and replaced on each kit call.
            WaxSwimmer.SwimIdle = new ClipBuilder(sh, "Swim", "ModVhWormSwim").Loop().Build();
            WaxSwimmer.SwimRun = new ClipBuilder(sh, "SwimRun", "ModVhWormSwimRun").Loop().Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 0.35f, 10f, 30f));
            attacks.Add(Kit.Attack(attack, bite2, 0.35f, 10f, 32f));
            attacks.Add(Kit.Attack(attack, strikeC, 1.6f, 10f, 52f));
            Kit.EnableSpecial(p, Kit.Attack(special, roadClip, 0f, 20f, 140f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.55f);
            Strike.Feet(p, mark, 6f);
        }

        static void SowKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var eggs = new List<int>();
            // Three SowDrop slots at -14, 0.01 and 14 degrees from the same point.
            foreach (float a in new[] { -14f, 0.01f, 14f })
                eggs.Add(Kit.AddEffect(p, VhorrulFx.SowDrop, offsetX: 13f, offsetY: 7f, angle: a));
            var coats = new List<int>();
            // The coat slots sit at negative x (-10 and -13), on the side opposite the spray slots
            // at x 13.
            foreach (var o in new[] { new Vector2(-10f, 0.01f), new Vector2(-13f, 6f), new Vector2(-13f, -6f) })
                coats.Add(Kit.AddEffect(p, VhorrulFx.WaxEgg, offsetX: o.x, offsetY: o.y));

            // Fires all three egg slots at frame 3 with the 0.02 value.
            var spray = Kit.Shot(sh, "Spray", "ModVhSowSpray", 3, voice, 0.02f, eggs.ToArray()).Build();
            var drop = new List<int>();
            foreach (float a in new[] { -32f, -16f, 0.01f, 16f, 32f })
                drop.Add(Kit.AddEffect(p, VhorrulFx.SowDrop, offsetX: 13f, offsetY: 7f, angle: a));
            var spray2 = Kit.Shot(sh, "Spray", "ModVhSowSpray2", 3, null, 0.02f, eggs.ToArray()).Speed(1.15f).Build();
            // The finisher variant of SowDrop is built by FxKit.Finisher under the name
            // ModVhSowGob, with WaxPuddle among its arguments, and placed where the spray slots
            // sit.
            int gob = Kit.AddEffect(p, FxKit.Finisher(VhorrulFx.SowDrop, "ModVhSowGob",
                1.7f, 1.2f, null, 1f, VhorrulFx.WaxPuddle, 0.75f, null), offsetX: 13f, offsetY: 7f);
            var gush = Kit.Shot(sh, "Spray", "ModVhSowGush", 3, voice, 0f, gob).Speed(0.85f).Build();
            var greased = new ClipBuilder(sh, "Lay", "ModVhSowLay").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
            // The three coats fire at frame 4, staggered 0, 0.08 and 0.16.
            for (int i = 0; i < coats.Count; i++)
                greased.Ev(4, "AnimAttack", coats[i], i * 0.08f);
            greased.EvO(4, "AnimSound", voice).Ev(-1, "AnimRun");
            // SowGreased's static idle and run clips, overwritten on each kit call.
            SowGreased.IdleCoat = new ClipBuilder(sh, "IdleCoat", "ModVhSowIdleCoat").Loop().Build();
            SowGreased.RunCoat = new ClipBuilder(sh, "RunCoat", "ModVhSowRunCoat").Loop().Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, spray, 0.45f, 30f, 72f, 26f));
            attacks.Add(Kit.Attack(attack, spray2, 0.45f, 30f, 72f, 26f));
            attacks.Add(Kit.Attack(attack, gush, 2f, 25f, 66f, 26f));
            // This special call carries a fifth number, 20, like the other special calls that have
            // one.
            Kit.EnableSpecial(p, Kit.Attack(special, greased.Build(), 0f, 25f, 120f, 20f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.6f);
            Strike.Feet(p, mark, 6f);
        }

        static void MatronKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int rake = Kit.AddEffect(p, VhorrulFx.MatronRake, true, destroyOnAnimEnd: true, offsetX: 10.8f, offsetY: 9.7f);
            int ash = Kit.AddEffect(p, VhorrulFx.AshPuff, offsetX: 13f, offsetY: 7.6f);
            var embers = new List<int>();
            // Three ember slots at -40, 0.01 and 40 degrees, placed high at y 20.5.
            foreach (float a in new[] { -40f, 0.01f, 40f })
                embers.Add(Kit.AddEffect(p, VhorrulFx.EmberMoth, offsetX: 6.5f, offsetY: 20.5f, angle: a));

            // 5f * 16f is 80. The ash puff spawns at frame 3 alongside the rake.
            var clip = Kit.Melee(sh, "Rake", "ModMatronRake", voice, 2f, rake, 5f * 16f)
                .Ev(3, "AnimAttack", ash).Build();
            // VhFaceHero fires at frame 2, one frame before the embers launch.
            var lamp = new ClipBuilder(sh, "Lamp", "ModMatronLamp").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(2, "VhFaceHero");
            // The embers fire at frame 3, staggered 0, 0.06 and 0.12.
            for (int i = 0; i < embers.Count; i++)
                lamp.Ev(3, "AnimAttack", embers[i], i * 0.06f);
            lamp.EvO(3, "AnimSound", voice).Ev(-1, "AnimRun");

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 1.1f, 14f, 30f));
            Kit.SetSpecial(p, Kit.Attack(special, lamp.Build(), 0f, 30f, 110f, 25f), 6.5f);
            Kit.Order(p);
            Strike.Feet(p, mark, 13f);
        }

        static void CandelabraKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            var fan = new List<int>();
            // Five flame slots fanned at -30, -15, 0.01, 15 and 30 degrees.
            foreach (float a in new[] { -30f, -15f, 0.01f, 15f, 30f })
                fan.Add(Kit.AddEffect(p, VhorrulFx.CandelabraFlame, offsetX: 7f, offsetY: 17f, angle: a));
            // Passed positionally as false, false, x 7, y 17, -5 and 5, unlike the named-argument
            // calls around it.
            int fanMid = Kit.AddEffect(p, VhorrulFx.CandelabraFlame, false, false, 7f, 17f, -5f, 5f);

            var clip = Kit.Shot(sh, "Fan", "ModCandelabraFan", 3, voice, 0f, fan.ToArray()).Build();
            var fan2 = Kit.Shot(sh, "Fan", "ModCandelabraFan2", 3, null, 0f, fan.ToArray()).Speed(1.15f).Build();
            // Fires the same fanMid slot five times with the 0.08 value, at 0.85 speed.
            var proc = Kit.Shot(sh, "Fan", "ModCandelabraProcession", 3, voice, 0.08f, fanMid, fanMid, fanMid, fanMid, fanMid).Speed(0.85f).Build();
            // VhLightWax receives 40 at frame 1, together with the voice.
            var vigil = new ClipBuilder(sh, "Vigil", "ModCandelabraVigil").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").EvF(1, "VhLightWax", 40f).EvO(1, "AnimSound", voice);
            // For cd = 3, 5 and 7, VhFaceHero fires one frame early (2, 4 and 6) and fanMid fires
            // on cd. The vigil re-aims before each of its three shots.
            foreach (int cd in new[] { 3, 5, 7 })
                vigil.Ev(cd - 1, "VhFaceHero").Ev(cd, "AnimAttack", fanMid);
            vigil.Ev(-1, "AnimRun");

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 0.5f, 45f, 105f, 38f));
            attacks.Add(Kit.Attack(attack, fan2, 0.5f, 45f, 105f, 38f));
            attacks.Add(Kit.Attack(attack, proc, 2.2f, 45f, 110f, 38f));
            Kit.SetSpecial(p, Kit.Attack(special, vigil.Build(), 0f, 30f, 120f, 30f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.6f);
            Strike.Feet(p, mark, 15f);
        }

        static void ColossusKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int fist = Kit.AddEffect(p, VhorrulFx.ColossusFist, true, destroyOnAnimEnd: true, offsetX: 13.2f, offsetY: 13.2f);

            // Array sized to VhorrulFx.ToppleHit and stored in ColossusAccrete's static field. The
            // same array is filled below.
            var topple = ColossusAccrete.ToppleSlots = new int[VhorrulFx.ToppleHit.Length];
            for (int i = 0; i < topple.Length; i++)
                topple[i] = Kit.AddEffect(p, VhorrulFx.ToppleHit[i],
                    offsetX: (4f + (28f + 10f * i) * 0.5f) * 1.1f, offsetY: 6.6f);

            // Entry 0 is null, so only indices 1 to 3 hold idle clips. Runs has the same layout.
            ColossusAccrete.Idles = new exSpriteAnimClip[]
            {
                null,
                new ClipBuilder(sh, "Idle1", "ModColossusIdle1").Loop().Build(),
                new ClipBuilder(sh, "Idle2", "ModColossusIdle2").Loop().Build(),
                new ClipBuilder(sh, "Idle3", "ModColossusIdle3").Loop().Build()
            };
            ColossusAccrete.Runs = new exSpriteAnimClip[]
            {
                null,
                new ClipBuilder(sh, "Run1", "ModColossusRun1").Loop().Build(),
                new ClipBuilder(sh, "Run2", "ModColossusRun2").Loop().Build(),
                new ClipBuilder(sh, "Run3", "ModColossusRun3").Loop().Build()
            };
            // 3f * 15f is 45, and fist fires at frames 2 and 4.
            var fists = Kit.Melee(sh, "Fists", "ModColossusFists", voice, 2f, fist, 3f * 15f, 4f, fist, 3f * 15f).Build();
            // The second hit's first fist uses 55 instead of 45, at 1.1 speed.
            var fists2 = Kit.Melee(sh, "Fists", "ModColossusFists2", null, 2f, fist, 55f, 4f, fist, 3f * 15f).Speed(1.1f).Build();
            // A finisher copy of ColossusFist, built with the StatusDizzy status.
            int peg = Kit.AddEffect(p, FxKit.Finisher(VhorrulFx.ColossusFist, "ModVhColossusFistFloor",
                1f, 1.1f, FxFactory.GetStatus("StatusDizzy"), 1f, null), true, destroyOnAnimEnd: true, offsetX: 13.2f, offsetY: 13.2f);
            // Fist fires at frames 2, 4 and 9, and the peg finisher at frame 11. The clip repeats
            // twice at 1.25 speed.
            var fists3 = Kit.Melee(sh, "Fists", "ModColossusPound", voice, 2f, fist, 50f, 4f, fist, 40f,
                9f, fist, 50f, 11f, peg, 50f).Repeat(2).Speed(1.25f).Build();
            // Chains the Rear, Fall, Prone and GetUp animations, so the event frames count across
            // the combined sequence. VhToppleShadow and the voice fire at frame 0, input is cut at
            // frame 3 and VhToppleLand fires at frame 5.
            var topple2 = new ClipBuilder(sh, "Rear", "ModColossusTopple").Once()
                .Then("Fall", 1).Then("Prone", 2).Then("GetUp", 1)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(0, "VhToppleShadow").EvO(0, "AnimSound", voice)
                .Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimInputOff").Ev(5, "VhToppleLand").Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, fists, 0.4f, 14f, 32f, -1f));
            attacks.Add(Kit.Attack(attack, fists2, 0.4f, 14f, 34f, -1f));
            attacks.Add(Kit.Attack(attack, fists3, 1.6f, 14f, 42f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, topple2, 0f, 12f, 34f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.6f);
            Strike.Feet(p, mark, 11f);
        }

        static void PyreWardenKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // The slam sits 23.9 forward on the ground, and Kit.AimReach receives 5 and 5 for this
            // slot.
            int slam = Kit.AddEffect(p, VhorrulFx.CenserSmash, offsetX: 23.9f, offsetY: 0.01f);
            Kit.AimReach(p, slam, 5f, 5f);

            var clip = new ClipBuilder(sh, "Smash", "ModVhWardenSmash").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(4, "AnimAttack", slam).EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();

            // A second slam slot at x 48, used only by the heavy clip.
            int slam2 = Kit.AddEffect(p, VhorrulFx.CenserSmash, offsetX: 48f, offsetY: 0.01f);
            var fast = new ClipBuilder(sh, "Smash", "ModVhWardenSmash2").Once().Speed(1.1f)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(4, "AnimAttack", slam).Ev(-1, "AnimRun").Build();
            // At 0.85 speed the slam fires at frame 4, followed by the far slam2 staggered by
            // 0.18.
            var heavy = new ClipBuilder(sh, "Smash", "ModVhWardenEmbers").Once().Speed(0.85f)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(4, "AnimAttack", slam).Ev(4, "AnimAttack", slam2, 0.18f)
                .EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            // Input and movement stop at frame 0. VhStoke fires at frame 4 with the voice.
            var stoke = new ClipBuilder(sh, "Stoke", "ModVhWardenStoke").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(4, "VhStoke")
                .EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 0.45f, 10f, 34f));
            attacks.Add(Kit.Attack(attack, fast, 0.45f, 10f, 36f));
            attacks.Add(Kit.Attack(attack, heavy, 2.1f, 10f, 70f));
            Kit.EnableSpecial(p, Kit.Attack(special, stoke, 0f, 0f, 80f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.6f);
            Strike.Feet(p, mark, 17.6f);
        }

        static void RendererKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // Three slots: LadleFan at x 29, BoilWave at x 17.4 and LadleSwing at x 20.3.
            int peak = Kit.AddEffect(p, VhorrulFx.LadleFan, true, destroyOnAnimEnd: true, offsetX: 29f, offsetY: 14.5f);
            int foam = Kit.AddEffect(p, VhorrulFx.BoilWave, offsetX: 17.4f, offsetY: 11.6f);
            int rider = Kit.AddEffect(p, VhorrulFx.LadleSwing, true, destroyOnAnimEnd: true, offsetX: 20.3f, offsetY: 14.5f);

            // Passes 0 as its number, where the second ladle passes 20.
            var ladle = Kit.Melee(sh, "Ladle", "ModVhRendererLadle", voice, 3f, peak, 0f).Build();
            var ladle2 = Kit.Melee(sh, "Ladle", "ModVhRendererLadle2", null, 3f, peak, 20f).Speed(1.1f).Build();
            // 3f * 10f is 30 at frame 3, followed by the rider swing at frame 4 with 40.
            var ladle3 = Kit.Melee(sh, "Ladle", "ModVhRendererLadleSwing", voice, 3f, peak, 3f * 10f, 4f, rider, 40f).Speed(0.9f).Build();
            // Chains Tip, Ride and Swing. From frame 3 the foam spawns, VhRide fires and movement
            // runs at 112. Movement stops and VhRideEnd fires at frame 12, and the rider swing
            // lands at frame 14.
            var boil = new ClipBuilder(sh, "Tip", "ModVhRendererBoil").Once()
                .Then("Ride", 2).Then("Swing", 1)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(3, "AnimAttack", foam).EvO(3, "AnimSound", voice)
                .Ev(3, "VhRide").EvF(3, "AnimMove", 112f)
                .Ev(12, "AnimMoveStop").Ev(12, "VhRideEnd")
                .Ev(14, "AnimAttack", rider).Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, ladle, 0.45f, 14f, 36f));
            attacks.Add(Kit.Attack(attack, ladle2, 0.45f, 14f, 38f));
            attacks.Add(Kit.Attack(attack, ladle3, 1.9f, 14f, 44f));
            Kit.EnableSpecial(p, Kit.Attack(special, boil, 0f, 20f, 80f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.6f);
            Strike.Feet(p, mark, 14.5f);
        }

        static void WickHagKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int hex = Kit.AddEffect(p, VhorrulFx.HexFlame, offsetX: 13.9f, offsetY: 11.6f);

            var clip = Kit.Shot(sh, "Hex", "ModVhHagHex", 3, voice, 0f, hex).Build();
            Kit.AddEffect(p, VhorrulFx.HexFlame, offsetX: 13.9f, offsetY: 11.6f, angle: -16f);
            Kit.AddEffect(p, VhorrulFx.HexFlame, offsetX: 13.9f, offsetY: 11.6f, angle: 16f);
            var hex2 = Kit.Shot(sh, "Hex", "ModVhHagHex2", 3, null, 0f, hex).Speed(1.15f).Build();
            // A finisher copy of HexFlame named ModVhHexFlameGreat. Its arguments include
            // BurningPool and 24.
            int great = Kit.AddEffect(p, FxKit.Finisher(VhorrulFx.HexFlame, "ModVhHexFlameGreat",
                1.5f, 1.2f, null, 1f, null, 0.8f, VhorrulFx.BurningPool, 24f), offsetX: 13.9f, offsetY: 11.6f);
            var grand = Kit.Shot(sh, "Hex", "ModVhHagGreatHex", 3, voice, 0f, great).Speed(0.85f).Build();
            // Input and movement stop at frame 0. VhPoppet fires at frame 4 with the voice.
            var poppet = new ClipBuilder(sh, "Poppet", "ModVhHagPoppet").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(4, "VhPoppet")
                .EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 0.4f, 40f, 100f, 30f));
            attacks.Add(Kit.Attack(attack, hex2, 0.4f, 40f, 100f, 30f));
            attacks.Add(Kit.Attack(attack, grand, 1.8f, 40f, 95f, 30f));
            Kit.EnableSpecial(p, Kit.Attack(special, poppet, 0f, 30f, 120f, 25f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.6f);
            Strike.Feet(p, mark, 11.6f);
        }

        static void CandleWyrmKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int strike = Kit.AddEffect(p, VhorrulFx.WyrmStrike, true, destroyOnAnimEnd: true, offsetX: 25.1f, offsetY: 6.8f);

            // Built by hand rather than with Kit.Melee: free facing at frame 0, input cut at frame
            // 2 and the strike at frame 3.
            var clip = new ClipBuilder(sh, "Strike", "ModVhWyrmStrike").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(3, "AnimAttack", strike).EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            var strike2 = Kit.Melee(sh, "Strike", "ModVhWyrmStrike2", null, 3f, strike, 40f).Speed(1.1f).Build();
            // A finisher copy of WyrmStrike carrying the StatusOnFire status, at the same offset
            // as the plain strike.
            int wick = Kit.AddEffect(p, FxKit.Finisher(VhorrulFx.WyrmStrike, "ModVhWyrmStrikeWick",
                1f, 1.1f, FxFactory.GetStatus("StatusOnFire"), 1f, null), true, destroyOnAnimEnd: true, offsetX: 25.1f, offsetY: 6.8f);
            // 11f * 10f is 110 for the strike at frame 2, then the burning finisher at frame 4
            // with 40.
            var strike3 = Kit.Melee(sh, "Strike", "ModVhWyrmWick", voice, 2f, strike, 11f * 10f, 4f, wick, 40f).Speed(0.9f).Build();
            // VhCoil fires at frame 0 with input off, so the coil begins as soon as the clip
            // starts.
            var coil = new ClipBuilder(sh, "Coil", "ModVhWyrmCoil").Once()
                .Ev(0, "AnimInputOff").Ev(0, "VhCoil")
                .EvO(0, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            // WyrmCoil's three static clips, shared by every wyrm and overwritten per kit call.
            WyrmCoil.CoilLoop = new ClipBuilder(sh, "Coil", "ModVhWyrmCoilLoop").Loop().Build();
            WyrmCoil.WyrmSwim = new ClipBuilder(sh, "Swim", "ModVhWyrmSwim").Loop().Build();
            WyrmCoil.WyrmSwimRun = new ClipBuilder(sh, "SwimRun", "ModVhWyrmSwimRun").Loop().Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 0.4f, 16f, 36f));
            attacks.Add(Kit.Attack(attack, strike2, 0.4f, 16f, 38f));
            attacks.Add(Kit.Attack(attack, strike3, 1.7f, 16f, 54f));
            Kit.EnableSpecial(p, Kit.Attack(special, coil, 0f, 10f, 70f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.6f);
            Strike.Feet(p, mark, 11.4f);
        }

        static void FuseScorpionKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int snap = Kit.AddEffect(p, VhorrulFx.ScorpSnap, true, destroyOnAnimEnd: true, offsetX: 21.6f, offsetY: 6.8f);

            var clip = Kit.Melee(sh, "Snap", "ModVhScorpSnap", voice, 3f, snap, 70f).Build();
            var snap2 = Kit.Melee(sh, "Snap", "ModVhScorpSnap2", null, 3f, snap, 80f).Speed(1.1f).Build();
            // A finisher copy of ScorpSnap carrying the StatusPoisoned status.
            int venom = Kit.AddEffect(p, FxKit.Finisher(VhorrulFx.ScorpSnap, "ModVhScorpSnapVenom",
                1f, 1.1f, FxFactory.GetStatus("StatusPoisoned"), 1f, null), true, destroyOnAnimEnd: true, offsetX: 21.6f, offsetY: 6.8f);
            // The snap at frame 2 with 120, then the poison finisher at frame 4 with 30.
            var snap3 = Kit.Melee(sh, "Snap", "ModVhScorpPincer", voice, 2f, snap, 120f,
                4f, venom, 30f).Speed(0.9f).Build();
            // Free facing until frame 2. VhLightFuse fires at frame 3 with the voice.
            var cast = new ClipBuilder(sh, "Sting", "ModVhScorpSting").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(3, "VhLightFuse").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 0.35f, 12f, 32f));
            attacks.Add(Kit.Attack(attack, snap2, 0.35f, 12f, 34f));
            attacks.Add(Kit.Attack(attack, snap3, 1.5f, 12f, 50f));
            Kit.EnableSpecial(p, Kit.Attack(special, cast, 0f, 30f, 110f, 20f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.55f);
            Strike.Feet(p, mark, 8.1f);
        }

        static void BroodMotherKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int slam = Kit.AddEffect(p, VhorrulFx.MotherSlam, true, destroyOnAnimEnd: true, offsetX: 16f, offsetY: 4f);
            int spread = Kit.AddEffect(p, VhorrulFx.WaxPuddle, offsetX: 18f, offsetY: 0.01f);
            var grubs = new List<int>();
            // Three Grubling slots at (14, 8), (-14, 8) and (0.01, -14), spawned SelfOriented
            // rather than at a forward offset.
            foreach (var o in new[] { new Vector2(14f, 8f), new Vector2(-14f, 8f), new Vector2(0.01f, -14f) })
                grubs.Add(Kit.AddEffect(p, VhorrulFx.Grubling, offsetX: o.x, offsetY: o.y,
                    spawnPoint: DamageEffectData.eSpawnPoint.SelfOriented));

            // Every slam variant also spawns the spread puddle at frame 3.
            var slam1 = Kit.Melee(sh, "Slam", "ModVhBroodSlam", voice, 3f, slam, 0f).Ev(3, "AnimAttack", spread).Build();
            int spreadBig = Kit.AddEffect(p, VhorrulFx.WaxPuddle, offsetX: 38f, offsetY: 0.01f);
            var slam2 = Kit.Melee(sh, "Slam", "ModVhBroodSlam2", null, 3f, slam, 30f).Speed(1.1f).Ev(3, "AnimAttack", spread).Build();
            // The third slam adds the wider puddle at x 38, staggered 0.12 after the near one.
            var spill = Kit.Melee(sh, "Slam", "ModVhBroodSpill", voice, 3f, slam, 40f).Speed(0.85f)
                .Ev(3, "AnimAttack", spread).Ev(3, "AnimAttack", spreadBig, 0.12f).Build();
            var spit = new ClipBuilder(sh, "Spit", "ModVhBroodSpit").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
            // The three grublings fire at frame 4, staggered 0, 0.08 and 0.16.
            for (int i = 0; i < grubs.Count; i++)
                spit.Ev(4, "AnimAttack", grubs[i], i * 0.08f);
            spit.EvO(4, "AnimSound", voice).Ev(-1, "AnimRun");

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, slam1, 0.4f, 12f, 32f));
            attacks.Add(Kit.Attack(attack, slam2, 0.4f, 12f, 34f));
            attacks.Add(Kit.Attack(attack, spill, 1.9f, 12f, 46f));
            Kit.EnableSpecial(p, Kit.Attack(special, spit.Build(), 0f, 20f, 130f, 25f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.6f);
            Strike.Feet(p, mark, 8f);
        }

        static void PyreTickKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p) ?? attack;
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            int bite = Kit.AddEffect(p, VhorrulFx.TickBite, true, destroyOnAnimEnd: true, offsetX: 19.6f, offsetY: 12.6f);
            var burst = new List<int>();
            // Five drop slots at -30, -15, 0.01, 15 and 30 degrees, at ground height y 1.4.
            foreach (float a in new[] { -30f, -15f, 0.01f, 15f, 30f })
                burst.Add(Kit.AddEffect(p, VhorrulFx.TickDrop, offsetX: 19.6f, offsetY: 1.4f, angle: a));

            var clip = Kit.Melee(sh, "Bite", "ModVhTickBite", voice, 3f, bite, 75f).Build();
            var bite2 = Kit.Melee(sh, "Bite", "ModVhTickBite2", null, 3f, bite, 85f).Speed(1.1f).Build();
            // At frame 4 it fires only burst[1], burst[2] and burst[3], the middle three drops at
            // -15, 0.01 and 15 degrees.
            var strike = Kit.Melee(sh, "Bite", "ModVhTickBurst", voice, 3f, bite, 90f).Speed(0.9f)
                .Ev(4, "AnimAttack", burst[1]).Ev(4, "AnimAttack", burst[2]).Ev(4, "AnimAttack", burst[3]).Build();
            // The special fires all five drops at frame 4 with the 0.03 value.
            var spray = Kit.Shot(sh, "Spray", "ModVhTickSpray", 4, voice, 0.03f, burst.ToArray()).Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 0.35f, 12f, 30f));
            attacks.Add(Kit.Attack(attack, bite2, 0.35f, 12f, 32f));
            attacks.Add(Kit.Attack(attack, strike, 1.6f, 12f, 40f));
            Kit.EnableSpecial(p, Kit.Attack(special, spray, 0f, 15f, 60f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.55f);
            Strike.Feet(p, mark, 11.2f);
        }

        static void SeraphKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            int lance = Kit.AddEffect(p, VhorrulFx.SeraphLance, true, destroyOnAnimEnd: true, offsetX: 20.2f, offsetY: 16.7f);
            var clip = Kit.Melee(sh, "Lance", "ModSeraphLance", voice, 3f, lance, 120f).Build();
            var lance2 = Kit.Melee(sh, "Lance", "ModSeraphLance2", null, 3f, lance, 130f).Speed(1.1f).Build();
            // A finisher copy of SeraphLance carrying the StatusOnFire status.
            int wick = Kit.AddEffect(p, FxKit.Finisher(VhorrulFx.SeraphLance, "ModSeraphLancePyre",
                1f, 1.1f, FxFactory.GetStatus("StatusOnFire"), 1f, null), true, destroyOnAnimEnd: true, offsetX: 20.2f, offsetY: 16.7f);
            int pits = Kit.AddEffect(p, VhorrulFx.BurningPool, offsetX: 34f, offsetY: 0.01f);
            // The lance at frame 2 with 180, the burning finisher at frame 4 with 60, and the pool
            // at x 34 staggered 0.05 in the same frame.
            var charge = Kit.Melee(sh, "Lance", "ModSeraphCharge", voice, 2f, lance, 180f, 4f, wick, 60f).Speed(0.9f)
                .Ev(4, "AnimAttack", pits, 0.05f).Build();
            // Input and movement stop at frame 0. VhSmother fires at frame 2 with the voice.
            var smother = new ClipBuilder(sh, "Beat", "ModSeraphBeat").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(2, "VhSmother").EvO(2, "AnimSound", voice)
                .Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 0.4f, 18f, 42f));
            attacks.Add(Kit.Attack(attack, lance2, 0.4f, 18f, 44f));
            attacks.Add(Kit.Attack(attack, charge, 1.8f, 18f, 64f));
            Kit.SetSpecial(p, Kit.Attack(special, smother, 0f, 0f, 70f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.6f);
            Strike.Feet(p, mark, 16.7f);
        }

        static void WraithKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            int orb = Kit.AddEffect(p, VhorrulFx.LanternOrb, offsetX: 23.2f, offsetY: 26.1f);
            var clip = Kit.Shot(sh, "Swing", "ModWraithSwing", 3, voice, 0f, orb).Build();
            Kit.AddEffect(p, VhorrulFx.LanternOrb, offsetX: 23.2f, offsetY: 26.1f, angle: -18f);
            Kit.AddEffect(p, VhorrulFx.LanternOrb, offsetX: 23.2f, offsetY: 26.1f, angle: 18f);
            var swing2 = Kit.Shot(sh, "Swing", "ModWraithSwing2", 3, null, 0f, orb).Speed(1.15f).Build();
            // A finisher copy of LanternOrb built with ModStatus.Root.
            int soul = Kit.AddEffect(p, FxKit.Finisher(VhorrulFx.LanternOrb, "ModLanternOrbSoul",
                1.6f, 1.1f, ModStatus.Root, 1f, null, 0.7f, null), offsetX: 23.2f, offsetY: 26.1f);
            var swing3 = Kit.Shot(sh, "Swing", "ModWraithSoulSnare", 3, voice, 0f, soul).Speed(0.85f).Build();
            // Free facing until frame 2. VhTakeLight fires at frame 3.
            var take = new ClipBuilder(sh, "Take", "ModWraithTake").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(3, "VhTakeLight").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            // WraithLantern's static full-lantern clips, overwritten on each kit call.
            WraithLantern.IdleFull = new ClipBuilder(sh, "IdleFull", "ModWraithIdleFull").Loop().Build();
            WraithLantern.RunFull = new ClipBuilder(sh, "RunFull", "ModWraithRunFull").Loop().Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 0.45f, 45f, 82f, 38f));
            attacks.Add(Kit.Attack(attack, swing2, 0.45f, 45f, 82f, 38f));
            attacks.Add(Kit.Attack(attack, swing3, 2.1f, 40f, 82f, 38f));
            Kit.SetSpecial(p, Kit.Attack(special, take, 0f, 10f, 46f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Rear, 0.6f);
            Strike.Feet(p, mark, 23.2f);
        }

        static void ChandelierKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            // The wheel fire sits centred at x 0.01 and y 15 in front.
            int fire = Kit.AddEffect(p, VhorrulFx.WheelFire, true, destroyOnAnimEnd: true, offsetX: 0.01f, offsetY: 15f);
            var lights = new List<int>();
            // Four globs at 35, 145, -35 and -145 degrees, two forward-diagonal and two
            // backward-diagonal.
            foreach (float a in new[] { 35f, 145f, -35f, -145f })
                lights.Add(Kit.AddEffect(p, VhorrulFx.WaxGlob, offsetX: 0.01f, offsetY: 1f, angle: a));

            // Left unbuilt so the loop can add the glob events. Build is called when the list is
            // refilled.
            var flare = new ClipBuilder(sh, "Wheel", "ModChandelierWheel").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(2, "AnimAttack", fire)
                .EvO(2, "AnimSound", voice);
            // The fire spawns at frame 2, and the four globs follow at frame 5 staggered 0, 0.01,
            // 0.02 and 0.03.
            for (int i = 0; i < lights.Count; i++)
                flare.Ev(5, "AnimAttack", lights[i], i * 0.01f);
            flare.Ev(-1, "AnimRun");

            // Chains Drip and Flare. VhDrip fires at frame 0 and VhFlare with the voice at frame
            // 7.
            var drip = new ClipBuilder(sh, "Drip", "ModChandelierDripFlare").Once().Then("Flare", 1)
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(0, "VhDrip")
                .Ev(7, "VhFlare").EvO(7, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            ChandelierHang.IdleHigh = new ClipBuilder(sh, "IdleHigh", "ModChandelierIdleHigh").Loop().Build();
            ChandelierHang.RunHigh = new ClipBuilder(sh, "RunHigh", "ModChandelierRunHigh").Loop().Build();

            attacks.Clear();
            // The monster has a single attack, the flare.
            attacks.Add(Kit.Attack(attack, flare.Build(), 1.6f, 0f, 20f));
            Kit.SetSpecial(p, Kit.Attack(special, drip, 0f, 18f, 38f), 7.5f);
            Kit.Order(p);
            Strike.Feet(p, mark, 14f);
        }

        static void ReliquaryKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var attack = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);

            var tri = new List<int>();
            // Three votive flames at -12, 0.01 and 12 degrees. The five-flame set below widens
            // this to ±24.
            foreach (float a in new[] { -12f, 0.01f, 12f })
                tri.Add(Kit.AddEffect(p, VhorrulFx.VotiveFlame, offsetX: 6.7f, offsetY: 17.9f, angle: a));
            var penta = new List<int>();
            foreach (float a in new[] { -24f, -12f, 0.01f, 12f, 24f })
                penta.Add(Kit.AddEffect(p, VhorrulFx.VotiveFlame, offsetX: 6.7f, offsetY: 17.9f, angle: a));

            // Both fans fire at frame 2 and both are voiced. The three-flame fan uses 0.04 and the
            // five-flame fan 0.03.
            var clip = Kit.Shot(sh, "Fan", "ModVhReliquaryFan", 2, voice, 0.04f, tri.ToArray()).Build();
            var clip2 = Kit.Shot(sh, "Fan", "ModVhReliquaryFan5", 2, voice, 0.03f, penta.ToArray()).Build();
            // Input and movement stop at frame 0. VhAnoint fires at frame 3 with the voice.
            var anoint = new ClipBuilder(sh, "Anoint", "ModVhReliquaryAnoint").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(3, "VhAnoint")
                .EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();

            attacks.Clear();
            attacks.Add(Kit.Attack(attack, clip, 1.5f, 40f, 100f, 32f));
            attacks.Add(Kit.Attack(attack, clip2, 1.5f, 40f, 100f, 32f));
            Kit.SetSpecial(p, Kit.Attack(special, anoint, 0f, 0f, 140f, 30f), 7f);
            Kit.Order(p);
            Strike.Feet(p, mark, 17.9f);
        }

        /// <summary>
        /// Death handler for every monster except VhBroodMother. The death spawn is the Pyre
        /// effect, or BurningPool when Pyre is null. Then come the DeathAtFeet and HitSplat setup.
        /// </summary>
        static void PyreOnDeath(GameObject go, Player p)
        {
            Kit.AddDeathSpawn(p, VhorrulFx.Pyre ?? VhorrulFx.BurningPool);
            Strike.DeathAtFeet(p);
            GodArt.UseHitSplat(p, VhorrulFx.HitSplat);
        }

        /// <summary>
        /// Adds the GrubBrood death spawn first, then everything PyreOnDeath adds. The brood mother
        /// therefore registers two death spawns, GrubBrood before the pyre.
        /// </summary>
        static void BroodOnDeath(GameObject go, Player p)
        {
            Kit.AddDeathSpawn(p, VhorrulFx.GrubBrood);
            PyreOnDeath(go, p);
        }
    }
}
