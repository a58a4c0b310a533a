/*
 * Defines one deity's monsters, god entry and shop items as static data, and connects them to the
 * mod's monster, god and item factories. The static constructor fills Monsters, God and Items.
 * Each MonsterDef carries two callbacks. One is a kit method that takes a Player and its
 * SpriteSheet and replaces the base prefab's attack list and special with newly built clips and
 * effects. The other is LeaveRod, which adds a death drop. Register is the entry point: it builds
 * the KaurnFx templates first, then registers traits, builds and links the monsters, hooks attack
 * spawns, swaps the gold idol portrait and registers the items. Several kits also write animation
 * clips into static fields of behaviour classes, so every instance of that class shares them.
 */
namespace CrawlFurther.Content.Gods.Kaurn;
/// <summary>
/// Holds only static members. The static constructor and the Quirks initializer run once, before
/// the first use of any member, and Register adds to other registries from that data.
/// </summary>
public static class KaurnPack
{
    /// <summary>
    /// Three starters each evolve into two of six middle forms, and each middle form evolves into
    /// two of twelve final forms, for 21 entries in all. Every evolveTo id names another entry of
    /// this same list, and MonsterFactory.LinkEvolutions receives only this list.
    /// </summary>
    public static readonly System.Collections.Generic.List<CrawlFurther.Monsters.MonsterDef> Monsters;
    /// <summary>
    /// By C#'s rules the Quirks field initializer has already run when this body starts. The kit
    /// and LeaveRod method groups are turned into delegates here, but the kits themselves run only
    /// when something invokes them with a Player.
    /// </summary>
    static KaurnPack()
    {
        // Entries are collected in a local list and published to Monsters only after all 21 are
        // added, so Monsters is never seen half-filled.
        var mons = new System.Collections.Generic.List<CrawlFurther.Monsters.MonsterDef>();
        // Starters have evolveCost 0. This one evolves into KrnAnvilSmith and KrnWireGremlin.
        // speedMult and damageMult are left at whatever MonsterDef defaults to. The id and art
        // strings are identical for every entry, and basePrefab picks the game enemy the monster
        // is built from.
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnRivetImp", art = "KrnRivetImp", basePrefab = "EnemyGnome", health = 4, evolveCost = 0, evolveTo = new[] { "KrnAnvilSmith", "KrnWireGremlin" },
            kit = ImpKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnSparkBeetle", art = "KrnSparkBeetle", basePrefab = "EnemyGiantRat_Fireball", health = 3.5f, evolveCost = 0, evolveTo = new[] { "KrnLodeHound", "KrnStormcaller" },
            kit = BeetleKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnCoilWisp", art = "KrnCoilWisp", basePrefab = "EnemyFlyingEye_Dodge", health = 3, evolveCost = 0, evolveTo = new[] { "KrnLeydenGolem", "KrnArcLantern" },
            kit = WispKit, customize = LeaveRod });
        // Middle forms cost 2.5 to evolve into. Some of them also set speedMult below 1 or
        // damageMult above 1 on top of a higher health than the starters.
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnAnvilSmith", art = "KrnAnvilSmith", basePrefab = "EnemyOrc", health = 7, speedMult = 0.9f, evolveCost = 2.5f, evolveTo = new[] { "KrnForgeColossus", "KrnForgemaster" },
            kit = SmithKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnStormcaller", art = "KrnStormcaller", basePrefab = "EnemyWitch", health = 6, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "KrnStormHerald", "KrnScarabMagus" },
            kit = CallerKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnLodeHound", art = "KrnLodeHound", basePrefab = "EnemyRatman", health = 6, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "KrnThunderBull", "KrnPolarityWarg" },
            kit = HoundKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnLeydenGolem", art = "KrnLeydenGolem", basePrefab = "EnemyWildShaman", health = 6.5f, speedMult = 0.85f, evolveCost = 2.5f, damageMult = 1.3f, evolveTo = new[] { "KrnStormOrrery", "KrnVoltaicPile" },
            kit = LeydenKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnWireGremlin", art = "KrnWireGremlin", basePrefab = "EnemyFlyingEyeBomber", health = 6.5f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "KrnWireWyvern", "KrnFuseSapper" },
            kit = GremlinKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnArcLantern", art = "KrnArcLantern", basePrefab = "EnemyFlyingEye_Rapidfire", health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "KrnTeslaSpire", "KrnStaticMoth" },
            kit = LanternKit, customize = LeaveRod });
        // Final forms cost 4.5 and have no evolveTo, so the tree ends here. ForgeColossus and
        // KrnForgemaster are the two branches reached from KrnAnvilSmith.
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnForgeColossus", art = "KrnForgeColossus", basePrefab = "EnemyTroll", health = 14, evolveCost = 4.5f, damageMult = 1.2f,
            kit = ColossusKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnStormHerald", art = "KrnStormHerald", basePrefab = "EnemyPriestess", health = 12.5f, evolveCost = 4.5f, damageMult = 1.2f,
            kit = HeraldKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnThunderBull", art = "KrnThunderBull", basePrefab = "EnemyMinotaur", health = 13.5f, evolveCost = 4.5f, damageMult = 0.9f,
            kit = BullKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnStormOrrery", art = "KrnStormOrrery", basePrefab = "EnemyFlyingEye_Red", health = 12.5f, evolveCost = 4.5f, damageMult = 1.2f,
            kit = OrreryKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnForgemaster", art = "KrnForgemaster", basePrefab = "EnemyCapraDemon", health = 14, speedMult = 0.9f, evolveCost = 4.5f,
            kit = MasterKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnWireWyvern", art = "KrnWireWyvern", basePrefab = "EnemySmallDragon", health = 13, evolveCost = 4.5f, damageMult = 1.1f,
            kit = WyvernKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnFuseSapper", art = "KrnFuseSapper", basePrefab = "EnemyGhoul", health = 12.5f, evolveCost = 4.5f, damageMult = 1.3f,
            kit = SapperKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnPolarityWarg", art = "KrnPolarityWarg", basePrefab = "EnemyEyelessBeast", health = 13, evolveCost = 4.5f, damageMult = 0.9f,
            kit = WargKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnScarabMagus", art = "KrnScarabMagus", basePrefab = "EnemySkeletonPope", health = 12.5f, evolveCost = 4.5f, damageMult = 1.3f,
            kit = MagusKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnVoltaicPile", art = "KrnVoltaicPile", basePrefab = "EnemyDarkGuardian", health = 14, speedMult = 0.85f, evolveCost = 4.5f,
            kit = PileKit, customize = LeaveRod });
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnTeslaSpire", art = "KrnTeslaSpire", basePrefab = "EnemyBeholder", health = 12.5f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.3f,
            kit = SpireKit, customize = LeaveRod });
        // KrnStaticMoth uses the same basePrefab as KrnWireGremlin. The two stay separate monsters
        // because their ids, art and kits differ.
        mons.Add(new CrawlFurther.Monsters.MonsterDef { id = "KrnStaticMoth", art = "KrnStaticMoth", basePrefab = "EnemyFlyingEyeBomber", health = 12.5f, evolveCost = 4.5f, damageMult = 1.2f,
            kit = MothKit, customize = LeaveRod });
        Monsters = mons;

        // startingMonsters lists exactly the three evolveCost-0 ids. name is also compared against
        // the perk name in the portrait override installed by Register.
        God = new CrawlFurther.Gods.GodDef
        {
            name = "Kaurn",
            text = "Arcs between allies zap hero",
            flavour = "The forge is lit by lightning.\nMind the rods.",
            winText = "THE FORGE GOES COLD",
            portraitArt = "DeityKaurn",
            startingMonsters = new[] { "KrnRivetImp", "KrnSparkBeetle", "KrnCoilWisp" }
        };
        // Both ItemDefs are given to ItemPack.Items in Register. They are only passed to
        // ItemRegistry when the Built check in Register succeeds.
        Items = new System.Collections.Generic.List<CrawlFurther.Items.ItemDef>();
        // Clones an existing game spell and edits the clone in customize. go is the item object
        // and pu is its Powerup.
        Items.Add(new CrawlFurther.Items.ItemDef
        {
            id = "SpellKrnChainSpark", cloneFrom = "SpellCycloneSummon", cost = 40, group = "GroupSpellsPurchasable",
            name = "Chain Spark", description = "Throw a spark that jumps from monster to monster", bubbleArt = "IconKrnChainSparkBubble",
            customize = (go, pu) =>
            {
                // Reads the Powerup's private m_specialAttackDamageEffects list by reflection.
                // Only the first entry's m_object is changed below.
                var fx = SpecialEffects(pu);
                // Gives the shared HeroChainSpark template its own flying art before it is used as
                // the spell's projectile.
                CrawlFurther.Content.Items.ItemArt.Wear(KaurnFx.HeroChainSpark, "FxItemChainSpark", "Fly", true);
                // Takes ItemPack2.ChainJumpFlash when it is set, and otherwise builds a one-shot
                // "Hit" visual from the same sheet, so the puff argument has a value either way.
                CrawlFurther.Content.Items.ItemArt.Puffs(KaurnFx.HeroChainSpark,
                    CrawlFurther.Content.Items.ItemPack2.ChainJumpFlash ?? CrawlFurther.Content.Items.ItemArt.Visual("ModItemChainJump", "FxItemChainSpark", "Hit", false), null);
                // Swaps the first damage effect's object for the spark. The guard leaves the
                // cloned spell's original effect in place when the list is empty or KaurnFx did
                // not produce a HeroChainSpark.
                if (fx.Count > 0 && KaurnFx.HeroChainSpark != null) fx[0].m_object = KaurnFx.HeroChainSpark;
            }
        });
        // Clones an existing artifact. customize builds a projectile from KaurnFx.HeroBall and
        // hands it to a follower that carries it.
        Items.Add(new CrawlFurther.Items.ItemDef
        {
            id = "ArtifactKrnLightningRod", cloneFrom = "ArtifactSpellbookTears", cost = 40, group = "GroupArtifactsPurchasable",
            name = "Lightning Rod", description = "A floating rod throws ball lightning at your foes", bubbleArt = "IconKrnLightningRodBubble", hudArt = "IconKrnLightningRodHud",
            customize = (go, pu) =>
            {
                // The returned proj, not KaurnFx.HeroBall, is the object dressed, aimed and passed
                // to Follower in the lines below.
                var proj = CrawlFurther.Content.Items.ItemFixes.HeroCopy(KaurnFx.HeroBall, "ModKrnHeroRodBall", 1f);
                CrawlFurther.Content.Items.ItemArt.Wear(proj, "FxItemRodBall", "Fly", true);
                CrawlFurther.Content.Items.ItemArt.Puffs(proj, CrawlFurther.Content.Items.ItemArt.Visual("ModItemRodBallPop", "FxItemRodBall", "Pop", false), null);
                // Configures proj to aim at monsters, with 220 as the aiming argument.
                CrawlFurther.Content.Items.ItemFixes.AimAtMonsters(proj, 220f);
                // Attaches the follower to the item using the token art, and passes proj as the
                // object it throws.
                CrawlFurther.Content.Items.ItemFixes.Follower(go, pu, "FxItemTokenRod", 8f, proj, 170f);
            }
        });
    }

    /// <summary>
    /// Maps a monster id to the behaviour type added to its traits in Register. Seventeen ids
    /// appear here. KrnRivetImp, KrnAnvilSmith, KrnWireGremlin and KrnArcLantern have no entry and
    /// get no quirk behaviour. The collection initializer calls Add, so a repeated key would throw
    /// while the type is initialised and make every member of this class unusable.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<string, System.Type> Quirks = new System.Collections.Generic.Dictionary<string, System.Type>
    {
        { "KrnSparkBeetle", typeof(BeetleOvercharge) }, { "KrnCoilWisp", typeof(WispRelay) }, { "KrnLodeHound", typeof(HoundPolarity) },
        { "KrnStormcaller", typeof(CallerStaticBuild) }, { "KrnLeydenGolem", typeof(LeydenJar) }, { "KrnForgeColossus", typeof(ColossusOverheat) },
        { "KrnForgemaster", typeof(ForgemasterCollector) }, { "KrnWireWyvern", typeof(WyvernRide) }, { "KrnFuseSapper", typeof(SapperCharges) },
        { "KrnThunderBull", typeof(BullMomentum) }, { "KrnPolarityWarg", typeof(WargMagnetize) }, { "KrnStormHerald", typeof(HeraldStorm) },
        { "KrnScarabMagus", typeof(MagusKindle) }, { "KrnStormOrrery", typeof(OrreryAlignment) }, { "KrnVoltaicPile", typeof(PilePulse) },
        { "KrnTeslaSpire", typeof(SpireRemote) }, { "KrnStaticMoth", typeof(MothSparkFall) } };

    /// <summary>
    /// Every kit follows the same order. It reads the prefab's attack list, basic attack template,
    /// special, voice and strike mark. It registers effects on the player and builds clips that
    /// refer to those effects by index. Then it replaces the attack list, sets the special and the
    /// ordering mode, and places the strike mark.
    /// </summary>
    static void ImpKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        // The first attack is held in a0 before attacks.Clear() empties the list, because each new
        // entry is built from it as a template. This requires the base prefab to have at least one
        // attack, or the indexer throws.
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p);
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        // Kit.AddEffect returns an int that the clip events below use to name the effect. The two
        // true flags set this effect apart from the hit flash registered next, which passes false
        // for both.
        int bonk = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.ImpBonk, true, true, 12f, 4f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int hit = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.HitFx, false, false, 12f, 2f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var rivets = new System.Collections.Generic.List<int>();
        // Registers three copies of the rivet effect that differ only in the seventh argument
        // (-18, 0.01, 18). They are added in that order, so rivets.ToArray() hands Kit.Shot their
        // indices in that order.
        foreach (float a in new[] { -18f, 0.01f, 18f })
            rivets.Add(CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Rivet, false, false, 10f, 12f, a, float.NaN, DamageEffectData.eSpawnPoint.Self, null));
        // The bonk effect index is passed to Melee itself, and the extra hit flash and the
        // KrnCharge event share the first Ev argument 3 with it.
        var melee = CrawlFurther.Monsters.Kit.Melee(sh, "Bonk", "ModKrnImpBonk", v, 3, bonk, 30)
            .Ev(3, "AnimAttack", hit, 0).Ev(3, "KrnCharge").Build();
        var shot = CrawlFurther.Monsters.Kit.Shot(sh, "Rivets", "ModKrnImpRivets", 3, v, 0.03f, rivets.ToArray())
            .Ev(3, "KrnDischarge").Build();
        // Clearing before adding means the prefab's original attacks never mix with the new ones.
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee, 1.3f, 6f, 22f));
        // Starter and middle kits with a guaranteed special use SetSpecial. Kits that may get null
        // from Kit.Special fall back to a0 and use EnableSpecial instead.
        CrawlFurther.Monsters.Kit.SetSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, shot, 0, 24f, 72f, 0f), 5.5f);
        // Starters use PriorityList with -1. Kits with three attack variants use RandomUnique with
        // 0.6 or 0.65.
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.PriorityList, -1f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 10f);
    }

    /// <summary>
    /// Builds a single zap shot and a forward rush special, and stores a bigger rush plus charged
    /// idle and run loops on BeetleOvercharge.
    /// </summary>
    static void BeetleKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p);
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        int zap = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Zap, false, false, 12f, 10f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int rh = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.RushHit, true, true, 0f, 5f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int rb = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.RushBig, true, true, 0f, 7f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        // Every basic attack in this pack carries a KrnCharge event, and every special carries
        // KrnDischarge or, in the big rush, KrnSpendSparks.
        var shot = CrawlFurther.Monsters.Kit.Shot(sh, "Zap", "ModKrnBeetleZap", 3, v, 0f, zap).Ev(3, "KrnCharge").Build();
        // One builder makes both rush clips. The anim name picks the sheet animation and clip name
        // ("ModKrnBeetleRush" or "ModKrnBeetleRushBig"), hit picks the effect index, and spend
        // picks the event fired alongside the attack. Input is switched off and AnimMove is
        // started with 170 before the hit, and AnimMoveStop and AnimRun follow at the end.
        System.Func<string, int, string, exSpriteAnimClip> rush = (anim, hit, spend) => new CrawlFurther.Art.ClipBuilder(sh, anim, "ModKrnBeetle" + anim).Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff").EvF(1, "AnimMove", 170f).Ev(1, "AnimAttack", hit, 0f).Ev(1, spend).EvO(1, "AnimSound", v)
            .Ev(6, "AnimMoveStop").Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot, 1.4f, 28f, 70f, 22f));
        CrawlFurther.Monsters.Kit.SetSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, rush("Rush", rh, "KrnDischarge"), 0, 12f, 58f, 0f), 5.5f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.PriorityList, -1f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 9f);
        // RushBig, ChargedIdle and ChargedRun are static, so whichever beetle kit ran last
        // supplies these clips to every BeetleOvercharge. The loops are null when the sheet lacks
        // IdleCharged or RunCharged.
        BeetleOvercharge.RushBig = rush("RushBig", rb, "KrnSpendSparks");
        BeetleOvercharge.ChargedIdle = Looped(sh, "IdleCharged", "ModKrnBeetleIdleCharged");
        BeetleOvercharge.ChargedRun = Looped(sh, "RunCharged", "ModKrnBeetleRunCharged");
    }

    static void WispKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p);
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        // The mote fires from the monster itself. The ring is registered with zero values and
        // spawns at the Face point for the pulse special.
        int mote = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Mote, false, false, 7f, 9f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int ring = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Ring, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        var shot = CrawlFurther.Monsters.Kit.Shot(sh, "Spark", "ModKrnWispSpark", 3, v, 0f, mote).Ev(3, "KrnCharge").Build();
        // Special() already switches input off and stops movement at the first event position. The
        // pulse only adds the ring attack, discharge and sound, and returns to AnimRun at the end.
        var special2 = Special(sh, "Pulse", "ModKrnWispPulse")
            .Ev(3, "AnimAttack", ring, 0f).Ev(3, "KrnDischarge").EvO(3, "AnimSound", v).Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot, 1.5f, 45f, 110f, 35f));
        CrawlFurther.Monsters.Kit.SetSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 0f, 20f, 0f), 5.5f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.PriorityList, -1f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 9f);
        // LinkedIdle and LinkedRun are static and null when the sheet lacks those animations.
        WispRelay.LinkedIdle = Looped(sh, "IdleLinked", "ModKrnWispIdleLinked");
        WispRelay.LinkedRun = Looped(sh, "RunLinked", "ModKrnWispRunLinked");
    }

    /// <summary>
    /// Three hammer variants share the "Hammer" animation. The second is silent and faster, and the
    /// third hits twice, with the last hit applying a fire status. The special plants a rod and
    /// grants a plate.
    /// </summary>
    static void SmithKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p);
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        int smash = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.SmithSmash, true, true, 18f, 4f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int surge = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Surge, false, false, 20f, 3f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int hit = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.HitFx, false, false, 18f, 2f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int rod = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.RodHot, false, false, 11f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        int rodHit = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.HitFx, false, false, 11f, 12f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        var melee = CrawlFurther.Monsters.Kit.Melee(sh, "Hammer", "ModKrnSmithHammer", v, 3, smash, 25)
            .Ev(3, "AnimAttack", surge, 0f).Ev(3, "AnimAttack", hit, 0f).Ev(3, "KrnCharge").Build();
        // The same as melee except that null replaces the voice, the value after smash is 35
        // instead of 25, and Speed is 1.15, so this variant has no voiced sound.
        var melee2 = CrawlFurther.Monsters.Kit.Melee(sh, "Hammer", "ModKrnSmithHammer2", null, 3, smash, 35).Speed(1.15f)
            .Ev(3, "AnimAttack", surge, 0f).Ev(3, "AnimAttack", hit, 0f).Ev(3, "KrnCharge").Build();
        // Builds a separate effect template named "ModKrnSmashHot" from SmithSmash with the
        // StatusOnFire status attached. Finisher templates in other kits pass further arguments
        // the same way.
        int smashHot = CrawlFurther.Monsters.Kit.AddEffect(p, CrawlFurther.Monsters.FxKit.Finisher(KaurnFx.SmithSmash, "ModKrnSmashHot"
            , 1f, 1.1f, CrawlFurther.Monsters.FxFactory.GetStatus("StatusOnFire")), true, true, 18f, 4f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        // This overload takes a float array read in groups of three: (3, smash, 40) and (10,
        // smashHot, 50). The effect indices travel as floats, which hold small integers like these
        // exactly. The events at 10 repeat the surge and hit flashes for the second strike.
        var melee3 = CrawlFurther.Monsters.Kit.Melee(sh, "Hammer", "ModKrnSmithDouble", v,
            new float[] { 3, smash, 40, 10, smashHot, 50 }).Repeat(2).Speed(1.2f)
            .Ev(3, "AnimAttack", surge, 0f).Ev(3, "AnimAttack", hit, 0f).Ev(10, "AnimAttack", surge, 0f).Ev(10, "AnimAttack", hit, 0f).Ev(10, "KrnCharge").Build();
        // ModGainPlates with 1 pairs with Register's plate traits for KrnAnvilSmith, whose
        // maxPlates is 1. The rod and rodHit effects both spawn at the Face point.
        var special3 = Special(sh, "Plant", "ModKrnSmithPlant")
            .Ev(3, "AnimAttack", rod, 0f).Ev(3, "AnimAttack", rodHit, 0f).EvO(3, "AnimSound", v).Ev(4, "ModGainPlates", 1, 0f).Ev(4, "KrnDischarge").Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee, 0.4f, 8f, 30f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee2, 0.4f, 8f, 32f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee3, 1.9f, 8f, 40f));
        CrawlFurther.Monsters.Kit.SetSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special3, 0, 0f, 80f, 0f), 6.5f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.6f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 10f);
    }

    static void GremlinKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        // When Kit.Special returns null, a0 serves as the template for the special. That is why
        // this kit uses EnableSpecial rather than SetSpecial.
        var special = CrawlFurther.Monsters.Kit.Special(p) ?? a0;
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        int staple = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Staple, false, false, 12f, 14f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int wireHook = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.WireHook, false, false, 10f, 15f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Staple, false, false, 12f, 14f, -14f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Staple, false, false, 12f, 14f, 14f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var shot = CrawlFurther.Monsters.Kit.Shot(sh, "Staple", "ModKrnGremlinStaple", 3, v, 0f, staple).Ev(3, "KrnCharge").Build();
        var shot2 = CrawlFurther.Monsters.Kit.Shot(sh, "Staple", "ModKrnGremlinStaple2", 3, null, 0f, staple).Speed(1.15f).Ev(3, "KrnCharge").Build();
        // "ModKrnLiveWire" is a Finisher built from Staple that passes KaurnFx.Field and 26 as
        // trailing arguments. shot3 fires it at Speed 0.85.
        int liveWire = CrawlFurther.Monsters.Kit.AddEffect(p, CrawlFurther.Monsters.FxKit.Finisher(KaurnFx.Staple, "ModKrnLiveWire"
            , 1.25f, 1f, null, 1f, null, 1f, KaurnFx.Field, 26f), false, false, 12f, 14f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var shot3 = CrawlFurther.Monsters.Kit.Shot(sh, "Staple", "ModKrnGremlinLiveWire", 3, v, 0f, liveWire).Speed(0.85f).Ev(3, "KrnCharge").Build();
        var special2 = CrawlFurther.Monsters.Kit.Shot(sh, "WireUp", "ModKrnGremlinWireUp", 3, v, 0f, wireHook).Ev(3, "KrnDischarge").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot, 0.4f, 30f, 90f, 26f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot2, 0.4f, 30f, 90f, 26f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot3, 1.8f, 30f, 85f, 26f));
        // The WireUp special fires wireHook as a shot, so it is built with Kit.Shot rather than
        // the Special() helper.
        CrawlFurther.Monsters.Kit.EnableSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 25f, 92f, 0f), 6f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.6f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 14f);
    }

    /// <summary>
    /// Two leap attacks differ only in sheet animation and clip name. The howl special exists in
    /// two polarities: the pulling one is set here and the pushing one is kept on HoundPolarity.
    /// </summary>
    static void HoundKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p);
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        int bite = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.HoundBite, true, true, 18f, 13f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int mag = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.MagPull, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        int magP = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.MagPush, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        // Takes a ClipBuilder rather than an animation name so the same leap events can be laid
        // over "Leap" and "LeapBlue". Movement starts at 2 with 190, the bite, charge and sound
        // follow at 3, and movement stops at 4.
        System.Func<CrawlFurther.Art.ClipBuilder, exSpriteAnimClip> leap = cb => cb.Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
            .EvF(2, "AnimMove", 190f).Ev(3, "AnimAttack", bite, 0f).Ev(3, "KrnCharge").EvO(3, "AnimSound", v)
            .Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
        // field is the effect index attacked with at 2. MagPull gives the normal howl and MagPush
        // gives the blue one.
        System.Func<string, int, exSpriteAnimClip> howl = (anim, field) =>
        {
            var cb = Special(sh, anim, "ModKrnHound" + anim).Ev(2, "AnimAttack", field, 0f).Ev(2, "KrnDischarge").EvO(2, "AnimSound", v);
            // Adds four KrnMagField events at positions 2, 3, 4 and 5, each with 45, before
            // KrnFlipCollar fires at 7.
            for (int i = 2; i <= 5; i++) cb.EvF(i, "KrnMagField", 45f);
            return cb.Ev(7, "KrnFlipCollar").Ev(-1, "AnimRun").Build();
        };
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, leap(new CrawlFurther.Art.ClipBuilder(sh, "Leap", "ModKrnHoundLeap")), 1.3f, 10f, 46f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, leap(new CrawlFurther.Art.ClipBuilder(sh, "LeapBlue", "ModKrnHoundLeapBlue")), 1.3f, 10f, 46f));
        CrawlFurther.Monsters.Kit.SetSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, howl("Howl", mag), 0, 30f, 110f, 0f), 6f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.PriorityList, -1f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 11f);
        HoundPolarity.BlueIdle = Looped(sh, "IdleBlue", "ModKrnHoundIdleBlue");
        HoundPolarity.BlueRun = Looped(sh, "RunBlue", "ModKrnHoundRunBlue");
        // BlueHowl is built with the MagPush index registered on this player. Because the field is
        // static, the last hound kit to run supplies the clip to every HoundPolarity.
        HoundPolarity.BlueHowl = howl("HowlBlue", magP);
    }

    static void CallerKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p);
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        int ball = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Ball, false, false, 11f, 14f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Ball, false, false, 11f, 14f, -14f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Ball, false, false, 11f, 14f, 14f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var shot = CrawlFurther.Monsters.Kit.Shot(sh, "Orb", "ModKrnCallerOrb", 3, v, 0f, ball).Ev(3, "KrnCharge").Build();
        var shot2 = CrawlFurther.Monsters.Kit.Shot(sh, "Orb", "ModKrnCallerOrb2", 3, null, 0f, ball).Speed(1.15f).Ev(3, "KrnCharge").Build();
        // "ModKrnThunderhead" is a Finisher of Ball that passes KaurnFx.StaticBolt as a trailing
        // effect. Only shot3 uses it.
        int thunderhead = CrawlFurther.Monsters.Kit.AddEffect(p, CrawlFurther.Monsters.FxKit.Finisher(KaurnFx.Ball, "ModKrnThunderhead"
            , 1.5f, 1.2f, null, 1f, KaurnFx.StaticBolt, 0.8f), false, false, 11f, 14f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var shot3 = CrawlFurther.Monsters.Kit.Shot(sh, "Orb", "ModKrnCallerThunderhead", 3, v, 0f, thunderhead).Speed(0.85f).Ev(3, "KrnCharge").Build();
        // The Build special fires KrnStaticBuild together with the discharge at 2 and attacks with
        // no registered effect.
        var special2 = Special(sh, "Build", "ModKrnCallerBuild").Ev(2, "KrnStaticBuild").Ev(2, "KrnDischarge").EvO(2, "AnimSound", v).Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot, 0.45f, 50f, 130f, 40f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot2, 0.45f, 50f, 130f, 40f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot3, 2f, 45f, 120f, 40f));
        CrawlFurther.Monsters.Kit.SetSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 30f, 150f, 30f), 6.5f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.6f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 13f);
    }

    static void LeydenKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p);
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        // jolt and jolt2 differ only in the seventh argument (-8 and 8). All three shots fire the
        // pair with 0.04 passed to Kit.Shot between them.
        int jolt = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Jolt, false, false, 13f, 15f, -8f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int jolt2 = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Jolt, false, false, 13f, 15f, 8f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int ring = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Ring, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        var shot = CrawlFurther.Monsters.Kit.Shot(sh, "Jolts", "ModKrnLeydenJolts", 3, v, 0.04f, jolt, jolt2).Ev(3, "KrnCharge").Build();
        var shot2 = CrawlFurther.Monsters.Kit.Shot(sh, "Jolts", "ModKrnLeydenJolts2", 3, null, 0.04f, jolt, jolt2).Speed(1.15f).Ev(3, "KrnCharge").Build();
        // The discharge variant adds the ring attack at 4 on top of the jolt pair. The same ring
        // index is reused by the special.
        var shot3 = CrawlFurther.Monsters.Kit.Shot(sh, "Jolts", "ModKrnLeydenDischarge", 3, v, 0.04f, jolt, jolt2).Speed(0.85f).Ev(4, "AnimAttack", ring, 0f).Ev(3, "KrnCharge").Build();
        // KrnFillAllies fires at 4 together with the ring and the discharge.
        var special2 = Special(sh, "Ring", "ModKrnLeydenRing")
            .Ev(4, "AnimAttack", ring, 0f).Ev(4, "KrnDischarge").Ev(4, "KrnFillAllies").EvO(4, "AnimSound", v).Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot, 0.45f, 45f, 110f, 35f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot2, 0.45f, 45f, 110f, 35f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot3, 2f, 0f, 80f, 20f));
        CrawlFurther.Monsters.Kit.SetSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 0f, 70f, 0f), 6.5f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.6f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 14f);
        // Writes six idle and six run loops to indices 1 through 6. Index 0 is never written here,
        // and any animation missing from the sheet leaves a null at its index.
        for (int n = 1; n <= 6; n++)
        {
            LeydenJar.JarIdle[n] = Looped(sh, "IdleJ" + n, "ModKrnLeydenIdleJ" + n);
            LeydenJar.JarRun[n] = Looped(sh, "RunJ" + n, "ModKrnLeydenRunJ" + n);
        }
    }

    static void LanternKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p) ?? a0;
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        int seek = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Seeker, false, false, 9f, 12f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        // Unlike the other effects in this kit, the field spawns at the Hero point.
        int field = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Field, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Hero, null);
        int seeker = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Seeker, false, false, 9f, 12f, -40f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int seeker2 = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Seeker, false, false, 9f, 12f, 40f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var shot = CrawlFurther.Monsters.Kit.Shot(sh, "Seek", "ModKrnLanternSeek", 3, v, 0f, seek).Ev(3, "KrnCharge").Build();
        var shot2 = CrawlFurther.Monsters.Kit.Shot(sh, "Seek", "ModKrnLanternSeek2", 3, null, 0f, seek).Speed(1.15f).Ev(3, "KrnCharge").Build();
        // The flock shot fires seeker, seek and seeker2 in that order. Their seventh arguments are
        // -40, 0 and 40.
        var shot3 = CrawlFurther.Monsters.Kit.Shot(sh, "Seek", "ModKrnLanternFlock", 3, v, 0.06f, seeker, seek, seeker2).Speed(0.85f).Ev(3, "KrnCharge").Build();
        var special2 = Special(sh, "Field", "ModKrnLanternField")
            .Ev(4, "AnimAttack", field, 0f).Ev(4, "KrnDischarge").EvO(4, "AnimSound", v).Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot, 0.45f, 45f, 140f, 40f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot2, 0.45f, 45f, 140f, 40f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot3, 2.1f, 45f, 130f, 40f));
        CrawlFurther.Monsters.Kit.EnableSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 30f, 140f, 30f), 6.5f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.6f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 12f);
    }

    /// <summary>
    /// Three slam variants, a fence special that rings the monster with four rod pillars, and
    /// heat-state idle, run and vent clips stored on ColossusOverheat.
    /// </summary>
    static void ColossusKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p);
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        // quake, core and core2 all use KaurnFx.Quake. They differ in the first value (17, 0 and
        // 42), and all spawn at the Face point.
        int quake = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Quake, false, false, 17f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        int core = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Quake, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        // Four offsets, one at each corner of a box reaching 30 one way and 14 the other. Each is
        // passed as the two values after the flags for one RodFence effect.
        var offsets = new[] { new UnityEngine.Vector2(30f, 14f), new UnityEngine.Vector2(30f, -14f),
            new UnityEngine.Vector2(-30f, 14f), new UnityEngine.Vector2(-30f, -14f) };
        var pillars = new System.Collections.Generic.List<int>();
        foreach (var o in offsets)
            pillars.Add(CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.RodFence, false, false, o.x, o.y, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null));
        // Input stays free until 3, and the quake, charge, heat and sound all fire at 4. Every
        // slam and the fence fire KrnHeat.
        var slam = new CrawlFurther.Art.ClipBuilder(sh, "Slam", "ModKrnColossusSlam").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimInputOff")
            .Ev(4, "AnimAttack", quake, 0f).Ev(4, "KrnCharge").Ev(4, "KrnHeat").EvO(4, "AnimSound", v).Ev(-1, "AnimRun").Build();
        int core2 = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Quake, false, false, 42f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        var slam2 = new CrawlFurther.Art.ClipBuilder(sh, "Slam", "ModKrnColossusSlam2").Once().Speed(1.1f)
            .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimInputOff")
            .Ev(4, "AnimAttack", quake, 0f).Ev(4, "KrnCharge").Ev(4, "KrnHeat").Ev(-1, "AnimRun").Build();
        // The aftershock adds core2 at 4 with 0.18 as its last argument, after the plain quake.
        var slam3 = new CrawlFurther.Art.ClipBuilder(sh, "Slam", "ModKrnColossusAftershock").Once().Speed(0.85f)
            .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimInputOff")
            .Ev(4, "AnimAttack", quake, 0f).Ev(4, "AnimAttack", core2, 0.18f).Ev(4, "KrnCharge").Ev(4, "KrnHeat").EvO(4, "AnimSound", v).Ev(-1, "AnimRun").Build();
        // fence is kept as a builder so the loop can add one event per pillar before Build is
        // called inside SetSpecial.
        var fence = Special(sh, "Fence", "ModKrnColossusFence").Ev(5, "AnimAttack", core, 0f);
        // Pillar i is given 0.02 × (i + 1) as its last argument, so the four pillars get 0.02,
        // 0.04, 0.06 and 0.08, while core fires at 0.
        for (int i = 0; i < pillars.Count; i++)
            fence.Ev(5, "AnimAttack", pillars[i], 0.02f * (i + 1));
        fence.Ev(5, "KrnDischarge").Ev(5, "KrnHeat").EvO(5, "AnimSound", v).Ev(-1, "AnimRun");
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, slam, 0.5f, 0f, 38f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, slam2, 0.5f, 0f, 40f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, slam3, 2.3f, 0f, 66f));
        CrawlFurther.Monsters.Kit.SetSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, fence.Build(), 0, 0f, 40f, 0f), 7.5f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.65f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 18f);
        // Six loops and a one-shot vent clip, each null when the sheet lacks that animation. All
        // are static on ColossusOverheat.
        ColossusOverheat.HotIdle = Looped(sh, "IdleH1", "ModKrnColossusIdleH1");
        ColossusOverheat.HotRun = Looped(sh, "RunH1", "ModKrnColossusRunH1");
        ColossusOverheat.HotterIdle = Looped(sh, "IdleH2", "ModKrnColossusIdleH2");
        ColossusOverheat.HotterRun = Looped(sh, "RunH2", "ModKrnColossusRunH2");
        ColossusOverheat.ColdIdle = Looped(sh, "IdleCold", "ModKrnColossusIdleCold");
        ColossusOverheat.ColdRun = Looped(sh, "RunCold", "ModKrnColossusRunCold");
        ColossusOverheat.VentClip = Once(sh, "Vent", "ModKrnColossusVent");
    }

    static void MasterKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p) ?? a0;
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        int smash = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.MasterSmash, true, true, 22f, 4f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int hit = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.HitFx, false, false, 23f, 2f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var melee = CrawlFurther.Monsters.Kit.Melee(sh, "Swing", "ModKrnMasterSwing", v, 3, smash, 30)
            .Ev(3, "AnimAttack", hit, 0f).Ev(3, "KrnCharge").Build();
        var melee2 = CrawlFurther.Monsters.Kit.Melee(sh, "Swing", "ModKrnMasterSwing2", null, 3, smash, 40).Speed(1.1f)
            .Ev(3, "AnimAttack", hit, 0f).Ev(3, "KrnCharge").Build();
        // This quake, spawned at Self, is used only in the overhand's second strike, together with
        // the hit flash at 10.
        int quake = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Quake, false, false, 30f, 0.01f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        // Two strikes read as (3, smash, 40) and (10, smash, 70). Unlike the smith's double, both
        // strikes use the same effect index.
        var melee3 = CrawlFurther.Monsters.Kit.Melee(sh, "Swing", "ModKrnMasterOverhand", v,
            new float[] { 3, smash, 40, 10, smash, 70 }).Repeat(2).Speed(1.15f)
            .Ev(3, "AnimAttack", hit, 0f).Ev(10, "AnimAttack", hit, 0f).Ev(10, "AnimAttack", quake, 0f).Ev(10, "KrnCharge").Build();
        // KrnVolley fires at 4 and attacks with no registered effect.
        var special2 = Special(sh, "Volley", "ModKrnMasterVolley")
            .Ev(4, "KrnVolley").Ev(4, "KrnDischarge").EvO(4, "AnimSound", v).Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee, 0.5f, 8f, 32f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee2, 0.5f, 8f, 34f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee3, 2.2f, 8f, 44f));
        CrawlFurther.Monsters.Kit.EnableSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 20f, 120f, 0f), 7f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.6f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 20f);
        // Fills indices 0 to 3 of RodIdle and RodRun.
        for (int n = 0; n <= 3; n++)
        {
            // Index 2 is always set to null, whatever the sheet holds. Indices 0, 1 and 3 are null
            // only when the sheet lacks IdleR or RunR with that number.
            bool blank = n == 2;
            ForgemasterCollector.RodIdle[n] = blank ? null : Looped(sh, "IdleR" + n, "ModKrnMasterIdleR" + n);
            ForgemasterCollector.RodRun[n] = blank ? null : Looped(sh, "RunR" + n, "ModKrnMasterRunR" + n);
        }
    }

    static void WyvernKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p) ?? a0;
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        // Three breath effects with seventh arguments 0, -16 and 16. The sweep fires them in the
        // order -16, 0, 16 with 0.1 between them.
        int breath = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Breath, false, false, 20f, 23f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int breath2 = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Breath, false, false, 20f, 23f, -16f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int breath3 = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Breath, false, false, 20f, 23f, 16f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var shot = CrawlFurther.Monsters.Kit.Shot(sh, "Breath", "ModKrnWyvernBreath", 3, v, 0f, breath).Ev(3, "KrnCharge").Build();
        var shot2 = CrawlFurther.Monsters.Kit.Shot(sh, "Breath", "ModKrnWyvernBreath2", 3, null, 0f, breath).Speed(1.15f).Ev(3, "KrnCharge").Build();
        var shot3 = CrawlFurther.Monsters.Kit.Shot(sh, "Breath", "ModKrnWyvernSweep", 3, v, 0.1f, breath2, breath, breath3).Speed(0.85f).Ev(3, "KrnCharge").Build();
        // Invincibility starts at 0 together with KrnRidePlan and stops at 5 with KrnRideGo. Like
        // the bull's paw, the clip ends with HandOff rather than an AnimRun event.
        var special2 = Special(sh, "Dive", "ModKrnWyvernDive").Ev(0, "AnimStartInvincibility").Ev(0, "KrnRidePlan")
            .Ev(0, "KrnDischarge").EvO(0, "AnimSound", v).Ev(5, "KrnRideGo").Ev(5, "AnimStopInvincibility").HandOff().Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot, 0.5f, 20f, 72f, 18f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot2, 0.5f, 20f, 72f, 18f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot3, 2.2f, 20f, 70f, 18f));
        CrawlFurther.Monsters.Kit.EnableSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 40f, 170f, 0f), 6.5f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.6f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 20f);
        // BurstClip is a one-shot clip stored on WyvernRide, null when the sheet has no "Burst".
        WyvernRide.BurstClip = Once(sh, "Burst", "ModKrnWyvernBurst");
    }

    static void SapperKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p) ?? a0;
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        int can = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Canister, false, false, 12f, 22f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Canister, false, false, 12f, 22f, -16f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Canister, false, false, 12f, 22f, 16f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        var shot = CrawlFurther.Monsters.Kit.Shot(sh, "Lob", "ModKrnSapperLob", 3, v, 0f, can).Ev(3, "KrnCharge").Build();
        var shot2 = CrawlFurther.Monsters.Kit.Shot(sh, "Lob", "ModKrnSapperLob2", 3, null, 0f, can).Speed(1.1f).Ev(3, "KrnCharge").Build();
        // Creates a Finisher template from Canister named "ModKrnPressureBomb". The next statement
        // keys a spawn handler to that template object.
        var pressureGo = CrawlFurther.Monsters.FxKit.Finisher(KaurnFx.Canister, "ModKrnPressureBomb", 1.35f, 1f, null, 1f, null, 1f, null, 18f);
        // The handler runs with each spawned object. It reuses or adds a KrnLobFx on it, calls
        // Reset first, and only then sets the two landing effects and time 0.7, so Reset comes
        // before those values are written.
        CrawlFurther.Monsters.FxFactory.OnSpawn[pressureGo] = go =>
        {
            var b = go.GetComponent<KrnLobFx>() ?? go.AddComponent<KrnLobFx>();
            b.Reset();
            b.land = KaurnFx.CanBurst;
            b.land2 = KaurnFx.Steam;
            b.time = 0.7f;
        };
        int pressure = CrawlFurther.Monsters.Kit.AddEffect(p, pressureGo, false, false, 12f, 22f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        var shot3 = CrawlFurther.Monsters.Kit.Shot(sh, "Lob", "ModKrnSapperPressure", 3, v, 0f, pressure).Speed(0.85f).Ev(3, "KrnCharge").Build();
        // KrnLayCharges fires at 4 together with the discharge.
        var special2 = Special(sh, "Lay", "ModKrnSapperLay").Ev(4, "KrnLayCharges").Ev(4, "KrnDischarge").EvO(4, "AnimSound", v).Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot, 0.5f, 40f, 125f, 36f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot2, 0.5f, 40f, 125f, 36f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot3, 2.2f, 40f, 120f, 36f));
        CrawlFurther.Monsters.Kit.EnableSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 60f, 125f, 50f), 7f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.65f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 16f);
    }

    static void BullKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p);
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        int gore = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.BullGore, true, true, 20f, 16f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int hit = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.HitFx, false, false, 22f, 22f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        // The stud effect spawns at the Face point and is used three times by the paw special.
        int stud = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Stud, false, false, 16f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        var melee = CrawlFurther.Monsters.Kit.Melee(sh, "Hook", "ModKrnBullHook", v, 2, gore, 35).Ev(2, "AnimAttack", hit, 0f).Ev(2, "KrnCharge").Build();
        var melee2 = CrawlFurther.Monsters.Kit.Melee(sh, "Hook", "ModKrnBullHook2", null, 2, gore, 45).Speed(1.1f).Ev(2, "AnimAttack", hit, 0f).Ev(2, "KrnCharge").Build();
        // Two hits read as (2, gore, 110) and (4, gore, 40), each followed by a hit flash at the
        // same position.
        var melee3 = CrawlFurther.Monsters.Kit.Melee(sh, "Hook", "ModKrnBullToss", v, 2, gore, 110, 4, gore, 40).Speed(0.9f)
            .Ev(2, "AnimAttack", hit, 0f).Ev(4, "AnimAttack", hit, 0f).Ev(4, "KrnCharge").Build();
        // Pawing stops movement at 0, attacks with stud at 1, 4 and 7, switches input off at 7 and
        // fires KrnStampede at 8, then hands off without returning to AnimRun.
        var special2 = new CrawlFurther.Art.ClipBuilder(sh, "Paw", "ModKrnBullPaw").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(0, "AnimMoveStop").Ev(7, "AnimInputMultiplyStop").Ev(7, "AnimInputOff")
            .Ev(1, "AnimAttack", stud, 0f).Ev(4, "AnimAttack", stud, 0f).Ev(7, "AnimAttack", stud, 0f)
            .Ev(7, "KrnDischarge").EvO(7, "AnimSound", v).Ev(8, "KrnStampede").HandOff().Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee, 0.45f, 6f, 34f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee2, 0.45f, 6f, 36f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee3, 2f, 6f, 54f));
        CrawlFurther.Monsters.Kit.SetSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 30f, 140f, 0f), 7f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.6f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 14f);
        // ChargeClip and StuckClip are loops on BullMomentum, null when the sheet lacks "Charge"
        // or "Stuck".
        BullMomentum.ChargeClip = Looped(sh, "Charge", "ModKrnBullCharge");
        BullMomentum.StuckClip = Looped(sh, "Stuck", "ModKrnBullStuck");
    }

    static void WargKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p) ?? a0;
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        int bite = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.WargBite, true, true, 22f, 14f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        // bite2 is the same WargBite template as bite, with a first value of 26 instead of 22.
        int bite2 = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.WargBite, true, true, 26f, 14f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int ring = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.PolarRing, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Face, null);
        // Two bites per clip, (2, bite, 40) and (5, bite2, 70). The charge event fires with the
        // second.
        var melee = CrawlFurther.Monsters.Kit.Melee(sh, "Bites", "ModKrnWargBites", v, 2, bite, 40, 5, bite2, 70).Ev(5, "KrnCharge").Build();
        var melee2 = CrawlFurther.Monsters.Kit.Melee(sh, "Bites", "ModKrnWargBites2", null, 2, bite, 50, 5, bite2, 80).Speed(1.1f).Ev(5, "KrnCharge").Build();
        // The shock finisher attaches the StatusDizzy status to a WargBite-based template.
        int shock = CrawlFurther.Monsters.Kit.AddEffect(p, CrawlFurther.Monsters.FxKit.Finisher(KaurnFx.WargBite, "ModKrnWargShock"
            , 1f, 1.1f, CrawlFurther.Monsters.FxFactory.GetStatus("StatusDizzy")), true, true, 26f, 14f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int crackleWhite = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.CrackleWhite, false, false, 26f, 14f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        // Three hits read as (2, bite, 110), (4, bite2, 60) and (6, shock, 60). A white crackle
        // visual is added at 6, and the charge fires at 5.
        var hunt = CrawlFurther.Monsters.Kit.Melee(sh, "Bites", "ModKrnWargHunt", v,
            new float[] { 2, bite, 110, 4, bite2, 60, 6, shock, 60 }).Speed(0.9f).Ev(6, "AnimAttack", crackleWhite, 0f).Ev(5, "KrnCharge").Build();
        // The polarity ring and KrnMagnetize fire together at 3.
        var special2 = Special(sh, "Magnetize", "ModKrnWargMagnetize")
            .Ev(3, "AnimAttack", ring, 0f).Ev(3, "KrnMagnetize").Ev(3, "KrnDischarge").EvO(3, "AnimSound", v).Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee, 0.45f, 8f, 40f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee2, 0.45f, 8f, 42f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, hunt, 2f, 8f, 56f));
        CrawlFurther.Monsters.Kit.EnableSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 20f, 110f, 0f), 7f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.6f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 14f);
    }

    static void HeraldKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p);
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        int lance = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Lance, false, false, 26f, 18f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Lance, false, false, 26f, 18f, -9f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Lance, false, false, 26f, 18f, 9f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var shot = CrawlFurther.Monsters.Kit.Shot(sh, "Lance", "ModKrnHeraldLance", 3, v, 0f, lance).Ev(3, "KrnCharge").Build();
        var shot2 = CrawlFurther.Monsters.Kit.Shot(sh, "Lance", "ModKrnHeraldLance2", 3, null, 0f, lance).Speed(1.15f).Ev(3, "KrnCharge").Build();
        // "ModKrnThunderlance" is a Lance Finisher that passes KaurnFx.Quake as a trailing effect.
        int thunder = CrawlFurther.Monsters.Kit.AddEffect(p, CrawlFurther.Monsters.FxKit.Finisher(KaurnFx.Lance, "ModKrnThunderlance"
            , 1.3f, 1.2f, null, 1f, KaurnFx.Quake, 1f), false, false, 26f, 18f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var shot3 = CrawlFurther.Monsters.Kit.Shot(sh, "Lance", "ModKrnHeraldThunderlance", 3, v, 0f, thunder).Speed(0.85f).Ev(3, "KrnCharge").Build();
        // KrnStorm fires at 4 with the discharge.
        var special2 = Special(sh, "Horn", "ModKrnHeraldHorn").Ev(4, "KrnStorm").Ev(4, "KrnDischarge").EvO(4, "AnimSound", v).Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot, 0.45f, 36f, 150f, 34f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot2, 0.45f, 36f, 150f, 34f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot3, 2.1f, 36f, 140f, 34f));
        CrawlFurther.Monsters.Kit.SetSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 50f, 105f, 0f), 7.5f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.6f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 18f);
    }

    static void MagusKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p) ?? a0;
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        int orb = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.SplitOrb, false, false, 14f, 17f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.SplitOrb, false, false, 14f, 17f, -18f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.SplitOrb, false, false, 14f, 17f, 18f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var shot = CrawlFurther.Monsters.Kit.Shot(sh, "Orb", "ModKrnMagusOrb", 3, v, 0f, orb).Ev(3, "KrnCharge").Build();
        var shot2 = CrawlFurther.Monsters.Kit.Shot(sh, "Orb", "ModKrnMagusOrb2", 3, null, 0f, orb).Speed(1.15f).Ev(3, "KrnCharge").Build();
        // Creates a SplitOrb Finisher template named "ModKrnSunburst". Its spawn handler
        // configures the split behaviour.
        var sunburstGo = CrawlFurther.Monsters.FxKit.Finisher(KaurnFx.SplitOrb, "ModKrnSunburst", 1.4f, 1f, null, 1f, null, 0.85f);
        // Same reuse-or-add pattern as the pressure bomb. Reset runs first, then count is set to 8
        // and fan to 45.
        CrawlFurther.Monsters.FxFactory.OnSpawn[sunburstGo] = go =>
        {
            var s = go.GetComponent<KrnSplitFx>() ?? go.AddComponent<KrnSplitFx>();
            s.Reset();
            s.count = 8;
            s.fan = 45f;
        };
        int sun = CrawlFurther.Monsters.Kit.AddEffect(p, sunburstGo, false, false, 14f, 17f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var shot3 = CrawlFurther.Monsters.Kit.Shot(sh, "Orb", "ModKrnMagusSunburst", 3, v, 0f, sun).Speed(0.85f).Ev(3, "KrnCharge").Build();
        // KrnKindle fires at 5 with the discharge.
        var special2 = Special(sh, "Kindle", "ModKrnMagusKindle").Ev(5, "KrnKindle").Ev(5, "KrnDischarge").EvO(5, "AnimSound", v).Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot, 0.5f, 45f, 150f, 40f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot2, 0.5f, 45f, 150f, 40f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot3, 2.2f, 45f, 140f, 40f));
        CrawlFurther.Monsters.Kit.EnableSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 40f, 130f, 20f), 7f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.65f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 17f);
    }

    static void OrreryKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p);
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        int orb = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Orb, false, false, 16f, 22f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var shot = CrawlFurther.Monsters.Kit.Shot(sh, "Fling", "ModKrnOrreryFling", 3, v, 0f, orb).Ev(3, "KrnCharge").Build();
        var shot2 = CrawlFurther.Monsters.Kit.Shot(sh, "Fling", "ModKrnOrreryFling2", 3, null, 0f, orb).Speed(1.15f).Ev(3, "KrnCharge").Build();
        // The transit shot passes the same orb index three times, with 0.12 between them.
        var shot3 = CrawlFurther.Monsters.Kit.Shot(sh, "Fling", "ModKrnOrreryTransit", 3, v, 0.12f, orb, orb, orb).Speed(0.85f).Ev(3, "KrnCharge").Build();
        // KrnAlign fires at 1, while the voiced sound waits until 8.
        var special2 = Special(sh, "Align", "ModKrnOrreryAlign")
            .Ev(1, "KrnAlign").Ev(1, "KrnDischarge").EvO(8, "AnimSound", v).Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot, 0.45f, 45f, 140f, 40f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot2, 0.45f, 45f, 140f, 40f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot3, 2.1f, 45f, 140f, 40f));
        CrawlFurther.Monsters.Kit.SetSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 30f, 150f, 20f), 7f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.6f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 22f);
    }

    static void PileKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p) ?? a0;
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        // hit1, arc and arc2 share WhipHit and differ only in the seventh argument (0, -22 and
        // 22). visual is a separate non-damage effect.
        int hit1 = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.WhipHit, true, true, 32f, 20f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int visual = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.WhipVis, false, false, 12f, 22f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int arc = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.WhipHit, true, true, 32f, 20f, -22f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int arc2 = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.WhipHit, true, true, 32f, 20f, 22f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var melee = CrawlFurther.Monsters.Kit.Melee(sh, "Whip", "ModKrnPileWhip", v, 3, hit1, 20).Ev(3, "AnimAttack", visual, 0f).Ev(3, "KrnCharge").Build();
        var melee2 = CrawlFurther.Monsters.Kit.Melee(sh, "Whip", "ModKrnPileWhip2", null, 3, hit1, 30).Speed(1.15f).Ev(3, "AnimAttack", visual, 0f).Ev(3, "KrnCharge").Build();
        // The arc attack passes arc to Melee at 3, adds the visual at 3, hit1 at 4 and arc2 at 5,
        // and fires the charge at 3.
        var arcAtk = CrawlFurther.Monsters.Kit.Melee(sh, "Whip", "ModKrnPileArc", v, 3, arc, 20).Speed(0.85f).Ev(3, "AnimAttack", visual, 0f).Ev(4, "AnimAttack", hit1, 0f).Ev(5, "AnimAttack", arc2, 0f).Ev(3, "KrnCharge").Build();
        // KrnSurge fires late, at 7, together with the discharge.
        var special2 = Special(sh, "Surge", "ModKrnPileSurge").Ev(7, "KrnSurge").Ev(7, "KrnDischarge").EvO(7, "AnimSound", v).Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee, 0.45f, 10f, 50f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, melee2, 0.45f, 10f, 52f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, arcAtk, 2f, 10f, 50f));
        CrawlFurther.Monsters.Kit.EnableSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 0f, 80f, 0f), 7f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.6f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 20f);
    }

    static void SpireKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p) ?? a0;
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        // Registers no effects, unlike every other kit. KrnRemoteAim fires at 1 and KrnRemoteFire
        // at 4, so the attack depends on whatever handles those events.
        var relay = new CrawlFurther.Art.ClipBuilder(sh, "Relay", "ModKrnSpireRelay").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
            .Ev(1, "KrnRemoteAim").Ev(4, "KrnRemoteFire").Ev(4, "KrnCharge").EvO(4, "AnimSound", v).Ev(-1, "AnimRun").Build();
        var relay2 = new CrawlFurther.Art.ClipBuilder(sh, "Relay", "ModKrnSpireRelay2").Once().Speed(1.15f)
            .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
            .Ev(1, "KrnRemoteAim").Ev(4, "KrnRemoteFire").Ev(4, "KrnCharge").Ev(-1, "AnimRun").Build();
        // The chorus aims and fires at 4 and again at -1, the same position as the closing AnimRun
        // event, giving a second remote shot.
        var chorus = new CrawlFurther.Art.ClipBuilder(sh, "Relay", "ModKrnSpireChorus").Once().Speed(0.85f)
            .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
            .Ev(1, "KrnRemoteAim").Ev(4, "KrnRemoteFire").Ev(4, "KrnCharge").EvO(4, "AnimSound", v).Ev(-1, "KrnRemoteAim").Ev(-1, "KrnRemoteFire").Ev(-1, "AnimRun").Build();
        var answer = Special(sh, "Answer", "ModKrnSpireAnswer")
            .Ev(4, "KrnAnswer").Ev(4, "KrnDischarge").EvO(4, "AnimSound", v).Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, relay, 0.5f, 45f, 145f, 40f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, relay2, 0.5f, 45f, 145f, 40f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, chorus, 2.2f, 45f, 145f, 40f));
        CrawlFurther.Monsters.Kit.EnableSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, answer, 0, 20f, 130f, 20f), 7.5f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.65f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 30f);
        // RootedClip is a static loop on SpireRemote, null when the sheet lacks "Rooted".
        SpireRemote.RootedClip = Looped(sh, "Rooted", "ModKrnSpireRooted");
    }

    static void MothKit(Player p, CrawlFurther.Art.SpriteSheet sh)
    {
        var attacks = CrawlFurther.Monsters.Kit.Attacks(p);
        var a0 = attacks[0];
        var special = CrawlFurther.Monsters.Kit.Special(p) ?? a0;
        var v = CrawlFurther.Monsters.Kit.Voice(p);
        var mark = CrawlFurther.Monsters.Strike.Mark(p);
        // Four darts with seventh arguments -6, 6, -20 and 20. The normal shots fire the inner
        // pair and the swarm fires all four in the order -20, -6, 6, 20.
        int dart = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Dart, false, false, 12f, 19f, -6f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int dart2 = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Dart, false, false, 12f, 19f, 6f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int dart3 = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Dart, false, false, 12f, 19f, -20f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        int dart4 = CrawlFurther.Monsters.Kit.AddEffect(p, KaurnFx.Dart, false, false, 12f, 19f, 20f, float.NaN, DamageEffectData.eSpawnPoint.Self, null);
        var shot = CrawlFurther.Monsters.Kit.Shot(sh, "Darts", "ModKrnMothDarts", 3, v, 0.06f, dart, dart2).Ev(3, "KrnCharge").Build();
        var shot2 = CrawlFurther.Monsters.Kit.Shot(sh, "Darts", "ModKrnMothDarts2", 3, null, 0.06f, dart, dart2).Speed(1.15f).Ev(3, "KrnCharge").Build();
        var shot3 = CrawlFurther.Monsters.Kit.Shot(sh, "Darts", "ModKrnMothSwarm", 3, v, 0.05f, dart3, dart, dart2, dart4).Speed(0.85f).Ev(3, "KrnCharge").Build();
        // The discharge fires before KrnDrink at the same position 3.
        var special2 = Special(sh, "Drink", "ModKrnMothDrink").Ev(3, "KrnDischarge").Ev(3, "KrnDrink").EvO(3, "AnimSound", v).Ev(-1, "AnimRun").Build();
        attacks.Clear();
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot, 0.45f, 40f, 130f, 36f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot2, 0.45f, 40f, 130f, 36f));
        attacks.Add(CrawlFurther.Monsters.Kit.Attack(a0, shot3, 2f, 40f, 120f, 36f));
        CrawlFurther.Monsters.Kit.EnableSpecial(p, CrawlFurther.Monsters.Kit.Attack(special, special2, 0, 0f, 150f, 0f), 7f);
        CrawlFurther.Monsters.Kit.Order(p, Attacks.eAttackOrderType.RandomUnique, 0.6f);
        CrawlFurther.Monsters.Strike.Feet(p, mark, 19f);
        // FullIdle and FullRun are static loops on MothSparkFall, null when the sheet lacks them.
        MothSparkFall.FullIdle = Looped(sh, "IdleFull", "ModKrnMothIdleFull");
        MothSparkFall.FullRun = Looped(sh, "RunFull", "ModKrnMothRunFull");
    }

    /// <summary>
    /// Every monster in this pack uses this as its customize step. It adds the SlagRod death spawn
    /// with 0 and then calls DeathAtFeet.
    /// </summary>
    static void LeaveRod(UnityEngine.GameObject go, Player p)
    {
        CrawlFurther.Monsters.Kit.AddDeathSpawn(p, KaurnFx.SlagRod, 0);
        CrawlFurther.Monsters.Strike.DeathAtFeet(p);
    }

    /// <summary>
    /// Reads the Powerup's private special-attack effect list through the mod's reflection helper,
    /// using the literal field name.
    /// </summary>
    static System.Collections.Generic.List<DamageEffectData> SpecialEffects(Powerup pu)
        => CrawlFurther.Util.R.Get<System.Collections.Generic.List<DamageEffectData>>(pu, "m_specialAttackDamageEffects");

    /// <summary>
    /// Called from outside this class. It touches Monsters, God and Items, so the static
    /// constructor has run before any line here. Each call adds another AttackSpawned subscription
    /// and another PortraitFor wrapper, so a second call would deliver each attack event twice.
    /// </summary>
    public static void Register()
    {
        // Runs before anything else here because the trait loop reads KaurnFx.Plates and
        // KaurnFx.Shatter directly, and the items' customize steps read other KaurnFx templates.
        KaurnFx.Build();
        foreach (var m in Monsters)
        {
            // A fresh traits object per monster, so no monster shares a behaviours list with
            // another.
            var traits = new CrawlFurther.Monsters.MonsterTraits();
            // Only KrnAnvilSmith gets plates. maxPlates 1 matches the single plate its Plant
            // special grants through ModGainPlates.
            if (m.id == "KrnAnvilSmith")              // plated variant
            {
                traits.maxPlates = 1;
                traits.plateFx = KaurnFx.Plates;
                traits.plateBreakFx = KaurnFx.Shatter;
            }
            // Monsters without a Quirks entry keep an empty behaviours list.
            if (Quirks.TryGetValue(m.id, out var quirk)) traits.behaviours.Add(quirk);
            // Traits are registered under the monster's PrefabName. All 21 are registered in this
            // pass before any MonsterFactory.Build call below.
            CrawlFurther.Monsters.MonsterTraits.Register(m.PrefabName, traits);
        }
        // Builds every monster before LinkEvolutions runs, so each evolveTo id resolves to a
        // monster already built in this call.
        foreach (var m in Monsters) CrawlFurther.Monsters.MonsterFactory.Build(m);
        CrawlFurther.Monsters.MonsterFactory.LinkEvolutions(Monsters);
        // Every attack spawn reported by MonsterEvents passes through OnAttackSpawned.
        CrawlFurther.Monsters.MonsterEvents.AttackSpawned += OnAttackSpawned;

        // gold-idol slot portrait
        CrawlFurther.Gods.DeityFactory.Register(God);
        // The existing portrait delegate is captured so the replacement can forward every case it
        // does not handle.
        var goldPrev = CrawlFurther.Gods.SlotGods.PortraitFor;
        // Returns the gold idol "Idle" clip only for the Gold tier with a non-null perk whose name
        // equals "Kaurn". Every other call goes to the previous delegate, or returns null when
        // there was none.
        CrawlFurther.Gods.SlotGods.PortraitFor = (tier, perk) => tier == CrawlFurther.Gods.SlotTier.Gold && perk != null && perk.GetName() == God.name
            ? CrawlFurther.Gods.SlotArt.Clip("DeityGoldIdolKaurn", "Idle", true) : goldPrev?.Invoke(tier, perk);

        // ItemRegistry.Register is attempted only when ItemPack.Built has the "SpellWickwalk" key.
        // Each item has its own try, so a failure is logged with its id and the next item is still
        // attempted.
        if (CrawlFurther.Content.Items.ItemPack.Built.ContainsKey("SpellWickwalk"))
            foreach (var it in Items)
                try { CrawlFurther.Items.ItemRegistry.Register(it); }
                catch (System.Exception e) { Plugin.Log.LogError($"Item {it.id} failed: {e}"); }
        // This runs whether or not the registration above happened, so ItemPack.Items always
        // receives both ItemDefs.
        CrawlFurther.Content.Items.ItemPack.Items.AddRange(Items);
        CrawlFurther.Monsters.Strike.KeepAllScales();
    }
    /// <summary>
    /// Forwards an attack spawn to the owner's KaurnBehaviour.
    /// </summary>
    static void OnAttackSpawned(Player owner, UnityEngine.GameObject fx, UnityEngine.GameObject template)
    {
        // When owner or fx is null, or the owner has no KaurnBehaviour component, b is null and
        // nothing is forwarded.
        var b = owner != null && fx != null ? owner.GetComponent<KaurnBehaviour>() : null;
        b?.OnAttackSpawned(fx, template);
    }

    /// <summary>
    /// Set only in the static constructor, which runs before Register and the portrait delegate
    /// read God.name.
    /// </summary>
    public static readonly CrawlFurther.Gods.GodDef God;
    public static readonly System.Collections.Generic.List<CrawlFurther.Items.ItemDef> Items;
    /// <summary>
    /// Returns an unbuilt builder for a one-shot clip that switches input off and stops movement at
    /// 0. Callers add their own events and then call Build.
    /// </summary>
    static CrawlFurther.Art.ClipBuilder Special(CrawlFurther.Art.SpriteSheet sh, string anim, string clip)
        => new CrawlFurther.Art.ClipBuilder(sh, anim, clip).Once()
            .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
    /// <summary>
    /// Returns null rather than building when the sheet has no such animation, which is why several
    /// static clip fields above can end up null.
    /// </summary>
    static exSpriteAnimClip Looped(CrawlFurther.Art.SpriteSheet sh, string anim, string clip)
        => sh.Has(anim) ? new CrawlFurther.Art.ClipBuilder(sh, anim, clip).Loop().Build() : null;
    /// <summary>
    /// The one-shot counterpart of Looped, with the same null result when the animation is missing.
    /// </summary>
    static exSpriteAnimClip Once(CrawlFurther.Art.SpriteSheet sh, string anim, string clip)
        => sh.Has(anim) ? new CrawlFurther.Art.ClipBuilder(sh, anim, clip).Once().Build() : null;
}
