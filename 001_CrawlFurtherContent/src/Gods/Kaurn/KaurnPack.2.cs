/*
 * Defines a god's content pack and registers it with the game: twenty-one monster definitions
 * forming a three-tier evolution tree, a map from monster ids to extra behaviour types, the god
 * record and two purchasable items. The static constructor only fills these tables; the kit
 * methods it stores take a Player and a SpriteSheet, rebuild that monster's attack list and
 * special from clips whose frame events name effect indices returned by Kit.AddEffect, and fire
 * string events such as KrnCharge and KrnDischarge. Several kits also place extra clips in static
 * fields of the behaviour types listed in Quirks. Register then builds effects, registers traits,
 * builds and links the monsters, hooks attack spawns, registers the god, wraps the portrait lookup
 * and adds the items.
 */
using CrawlFurther;
using CrawlFurther.Art;
using CrawlFurther.Content.Items;
using CrawlFurther.Gods;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// <summary>
    /// Every table is a static readonly field set once by the static constructor. Register is the
    /// only public entry point that hands them to the factories, and the private kit methods are
    /// reached only through the kit delegates stored in the monster defs.
    /// </summary>
    public static class KaurnPack
    {
        /// <summary>
        /// Entries are grouped by tier in list order: three starting monsters with evolveCost 0,
        /// six with 2.5 and twelve with 4.5. Each tier-one and tier-two entry names two ids of the
        /// next tier in evolveTo. Tier-three entries set no evolveTo. Every entry uses LeaveRod as
        /// its customize callback.
        /// </summary>
        public static readonly List<MonsterDef> Monsters;

        /// <summary>
        /// Maps a monster id to the single behaviour type that Register adds to that monster's
        /// traits. Seventeen of the twenty-one ids appear; RivetImp, AnvilSmith, WireGremlin and
        /// ArcLantern have no entry, so TryGetValue misses and they get no extra behaviour.
        /// </summary>
        private static readonly Dictionary<string, Type> Quirks;

        /// <summary>
        /// The god's name is the string the Gold-tier portrait override in Register compares
        /// against, and its starting monsters are exactly the three tier-one ids.
        /// </summary>
        public static readonly GodDef God;

        /// <summary>
        /// Two shop items. Register adds them to ItemRegistry only when another pack has built
        /// SpellWickwalk, but it always appends them to ItemPack.Items.
        /// </summary>
        public static readonly List<ItemDef> Items;

        /// <summary>
        /// Fields are filled in declaration order. The kits and LeaveRod are stored as method-group
        /// delegates and the item callbacks as anonymous delegates, so none of their bodies run
        /// here. Any KaurnFx field they use is read only when the game invokes them, not when this
        /// constructor runs.
        /// </summary>
        static KaurnPack() { Monsters = new List<MonsterDef>
            {
                new MonsterDef { id = "KrnRivetImp", art = "KrnRivetImp", basePrefab = "EnemyGnome", health = 4f, evolveCost = 0f,
                    evolveTo = new[] { "KrnAnvilSmith", "KrnWireGremlin" }, kit = ImpKit, customize = LeaveRod },
                new MonsterDef { id = "KrnSparkBeetle", art = "KrnSparkBeetle", basePrefab = "EnemyGiantRat_Fireball", health = 3.5f, evolveCost = 0f,
                    evolveTo = new[] { "KrnLodeHound", "KrnStormcaller" }, kit = BeetleKit, customize = LeaveRod },
                new MonsterDef { id = "KrnCoilWisp", art = "KrnCoilWisp", basePrefab = "EnemyFlyingEye_Dodge", health = 3f, evolveCost = 0f,
                    evolveTo = new[] { "KrnLeydenGolem", "KrnArcLantern" }, kit = WispKit, customize = LeaveRod },
                new MonsterDef { id = "KrnAnvilSmith", art = "KrnAnvilSmith", basePrefab = "EnemyOrc", health = 7f, speedMult = 0.9f, evolveCost = 2.5f,
                    evolveTo = new[] { "KrnForgeColossus", "KrnForgemaster" }, kit = SmithKit, customize = LeaveRod },
                new MonsterDef { id = "KrnStormcaller", art = "KrnStormcaller", basePrefab = "EnemyWitch", health = 6f, evolveCost = 2.5f, damageMult = 1.4f,
                    evolveTo = new[] { "KrnStormHerald", "KrnScarabMagus" }, kit = CallerKit, customize = LeaveRod },
                new MonsterDef { id = "KrnLodeHound", art = "KrnLodeHound", basePrefab = "EnemyRatman", health = 6f, evolveCost = 2.5f, damageMult = 1.4f,
                    evolveTo = new[] { "KrnThunderBull", "KrnPolarityWarg" }, kit = HoundKit, customize = LeaveRod },
                new MonsterDef { id = "KrnLeydenGolem", art = "KrnLeydenGolem", basePrefab = "EnemyWildShaman", health = 6.5f, speedMult = 0.85f,
                    evolveCost = 2.5f, damageMult = 1.3f, evolveTo = new[] { "KrnStormOrrery", "KrnVoltaicPile" }, kit = LeydenKit, customize = LeaveRod },
                new MonsterDef { id = "KrnWireGremlin", art = "KrnWireGremlin", basePrefab = "EnemyFlyingEyeBomber", health = 6.5f, evolveCost = 2.5f, damageMult = 1.4f,
                    evolveTo = new[] { "KrnWireWyvern", "KrnFuseSapper" }, kit = GremlinKit, customize = LeaveRod },
                new MonsterDef { id = "KrnArcLantern", art = "KrnArcLantern", basePrefab = "EnemyFlyingEye_Rapidfire", health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f,
                    evolveTo = new[] { "KrnTeslaSpire", "KrnStaticMoth" }, kit = LanternKit, customize = LeaveRod },

                new MonsterDef { id = "KrnForgeColossus", art = "KrnForgeColossus", basePrefab = "EnemyTroll", health = 14f, evolveCost = 4.5f, damageMult = 1.2f, kit = ColossusKit, customize = LeaveRod },
                new MonsterDef { id = "KrnStormHerald", art = "KrnStormHerald", basePrefab = "EnemyPriestess", health = 12.5f, evolveCost = 4.5f, damageMult = 1.2f, kit = HeraldKit, customize = LeaveRod },
                new MonsterDef { id = "KrnThunderBull", art = "KrnThunderBull", basePrefab = "EnemyMinotaur", health = 13.5f, evolveCost = 4.5f, damageMult = 0.9f, kit = BullKit, customize = LeaveRod },
                new MonsterDef { id = "KrnStormOrrery", art = "KrnStormOrrery", basePrefab = "EnemyFlyingEye_Red", health = 12.5f, evolveCost = 4.5f, damageMult = 1.2f, kit = OrreryKit, customize = LeaveRod },
                new MonsterDef { id = "KrnForgemaster", art = "KrnForgemaster", basePrefab = "EnemyCapraDemon", health = 14f, speedMult = 0.9f, evolveCost = 4.5f, kit = MasterKit, customize = LeaveRod },
                new MonsterDef { id = "KrnWireWyvern", art = "KrnWireWyvern", basePrefab = "EnemySmallDragon", health = 13f, evolveCost = 4.5f, damageMult = 1.1f, kit = WyvernKit, customize = LeaveRod },
                new MonsterDef { id = "KrnFuseSapper", art = "KrnFuseSapper", basePrefab = "EnemyGhoul", health = 12.5f, evolveCost = 4.5f, damageMult = 1.3f, kit = SapperKit, customize = LeaveRod },
                new MonsterDef { id = "KrnPolarityWarg", art = "KrnPolarityWarg", basePrefab = "EnemyEyelessBeast", health = 13f, evolveCost = 4.5f, damageMult = 0.9f, kit = WargKit, customize = LeaveRod },
                new MonsterDef { id = "KrnScarabMagus", art = "KrnScarabMagus", basePrefab = "EnemySkeletonPope", health = 12.5f, evolveCost = 4.5f, damageMult = 1.3f, kit = MagusKit, customize = LeaveRod },
                new MonsterDef { id = "KrnVoltaicPile", art = "KrnVoltaicPile", basePrefab = "EnemyDarkGuardian", health = 14f, speedMult = 0.85f, evolveCost = 4.5f, kit = PileKit, customize = LeaveRod },
                new MonsterDef { id = "KrnTeslaSpire", art = "KrnTeslaSpire", basePrefab = "EnemyBeholder", health = 12.5f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.3f, kit = SpireKit, customize = LeaveRod },
                new MonsterDef { id = "KrnStaticMoth", art = "KrnStaticMoth", basePrefab = "EnemyFlyingEyeBomber", health = 12.5f, evolveCost = 4.5f, damageMult = 1.2f, kit = MothKit, customize = LeaveRod },
            };
            // Only ids taken from Monsters are ever looked up, in Register, so the keys must match
            // those id strings exactly for a behaviour to attach.
            Quirks = new Dictionary<string, Type>
            {
                { "KrnSparkBeetle", typeof(BeetleOvercharge) }, { "KrnCoilWisp", typeof(WispRelay) },
                { "KrnLodeHound", typeof(HoundPolarity) }, { "KrnStormcaller", typeof(CallerStaticBuild) },
                { "KrnLeydenGolem", typeof(LeydenJar) }, { "KrnForgeColossus", typeof(ColossusOverheat) },
                { "KrnForgemaster", typeof(ForgemasterCollector) }, { "KrnWireWyvern", typeof(WyvernRide) },
                { "KrnFuseSapper", typeof(SapperCharges) }, { "KrnThunderBull", typeof(BullMomentum) },
                { "KrnPolarityWarg", typeof(WargMagnetize) }, { "KrnStormHerald", typeof(HeraldStorm) },
                { "KrnScarabMagus", typeof(MagusKindle) }, { "KrnStormOrrery", typeof(OrreryAlignment) },
                { "KrnVoltaicPile", typeof(PilePulse) }, { "KrnTeslaSpire", typeof(SpireRemote) },
                { "KrnStaticMoth", typeof(MothSparkFall) },
            };
            // The name "Kaurn" is the key matched against Deity.GetName() in the portrait
            // override, so renaming it here also changes which deity gets the gold idol art.
            God = new GodDef {
                name = "Kaurn", text = "Arcs between allies zap hero", flavour = "The forge is lit by lightning.\nMind the rods.",
                winText = "THE FORGE GOES COLD", portraitArt = "DeityKaurn", startingMonsters = new[] { "KrnRivetImp", "KrnSparkBeetle", "KrnCoilWisp" } };
            // Both customize callbacks receive the cloned item's GameObject and Powerup. They run
            // whenever the item is built, after KaurnFx.Build has had its chance to run in
            // Register.
            Items = new List<ItemDef>
            {
                new ItemDef { id = "SpellKrnChainSpark", cloneFrom = "SpellCycloneSummon", cost = 40f, group = "GroupSpellsPurchasable",
                    name = "Chain Spark", description = "Throw a spark that jumps from monster to monster", bubbleArt = "IconKrnChainSparkBubble",
                    customize = delegate (GameObject go, Powerup pu)
                    {
                        // Looks up the spell's special damage effects by field name through R.Get.
                        // The list is only written at index 0 below, and only after a Count check.
                        List<DamageEffectData> specialEffects = SpecialEffects(pu);
                        // Dresses the shared KaurnFx.HeroChainSpark object with the
                        // FxItemChainSpark Fly animation, looped, before it is handed to the
                        // spell.
                        ItemArt.Wear(KaurnFx.HeroChainSpark, "FxItemChainSpark", "Fly", true);
                        // Reuses ItemPack2.ChainJumpFlash when it is non-null. Otherwise it builds
                        // a new ModItemChainJump visual from the same sheet's Hit animation, not
                        // looped.
                        ItemArt.Puffs(KaurnFx.HeroChainSpark, ItemPack2.ChainJumpFlash ?? ItemArt.Visual("ModItemChainJump", "FxItemChainSpark", "Hit", false));
                        // The second check uses Unity's object truthiness, which is false for a
                        // null or destroyed object. With an empty list or no spark object, the
                        // cloned spell keeps its original first effect unchanged.
                        if (specialEffects.Count > 0 && KaurnFx.HeroChainSpark)
                            specialEffects[0].m_object = KaurnFx.HeroChainSpark;
                    } },
                new ItemDef { id = "ArtifactKrnLightningRod", cloneFrom = "ArtifactSpellbookTears", cost = 40f, group = "GroupArtifactsPurchasable",
                    name = "Lightning Rod", description = "A floating rod throws ball lightning at your foes",
                    bubbleArt = "IconKrnLightningRodBubble", hudArt = "IconKrnLightningRodHud",
                    customize = delegate (GameObject go, Powerup pu)
                    {
                        // Every later call in this callback dresses the object returned by
                        // ItemFixes.HeroCopy under the name ModKrnHeroRodBall, not
                        // KaurnFx.HeroBall itself.
                        GameObject o = ItemFixes.HeroCopy(KaurnFx.HeroBall, "ModKrnHeroRodBall");
                        ItemArt.Wear(o, "FxItemRodBall", "Fly", true);
                        ItemArt.Puffs(o, ItemArt.Visual("ModItemRodBallPop", "FxItemRodBall", "Pop"));
                        ItemFixes.AimAtMonsters(o, 220f);
                        // The ball is dressed, given its pop puffs and set to aim with 220f before
                        // Follower receives it. Follower also gets the item's own GameObject and
                        // Powerup, the FxItemTokenRod art, 8f and 170f.
                        ItemFixes.Follower(go, pu, "FxItemTokenRod", 8f, o, 170f);
                    } },
            };
        }

        /// <summary>
        /// Base for special clips: a one-shot builder whose frame 0 events switch input off and
        /// stop movement. It is returned unbuilt so callers can chain their own events and call
        /// Build. ColossusKit keeps it open across a loop before building.
        /// </summary>
        private static ClipBuilder Special(SpriteSheet sh, string anim, string clip) => new ClipBuilder(sh, anim, clip).Once().Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
        /// <summary>
        /// Returns null when the sheet has no animation of that name. The optional state clips
        /// stored on behaviour types can therefore be null for sheets that lack them.
        /// </summary>
        private static exSpriteAnimClip Looped(SpriteSheet sh, string anim, string clip) => sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Loop().Build() : null;
        /// <summary>
        /// Same null rule as Looped, but the clip plays once. It is used for the Colossus vent and
        /// the Wyvern burst.
        /// </summary>
        private static exSpriteAnimClip Once(SpriteSheet sh, string anim, string clip) => sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Once().Build() : null;

        /// <summary>
        /// Every kit follows one sequence. It reads the base prefab's first attack and special as
        /// templates, registers damage effects with Kit.AddEffect and keeps the returned indices,
        /// then builds clips whose frame events name those indices. Finally it clears the attack
        /// list, adds the new attacks, installs the special, sets the order and calls Strike.Feet.
        /// The templates are read into locals before attacks.Clear, so they still hold the original
        /// entries afterwards.
        /// </summary>
        private static void ImpKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData fist = attacks[0], special = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            // Strike.Mark is taken before any effect is added. The value is passed back at the end
            // to Strike.Feet along with this monster's own number, 10 here.
            int mark = Strike.Mark(p);
            int hurt = Kit.AddEffect(p, KaurnFx.ImpBonk, true, true, 12f, 4f);
            int charge = Kit.AddEffect(p, KaurnFx.HitFx, verticalFlip: false, horizontalFlip: false, 12f, 2f);
            var rivets = new List<int>();
            // Adds one Rivet effect for each of -18, 0.01 and 18, passed as the extra seventh
            // argument. All three indices go to the single Rivets shot, so one special fires three
            // rivets.
            foreach (float y in new[] { -18f, 0.01f, 18f })
                rivets.Add(Kit.AddEffect(p, KaurnFx.Rivet, verticalFlip: false, horizontalFlip: false, 10f, 12f, y));
            // The melee hit lands on frame 3 with the hurt effect and 30. The charge effect and
            // the KrnCharge event fire on that same frame.
            exSpriteAnimClip bonk = Kit.Melee(sh, "Bonk", "ModKrnImpBonk", voice, 3, hurt, 30)
                .Ev(3, "AnimAttack", charge).Ev(3, "KrnCharge").Build();
            exSpriteAnimClip rivet = Kit.Shot(sh, "Rivets", "ModKrnImpRivets", 3, voice, 0.03f, rivets.ToArray())
                .Ev(3, "KrnDischarge").Build();
            // After Clear, the monster has exactly one main attack. Any further attacks of the
            // base prefab are dropped.
            attacks.Clear(); attacks.Add(Kit.Attack(fist, bonk, 1.3f, 6f, 22));
            // The Rivets shot becomes the special through SetSpecial with 5.5f. This kit, like
            // most that use SetSpecial, does not guard against a null special template.
            Kit.SetSpecial(p, Kit.Attack(special, rivet, 0f, 24f, 72f, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 10f);
        }

        /// <summary>
        /// The main attack is a ranged zap. The special is a rush built by a local lambda, which is
        /// also reused for the overcharged rush stored on BeetleOvercharge.
        /// </summary>
        private static void BeetleKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData zap = attacks[0], special = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int box = Kit.AddEffect(p, KaurnFx.Zap, verticalFlip: false, horizontalFlip: false, 12f, 10f);
            // Both rush hit effects allow vertical and horizontal flips and use a zero first
            // offset, unlike the zap box.
            int whiff = Kit.AddEffect(p, KaurnFx.RushHit, verticalFlip: true, horizontalFlip: true, 0f, 5f);
            int whiffBig = Kit.AddEffect(p, KaurnFx.RushBig, verticalFlip: true, horizontalFlip: true, 0f, 7f);
            exSpriteAnimClip shot = Kit.Shot(sh, "Zap", "ModKrnBeetleZap", 3, voice, 0f, box)
                .Ev(3, "KrnCharge").Build();
            // Takes the animation name, the effect index to hit with and the event name to fire.
            // Frame 1 releases input, moves with 170f, hits and fires that event; frame 6 stops
            // movement. Rush passes whiff with KrnDischarge, and RushBig passes whiffBig with
            // KrnSpendSparks.
            Func<string, int, string, exSpriteAnimClip> rush = (anim, hit, spend) =>
                new ClipBuilder(sh, anim, "ModKrnBeetle" + anim).Once()
                .EvF(0, "AnimInputMultiplyFreeFace").Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .EvF(1, "AnimMove", 170f).Ev(1, "AnimAttack", hit).Ev(1, spend).EvO(1, "AnimSound", voice)
                .Ev(6, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(zap, shot, 1.4f, 28f, 70f, 22f));
            Kit.SetSpecial(p, Kit.Attack(special, rush("Rush", whiff, "KrnDischarge"),
                0f, 12f, 58f, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 9f);
            // RushBig is stored on BeetleOvercharge, not in the attack list. The charged idle and
            // run loops beside it may be null if the sheet lacks those animations.
            BeetleOvercharge.RushBig = rush("RushBig", whiffBig, "KrnSpendSparks");
            BeetleOvercharge.ChargedIdle = Looped(sh, "IdleCharged", "ModKrnBeetleIdleCharged");
            BeetleOvercharge.ChargedRun = Looped(sh, "RunCharged", "ModKrnBeetleRunCharged");
        }

        /// <summary>
        /// The main attack is a mote shot. The special is a pulse that spawns the ring effect onto
        /// the player with all offsets 0 and NaN.
        /// </summary>
        private static void WispKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData spark = attacks[0], pulse = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int mote = Kit.AddEffect(p, KaurnFx.Mote, verticalFlip: false, horizontalFlip: false, 7f, 9f);
            int ring = Kit.AddEffect(p, KaurnFx.Ring, verticalFlip: false, horizontalFlip: false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.ONTO_PLAYER);
            exSpriteAnimClip shot = Kit.Shot(sh, "Spark", "ModKrnWispSpark", 3, voice, 0f, mote).Ev(3, "KrnCharge").Build();
            exSpriteAnimClip high = Special(sh, "Pulse", "ModKrnWispPulse")
                .Ev(3, "AnimAttack", ring).Ev(3, "KrnDischarge").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(spark, shot, 1.5f, 45f, 110f, 35f));
            Kit.SetSpecial(p, Kit.Attack(pulse, high, 0f, 0f, 20f, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 9f);
            // The linked idle and run loops go to WispRelay and are null when the sheet lacks
            // IdleLinked or RunLinked.
            WispRelay.LinkedIdle = Looped(sh, "IdleLinked", "ModKrnWispIdleLinked");
            WispRelay.LinkedRun = Looped(sh, "RunLinked", "ModKrnWispRunLinked");
        }

        /// <summary>
        /// The hammer swing fires three effects on frame 3: smash through Melee, plus surge and
        /// charge. The special plants the rod with two effects spawned onto the player.
        /// </summary>
        private static void SmithKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData hammer = attacks[0], special = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int smash = Kit.AddEffect(p, KaurnFx.SmithSmash, verticalFlip: true, horizontalFlip: true, 18f, 4f);
            int surge = Kit.AddEffect(p, KaurnFx.Surge, verticalFlip: false, horizontalFlip: false, 20f, 3f);
            int charge = Kit.AddEffect(p, KaurnFx.HitFx, verticalFlip: false, horizontalFlip: false, 18f, 2f);
            int strike = Kit.AddEffect(p, KaurnFx.RodHot, verticalFlip: false, horizontalFlip: false, 11f, 0f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.ONTO_PLAYER);
            int spark = Kit.AddEffect(p, KaurnFx.HitFx, verticalFlip: false, horizontalFlip: false, 11f, 12f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.ONTO_PLAYER);
            exSpriteAnimClip swing = Kit.Melee(sh, "Hammer", "ModKrnSmithHammer", voice, 3, smash, 25)
                .Ev(3, "AnimAttack", surge).Ev(3, "AnimAttack", charge).Ev(3, "KrnCharge").Build();
            // Frame 4 fires ModGainPlates with 1. AnvilSmith is the one monster that Register
            // gives maxPlates = 1 along with plate effects, so this special and that trait belong
            // together.
            exSpriteAnimClip plant = Special(sh, "Plant", "ModKrnSmithPlant")
                .Ev(3, "AnimAttack", strike).Ev(3, "AnimAttack", spark).EvO(3, "AnimSound", voice)
                .Ev(4, "ModGainPlates", 1).Ev(4, "KrnDischarge").Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(hammer, swing, 1.5f, 8f, 30f));
            Kit.SetSpecial(p, Kit.Attack(special, plant, 0f, 0f, 80f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 10f);
        }

        /// <summary>
        /// Uses EnableSpecial rather than SetSpecial and guards the special template. The WireUp
        /// special is another shot, with the WireHook effect.
        /// </summary>
        private static void GremlinKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData staple = attacks[0], summon = Kit.Special(p);
            // When the base prefab has no special, the main attack template is reused, so
            // Kit.Attack still gets a non-null template. The other EnableSpecial kits below repeat
            // this fallback.
            if (summon == null) summon = staple;
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int box = Kit.AddEffect(p, KaurnFx.Staple, verticalFlip: false, horizontalFlip: false, 12f, 14f);
            int mark2 = Kit.AddEffect(p, KaurnFx.WireHook, verticalFlip: false, horizontalFlip: false, 10f, 15f);
            exSpriteAnimClip shot = Kit.Shot(sh, "Staple", "ModKrnGremlinStaple", 3, voice, 0f, box).Ev(3, "KrnCharge").Build();
            exSpriteAnimClip high = Kit.Shot(sh, "WireUp", "ModKrnGremlinWireUp", 3, voice, 0f, mark2).Ev(3, "KrnDischarge").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(staple, shot, 1.4f, 30f, 90f, 26f));
            Kit.EnableSpecial(p, Kit.Attack(summon, high, 0f, 25f, 92f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 14f);
        }

        /// <summary>
        /// Builds two main leap attacks from one event timeline and a howl special whose blue twin
        /// is kept on HoundPolarity.
        /// </summary>
        private static void HoundKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData bite = attacks[0], special = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bite2 = Kit.AddEffect(p, KaurnFx.HoundBite, verticalFlip: true, horizontalFlip: true, 18f, 13f);
            int sideA = Kit.AddEffect(p, KaurnFx.MagPull, verticalFlip: false, horizontalFlip: false, 0f, 0f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.ONTO_PLAYER);
            int sideB = Kit.AddEffect(p, KaurnFx.MagPush, verticalFlip: false, horizontalFlip: false, 0f, 0f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.ONTO_PLAYER);
            // Takes a builder rather than a name, so the same timeline can be applied to the Leap
            // and LeapBlue animations. Frame 2 moves with 190f, frame 3 bites and fires KrnCharge,
            // and frame 4 stops movement.
            Func<ClipBuilder, exSpriteAnimClip> leap = cb => cb.Once()
                .EvF(0, "AnimInputMultiplyFreeFace").Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .EvF(2, "AnimMove", 190f).Ev(3, "AnimAttack", bite2).Ev(3, "KrnCharge").EvO(3, "AnimSound", voice)
                .Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // Frame 2 spawns the given field effect and fires KrnDischarge. The loop adds four
            // KrnMagField events with 45f, one on each of frames 2 to 5, and frame 7 fires
            // KrnFlipCollar.
            Func<string, int, exSpriteAnimClip> howl = (anim, field) =>
            {
                var cb = Special(sh, anim, "ModKrnHound" + anim).Ev(2, "AnimAttack", field).Ev(2, "KrnDischarge").EvO(2, "AnimSound", voice);
                for (var i = 2; i <= 5; i++) cb.EvF(i, "KrnMagField", 45f);
                return cb.Ev(7, "KrnFlipCollar").Ev(-1, "AnimRun").Build();
            };
            attacks.Clear(); attacks.Add(Kit.Attack(bite, leap(new ClipBuilder(sh, "Leap", "ModKrnHoundLeap")), 1.3f, 10f, 46f));
            // Both leaps share the same numbers and template and differ only in animation, so the
            // attack list holds two entries for this monster.
            attacks.Add(Kit.Attack(bite, leap(new ClipBuilder(sh, "LeapBlue", "ModKrnHoundLeapBlue")), 1.3f, 10f, 46f));
            Kit.SetSpecial(p, Kit.Attack(special, howl("Howl", sideA), 0f, 30f, 110f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 11f);
            HoundPolarity.BlueIdle = Looped(sh, "IdleBlue", "ModKrnHoundIdleBlue");
            HoundPolarity.BlueRun = Looped(sh, "RunBlue", "ModKrnHoundRunBlue");
            // The blue howl uses the MagPush effect instead of MagPull and is stored on
            // HoundPolarity, not installed as the special.
            HoundPolarity.BlueHowl = howl("HowlBlue", sideB);
        }

        /// <summary>
        /// The main attack is an orb shot. The Build special adds no effect of its own; on frame 2
        /// it only fires KrnStaticBuild and KrnDischarge with the voice.
        /// </summary>
        private static void CallerKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData orb = attacks[0], special = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int box = Kit.AddEffect(p, KaurnFx.Ball, verticalFlip: false, horizontalFlip: false, 11f, 14f);
            exSpriteAnimClip shot = Kit.Shot(sh, "Orb", "ModKrnCallerOrb", 3, voice, 0f, box).Ev(3, "KrnCharge").Build();
            exSpriteAnimClip high = Special(sh, "Build", "ModKrnCallerBuild")
                .Ev(2, "KrnStaticBuild").Ev(2, "KrnDischarge").EvO(2, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(orb, shot, 1.5f, 50f, 130f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, high, 0f, 30f, 150f, 30f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 13f);
        }

        /// <summary>
        /// Two Jolt effects at -8 and 8 are passed to one shot with 0.04f. The ring special also
        /// fires KrnFillAllies on frame 4.
        /// </summary>
        private static void LeydenKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData jolt = attacks[0], special = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int mark2 = Kit.AddEffect(p, KaurnFx.Jolt, verticalFlip: false, horizontalFlip: false, 13f, 15f, -8f);
            int mark3 = Kit.AddEffect(p, KaurnFx.Jolt, verticalFlip: false, horizontalFlip: false, 13f, 15f, 8f);
            int ring = Kit.AddEffect(p, KaurnFx.Ring, verticalFlip: false, horizontalFlip: false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.ONTO_PLAYER);
            exSpriteAnimClip shot = Kit.Shot(sh, "Jolts", "ModKrnLeydenJolts", 3, voice, 0.04f, mark2, mark3).Ev(3, "KrnCharge").Build();
            exSpriteAnimClip high = Special(sh, "Ring", "ModKrnLeydenRing")
                .Ev(4, "AnimAttack", ring).Ev(4, "KrnDischarge").Ev(4, "KrnFillAllies").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(jolt, shot, 1.5f, 45f, 110f, 35f));
            Kit.SetSpecial(p, Kit.Attack(special, high, 0f, 0f, 70f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 14f);
            // Writes jar clips for indices 1 to 6 only, so JarIdle and JarRun need room for seven
            // entries. Slot 0 is never written by this kit.
            for (int i = 1; i <= 6; i++)
            {
                LeydenJar.JarIdle[i] = Looped(sh, "IdleJ" + i, "ModKrnLeydenIdleJ" + i);
                LeydenJar.JarRun[i] = Looped(sh, "RunJ" + i, "ModKrnLeydenRunJ" + i);
            }
        }

        /// <summary>
        /// The Field special spawns its effect ONTO_ATTACKING_MONSTER. The other ring-style effects
        /// in this pack spawn onto the player.
        /// </summary>
        private static void LanternKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData seek = attacks[0], special = Kit.Special(p);
            if (special == null) special = seek;
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int seeker = Kit.AddEffect(p, KaurnFx.Seeker, verticalFlip: false, horizontalFlip: false, 9f, 12f);
            int field = Kit.AddEffect(p, KaurnFx.Field, verticalFlip: false, horizontalFlip: false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.ONTO_ATTACKING_MONSTER);
            exSpriteAnimClip shot = Kit.Shot(sh, "Seek", "ModKrnLanternSeek", 3, voice, 0f, seeker).Ev(3, "KrnCharge").Build();
            exSpriteAnimClip high = Special(sh, "Field", "ModKrnLanternField")
                .Ev(4, "AnimAttack", field).Ev(4, "KrnDischarge").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(seek, shot, 1.6f, 45f, 140f, 40f));
            Kit.EnableSpecial(p, Kit.Attack(special, high, 0f, 30f, 140f, 30f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 12f);
        }

        /// <summary>
        /// The slam fires KrnHeat together with KrnCharge. The fence special fires KrnHeat again,
        /// and this kit also fills the overheat state clips.
        /// </summary>
        private static void ColossusKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData slam = attacks[0], special = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int quake = Kit.AddEffect(p, KaurnFx.Quake, verticalFlip: false, horizontalFlip: false, 17f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.ONTO_PLAYER);
            int quake2 = Kit.AddEffect(p, KaurnFx.Quake, verticalFlip: false, horizontalFlip: false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.ONTO_PLAYER);
            var fence = new List<int>();
            // Four RodFence effects at the corners of a box: (30, 14), (30, -14), (-30, 14) and
            // (-30, -14). Each is spawned onto the player, and the indices are kept in the order
            // listed.
            foreach (var off in new[] { new Vector2(30f, 14f), new Vector2(30f, -14f), new Vector2(-30f, 14f), new Vector2(-30f, -14f) })
                fence.Add(Kit.AddEffect(p, KaurnFx.RodFence, verticalFlip: false, horizontalFlip: false, off.x, off.y, 0f, float.NaN, DamageEffectData.eSpawnPoint.ONTO_PLAYER));
            // Built without the Special helper. Input is released from frame 0 and cut at frame 3,
            // and the quake hits on frame 4.
            exSpriteAnimClip boom = new ClipBuilder(sh, "Slam", "ModKrnColossusSlam").Once()
                .EvF(0, "AnimInputMultiplyFreeFace").Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimInputOff")
                .Ev(4, "AnimAttack", quake).Ev(4, "KrnCharge").Ev(4, "KrnHeat").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            var cage = Special(sh, "Fence", "ModKrnColossusFence").Ev(5, "AnimAttack", quake2);
            // Each rod's frame 5 event gets an extra value of 0.02 × (i + 1). That gives 0.02,
            // 0.04, 0.06 and 0.08 in fence order.
            for (var i = 0; i < fence.Count; i++) cage.Ev(5, "AnimAttack", fence[i], 0.02f * (i + 1));
            cage.Ev(5, "KrnDischarge").Ev(5, "KrnHeat").EvO(5, "AnimSound", voice).Ev(-1, "AnimRun");
            attacks.Clear(); attacks.Add(Kit.Attack(slam, boom, 1.8f, 0f, 36f));
            Kit.SetSpecial(p, Kit.Attack(special, cage.Build(), 0f, 0f, 40f, 0f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 18f);
            // Six looped state clips and one vent clip go to ColossusOverheat. Each is null when
            // the sheet lacks that animation.
            ColossusOverheat.HotIdle = Looped(sh, "IdleH1", "ModKrnColossusIdleH1");
            ColossusOverheat.HotRun = Looped(sh, "RunH1", "ModKrnColossusRunH1");
            ColossusOverheat.HotterIdle = Looped(sh, "IdleH2", "ModKrnColossusIdleH2");
            ColossusOverheat.HotterRun = Looped(sh, "RunH2", "ModKrnColossusRunH2");
            ColossusOverheat.ColdIdle = Looped(sh, "IdleCold", "ModKrnColossusIdleCold");
            ColossusOverheat.ColdRun = Looped(sh, "RunCold", "ModKrnColossusRunCold");
            ColossusOverheat.VentClip = Once(sh, "Vent", "ModKrnColossusVent");
        }

        /// <summary>
        /// The Volley special has no effect index and fires only KrnVolley and KrnDischarge on
        /// frame 4. The kit also fills the rod state clips on ForgemasterCollector.
        /// </summary>
        private static void MasterKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData hammer = attacks[0], special = Kit.Special(p);
            if (special == null) special = hammer;
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int smash = Kit.AddEffect(p, KaurnFx.MasterSmash, verticalFlip: true, horizontalFlip: true, 22f, 4f);
            int charge = Kit.AddEffect(p, KaurnFx.HitFx, verticalFlip: false, horizontalFlip: false, 23f, 2f);
            exSpriteAnimClip swing = Kit.Melee(sh, "Swing", "ModKrnMasterSwing", voice, 3, smash, 30)
                .Ev(3, "AnimAttack", charge).Ev(3, "KrnCharge").Build();
            exSpriteAnimClip special2 = Special(sh, "Volley", "ModKrnMasterVolley")
                .Ev(4, "KrnVolley").Ev(4, "KrnDischarge").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(hammer, swing, 1.8f, 8f, 32f));
            Kit.EnableSpecial(p, Kit.Attack(special, special2, 0f, 20f, 120f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 20f);
            // Covers slots 0 to 3. Slot 2 is set to null without consulting the sheet, so
            // RodIdle[2] and RodRun[2] are always null after this kit runs.
            for (var i = 0; i <= 3; i++)
            {
                bool lacks = i == 2;
                ForgemasterCollector.RodIdle[i] = lacks ? null : Looped(sh, "IdleR" + i, "ModKrnMasterIdleR" + i);
                ForgemasterCollector.RodRun[i] = lacks ? null : Looped(sh, "RunR" + i, "ModKrnMasterRunR" + i);
            }
        }

        /// <summary>
        /// The main attack is a breath shot. The Dive special drives the ride through KrnRidePlan
        /// and KrnRideGo events.
        /// </summary>
        private static void WyvernKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData breath = attacks[0], special = Kit.Special(p);
            if (special == null) special = breath;
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int mark2 = Kit.AddEffect(p, KaurnFx.Breath, verticalFlip: false, horizontalFlip: false, 20f, 23f);
            exSpriteAnimClip shot = Kit.Shot(sh, "Breath", "ModKrnWyvernBreath", 3, voice, 0f, mark2).Ev(3, "KrnCharge").Build();
            // Invincibility starts on frame 0 alongside KrnRidePlan and stops on frame 5 when
            // KrnRideGo fires. Unlike most specials here, no AnimRun event is added.
            exSpriteAnimClip high = Special(sh, "Dive", "ModKrnWyvernDive")
                .Ev(0, "AnimStartInvincibility").Ev(0, "KrnRidePlan").Ev(0, "KrnDischarge").EvO(0, "AnimSound", voice)
                .Ev(5, "KrnRideGo").Ev(5, "AnimStopInvincibility").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(breath, shot, 1.7f, 20f, 72f, 18f));
            Kit.EnableSpecial(p, Kit.Attack(special, high, 0f, 40f, 170f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 20f);
            // The burst clip plays once and is null when the sheet has no Burst animation.
            WyvernRide.BurstClip = Once(sh, "Burst", "ModKrnWyvernBurst");
        }

        /// <summary>
        /// The lob throws a canister spawned onto the player with offsets 12 and 22. The Lay
        /// special fires KrnLayCharges on frame 4.
        /// </summary>
        private static void SapperKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData lob = attacks[0], special = Kit.Special(p);
            if (special == null) special = lob;
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int canister = Kit.AddEffect(p, KaurnFx.Canister, verticalFlip: false, horizontalFlip: false, 12f, 22f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.ONTO_PLAYER);
            exSpriteAnimClip shot = Kit.Shot(sh, "Lob", "ModKrnSapperLob", 3, voice, 0f, canister).Ev(3, "KrnCharge").Build();
            exSpriteAnimClip high = Special(sh, "Lay", "ModKrnSapperLay")
                .Ev(4, "KrnLayCharges").Ev(4, "KrnDischarge").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(lob, shot, 1.8f, 40f, 125f, 36f));
            Kit.EnableSpecial(p, Kit.Attack(special, high, 0f, 60f, 125f, 50f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 16f);
        }

        /// <summary>
        /// The main attack is a melee hook whose hit is on frame 2. The pawing special is built by
        /// hand instead of with the Special helper.
        /// </summary>
        private static void BullKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData hook = attacks[0], special = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int gore = Kit.AddEffect(p, KaurnFx.BullGore, verticalFlip: true, horizontalFlip: true, 20f, 16f);
            int charge = Kit.AddEffect(p, KaurnFx.HitFx, verticalFlip: false, horizontalFlip: false, 22f, 22f);
            int stud = Kit.AddEffect(p, KaurnFx.Stud, verticalFlip: false, horizontalFlip: false, 16f, 0f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.ONTO_PLAYER);
            exSpriteAnimClip swing = Kit.Melee(sh, "Hook", "ModKrnBullHook", voice, 2, gore, 35)
                .Ev(2, "AnimAttack", charge).Ev(2, "KrnCharge").Build();
            // The same stud effect index fires three times, on frames 1, 4 and 7. Input is cut on
            // frame 7, and KrnStampede follows on frame 8 after KrnDischarge on frame 7. No
            // AnimRun event is added.
            exSpriteAnimClip stomp = new ClipBuilder(sh, "Paw", "ModKrnBullPaw").Once()
                .EvF(0, "AnimInputMultiplyFreeFace").Ev(0, "AnimMoveStop").Ev(7, "AnimInputMultiplyStop").Ev(7, "AnimInputOff")
                .Ev(1, "AnimAttack", stud).Ev(4, "AnimAttack", stud).Ev(7, "AnimAttack", stud)
                .Ev(7, "KrnDischarge").EvO(7, "AnimSound", voice).Ev(8, "KrnStampede").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(hook, swing, 1.6f, 6f, 32f));
            Kit.SetSpecial(p, Kit.Attack(special, stomp, 0f, 30f, 140f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 14f);
            // The charge and stuck loops go to BullMomentum and are null if the sheet lacks them.
            BullMomentum.ChargeClip = Looped(sh, "Charge", "ModKrnBullCharge");
            BullMomentum.StuckClip = Looped(sh, "Stuck", "ModKrnBullStuck");
        }

        /// <summary>
        /// The main attack is a double bite. The special spawns the PolarRing onto the player and
        /// fires KrnMagnetize.
        /// </summary>
        private static void WargKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData bites = attacks[0], special = Kit.Special(p);
            if (special == null) special = bites;
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int mark2 = Kit.AddEffect(p, KaurnFx.WargBite, verticalFlip: true, horizontalFlip: true, 22f, 14f);
            int mark3 = Kit.AddEffect(p, KaurnFx.WargBite, verticalFlip: true, horizontalFlip: true, 26f, 14f);
            int ring = Kit.AddEffect(p, KaurnFx.PolarRing, verticalFlip: false, horizontalFlip: false, 0f, 0f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.ONTO_PLAYER);
            // Two hits in one clip: frame 2 with mark2 and 40, then frame 5 with mark3 and 70.
            // KrnCharge fires with the second hit.
            exSpriteAnimClip shot = Kit.Melee(sh, "Bites", "ModKrnWargBites", voice,
                2, mark2, 40, 5, mark3, 70).Ev(5, "KrnCharge").Build();
            exSpriteAnimClip high = Special(sh, "Magnetize", "ModKrnWargMagnetize")
                .Ev(3, "AnimAttack", ring).Ev(3, "KrnMagnetize").Ev(3, "KrnDischarge").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(bites, shot, 1.6f, 8f, 40f));
            Kit.EnableSpecial(p, Kit.Attack(special, high, 0f, 20f, 110f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 14f);
        }

        /// <summary>
        /// The main attack is a lance shot. The Horn special adds no effect and fires KrnStorm with
        /// KrnDischarge on frame 4.
        /// </summary>
        private static void HeraldKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData lance = attacks[0], special = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int box = Kit.AddEffect(p, KaurnFx.Lance, verticalFlip: false, horizontalFlip: false, 26f, 18f);
            exSpriteAnimClip shot = Kit.Shot(sh, "Lance", "ModKrnHeraldLance", 3, voice, 0f, box).Ev(3, "KrnCharge").Build();
            exSpriteAnimClip high = Special(sh, "Horn", "ModKrnHeraldHorn")
                .Ev(4, "KrnStorm").Ev(4, "KrnDischarge").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(lance, shot, 1.6f, 36f, 150f, 34f));
            Kit.SetSpecial(p, Kit.Attack(special, high, 0f, 50f, 105f, 0f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 18f);
        }

        /// <summary>
        /// The main attack is a split-orb shot. The Kindle special fires KrnKindle and KrnDischarge
        /// on frame 5.
        /// </summary>
        private static void MagusKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData orb = attacks[0], special = Kit.Special(p);
            if (special == null) special = orb;
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int shrapnel = Kit.AddEffect(p, KaurnFx.SplitOrb, verticalFlip: false, horizontalFlip: false, 14f, 17f);
            exSpriteAnimClip shot = Kit.Shot(sh, "Orb", "ModKrnMagusOrb", 3, voice, 0f, shrapnel).Ev(3, "KrnCharge").Build();
            exSpriteAnimClip high = Special(sh, "Kindle", "ModKrnMagusKindle")
                .Ev(5, "KrnKindle").Ev(5, "KrnDischarge").EvO(5, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(orb, shot, 1.7f, 45f, 150f, 40f));
            Kit.EnableSpecial(p, Kit.Attack(special, high, 0f, 40f, 130f, 20f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 17f);
        }

        /// <summary>
        /// The main attack is an orb fling. The Align special fires KrnAlign and KrnDischarge
        /// early, on frame 1, while the voice plays later, on frame 8.
        /// </summary>
        private static void OrreryKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData fling = attacks[0], special = Kit.Special(p);
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int orb2 = Kit.AddEffect(p, KaurnFx.Orb, verticalFlip: false, horizontalFlip: false, 16f, 22f);
            exSpriteAnimClip shot = Kit.Shot(sh, "Fling", "ModKrnOrreryFling", 3, voice, 0f, orb2).Ev(3, "KrnCharge").Build();
            exSpriteAnimClip high = Special(sh, "Align", "ModKrnOrreryAlign")
                .Ev(1, "KrnAlign").Ev(1, "KrnDischarge")
                .EvO(8, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(fling, shot, 1.6f, 45f, 140f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, high, 0f, 30f, 150f, 20f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 22f);
        }

        /// <summary>
        /// Two effects fire on the whip's frame 3: the hit effect through Melee and a separate
        /// visual. The Surge special fires KrnSurge on frame 7.
        /// </summary>
        private static void PileKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData whip = attacks[0], special = Kit.Special(p);
            if (special == null) special = whip;
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int hit = Kit.AddEffect(p, KaurnFx.WhipHit, verticalFlip: true, horizontalFlip: true, 32f, 20f);
            int vis = Kit.AddEffect(p, KaurnFx.WhipVis, verticalFlip: false, horizontalFlip: false, 12f, 22f);
            exSpriteAnimClip swing = Kit.Melee(sh, "Whip", "ModKrnPileWhip", voice, 3, hit, 20)
                .Ev(3, "AnimAttack", vis).Ev(3, "KrnCharge").Build();
            exSpriteAnimClip surge = Special(sh, "Surge", "ModKrnPileSurge")
                .Ev(7, "KrnSurge").Ev(7, "KrnDischarge").EvO(7, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(whip, swing, 1.6f, 10f, 50f));
            Kit.EnableSpecial(p, Kit.Attack(special, surge, 0f, 0f, 80f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 20f);
        }

        /// <summary>
        /// The main attack registers no effect. It fires KrnRemoteAim on frame 1 and KrnRemoteFire
        /// with KrnCharge on frame 4. The Strike.Feet value of 30f is the largest in this pack.
        /// </summary>
        private static void SpireKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData relay = attacks[0], special = Kit.Special(p);
            if (special == null) special = relay;
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            exSpriteAnimClip shot = new ClipBuilder(sh, "Relay", "ModKrnSpireRelay").Once()
                .EvF(0, "AnimInputMultiplyFreeFace").Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .Ev(1, "KrnRemoteAim").Ev(4, "KrnRemoteFire").Ev(4, "KrnCharge").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            exSpriteAnimClip high = Special(sh, "Answer", "ModKrnSpireAnswer")
                .Ev(4, "KrnAnswer").Ev(4, "KrnDischarge").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(relay, shot, 1.7f, 45f, 145f, 40f));
            Kit.EnableSpecial(p, Kit.Attack(special, high, 0f, 20f, 130f, 20f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 30f);
            SpireRemote.RootedClip = Looped(sh, "Rooted", "ModKrnSpireRooted");
        }

        /// <summary>
        /// Two Dart effects at -6 and 6 are passed to one shot with 0.06f. The full-state loops go
        /// to MothSparkFall.
        /// </summary>
        private static void MothKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            AttackData darts = attacks[0], special = Kit.Special(p);
            if (special == null) special = darts;
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int dart = Kit.AddEffect(p, KaurnFx.Dart, verticalFlip: false, horizontalFlip: false, 12f, 19f, -6f);
            int dart2 = Kit.AddEffect(p, KaurnFx.Dart, verticalFlip: false, horizontalFlip: false, 12f, 19f, 6f);
            exSpriteAnimClip shot = Kit.Shot(sh, "Darts", "ModKrnMothDarts", 3, voice, 0.06f, dart, dart2).Ev(3, "KrnCharge").Build();
            // On frame 3, KrnDischarge is added before KrnDrink.
            exSpriteAnimClip high = Special(sh, "Drink", "ModKrnMothDrink")
                .Ev(3, "KrnDischarge").Ev(3, "KrnDrink").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear(); attacks.Add(Kit.Attack(darts, shot, 1.5f, 40f, 130f, 36f));
            Kit.EnableSpecial(p, Kit.Attack(special, high, 0f, 0f, 150f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.SAME_ORDER_LONGEST_COOLDOWN); Strike.Feet(p, mark, 19f);
            MothSparkFall.FullIdle = Looped(sh, "IdleFull", "ModKrnMothIdleFull");
            MothSparkFall.FullRun = Looped(sh, "RunFull", "ModKrnMothRunFull");
        }

        /// <summary>
        /// The shared customize callback for every monster. It adds the SlagRod death spawn with 0f
        /// and calls Strike.DeathAtFeet.
        /// </summary>
        private static void LeaveRod(GameObject go, Player p)
        {
            Kit.AddDeathSpawn(p, KaurnFx.SlagRod, 0f);
            Strike.DeathAtFeet(p);
        }

        /// <summary>
        /// Returns whatever R.Get finds under that field name on the Powerup. Its only caller
        /// checks Count before writing.
        /// </summary>
        private static List<DamageEffectData> SpecialEffects(Powerup pu) => R.Get<List<DamageEffectData>>(pu, "m_specialAttackDamageEffects");

        /// <summary>
        /// The order of steps matters. Effects are built first, traits are registered for every
        /// monster before any monster is built, evolutions are linked only after all builds, and
        /// the god is registered before the portrait lookup that matches its name.
        /// </summary>
        public static void Register()
        {
            // Runs before the loop below reads KaurnFx.Plates and KaurnFx.Shatter for the
            // AnvilSmith traits.
            KaurnFx.Build();
            foreach (MonsterDef def in Monsters)
            {
                var traits = new MonsterTraits();
                // AnvilSmith is the only monster given plates: one, with the plate and shatter
                // effects. Every other monster gets default traits plus at most its quirk.
                if (def.id == "KrnAnvilSmith")
                {
                    traits.maxPlates = 1;
                    traits.plateFx = KaurnFx.Plates;
                    traits.plateBreakFx = KaurnFx.Shatter;
                }
                Type quirk;
                if (Quirks.TryGetValue(def.id, out quirk)) traits.behaviours.Add(quirk);
                // Traits are keyed by the def's PrefabName, not its id.
                MonsterTraits.Register(def.PrefabName, traits);
            }
            // Linking runs in its own pass after every Build call. The ids named in evolveTo,
            // which come later in the list, have all been built by then.
            foreach (MonsterDef def in Monsters) MonsterFactory.Build(def);
            MonsterFactory.LinkEvolutions(Monsters);
            MonsterEvents.AttackSpawned += OnAttackSpawned;
            DeityFactory.Register(God);
            // Keeps the current portrait delegate so the override below can fall through to it.
            Func<SlotTier, Deity, exSpriteAnimClip> prev = SlotGods.PortraitFor;
            SlotGods.PortraitFor = (tier, perk) =>
            {
                // Only the Gold tier with a non-null deity named "Kaurn" gets the gold idol clip.
                // Every other case goes to the previous delegate.
                if (tier == SlotTier.Gold && perk != null && perk.GetName() == God.name)
                    return SlotArt.Clip("DeityGoldIdolKaurn", "Idle", true);
                // When no previous delegate was set, the lookup returns null.
                return prev?.Invoke(tier, perk);
            };
            // Items are added to ItemRegistry only once SpellWickwalk is present in
            // ItemPack.Built.
            if (ItemPack.Built.ContainsKey("SpellWickwalk"))
            {
                foreach (ItemDef item in Items)
                {
                    // Each item is registered inside its own try, so a failing item is logged with
                    // its id and the next one is still tried.
                    try { ItemRegistry.Register(item); }
                    catch (Exception ex) { Plugin.Log.LogError("Item " + item.id + " failed: " + ex); }
                }
            }
            // Runs whether or not the gate above passed, so ItemPack.Items always lists both
            // items.
            ItemPack.Items.AddRange(Items);
            Strike.KeepAllScales();
        }

        /// <summary>
        /// A null owner or fx returns without calling GetComponent, and an owner without a
        /// KaurnBehaviour is ignored. The template is passed on unchecked.
        /// </summary>
        private static void OnAttackSpawned(Player owner, GameObject fx, GameObject template)
        {
            KaurnBehaviour behaviour = owner != null && fx != null ? owner.GetComponent<KaurnBehaviour>() : null;
            if (behaviour != null) behaviour.OnAttackSpawned(fx, template);
        }
    }
}
