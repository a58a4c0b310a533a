/*
 * Builds the insect god's content: the larva and grubling fodder, twenty-one monster definitions
 * linked by evolveTo ids, a kit method per monster, the god, and two shop items. Each kit takes
 * the list Kit.Attacks returns and keeps its first entry as a template. It then registers damage
 * effects, builds animation clips with frame events, and replaces the list with its own attacks
 * and special. Some kits also store clips in static fields on signature behaviour classes.
 * Register runs the steps in order: effects, per-prefab traits, larva prefabs, monster prefabs,
 * evolution links, deity, items, the attack hook and the altar portrait.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using CrawlFurther.Art;
using CrawlFurther.Content.Items;
using CrawlFurther.Gods;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;
using static CrawlFurther.Monsters.Strike;

namespace CrawlFurther.Content.Gods.Zhekra;

/// <summary>The Zhekra pack: a god whose fallen hatch larvae, twenty-one evolving monsters (three starters,
/// six second forms and twelve third forms), and two shop items — the Acid Spit spell and the Hive Amber
/// artifact.</summary>
public static class ZhekraPack
{
    /// <summary>
    /// The 1-HP hatchling spawned by dead hatchlings. It is not in Monsters, so the main loop in
    /// Register never gives it plate traits or a signature. Register builds it separately with an
    /// 8-second lifetime. It has no customize, so Hatchling never adds a death spawn to it and a
    /// dead larva leaves no further larva.
    /// </summary>
    public static readonly MonsterDef Larva = new MonsterDef
    {
        id = "ZhkLarva", art = "ZhkLarva", basePrefab = "EnemyFodderMushroom", health = 1, speedMult = 1.3f,
        kit = LarvaKit,
    };

    /// <summary>
    /// A 4-HP fodder grub on the same base prefab as Larva. Like Larva it sits outside Monsters and
    /// has no customize. Register builds it next to Larva and passes its game object as the second
    /// argument to ZhekraFx.BuildLarva.
    /// </summary>
    public static readonly MonsterDef Grubling = new MonsterDef
    {
        id = "ZhkGrubling", art = "ZhkRoyalGrub", basePrefab = "EnemyFodderMushroom", health = 4, speedMult = 0.9f,
        kit = GrublingKit,
    };

    /// <summary>
    /// The evolution tree in three tiers told apart by evolveCost. The three starters cost 0, the
    /// six second forms 2.5 and the twelve third forms 4.5. Each starter's evolveTo names two
    /// second forms and each second form names two third forms, giving 3 + 6 + 12 = 21. Third forms
    /// have no evolveTo. Every id named in evolveTo must appear in this list, because
    /// LinkEvolutions is given only this list. Every entry uses Hatchling as customize, so each of
    /// these monsters leaves a larva when it dies.
    /// </summary>
    public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
    {
        new MonsterDef { id = "ZhkGrub", art = "ZhkGrub", basePrefab = "EnemyGiantRat_Fireball", health = 4, speedMult = 0.85f,
            evolveCost = 0f, evolveTo = new[] { "ZhkSpitter", "ZhkSoldier" }, kit = GrubKit, customize = Hatchling },
        new MonsterDef { id = "ZhkDrone", art = "ZhkDrone", basePrefab = "EnemyFlyingEye_Dodge", health = 3,
            evolveCost = 0f, evolveTo = new[] { "ZhkHornet", "ZhkSiphon" }, kit = DroneKit, customize = Hatchling },
        new MonsterDef { id = "ZhkBeetle", art = "ZhkBeetle", basePrefab = "EnemyGiantSpider_Standard", health = 4.5f, speedMult = 0.9f,
            evolveCost = 0f, evolveTo = new[] { "ZhkNasute", "ZhkScarab" }, kit = BeetleKit, customize = Hatchling },
        new MonsterDef { id = "ZhkSpitter", art = "ZhkSpitter", basePrefab = "EnemyWitch", health = 5.5f,
            evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "ZhkMother", "ZhkBloater" }, kit = SpitterKit, customize = Hatchling },
        new MonsterDef { id = "ZhkSoldier", art = "ZhkSoldier", basePrefab = "EnemyScorpion", health = 7, speedMult = 0.9f,
            evolveCost = 2.5f, evolveTo = new[] { "ZhkMantis", "ZhkAntlion" }, kit = SoldierKit, customize = Hatchling },
        new MonsterDef { id = "ZhkHornet", art = "ZhkHornet", basePrefab = "EnemyFlyingEye_Red", health = 5.5f,
            evolveCost = 2.5f, damageMult = 1.3f, evolveTo = new[] { "ZhkHive", "ZhkHunter" }, kit = HornetKit, customize = Hatchling },
        new MonsterDef { id = "ZhkSiphon", art = "ZhkSiphon", basePrefab = "EnemyFlyingEye_Rapidfire", health = 6,
            evolveCost = 2.5f, damageMult = 1.3f, evolveTo = new[] { "ZhkGorger", "ZhkBotfly" }, kit = SiphonKit, customize = Hatchling },
        new MonsterDef { id = "ZhkNasute", art = "ZhkNasute", basePrefab = "EnemyRatman", health = 6.5f, speedMult = 0.9f,
            evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "ZhkColossus", "ZhkMortar" }, kit = NasuteKit, customize = Hatchling },
        new MonsterDef { id = "ZhkScarab", art = "ZhkScarab", basePrefab = "EnemyOrc", health = 6.5f, speedMult = 0.9f,
            evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "ZhkStag", "ZhkSunScarab" }, kit = ScarabKit, customize = Hatchling },
        new MonsterDef { id = "ZhkMother", art = "ZhkMother", basePrefab = "EnemyPriestess", health = 13, speedMult = 0.85f,
            evolveCost = 4.5f, damageMult = 1.2f, kit = MotherKit, customize = Hatchling },
        new MonsterDef { id = "ZhkBloater", art = "ZhkBloater", basePrefab = "EnemyBeholder", health = 14, speedMult = 0.8f,
            evolveCost = 4.5f, damageMult = 1.3f, kit = BloaterKit, customize = Hatchling },
        new MonsterDef { id = "ZhkMantis", art = "ZhkMantis", basePrefab = "EnemyCapraDemon", health = 12.5f,
            evolveCost = 4.5f, damageMult = 0.9f, kit = MantisKit, customize = Hatchling },
        new MonsterDef { id = "ZhkAntlion", art = "ZhkAntlion", basePrefab = "EnemyMinotaur", health = 13.5f, speedMult = 0.9f,
            evolveCost = 4.5f, damageMult = 1.1f, kit = AntlionKit, customize = Hatchling },
        new MonsterDef { id = "ZhkHive", art = "ZhkHive", basePrefab = "EnemyGhoul", health = 14, speedMult = 0.75f,
            evolveCost = 4.5f, damageMult = 1.3f, kit = HiveKit, customize = Hatchling },
        new MonsterDef { id = "ZhkHunter", art = "ZhkHunter", basePrefab = "EnemyFlyingEye_Red", health = 12.5f, speedMult = 1.1f,
            evolveCost = 4.5f, damageMult = 1.1f, kit = HunterKit, customize = Hatchling },
        new MonsterDef { id = "ZhkGorger", art = "ZhkGorger", basePrefab = "EnemyEyelessBeast", health = 14, speedMult = 0.85f,
            evolveCost = 4.5f, damageMult = 1.2f, kit = GorgerKit, customize = Hatchling },
        new MonsterDef { id = "ZhkBotfly", art = "ZhkBotfly", basePrefab = "EnemyFlyingEyeBomber", health = 12.5f,
            evolveCost = 4.5f, damageMult = 1.1f, kit = BotflyKit, customize = Hatchling },
        new MonsterDef { id = "ZhkColossus", art = "ZhkColossus", basePrefab = "EnemyTroll", health = 14, speedMult = 0.9f,
            evolveCost = 4.5f, damageMult = 1.1f, kit = ColossusKit, customize = Hatchling },
        new MonsterDef { id = "ZhkMortar", art = "ZhkMortar", basePrefab = "EnemyDarkExecutioner_Boomerang", health = 13, speedMult = 0.8f,
            evolveCost = 4.5f, damageMult = 1.3f, attackCooldownMult = 0.7f, kit = MortarKit, customize = Hatchling },
        new MonsterDef { id = "ZhkStag", art = "ZhkStag", basePrefab = "EnemyDarkGuardian", health = 14, speedMult = 0.9f,
            evolveCost = 4.5f, damageMult = 1.3f, kit = StagKit, customize = Hatchling },
        new MonsterDef { id = "ZhkSunScarab", art = "ZhkSunScarab", basePrefab = "EnemySkeletonPope", health = 13, speedMult = 0.85f,
            evolveCost = 4.5f, damageMult = 1.2f, kit = SunScarabKit, customize = Hatchling },
    };

    // Each monster's signature behaviour.
    private static readonly Dictionary<string, Type> Signatures = new Dictionary<string, Type>
    {
        ["ZhkGrub"] = typeof(GrubGorge), ["ZhkDrone"] = typeof(DroneLastSting), ["ZhkBeetle"] = typeof(BeetleShove),
        ["ZhkSpitter"] = typeof(SpitterSac), ["ZhkSoldier"] = typeof(SoldierGuard), ["ZhkSiphon"] = typeof(SiphonEngorge),
        ["ZhkNasute"] = typeof(NasuteBodyguard), ["ZhkScarab"] = typeof(ScarabStock), ["ZhkMother"] = typeof(MotherJelly),
        ["ZhkBloater"] = typeof(BloaterDeflate), ["ZhkMantis"] = typeof(MantisReflex), ["ZhkAntlion"] = typeof(AntlionPit),
        ["ZhkHive"] = typeof(HiveComb), ["ZhkHunter"] = typeof(HunterCarry), ["ZhkGorger"] = typeof(GorgerBank),
        ["ZhkColossus"] = typeof(ColossusPlate), ["ZhkMortar"] = typeof(MortarSpotters), ["ZhkStag"] = typeof(StagJaws),
        ["ZhkSunScarab"] = typeof(SunScarabFossil),
    };

    /// <summary>
    /// startingMonsters must name the three zero-cost starters in Monsters. The flavour text is
    /// split over two lines by its embedded newline.
    /// </summary>
    public static readonly GodDef God = new GodDef
    {
        name = "Zhekra", text = "Dead hatch a biting larva", flavour = "The hive feeds its young\non the fallen.",
        winText = "THE HIVE FALLS QUIET", portraitArt = "DeityZhekra",
        startingMonsters = new[] { "ZhkGrub", "ZhkDrone", "ZhkBeetle" },
    };

    /// <summary>
    /// Set by Register from DeityFactory.Register and compared by reference in the altar portrait
    /// delegate. The delegate tests perk != null first, so while this is still null no slot is
    /// matched.
    /// </summary>
    private static Deity s_deity;
    /// <summary>
    /// Cache for Idol, built on first request and reused after that.
    /// </summary>
    private static exSpriteAnimClip s_idol;

    // ---- art helpers ---- //

    private static exSpriteAnimClip Looped(SpriteSheet sh, string anim, string clip)
        => sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Loop().Build() : null;

    /// <summary>
    /// Once and Looped return null when the sprite sheet has no animation of that name. The clip
    /// fields they fill on signature classes can therefore hold null.
    /// </summary>
    private static exSpriteAnimClip Once(SpriteSheet sh, string anim, string clip)
        => sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Once().Build() : null;

    /// <summary>
    /// Builds one looped clip per suffix, and index i of the result matches suffix i. For example,
    /// with anim "Idle", clip "ModZhkGrub" and suffixes "" and "1", the results are animation Idle
    /// with clip ModZhkGrubIdle, then Idle1 with ModZhkGrubIdle1. A suffix the sheet lacks leaves a
    /// null entry, so the array length always equals the number of suffixes.
    /// </summary>
    private static exSpriteAnimClip[] Stances(SpriteSheet sh, string anim, string clip, params string[] suffixes)
    {
        var clips = new exSpriteAnimClip[suffixes.Length];
        for (int i = 0; i < suffixes.Length; i++)
            clips[i] = Looped(sh, anim + suffixes[i], clip + anim + suffixes[i]);
        return clips;
    }

    // A one-shot clip that turns input off and stops movement on its first frame.
    private static ClipBuilder Still(SpriteSheet sh, string anim, string clip)
        => new ClipBuilder(sh, anim, clip).Once().Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");

    // ---- the monster kits ---- //

    /// <summary>Zhekra Larva, the 1-HP hatchling the dead leave behind: a single bite and no special.</summary>
    private static void LarvaKit(Player p, SpriteSheet sh)
    {
        // The same pattern opens every kit. The first entry of the attack list becomes the
        // template for each new Kit.Attack, and it must be read before atts.Clear empties the list
        // it came from.
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        // Mark's result is kept and later passed to Strike.Feet together with a per-monster
        // number. This kit uses 3, the smallest in this class, against 20 for the Mother.
        int mark = Mark(p);
        // Offset (7, 2), against the Grubling's (14, 4), both on their own bite effects.
        int bite = Kit.AddEffect(p, ZhekraFx.LarvaBite, attach: true, destroyOnAnimEnd: true, offsetX: 7, offsetY: 2);

        atts.Clear();
        // The trailing 40 is the same argument that the Grubling sets to 60 and the Grub to 70.
        // The range band is 6 to 18, narrower than any other melee band here.
        atts.Add(Kit.Attack(melee, Kit.Melee(sh, "Bite", "ModZhkLarvaBite", Kit.Voice(p), 2, bite, 40).Build(),
            cooldown: 1f, rangeInner: 6, rangeOuter: 18));
        R.Set(p, "m_hasSpecialAttack", false);   // one attack, no special

        Strike.Feet(p, mark, 3f);
        // Only Larva and Grubling are tuned through Ossivar.MinionAI. The Grubling's first five
        // arguments are each equal to or larger than these.
        Ossivar.MinionAI.Tune(p, 140f, 8f, 13f, 1.0f, 1.5f, 1.0f);
    }

    /// <summary>Zhekra Grubling, a 4-HP fodder grub: a single bite and no special.</summary>
    private static void GrublingKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        int mark = Mark(p);
        int bite = Kit.AddEffect(p, ZhekraFx.GrubBite, attach: true, destroyOnAnimEnd: true, offsetX: 14, offsetY: 4);

        atts.Clear();
        // Same shape as LarvaKit, with larger numbers: offset x 14, a range band of 10 to 24 and
        // cooldown 1.3 instead of 1.
        atts.Add(Kit.Attack(melee, Kit.Melee(sh, "Bite", "ModZhkGrublingBite", Kit.Voice(p), 2, bite, 60).Build(),
            cooldown: 1.3f, rangeInner: 10, rangeOuter: 24));
        R.Set(p, "m_hasSpecialAttack", false);

        Strike.Feet(p, mark, 5f);
        Ossivar.MinionAI.Tune(p, 160f, 12f, 20f, 1.2f, 1.8f, 1.0f);
    }

    /// <summary>Zhekra Grub, a starter: four bite stances whose bite offset and reach grow stance by stance, and an
    /// acid spit as its special.</summary>
    private static void GrubKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);

        var bites = new List<AttackData>();
        var spitClips = new exSpriteAnimClip[4];
        string[] suffixes = { "", "1", "2", "3" };
        // One bite effect and one spit effect per stance. With i from 0 to 3, the bite offset x runs
        // 14, 15.3, 16.6, 17.9, the spit offset x runs 12, 13.3, 14.6, 15.9, and rangeOuter runs 27 to
        // 30. Stance 0 uses the bare animation names, such as "Bite" and "Spit".
        for (int i = 0; i < 4; i++)
        {
            int bite = Kit.AddEffect(p, ZhekraFx.GrubBite, attach: true, destroyOnAnimEnd: true, offsetX: 14f + 1.3f * i, offsetY: 4);
            int spit = Kit.AddEffect(p, ZhekraFx.AcidSpit, attach: false, destroyOnAnimEnd: false, offsetX: 12f + 1.3f * i, offsetY: 6);
            bites.Add(Kit.Attack(melee, Kit.Melee(sh, "Bite" + suffixes[i], "ModZhkGrubBite" + suffixes[i], voice, 2, bite, 70).Build(),
                cooldown: 1.3f, rangeInner: 12, rangeOuter: 27f + i));
            spitClips[i] = Kit.Shot(sh, "Spit" + suffixes[i], "ModZhkGrubSpit" + suffixes[i], release: 3, voice, stagger: 0, spit).Build();
        }
        atts.Clear();
        // All four bite stances become attacks. The spit clips do not become attacks; they go to
        // spitClips.
        atts.AddRange(bites);

        // The special starts as the stance-0 spit. The full spitClips array is handed to
        // GrubGorge.Spits below.
        Kit.SetSpecial(p, Kit.Attack(burst, spitClips[0], cooldown: 0f, rangeInner: 30, rangeOuter: 90, rangeRetreat: 20), charge: 5.5f);
        // Every kit calls Kit.Order only after both the attack list and the special are final.
        Kit.Order(p);

        Strike.Feet(p, mark, 5f);

        // These are static fields, so every Grub shares the clips from the most recent GrubKit
        // run. The arrays are indexed by the same four suffixes as the bite attacks.
        GrubGorge.Idles = Stances(sh, "Idle", "ModZhkGrub", suffixes);
        GrubGorge.Runs = Stances(sh, "Run", "ModZhkGrub", suffixes);
        GrubGorge.Spits = spitClips;
    }

    /// <summary>Zhekra Drone, a starter: a ranged sting, and a diving strike as its special; the last-sting
    /// dive raises its own event before it returns to running.</summary>
    private static void DroneKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        // The sting is the only ranged attack and sits highest of the three effects, offset y 12
        // against 7 for both dives. diveLast is registered even when the sheet has no DiveLast
        // animation.
        int sting = Kit.AddEffect(p, ZhekraFx.Stinger, attach: false, destroyOnAnimEnd: false, offsetX: 6, offsetY: 12);
        int dive = Kit.AddEffect(p, ZhekraFx.DroneDive, attach: true, destroyOnAnimEnd: true, offsetX: 6, offsetY: 7);
        int diveLast = Kit.AddEffect(p, ZhekraFx.DroneDiveLast, attach: true, destroyOnAnimEnd: true, offsetX: 6, offsetY: 7);
        var swing = Kit.Shot(sh, "Sting", "ModZhkDroneSting", release: 3, voice, stagger: 0, sting).Build();

        // Frame 0 frees facing, frame 1 stops input multiplying and turns input off, frame 2 moves
        // forward at 200 and fires the effect with sound, and frame 5 stops movement. Events at -1
        // are added in call order. For the fatal dive, ModZhkLastSting is therefore added ahead of
        // AnimRun.
        exSpriteAnimClip Dive(string anim, int fx, bool fatal)
        {
            var b = new ClipBuilder(sh, anim, "ModZhkDrone" + anim)
                .Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .EvF(2, "AnimMove", 200, 0).Ev(2, "AnimAttack", fx).EvO(2, "AnimSound", voice)
                .Ev(5, "AnimMoveStop");
            if (fatal) b.Ev(-1, "ModZhkLastSting");
            return b.Ev(-1, "AnimRun").Build();
        }

        atts.Clear();
        // A ranged band: chosen between 45 and 100, with rangeRetreat at 35.
        atts.Add(Kit.Attack(melee, swing, cooldown: 1.2f, rangeInner: 45, rangeOuter: 100, rangeRetreat: 35));

        // The ordinary dive is built with fatal false, so it never raises ModZhkLastSting.
        Kit.SetSpecial(p, Kit.Attack(burst, Dive("Dive", dive, false), cooldown: 0f, rangeInner: 25, rangeOuter: 80, rangeRetreat: 0), charge: 5.5f);
        Kit.Order(p);

        Strike.Feet(p, mark, 12f);

        DroneLastSting.IdleLast = Looped(sh, "IdleLast", "ModZhkDroneIdleLast");
        DroneLastSting.RunLast = Looped(sh, "RunLast", "ModZhkDroneRunLast");
        // DroneLastSting receives its last-sting idle, run and dive clips here. Each one is null
        // when the sheet lacks the animation.
        DroneLastSting.DiveLast = sh.Has("DiveLast") ? Dive("DiveLast", diveLast, true) : null;
    }

    /// <summary>Zhekra Beetle, a starter: a snap, and a resin glob as its special.</summary>
    private static void BeetleKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        int snap = Kit.AddEffect(p, ZhekraFx.BeetleSnap, attach: true, destroyOnAnimEnd: true, offsetX: 11, offsetY: 3);
        // The resin glob fires as a shot at frame 3 and charges 6 as the special.
        int resin = Kit.AddEffect(p, ZhekraFx.ResinGlob, attach: false, destroyOnAnimEnd: false, offsetX: 10, offsetY: 1);

        atts.Clear();
        atts.Add(Kit.Attack(melee, Kit.Melee(sh, "Snap", "ModZhkBeetleSnap", voice, 2, snap, 60).Build(),
            cooldown: 1.2f, rangeInner: 12, rangeOuter: 26));
        Kit.SetSpecial(p, Kit.Attack(burst, Kit.Shot(sh, "Resin", "ModZhkBeetleResin", release: 3, voice, stagger: 0, resin).Build(),
            cooldown: 0f, rangeInner: 30, rangeOuter: 90, rangeRetreat: 0), charge: 6f);
        Kit.Order(p);

        Strike.Feet(p, mark, 5f);
    }

    /// <summary>Zhekra Spitter: two lobbed acid globs (the full lob empties the sac), and a laid egg as its
    /// special.</summary>
    private static void SpitterKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        // Both lobs use offset (12, 1). Only the full lob uses the wide glob.
        int spit = Kit.AddEffect(p, ZhekraFx.AcidGlob, attach: false, destroyOnAnimEnd: false, offsetX: 12, offsetY: 1);
        int spitWide = Kit.AddEffect(p, ZhekraFx.AcidGlobWide, attach: false, destroyOnAnimEnd: false, offsetX: 12, offsetY: 1);
        // The egg is given an offset x of -9. MotherKit passes the same LarvaEgg effect with -24 and
        // -19.
        int egg = Kit.AddEffect(p, ZhekraFx.LarvaEgg, attach: false, destroyOnAnimEnd: false, offsetX: -9, offsetY: 2);

        var spitShot = Kit.Shot(sh, "Lob", "ModZhkSpitterLob", release: 3, voice, stagger: 0, spit).Build();
        // ModZhkSacEmpty fires on frame 3, the same frame as the shot, so the sac is reported
        // empty as the wide glob leaves.
        var spitLast = Kit.Shot(sh, "LobFull", "ModZhkSpitterLobFull", release: 3, voice, stagger: 0, spitWide)
            .Ev(3, "ModZhkSacEmpty")
            .Build();
        // Still already stops input and movement on frame 0. The egg is fired on frame 4 and the
        // clip hands back to running at its end.
        var cyst = Still(sh, "Egg", "ModZhkSpitterEgg")
            .Ev(4, "AnimAttack", egg).EvO(4, "AnimSound", voice)
            .Ev(-1, "AnimRun").Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, spitShot, cooldown: 1.6f, rangeInner: 50, rangeOuter: 120, rangeRetreat: 40));
        // Both lobs share the same range band, 50 to 120 with rangeRetreat 40.
        atts.Add(Kit.Attack(melee, spitLast, cooldown: 1.6f, rangeInner: 50, rangeOuter: 120, rangeRetreat: 40));

        Kit.SetSpecial(p, Kit.Attack(burst, cyst, cooldown: 0f, rangeInner: 0, rangeOuter: 140, rangeRetreat: 30), charge: 6.5f);

        Kit.Order(p);
        Strike.Feet(p, mark, 10f);

        // Four stances, from the bare name through "3", held statically on SpitterSac and shared
        // by every Spitter.
        SpitterSac.Idles = Stances(sh, "Idle", "ModZhkSpitter", "", "1", "2", "3");
        SpitterSac.Runs = Stances(sh, "Run", "ModZhkSpitter", "", "1", "2", "3");
    }

    /// <summary>Zhekra Soldier: two-hit scythe sweeps (the fast one at 1.5x speed), and a guard stance as its
    /// special.</summary>
    private static void SoldierKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        int scythe = Kit.AddEffect(p, ZhekraFx.Scythe, attach: true, destroyOnAnimEnd: true, offsetX: 13, offsetY: 9);

        // The trailing arguments come in groups of three, one group per hit: (2, scythe, 40) and
        // (4, scythe, 30). The fast sweep raises these to 50 and 40.
        var swings = Kit.Melee(sh, "Scythe", "ModZhkSoldierScythe", voice, 2, scythe, 40, 4, scythe, 30)
            .Build();
        // Played at 1.5x speed, and it raises ModZhkSweepDone at -1. The normal sweep does not
        // raise it.
        var swingsFast = Kit.Melee(sh, "Scythe", "ModZhkSoldierScytheFast", voice, 2, scythe, 50, 4, scythe, 40)
            .Speed(1.5f).Ev(-1, "ModZhkSweepDone")
            .Build();
        // Then appends GuardHold with 5. ModZhkGuardOn fires at frame 3, and ModZhkGuardOff is
        // added at -1 ahead of AnimRun, so the guard is switched off as the clip hands back to
        // running.
        var guard = Still(sh, "Guard", "ModZhkSoldierGuard")
            .Then("GuardHold", 5)
            .EvO(1, "AnimSound", voice).Ev(3, "ModZhkGuardOn")
            .Ev(-1, "ModZhkGuardOff").Ev(-1, "AnimRun").Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, swings, cooldown: 1.3f, rangeInner: 14, rangeOuter: 30));
        atts.Add(Kit.Attack(melee, swingsFast, cooldown: 1.3f, rangeInner: 14, rangeOuter: 30));
        // The guard is chosen only when the target is within 48, with no lower bound.
        Kit.SetSpecial(p, Kit.Attack(burst, guard, cooldown: 0f, rangeInner: 0, rangeOuter: 48, rangeRetreat: 0), charge: 6.5f);

        Kit.Order(p);
        Strike.Feet(p, mark, 9f);

        // SoldierGuard gets a one-shot Strike clip. It is null when the sheet has no Strike
        // animation.
        SoldierGuard.StrikeClip = Once(sh, "Strike", "ModZhkSoldierStrike");
    }

    /// <summary>Zhekra Hornet: a three-stinger fan, a faster second fan and a five-stinger stream, and a
    /// marking dart as its special.</summary>
    private static void HornetKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);

        // Three stingers fanned at -14, 0.01 and 14 degrees. Each angle registers its own effect,
        // and the same three are reused by both volleys.
        var fan = new List<int>();
        foreach (float angle in new[] { -14f, 0.01f, 14f })
            fan.Add(Kit.AddEffect(p, ZhekraFx.HornetStinger, attach: false, destroyOnAnimEnd: false, offsetX: 14, offsetY: 8, angle: angle));
        int dart = Kit.AddEffect(p, ZhekraFx.MarkDart, attach: false, destroyOnAnimEnd: false, offsetX: 14, offsetY: 8);
        int jab = Kit.AddEffect(p, ZhekraFx.HornetStinger, attach: false, destroyOnAnimEnd: false, offsetX: 14, offsetY: 8);
        var swarm = Kit.Shot(sh, "Volley", "ModZhkHornetVolley", release: 3, voice, stagger: 0.04f, fan.ToArray()).Build();
        // A null voice means the second volley plays no sound. It runs at 1.15x speed.
        var swarm2 = Kit.Shot(sh, "Volley", "ModZhkHornetVolley2", release: 3, null, stagger: 0.04f, fan.ToArray()).Speed(1.15f).Build();
        // The stream passes the single jab effect five times with a stagger of 0.06, and runs at
        // 0.85x speed.
        var stream = Kit.Shot(sh, "Volley", "ModZhkHornetStream", release: 3, voice, stagger: 0.06f, jab, jab, jab, jab, jab).Speed(0.85f).Build();
        var markShot = Kit.Shot(sh, "Mark", "ModZhkHornetMark", release: 4, voice, stagger: 0, dart).Build();

        atts.Clear();
        // Both volleys use cooldown 0.4, while the stream uses 1.9, the same low/high split the other
        // multi-attack kits use.
        atts.Add(Kit.Attack(melee, swarm, cooldown: 0.4f, rangeInner: 45, rangeOuter: 105, rangeRetreat: 35));
        atts.Add(Kit.Attack(melee, swarm2, cooldown: 0.4f, rangeInner: 45, rangeOuter: 105, rangeRetreat: 35));
        atts.Add(Kit.Attack(melee, stream, cooldown: 1.9f, rangeInner: 45, rangeOuter: 110, rangeRetreat: 35));

        Kit.SetSpecial(p, Kit.Attack(burst, markShot, cooldown: 0f, rangeInner: 40, rangeOuter: 130, rangeRetreat: 30), charge: 6f);
        // This kit, and the second- and third-form kits that follow the same shape, use
        // BeingDmgAnotherBeingOneEnemyOnly with a combo reset between 0.55 and 0.65. The others use
        // the default Kit.Order.
        Kit.Order(p, Attacks.eAttackOrderType.BeingDmgAnotherBeingOneEnemyOnly, comboReset: 0.6f);

        Strike.Feet(p, mark, 8f);
    }

    /// <summary>Zhekra Siphon: two stabs and a slow draining stab, and a dashing feed that strikes three times
    /// as its special.</summary>
    private static void SiphonKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        int stab = Kit.AddEffect(p, ZhekraFx.Stab, attach: true, destroyOnAnimEnd: true, offsetX: 16, offsetY: 7);
        // The feed stab uses attach true with extend false, unlike the plain stab, which sets both
        // true.
        int feed = Kit.AddEffect(p, ZhekraFx.FeedStab, attach: true, destroyOnAnimEnd: false, offsetX: 12, offsetY: 6);

        var stab1 = Kit.Melee(sh, "Stab", "ModZhkSiphonStab", voice, 2, stab, 40).Build();
        var stab2 = Kit.Melee(sh, "Stab", "ModZhkSiphonStab2", null, 2, stab, 50).Speed(1.15f).Build();
        var drain = Kit.Melee(sh, "Stab", "ModZhkSiphonDraw", voice, 2, feed, 100).Speed(0.85f).Build();
        // The dash moves at 220 from frame 1 and stops at frame 2, then the feed hits on frames 2,
        // 4 and 6, three hits in all.
        var feedClip = new ClipBuilder(sh, "Feed", "ModZhkSiphonFeed").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
            .EvF(1, "AnimMove", 220, 0).EvO(1, "AnimSound", voice)
            .Ev(2, "AnimMoveStop")
            .Ev(2, "AnimAttack", feed).Ev(4, "AnimAttack", feed).Ev(6, "AnimAttack", feed)
            .Ev(-1, "AnimRun").Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, stab1, cooldown: 0.35f, rangeInner: 12, rangeOuter: 28));
        atts.Add(Kit.Attack(melee, stab2, cooldown: 0.35f, rangeInner: 12, rangeOuter: 30));
        // The draining stab is the slowest, at 0.85x speed, and reaches furthest, up to 44 against
        // 28 and 30 for the plain stabs.
        atts.Add(Kit.Attack(melee, drain, cooldown: 1.7f, rangeInner: 14, rangeOuter: 44));

        Kit.SetSpecial(p, Kit.Attack(burst, feedClip, cooldown: 0f, rangeInner: 15, rangeOuter: 55, rangeRetreat: 0), charge: 6f);
        Kit.Order(p, Attacks.eAttackOrderType.BeingDmgAnotherBeingOneEnemyOnly, comboReset: 0.55f);

        Strike.Feet(p, mark, 7f);

        // Four stances, held statically on SiphonEngorge for every Siphon.
        SiphonEngorge.Idles = Stances(sh, "Idle", "ModZhkSiphon", "", "1", "2", "3");
        SiphonEngorge.Runs = Stances(sh, "Run", "ModZhkSiphon", "", "1", "2", "3");
    }

    /// <summary>Zhekra Nasute: three-speck volleys and a glue bomb that leaves a glue field, and a shore-up as
    /// its special.</summary>
    private static void NasuteKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        int speck = Kit.AddEffect(p, ZhekraFx.GlueSpeck, attach: false, destroyOnAnimEnd: false, offsetX: 16, offsetY: 13);

        var fan = new List<int>();
        foreach (float angle in new[] { -30f, -15f, 0.01f, 15f, 30f })
            fan.Add(Kit.AddEffect(p, ZhekraFx.GlueSpeck, attach: false, destroyOnAnimEnd: false, offsetX: 16, offsetY: 13, angle: angle));
        // Each volley fires the single speck effect three times, with a stagger of 0.06.
        var specks = Kit.Shot(sh, "Specks", "ModZhkNasuteSpecks", release: 2, voice, stagger: 0.06f, speck, speck, speck).Build();
        var specks2 = Kit.Shot(sh, "Specks", "ModZhkNasuteSpecks2", release: 2, null, stagger: 0.06f, speck, speck, speck).Speed(1.15f).Build();
        // The bomb is built by FxKit.Finisher from GlueSpeck under its own name, and passes
        // ZhekraFx.GlueField with 0.6 among its arguments. It is then registered like the plain
        // speck, at offset (16, 13).
        int bomb = Kit.AddEffect(p, FxKit.Finisher(ZhekraFx.GlueSpeck, "ModZhkGlueSpeckBomb",
            2f, 1.3f, null, 1f, ZhekraFx.GlueField, 0.6f, null, 18f), attach: false, destroyOnAnimEnd: false, offsetX: 16, offsetY: 13);
        var bombard = Kit.Shot(sh, "Specks", "ModZhkNasuteGlueBomb", release: 2, voice, stagger: 0, bomb).Speed(0.85f).Build();
        // ModZhkShoreUp and the sound both fire on frame 4 of a Still clip.
        var shore = Still(sh, "ShoreUp", "ModZhkNasuteShoreUp")
            .Ev(4, "ModZhkShoreUp").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, specks, cooldown: 0.4f, rangeInner: 20, rangeOuter: 65, rangeRetreat: 15));
        atts.Add(Kit.Attack(melee, specks2, cooldown: 0.4f, rangeInner: 20, rangeOuter: 65, rangeRetreat: 15));
        atts.Add(Kit.Attack(melee, bombard, cooldown: 1.8f, rangeInner: 20, rangeOuter: 60, rangeRetreat: 15));
        Kit.SetSpecial(p, Kit.Attack(burst, shore, cooldown: 0f, rangeInner: 0, rangeOuter: 120, rangeRetreat: 20), charge: 6.5f);
        Kit.Order(p, Attacks.eAttackOrderType.BeingDmgAnotherBeingOneEnemyOnly, comboReset: 0.6f);

        Strike.Feet(p, mark, 13f);

        // NasuteBodyguard gets a one-shot Puff clip, or null when the sheet has none.
        NasuteBodyguard.PuffClip = Once(sh, "Puff", "ModZhkNasutePuff");
    }

    /// <summary>Zhekra Scarab: a butt and three ball bowls, each bowl using up a ball, and a ball hurl as its
    /// special.</summary>
    private static void ScarabKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        int kick = Kit.AddEffect(p, ZhekraFx.Butt, attach: true, destroyOnAnimEnd: true, offsetX: 9, offsetY: 4);

        atts.Clear();
        atts.Add(Kit.Attack(melee, Kit.Melee(sh, "Butt", "ModZhkScarabButt", voice, 2, kick, 40).Build(),
            cooldown: 1.4f, rangeInner: 8, rangeOuter: 20));

        // Index 0 is a butt clip used as a special, and indexes 1 to 3 are the hurls built in the
        // loop.
        var hurls = new exSpriteAnimClip[4];
        hurls[0] = Kit.Melee(sh, "Butt", "ModZhkScarabButtSpecial", voice, 2, kick, 40).Build();
        // For i equal to 3 the suffix is empty. The loop therefore builds Bowl1, Bowl2 and then
        // the bare Bowl, with RollBall[1] to RollBall[3] as effects. Each bowl and each hurl
        // raises ModZhkBallUsed on frame 3.
        for (int i = 1; i <= 3; i++)
        {
            string suffix = i == 3 ? "" : i.ToString();
            int ball = Kit.AddEffect(p, ZhekraFx.RollBall[i], attach: false, destroyOnAnimEnd: false, offsetX: 14, offsetY: 1);
            var bowl = Kit.Shot(sh, "Bowl" + suffix, "ModZhkScarabBowl" + suffix, release: 2, voice, stagger: 0, ball)
                .Ev(3, "ModZhkBallUsed").Build();
            // The attack list ends as the butt plus the three bowls, four attacks in all.
            atts.Add(Kit.Attack(melee, bowl, cooldown: 1.6f, rangeInner: 30, rangeOuter: 110, rangeRetreat: 20));
            hurls[i] = Still(sh, "Hurl" + suffix, "ModZhkScarabHurl" + suffix)
                .EvO(3, "AnimSound", voice).Ev(3, "ModZhkHurl").Ev(3, "ModZhkBallUsed").Ev(-1, "AnimRun").Build();
        }

        // The special starts as hurls[3], the clip on the bare Hurl animation.
        Kit.SetSpecial(p, Kit.Attack(burst, hurls[3], cooldown: 0f, rangeInner: 30, rangeOuter: 150, rangeRetreat: 20), charge: 6f);
        Kit.Order(p);

        Strike.Feet(p, mark, 5f);

        // The suffixes "0", "1", "2" and "" line up with the hurls array, so index 3 is the bare
        // animation in each array.
        ScarabStock.Idles = Stances(sh, "Idle", "ModZhkScarab", "0", "1", "2", "");
        ScarabStock.Runs = Stances(sh, "Run", "ModZhkScarab", "0", "1", "2", "");
        ScarabStock.Hurls = hurls;
    }

    /// <summary>Zhekra Mother: acid rain in three forms, and a call that spreads pheromone and lays two eggs as
    /// its special.</summary>
    private static void MotherKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        // Spawned at the enemy's position with offset (0, 0).
        int pheromone = Kit.AddEffect(p, ZhekraFx.Pheromone, attach: false, destroyOnAnimEnd: false, offsetX: 0, offsetY: 0,
            spawnPoint: DamageEffectData.eSpawnPoint.Enemy);
        // The two eggs use the same LarvaEgg effect with offset x -24 and -19.
        int larva = Kit.AddEffect(p, ZhekraFx.LarvaEgg, attach: false, destroyOnAnimEnd: false, offsetX: -24, offsetY: 1);
        int fodder = Kit.AddEffect(p, ZhekraFx.LarvaEgg, attach: false, destroyOnAnimEnd: false, offsetX: -19, offsetY: 1);

        // The three rain clips raise ZhkAcidRain on frame 3. rain2 runs at 1.1x without sound. The
        // downpour runs at 0.85x and raises ZhkAcidRain a second time at -1, so it rains twice.
        var rain = new ClipBuilder(sh, "Rain", "ModZhkMotherRain").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
            .Ev(3, "ZhkAcidRain").EvO(3, "AnimSound", voice)
            .Ev(-1, "AnimRun").Build();
        var rain2 = new ClipBuilder(sh, "Rain", "ModZhkMotherRain2").Once().Speed(1.1f)
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
            .Ev(3, "ZhkAcidRain")
            .Ev(-1, "AnimRun").Build();
        var downpour = new ClipBuilder(sh, "Rain", "ModZhkMotherDownpour").Once().Speed(0.85f)
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
            .Ev(3, "ZhkAcidRain").EvO(3, "AnimSound", voice)
            .Ev(-1, "ZhkAcidRain").Ev(-1, "AnimRun").Build();
        // Frame 2 fires the pheromone, raises ZhkFrenzyCall and plays the sound. Frames 4 and 5
        // then lay the two eggs.
        var call = Still(sh, "Call", "ModZhkMotherCall")
            .Ev(2, "AnimAttack", pheromone).Ev(2, "ZhkFrenzyCall").EvO(2, "AnimSound", voice)
            .Ev(4, "AnimAttack", larva).Ev(5, "AnimAttack", fodder)
            .Ev(-1, "AnimRun").Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, rain, cooldown: 0.5f, rangeInner: 40, rangeOuter: 150, rangeRetreat: 30));
        atts.Add(Kit.Attack(melee, rain2, cooldown: 0.5f, rangeInner: 40, rangeOuter: 150, rangeRetreat: 30));
        atts.Add(Kit.Attack(melee, downpour, cooldown: 2.4f, rangeInner: 40, rangeOuter: 150, rangeRetreat: 30));

        // The special has the widest band of any kit, up to 200, and charges 7.5.
        Kit.SetSpecial(p, Kit.Attack(burst, call, cooldown: 0f, rangeInner: 0, rangeOuter: 200, rangeRetreat: 20), charge: 7.5f);
        Kit.Order(p, Attacks.eAttackOrderType.BeingDmgAnotherBeingOneEnemyOnly, comboReset: 0.65f);

        Strike.Feet(p, mark, 20f);
    }

    /// <summary>Zhekra Bloater: three bubble blows, weaker and shorter from high to low, and a deflate as its
    /// special.</summary>
    private static void BloaterKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);

        // The list is cleared before the loop here, because the attacks are added inside it.
        atts.Clear();
        string[] suffixes = { "", "Mid", "Low" };
        for (int i = 0; i < 3; i++)
        {
            // Blows run from high to low: i = 0 uses Bubble[2] at offset (18, 15), i = 1
            // uses Bubble[1] at (15, 12), and i = 2 uses Bubble[0] at (12, 9).
            int bubble = Kit.AddEffect(p, ZhekraFx.Bubble[2 - i], attach: false, destroyOnAnimEnd: false, offsetX: 18 - 3 * i, offsetY: 15 - 3 * i);
            atts.Add(Kit.Attack(melee,
                Kit.Shot(sh, "Blow" + suffixes[i], "ModZhkBloaterBlow" + suffixes[i], release: 4, voice, stagger: 0, bubble).Build(),
                cooldown: 2f, rangeInner: 40, rangeOuter: 120, rangeRetreat: 30));
        }

        // Whistle is followed by Zip with 6, and ModZhkDeflate fires on frame 4.
        var deflate = Still(sh, "Whistle", "ModZhkBloaterDeflate")
            .Then("Zip", 6)
            .EvO(0, "AnimSound", voice).Ev(4, "ModZhkDeflate")
            .Ev(-1, "AnimRun").Build();

        Kit.SetSpecial(p, Kit.Attack(burst, deflate, cooldown: 0f, rangeInner: 20, rangeOuter: 110, rangeRetreat: 0), charge: 7f);
        Kit.Order(p);

        Strike.Feet(p, mark, 15f);

        // Three stances whose suffixes "", "Mid" and "Low" match the blows, plus a looped Limp
        // clip.
        BloaterDeflate.Idles = Stances(sh, "Idle", "ModZhkBloater", suffixes);
        BloaterDeflate.Runs = Stances(sh, "Run", "ModZhkBloater", suffixes);
        BloaterDeflate.LimpClip = Looped(sh, "Limp", "ModZhkBloaterLimp");
    }

    /// <summary>Zhekra Mantis: two-hit blade swings and a reaper that adds a double scissor hit, and a scissor
    /// lunge as its special.</summary>
    private static void MantisKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        int reap = Kit.AddEffect(p, ZhekraFx.Reap, attach: true, destroyOnAnimEnd: true, offsetX: 13, offsetY: 14);
        // Two scissor effects with swapped numbers: offset (14, 16) and offset (16, 13). Both fire together wherever they are used.
        int hit = Kit.AddEffect(p, ZhekraFx.ScissorHit, attach: true, destroyOnAnimEnd: true, offsetX: 14, offsetY: 16);
        int hit2 = Kit.AddEffect(p, ZhekraFx.ScissorHit, attach: true, destroyOnAnimEnd: true, offsetX: 16, offsetY: 13);

        var blades = Kit.Melee(sh, "Blades", "ModZhkMantisBlades", voice, 2, reap, 40, 4, reap, 30)
            .Build();
        var blades2 = Kit.Melee(sh, "Blades", "ModZhkMantisBlades2", null, 2, reap, 50, 4, reap, 30)
            .Speed(1.1f).Build();
        // The reaper adds both scissor hits at frame 5, after the two reap hits.
        var reaper = Kit.Melee(sh, "Blades", "ModZhkMantisReaper", voice, 2, reap, 100, 4, reap, 30)
            .Speed(0.9f).Ev(5, "AnimAttack", hit).Ev(5, "AnimAttack", hit2)
            .Build();
        // AnimMoveStick at 40 on frame 3, with both scissor hits on the same frame, then the move
        // stops on frame 4.
        var reflex = new ClipBuilder(sh, "Scissor", "ModZhkMantisScissor").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
            .EvF(3, "AnimMoveStick", 40, 0).Ev(3, "AnimAttack", hit).Ev(3, "AnimAttack", hit2).EvO(3, "AnimSound", voice)
            .Ev(4, "AnimMoveStop")
            .Ev(-1, "AnimRun").Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, blades, cooldown: 0.4f, rangeInner: 14, rangeOuter: 30));
        atts.Add(Kit.Attack(melee, blades2, cooldown: 0.4f, rangeInner: 14, rangeOuter: 32));
        atts.Add(Kit.Attack(melee, reaper, cooldown: 1.9f, rangeInner: 14, rangeOuter: 46));

        Kit.SetSpecial(p, Kit.Attack(burst, reflex, cooldown: 0f, rangeInner: 12, rangeOuter: 34, rangeRetreat: 0), charge: 7f);
        Kit.Order(p, Attacks.eAttackOrderType.BeingDmgAnotherBeingOneEnemyOnly, comboReset: 0.6f);

        Strike.Feet(p, mark, 14f);

        // MantisReflex gets a one-shot Reflex clip, or null when the sheet has none.
        MantisReflex.ReflexClip = Once(sh, "Reflex", "ModZhkMantisReflex");
    }

    /// <summary>Zhekra Antlion: two clamps and a sinking ambush, and a pit dig as its special.</summary>
    private static void AntlionKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);

        int clamp = Kit.AddEffect(p, ZhekraFx.Clamp, attach: true, destroyOnAnimEnd: true, offsetX: 20, offsetY: 6);
        // Dirt is spawned at the enemy's position with offset 0. The same effect is registered
        // again below at offset (20, 0.01).
        int dirt = Kit.AddEffect(p, ZhekraFx.Dirt, attach: false, destroyOnAnimEnd: false, offsetX: 0, offsetY: 0, spawnPoint: DamageEffectData.eSpawnPoint.Enemy);
        var clamp1 = Kit.Melee(sh, "Clamp", "ModZhkAntlionClamp", voice, 2, clamp, 40).Build();
        var clamp2 = Kit.Melee(sh, "Clamp", "ModZhkAntlionClamp2", null, 2, clamp, 50).Speed(1.1f).Build();

        // A clamp finisher carrying the status FxFactory finds under the name StatusLavaSteveGoo.
        // It is used as the ambush's second hit.
        int sink = Kit.AddEffect(p, FxKit.Finisher(ZhekraFx.Clamp, "ModZhkClampSink",
            1f, 1.1f, FxFactory.GetStatus("StatusLavaSteveGoo"), 1f, null, 1f, null, 18f), attach: true, destroyOnAnimEnd: true, offsetX: 20, offsetY: 6);
        int ambushDelve = Kit.AddEffect(p, ZhekraFx.Dirt, attach: false, destroyOnAnimEnd: false, offsetX: 20, offsetY: 0.01f);
        // The ambush hits with clamp, then with sink, and fires ambushDelve on frame 4.
        var ambush = Kit.Melee(sh, "Clamp", "ModZhkAntlionAmbush", voice, 2, clamp, 120, 4, sink, 30)
            .Speed(0.9f).Ev(4, "AnimAttack", ambushDelve).Build();

        // Dirt fires on frames 0 and 3 and ModZhkPit fires at -1. This is the only clip in this
        // class that ends with HandOff rather than an AnimRun event.
        var dig = Still(sh, "Dig", "ModZhkAntlionDig")
            .Ev(0, "AnimAttack", dirt).EvO(0, "AnimSound", voice).Ev(3, "AnimAttack", dirt)
            .Ev(-1, "ModZhkPit")
            .HandOff()
            .Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, clamp1, cooldown: 0.4f, rangeInner: 14, rangeOuter: 32));
        atts.Add(Kit.Attack(melee, clamp2, cooldown: 0.4f, rangeInner: 14, rangeOuter: 34));
        atts.Add(Kit.Attack(melee, ambush, cooldown: 1.9f, rangeInner: 14, rangeOuter: 52));

        Kit.SetSpecial(p, Kit.Attack(burst, dig, cooldown: 0f, rangeInner: 0, rangeOuter: 45, rangeRetreat: 0), charge: 7.5f);
        Kit.Order(p, Attacks.eAttackOrderType.BeingDmgAnotherBeingOneEnemyOnly, comboReset: 0.6f);

        Strike.Feet(p, mark, 7f);

        // AntlionPit gets three clips: a looped PitIdle and one-shot Flick and Emerge clips. Each
        // is null when missing.
        AntlionPit.PitIdle = Looped(sh, "PitIdle", "ModZhkAntlionPitIdle");
        AntlionPit.FlickClip = Once(sh, "Flick", "ModZhkAntlionFlick");
        AntlionPit.EmergeClip = Once(sh, "Emerge", "ModZhkAntlionEmerge");
    }

    /// <summary>Zhekra Hive: two slams and a cracking slam that releases a swarm cloud, and a two-cloud swarm
    /// as its special.</summary>
    private static void HiveKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        int slam = Kit.AddEffect(p, ZhekraFx.Slam, attach: true, destroyOnAnimEnd: true, offsetX: 16, offsetY: 8);
        // Two swarm clouds angled at -16 and 16 degrees form the special. The straight cloud is
        // released by the cracking slam.
        int body = Kit.AddEffect(p, ZhekraFx.SwarmCloud, attach: false, destroyOnAnimEnd: false, offsetX: 14, offsetY: 14, angle: -16f);
        int tail = Kit.AddEffect(p, ZhekraFx.SwarmCloud, attach: false, destroyOnAnimEnd: false, offsetX: 14, offsetY: 14, angle: 16f);
        int crack = Kit.AddEffect(p, ZhekraFx.SwarmCloud, attach: false, destroyOnAnimEnd: false, offsetX: 14, offsetY: 14);

        var slam1 = Kit.Melee(sh, "Slam", "ModZhkHiveSlam", voice, 2, slam, 30).Build();
        var slam2 = Kit.Melee(sh, "Slam", "ModZhkHiveSlam2", null, 2, slam, 40).Speed(1.1f).Build();
        // The cracking slam runs at 0.85x and releases the cloud on frame 3. With rangeOuter 80 it
        // reaches far beyond the plain slams' 32 and 34.
        var slam3 = Kit.Melee(sh, "Slam", "ModZhkHiveCrack", voice, 2, slam, 40)
            .Speed(0.85f).Ev(3, "AnimAttack", crack).Build();

        var swarm = Kit.Shot(sh, "Swarm", "ModZhkHiveSwarm", release: 3, voice, stagger: 0.1f, body, tail).Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, slam1, cooldown: 0.45f, rangeInner: 14, rangeOuter: 32));
        atts.Add(Kit.Attack(melee, slam2, cooldown: 0.45f, rangeInner: 14, rangeOuter: 34));
        atts.Add(Kit.Attack(melee, slam3, cooldown: 2.2f, rangeInner: 14, rangeOuter: 80));

        Kit.SetSpecial(p, Kit.Attack(burst, swarm, cooldown: 0f, rangeInner: 40, rangeOuter: 140, rangeRetreat: 20), charge: 7f);
        Kit.Order(p, Attacks.eAttackOrderType.BeingDmgAnotherBeingOneEnemyOnly, comboReset: 0.6f);

        Strike.Feet(p, mark, 14f);

        // HiveComb's crack clips. HiveComb.InResin is also set as this prefab's regen rule in
        // Register.
        HiveComb.IdleCrack = Looped(sh, "IdleCrack", "ModZhkHiveIdleCrack");
        HiveComb.RunCrack = Looped(sh, "RunCrack", "ModZhkHiveRunCrack");
    }

    /// <summary>Zhekra Hunter: two lance thrusts and a poisoning skewer, and a marking rise as its
    /// special.</summary>
    private static void HunterKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        int lance = Kit.AddEffect(p, ZhekraFx.Lance, attach: true, destroyOnAnimEnd: true, offsetX: 20, offsetY: 16);

        // Both lance attacks put their hit group at 3 rather than the 2 most melee kits use.
        var pierce = Kit.Melee(sh, "Lance", "ModZhkHunterLance", voice, 3, lance, 50).Build();
        var pierce2 = Kit.Melee(sh, "Lance", "ModZhkHunterLance2", null, 3, lance, 60).Speed(1.1f).Build();

        // A lance finisher carrying the poisoned status, used as the skewer's second hit.
        int veinLance = Kit.AddEffect(p, FxKit.Finisher(ZhekraFx.Lance, "ModZhkLanceVenom",
            1f, 1.1f, FxFactory.GetStatus("StatusPoisoned"), 1f, null, 1f, null, 18f), attach: true, destroyOnAnimEnd: true, offsetX: 20, offsetY: 16);
        var snarl = Kit.Melee(sh, "Lance", "ModZhkHunterSkewer", voice, 2, lance, 140, 4, veinLance, 40)
            .Speed(0.9f)
            .Build();

        // ModZhkHunterMark fires on frame 6, late in the Still clip.
        var rise = Still(sh, "Rise", "ModZhkHunterRise")
            .EvO(1, "AnimSound", voice).Ev(6, "ModZhkHunterMark")
            .Ev(-1, "AnimRun").Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, pierce, cooldown: 0.4f, rangeInner: 14, rangeOuter: 34));
        atts.Add(Kit.Attack(melee, pierce2, cooldown: 0.4f, rangeInner: 14, rangeOuter: 36));
        atts.Add(Kit.Attack(melee, snarl, cooldown: 1.9f, rangeInner: 16, rangeOuter: 58));

        Kit.SetSpecial(p, Kit.Attack(burst, rise, cooldown: 0f, rangeInner: 40, rangeOuter: 160, rangeRetreat: 0), charge: 6.5f);
        Kit.Order(p, Attacks.eAttackOrderType.BeingDmgAnotherBeingOneEnemyOnly, comboReset: 0.6f);

        Strike.Feet(p, mark, 16f);

        // HunterCarry gets a looped Carry clip, or null when missing.
        HunterCarry.CarryClip = Looped(sh, "Carry", "ModZhkHunterCarry");
    }

    /// <summary>Zhekra Gorger: two drills and a bleeding bore, and a transfusing pump as its special.</summary>
    private static void GorgerKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        int drill = Kit.AddEffect(p, ZhekraFx.Drill, attach: true, destroyOnAnimEnd: true, offsetX: 16, offsetY: 12);

        var drill1 = Kit.Melee(sh, "Drill", "ModZhkGorgerDrill", voice, 2, drill, 35).Build();
        var drill2 = Kit.Melee(sh, "Drill", "ModZhkGorgerDrill2", null, 2, drill, 45).Speed(1.1f).Build();

        int bleedDrill = Kit.AddEffect(p, FxKit.Finisher(ZhekraFx.Drill, "ModZhkDrillDeep",
            1f, 1.2f, FxFactory.GetStatus("StatusBleeding"), 1f, null, 1f, null, 18f), attach: true, destroyOnAnimEnd: true, offsetX: 16, offsetY: 12);
        // Three hit groups: drill at 2 with 80, drill at 3 with 20, and the bleeding drill at 4
        // with 20.
        var drill3 = Kit.Melee(sh, "Drill", "ModZhkGorgerBore", voice, 2, drill, 80, 3, drill, 20, 4, bleedDrill, 20)
            .Speed(0.85f).Build();
        // ModZhkTransfuse fires on frame 2 with the sound.
        var pump = Still(sh, "Pump", "ModZhkGorgerPump")
            .Ev(2, "ModZhkTransfuse").EvO(2, "AnimSound", voice)
            .Ev(-1, "AnimRun").Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, drill1, cooldown: 0.4f, rangeInner: 14, rangeOuter: 32));
        atts.Add(Kit.Attack(melee, drill2, cooldown: 0.4f, rangeInner: 14, rangeOuter: 34));
        atts.Add(Kit.Attack(melee, drill3, cooldown: 1.9f, rangeInner: 14, rangeOuter: 42));

        Kit.SetSpecial(p, Kit.Attack(burst, pump, cooldown: 0f, rangeInner: 0, rangeOuter: 140, rangeRetreat: 20), charge: 7f);
        Kit.Order(p, Attacks.eAttackOrderType.BeingDmgAnotherBeingOneEnemyOnly, comboReset: 0.6f);

        Strike.Feet(p, mark, 12f);

        // Four stances, held statically on GorgerBank.
        GorgerBank.Idles = Stances(sh, "Idle", "ModZhkGorger", "", "1", "2", "3");
        GorgerBank.Runs = Stances(sh, "Run", "ModZhkGorger", "", "1", "2", "3");
    }

    /// <summary>Zhekra Botfly: two rams and an implanting buzz, and an egg dart as its special.</summary>
    private static void BotflyKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        int ram = Kit.AddEffect(p, ZhekraFx.Ram, attach: true, destroyOnAnimEnd: true, offsetX: 13, offsetY: 16);
        int eggDart = Kit.AddEffect(p, ZhekraFx.EggDart, attach: false, destroyOnAnimEnd: false, offsetX: 10, offsetY: 18);

        var ram1 = Kit.Melee(sh, "Ram", "ModZhkBotflyRam", voice, 2, ram, 70).Build();
        var ram2 = Kit.Melee(sh, "Ram", "ModZhkBotflyRam2", null, 2, ram, 80).Speed(1.1f).Build();
        // Unlike the other finishers, this passes ZhekraFx.Implant where they pass a status from
        // FxFactory.GetStatus.
        int layRam = Kit.AddEffect(p, FxKit.Finisher(ZhekraFx.Ram, "ModZhkRamLay",
            1f, 1f, ZhekraFx.Implant, 1f, null, 1f, null, 18f), attach: true, destroyOnAnimEnd: true, offsetX: 13, offsetY: 16);
        // The buzz hits with ram, then with the laying ram at 4 with 60.
        var ram3 = Kit.Melee(sh, "Ram", "ModZhkBotflyBuzz", voice, 2, ram, 160, 4, layRam, 60)
            .Speed(0.9f)
            .Build();
        var dart = Kit.Shot(sh, "EggDart", "ModZhkBotflyEggDart", release: 4, voice, stagger: 0, eggDart).Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, ram1, cooldown: 0.4f, rangeInner: 14, rangeOuter: 33));
        atts.Add(Kit.Attack(melee, ram2, cooldown: 0.4f, rangeInner: 14, rangeOuter: 35));
        atts.Add(Kit.Attack(melee, ram3, cooldown: 1.8f, rangeInner: 16, rangeOuter: 60));

        Kit.SetSpecial(p, Kit.Attack(burst, dart, cooldown: 0f, rangeInner: 35, rangeOuter: 110, rangeRetreat: 30), charge: 7f);
        Kit.Order(p, Attacks.eAttackOrderType.BeingDmgAnotherBeingOneEnemyOnly, comboReset: 0.6f);

        Strike.Feet(p, mark, 16f);
    }

    /// <summary>Zhekra Colossus: two gores and a resin-spilling toss, and a resin-laying bulldoze as its
    /// special.</summary>
    private static void ColossusKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        int gore = Kit.AddEffect(p, ZhekraFx.Gore, attach: true, destroyOnAnimEnd: true, offsetX: 18, offsetY: 12);
        int bullKb = Kit.AddEffect(p, ZhekraFx.BullHit, attach: true, destroyOnAnimEnd: true, offsetX: 18, offsetY: 8);
        // Spawned at the enemy's position with offset 0, and used by both the toss and the
        // bulldoze.
        int resin = Kit.AddEffect(p, ZhekraFx.Resin, attach: false, destroyOnAnimEnd: false, offsetX: 0, offsetY: 0, spawnPoint: DamageEffectData.eSpawnPoint.Enemy);

        var gore1 = Kit.Melee(sh, "Gore", "ModZhkColossusGore", voice, 2, gore, 30).Build();
        var gore2 = Kit.Melee(sh, "Gore", "ModZhkColossusGore2", null, 2, gore, 40).Speed(1.1f).Build();

        // The toss spills resin on frame 4, the same frame as the knockback hit.
        var tussle = Kit.Melee(sh, "Gore", "ModZhkColossusToss", voice, 2, gore, 100, 4, bullKb, 20)
            .Speed(0.9f).Ev(4, "AnimAttack", resin)
            .Build();
        // The bulldoze moves at 280 and raises ModZhkBulldoze with 0.28 on frame 2. Resin drops on
        // frames 3 and 5, then on frame 6 movement stops and the knockback hit lands.
        var plating = new ClipBuilder(sh, "Bulldoze", "ModZhkColossusBulldoze").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
            .EvF(2, "AnimMove", 280, 0).EvF(2, "ModZhkBulldoze", 0.28f, 0).EvO(2, "AnimSound", voice)
            .Ev(3, "AnimAttack", resin)
            .Ev(5, "AnimAttack", resin)
            .Ev(6, "AnimMoveStop")
            .Ev(6, "AnimAttack", bullKb)
            .Ev(-1, "AnimRun").Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, gore1, cooldown: 0.45f, rangeInner: 16, rangeOuter: 34));
        atts.Add(Kit.Attack(melee, gore2, cooldown: 0.45f, rangeInner: 16, rangeOuter: 36));
        atts.Add(Kit.Attack(melee, tussle, cooldown: 2f, rangeInner: 16, rangeOuter: 50));

        Kit.SetSpecial(p, Kit.Attack(burst, plating, cooldown: 0f, rangeInner: 20, rangeOuter: 100, rangeRetreat: 0), charge: 7f);
        Kit.Order(p, Attacks.eAttackOrderType.BeingDmgAnotherBeingOneEnemyOnly, comboReset: 0.6f);

        Strike.Feet(p, mark, 10f);
    }

    /// <summary>Zhekra Mortar: a lobbed shell, and a three-shell bombard as its special.</summary>
    private static void MortarKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);

        // The shell comes from the ModZhkShell event with argument 0, not from a registered damage
        // effect. No effect is added in this kit.
        var shell = new ClipBuilder(sh, "Shell", "ModZhkMortarShell").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
            .Ev(3, "ModZhkShell", 0).EvO(3, "AnimSound", voice)
            .Ev(-1, "AnimRun").Build();
        // Three ModZhkShell events with arguments 0, 1 and 2 on frames 2, 4 and 6, each with its
        // own sound.
        var bombard = Still(sh, "Bombard", "ModZhkMortarBombard")
            .Ev(2, "ModZhkShell", 0).EvO(2, "AnimSound", voice)
            .Ev(4, "ModZhkShell", 1).EvO(4, "AnimSound", voice)
            .Ev(6, "ModZhkShell", 2).EvO(6, "AnimSound", voice)
            .Ev(-1, "AnimRun").Build();

        atts.Clear();
        // The same shell clip serves both attacks, told apart only by cooldown 2.2 and 3.6. The
        // definition also sets attackCooldownMult to 0.7.
        atts.Add(Kit.Attack(melee, shell, cooldown: 2.2f, rangeInner: 50, rangeOuter: 150, rangeRetreat: 40));
        atts.Add(Kit.Attack(melee, shell, cooldown: 3.6f, rangeInner: 50, rangeOuter: 150, rangeRetreat: 40));
        Kit.SetSpecial(p, Kit.Attack(burst, bombard, cooldown: 0f, rangeInner: 40, rangeOuter: 160, rangeRetreat: 30), charge: 7.5f);
        Kit.Order(p);

        Strike.Feet(p, mark, 14f);
    }

    /// <summary>Zhekra Stag: a pinch at reach and a butt up close, and an uproot as its special.</summary>
    private static void StagKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        int pinch = Kit.AddEffect(p, ZhekraFx.Pinch, attach: true, destroyOnAnimEnd: true, offsetX: 30, offsetY: 6);
        int stagButt = Kit.AddEffect(p, ZhekraFx.StagButt, attach: true, destroyOnAnimEnd: true, offsetX: 12, offsetY: 6);

        // The pinch is chosen at 24 to 34 and the butt at 0 to 18. The pinch passes 0 where the
        // butt passes 30.
        var pinchClip = Kit.Melee(sh, "Pinch", "ModZhkStagPinch", voice, 2, pinch, 0).Build();
        var buttClip = Kit.Melee(sh, "Butt", "ModZhkStagButt", voice, 2, stagButt, 30).Build();
        // ModZhkUproot and the sound fire on frame 2.
        var uproot = new ClipBuilder(sh, "Uproot", "ModZhkStagUproot").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
            .Ev(2, "ModZhkUproot").EvO(2, "AnimSound", voice)
            .Ev(-1, "AnimRun").Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, pinchClip, cooldown: 1.5f, rangeInner: 24, rangeOuter: 34));
        atts.Add(Kit.Attack(melee, buttClip, cooldown: 1.3f, rangeInner: 0, rangeOuter: 18));

        Kit.SetSpecial(p, Kit.Attack(burst, uproot, cooldown: 0f, rangeInner: 20, rangeOuter: 38, rangeRetreat: 0), charge: 7f);
        Kit.Order(p);

        Strike.Feet(p, mark, 6f);
    }

    /// <summary>Zhekra Sun Scarab: two shoves and a dizzying roll, and a release as its special; it has its own
    /// idle and run clips for when it carries nothing.</summary>
    private static void SunScarabKit(Player p, SpriteSheet sh)
    {
        var atts = Kit.Attacks(p);
        var melee = atts[0];
        var burst = Kit.Special(p);
        var voice = Kit.Voice(p);
        int mark = Mark(p);
        int shove = Kit.AddEffect(p, ZhekraFx.Shove, attach: true, destroyOnAnimEnd: true, offsetX: 22, offsetY: 8);
        var shove1 = Kit.Melee(sh, "Shove", "ModZhkSunScarabShove", voice, 2, shove, 45).Build();
        var shove2 = Kit.Melee(sh, "Shove", "ModZhkSunScarabShove2", null, 2, shove, 55).Speed(1.1f).Build();

        // A shove finisher carrying the dizzy status, used as the roll's second hit.
        int flush = Kit.AddEffect(p, FxKit.Finisher(ZhekraFx.Shove, "ModZhkShoveFlat",
            1f, 1.1f, FxFactory.GetStatus("StatusDizzy"), 1f, null, 1f, null, 18f), attach: true, destroyOnAnimEnd: true, offsetX: 22, offsetY: 8);
        var roll = Kit.Melee(sh, "Shove", "ModZhkSunScarabRoll", voice, 2, shove, 130, 4, flush, 60)
            .Speed(0.9f).Build();
        // ModZhkRelease fires on frame 2.
        var cast = new ClipBuilder(sh, "Release", "ModZhkSunScarabRelease").Once()
            .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
            .Ev(2, "ModZhkRelease").EvO(2, "AnimSound", voice)
            .Ev(-1, "AnimRun").Build();

        atts.Clear();
        atts.Add(Kit.Attack(melee, shove1, cooldown: 0.45f, rangeInner: 16, rangeOuter: 36));
        atts.Add(Kit.Attack(melee, shove2, cooldown: 0.45f, rangeInner: 16, rangeOuter: 38));
        atts.Add(Kit.Attack(melee, roll, cooldown: 2f, rangeInner: 16, rangeOuter: 56));

        Kit.SetSpecial(p, Kit.Attack(burst, cast, cooldown: 0f, rangeInner: 35, rangeOuter: 150, rangeRetreat: 20), charge: 7f);
        Kit.Order(p, Attacks.eAttackOrderType.BeingDmgAnotherBeingOneEnemyOnly, comboReset: 0.6f);

        Strike.Feet(p, mark, 8f);

        // Four stances plus IdleEmpty and RunEmpty, all static on SunScarabFossil.
        SunScarabFossil.Idles = Stances(sh, "Idle", "ModZhkSunScarab", "", "1", "2", "3");
        SunScarabFossil.Runs = Stances(sh, "Run", "ModZhkSunScarab", "", "1", "2", "3");
        SunScarabFossil.IdleEmpty = Looped(sh, "IdleEmpty", "ModZhkSunScarabIdleEmpty");
        SunScarabFossil.RunEmpty = Looped(sh, "RunEmpty", "ModZhkSunScarabRunEmpty");
    }

    /// <summary>Every hatchling leaves a larva behind where it dies.</summary>
    private static void Hatchling(GameObject go, Player p)
    {
        // The LarvaHatch death spawn is what turns every fallen hatchling into a larva. The
        // GameObject argument is not used.
        Kit.AddDeathSpawn(p, ZhekraFx.LarvaHatch);
        Strike.DeathAtFeet(p);
    }

    /// <summary>
    /// Reads the powerup's special-attack effect list by field name. The Acid Spit customize uses
    /// it to swap the first projectile.
    /// </summary>
    private static List<DamageEffectData> Special(Powerup pu)
        => R.Get<List<DamageEffectData>>(pu, "m_specialAttackDamageEffects");

    /// <summary>
    /// The same by-name read for the powerup's general effect list, typed as a non-generic IList,
    /// so callers must test each entry's type.
    /// </summary>
    private static System.Collections.IList Effects(Powerup pu) => R.Get<System.Collections.IList>(pu, "m_effects");

    // The gold idol shown on the god's altar slot.
    private static exSpriteAnimClip Idol()
    {
        // The first call builds the clip through SlotArt.Clip, and later calls return the cached
        // one.
        if (s_idol == null) s_idol = SlotArt.Clip("DeityGoldIdolZhekra", "Idle", true);
        return s_idol;
    }

    // ---- the two items ---- //

    public static GameObject HeroAcidGlob, HeroAcidPool, HeroResinBurst;

    /// <summary>
    /// Builds the hero-side copies of the acid and resin effects used by the two items. Each
    /// weakened copy is built from its monster effect with its own factor, 0.6 for the pool and 0.7
    /// for the glob.
    /// </summary>
    private static void BuildItemFx()
    {
        HeroAcidPool = FxKit.Weakened(ZhekraFx.AcidPool, "ModZhkHeroAcidPool", 0.6f);
        HeroAcidGlob = FxKit.Weakened(ZhekraFx.AcidGlob, "ModZhkHeroAcidGlob", 0.7f);
        // The glob is configured only when both copies exist, because its effect and contact setup
        // both name the pool as the follow-up object.
        if (HeroAcidGlob != null && HeroAcidPool != null)
        {
            FxFactory.SetEffect(HeroAcidGlob, false, 0.85f, 0f, 0f, HeroAcidPool, null, null, null, false);
            Strike.ArtAt(HeroAcidGlob, "FxZhkAcidGlob", gx: 14, gy: 14);
            FxFactory.SetContacts(HeroAcidGlob, true, HeroAcidPool, false);
            FxFactory.SetMotion(HeroAcidGlob, 190f, 20f, 8f, null, 50f, 0f, null, -1f, true, -1f);
        }
        // A timed hit that applies the stuck-to-floor status. Hive Amber's customize puts it in
        // the first effect slot.
        HeroResinBurst = FxKit.TimedHit("ModZhkHeroResinBurst", "skydropExplode", "FxZhkResinBurst", "Play",
            1, 3, 0.3f, 0.8f, FxFactory.GetStatus("StatusStuckToFloor"), 1f, 0f, 1f, null, false);
        Strike.Ground(HeroResinBurst, "FxZhkResinBurst", 16, 8, 32f, 14f);
    }

    private static void RegisterItems()
    {
        // A failure in building the effects is logged and registration goes on. The item
        // customizers then see null fields; Acid Spit checks for that before swapping its
        // projectile.
        try { BuildItemFx(); }
        catch (Exception e) { Plugin.Log.LogError("Zhekra item FX failed: " + e); }

        // Items reach ItemRegistry only when ItemPack.Built has a SpellWickwalk entry. Each item
        // is wrapped on its own, so one failure is logged without stopping the rest.
        if (CrawlFurther.Content.Items.ItemPack.Built.ContainsKey("SpellWickwalk"))
            foreach (var it in Items)
            {
                try { ItemRegistry.Register(it); }
                catch (Exception e) { Plugin.Log.LogError("Item " + it.id + " failed: " + e); }
            }

        // The items are added to ItemPack.Items whether or not they were registered above.
        CrawlFurther.Content.Items.ItemPack.Items.AddRange(Items);
    }

    /// <summary>
    /// Both items clone an existing item and patch it in customize. The lambdas read the Hero*
    /// fields when they run, not when this list is built, so BuildItemFx must have run first.
    /// </summary>
    public static readonly List<ItemDef> Items = new List<ItemDef>
    {
        new ItemDef { id = "SpellZhkAcidSpit", cloneFrom = "SpellCycloneSummon", cost = 40f,
            group = "GroupSpellsPurchasable", name = "Acid Spit", description = "Spit acid that makes monsters more vulnerable",
            bubbleArt = "IconZhkAcidSpitBubble",
            customize = (go, pu) =>
            {
                var special = Special(pu);
                ItemArt.Wear(HeroAcidGlob, "FxItemAcidSpit", "Fly", loop: true);
                ItemArt.Wear(HeroAcidPool, "FxItemAcidPool", "Life");
                // Only the first special effect is swapped, and only when there is one and the
                // glob exists. Otherwise the cloned item keeps its own projectile.
                if (special.Count > 0 && HeroAcidGlob != null) special[0].m_object = HeroAcidGlob;
            },
        },
        new ItemDef { id = "ArtifactZhkHiveAmber", cloneFrom = "PowerupAcidBlood", cost = 40f,
            group = "GroupArtifactsPurchasable", name = "Hive Amber", description = "Resin bursts out when you are hit, rooting monsters",
            bubbleArt = "IconZhkHiveAmberBubble", hudArt = "IconZhkHiveAmberHud",
            customize = (go, pu) =>
            {
                var effects = Effects(pu);
                ItemArt.Wear(HeroResinBurst, "FxItemHiveAmber", "Burst");
                var pop = ItemArt.Visual("ModItemHiveAmberPop", "FxItemHiveAmber", "Pop", false);
                // At most the first two entries are patched. An entry that is not DamageEffectData
                // is skipped but still uses up its index.
                for (int i = 0; i < effects.Count && i < 2; i++)
                    if (effects[i] is DamageEffectData d)
                    {
                        // The null-coalescing operator binds tighter than the conditional, so slot
                        // 0 gets HeroResinBurst, and slot 1 gets pop, or ZhekraFx.ResinPop when
                        // pop is null. Turning attach off on both keeps them from following the
                        // wearer.
                        d.m_object = i == 0 ? HeroResinBurst : pop ?? ZhekraFx.ResinPop;
                        d.m_attach = false;
                    }
            },
        },
    };

    public static void Register()
    {
        // Runs first, because the trait and kit steps below read ZhekraFx fields.
        ZhekraFx.Build();

        foreach (var def in Monsters)
        {
            // Each monster gets a fresh traits object with the plate effects. A signature is added
            // only when the id is in Signatures. That table has 19 entries for 21 monsters, so
            // ZhkHornet and ZhkBotfly get none.
            var traits = new MonsterTraits { plateFx = ZhekraFx.Plate, plateBreakFx = ZhekraFx.ResinPop };
            if (Signatures.TryGetValue(def.id, out var signature)) traits.behaviours.Add(signature);
            // Traits are keyed by the definition's PrefabName and registered before any prefab is
            // built below.
            MonsterTraits.Register(def.PrefabName, traits);
        }

        // Looked up by the literal prefab name "ModZhkHive", and skipped if no traits are found
        // under it.
        var hive = MonsterTraits.Of("ModZhkHive");
        if (hive != null) { hive.regenAt = HiveComb.InResin; hive.regenPerSecond = 0.4f; }

        // The larva's traits give it an 8-second lifetime, a Splash on expiry and the ZhkLarvaLife
        // behaviour. They are registered before the larva prefab is built, the same order the
        // monsters follow.
        MonsterTraits.Register(Larva.PrefabName, new MonsterTraits { lifetime = 8f, expireFx = ZhekraFx.Splash }.Add<ZhkLarvaLife>());
        var larvaGo = MonsterFactory.Build(Larva);
        var grublingGo = MonsterFactory.Build(Grubling);
        // Either argument becomes null if its build returned null, so BuildLarva is called even
        // when a build fails.
        ZhekraFx.BuildLarva(larvaGo != null ? larvaGo.gameObject : null, grublingGo != null ? grublingGo.gameObject : null);

        // The main monsters are built after the larva prefabs are handed to ZhekraFx.
        // LinkEvolutions runs only after every prefab exists.
        foreach (var def in Monsters) MonsterFactory.Build(def);
        MonsterFactory.LinkEvolutions(Monsters);

        s_deity = DeityFactory.Register(God);

        RegisterItems();

        // Each call to Register adds another handler here and another wrapper around PortraitFor
        // below.
        MonsterEvents.AttackSpawned += OnAttackSpawned;

        // The god's own altar slot shows the gold idol; every other slot keeps the previous portrait.
        var prev = SlotGods.PortraitFor;
        // The previous delegate is captured and called for every tier and perk other than this
        // god's own slot. When there was none, null is returned.
        SlotGods.PortraitFor = (tier, perk) => tier == SlotTier.God && perk != null && perk == s_deity ? Idol() : (prev != null ? prev(tier, perk) : null);

        KeepAllScales();
    }

    private static void OnAttackSpawned(Player owner, GameObject fx, GameObject template)
    {
        // Only effects owned by the player object that ModUtil.Hero returns are handled, and
        // monster attacks pass through untouched.
        if (owner == null || fx == null || owner.gameObject != ModUtil.Hero()) return;
        // ZhkHeroShot goes only on effects that have ParticleMotion. The check for an existing one
        // keeps a second report of the same object from adding a duplicate. The template argument
        // is not used.
        if (fx.GetComponent<ParticleMotion>() != null && fx.GetComponent<ZhkHeroShot>() == null)
            fx.AddComponent<ZhkHeroShot>();
    }
}
