/*
 * Defines the Jinx god pack: one summoned helper, 21 monsters in a three-stage evolution tree, a
 * kit method per monster, a map from monster id to behaviour type, and the god itself. Register
 * wires these together in order. It builds the JinxFx effects, registers traits and quirks per
 * prefab, builds every monster, then links evolutions. After that it builds the helper and its
 * spawner, subscribes to spawned attacks, registers the deity and wraps the portrait lookup. Kit
 * methods also fill static clip fields on the quirk types, so those clips are shared by every
 * instance of that type. s_deity and s_idol are the only state this class keeps itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CrawlFurther.Art;
using CrawlFurther.Content.Gods.Ossivar;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
    /// <summary>
    /// Every kit method has the same (Player, SpriteSheet) signature, so a MonsterDef's kit field
    /// can take it as a method group, as JackMinion and each entry of Monsters do.
    /// </summary>
    public static class JinxPack
    {
        /// <summary>
        /// Defined outside Monsters, so Register's trait loop and LinkEvolutions never see it;
        /// Register builds it separately. It has no evolveTo, no entry in Quirks, and its kit sets
        /// no special.
        /// </summary>
        public static readonly MonsterDef JackMinion = new MonsterDef
        {
            id = "JackMinion", art = "JinxJackMinion",
            basePrefab = "EnemyFodderMushroom", health = 2f, kit = JackMinionKit,
            keepEvolutions = true
        };

        /// <summary>
        /// The 21 entries form a binary tree by id. Each of the three stage-one monsters lists two
        /// stage-two ids, each of the six stage-two monsters lists two of the twelve finals, and no
        /// id is reached twice. For example, JackInTheBox leads to Ringmaster, which leads to
        /// JinxChimera or GrandJester. Each evolveTo string must match another entry's id exactly.
        /// evolveCost rises 0, 2.5, 4.5 by stage, and the finals list no evolveTo.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            // stage 1
            new MonsterDef { id = "JackInTheBox", art = "JinxJackBox", basePrefab = "EnemyMushroom",
                health = 4f, evolveCost = 0f, kit = JackKit,
                evolveTo = new[] { "Ringmaster", "Marionette" } },
            new MonsterDef { id = "CardSharp", art = "JinxCardSharp", basePrefab = "EnemyGoblin",
                health = 3.5f, evolveCost = 0f, kit = SharpKit,
                evolveTo = new[] { "JinxFortuneTeller", "JinxCardSoldier" } },
            new MonsterDef { id = "DiceImp", art = "JinxDiceImp", basePrefab = "EnemyFlyingEye_Dodge",
                health = 3f, evolveCost = 0f, kit = ImpKit,
                evolveTo = new[] { "JinxSnakeEyes", "JinxLoadedDie" } },
            // stage 2
            new MonsterDef { id = "Ringmaster", art = "JinxRingmaster", basePrefab = "EnemyOrc",
                health = 7f, evolveCost = 2.5f, damageMult = 1.1f, kit = RingmasterKit,
                evolveTo = new[] { "JinxChimera", "GrandJester" } },
            new MonsterDef { id = "Marionette", art = "JinxMarionette", basePrefab = "EnemyWitch",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f, kit = MarionetteKit,
                evolveTo = new[] { "JinxPuppeteer", "JinxNutcracker" } },
            new MonsterDef { id = "JinxFortuneTeller", art = "JinxFortuneTeller", basePrefab = "EnemySkeletonMage",
                health = 6f, evolveCost = 2.5f, damageMult = 1.3f, kit = TellerKit,
                evolveTo = new[] { "JinxOracle", "JinxBandit" } },
            new MonsterDef { id = "JinxSnakeEyes", art = "JinxSnakeEyes", basePrefab = "EnemyScorpion",
                health = 6.5f, evolveCost = 2.5f, damageMult = 1.2f, kit = SnakeKit,
                evolveTo = new[] { "JinxGorgon", "JinxRoulette" } },
            new MonsterDef { id = "JinxCardSoldier", art = "JinxCardSoldier", basePrefab = "EnemyOrc",
                health = 6.5f, evolveCost = 2.5f, damageMult = 1.1f, kit = SoldierKit,
                evolveTo = new[] { "JinxCardKing", "JinxHouseOfCards" } },
            new MonsterDef { id = "JinxLoadedDie", art = "JinxLoadedDie", basePrefab = "EnemyRatman",
                health = 6f, evolveCost = 2.5f, damageMult = 1.3f, kit = LoadedDieKit,
                evolveTo = new[] { "JinxHighRoller", "JinxTwenty" } },
            // final
            new MonsterDef { id = "JinxCardKing", art = "JinxCardKing", basePrefab = "EnemyTroll",
                health = 14f, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.1f, kit = KingKit },
            new MonsterDef { id = "JinxHouseOfCards", art = "JinxHouseOfCards", basePrefab = "EnemyPriestess",
                health = 12.5f, speedMult = 0.9f, evolveCost = 4.5f, kit = HouseKit },
            new MonsterDef { id = "JinxHighRoller", art = "JinxHighRoller", basePrefab = "EnemyCapraDemon",
                health = 13f, evolveCost = 4.5f, kit = RollerKit },
            new MonsterDef { id = "JinxTwenty", art = "JinxTwenty", basePrefab = "EnemyMinotaur",
                health = 13f, evolveCost = 4.5f, kit = TwentyKit },
            new MonsterDef { id = "JinxGorgon", art = "JinxGorgon", basePrefab = "EnemyFacelessShaman",
                health = 12.5f, evolveCost = 4.5f, kit = GorgonKit },
            new MonsterDef { id = "JinxRoulette", art = "JinxRoulette", basePrefab = "EnemySmallDragon",
                health = 13.5f, speedMult = 0.9f, evolveCost = 4.5f, kit = RouletteKit },
            new MonsterDef { id = "JinxNutcracker", art = "JinxNutcracker", basePrefab = "EnemyGhoul",
                health = 13.5f, evolveCost = 4.5f, kit = NutKit },
            new MonsterDef { id = "JinxOracle", art = "JinxOracle", basePrefab = "EnemyBeholder",
                health = 12.5f, evolveCost = 4.5f, damageMult = 1.1f, kit = OracleKit },
            new MonsterDef { id = "GrandJester", art = "JinxGrandJester", basePrefab = "EnemyPriestess",
                health = 14f, evolveCost = 4.5f, damageMult = 0.9f, kit = JesterKit },
            new MonsterDef { id = "JinxChimera", art = "JinxChimera", basePrefab = "EnemyMinotaur",
                health = 13.5f, speedMult = 1.15f, evolveCost = 4.5f, kit = ChimeraKit },
            new MonsterDef { id = "JinxPuppeteer", art = "JinxPuppeteer", basePrefab = "EnemySkeletonPope",
                health = 12.5f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.2f, kit = PuppeteerKit },
            new MonsterDef { id = "JinxBandit", art = "JinxBandit", basePrefab = "EnemyTroll",
                health = 14f, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.1f, kit = BanditKit }
        };

        /// <summary>
        /// Register looks up each monster's id here and adds at most one behaviour type to its
        /// traits. All 21 ids in Monsters have an entry; an id left out would still get traits,
        /// just with no quirk, because the lookup uses TryGetValue.
        /// </summary>
        static readonly Dictionary<string, Type> Quirks = new Dictionary<string, Type>
        {
            { "JackInTheBox", typeof(JackWindUp) }, { "CardSharp", typeof(SharpAce) },
            { "DiceImp", typeof(ImpLuck) }, { "Ringmaster", typeof(RingmasterEncore) },
            { "Marionette", typeof(MarionetteMirror) }, { "JinxFortuneTeller", typeof(TellerFate) },
            { "JinxSnakeEyes", typeof(SnakeCraps) }, { "JinxCardSoldier", typeof(SoldierPaper) },
            { "JinxLoadedDie", typeof(LoadedDieFace) }, { "JinxCardKing", typeof(KingCourt) },
            { "JinxHouseOfCards", typeof(HouseTiers) }, { "JinxHighRoller", typeof(RollerPot) },
            { "JinxTwenty", typeof(TwentyCrit) }, { "JinxGorgon", typeof(GorgonGaze) },
            { "JinxRoulette", typeof(RouletteBets) }, { "JinxNutcracker", typeof(NutKey) },
            { "JinxOracle", typeof(OracleProphecy) }, { "GrandJester", typeof(JesterMasks) },
            { "JinxChimera", typeof(ChimeraLastAct) }, { "JinxPuppeteer", typeof(PuppeteerStrings) },
            { "JinxBandit", typeof(BanditReels) }
        };

        /// <summary>
        /// startingMonsters names the three stage-one ids, so these strings must match ids in
        /// Monsters.
        /// </summary>
        public static readonly GodDef God = new GodDef
        {
            name = "Jinx", text = "Specials give a random boon",
            flavour = "Every roll is loaded.\nNobody told you which way.",
            winText = "THE CURTAIN FALLS", portraitArt = "DeityJinx",
            startingMonsters = new[] { "JackInTheBox", "CardSharp", "DiceImp" }
        };

        /// <summary>
        /// Set by Register from DeityFactory.Register; the portrait delegate compares each perk
        /// against it with ==.
        /// </summary>
        static Deity s_deity;
        /// <summary>
        /// Lazy cache for Idol. It stays null until the first lookup, and stays null after any
        /// lookup where SlotArt.Clip returns null, so such lookups repeat.
        /// </summary>
        static exSpriteAnimClip s_idol;

        /// <summary>
        /// Common start for special clips: played once, with ModWildCard, AnimInputOff and
        /// AnimMoveStop all on frame 0. Callers chain their own events and call Build. Unlike
        /// Looped and Once it does not check sh.Has, so TellerKit and JesterKit guard optional
        /// anims themselves before calling it.
        /// </summary>
        static ClipBuilder Special(SpriteSheet sh, string anim, string clip)
        {
            return new ClipBuilder(sh, anim, clip).Once().Ev(0, "ModWildCard")
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
        }

        static exSpriteAnimClip Looped(SpriteSheet sh, string anim, string clip)
        {
            // Returns null instead of building when the sheet lacks the anim, so every static clip
            // field filled from here can end up null.
            return sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Loop().Build() : null;
        }

        /// <summary>
        /// Same null-when-missing rule as Looped, but the clip plays once; only RingmasterKit uses
        /// it.
        /// </summary>
        static exSpriteAnimClip Once(SpriteSheet sh, string anim, string clip)
        {
            return sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Once().Build() : null;
        }

        /// <summary>
        /// Every full kit below follows the same sequence. It reads the attack list and keeps its
        /// first entry as a template, adds effects, builds clips, then clears the list and adds
        /// attacks made from the template. Finally it sets the special, sets the attack order to
        /// Stay, and calls Strike.Feet with the mark taken at the start. Here the normal attack is
        /// an aimed punch and the special is a pop with an invincibility window.
        /// </summary>
        static void JackKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            // Read before list.Clear below; clearing first would leave no template for the
            // Kit.Attack calls.
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            // Taken before any AddEffect call and handed to Strike.Feet at the end; keep it ahead
            // of the effect additions so Feet receives the value from before them.
            int mark = Strike.Mark(p);
            // AddEffect returns an index into Kit.Effects(p); the next line uses that index to
            // change the new effect in place.
            int punch = Kit.AddEffect(p, JinxFx.JackPunch, true, true, 12f, 10f);
            Kit.Effects(p)[punch].m_offsetAimDown = new Vector2(5f, 0f);
            // Passes eSpawnPoint.Target and the extra positional values, unlike the punch, which
            // uses the shorter overload.
            int pop = Kit.AddEffect(p, JinxFx.ConfettiPop, false, false, 0f, 0f, 0f, float.NaN,
                DamageEffectData.eSpawnPoint.Target);
            var melee = Kit.Melee(sh, "Punch", "ModJackPunch", voice, 3, punch, 30).Build();
            // Built by hand rather than through Special, although it starts with the same three
            // frame-0 events. It opens invincibility at frame 1 and closes it at frame 6.
            // Collision is off from frame 4 to frame 5, and the pop hit and voice fire at frame 5.
            // Shifting one end of either pair changes how long that window lasts.
            var pop1 = new ClipBuilder(sh, "Pop", "ModJackPop").Once()
                .Ev(0, "ModWildCard").Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(1, "AnimStartInvincibility").Ev(4, "AnimCollideOff").Ev(4, "ModPopNearHero")
                .Ev(5, "AnimCollideOn").Ev(5, "AnimAttack", pop, 0f)
                .EvO(5, "AnimSound", voice, 0f)
                .Ev(6, "AnimStopInvincibility").Ev(-1, "AnimRun").Build();
            list.Clear();
            // The punch is now list[0], which the AimedMelee call below relies on.
            list.Add(Kit.Attack(tpl, melee, 1.3f, 8f, 20f));
            // Attaches per-angle clips to the punch at list[0]. The lambda receives an angle anim
            // name and builds a melee clip called "ModJack" plus that name, with the same voice,
            // punch effect and values.
            AimedMelee.Angles(list[0], sh, "Punch",
                a => Kit.Melee(sh, a, "ModJack" + a, voice, 3, punch, 30).Build());
            Kit.SetSpecial(p, Kit.Attack(special, pop1, 0f, 40f, 160f, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 7f);
            // Static, so each JackKit call overwrites it and every JackWindUp reads the clip built
            // last; it is null when the sheet has no Wind anim.
            JackWindUp.WindIdle = Looped(sh, "Wind", "ModJackWind");
        }

        /// <summary>
        /// Two ranged attacks and a shuffle special. The Deal shot fires three card effects at
        /// once, at offsets -12, 0.01 and 12, while the Ace shot fires a single effect at 0.01.
        /// </summary>
        static void SharpKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var fan = new List<int>();
            // Adds the three card effects in order; Kit.Shot then receives all three indices as
            // one array, so a single Deal shot carries the whole fan.
            foreach (float x in new[] { -12f, 0.01f, 12f })
                fan.Add(Kit.AddEffect(p, JinxFx.Card, false, false, 13f, 8f, x));
            int ace = Kit.AddEffect(p, JinxFx.Ace, false, false, 13f, 8f, 0.01f);
            // Each shot adds its own notify event at frame 4: ModJinxDealt for Deal, and
            // ModJinxAceThrown for Ace below.
            var deal = Kit.Shot(sh, "Deal", "ModSharpDeal", 3, voice, 0.05f, fan.ToArray())
                .Ev(4, "ModJinxDealt").Build();
            var aceShot = Kit.Shot(sh, "Ace", "ModSharpAce", 3, voice, 0f, ace)
                .Ev(4, "ModJinxAceThrown").Build();
            var shuffle = Special(sh, "Shuffle", "ModSharpShuffle")
                .Ev(3, "ModShuffle").EvO(3, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            // After these two lines Deal sits at index 0 and Ace at index 1, both made from the
            // same template.
            list.Add(Kit.Attack(tpl, deal, 1.4f, 45f, 90f, 35f));
            list.Add(Kit.Attack(tpl, aceShot, 1.4f, 45f, 110f, 35f));
            Kit.SetSpecial(p, Kit.Attack(special, shuffle, 0f, 0f, 200f, 30f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 8f);
        }

        /// <summary>
        /// A single die toss, a twin toss with two dice at offsets -12 and 12, and a Roll special.
        /// On frame 6 the Roll spawns the DieFace effect at the target and fires ModRollDice.
        /// </summary>
        static void ImpKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var die = JinxFx.Die;
            int d1 = Kit.AddEffect(p, die, false, false, 12f, 1f, 0f);
            int d2 = Kit.AddEffect(p, die, false, false, 12f, 1f, -12f);
            int d3 = Kit.AddEffect(p, die, false, false, 12f, 1f, 12f);
            int face = Kit.AddEffect(p, JinxFx.DieFace, false, false, 0f, 0f, 0f, float.NaN,
                DamageEffectData.eSpawnPoint.Target);
            var toss = Kit.Shot(sh, "Toss", "ModDiceToss", 3, voice, 0f, d1).Build();
            // Passes d2 and d3 together, so the twin shot launches both side dice while the plain
            // toss launches only the centre one.
            var twin = Kit.Shot(sh, "TossTwin", "ModDiceTossTwin", 3, voice, 0f, d2, d3)
                .Ev(4, "ModJinxTwinThrown").Build();
            var roll = Special(sh, "Roll", "ModDiceRoll").Ev(6, "AnimAttack", face, 0f)
                .Ev(6, "ModRollDice").EvO(6, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, toss, 1.4f, 32f, 55f, 24f));
            list.Add(Kit.Attack(tpl, twin, 1.4f, 32f, 55f, 24f));
            Kit.SetSpecial(p, Kit.Attack(special, roll, 0f, 20f, 70f, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 9f);
            // Both lucky clips are null when the sheet lacks the matching anim.
            ImpLuck.LuckyIdle = Looped(sh, "IdleLucky", "ModDiceIdleLucky");
            ImpLuck.LuckyRun = Looped(sh, "RunLucky", "ModDiceRunLucky");
        }

        /// <summary>
        /// A whip melee plus a hoop special. The special is a Kit.Shot clip with only ModWildCard
        /// added at frame 0, so unlike clips from Special it adds no AnimInputOff or AnimMoveStop
        /// of its own.
        /// </summary>
        static void RingmasterKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int wide = Kit.AddEffect(p, JinxFx.Whip, true, true, 20f, 12f);
            int thin = Kit.AddEffect(p, JinxFx.Hoop, false, false, 11f, 15f);
            var melee = Kit.Melee(sh, "Whip", "ModRingmasterWhip", voice, 3, wide, 20).Build();
            var hoop = Kit.Shot(sh, "Hoop", "ModRingmasterHoop", 4, voice, 0f, thin)
                .Ev(0, "ModWildCard").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, melee, 1.2f, 22f, 38f));
            Kit.SetSpecial(p, Kit.Attack(special, hoop, 0f, 35f, 66f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 14f);
            // Uses Once rather than Looped, so the encore clip is built to play a single time; it
            // is null without an Encore anim.
            RingmasterEncore.EncoreClip = Once(sh, "Encore", "ModRingmasterEncore");
        }

        /// <summary>
        /// A lash melee and a strings special. The special is a shot that fires three string
        /// effects at offsets -18, 0.01 and 18, with ModWildCard on frame 0 and ModJinxMirror on
        /// frame 7.
        /// </summary>
        static void MarionetteKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int lash = Kit.AddEffect(p, JinxFx.Lash, true, false, -1f, 10f);
            var mirror = new List<int>();
            // The effect indices go to the Strings shot as one array, in offset order.
            foreach (float x in new[] { -18f, 0.01f, 18f })
                mirror.Add(Kit.AddEffect(p, JinxFx.Strings, false, false, 12f, 14f, x));
            var melee = Kit.Melee(sh, "Lash", "ModMarionetteLash", voice, 3, lash, 40).Build();
            var strings = Kit.Shot(sh, "Strings", "ModMarionetteStrings", 3, voice, 0.05f, mirror.ToArray())
                .Ev(0, "ModWildCard").Ev(7, "ModJinxMirror").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, melee, 1.2f, 10f, 22f));
            Kit.SetSpecial(p, Kit.Attack(special, strings, 0f, 40f, 120f, 20f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 14f);
            // MirrorIdle and MirrorRun are static and shared; each is null if its anim is absent.
            MarionetteMirror.MirrorIdle = Looped(sh, "MirrorIdle", "ModMarionetteMirrorIdle");
            MarionetteMirror.MirrorRun = Looped(sh, "MirrorRun", "ModMarionetteMirrorRun");
        }

        /// <summary>
        /// A crystal-bolt shot and a Foretell special. The cast lambda is reused for the main
        /// special and for the three suited variants, so every cast fires ModJinxForetell and the
        /// voice at frame 4.
        /// </summary>
        static void TellerKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bolt = Kit.AddEffect(p, JinxFx.CrystalBolt, false, false, 11f, 13f);
            var gaze = Kit.Shot(sh, "Gaze", "ModTellerGaze", 3, voice, 0f, bolt).Build();
            Func<string, exSpriteAnimClip> cast = anim => Special(sh, anim, "ModTeller" + anim)
                .Ev(4, "ModJinxForetell").EvO(4, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, gaze, 1.4f, 50f, 130f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, cast("Foretell"), 0f, 30f, 150f, 30f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 13f);
            // This order fixes the index used in all three arrays: 0 Tower, 1 Fool, 2 Star.
            // Entries at the same index belong to the same suit.
            string[] suits = { "Tower", "Fool", "Star" };
            // New arrays on every TellerKit call, replacing whatever an earlier call stored.
            TellerFate.FateIdle = new exSpriteAnimClip[3];
            TellerFate.FateRun = new exSpriteAnimClip[3];
            TellerFate.FateCast = new exSpriteAnimClip[3];
            for (int i = 0; i < 3; i++)
            {
                TellerFate.FateIdle[i] = Looped(sh, "Idle" + suits[i], "ModTellerIdle" + suits[i]);
                TellerFate.FateRun[i] = Looped(sh, "Run" + suits[i], "ModTellerRun" + suits[i]);
                // Guarded here because cast goes through Special, which builds without checking; a
                // missing suited anim leaves a null entry.
                TellerFate.FateCast[i] = sh.Has("Foretell" + suits[i])
                    ? cast("Foretell" + suits[i]) : null;
            }
        }

        /// <summary>
        /// A bite melee and a Craps special that fires ModJinxCraps and the voice on frame 3; the
        /// Dazed clip is stored for SnakeCraps.
        /// </summary>
        static void SnakeKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, JinxFx.SnakeBite, true, true, 17f, 7f);
            var strike = Kit.Melee(sh, "Strike", "ModSnakeStrike", voice, 3, bite, 60).Build();
            var craps = Special(sh, "Craps", "ModSnakeCraps").Ev(3, "ModJinxCraps")
                .EvO(3, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, strike, 1.3f, 14f, 30f));
            Kit.SetSpecial(p, Kit.Attack(special, craps, 0f, 25f, 65f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 7f);
            SnakeCraps.DazedClip = Looped(sh, "Dazed", "ModSnakeDazed");
        }

        /// <summary>
        /// A pike thrust melee and a Deal special that fires ModJinxDealTraps on frame 3. Edge idle
        /// and run clips are stored for SoldierPaper.
        /// </summary>
        static void SoldierKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int pike = Kit.AddEffect(p, JinxFx.PikeThrust, true, true, 22f, 9f);
            var thrust = Kit.Melee(sh, "Thrust", "ModJinxSoldierThrust", voice, 3, pike, 40).Build();
            var deal = Special(sh, "Deal", "ModJinxSoldierDeal").Ev(3, "ModJinxDealTraps")
                .EvO(3, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, thrust, 1.3f, 18f, 34f));
            Kit.SetSpecial(p, Kit.Attack(special, deal, 0f, 30f, 120f, 20f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 10f);
            SoldierPaper.EdgeIdle = Looped(sh, "EdgeIdle", "ModJinxSoldierEdgeIdle");
            SoldierPaper.EdgeRun = Looped(sh, "EdgeRun", "ModJinxSoldierEdgeRun");
        }

        /// <summary>
        /// A slam melee with an extra ModJinxLoadedSlam event on frame 4, and a Roll special built
        /// by hand. The Roll begins with ModWildCard and a free-face input multiply on frame 0. On
        /// frame 1 it turns input off and starts a 210 move with the pips hit and voice. On frame 7
        /// it stops the move and fires ModJinxLoad.
        /// </summary>
        static void LoadedDieKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int slam = Kit.AddEffect(p, JinxFx.DieSlam, true, true, 8f, 6f);
            int pips = Kit.AddEffect(p, JinxFx.DieRoll, true, true, 3f, 9f);
            var melee = Kit.Melee(sh, "Slam", "ModJinxDieSlam", voice, 4, slam, 35)
                .Ev(4, "ModJinxLoadedSlam").Build();
            // Unlike clips from Special, this one turns input off at frame 1 rather than 0 and has
            // no AnimMoveStop at frame 0, leaving frame 0 for the free-face step.
            var roll = new ClipBuilder(sh, "Roll", "ModJinxDieRoll").Once()
                .Ev(0, "ModWildCard")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .EvF(1, "AnimMove", 210f, 0f)
                .Ev(1, "AnimAttack", pips, 0f).EvO(1, "AnimSound", voice, 0f)
                .Ev(7, "AnimMoveStop").Ev(7, "ModJinxLoad")
                .Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, melee, 1.3f, 8f, 20f));
            Kit.SetSpecial(p, Kit.Attack(special, roll, 0f, 25f, 80f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 8f);
        }

        /// <summary>
        /// A bite melee and a Spin special with two notify events: ModJinxBets with the voice on
        /// frame 1, and ModJinxBallDrop on frame 8.
        /// </summary>
        static void RouletteKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, JinxFx.RouletteBite, true, true, 22f, 19f);
            var melee = Kit.Melee(sh, "Bite", "ModJinxRouletteBite", voice, 3, bite, 30).Build();
            var spin = Special(sh, "Spin", "ModJinxRouletteSpin").Ev(1, "ModJinxBets")
                .EvO(1, "AnimSound", voice, 0f).Ev(8, "ModJinxBallDrop").Ev(-1, "AnimRun")
                .Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, melee, 1.5f, 14f, 32f));
            Kit.SetSpecial(p, Kit.Attack(special, spin, 0f, 0f, 140f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 19f);
        }

        /// <summary>
        /// A lash melee and a Stare special built by hand. The Stare stops movement and allows free
        /// facing from frame 0. It ends that at frame 3 and fires the gaze effect together with
        /// ModJinxStareFires on frame 4.
        /// </summary>
        static void GorgonKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int lash = Kit.AddEffect(p, JinxFx.GorgonLash, true, true, 16f, 16f);
            int gaze = Kit.AddEffect(p, JinxFx.Gaze, false, false, 6f, 30f);
            var melee = Kit.Melee(sh, "Lash", "ModJinxGorgonLash", voice, 3, lash, 25).Build();
            var stare = new ClipBuilder(sh, "Stare", "ModJinxGorgonStare").Once()
                .Ev(0, "ModWildCard")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(0, "AnimMoveStop")
                .Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimInputOff")
                .Ev(4, "AnimAttack", gaze, 0f).Ev(4, "ModJinxStareFires")
                .EvO(4, "AnimSound", voice, 0f)
                .Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, melee, 1.4f, 10f, 26f));
            Kit.SetSpecial(p, Kit.Attack(special, stare, 0f, 20f, 66f, 10f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 22f);
        }

        /// <summary>
        /// A club smash as the normal attack and a Court special. The smash clip has no
        /// ModWildCard; that event stays on the special, as in the other kits.
        /// </summary>
        static void KingKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int club = Kit.AddEffect(p, JinxFx.ClubSlam, false, false, 26f, 0.01f);
            // Refers to the club effect by the index just returned, so it must follow the
            // AddEffect call.
            Kit.AimReach(p, club, 4f);
            // Input may turn freely until frame 2; on frame 3 a 20 AnimMoveStick step comes
            // together with the club hit and voice, and movement stops on frame 4.
            var strike = new ClipBuilder(sh, "Smash", "ModJinxKingSmash").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(3, "AnimMoveStick", 20f, 0f)
                .Ev(3, "AnimAttack", club, 0f).EvO(3, "AnimSound", voice, 0f)
                .Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            var court = Special(sh, "Court", "ModJinxKingCourt")
                .Ev(3, "ModJinxHoldCourt")
                .EvO(3, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, strike, 1.7f, 16f, 36f));
            Kit.SetSpecial(p, Kit.Attack(special, court, 0f, 0f, 90f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 16f);
            // CourtIdle and CourtRun are shared statics, and each is null if its anim is missing.
            KingCourt.CourtIdle = Looped(sh, "CourtIdle", "ModJinxKingCourtIdle");
            KingCourt.CourtRun = Looped(sh, "CourtRun", "ModJinxKingCourtRun");
        }

        /// <summary>
        /// Three topple melees, a whirl slash and a Storm special. The cast lambda takes the anim
        /// and the frame for ModJinxCardStorm and the voice, so each tier's storm can fire on its
        /// own frame.
        /// </summary>
        static void HouseKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int card = Kit.AddEffect(p, JinxFx.Topple, true, true, 12f, 10f);
            int spin = Kit.AddEffect(p, JinxFx.WhirlSlash, true, true, 0f, 10f);
            Func<string, int, exSpriteAnimClip> cast = (anim, frame) => Special(sh, anim, "ModJinxHouse" + anim)
                .Ev(frame, "ModJinxCardStorm").EvO(frame, "AnimSound", voice, 0f)
                .Ev(-1, "AnimRun").Build();
            list.Clear();
            // Adds in the order Topple, Topple2, Topple1, giving indices 0, 1 and 2; WhirlSlash
            // follows at index 3, so the list ends with four attacks.
            foreach (string atk in new[] { "Topple", "Topple2", "Topple1" })
            {
                list.Add(Kit.Attack(tpl, Kit.Melee(sh, atk, "ModJinxHouse" + atk, voice, 3,
                    card, 25).Build(), 1.5f, 10f, 24f));
            }
            // Uses the separate spin effect and its own values, distinct from the three topple
            // attacks.
            list.Add(Kit.Attack(tpl, Kit.Melee(sh, "WhirlSlash", "ModJinxHouseWhirlSlash",
                voice, 2, spin, 0f).Build(), 1.1f, 0f, 18f));
            Kit.SetSpecial(p, Kit.Attack(special, cast("Storm", 4), 0f, 0f, 120f, 0f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 14f);
            // Index 0 of TierIdle and TierRun is the Whirl pair and indices 1 and 2 are the
            // numbered ones. These arrays and TierStorm are meant to be read with the same index.
            HouseTiers.TierIdle = new[]
            {
                Looped(sh, "Whirl", "ModJinxHouseWhirl"),
                Looped(sh, "Idle1", "ModJinxHouseIdle1"),
                Looped(sh, "Idle2", "ModJinxHouseIdle2")
            };
            HouseTiers.TierRun = new[]
            {
                Looped(sh, "WhirlRun", "ModJinxHouseWhirlRun"),
                Looped(sh, "Run1", "ModJinxHouseRun1"),
                Looped(sh, "Run2", "ModJinxHouseRun2")
            };
            // Storm0 fires its event at frame 3 and the other two at frame 4. These are built
            // through Special without a sh.Has check, unlike the Looped entries above.
            HouseTiers.TierStorm = new[]
            {
                cast("Storm0", 3), cast("Storm1", 4), cast("Storm2", 4)
            };
        }

        /// <summary>
        /// A chip flick shot and an AllIn special that fires ModJinxAllIn and the voice on frame 5.
        /// The Bust clip is stored for RollerPot.
        /// </summary>
        static void RollerKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int chip = Kit.AddEffect(p, JinxFx.Chip, false, false, 17f, 20f);
            var shot = Kit.Shot(sh, "Flick", "ModJinxRollerFlick", 2, voice, 0f, chip).Build();
            var allIn = Special(sh, "AllIn", "ModJinxRollerAllIn").Ev(5, "ModJinxAllIn")
                .EvO(5, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, shot, 1.2f, 40f, 110f, 30f));
            Kit.SetSpecial(p, Kit.Attack(special, allIn, 0f, 20f, 90f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 18f);
            // Built only when the sheet has Bust, and given six explicit durations instead of the
            // builder defaults; it is null otherwise.
            RollerPot.BustClip = sh.Has("Bust")
                ? new ClipBuilder(sh, "Bust", "ModJinxRollerBust").Once()
                    .Durations(0.12f, 0.16f, 0.2f, 0.4f, 0.4f, 0.22f).Build()
                : null;
        }

        /// <summary>
        /// A ram melee and a Crit special. The Crit moves 170 from frame 1 to frame 6 and fires
        /// ModJinxCrit when the move stops; it has no AnimAttack event of its own.
        /// </summary>
        static void TwentyKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int ram = Kit.AddEffect(p, JinxFx.Ram, true, true, 13f, 12f);
            var ramStrike = Kit.Melee(sh, "Ram", "ModJinxTwentyRam", voice, 3, ram, 45).Build();
            var crit = new ClipBuilder(sh, "Crit", "ModJinxTwentyCrit").Once()
                .Ev(0, "ModWildCard")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop")
                .Ev(1, "AnimInputOff").EvF(1, "AnimMove", 170f, 0f).EvO(1, "AnimSound", voice, 0f)
                .Ev(6, "AnimMoveStop").Ev(6, "ModJinxCrit")
                .Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, ramStrike, 1.5f, 12f, 28f));
            Kit.SetSpecial(p, Kit.Attack(special, crit, 0f, 30f, 70f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 16f);
            TwentyCrit.FumbleClip = Looped(sh, "Fumble", "ModJinxTwentyFumble");
        }

        /// <summary>
        /// A sabre melee and a Crack special built by hand. The Crack steps 60 on frame 3 and stops
        /// on frame 4 with ModJinxCrackGrab, then fires ModJinxCrackBite on frame 6. Three clips
        /// are stored for NutKey.
        /// </summary>
        static void NutKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int blade = Kit.AddEffect(p, JinxFx.Sabre, true, false, 4f, 14f);
            var sabre = Kit.Melee(sh, "Sabre", "ModJinxNutSabre", voice, 3, blade, 25).Build();
            var crack = new ClipBuilder(sh, "Crack", "ModJinxNutCrack").Once()
                .Ev(0, "ModWildCard")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop")
                .Ev(2, "AnimInputOff").EvF(3, "AnimMoveStick", 60f, 0f)
                .EvO(3, "AnimSound", voice, 0f).Ev(4, "AnimMoveStop")
                .Ev(4, "ModJinxCrackGrab").Ev(6, "ModJinxCrackBite")
                .Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, sabre, 1.4f, 10f, 24f));
            Kit.SetSpecial(p, Kit.Attack(special, crack, 0f, 8f, 30f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 16f);
            NutKey.SlowIdle = Looped(sh, "IdleSlow", "ModJinxNutIdleSlow");
            NutKey.SlowRun = Looped(sh, "RunSlow", "ModJinxNutRunSlow");
            // RewindClip is built with Looped like the slow clips, and is null when the sheet has
            // no Rewind.
            NutKey.RewindClip = Looped(sh, "Rewind", "ModJinxNutRewind");
        }

        /// <summary>
        /// A dance melee and a Curtain special that fires ModJinxCurtainCall and the voice on frame
        /// 3.
        /// </summary>
        static void PuppeteerKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int jab = Kit.AddEffect(p, JinxFx.PuppetJab, true, true, 17f, 8f);
            var dance = Kit.Melee(sh, "Dance", "ModPuppeteerDance", voice, 3, jab, 30).Build();
            var curtain = Special(sh, "Curtain", "ModPuppeteerCurtain").Ev(3, "ModJinxCurtainCall")
                .EvO(3, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, dance, 1.4f, 14f, 30f));
            Kit.SetSpecial(p, Kit.Attack(special, curtain, 0f, 0f, 160f, 30f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 14f);
        }

        /// <summary>
        /// The only full kit here with no Strike.Mark or Strike.Feet call. Its gaze shot gets no
        /// effect indices and fires only ModJinxLeadOrb at frame 3. The Prophecy special fires
        /// events at frames 2, 7 and 9.
        /// </summary>
        static void OracleKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            var gaze = Kit.Shot(sh, "Gaze", "ModJinxOracleGaze", 3, voice, 0f)
                .Ev(3, "ModJinxLeadOrb").Build();
            var proph = Special(sh, "Prophecy", "ModJinxOracleProphecy")
                .Ev(2, "ModJinxProphecy").EvO(2, "AnimSound", voice, 0f)
                .Ev(7, "ModJinxProphecyBlink").Ev(9, "ModJinxProphecyCast")
                .Ev(-1, "AnimRun")
                .Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, gaze, 1.4f, 50f, 130f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, proph, 0f, 0f, 160f, 30f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
        }

        /// <summary>
        /// A slam melee and a Jackpot special. The special fires ModJinxReelsSpin on frame 1, the
        /// voice on frame 2 and ModJinxJackpot on frame 8; the Jam clip is stored for BanditReels.
        /// </summary>
        static void BanditKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int strum = Kit.AddEffect(p, JinxFx.BanditSlam, true, true, 19f, 4f);
            var slam = Kit.Melee(sh, "Slam", "ModBanditSlam", voice, 3, strum, 25).Build();
            var pull = Special(sh, "Jackpot", "ModBanditJackpot").Ev(1, "ModJinxReelsSpin")
                .EvO(2, "AnimSound", voice, 0f).Ev(8, "ModJinxJackpot").Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, slam, 1.6f, 14f, 28f));
            Kit.SetSpecial(p, Kit.Attack(special, pull, 0f, 20f, 140f, 0f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 12f);
            BanditReels.JamClip = Looped(sh, "Jam", "ModBanditJam");
        }

        /// <summary>
        /// Two normal attacks and a mask special. Juggle is at index 0 and Bash at index 1. The
        /// mask lambda serves both the Flip special and the optional FlipBack clip, so both fire
        /// ModJinxTurnMask on frame 7.
        /// </summary>
        static void JesterKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int a1 = Kit.AddEffect(p, JinxFx.JuggleBall, false, false, 12f, 1f, -16f);
            int a2 = Kit.AddEffect(p, JinxFx.JuggleBall, false, false, 12f, 1f, 0.01f);
            int a3 = Kit.AddEffect(p, JinxFx.JuggleBall, false, false, 12f, 1f, 16f);
            int bash = Kit.AddEffect(p, JinxFx.MarotteBash, true, true, 18f, 7f);
            // The three balls, at offsets -16, 0.01 and 16, are fired one per frame on frames 3, 4
            // and 5 rather than together, unlike the card fan.
            var juggle = new ClipBuilder(sh, "Juggle", "ModJesterJuggle").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(3, "AnimInputMultiplyStop")
                .Ev(3, "AnimInputOff").Ev(3, "AnimAttack", a1, 0f).EvO(3, "AnimSound", voice, 0f)
                .Ev(4, "AnimAttack", a2, 0f).Ev(5, "AnimAttack", a3, 0f)
                .Ev(-1, "AnimRun").Build();
            var bashClip = Kit.Melee(sh, "Bash", "ModJesterBash", voice, 3, bash, 30).Build();
            Func<string, exSpriteAnimClip> mask = anim => Special(sh, anim, "ModJester" + anim)
                .EvO(1, "AnimSound", voice, 0f).Ev(7, "ModJinxTurnMask").Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, juggle, 1.8f, 42f, 72f, 30f));
            list.Add(Kit.Attack(tpl, bashClip, 1.6f, 10f, 26f));
            Kit.SetSpecial(p, Kit.Attack(special, mask("Flip"), 0f, 0f, 120f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 20f);
            JesterMasks.SadIdle = Looped(sh, "IdleSad", "ModJesterIdleSad");
            JesterMasks.SadRun = Looped(sh, "RunSad", "ModJesterRunSad");
            // Guarded because mask builds through Special without checking; without a FlipBack
            // anim the field is null.
            JesterMasks.FlipBack = sh.Has("FlipBack") ? mask("FlipBack") : null;
        }

        /// <summary>
        /// A maul melee and a Leap special. The Leap starts invincibility and a 250 move on frame
        /// 2, stops on frame 5 where the fire ring spawns at the target, and ends invincibility on
        /// frame 6.
        /// </summary>
        static void ChimeraKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int maul = Kit.AddEffect(p, JinxFx.ChimeraMaul, true, false, 8f, 6f);
            int flame = Kit.AddEffect(p, JinxFx.FireRing, false, false, 3f, 0.01f, 0f, float.NaN,
                DamageEffectData.eSpawnPoint.Target);
            var mauler = Kit.Melee(sh, "Maul", "ModChimeraMaul", voice, 3, maul, 40).Build();
            var leap = new ClipBuilder(sh, "Leap", "ModChimeraLeap").Once()
                .Ev(0, "ModWildCard")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop")
                .Ev(2, "AnimInputOff").Ev(2, "AnimStartInvincibility")
                .EvF(2, "AnimMove", 250f, 0f).EvO(2, "AnimSound", voice, 0f)
                .Ev(5, "AnimMoveStop").Ev(5, "AnimAttack", flame, 0f)
                .Ev(6, "AnimStopInvincibility")
                .Ev(-1, "AnimRun").Build();
            list.Clear();
            list.Add(Kit.Attack(tpl, mauler, 1.5f, 16f, 30f));
            Kit.SetSpecial(p, Kit.Attack(special, leap, 0f, 30f, 80f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.Stay);
            Strike.Feet(p, mark, 10f);
            ChimeraLastAct.BurnIdle = Looped(sh, "IdleBurn", "ModChimeraIdleBurn");
            ChimeraLastAct.BurnRun = Looped(sh, "RunBurn", "ModChimeraRunBurn");
        }

        /// <summary>
        /// The summoned helper's kit. It has a single aimed punch built the same way as JackKit's
        /// but with "ModJackMinion" clip names, no Kit.Special or Kit.Order call, and extra tuning
        /// through MinionAI.Tune.
        /// </summary>
        static void JackMinionKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            var tpl = list[0];
            int mark = Strike.Mark(p);
            int punch = Kit.AddEffect(p, JinxFx.LooseJackButt, true, true, 8f, 9f);
            // Shares the aim-down offset used on JackKit's punch, set through the index AddEffect
            // returned.
            Kit.Effects(p)[punch].m_offsetAimDown = new Vector2(5f, 0f);
            var voice = Kit.Voice(p);
            list.Clear();
            list.Add(Kit.Attack(tpl, Kit.Melee(sh, "Punch", "ModJackMinionPunch", voice, 3, punch, 30).Build(),
                1.6f, 6f, 16f));
            AimedMelee.Angles(list[0], sh, "Punch",
                a => Kit.Melee(sh, a, "ModJackMinion" + a, voice, 3, punch, 30).Build());
            R.Set(p, "m_hasSpecialAttack", false);
            Strike.Feet(p, mark, 7f);
            MinionAI.Tune(p, 140f, 14f, 18f, 1.6f, 2.2f, 1f);
        }

        public static void Register()
        {
            // Runs before anything else reads JinxFx, including the plate effects used in the loop
            // below and the spawner assigned later.
            JinxFx.Build();
            // First pass, which only registers traits, so every Jinx prefab name has its traits
            // before the second pass builds any monster.
            foreach (var m in Monsters)
            {
                // A new traits object for each monster, so behaviour lists are never shared
                // between prefabs.
                var traits = new JinxTraits { plateFx = JinxFx.DiamondPlate, plateBreakFx = JinxFx.DiamondBreak };
                Type quirk;
                if (Quirks.TryGetValue(m.id, out quirk)) traits.behaviours.Add(quirk);
                MonsterTraits.Register(m.PrefabName, traits);
            }
            // Second pass. It comes after the trait loop so that LinkEvolutions, on the next line,
            // runs only once every monster in the list has been built.
            foreach (var m in Monsters) MonsterFactory.Build(m);
            MonsterFactory.LinkEvolutions(Monsters);
            // Built apart from Monsters. When Build returns null, no spawner is made and
            // JackSpawner keeps its previous value.
            var minion = MonsterFactory.Build(JackMinion);
            if (minion != null)
                JinxFx.JackSpawner = FxKit.MinionSpawner("ModJackSpawner", minion.gameObject,
                    "FxConfetti", "Play", 0.5f);
            // Each Register call adds another subscription, and another portrait wrapper below, so
            // calling it twice doubles both.
            MonsterEvents.AttackSpawned += OnAttackSpawned;
            s_deity = DeityFactory.Register(God);
            // Captures the current delegate so the new one can fall back to it instead of
            // replacing it.
            var prev = SlotGods.PortraitFor;
            // Example: with tier SlotTier.God and perk equal to s_deity the result is Idol(). Any
            // other tier or perk gets prev's result, or null when no delegate was set before.
            SlotGods.PortraitFor = (tier, perk) => tier == SlotTier.God && perk != null
                && perk == s_deity ? Idol() : (prev == null ? null : prev(tier, perk));
            Strike.KeepAllScales();
        }

        static exSpriteAnimClip Idol()
        {
            // Caches only a non-null result; a null from SlotArt.Clip leaves s_idol null, so the
            // next call tries again.
            if (s_idol == null) s_idol = CrawlFurther.Gods.SlotArt.Clip("DeityGoldIdolJinx", "Idle", true);
            return s_idol;
        }

        static void OnAttackSpawned(Player owner, GameObject fx, GameObject template)
        {
            // Owners or effects that are null, and owners with no JinxBehaviour component, are
            // skipped without any further call.
            var be = owner != null && fx != null ? owner.GetComponent<JinxBehaviour>() : null;
            if (be != null) be.OnAttackSpawned(fx, template);
        }
    }
}
