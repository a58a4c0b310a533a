/*
 * Defines the Zhekra hive pack and wires it into the game: two minion definitions, twenty-one
 * evolving forms, a god entry and two shop items. Register runs the steps in order: ZhekraFx
 * effects are built first, then per-prefab traits with a signature behaviour looked up by form id,
 * then the larva and grubling prefabs, every form, the evolution links, the deity, the items and
 * two hooks. Each kit method rebuilds a creature's attack list from its first attack, and many
 * also store animation clips in static fields of the signature behaviours. Every form in Monsters
 * runs Hatchling, so its death spawns a larva.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Content.Gods.Zhekra;
using CrawlFurther.Content.Gods.Ossivar;
using CrawlFurther.Content.Items;
using CrawlFurther.Gods;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Zhekra {
// The Zhekra: an insect hive. Three starting forms evolve twice each, and
// every form hatches a larva when it dies.
public static class ZhekraPack {
    /// <summary>
    /// Larva and Grubling sit outside Monsters, so the loops in Register that register traits,
    /// build forms and link evolutions skip them. Larva gets its own traits entry, and both are
    /// built separately and handed to ZhekraFx.BuildLarva. Neither sets customize, so unlike the
    /// forms neither hatches a larva when it dies.
    /// </summary>
    public static readonly MonsterDef Larva = new MonsterDef {
        id = "ZhkLarva",
        art = "ZhkLarva",
        basePrefab = "EnemyFodderMushroom",
        health = 1,
        speedMult = 1.3f,
        kit = LarvaKit,
    };
    /// <summary>
    /// Grubling shares the grub's art and health of 4 but runs GrublingKit, which tunes it as a
    /// minion with no special attack.
    /// </summary>
    public static readonly MonsterDef Grubling = new MonsterDef {
        id = "ZhkGrubling",
        art = "ZhkGrub",
        basePrefab = "EnemyFodderMushroom",
        health = 4,
        speedMult = 0.9f,
        kit = GrublingKit,
    };

    /// <summary>
    /// Three tiers: the three starters cost 0 to evolve, their six children 2.5, and the twelve
    /// final forms 4.5, which list no evolveTo. Each evolveTo id names another entry in this list.
    /// Renaming an id therefore means updating its parent's evolveTo, its Signatures key, the
    /// ModZhkHive literal in Register for the hive, and God.startingMonsters for a starter.
    /// </summary>
    public static readonly List<MonsterDef> Monsters = new List<MonsterDef> {
        new MonsterDef {
            // The kit and customize entries are method groups of this class: a kit takes the
            // creature's Player and sprite sheet, and customize takes its GameObject and Player,
            // matching the signatures of the kit methods and Hatchling.
            id = "ZhkGrub", art = "ZhkGrub", basePrefab = "EnemyGiantRat_Fireball",
            health = 4, speedMult = 0.85f, evolveCost = 0, evolveTo = new[] { "ZhkSpitter", "ZhkSoldier" },
            kit = GrubKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkDrone", art = "ZhkDrone", basePrefab = "EnemyFlyingEye_Dodge",
            health = 3, evolveCost = 0, evolveTo = new[] { "ZhkHornet", "ZhkSiphon" },
            kit = DroneKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkBeetle", art = "ZhkBeetle", basePrefab = "EnemyGiantSpider_Standard",
            health = 4.5f, speedMult = 0.9f, evolveCost = 0, evolveTo = new[] { "ZhkNasute", "ZhkScarab" },
            kit = BeetleKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkSpitter", art = "ZhkSpitter", basePrefab = "EnemyWitch",
            health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "ZhkMother", "ZhkBloater" },
            kit = SpitterKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkSoldier", art = "ZhkSoldier", basePrefab = "EnemyScorpion",
            health = 7, speedMult = 0.9f, evolveCost = 2.5f, evolveTo = new[] { "ZhkMantis", "ZhkAntlion" },
            kit = SoldierKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkHornet", art = "ZhkHornet", basePrefab = "EnemyFlyingEye_Red",
            health = 5.5f, evolveCost = 2.5f, damageMult = 1.3f, evolveTo = new[] { "ZhkHive", "ZhkHunter" },
            kit = HornetKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkSiphon", art = "ZhkSiphon", basePrefab = "EnemyFlyingEye_Rapidfire",
            health = 6, evolveCost = 2.5f, damageMult = 1.3f, evolveTo = new[] { "ZhkGorger", "ZhkBotfly" },
            kit = SiphonKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkNasute", art = "ZhkNasute", basePrefab = "EnemyRatman",
            health = 6.5f, speedMult = 0.9f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "ZhkColossus", "ZhkMortar" },
            kit = NasuteKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkScarab", art = "ZhkScarab", basePrefab = "EnemyOrc",
            health = 6.5f, speedMult = 0.9f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "ZhkStag", "ZhkSunScarab" },
            kit = ScarabKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkMother", art = "ZhkMother", basePrefab = "EnemyPriestess",
            health = 13, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.2f,
            kit = MotherKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkBloater", art = "ZhkBloater", basePrefab = "EnemyBeholder",
            health = 14, speedMult = 0.8f, evolveCost = 4.5f, damageMult = 1.3f,
            kit = BloaterKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkMantis", art = "ZhkMantis", basePrefab = "EnemyCapraDemon",
            health = 12.5f, evolveCost = 4.5f, damageMult = 0.9f,
            kit = MantisKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkAntlion", art = "ZhkAntlion", basePrefab = "EnemyMinotaur",
            health = 13.5f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.1f,
            kit = AntlionKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkHive", art = "ZhkHive", basePrefab = "EnemyGhoul",
            health = 14, speedMult = 0.75f, evolveCost = 4.5f, damageMult = 1.3f,
            kit = HiveKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkHunter", art = "ZhkHunter", basePrefab = "EnemyFlyingEye_Red",
            health = 12.5f, speedMult = 1.1f, evolveCost = 4.5f, damageMult = 1.1f,
            kit = HunterKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkGorger", art = "ZhkGorger", basePrefab = "EnemyEyelessBeast",
            health = 14, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.2f,
            kit = GorgerKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkBotfly", art = "ZhkBotfly", basePrefab = "EnemyFlyingEyeBomber",
            health = 12.5f, evolveCost = 4.5f, damageMult = 1.1f,
            kit = BotflyKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkColossus", art = "ZhkColossus", basePrefab = "EnemyTroll",
            health = 14, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.1f,
            kit = ColossusKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkMortar", art = "ZhkMortar", basePrefab = "EnemyDarkExecutioner_Boomerang",
            health = 13, speedMult = 0.8f, evolveCost = 4.5f, damageMult = 1.3f, attackCooldownMult = 0.7f,
            kit = MortarKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkStag", art = "ZhkStag", basePrefab = "EnemyDarkGuardian",
            health = 14, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.3f,
            kit = StagKit, customize = Hatchling },
        new MonsterDef {
            id = "ZhkSunScarab", art = "ZhkSunScarab", basePrefab = "EnemySkeletonPope",
            health = 13, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.2f,
            kit = SunScarabKit, customize = Hatchling },
    };

    /// <summary>
    /// Maps a form id to the behaviour type that Register adds to that form's traits. ZhkHornet and
    /// ZhkBotfly have no entry, so TryGetValue fails for them and they get only the plate effects.
    /// </summary>
    static readonly Dictionary<string, Type> Signatures = new Dictionary<string, Type> {
        { "ZhkGrub", typeof(GrubGorge) },
        { "ZhkDrone", typeof(DroneLastSting) },
        { "ZhkBeetle", typeof(BeetleShove) },
        { "ZhkSpitter", typeof(SpitterSac) },
        { "ZhkSoldier", typeof(SoldierGuard) },
        { "ZhkSiphon", typeof(SiphonEngorge) },
        { "ZhkNasute", typeof(NasuteBodyguard) },
        { "ZhkScarab", typeof(ScarabStock) },
        { "ZhkMother", typeof(MotherJelly) },
        { "ZhkBloater", typeof(BloaterDeflate) },
        { "ZhkMantis", typeof(MantisReflex) },
        { "ZhkAntlion", typeof(AntlionPit) },
        { "ZhkHive", typeof(HiveComb) },
        { "ZhkHunter", typeof(HunterCarry) },
        { "ZhkGorger", typeof(GorgerBank) },
        { "ZhkColossus", typeof(ColossusPlate) },
        { "ZhkMortar", typeof(MortarSpotters) },
        { "ZhkStag", typeof(StagJaws) },
        { "ZhkSunScarab", typeof(SunScarabFossil) },
    };

    /// <summary>
    /// startingMonsters lists the three forms whose evolveCost is 0. The flavour text is split over
    /// two lines by its newline.
    /// </summary>
    public static readonly GodDef God = new GodDef {
        name = "Zhekra",
        text = "Dead hatch a biting larva",
        flavour = "The hive feeds its young\non the fallen.",
        winText = "THE HIVE FALLS QUIET",
        portraitArt = "DeityZhekra",
        startingMonsters = new[] { "ZhkGrub", "ZhkDrone", "ZhkBeetle" },
    };

    /// <summary>
    /// Set once DeityFactory.Register returns. The portrait hook compares perks to it by reference,
    /// so until then no perk matches.
    /// </summary>
    static Deity s_deity;
    /// <summary>
    /// Cache for the gold idol clip, built on the first request by Idol.
    /// </summary>
    static exSpriteAnimClip s_idol;

    /// <summary>
    /// Call once at load. ZhekraFx is built before anything reads its members, traits are
    /// registered before any prefab is built, and every form is built before the whole list goes to
    /// LinkEvolutions.
    /// </summary>
    public static void Register() {
        // Builds the shared effect prefabs first. The trait loop right below reads ZhekraFx.Plate
        // and ZhekraFx.ResinPop, and the kits and item effects reference other ZhekraFx members.
        ZhekraFx.Build();
        foreach (var def in Monsters) {
            // Each form gets its own traits object, and all of them share the same resin plate and
            // pop effects.
            var traits = new MonsterTraits { plateFx = ZhekraFx.Plate, plateBreakFx = ZhekraFx.ResinPop };
            Type behaviour;
            // Adds the signature behaviour only when Signatures has an entry for this id.
            if (Signatures.TryGetValue(def.id, out behaviour))
                traits.behaviours.Add(behaviour);
            // Traits are keyed by the prefab name the def derives, not by its id.
            MonsterTraits.Register(def.PrefabName, traits);
        }
        // Looks up the traits just registered for the hive form by prefab name and gives them 0.4
        // regeneration per second, with regenAt set to HiveComb.InResin. If the lookup finds
        // nothing, the null check leaves the hive without regeneration instead of throwing.
        var hive = MonsterTraits.Of("ModZhkHive");
        if (hive != null) {
            hive.regenAt = HiveComb.InResin;
            hive.regenPerSecond = 0.4f;
        }
        // The larva gets a lifetime of 8, the splash effect on expiry and the ZhkLarvaLife
        // behaviour. Unlike the forms, it gets no plate effects.
        MonsterTraits.Register(Larva.PrefabName,
            new MonsterTraits { lifetime = 8f, expireFx = ZhekraFx.Splash }.Add<ZhkLarvaLife>());
        // A failed build is passed on as null to BuildLarva rather than stopping registration.
        var larva = MonsterFactory.Build(Larva);
        var grubling = MonsterFactory.Build(Grubling);
        ZhekraFx.BuildLarva(larva != null ? larva.gameObject : null, grubling != null ? grubling.gameObject : null);
        // Builds every form only after all traits are registered, then hands the whole list to
        // LinkEvolutions in one call, since evolveTo ids point at entries further down the list.
        foreach (var def in Monsters)
            MonsterFactory.Build(def);
        MonsterFactory.LinkEvolutions(Monsters);
        // Keeps the returned deity for the reference check in the portrait hook.
        s_deity = DeityFactory.Register(God);
        // Builds the hero item effects and registers the two shop items. Failures in there are
        // logged, not thrown.
        RegisterItems();
        // Every spawned attack effect is passed to OnAttackSpawned, which tags the hero's own
        // shots.
        MonsterEvents.AttackSpawned += OnAttackSpawned;
        // Chains onto any existing portrait hook. The gold tier for this deity returns the idol
        // clip, and every other request goes to the previous hook, or gets null if there was none.
        // The null check on perk matters because ReferenceEquals(null, null) is true, so a null
        // perk would otherwise match while s_deity is still null.
        var prev = SlotGods.PortraitFor;
        SlotGods.PortraitFor = (tier, perk) => {
            if (tier == SlotTier.Gold && !ReferenceEquals(perk, null) && ReferenceEquals(perk, s_deity))
                return Idol();
            return prev != null ? prev(tier, perk) : null;
        };
        Strike.KeepAllScales();
    }

    /// <summary>
    /// Builds the looped gold idol clip on first use and returns the same clip afterwards. If
    /// SlotArt.Clip yields null, the build is simply tried again on the next call.
    /// </summary>
    static exSpriteAnimClip Idol() {
        if (s_idol == null)
            s_idol = SlotArt.Clip("DeityGoldIdolZhekra", "Idle", true);
        return s_idol;
    }

    // The hero's own flying shots get a ZhkHeroShot.
    static void OnAttackSpawned(Player owner, GameObject fx, GameObject template) {
        // Ignores effects with no owner, null effects, and any effect whose owner is not the hero
        // object.
        if (owner == null || fx == null || owner.gameObject != ModUtil.Hero()) return;
        // Only effects that carry ParticleMotion get the marker, and only once, so a repeated
        // event for the same object adds no second ZhkHeroShot.
        if (fx.GetComponent<ParticleMotion>() != null && fx.GetComponent<ZhkHeroShot>() == null)
            fx.AddComponent<ZhkHeroShot>();
    }

    /// <summary>
    /// Both this helper and Once return null when the sheet lacks the animation, so the static clip
    /// fields they fill may hold null on sheets without that art.
    /// </summary>
    static exSpriteAnimClip Looped(SpriteSheet sh, string anim, string clip) {
        return sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Loop().Build() : null;
    }

    static exSpriteAnimClip Once(SpriteSheet sh, string anim, string clip) {
        return sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Once().Build() : null;
    }

    /// <summary>
    /// Builds one looped clip per suffix, in suffix order, reading animation anim+suffix and naming
    /// the clip clip+anim+suffix. For example, clip ModZhkGrub with anim Idle and suffixes "" and
    /// "1" gives ModZhkGrubIdle from Idle and ModZhkGrubIdle1 from Idle1. A missing animation
    /// leaves null at that index.
    /// </summary>
    static exSpriteAnimClip[] Stances(SpriteSheet sh, string anim, string clip,
        params string[] suffixes) {
        var c = new exSpriteAnimClip[suffixes.Length];
        for (int i = 0; i < suffixes.Length; i++)
            c[i] = Looped(sh, anim + suffixes[i], clip + anim + suffixes[i]);
        return c;
    }

    /// <summary>
    /// Starts a one-shot clip that fires AnimInputOff and AnimMoveStop at frame 0, so the creature
    /// stands still for the move. It returns the builder so callers can append events before Build.
    /// </summary>
    static ClipBuilder Still(SpriteSheet sh, string anim, string clip) {
        return new ClipBuilder(sh, anim, clip)
            .Once().Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
    }

    // ---- the kits ----

    static void GrubKit(Player p, SpriteSheet sh) {
        // Every kit follows one pattern: take the player's first attack as a template, build
        // effects and clips, clear the list and refill it. Most kits then set the special and
        // store clips for their signature behaviour.
        var kit = Kit.Attacks(p);
        // Read before kit.Clear below; each new attack is built from this template, so clearing
        // first would lose it.
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        // Strike.Mark returns an id that Strike.Feet takes at the end of the kit.
        int strike = Strike.Mark(p);

        // Four growth stages: suffix index i picks the Bite and Spit animations. The fifth effect
        // argument grows by 1.3 per stage, so the bite runs 14, 15.3, 16.6, 17.9 and the glob 12,
        // 13.3, 14.6, 15.9, while hitboxOut runs from 27 to 30.
        string[] suffix = { "", "1", "2", "3" };
        var attacks = new List<AttackData>();
        var spits = new exSpriteAnimClip[4];
        for (int i = 0; i < 4; i++) {
            int bite = Kit.AddEffect(p, ZhekraFx.GrubBite, true, true, 14f + 1.3f * i, 4);
            int glob = Kit.AddEffect(p, ZhekraFx.AcidSpit, false, false, 12f + 1.3f * i, 6);
            attacks.Add(Kit.Attack(melee,
                Kit.Melee(sh, "Bite" + suffix[i], "ModZhkGrubBite" + suffix[i], voice, 2f, bite, 70f).Build(),
                windup: 1.3f, landing: 12f, hitboxOut: 27f + i));
            spits[i] = Kit.Shot(sh, "Spit" + suffix[i], "ModZhkGrubSpit" + suffix[i], 3, voice, 0f, glob).Build();
        }
        // The attack list ends up in stage order, so attack i matches GrubGorge.Idles, Runs and
        // Spits at index i.
        kit.Clear();
        kit.AddRange(attacks);
        // The special starts as the first-stage spit; GrubGorge.Spits keeps all four spit clips.
        Kit.SetSpecial(p, Kit.Attack(special, spits[0], 0f, 30, 90, 20), meterReset: 5.5f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 5f);
        GrubGorge.Idles = Stances(sh, "Idle", "ModZhkGrub", suffix);
        GrubGorge.Runs = Stances(sh, "Run", "ModZhkGrub", suffix);
        GrubGorge.Spits = spits;
    }

    // Drone: a stinger flyer with a diving special and a last sting.
    static void DroneKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        // The stinger shot serves the normal attack; the two dive hits share their arguments, one
        // for the plain dive and one for the last dive.
        int sting = Kit.AddEffect(p, ZhekraFx.Stinger, false, false, 6, 12);
        int dive = Kit.AddEffect(p, ZhekraFx.DroneDive, true, true, 6, 7);
        int diveLast = Kit.AddEffect(p, ZhekraFx.DroneDiveLast, true, true, 6, 7);
        var melButton = Kit.Shot(sh, "Sting", "ModZhkDroneSting", 3, voice, 0f, sting).Build();
        // Builds a one-shot dive clip. Input freezes over frames 0 and 1, and on frame 2 the drone
        // moves forward at 200, fires the effect and plays the voice. Frame 5 stops the move. A
        // fatal dive also queues ModZhkLastSting at -1, ahead of AnimRun.
        Func<string, int, bool, exSpriteAnimClip> shot = delegate(string anim, int fx, bool fatal) {
            var b = new ClipBuilder(sh, anim, "ModZhkDrone" + anim).Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .EvF(2, "AnimMove", 200f, 0f).Ev(2, "AnimAttack", fx).EvO(2, "AnimSound", voice).Ev(5, "AnimMoveStop");
            if (fatal) b.Ev(-1, "ModZhkLastSting");
            return b.Ev(-1, "AnimRun").Build();
        };
        kit.Clear();
        kit.Add(Kit.Attack(melee, melButton, windup: 1.2f, landing: 45f, hitboxOut: 100f, shakeDelay: 35f));
        // The special is the non-fatal dive; the fatal version goes only to DroneLastSting.
        Kit.SetSpecial(p, Kit.Attack(special, shot("Dive", dive, false), 0f, 25, 80, 0), meterReset: 5.5f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 12f);
        DroneLastSting.IdleLast = Looped(sh, "IdleLast", "ModZhkDroneIdleLast");
        DroneLastSting.RunLast = Looped(sh, "RunLast", "ModZhkDroneRunLast");
        // The sheet is checked here because the delegate builds without testing it, unlike Looped.
        // A sheet without DiveLast leaves the field null.
        DroneLastSting.DiveLast = sh.Has("DiveLast") ? shot("DiveLast", diveLast, true) : null;
    }

    // Beetle: a snapping brawler that spits resin.
    static void BeetleKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        // A snap effect serves the melee and a resin glob serves the special; this kit stores
        // nothing for BeetleShove.
        int snap = Kit.AddEffect(p, ZhekraFx.BeetleSnap, true, true, 11, 3);
        int glob = Kit.AddEffect(p, ZhekraFx.ResinGlob, false, false, 10, 1);
        var snapAny = Kit.Melee(sh, "Snap", "ModZhkBeetleSnap", voice, 2f, snap, 60f).Build();
        var resin = Kit.Shot(sh, "Resin", "ModZhkBeetleResin", 3, voice, 0f, glob).Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, snapAny, 1.2f, 12, 26));
        Kit.SetSpecial(p, Kit.Attack(special, resin, 0f, 30, 90, 0), meterReset: 6);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 5f);
    }

    // Spitter: lobs acid; with a full sac the lob is wider and empties the
    // sac. Its special lays an egg.
    static void SpitterKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        // The plain and wide globs back the two lob attacks. The egg effect carries a negative
        // fifth argument, -9, unlike the attack effects.
        int glob = Kit.AddEffect(p, ZhekraFx.AcidGlob, false, false, 12, 1);
        int wide = Kit.AddEffect(p, ZhekraFx.AcidGlobWide, false, false, 12, 1);
        int egg = Kit.AddEffect(p, ZhekraFx.LarvaEgg, false, false, -9, 2);
        var lob = Kit.Shot(sh, "Lob", "ModZhkSpitterLob", 3, voice, 0f, glob).Build();
        // The full-sac lob fires the wide glob and also sends ModZhkSacEmpty on frame 3.
        var lobFull = Kit.Shot(sh, "LobFull", "ModZhkSpitterLobFull", 3, voice, 0f, wide)
            .Ev(3, "ModZhkSacEmpty").Build();
        var laid = Still(sh, "Egg", "ModZhkSpitterEgg").Ev(4, "AnimAttack", egg).EvO(4, "AnimSound", voice)
            .Ev(-1, "AnimRun").Build();
        kit.Clear();
        // Attack 0 is the plain lob and attack 1 the full-sac lob, with identical timing values.
        kit.Add(Kit.Attack(melee, lob, 1.6f, 50, 120, 40));
        kit.Add(Kit.Attack(melee, lobFull, 1.6f, 50, 120, 40));
        Kit.SetSpecial(p, Kit.Attack(special, laid, 0f, 0, 140, 30), meterReset: 6.5f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 10f);
        // Four stance clips each for idle and run, suffixes "" to "3", stored in SpitterSac in
        // that order.
        SpitterSac.Idles = Stances(sh, "Idle", "ModZhkSpitter", "", "1", "2", "3");
        SpitterSac.Runs = Stances(sh, "Run", "ModZhkSpitter", "", "1", "2", "3");
    }

    // Soldier: a chitin warrior with scythe swings and a guard stance.
    static void SoldierKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        int scythe = Kit.AddEffect(p, ZhekraFx.Scythe, true, true, 13, 9);
        // Both swings hit twice with the same scythe effect. The fast one plays at speed 1.5, uses
        // its own timing values and sends ModZhkSweepDone at -1.
        var slash = Kit.Melee(sh, "Scythe", "ModZhkSoldierScythe", voice, 2f, scythe, 40f, 4f, scythe, 30f).Build();
        var fast = Kit.Melee(sh, "Scythe", "ModZhkSoldierScytheFast", voice, 2f, scythe, 50f, 4f, scythe, 40f)
            .Speed(1.5f).Ev(-1, "ModZhkSweepDone").Build();
        // The guard stands still, continues into GuardHold, turns guard on with ModZhkGuardOn on
        // frame 3 and queues ModZhkGuardOff with AnimRun at -1, so the guard state is switched on
        // and off inside this one clip.
        var guard = Still(sh, "Guard", "ModZhkSoldierGuard").Then("GuardHold", 5).EvO(1, "AnimSound", voice)
            .Ev(3, "ModZhkGuardOn").Ev(-1, "ModZhkGuardOff").Ev(-1, "AnimRun").Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, slash, 1.3f, 14, 30));
        kit.Add(Kit.Attack(melee, fast, 1.3f, 14, 30));
        Kit.SetSpecial(p, Kit.Attack(special, guard, 0f, 0, 48, 0), meterReset: 6.5f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 9f);
        // SoldierGuard gets a one-shot Strike clip, or null if the sheet has none.
        SoldierGuard.StrikeClip = Once(sh, "Strike", "ModZhkSoldierStrike");
    }

    // Hornet: a winged stinger — volleys of stingers, and a marking dart.
    static void HornetKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        var thrown = new List<int>();
        // Three stinger effects that differ only in the last argument: -14, 0.01 and 14. The
        // volley fires all three, 0.04 apart.
        foreach (float ox in new[] { -14f, 0.01f, 14f })
            thrown.Add(Kit.AddEffect(p, ZhekraFx.HornetStinger, false, false, 14, 8, ox));
        // The mark dart is a separate effect, fired only by the special.
        int mark = Kit.AddEffect(p, ZhekraFx.MarkDart, false, false, 14, 8);
        var volley = Kit.Shot(sh, "Volley", "ModZhkHornetVolley", 3, voice, 0.04f, thrown.ToArray()).Build();
        var dart = Kit.Shot(sh, "Mark", "ModZhkHornetMark", 4, voice, 0f, mark).Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, volley, 1.4f, 45, 105, 35));
        Kit.SetSpecial(p, Kit.Attack(special, dart, 0f, 40, 130, 30), meterReset: 6f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 8f);
    }

    // Siphon: a fanged feeder with a stab and a lunging, feeding bite.
    static void SiphonKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        int stab = Kit.AddEffect(p, ZhekraFx.Stab, true, true, 16, 7);
        // The feed effect passes true, false where the stab passes true, true.
        int feed = Kit.AddEffect(p, ZhekraFx.FeedStab, true, false, 12, 6);
        var bite = Kit.Melee(sh, "Stab", "ModZhkSiphonStab", voice, 2f, stab, 40f).Build();
        // The feeding lunge freezes input, moves forward at 220 on frame 1 and stops on frame 2.
        // It then fires the feed effect on frames 2, 4 and 6, giving three hits per lunge.
        var engorge = new ClipBuilder(sh, "Feed", "ModZhkSiphonFeed").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
            .EvF(1, "AnimMove", 220f, 0f).EvO(1, "AnimSound", voice)
            .Ev(2, "AnimMoveStop").Ev(2, "AnimAttack", feed).Ev(4, "AnimAttack", feed).Ev(6, "AnimAttack", feed)
            .Ev(-1, "AnimRun").Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, bite, 1.3f, 12, 26));
        Kit.SetSpecial(p, Kit.Attack(special, engorge, 0f, 15, 55, 0), meterReset: 6);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 7f);
        SiphonEngorge.Idles = Stances(sh, "Idle", "ModZhkSiphon", "", "1", "2", "3");
        SiphonEngorge.Runs = Stances(sh, "Run", "ModZhkSiphon", "", "1", "2", "3");
    }

    // Nasute: sprays sticky specks, and shores itself up.
    static void NasuteKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        int speck = Kit.AddEffect(p, ZhekraFx.GlueSpeck, false, false, 16, 13);
        // The same speck effect is passed three times, so each spray fires three specks 0.06
        // apart.
        var specks = Kit.Shot(sh, "Specks", "ModZhkNasuteSpecks", 2, voice, 0.06f, speck, speck, speck).Build();
        // The shore-up stands still and sends ModZhkShoreUp with its sound on frame 4.
        var shoreUp = Still(sh, "ShoreUp", "ModZhkNasuteShoreUp").Ev(4, "ModZhkShoreUp").EvO(4, "AnimSound", voice)
            .Ev(-1, "AnimRun").Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, specks, 1.3f, 20, 65, 15));
        Kit.SetSpecial(p, Kit.Attack(special, shoreUp, 0f, 0, 120, 20), meterReset: 6.5f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 13f);
        // NasuteBodyguard gets the Puff clip, or null if the sheet lacks it.
        NasuteBodyguard.PuffClip = Once(sh, "Puff", "ModZhkNasutePuff");
    }

    // Scarab: a butting brawler that bowls its balls along the ground or
    // hurls them as its special.
    static void ScarabKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        int butt = Kit.AddEffect(p, ZhekraFx.Butt, true, true, 9, 4);
        kit.Clear();
        // Attack 0 is the butt; the loop below appends the three bowls as attacks 1 to 3, in loop
        // order.
        kit.Add(Kit.Attack(melee, Kit.Melee(sh, "Butt", "ModZhkScarabButt", voice, 2f, butt, 40f).Build(),
            windup: 1.4f, landing: 8, hitboxOut: 20));
        var hurls = new exSpriteAnimClip[4];
        // Hurl slot 0 is a butt clip under its own name, while slots 1 to 3 receive the hurl clips
        // from the loop.
        hurls[0] = Kit.Melee(sh, "Butt", "ModZhkScarabButtSpecial", voice, 2f, butt, 40f).Build();
        // For i of 1 and 2 the animation suffix is the number; for 3 it is empty, so the
        // unsuffixed Bowl and Hurl animations belong to i = 3. ZhekraFx.RollBall is read at
        // indices 1 to 3. Each bowl and hurl sends ModZhkBallUsed on frame 3.
        for (int i = 1; i <= 3; i++) {
            string k = i == 3 ? "" : i.ToString();
            int fx = Kit.AddEffect(p, ZhekraFx.RollBall[i], false, false, 14, 1);
            var bowl = Kit.Shot(sh, "Bowl" + k, "ModZhkScarabBowl" + k, 2, voice, 0f, fx).Ev(3, "ModZhkBallUsed").Build();
            kit.Add(Kit.Attack(melee, bowl, 1.6f, 30, 110, 20));
            hurls[i] = Still(sh, "Hurl" + k, "ModZhkScarabHurl" + k).EvO(3, "AnimSound", voice).Ev(3, "ModZhkHurl")
                .Ev(3, "ModZhkBallUsed").Ev(-1, "AnimRun").Build();
        }
        // The special starts as hurls[3], the unsuffixed hurl; ScarabStock.Hurls keeps all four
        // clips.
        Kit.SetSpecial(p, Kit.Attack(special, hurls[3], 0f, 30, 150, 20), meterReset: 6);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 5f);
        // Suffixes "0", "1", "2" and "" put the unsuffixed stance at index 3, matching the bowl
        // and hurl numbering above.
        ScarabStock.Idles = Stances(sh, "Idle", "ModZhkScarab", "0", "1", "2", "");
        ScarabStock.Runs = Stances(sh, "Run", "ModZhkScarab", "0", "1", "2", "");
        ScarabStock.Hurls = hurls;
    }

    // Mother: acid rain, and a call that lays eggs.
    static void MotherKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        int frenzy = Kit.AddEffect(p, ZhekraFx.Pheromone, false, false, 0, 0, 0, float.NaN, (DamageEffectData.eSpawnPoint)4);
        // Two egg effects differ only in the fifth argument, -24 and -19, and the call fires them
        // one frame apart.
        int egg1 = Kit.AddEffect(p, ZhekraFx.LarvaEgg, false, false, -24, 1);
        int egg2 = Kit.AddEffect(p, ZhekraFx.LarvaEgg, false, false, -19, 1);
        // The rain freezes input by frame 2 and sends ZhkAcidRain with its sound on frame 3. It
        // fires no AnimAttack effect of its own.
        var rain = new ClipBuilder(sh, "Rain", "ModZhkMotherRain").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
            .Ev(3, "ZhkAcidRain").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
        // The call fires the frenzy effect and ZhkFrenzyCall together on frame 2, then one egg on
        // frame 4 and the other on frame 5.
        var call = Still(sh, "Call", "ModZhkMotherCall").Ev(2, "AnimAttack", frenzy).Ev(2, "ZhkFrenzyCall")
            .EvO(2, "AnimSound", voice).Ev(4, "AnimAttack", egg1).Ev(5, "AnimAttack", egg2)
            .Ev(-1, "AnimRun").Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, rain, 2f, 40, 150, 30));
        Kit.SetSpecial(p, Kit.Attack(special, call, 0f, 0, 200, 20), meterReset: 7.5f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 20f);
    }

    // Bloater: blows bubbles high, mid and low, and deflates.
    static void BloaterKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        kit.Clear();
        string[] suffix = { "", "Mid", "Low" };
        for (int i = 0; i < 3; i++) {
            // Bubble is read in reverse: i = 0 (high) uses Bubble[2], Mid uses Bubble[1] and Low
            // uses Bubble[0]. The fifth argument drops by 3 per step, giving 18, 15, 12, and the
            // sixth gives 15, 12, 9.
            int bubble = Kit.AddEffect(p, ZhekraFx.Bubble[2 - i], false, false, 18 - 3 * i, 15 - 3 * i);
            kit.Add(Kit.Attack(melee, Kit.Shot(sh, "Blow" + suffix[i], "ModZhkBloaterBlow" + suffix[i], 4, voice, 0f, bubble).Build(),
                windup: 2f, landing: 40, hitboxOut: 120, shakeDelay: 30));
        }
        // The deflate starts still on Whistle, continues into Zip, and sends ModZhkDeflate on
        // frame 4.
        var deflate = Still(sh, "Whistle", "ModZhkBloaterDeflate").Then("Zip", 6).EvO(0, "AnimSound", voice)
            .Ev(4, "ModZhkDeflate").Ev(-1, "AnimRun").Build();
        Kit.SetSpecial(p, Kit.Attack(special, deflate, 0f, 20, 110, 0), meterReset: 7f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 15f);
        // The stances reuse the blow suffix array, so stance index i matches attack i.
        BloaterDeflate.Idles = Stances(sh, "Idle", "ModZhkBloater", suffix);
        BloaterDeflate.Runs = Stances(sh, "Run", "ModZhkBloater", suffix);
        BloaterDeflate.LimpClip = Looped(sh, "Limp", "ModZhkBloaterLimp");
    }

    // Mantis: razor arms, and a scissor strike that cuts both ways.
    static void MantisKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        int reap = Kit.AddEffect(p, ZhekraFx.Reap, true, true, 13, 14);
        // Two scissor hits from the same effect with different arguments, both fired on frame 3
        // while the clip moves forward with AnimMoveStick at 40.
        int cut = Kit.AddEffect(p, ZhekraFx.ScissorHit, true, true, 14, 16);
        int cutBack = Kit.AddEffect(p, ZhekraFx.ScissorHit, true, true, 16, 13);
        var blades = Kit.Melee(sh, "Blades", "ModZhkMantisBlades", voice, 2f, reap, 40f, 4f, reap, 30f).Build();
        var scissor = new ClipBuilder(sh, "Scissor", "ModZhkMantisScissor").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
            .EvF(3, "AnimMoveStick", 40f, 0f).Ev(3, "AnimAttack", cut).Ev(3, "AnimAttack", cutBack)
            .EvO(3, "AnimSound", voice).Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, blades, 1.4f, 14, 28));
        Kit.SetSpecial(p, Kit.Attack(special, scissor, 0f, 12, 34, 0), meterReset: 7f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 14f);
        MantisReflex.ReflexClip = Once(sh, "Reflex", "ModZhkMantisReflex");
    }

    // Antlion: a clamping bite, and digs itself a pit.
    static void AntlionKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        int clamp = Kit.AddEffect(p, ZhekraFx.Clamp, true, true, 20, 6);
        int dig = Kit.AddEffect(p, ZhekraFx.Dirt, false, false, 0, 0, 0, float.NaN, (DamageEffectData.eSpawnPoint)4);
        var bite = Kit.Melee(sh, "Clamp", "ModZhkAntlionClamp", voice, 2f, clamp, 40f).Build();
        // The dig fires the dirt effect on frames 0 and 3 and queues ModZhkPit at -1. Unlike the
        // other specials, it queues no AnimRun.
        var dig1 = Still(sh, "Dig", "ModZhkAntlionDig").Ev(0, "AnimAttack", dig).EvO(0, "AnimSound", voice)
            .Ev(3, "AnimAttack", dig).Ev(-1, "ModZhkPit").Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, bite, 1.5f, 14, 30));
        Kit.SetSpecial(p, Kit.Attack(special, dig1, 0f, 0, 45, 0), meterReset: 7.5f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 7f);
        // AntlionPit gets its pit idle, flick and emerge clips; any of them is null if the sheet
        // lacks that animation.
        AntlionPit.PitIdle = Looped(sh, "PitIdle", "ModZhkAntlionPitIdle");
        AntlionPit.FlickClip = Once(sh, "Flick", "ModZhkAntlionFlick");
        AntlionPit.EmergeClip = Once(sh, "Emerge", "ModZhkAntlionEmerge");
    }

    // Hive: a comb-mass — a carapace slam, and a swarm of wasps.
    static void HiveKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        int slam = Kit.AddEffect(p, ZhekraFx.Slam, true, true, 16, 8);
        // Two swarm clouds offset by -16 and 16, fired by the special 0.1 apart.
        int swarm = Kit.AddEffect(p, ZhekraFx.SwarmCloud, false, false, 14, 14, -16f);
        int swarm2 = Kit.AddEffect(p, ZhekraFx.SwarmCloud, false, false, 14, 14, 16f);
        var slamAny = Kit.Melee(sh, "Slam", "ModZhkHiveSlam", voice, 2f, slam, 30f).Build();
        var wasps = Kit.Shot(sh, "Swarm", "ModZhkHiveSwarm", 3, voice, 0.1f, swarm, swarm2).Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, slamAny, 1.6f, 14, 30));
        Kit.SetSpecial(p, Kit.Attack(special, wasps, 0f, 40, 140, 20), meterReset: 7f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 14f);
        // HiveComb gets cracked idle and run clips. Register also reads HiveComb.InResin for the
        // hive's regeneration.
        HiveComb.IdleCrack = Looped(sh, "IdleCrack", "ModZhkHiveIdleCrack");
        HiveComb.RunCrack = Looped(sh, "RunCrack", "ModZhkHiveRunCrack");
    }

    // Hunter: a lancing flyer that rises to mark.
    static void HunterKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        int lance = Kit.AddEffect(p, ZhekraFx.Lance, true, true, 20, 16);
        var jab = Kit.Melee(sh, "Lance", "ModZhkHunterLance", voice, 3f, lance, 50f).Build();
        // The rise stays still and sends ModZhkHunterMark on frame 6.
        var mark = Still(sh, "Rise", "ModZhkHunterRise").EvO(1, "AnimSound", voice).Ev(6, "ModZhkHunterMark")
            .Ev(-1, "AnimRun").Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, jab, 1.4f, 14, 32));
        Kit.SetSpecial(p, Kit.Attack(special, mark, 0f, 40, 160, 0), meterReset: 6.5f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 16f);
        HunterCarry.CarryClip = Looped(sh, "Carry", "ModZhkHunterCarry");
    }

    // Gorger: a big-gutted brute with a drilling bite and a pump that
    // transfuses.
    static void GorgerKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        int drill = Kit.AddEffect(p, ZhekraFx.Drill, true, true, 16, 12);
        var bit = Kit.Melee(sh, "Drill", "ModZhkGorgerDrill", voice, 2f, drill, 35f).Build();
        // The pump stands still and sends ModZhkTransfuse with its sound on frame 2.
        var pump = Still(sh, "Pump", "ModZhkGorgerPump").Ev(2, "ModZhkTransfuse").EvO(2, "AnimSound", voice)
            .Ev(-1, "AnimRun").Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, bit, 1.5f, 14, 30));
        Kit.SetSpecial(p, Kit.Attack(special, pump, 0f, 0, 140, 20), meterReset: 7f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 12f);
        // GorgerBank gets four stance clips each for idle and run, suffixes "" to "3".
        GorgerBank.Idles = Stances(sh, "Idle", "ModZhkGorger", "", "1", "2", "3");
        GorgerBank.Runs = Stances(sh, "Run", "ModZhkGorger", "", "1", "2", "3");
    }

    // Botfly: a ram, and an egg dart.
    static void BotflyKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        // Botfly has no entry in Signatures, and its kit stores no clips.
        int ram = Kit.AddEffect(p, ZhekraFx.Ram, true, true, 13, 16);
        int dart = Kit.AddEffect(p, ZhekraFx.EggDart, false, false, 10, 18);
        var bomb = Kit.Melee(sh, "Ram", "ModZhkBotflyRam", voice, 2f, ram, 70f).Build();
        var shoot = Kit.Shot(sh, "EggDart", "ModZhkBotflyEggDart", 4, voice, 0f, dart).Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, bomb, 1.4f, 14, 31));
        Kit.SetSpecial(p, Kit.Attack(special, shoot, 0f, 35, 110, 30), meterReset: 7f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 16f);
    }

    // Colossus: a goring brute whose bulldozing charge lays resin plates at
    // its feet and ends on an aftershock.
    static void ColossusKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        int gore = Kit.AddEffect(p, ZhekraFx.Gore, true, true, 18, 12);
        int aftershock = Kit.AddEffect(p, ZhekraFx.BullHit, true, true, 18, 8);
        // The resin plate effect uses the same zero, NaN and spawn point arguments as the mother's
        // pheromone and the antlion's dirt.
        int plate = Kit.AddEffect(p, ZhekraFx.Resin, false, false, 0, 0, 0, float.NaN, (DamageEffectData.eSpawnPoint)4);
        var bat = Kit.Melee(sh, "Gore", "ModZhkColossusGore", voice, 2f, gore, 30f).Build();
        // The bulldoze freezes input, then on frame 2 moves forward at 280 and sends
        // ModZhkBulldoze with 0.28. It drops resin on frames 3 and 5, and on frame 6 it stops and
        // fires the aftershock.
        var charge = new ClipBuilder(sh, "Bulldoze", "ModZhkColossusBulldoze").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
            .EvF(2, "AnimMove", 280f, 0f).EvF(2, "ModZhkBulldoze", 0.28f, 0f).EvO(2, "AnimSound", voice)
            .Ev(3, "AnimAttack", plate).Ev(5, "AnimAttack", plate).Ev(6, "AnimMoveStop")
            .Ev(6, "AnimAttack", aftershock).Ev(-1, "AnimRun").Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, bat, 1.6f, 16, 32));
        Kit.SetSpecial(p, Kit.Attack(special, charge, 0f, 20, 100, 0), meterReset: 7f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 10f);
    }

    // Mortar: lobs shells, and a barrage of three.
    static void MortarKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        // Shells go out through ModZhkShell events carrying an index and 0, not through
        // AnimAttack, so this kit registers no effects.
        var shell = new ClipBuilder(sh, "Shell", "ModZhkMortarShell").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
            .Ev(3, "ModZhkShell", 0, 0f).EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
        // The barrage sends ModZhkShell with indices 0, 1 and 2 on frames 2, 4 and 6, each with
        // its own sound.
        var barrage = Still(sh, "Bombard", "ModZhkMortarBombard").Ev(2, "ModZhkShell", 0, 0f)
            .EvO(2, "AnimSound", voice).Ev(4, "ModZhkShell", 1, 0f).EvO(4, "AnimSound", voice)
            .Ev(6, "ModZhkShell", 2, 0f).EvO(6, "AnimSound", voice).Ev(-1, "AnimRun").Build();
        kit.Clear();
        // Both attacks share the shell clip and differ only in the first timing value, 2.2 and
        // 3.6.
        kit.Add(Kit.Attack(melee, shell, 2.2f, 50, 150, 40));
        kit.Add(Kit.Attack(melee, shell, 3.6f, 50, 150, 40));
        Kit.SetSpecial(p, Kit.Attack(special, barrage, 0f, 40, 160, 30), meterReset: 7.5f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 14f);
    }

    // Stag: a heavy beetle with a pinch, a butt, and an uprooting special.
    static void StagKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        int pinch = Kit.AddEffect(p, ZhekraFx.Pinch, true, true, 30, 6);
        int butt = Kit.AddEffect(p, ZhekraFx.StagButt, true, true, 12, 6);
        // The pinch passes 0 as its last Melee argument, where the butt passes 30.
        var bite = Kit.Melee(sh, "Pinch", "ModZhkStagPinch", voice, 2f, pinch, 0f).Build();
        var gore = Kit.Melee(sh, "Butt", "ModZhkStagButt", voice, 2f, butt, 30f).Build();
        var uproot = new ClipBuilder(sh, "Uproot", "ModZhkStagUproot").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
            .Ev(2, "ModZhkUproot").EvO(2, "AnimSound", voice).Ev(-1, "AnimRun").Build();
        kit.Clear();
        // Attack 0 is the pinch and attack 1 the butt, whose second timing value is 0.
        kit.Add(Kit.Attack(melee, bite, 1.5f, 24, 34));
        kit.Add(Kit.Attack(melee, gore, 1.3f, 0, 18));
        Kit.SetSpecial(p, Kit.Attack(special, uproot, 0f, 20, 38, 0), meterReset: 7f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 6f);
    }

    // Sun Scarab: a shove, and a release.
    static void SunScarabKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        var special = Kit.Special(p);
        var voice = Kit.Voice(p);
        int strike = Strike.Mark(p);
        int shove = Kit.AddEffect(p, ZhekraFx.Shove, true, true, 22, 8);
        var push = Kit.Melee(sh, "Shove", "ModZhkSunScarabShove", voice, 2f, shove, 45f).Build();
        // The release freezes input and sends ModZhkRelease with its sound on frame 2.
        var burst = new ClipBuilder(sh, "Release", "ModZhkSunScarabRelease").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
            .Ev(2, "ModZhkRelease").EvO(2, "AnimSound", voice).Ev(-1, "AnimRun").Build();
        kit.Clear();
        kit.Add(Kit.Attack(melee, push, 1.6f, 16, 34));
        Kit.SetSpecial(p, Kit.Attack(special, burst, 0f, 35, 150, 20), meterReset: 7f);

        Kit.Order(p, 0, -1f);
        Strike.Feet(p, strike, 8f);
        // SunScarabFossil gets four stance clips each, plus separate IdleEmpty and RunEmpty clips.
        SunScarabFossil.Idles = Stances(sh, "Idle", "ModZhkSunScarab", "", "1", "2", "3");
        SunScarabFossil.Runs = Stances(sh, "Run", "ModZhkSunScarab", "", "1", "2", "3");
        SunScarabFossil.IdleEmpty = Looped(sh, "IdleEmpty", "ModZhkSunScarabIdleEmpty");
        SunScarabFossil.RunEmpty = Looped(sh, "RunEmpty", "ModZhkSunScarabRunEmpty");
    }

    // Hatchlings: bite only, no special, tuned as minions.
    static void LarvaKit(Player p, SpriteSheet sh) {
        // Minion kits build one bite, set no special and apply MinionAI tuning. The larva's
        // LarvaBite effect uses 7 and 2 where the grubling's GrubBite uses 14 and 4.
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        int mark = Strike.Mark(p);
        int bite = Kit.AddEffect(p, ZhekraFx.LarvaBite, true, true, 7, 2);
        kit.Clear();
        kit.Add(Kit.Attack(melee, Kit.Melee(sh, "Bite", "ModZhkLarvaBite", Kit.Voice(p), 2f, bite, 40).Build(),
            windup: 1f, landing: 6, hitboxOut: 18));
        R.Set(p, "m_hasSpecialAttack", false);
        Strike.Feet(p, mark, 3f);
        // The larva approaches at 140 with a cooldown multiplier of 1.5. The grubling below uses
        // 160 and 1.8, with a 1.2 windup multiplier.
        MinionAI.Tune(p, approach: 140f, hitbox: 8f, shakeDelay: 13f, windupMul: 1f, cdMul: 1.5f, lifespan: 1f);
    }

    static void GrublingKit(Player p, SpriteSheet sh) {
        var kit = Kit.Attacks(p);
        var melee = kit[0];
        int mark = Strike.Mark(p);
        int bite = Kit.AddEffect(p, ZhekraFx.GrubBite, true, true, 14, 4);
        kit.Clear();
        kit.Add(Kit.Attack(melee, Kit.Melee(sh, "Bite", "ModZhkGrublingBite", Kit.Voice(p), 2f, bite, 60f).Build(),
            windup: 1.3f, landing: 10, hitboxOut: 24));
        R.Set(p, "m_hasSpecialAttack", false);
        Strike.Feet(p, mark, 5f);
        MinionAI.Tune(p, approach: 160f, hitbox: 12f, shakeDelay: 20f, windupMul: 1.2f, cdMul: 1.8f, lifespan: 1f);
    }

    // Every form hatches a larva where it dies.
    static void Hatchling(UnityEngine.GameObject go, Player p) {
        // Used as customize by every entry in Monsters. It adds a death spawn of
        // ZhekraFx.LarvaHatch, which is how each form hatches its larva, then calls
        // Strike.DeathAtFeet for the same player.
        Kit.AddDeathSpawn(p, ZhekraFx.LarvaHatch, 0f);
        Strike.DeathAtFeet(p);
    }

    /// <summary>
    /// Reads the powerup's m_specialAttackDamageEffects list by field name; the Acid Spit
    /// customizer writes into it.
    /// </summary>
    static List<DamageEffectData> Special(Powerup pu) {
        return R.Get<List<DamageEffectData>>(pu, "m_specialAttackDamageEffects");
    }

    /// <summary>
    /// Reads m_effects as a plain IList, so entries must be cast before use, as the Hive Amber
    /// customizer does.
    /// </summary>
    static IList Effects(Powerup pu) {
        return R.Get<IList>(pu, "m_effects");
    }

    // The hero's acid glob and the pool it leaves.
    public static GameObject HeroAcidGlob;
    /// <summary>
    /// These fields stay null until BuildItemFx has run, and the item customizers read them
    /// whenever they run.
    /// </summary>
    public static GameObject HeroAcidPool;

    // The Hive Amber burst.
    public static GameObject HeroResinBurst;

    /// <summary>
    /// Builds the hero versions of the acid glob and pool, and the Hive Amber burst.
    /// </summary>
    static void BuildItemFx() {
        // The pool is built first because the glob's effect is set to leave it. Both are weakened
        // copies, at 0.6 and 0.7.
        HeroAcidPool = FxKit.Weakened(ZhekraFx.AcidPool, "ModZhkHeroAcidPool", 0.6f);
        HeroAcidGlob = FxKit.Weakened(ZhekraFx.AcidGlob, "ModZhkHeroAcidGlob", 0.7f);
        // The glob is configured only when both copies exist; with either missing, the glob stays
        // unconfigured or null.
        if (HeroAcidGlob != null && HeroAcidPool != null) {
            FxFactory.SetEffect(HeroAcidGlob, false, 0.85f, 0, 0, HeroAcidPool, null, null, null, false);
            Strike.ArtAt(HeroAcidGlob, "FxZhkAcidGlob", 14, 14);
            FxFactory.SetContacts(HeroAcidGlob, true, HeroAcidPool);
            FxFactory.SetMotion(HeroAcidGlob, 190, 20, 8, moveAngle: 50);
        }

        // The resin burst is a timed hit carrying the StatusStuckToFloor status, which is what
        // roots monsters near the hero.
        HeroResinBurst = FxKit.TimedHit("ModZhkHeroResinBurst", "skydropExplode", "FxZhkResinBurst", "Play",
            put: 1, slots: 3, weakenedLife: 0.8f,
            status: FxFactory.GetStatus("StatusStuckToFloor"));
        Strike.Ground(HeroResinBurst, "FxZhkResinBurst", 16, 8);
    }

    static void RegisterItems() {
        // A failed effect build is logged and registration carries on, so the hero effect fields
        // may then be null or only partly set up.
        try {
            BuildItemFx();
        } catch (Exception e) {
            Plugin.Log.LogError("Zhekra item FX failed: " + e);
        }
        // The items are registered only when ItemPack.Built already holds SpellWickwalk. Each
        // registration has its own try, so one failure does not stop the other.
        if (ItemPack.Built.ContainsKey("SpellWickwalk")) {
            foreach (var def in Items) {
                try { ItemRegistry.Register(def); }
                catch (Exception e) { Plugin.Log.LogError("Item " + def.id + " failed: " + e); }
            }
        }
        // The items join ItemPack.Items even when the registration above was skipped.
        ItemPack.Items.AddRange(Items);
    }

    /// <summary>
    /// Two shop items. Each customize runs with the cloned powerup and rewires its effects to the
    /// hero prefabs built above.
    /// </summary>
    public static readonly List<ItemDef> Items = new List<ItemDef> {
        // Spits acid that leaves a weakening pool.
        new ItemDef {
            // Cloned from a summon spell. The customizer swaps only the first special effect's
            // object for the hero acid glob, and leaves the list untouched when it is empty or the
            // glob was not built.
            id = "SpellZhkAcidSpit",
            cloneFrom = "SpellCycloneSummon",
            cost = 40f,
            group = "GroupSpellsPurchasable",
            name = "Acid Spit",
            description = "Spit acid that makes monsters more vulnerable",
            bubbleArt = "IconZhkAcidSpitBubble",
            customize = (go, pu) => {
                var specials = Special(pu);
                ItemArt.Wear(HeroAcidGlob, "FxItemAcidSpit", "Fly", true);
                ItemArt.Wear(HeroAcidPool, "FxItemAcidPool", "Life");
                if (specials.Count > 0 && HeroAcidGlob != null)
                    specials[0].m_object = HeroAcidGlob;
            },
        },
        // A hit bursts resin at the player's feet, rooting nearby monsters.
        new ItemDef {
            id = "ArtifactZhkHiveAmber",
            cloneFrom = "PowerupAcidBlood",
            cost = 40f,
            group = "GroupArtifactsPurchasable",
            name = "Hive Amber",
            description = "Resin bursts out when you are hit, rooting monsters",
            bubbleArt = "IconZhkHiveAmberBubble",
            hudArt = "IconZhkHiveAmberHud",
            customize = (go, pu) => {
                var effects = Effects(pu);
                ItemArt.Wear(HeroResinBurst, "FxItemHiveAmber", "Burst");
                var pop = ItemArt.Visual("ModItemHiveAmberPop", "FxItemHiveAmber", "Pop", false);
                // Rewires at most the first two effects: index 0 becomes the resin burst, and
                // index 1 the Pop visual, or ZhekraFx.ResinPop when that visual is null. Entries
                // that are not DamageEffectData are skipped, and each rewired entry is set not to
                // attach. With three effects only 0 and 1 change; with one, only the burst is set.
                for (int i = 0; i < effects.Count && i < 2; i++) {
                    var d = effects[i] as DamageEffectData;
                    if (d == null) continue;
                    d.m_object = i == 0 ? HeroResinBurst : (pop ?? ZhekraFx.ResinPop);
                    d.m_attach = false;
                }
            },
        },
    };
}
}
