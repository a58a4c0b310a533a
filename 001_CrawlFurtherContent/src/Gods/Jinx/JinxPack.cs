/*
 * Registers the Jinx deity and its family of monsters with the game. Register first builds the
 * shared effects, then gives every monster prefab a fresh JinxTraits body, adding one behaviour
 * type from Quirks where the monster has an entry. It then builds each MonsterDef, links their
 * evolveTo chains, builds the minion, and hooks the gold slot portrait and the attack-spawn event.
 * Each MonsterDef carries a kit method. A kit replaces the template attack list with its own clips
 * and installs a special whose clip fires ModWildCard on frame 0. It also stores optional idle,
 * run or cast clips in static fields on the matching behaviour types. Each spawned attack reaches
 * its owner's JinxBehaviour through OnAttackSpawned.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
    /// <summary>
    /// Holds only static state: the definitions, the quirk map, the deity handle and the cached
    /// idol clip. Everything is wired up by one call to Register.
    /// </summary>
    public static class JinxPack
    {
        /// <summary>
        /// Kept out of Monsters, so Register's trait loop and LinkEvolutions never see it. It gets
        /// no JinxTraits body and no quirk, and it is built by its own MonsterFactory.Build call
        /// after linking. Its kit sets no special and hands the player to the shared MinionAI
        /// tuning.
        /// </summary>
        public static readonly MonsterDef JackMinion = new MonsterDef
        {
            id = "JackMinion", art = "JinxJackMinion", basePrefab = "EnemyFodderMushroom",
            health = 2f, kit = JackMinionKit, keepEvolutions = true
        };

        /// <summary>
        /// Three tiers. JackInTheBox, CardSharp and DiceImp cost 0 to evolve and each names two
        /// second forms. The six second forms cost 2.5 and each names two finals. The twelve finals
        /// cost 4.5 and have no evolveTo. Every id named in an evolveTo array is defined in this
        /// list. For example, JackInTheBox can become Ringmaster, which can become JinxChimera or
        /// GrandJester. Fields left out, such as speedMult or damageMult, keep whatever MonsterDef
        /// starts them at.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            new MonsterDef { id = "JackInTheBox", art = "JinxJackBox", basePrefab = "EnemyMushroom",
                health = 4f, evolveCost = 0f, evolveTo = new[] { "Ringmaster", "Marionette" }, kit = JackKit },
            new MonsterDef { id = "CardSharp", art = "JinxCardSharp", basePrefab = "EnemyGoblin",
                health = 3.5f, evolveCost = 0f, evolveTo = new[] { "JinxFortuneTeller", "JinxCardSoldier" }, kit = SharpKit },
            new MonsterDef { id = "DiceImp", art = "JinxDiceImp", basePrefab = "EnemyFlyingEye_Dodge",
                health = 3f, evolveCost = 0f, evolveTo = new[] { "JinxSnakeEyes", "JinxLoadedDie" }, kit = ImpKit },
            new MonsterDef { id = "Ringmaster", art = "JinxRingmaster", basePrefab = "EnemyOrc",
                health = 7f, evolveCost = 2.5f, damageMult = 1.1f,
                evolveTo = new[] { "JinxChimera", "GrandJester" }, kit = RingmasterKit },
            new MonsterDef { id = "Marionette", art = "JinxMarionette", basePrefab = "EnemyWitch",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f,
                evolveTo = new[] { "JinxPuppeteer", "JinxNutcracker" }, kit = MarionetteKit },
            new MonsterDef { id = "JinxFortuneTeller", art = "JinxFortuneTeller", basePrefab = "EnemySkeletonMage",
                health = 6f, evolveCost = 2.5f, damageMult = 1.3f,
                evolveTo = new[] { "JinxOracle", "JinxBandit" }, kit = TellerKit },
            new MonsterDef { id = "JinxSnakeEyes", art = "JinxSnakeEyes", basePrefab = "EnemyScorpion",
                health = 6.5f, evolveCost = 2.5f, damageMult = 1.2f,
                evolveTo = new[] { "JinxGorgon", "JinxRoulette" }, kit = SnakeKit },
            new MonsterDef { id = "JinxCardSoldier", art = "JinxCardSoldier", basePrefab = "EnemyOrc",
                health = 6.5f, evolveCost = 2.5f, damageMult = 1.1f,
                evolveTo = new[] { "JinxCardKing", "JinxHouseOfCards" }, kit = SoldierKit },
            new MonsterDef { id = "JinxLoadedDie", art = "JinxLoadedDie", basePrefab = "EnemyRatman",
                health = 6f, evolveCost = 2.5f, damageMult = 1.3f,
                evolveTo = new[] { "JinxHighRoller", "JinxTwenty" }, kit = LoadedDieKit },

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

        // Extra behaviour each monster adds on top of its traits.
        private static readonly Dictionary<string, Type> Quirks = new Dictionary<string, Type>
        {
            { "JackInTheBox", typeof(JackWindUp) },
            { "CardSharp", typeof(SharpAce) },
            { "DiceImp", typeof(ImpLuck) },
            { "Ringmaster", typeof(RingmasterEncore) },
            { "Marionette", typeof(MarionetteMirror) },
            { "JinxFortuneTeller", typeof(TellerFate) },
            { "JinxSnakeEyes", typeof(SnakeCraps) },
            { "JinxCardSoldier", typeof(SoldierPaper) },
            { "JinxLoadedDie", typeof(LoadedDieFace) },
            { "JinxCardKing", typeof(KingCourt) },
            { "JinxHouseOfCards", typeof(HouseTiers) },
            { "JinxHighRoller", typeof(RollerPot) },
            { "JinxTwenty", typeof(TwentyCrit) },
            { "JinxGorgon", typeof(GorgonGaze) },
            { "JinxRoulette", typeof(RouletteBets) },
            { "JinxNutcracker", typeof(NutKey) },
            { "JinxOracle", typeof(OracleProphecy) },
            { "GrandJester", typeof(JesterMasks) },
            { "JinxChimera", typeof(ChimeraLastAct) },
            { "JinxPuppeteer", typeof(PuppeteerStrings) },
            { "JinxBandit", typeof(BanditReels) }
        };

        /// <summary>
        /// startingMonsters names exactly the three zero-cost base forms from Monsters. The random
        /// boon in text matches the ModWildCard event that every special clip in this file fires on
        /// its first frame.
        /// </summary>
        public static readonly GodDef God = new GodDef
        {
            name = "Jinx", text = "Specials give a random boon", flavour = "Every roll is loaded.\nNobody told you which way.",
            winText = "THE CURTAIN FALLS", portraitArt = "DeityJinx",
            startingMonsters = new[] { "JackInTheBox", "CardSharp", "DiceImp" }
        };

        /// <summary>
        /// Assigned once in Register from DeityFactory.Register. The PortraitFor lambda compares it
        /// by reference against the perk it is handed.
        /// </summary>
        private static Deity s_deity;
        /// <summary>
        /// Filled lazily by Idol. It stays null until SlotArt.Clip first returns a clip.
        /// </summary>
        private static exSpriteAnimClip s_idol;

        // ---- kit builders ----

        private static ClipBuilder Special(SpriteSheet sh, string anim, string clip)
        {
            // All specials built through this helper open with the same three frame-0 events. The
            // caller chains its own events and then calls Build. Unlike Looped and Once, it never
            // checks sh.Has, so kits building optional variants guard the call themselves, as
            // TellerKit and JesterKit do.
            return new ClipBuilder(sh, anim, clip).Once().Ev(0, "ModWildCard")
                                                  .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
        }

        private static exSpriteAnimClip Looped(SpriteSheet sh, string anim, string clip)
        {
            // Returns null instead of building when the sheet has no such animation. Every static
            // clip field fed from here can therefore be null and has to be tolerated by its
            // reader.
            return sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Loop().Build() : null;
        }

        /// <summary>
        /// Same null rule as Looped, but the clip plays once. Used here only for the Ringmaster
        /// encore.
        /// </summary>
        private static exSpriteAnimClip Once(SpriteSheet sh, string anim, string clip)
        {
            return sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Once().Build() : null;
        }

        /// <summary>
        /// Gives the starting jack a punch with aimed angle variants and a pop special. It also
        /// stores the optional wind-up idle clip for JackWindUp.
        /// </summary>
        private static void JackKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            // The melee and special templates are read before list.Clear below. After Clear,
            // list[0] would throw ArgumentOutOfRangeException. The kit pattern that follows
            // depends on this order in every builder.
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            // The mark is taken before any effect is added. It is handed back to Strike.Feet only
            // after the new attacks and their order are set.
            int mark = Strike.Mark(p);
            int punch = Kit.AddEffect(p, JinxFx.JackPunch, true, true, 12f, 10f);
            // AddEffect returns an index into Kit.Effects(p), so that index can adjust the punch
            // entry just added. This aim-down offset is the same one JackMinionKit applies to its
            // own hit.
            Kit.Effects(p)[punch].m_offsetAimDown = new Vector2(5f, 0f);
            int pop = Kit.AddEffect(p, JinxFx.ConfettiPop, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Hero);
            exSpriteAnimClip punchAnim = Kit.Melee(sh, "Punch", "ModJackPunch", snd, 3, punch, 30f).Build();
            // The pop sequence runs: invincible from frame 1, collision off and ModPopNearHero on
            // frame 4, then collision back on, the hero-anchored confetti hit and the voice on
            // frame 5. Invincibility stops on frame 6. It is built by hand rather than through
            // Special, but it repeats Special's three frame-0 events.
            exSpriteAnimClip popAnim = new ClipBuilder(sh, "Pop", "ModJackPop").Once()
                .Ev(0, "ModWildCard").Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(1, "AnimStartInvincibility")
                .Ev(4, "AnimCollideOff").Ev(4, "ModPopNearHero")
                .Ev(5, "AnimCollideOn").Ev(5, "AnimAttack", pop).EvO(5, "AnimSound", snd).Ev(6, "AnimStopInvincibility")
                .Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, punchAnim, 1.3f, 8f, 20f));
            // Runs after list[0] has been replaced, so the angle variants attach to the new punch
            // attack and not to the template. Each angle animation name a produces a clip named
            // "ModJack" plus a, using the same effect and values.
            AimedMelee.Angles(list[0], sh, "Punch", a => Kit.Melee(sh, a, "ModJack" + a, snd, 3, punch, 30f).Build(), 40f);
            // The special's first numeric argument is 0, as in every other kit's special.
            Kit.SetSpecial(p, Kit.Attack(special, popAnim, 0f, 40f, 160f, 0f), 5.5f);
            Kit.Order(p);
            Strike.Feet(p, mark, 7f);
            // Overwritten each time this kit runs. It is null when the sheet has no Wind
            // animation.
            JackWindUp.WindIdle = Looped(sh, "Wind", "ModJackWind");
        }

        /// <summary>
        /// Deals a three-card fan or a single ace as alternating shots, and sets a shuffle special
        /// that fires ModShuffle on frame 3.
        /// </summary>
        private static void SharpKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData shot = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var cards = new List<int>();
            // The three card effects differ only in angle (-12, 0.01 and 12). All three indices go
            // to the single deal clip below.
            foreach (float angle in new[] { -12f, 0.01f, 12f })
                cards.Add(Kit.AddEffect(p, JinxFx.Card, false, false, 13f, 8f, angle));
            int ace = Kit.AddEffect(p, JinxFx.Ace, false, false, 13f, 8f, 0.01f);
            // After its shot, each clip fires its own marker event on frame 4 (ModJinxDealt or
            // ModJinxAceThrown).
            exSpriteAnimClip deal = Kit.Shot(sh, "Deal", "ModSharpDeal", 3, snd, 0.05f, cards.ToArray())
                .Ev(4, "ModJinxDealt").Build();
            exSpriteAnimClip aceShot = Kit.Shot(sh, "Ace", "ModSharpAce", 3, snd, 0f, ace)
                .Ev(4, "ModJinxAceThrown").Build();
            exSpriteAnimClip shuffle = Special(sh, "Shuffle", "ModSharpShuffle").Ev(3, "ModShuffle")
                .EvO(3, "AnimSound", snd).Ev(-1, "AnimRun").Build();

            list.Clear();
            // Both shots start from the same template and differ only in clip and in their third
            // number, 90 against 110.
            list.Add(Kit.Attack(shot, deal, 1.4f, 45f, 90f, 35f));
            list.Add(Kit.Attack(shot, aceShot, 1.4f, 45f, 110f, 35f));
            Kit.SetSpecial(p, Kit.Attack(special, shuffle, 0f, 0f, 200f, 30f), 6f);
            Kit.Order(p);
            Strike.Feet(p, mark, 8f);
        }

        /// <summary>
        /// Throws one die or a twin pair, and sets a roll special that spawns a hero-anchored die
        /// face together with ModRollDice.
        /// </summary>
        private static void ImpKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData toss = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // The centre die is used only by singleToss. twin1 and twin2 at -12 and 12 degrees are
            // used only by the bonus clip, which also fires ModJinxTwinThrown on frame 4.
            int die = Kit.AddEffect(p, JinxFx.Die, false, false, 12f, 1f, 0f);
            int twin1 = Kit.AddEffect(p, JinxFx.Die, false, false, 12f, 1f, -12f);
            int twin2 = Kit.AddEffect(p, JinxFx.Die, false, false, 12f, 1f, 12f);
            int face = Kit.AddEffect(p, JinxFx.DieFace, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Hero);
            exSpriteAnimClip singleToss = Kit.Shot(sh, "Toss", "ModDiceToss", 3, snd, 0f, die).Build();
            exSpriteAnimClip bonus = Kit.Shot(sh, "TossTwin", "ModDiceTossTwin", 3, snd, 0f, twin1, twin2)
                .Ev(4, "ModJinxTwinThrown").Build();
            // Frame 6 carries the face effect, the ModRollDice event and the voice together.
            exSpriteAnimClip roll = Special(sh, "Roll", "ModDiceRoll").Ev(6, "AnimAttack", face).Ev(6, "ModRollDice")
                .EvO(6, "AnimSound", snd).Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(toss, singleToss, 1.4f, 32f, 55f, 24f));
            list.Add(Kit.Attack(toss, bonus, 1.4f, 32f, 55f, 24f));
            Kit.SetSpecial(p, Kit.Attack(special, roll, 0f, 20f, 70f, 0f), 5.5f);
            Kit.Order(p);
            Strike.Feet(p, mark, 9f);
            // Both lucky clips are optional and may be null.
            ImpLuck.LuckyIdle = Looped(sh, "IdleLucky", "ModDiceIdleLucky");
            ImpLuck.LuckyRun = Looped(sh, "RunLucky", "ModDiceRunLucky");
        }

        /// <summary>
        /// The first of the three-step melee kits. It uses a plain step, a faster voiceless step
        /// and a slower heavier finisher, ordered with AlternateAngle.
        /// </summary>
        private static void RingmasterKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // One effect, crack, serves all three whip clips. topR and topL are the same whip
            // turned -30 and 30 degrees.
            int crack = Kit.AddEffect(p, JinxFx.Whip, true, true, 20f, 12f);
            int hoopShot = Kit.AddEffect(p, JinxFx.Hoop, false, false, 11f, 15f);
            int topR = Kit.AddEffect(p, JinxFx.Whip, true, true, 20f, 12f, -30f);
            int topL = Kit.AddEffect(p, JinxFx.Whip, true, true, 20f, 12f, 30f);
            exSpriteAnimClip whip = Kit.Melee(sh, "Whip", "ModRingmasterWhip", snd, 3, crack, 20f).Build();
            // The second step passes a null voice and Speed(1.15f). Most three-step kits below
            // repeat this: a faster, silent second step and a slower finisher with the voice.
            exSpriteAnimClip whip2 = Kit.Melee(sh, "Whip", "ModRingmasterWhip2", null, 3, crack, 30f).Speed(1.15f).Build();
            // big lands topR through Kit.Melee, then crack on frame 4 and topL on frame 5, so the
            // three whips come at -30, straight ahead and 30 degrees in turn.
            exSpriteAnimClip big = Kit.Melee(sh, "Whip", "ModRingmasterBigTop", snd, 3, topR, 30f).Speed(0.85f)
                .Ev(4, "AnimAttack", crack).Ev(5, "AnimAttack", topL).Build();
            // The hoop special is built with Kit.Shot rather than Special, so it adds ModWildCard
            // itself. It does not get Special's AnimInputOff and AnimMoveStop events.
            exSpriteAnimClip hoop = Kit.Shot(sh, "Hoop", "ModRingmasterHoop", 4, snd, 0f, hoopShot)
                .Ev(0, "ModWildCard").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, whip, 0.35f, 22f, 40f));
            list.Add(Kit.Attack(melee, whip2, 0.35f, 22f, 40f));
            // The finisher's first number, 1.7, is far above the 0.35 of the two quick steps. The
            // same gap shows in every three-step kit.
            list.Add(Kit.Attack(melee, big, 1.7f, 18f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, hoop, 0f, 35f, 66f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.55f);
            Strike.Feet(p, mark, 14f);
            // Optional one-shot clip, null when the sheet has no Encore animation.
            RingmasterEncore.EncoreClip = Once(sh, "Encore", "ModRingmasterEncore");
        }

        /// <summary>
        /// Lashes in three steps, with the yank finisher adding a string hit. It sets a strings
        /// special that fires ModJinxMirror on frame 7, plus optional mirror idle and run clips.
        /// </summary>
        private static void MarionetteKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int cut = Kit.AddEffect(p, JinxFx.Lash, true, false, -1f, 10f);
            var lines = new List<int>();
            // Three string effects at -18, 0.01 and 18 degrees. All three go to the special, while
            // lines[1], the middle entry, is reused by the yank finisher.
            foreach (float angle in new[] { -18f, 0.01f, 18f })
                lines.Add(Kit.AddEffect(p, JinxFx.Strings, false, false, 12f, 14f, angle));
            exSpriteAnimClip lash = Kit.Melee(sh, "Lash", "ModMarionetteLash", snd, 3, cut, 40f).Build();
            exSpriteAnimClip lash2 = Kit.Melee(sh, "Lash", "ModMarionetteLash2", null, 3, cut, 50f).Speed(1.15f).Build();
            exSpriteAnimClip yank = Kit.Melee(sh, "Lash", "ModMarionetteYank", snd, 3, cut, 40f).Speed(0.85f)
                .Ev(4, "AnimAttack", lines[1]).Build();
            // Like the Ringmaster hoop, this special is built from Kit.Shot and adds ModWildCard
            // on frame 0 by hand.
            exSpriteAnimClip strings = Kit.Shot(sh, "Strings", "ModMarionetteStrings", 3, snd, 0.05f, lines.ToArray())
                .Ev(0, "ModWildCard").Ev(7, "ModJinxMirror").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, lash, 0.35f, 10f, 24f));
            list.Add(Kit.Attack(melee, lash2, 0.35f, 10f, 26f));
            list.Add(Kit.Attack(melee, yank, 1.8f, 12f, 90f));
            Kit.SetSpecial(p, Kit.Attack(special, strings, 0f, 40f, 120f, 20f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.55f);
            Strike.Feet(p, mark, 14f);
            MarionetteMirror.MirrorIdle = Looped(sh, "MirrorIdle", "ModMarionetteMirrorIdle");
            MarionetteMirror.MirrorRun = Looped(sh, "MirrorRun", "ModMarionetteMirrorRun");
        }

        /// <summary>
        /// Fires crystal bolts, ending on a reading finisher that carries StatusDizzy. The Foretell
        /// special has up to three suit variants for TellerFate, and each has its own idle, run and
        /// cast clip.
        /// </summary>
        private static void TellerKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData shot = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // left and right at -15 and 15 degrees are added but not passed to any clip here. Only
            // center and the finisher effect are referenced.
            int center = Kit.AddEffect(p, JinxFx.CrystalBolt, false, false, 11f, 13f, 0f);
            int left = Kit.AddEffect(p, JinxFx.CrystalBolt, false, false, 11f, 13f, -15f);
            int right = Kit.AddEffect(p, JinxFx.CrystalBolt, false, false, 11f, 13f, 15f);
            exSpriteAnimClip gaze = Kit.Shot(sh, "Gaze", "ModTellerGaze", 3, snd, 0f, center).Build();
            exSpriteAnimClip second = Kit.Shot(sh, "Gaze", "ModTellerGaze2", 3, null, 0f, center).Speed(1.15f).Build();
            // FxKit.Finisher wraps the crystal bolt under a new name with a status and numeric
            // tuning. The result is registered as an effect index like the plain ones.
            int finishEff = Kit.AddEffect(p, FxKit.Finisher(JinxFx.CrystalBolt, "ModCrystalBoltReading", 1.6f, 1.2f,
                FxFactory.GetStatus("StatusDizzy"), 1f, null, 0.7f, null, 18f), false, false, 11f, 13f);
            exSpriteAnimClip reading = Kit.Shot(sh, "Gaze", "ModTellerReading", 3, snd, 0f, finishEff)
                .Speed(0.85f).Build();
            // Shared by the main Foretell special and each suit variant, so every cast fires
            // ModJinxForetell and the voice on frame 4. It goes through Special, so it also
            // carries ModWildCard.
            System.Func<string, exSpriteAnimClip> fateCast = anim =>
                Special(sh, anim, "ModTeller" + anim).Ev(4, "ModJinxForetell").EvO(4, "AnimSound", snd).Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(shot, gaze, 0.4f, 50f, 130f, 40f));
            list.Add(Kit.Attack(shot, second, 0.4f, 50f, 130f, 40f));
            list.Add(Kit.Attack(shot, reading, 1.9f, 45f, 120f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, fateCast("Foretell"), 0f, 30f, 150f, 30f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.6f);
            Strike.Feet(p, mark, 13f);
            // The index i ties each suit to the same slot in FateIdle, FateRun and FateCast. For
            // example, index 1 is Fool in all three arrays. Any slot is null when its animation is
            // missing.
            string[] suits = { "Tower", "Fool", "Star" };
            TellerFate.FateIdle = new exSpriteAnimClip[3];
            TellerFate.FateRun = new exSpriteAnimClip[3];
            TellerFate.FateCast = new exSpriteAnimClip[3];
            for (int i = 0; i < 3; i++)
            {
                TellerFate.FateIdle[i] = Looped(sh, "Idle" + suits[i], "ModTellerIdle" + suits[i]);
                TellerFate.FateRun[i] = Looped(sh, "Run" + suits[i], "ModTellerRun" + suits[i]);
                // Guarded with sh.Has because fateCast builds through Special, which does not
                // check the sheet.
                TellerFate.FateCast[i] = sh.Has("Foretell" + suits[i]) ? fateCast("Foretell" + suits[i]) : null;
            }
        }

        /// <summary>
        /// Bites in three steps, and the slower finisher lands a poisoning venom hit. The craps
        /// special fires ModJinxCraps on frame 3, and an optional dazed loop is stored for
        /// SnakeCraps.
        /// </summary>
        private static void SnakeKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int first = Kit.AddEffect(p, JinxFx.SnakeBite, true, true, 17f, 7f);
            exSpriteAnimClip strike = Kit.Melee(sh, "Strike", "ModSnakeStrike", snd, 3, first, 60f).Build();
            exSpriteAnimClip strike2 = Kit.Melee(sh, "Strike", "ModSnakeStrike2", null, 3, first, 70f).Speed(1.15f).Build();
            int eyes = Kit.AddEffect(p, FxKit.Finisher(JinxFx.SnakeBite, "ModSnakeBiteVenom", 1f, 1.1f,
                FxFactory.GetStatus("StatusPoisoned"), 1f, null, 1f, null, 18f), true, true, 17f, 7f);
            // Two hit groups go into one clip: (2, first, 120) and then (4, eyes, 40). The poison
            // finisher therefore comes after a plain bite.
            exSpriteAnimClip beam = Kit.Melee(sh, "Strike", "ModSnakeEyes", snd, 2, first, 120f, 4, eyes, 40f)
                .Speed(0.9f).Build();
            exSpriteAnimClip craps = Special(sh, "Craps", "ModSnakeCraps").Ev(3, "ModJinxCraps").EvO(3, "AnimSound", snd)
                .Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, strike, 0.35f, 14f, 32f));
            list.Add(Kit.Attack(melee, strike2, 0.35f, 14f, 34f));
            list.Add(Kit.Attack(melee, beam, 1.7f, 14f, 50f));
            Kit.SetSpecial(p, Kit.Attack(special, craps, 0f, 25f, 65f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.55f);
            Strike.Feet(p, mark, 7f);
            SnakeCraps.DazedClip = Looped(sh, "Dazed", "ModSnakeDazed");
        }

        /// <summary>
        /// Pike thrusts in three steps, with a charge finisher that lands a heave effect second.
        /// The deal special fires ModJinxDealTraps on frame 3. Optional edge idle and run clips are
        /// stored for SoldierPaper.
        /// </summary>
        private static void SoldierKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int thrust = Kit.AddEffect(p, JinxFx.PikeThrust, true, true, 22f, 9f);
            exSpriteAnimClip poke = Kit.Melee(sh, "Thrust", "ModJinxSoldierThrust", snd, 3, thrust, 40f).Build();
            exSpriteAnimClip poke2 = Kit.Melee(sh, "Thrust", "ModJinxSoldierThrust2", null, 3, thrust, 50f).Speed(1.15f).Build();
            // Unlike the other finishers, this one passes a null status and uses 2.4 in the slot
            // where the others pass 1.
            int jab = Kit.AddEffect(p, FxKit.Finisher(JinxFx.PikeThrust, "ModJinxPikeHeave", 1f, 1.1f,
                null, 2.4f, null, 1f, null, 18f), true, true, 22f, 9f);
            exSpriteAnimClip charge = Kit.Melee(sh, "Thrust", "ModJinxSoldierCharge", snd, 2, thrust, 130f, 4, jab, 40f)
                .Speed(0.9f).Build();
            exSpriteAnimClip deal = Special(sh, "Deal", "ModJinxSoldierDeal").Ev(3, "ModJinxDealTraps").EvO(3, "AnimSound", snd)
                .Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, poke, 0.35f, 18f, 36f));
            list.Add(Kit.Attack(melee, poke2, 0.35f, 18f, 38f));
            list.Add(Kit.Attack(melee, charge, 1.8f, 18f, 60f));
            Kit.SetSpecial(p, Kit.Attack(special, deal, 0f, 30f, 120f, 20f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.55f);
            Strike.Feet(p, mark, 10f);
            SoldierPaper.EdgeIdle = Looped(sh, "EdgeIdle", "ModJinxSoldierEdgeIdle");
            SoldierPaper.EdgeRun = Looped(sh, "EdgeRun", "ModJinxSoldierEdgeRun");
        }

        /// <summary>
        /// Slams in three steps, and every slam hit also fires ModJinxLoadedSlam. The special rolls
        /// the die forward with a quake hit and fires ModJinxLoad when the roll stops.
        /// </summary>
        private static void LoadedDieKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int slam = Kit.AddEffect(p, JinxFx.DieSlam, true, true, 8f, 6f);
            int quake = Kit.AddEffect(p, JinxFx.DieRoll, true, true, 3f, 9f);
            exSpriteAnimClip slamAnim = Kit.Melee(sh, "Slam", "ModJinxDieSlam", snd, 4, slam, 35f).Ev(4, "ModJinxLoadedSlam").Build();
            exSpriteAnimClip slam2 = Kit.Melee(sh, "Slam", "ModJinxDieSlam2", null, 4, slam, 45f).Speed(1.15f).Ev(4, "ModJinxLoadedSlam").Build();
            // The double slam hits on frames 4 and 11 with Repeat(2). It fires ModJinxLoadedSlam
            // on both hit frames to match the single slams.
            exSpriteAnimClip slam3 = Kit.Melee(sh, "Slam", "ModJinxDieDouble", snd, 4, slam, 50f, 11, slam, 60f)
                .Repeat(2).Speed(1.2f).Ev(4, "ModJinxLoadedSlam").Ev(11, "ModJinxLoadedSlam").Build();
            // Facing is freed on frame 0 and locked again on frame 1. From frame 1 the clip moves
            // forward, spawns the quake and plays the voice. Movement stops on frame 7, where
            // ModJinxLoad fires.
            exSpriteAnimClip roll = new ClipBuilder(sh, "Roll", "ModJinxDieRoll").Once()
                .Ev(0, "ModWildCard").EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .EvF(1, "AnimMove", 210f, 0f).Ev(1, "AnimAttack", quake).EvO(1, "AnimSound", snd)
                .Ev(7, "AnimMoveStop").Ev(7, "ModJinxLoad").Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, slamAnim, 0.35f, 8f, 22f));
            list.Add(Kit.Attack(melee, slam2, 0.35f, 8f, 24f));
            list.Add(Kit.Attack(melee, slam3, 1.7f, 8f, 34f));
            Kit.SetSpecial(p, Kit.Attack(special, roll, 0f, 25f, 80f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.55f);
            Strike.Feet(p, mark, 8f);
        }

        /// <summary>
        /// Three-step bite ending in a dizzying spin finisher. The spin special fires ModJinxBets
        /// on frame 1 and ModJinxBallDrop on frame 8, so a bet always comes before its drop within
        /// one cast.
        /// </summary>
        private static void RouletteKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, JinxFx.RouletteBite, true, true, 22f, 19f);
            exSpriteAnimClip chew = Kit.Melee(sh, "Bite", "ModJinxRouletteBite", snd, 3, bite, 30f).Build();
            exSpriteAnimClip chew2 = Kit.Melee(sh, "Bite", "ModJinxRouletteBite2", null, 3, bite, 40f).Speed(1.1f).Build();
            int spinBite = Kit.AddEffect(p, FxKit.Finisher(JinxFx.RouletteBite, "ModJinxRouletteBiteSpin", 1f, 1.1f,
                FxFactory.GetStatus("StatusDizzy"), 1f, null, 1f, null, 18f), true, true, 22f, 19f);
            exSpriteAnimClip coil = Kit.Melee(sh, "Bite", "ModJinxRouletteCoil", snd, 2, bite, 110f, 4, spinBite, 40f)
                .Speed(0.9f).Build();
            exSpriteAnimClip spin = Special(sh, "Spin", "ModJinxRouletteSpin").Ev(1, "ModJinxBets").EvO(1, "AnimSound", snd)
                .Ev(8, "ModJinxBallDrop").Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, chew, 0.4f, 14f, 34f));
            list.Add(Kit.Attack(melee, chew2, 0.4f, 14f, 36f));
            list.Add(Kit.Attack(melee, coil, 1.9f, 14f, 52f));
            Kit.SetSpecial(p, Kit.Attack(special, spin, 0f, 0f, 140f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.6f);
            Strike.Feet(p, mark, 19f);
        }

        /// <summary>
        /// Three-step lash. The nest finisher adds two crossed cuts, and the stare special fires a
        /// ray.
        /// </summary>
        private static void GorgonKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int lash = Kit.AddEffect(p, JinxFx.GorgonLash, true, true, 16f, 16f);
            int ray = Kit.AddEffect(p, JinxFx.Gaze, false, false, 6f, 30f);
            // cutL and cutR are the lash turned -35 and 35 degrees. The crossed clip fires both on
            // frame 3 with extra values 0.05 and 0.1, left first.
            int cutL = Kit.AddEffect(p, JinxFx.GorgonLash, true, true, 16f, 16f, -35f);
            int cutR = Kit.AddEffect(p, JinxFx.GorgonLash, true, true, 16f, 16f, 35f);
            exSpriteAnimClip lash1 = Kit.Melee(sh, "Lash", "ModJinxGorgonLash", snd, 3, lash, 25f).Build();
            exSpriteAnimClip lash2 = Kit.Melee(sh, "Lash", "ModJinxGorgonLash2", null, 3, lash, 35f).Speed(1.1f).Build();
            exSpriteAnimClip crossed = Kit.Melee(sh, "Lash", "ModJinxGorgonNest", snd, 3, lash, 30f).Speed(0.85f)
                .Ev(3, "AnimAttack", cutL, 0.05f).Ev(3, "AnimAttack", cutR, 0.1f).Build();
            // Facing is free until frame 3. Input turns off on frame 3, and the ray hit,
            // ModJinxStareFires and the voice all land together on frame 4.
            exSpriteAnimClip gaze = new ClipBuilder(sh, "Stare", "ModJinxGorgonStare").Once().Ev(0, "ModWildCard")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(0, "AnimMoveStop")
                .Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimInputOff").Ev(4, "AnimAttack", ray).Ev(4, "ModJinxStareFires").EvO(4, "AnimSound", snd)
                .Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, lash1, 0.4f, 10f, 28f));
            list.Add(Kit.Attack(melee, lash2, 0.4f, 10f, 30f));
            list.Add(Kit.Attack(melee, crossed, 1.9f, 10f, 30f));
            Kit.SetSpecial(p, Kit.Attack(special, gaze, 0f, 20f, 66f, 10f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.6f);
            Strike.Feet(p, mark, 22f);
        }

        /// <summary>
        /// Club smashes built directly with ClipBuilder rather than Kit.Melee. The court special
        /// fires ModJinxHoldCourt on frame 3, and optional court idle and run clips are stored for
        /// KingCourt.
        /// </summary>
        private static void KingKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // Kit.AimReach adjusts the club effect by its index before any clip uses it.
            int club = Kit.AddEffect(p, JinxFx.ClubSlam, false, false, 26f, 0.01f);
            Kit.AimReach(p, club, 4f, 3f);
            exSpriteAnimClip smash = new ClipBuilder(sh, "Smash", "ModJinxKingSmash").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(3, "AnimMoveStick", 20f, 0f).Ev(3, "AnimAttack", club).EvO(3, "AnimSound", snd)
                .Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // the second smash comes down a moment quicker
            exSpriteAnimClip smash2 = new ClipBuilder(sh, "Smash", "ModJinxKingSmash2").Once().Speed(1.1f)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(3, "AnimMoveStick", 30f, 0f).Ev(3, "AnimAttack", club).Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // the crown flush smashes the table three times
            int club2 = Kit.AddEffect(p, JinxFx.ClubSlam, false, false, 46f, 0.01f);
            // The three ClubSlam effects differ only in their first number, stepping 26, 46 and
            // 66. The flush fires them on frame 3 with extra values 0, 0.12 and 0.24.
            int club3 = Kit.AddEffect(p, JinxFx.ClubSlam, false, false, 66f, 0.01f);
            exSpriteAnimClip flush = new ClipBuilder(sh, "Smash", "ModJinxKingFlush").Once().Speed(0.85f)
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(3, "AnimMoveStick", 30f, 0f).Ev(3, "AnimAttack", club).Ev(3, "AnimAttack", club2, 0.12f)
                .Ev(3, "AnimAttack", club3, 0.24f).EvO(3, "AnimSound", snd).Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            exSpriteAnimClip court = Special(sh, "Court", "ModJinxKingCourt").Ev(3, "ModJinxHoldCourt").EvO(3, "AnimSound", snd)
                .Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, smash, 0.45f, 16f, 38f));
            list.Add(Kit.Attack(melee, smash2, 0.45f, 16f, 40f));
            list.Add(Kit.Attack(melee, flush, 2.2f, 16f, 76f));
            Kit.SetSpecial(p, Kit.Attack(special, court, 0f, 0f, 90f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.6f);
            Strike.Feet(p, mark, 16f);
            KingCourt.CourtIdle = Looped(sh, "CourtIdle", "ModJinxKingCourtIdle");
            KingCourt.CourtRun = Looped(sh, "CourtRun", "ModJinxKingCourtRun");
        }

        /// <summary>
        /// Cycles three Topple swings and a whirl slash under the default order. It sets a card
        /// storm special, plus three tier-indexed sets of idle, run and storm clips for HouseTiers.
        /// </summary>
        private static void HouseKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int top = Kit.AddEffect(p, JinxFx.Topple, true, true, 12f, 10f);
            int whirl = Kit.AddEffect(p, JinxFx.WhirlSlash, true, true, 0f, 10f);
            // Every clip built here fires ModJinxCardStorm and the voice on the given frame. It
            // goes through Special and never checks sh.Has.
            System.Func<string, int, exSpriteAnimClip> storm = (anim, frame) =>
                Special(sh, anim, "ModJinxHouse" + anim).Ev(frame, "ModJinxCardStorm").EvO(frame, "AnimSound", snd)
                    .Ev(-1, "AnimRun").Build();

            list.Clear();
            // The list order is Topple, Topple2, Topple1. All three share the top effect and the
            // same numbers, so they differ only by animation.
            foreach (string anim in new[] { "Topple", "Topple2", "Topple1" })
                list.Add(Kit.Attack(melee, Kit.Melee(sh, anim, "ModJinxHouse" + anim, snd, 3, top, 25f).Build(),
                    1.5f, 10f, 24f));
            list.Add(Kit.Attack(melee, Kit.Melee(sh, "WhirlSlash", "ModJinxHouseWhirlSlash", snd, 2, whirl, 0f).Build(),
                1.1f, 0f, 18f));
            Kit.SetSpecial(p, Kit.Attack(special, storm("Storm", 4), 0f, 0f, 120f, 0f), 7.5f);
            Kit.Order(p);
            Strike.Feet(p, mark, 14f);
            // Index 0 is the whirl form and 1 and 2 are the numbered forms, aligned across
            // TierIdle, TierRun and TierStorm. For example, TierStorm[0] fires its storm event on
            // frame 3 and the others on frame 4.
            HouseTiers.TierIdle = new exSpriteAnimClip[] { Looped(sh, "Whirl", "ModJinxHouseWhirl"), Looped(sh, "Idle1", "ModJinxHouseIdle1"),
                Looped(sh, "Idle2", "ModJinxHouseIdle2") };
            HouseTiers.TierRun = new exSpriteAnimClip[] { Looped(sh, "WhirlRun", "ModJinxHouseWhirlRun"), Looped(sh, "Run1", "ModJinxHouseRun1"),
                Looped(sh, "Run2", "ModJinxHouseRun2") };
            // Unlike the idle and run clips, these storm clips are built even when a sheet lacks
            // the animation.
            HouseTiers.TierStorm = new exSpriteAnimClip[] { storm("Storm0", 3), storm("Storm1", 4),
                storm("Storm2", 4) };
        }

        /// <summary>
        /// Flicks chips, ending in a jackpot finisher with a ring of chip spray. The all-in special
        /// fires ModJinxAllIn on frame 5. An optional bust clip is stored for RollerPot.
        /// </summary>
        private static void RollerKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData shot = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int chip = Kit.AddEffect(p, JinxFx.Chip, false, false, 17f, 20f, 0f);
            Kit.AddEffect(p, JinxFx.Chip, false, false, 17f, 20f, -14f);
            Kit.AddEffect(p, JinxFx.Chip, false, false, 17f, 20f, 14f);
            exSpriteAnimClip flick = Kit.Shot(sh, "Flick", "ModJinxRollerFlick", 2, snd, 0f, chip).Build();
            exSpriteAnimClip flick2 = Kit.Shot(sh, "Flick", "ModJinxRollerFlick2", 2, null, 0f, chip).Speed(1.15f).Build();
            // The finisher's emitter argument names a ChipSpray source with the count 6. No other
            // finisher in this file passes an emitter.
            int jackpot = Kit.AddEffect(p, FxKit.Finisher(JinxFx.Chip, "ModJinxChipJackpot", 1.6f, 1.2f, null, 1f,
                FxKit.Emitter("ModJinxChipRing", JinxFx.ChipSpray, 6), 0.8f, null, 18f), false, false, 17f, 20f);
            exSpriteAnimClip burst = Kit.Shot(sh, "Flick", "ModJinxRollerJackpot", 2, snd, 0f, jackpot)
                .Speed(0.85f).Build();
            exSpriteAnimClip allIn = Special(sh, "AllIn", "ModJinxRollerAllIn").Ev(5, "ModJinxAllIn").EvO(5, "AnimSound", snd)
                .Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(shot, flick, 0.35f, 40f, 110f, 30f));
            list.Add(Kit.Attack(shot, flick2, 0.35f, 40f, 110f, 30f));
            list.Add(Kit.Attack(shot, burst, 1.8f, 35f, 100f, 30f));
            Kit.SetSpecial(p, Kit.Attack(special, allIn, 0f, 20f, 90f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.55f);
            Strike.Feet(p, mark, 18f);
            // Built only when the sheet has Bust. Its six per-frame durations replace the
            // builder's default timing.
            RollerPot.BustClip = sh.Has("Bust") ? new ClipBuilder(sh, "Bust", "ModJinxRollerBust").Once()
                .Durations(0.12f, 0.16f, 0.2f, 0.4f, 0.4f, 0.22f).Build() : null;
        }

        /// <summary>
        /// Rams in three steps, and the tumble finisher adds a spark burst on frame 4. The crit
        /// special charges forward and fires ModJinxCrit when movement stops on frame 6. An
        /// optional fumble loop is stored for TwentyCrit.
        /// </summary>
        private static void TwentyKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int ram = Kit.AddEffect(p, JinxFx.Ram, true, true, 13f, 12f);
            exSpriteAnimClip headbutt = Kit.Melee(sh, "Ram", "ModJinxTwentyRam", snd, 3, ram, 45f).Build();
            exSpriteAnimClip headbutt2 = Kit.Melee(sh, "Ram", "ModJinxTwentyRam2", null, 3, ram, 55f).Speed(1.1f).Build();
            // the tumble ends on a burst of sparks
            int sparks = Kit.AddEffect(p, FxKit.Finisher(JinxFx.CritBurst, "ModJinxCritBurstRoll", 1f, 0.6f,
                null, 1f, null, 1f, null, 18f), false, false, 18f, 0.01f);
            // The tumble uses ram for both hit groups, (2, ram, 120) and (4, ram, 60), and then
            // adds the sparks effect on frame 4 as well.
            exSpriteAnimClip tumble = Kit.Melee(sh, "Ram", "ModJinxTwentyTumble", snd, 2, ram, 120f, 4, ram, 60f)
                .Speed(0.9f).Ev(4, "AnimAttack", sparks).Build();
            exSpriteAnimClip roll = new ClipBuilder(sh, "Crit", "ModJinxTwentyCrit").Once().Ev(0, "ModWildCard")
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .EvF(1, "AnimMove", 170f, 0f).EvO(1, "AnimSound", snd).Ev(6, "AnimMoveStop").Ev(6, "ModJinxCrit").Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, headbutt, 0.4f, 12f, 30f));
            list.Add(Kit.Attack(melee, headbutt2, 0.4f, 12f, 32f));
            list.Add(Kit.Attack(melee, tumble, 1.9f, 12f, 52f));
            Kit.SetSpecial(p, Kit.Attack(special, roll, 0f, 30f, 70f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.6f);
            Strike.Feet(p, mark, 16f);
            TwentyCrit.FumbleClip = Looped(sh, "Fumble", "ModJinxTwentyFumble");
        }

        /// <summary>
        /// Sabre cuts in three steps, and the march finisher crunches on its second hit. The crack
        /// special grabs on frame 4 and bites on frame 6. Optional slow idle, slow run and rewind
        /// loops are stored for NutKey.
        /// </summary>
        private static void NutKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int sabre = Kit.AddEffect(p, JinxFx.Sabre, true, false, 4f, 14f);
            exSpriteAnimClip snip = Kit.Melee(sh, "Sabre", "ModJinxNutSabre", snd, 3, sabre, 25f).Build();
            exSpriteAnimClip snip2 = Kit.Melee(sh, "Sabre", "ModJinxNutSabre2", null, 3, sabre, 35f).Speed(1.15f).Build();
            int crunch = Kit.AddEffect(p, JinxFx.Crunch, false, false, 20f, 0.01f);
            // Two sabre hits on frames 3 and 10 with Repeat(2). The crunch effect is attached
            // separately on frame 11.
            exSpriteAnimClip march = Kit.Melee(sh, "Sabre", "ModJinxNutMarch", snd, 3, sabre, 70f, 10, sabre, 60f)
                .Repeat(2).Speed(1.2f).Ev(11, "AnimAttack", crunch).Build();
            // ModJinxCrackGrab fires on frame 4, in the same frame that movement stops.
            // ModJinxCrackBite comes two frames later, so the grab always comes first.
            exSpriteAnimClip crack = new ClipBuilder(sh, "Crack", "ModJinxNutCrack").Once()
                .Ev(0, "ModWildCard").EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff").EvF(3, "AnimMoveStick", 60f, 0f).EvO(3, "AnimSound", snd)
                .Ev(4, "AnimMoveStop").Ev(4, "ModJinxCrackGrab").Ev(6, "ModJinxCrackBite").Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, snip, 0.35f, 10f, 26f));
            list.Add(Kit.Attack(melee, snip2, 0.35f, 10f, 28f));
            list.Add(Kit.Attack(melee, march, 1.8f, 10f, 44f));
            Kit.SetSpecial(p, Kit.Attack(special, crack, 0f, 8f, 30f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.55f);
            Strike.Feet(p, mark, 16f);
            NutKey.SlowIdle = Looped(sh, "IdleSlow", "ModJinxNutIdleSlow");
            NutKey.SlowRun = Looped(sh, "RunSlow", "ModJinxNutRunSlow");
            NutKey.RewindClip = Looped(sh, "Rewind", "ModJinxNutRewind");
        }

        /// <summary>
        /// The finale packs three jab hits into one clip, on frames 2, 3 and 5. The curtain special
        /// fires ModJinxCurtainCall on frame 3. No extra clips are stored for PuppeteerStrings.
        /// </summary>
        private static void PuppeteerKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int jab = Kit.AddEffect(p, JinxFx.PuppetJab, true, true, 17f, 8f);
            exSpriteAnimClip dance = Kit.Melee(sh, "Dance", "ModPuppeteerDance", snd, 3, jab, 30f).Build();
            exSpriteAnimClip dance2 = Kit.Melee(sh, "Dance", "ModPuppeteerDance2", null, 3, jab, 40f).Speed(1.15f).Build();
            exSpriteAnimClip finale = Kit.Melee(sh, "Dance", "ModPuppeteerFinale", snd, 2, jab, 100f, 3, jab, 20f,
                5, jab, 30f).Speed(0.9f).Build();
            exSpriteAnimClip curtain = Special(sh, "Curtain", "ModPuppeteerCurtain").Ev(3, "ModJinxCurtainCall").EvO(3, "AnimSound", snd)
                .Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, dance, 0.4f, 14f, 32f));
            list.Add(Kit.Attack(melee, dance2, 0.4f, 14f, 34f));
            list.Add(Kit.Attack(melee, finale, 1.9f, 14f, 48f));
            Kit.SetSpecial(p, Kit.Attack(special, curtain, 0f, 0f, 160f, 30f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.6f);
            Strike.Feet(p, mark, 14f);
        }

        /// <summary>
        /// The only kit here that adds no effects and never calls Strike.Mark or Strike.Feet. Its
        /// Shot clips pass no effect index and rely entirely on ModJinxLeadOrb events: one per gaze
        /// and three, on frames 3, 4 and 5, for the vision finisher.
        /// </summary>
        private static void OracleKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData shot = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);

            exSpriteAnimClip gaze = Kit.Shot(sh, "Gaze", "ModJinxOracleGaze", 3, snd, 0f).Ev(3, "ModJinxLeadOrb").Build();
            exSpriteAnimClip second = Kit.Shot(sh, "Gaze", "ModJinxOracleGaze2", 3, null, 0f).Speed(1.15f).Ev(3, "ModJinxLeadOrb").Build();
            exSpriteAnimClip vision = Kit.Shot(sh, "Gaze", "ModJinxOracleVision", 3, snd, 0f).Speed(0.85f)
                .Ev(3, "ModJinxLeadOrb").Ev(4, "ModJinxLeadOrb").Ev(5, "ModJinxLeadOrb").Build();
            // Within one prophecy, ModJinxProphecy fires on frame 2, ModJinxProphecyBlink on frame
            // 7 and ModJinxProphecyCast on frame 9.
            exSpriteAnimClip prophecy = Special(sh, "Prophecy", "ModJinxOracleProphecy").Ev(2, "ModJinxProphecy").EvO(2, "AnimSound", snd)
                .Ev(7, "ModJinxProphecyBlink").Ev(9, "ModJinxProphecyCast").Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(shot, gaze, 0.4f, 50f, 130f, 40f));
            list.Add(Kit.Attack(shot, second, 0.4f, 50f, 130f, 40f));
            list.Add(Kit.Attack(shot, vision, 2f, 50f, 130f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, prophecy, 0f, 0f, 160f, 30f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.6f);
        }

        /// <summary>
        /// Slams in three steps, and the double-slam finisher throws a coin fan. The jackpot
        /// special fires ModJinxReelsSpin on frame 1, the voice on frame 2 and ModJinxJackpot on
        /// frame 8. An optional jam loop is stored for BanditReels.
        /// </summary>
        private static void BanditKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int slam = Kit.AddEffect(p, JinxFx.BanditSlam, true, true, 19f, 4f);
            exSpriteAnimClip punch = Kit.Melee(sh, "Slam", "ModBanditSlam", snd, 3, slam, 25f).Build();
            exSpriteAnimClip punch2 = Kit.Melee(sh, "Slam", "ModBanditSlam2", null, 3, slam, 35f).Speed(1.15f).Build();
            var coins = new List<int>();
            foreach (float angle in new[] { -24f, 0.01f, 24f })
                coins.Add(Kit.AddEffect(p, JinxFx.Coin, false, false, 16f, 14f, angle));
            // The coins leave on frame 10 at -24, 0.01 and 24 degrees with extra values 0, 0.04
            // and 0.08. This is the frame of the clip's second slam.
            exSpriteAnimClip again = Kit.Melee(sh, "Slam", "ModBanditAgain", snd, 3, slam, 50f, 10, slam, 40f)
                .Repeat(2).Speed(1.2f).Ev(10, "AnimAttack", coins[0]).Ev(10, "AnimAttack", coins[1], 0.04f)
                .Ev(10, "AnimAttack", coins[2], 0.08f).Build();
            exSpriteAnimClip jackpot = Special(sh, "Jackpot", "ModBanditJackpot").Ev(1, "ModJinxReelsSpin").EvO(2, "AnimSound", snd)
                .Ev(8, "ModJinxJackpot").Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, punch, 0.45f, 14f, 30f));
            list.Add(Kit.Attack(melee, punch2, 0.45f, 14f, 32f));
            list.Add(Kit.Attack(melee, again, 2f, 14f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, jackpot, 0f, 20f, 140f, 0f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.6f);
            Strike.Feet(p, mark, 12f);
            BanditReels.JamClip = Looped(sh, "Jam", "ModBanditJam");
        }

        /// <summary>
        /// Alternates a juggle throw and a marotte bash under the default order. The mask special
        /// turns the mask on frame 7, and optional sad idle and run clips plus a FlipBack cast are
        /// stored for JesterMasks.
        /// </summary>
        private static void JesterKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int ball1 = Kit.AddEffect(p, JinxFx.JuggleBall, false, false, 12f, 1f, -16f);
            int ball2 = Kit.AddEffect(p, JinxFx.JuggleBall, false, false, 12f, 1f, 0.01f);
            int ball3 = Kit.AddEffect(p, JinxFx.JuggleBall, false, false, 12f, 1f, 16f);
            int bash = Kit.AddEffect(p, JinxFx.MarotteBash, true, true, 18f, 7f);
            // Three juggle balls at -16, 0.01 and 16 degrees are thrown on frames 3, 4 and 5, one
            // per frame, after input is switched off on frame 3.
            exSpriteAnimClip juggle = new ClipBuilder(sh, "Juggle", "ModJesterJuggle").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimInputOff")
                .Ev(3, "AnimAttack", ball1).EvO(3, "AnimSound", snd)
                .Ev(4, "AnimAttack", ball2).Ev(5, "AnimAttack", ball3).Ev(-1, "AnimRun").Build();
            exSpriteAnimClip bashAnim = Kit.Melee(sh, "Bash", "ModJesterBash", snd, 3, bash, 30f).Build();
            // Shared by Flip and FlipBack, so both fire ModJinxTurnMask on frame 7. They go
            // through Special, which adds ModWildCard.
            System.Func<string, exSpriteAnimClip> mask = anim =>
                Special(sh, anim, "ModJester" + anim).EvO(1, "AnimSound", snd).Ev(7, "ModJinxTurnMask")
                    .Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, juggle, 1.8f, 42f, 72f, 30f));
            list.Add(Kit.Attack(melee, bashAnim, 1.6f, 10f, 26f));
            Kit.SetSpecial(p, Kit.Attack(special, mask("Flip"), 0f, 0f, 120f, 0f), 6.5f);
            Kit.Order(p);
            Strike.Feet(p, mark, 20f);
            JesterMasks.SadIdle = Looped(sh, "IdleSad", "ModJesterIdleSad");
            JesterMasks.SadRun = Looped(sh, "RunSad", "ModJesterRunSad");
            // Guarded because mask builds through Special, which never checks the sheet.
            JesterMasks.FlipBack = sh.Has("FlipBack") ? mask("FlipBack") : null;
        }

        /// <summary>
        /// Mauls in three steps, and the breath finisher adds a fire ring ahead of the chimera. The
        /// leap special is invincible through its jump and lands a hero-anchored fire ring.
        /// Optional burning idle and run loops are stored for ChimeraLastAct.
        /// </summary>
        private static void ChimeraKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData melee = list[0], special = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int maul = Kit.AddEffect(p, JinxFx.ChimeraMaul, true, false, 8f, 6f);
            // ring is anchored at the hero and used only by the leap. breath, the same FireRing
            // effect at 24, is used only by the roar finisher.
            int ring = Kit.AddEffect(p, JinxFx.FireRing, false, false, 3f, 0.01f, 0f,
                float.NaN, DamageEffectData.eSpawnPoint.Hero);
            int breath = Kit.AddEffect(p, JinxFx.FireRing, false, false, 24f, 0.01f);
            exSpriteAnimClip maulHit = Kit.Melee(sh, "Maul", "ModChimeraMaul", snd, 3, maul, 40f).Build();
            exSpriteAnimClip maul2 = Kit.Melee(sh, "Maul", "ModChimeraMaul2", null, 3, maul, 50f).Speed(1.1f).Build();
            exSpriteAnimClip roar = Kit.Melee(sh, "Maul", "ModChimeraBreath", snd, 3, maul, 60f).Speed(0.85f)
                .Ev(4, "AnimAttack", breath).Build();
            // Invincibility starts on frame 2 alongside the forward move. The move stops and the
            // ring lands on frame 5, and invincibility ends on frame 6.
            exSpriteAnimClip lion = new ClipBuilder(sh, "Leap", "ModChimeraLeap").Once()
                .Ev(0, "ModWildCard").EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff").Ev(2, "AnimStartInvincibility")
                .EvF(2, "AnimMove", 250f, 0f).EvO(2, "AnimSound", snd)
                .Ev(5, "AnimMoveStop").Ev(5, "AnimAttack", ring).Ev(6, "AnimStopInvincibility")
                .Ev(-1, "AnimRun").Build();

            list.Clear();
            list.Add(Kit.Attack(melee, maulHit, 0.4f, 16f, 32f));
            list.Add(Kit.Attack(melee, maul2, 0.4f, 16f, 34f));
            list.Add(Kit.Attack(melee, roar, 2f, 16f, 44f));
            Kit.SetSpecial(p, Kit.Attack(special, lion, 0f, 30f, 80f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.AlternateAngle, 0.6f);
            Strike.Feet(p, mark, 10f);
            ChimeraLastAct.BurnIdle = Looped(sh, "IdleBurn", "ModChimeraIdleBurn");
            ChimeraLastAct.BurnRun = Looped(sh, "RunBurn", "ModChimeraRunBurn");
        }

        /// <summary>
        /// Gives the minion a single punch with aimed variants and no special. It then tunes the
        /// player with the MinionAI routine from the Ossivar content.
        /// </summary>
        private static void JackMinionKit(Player p, SpriteSheet sh)
        {
            var list = Kit.Attacks(p);
            AttackData punch = list[0];
            int mark = Strike.Mark(p);
            int hit = Kit.AddEffect(p, JinxFx.LooseJackButt, true, true, 8f, 9f);
            // Uses the index from AddEffect in the same way JackKit does for its punch offset.
            Kit.Effects(p)[hit].m_offsetAimDown = new Vector2(5f, 0f);
            var snd = Kit.Voice(p);
            list.Clear();
            list.Add(Kit.Attack(punch, Kit.Melee(sh, "Punch", "ModJackMinionPunch", snd, 3, hit, 30f).Build(),
                1.6f, 6f, 16f));
            // As in JackKit, this runs after list[0] is replaced, so the variants attach to the
            // minion's new punch.
            AimedMelee.Angles(list[0], sh, "Punch", a => Kit.Melee(sh, a, "ModJackMinion" + a, snd, 3, hit, 30f).Build(), 40f);

            // Unlike every other kit, this one never reads Kit.Special or calls Kit.SetSpecial. It
            // sets the player's m_hasSpecialAttack field to false instead.
            R.Set(p, "m_hasSpecialAttack", false);
            Strike.Feet(p, mark, 7f);
            Content.Gods.Ossivar.MinionAI.Tune(p, 140f, 14f, 18f, 1.6f, 2.2f, 1.0f);
        }

        /// <summary>
        /// Order matters here. JinxFx.Build runs first because the trait bodies read
        /// JinxFx.DiamondPlate and DiamondBreak, and the minion spawner reads JinxFx afterwards.
        /// </summary>
        public static void Register()
        {
            JinxFx.Build();
            // Each monster gets its own JinxTraits instance. Monsters without a Quirks entry keep
            // only the base plate effects.
            foreach (MonsterDef m in Monsters)
            {
                var body = new JinxTraits { plateFx = JinxFx.DiamondPlate, plateBreakFx = JinxFx.DiamondBreak };
                if (Quirks.TryGetValue(m.id, out Type quirk))
                    body.behaviours.Add(quirk);
                MonsterTraits.Register(m.PrefabName, body);
            }
            // A separate pass, so every prefab name has a trait body registered before the first
            // build starts.
            foreach (MonsterDef m in Monsters)
                MonsterFactory.Build(m);
            // Called once every def has been built, so each id named in an evolveTo array has
            // already gone through the factory.
            MonsterFactory.LinkEvolutions(Monsters);
            // The minion is built after linking and stays out of Monsters. If Build returns null,
            // JackSpawner is left as it was.
            Player jack = MonsterFactory.Build(JackMinion);
            if (jack != null)
                JinxFx.JackSpawner = FxKit.MinionSpawner("ModJackSpawner", jack.gameObject, "FxConfetti", "Play", 0.5f);
            // Forwards every spawned attack to OnAttackSpawned, which drops events that do not
            // belong to a Jinx behaviour.
            MonsterEvents.AttackSpawned += OnAttackSpawned;

            s_deity = DeityFactory.Register(God);
            // the gold tier shows this deity's idol
            Func<SlotTier, Deity, exSpriteAnimClip> prev = SlotGods.PortraitFor;
            SlotGods.PortraitFor = (tier, perk) => tier == SlotTier.Gold && perk != null && perk == s_deity
                ? Idol() : (prev?.Invoke(tier, perk));
            // Runs last, after the family and the minion have both been built.
            Strike.KeepAllScales();
        }

        /// <summary>
        /// Returns the cached idol, or loads it on first use. If SlotArt.Clip returns null, nothing
        /// is cached and the next call tries again.
        /// </summary>
        private static exSpriteAnimClip Idol()
        {
            return s_idol != null ? s_idol : (s_idol = SlotArt.Clip("DeityGoldIdolJinx", "Idle", true));
        }

        /// <summary>
        /// Hands the spawned fx and its template to the owner's JinxBehaviour. Nothing happens when
        /// the owner or fx is null or when the owner has no such component, and the template is
        /// passed on as received.
        /// </summary>
        private static void OnAttackSpawned(Player owner, GameObject fx, GameObject template)
        {
            var b = owner != null && fx != null ? owner.GetComponent<JinxBehaviour>() : null;
            if (b != null)
                b.OnAttackSpawned(fx, template);
        }
    }
}
