/*
 * Sets up the Umbrael deity's content: a decoy minion, twenty-one monster definitions whose
 * evolveTo ids chain the three base forms to six intermediates and then to twelve apex forms, a
 * map from species id to behaviour type, and the god record. Register does the wiring. It builds
 * the effects and gives every form a traits object with a 0.6s echo plus its behaviour. It then
 * builds the decoy and its spawner, builds each form, links evolutions, subscribes to attack
 * spawns, registers the god and wraps the slot portrait lookup. Each kit method, attached to a
 * definition through its kit field, rebuilds one Player's moves from a SpriteSheet. It reads the
 * stock basic attack, special and voice, appends effects whose returned indices the clip events
 * refer to, replaces the attack list and sets the special. Several kits also store clips in static
 * fields of behaviour classes.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Umbrael
{
    /// <summary>
    /// Umbrael: its monster forms in three tiers (the base three at evolveCost
    /// 0, six intermediates at 2.5, twelve apex forms at 4.5), their attack
    /// kits and the deity itself. MonsterTraits.Register is the link between
    /// a species and its behaviours.
    /// </summary>
    public static class UmbraelPack
    {
        // the minion the decoy spawner makes
        public static readonly MonsterDef Decoy = new MonsterDef
        {
            id = "GlimmerDecoy", art = "UmbGlimmerDecoy", basePrefab = "EnemyTinyRatFodder",
            health = 0.6f, speedMult = 1.3f, kit = DecoyKit
        };

        // base three + 6 intermediates + 12 apex, base to apex
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            new MonsterDef { id = "ShadeImp", art = "UmbShadeImp", basePrefab = "EnemyDarkServant",
                health = 3.5f, evolveCost = 0, evolveTo = new[] {"Twinned", "Nailshade"}, kit = ImpKit },
            new MonsterDef { id = "Glimmer", art = "UmbGlimmer", basePrefab = "EnemyFlyingEye_Dodge",
                health = 3f, evolveCost = 0, evolveTo = new[] {"Glassmoth", "Hourglass"}, kit = GlimmerKit },
            new MonsterDef { id = "GloomLurker", art = "UmbGloomLurker", basePrefab = "EnemyGiantSpider_Standard",
                health = 4f, evolveCost = 0, evolveTo = new[] {"MirrorWitch", "Gloamcoil"}, kit = LurkerKit },

            new MonsterDef { id = "Twinned", art = "UmbTwinned", basePrefab = "EnemyOrc",
                health = 7f, evolveCost = 2.5f, damageMult = 0.9f, evolveTo = new[] {"HollowKing", "Sundered"}, kit = TwinnedKit },
            new MonsterDef { id = "Nailshade", art = "UmbNailshade", basePrefab = "EnemyRatman",
                health = 6f, evolveCost = 2.5f, damageMult = 1.3f, evolveTo = new[] {"GlassSeraph", "Bristleback"}, kit = NailshadeKit },
            new MonsterDef { id = "MirrorWitch", art = "UmbMirrorWitch", basePrefab = "EnemyWitch",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] {"Unblinking", "GlassWidow"}, kit = WitchKit },
            new MonsterDef { id = "Gloamcoil", art = "UmbGloamcoil", basePrefab = "EnemyDemonSnake",
                health = 6.5f, evolveCost = 2.5f, damageMult = 1.2f, evolveTo = new[] {"EclipseWyrm", "Undertow"}, kit = GloamcoilKit },
            new MonsterDef { id = "Glassmoth", art = "UmbGlassmoth", basePrefab = "EnemyFlyingEye_Rapidfire",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] {"ArgusMoth", "Glitterswarm"}, kit = GlassmothKit },
            new MonsterDef { id = "Hourglass", art = "UmbHourglass", basePrefab = "EnemyFlyingEye_Dodge",
                health = 6f, speedMult = 0.9f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] {"Pendulum", "SandWraith"}, kit = HourglassKit },

            new MonsterDef { id = "EclipseWyrm", art = "UmbEclipseWyrm", basePrefab = "EnemySmallDragon",
                health = 14f, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 0.9f, kit = WyrmKit },
            new MonsterDef { id = "HollowKing", art = "UmbHollowKing", basePrefab = "EnemyPriestess",
                health = 13.5f, evolveCost = 4.5f, kit = KingKit },
            new MonsterDef { id = "GlassSeraph", art = "UmbGlassSeraph", basePrefab = "EnemySkeletonPope",
                health = 12.5f, evolveCost = 4.5f, kit = SeraphKit },
            new MonsterDef { id = "Unblinking", art = "UmbUnblinking", basePrefab = "EnemyBeholder",
                health = 13f, evolveCost = 4.5f, damageMult = 1.2f, kit = EyeKit },
            new MonsterDef { id = "Sundered", art = "UmbSundered", basePrefab = "EnemyMinotaur",
                health = 13f, evolveCost = 4.5f, damageMult = 1.2f, kit = SunderedKit },
            new MonsterDef { id = "Bristleback", art = "UmbBristleback", basePrefab = "EnemyCapraDemon",
                health = 14f, speedMult = 0.9f, evolveCost = 4.5f, kit = BristlebackKit },
            new MonsterDef { id = "GlassWidow", art = "UmbGlassWidow", basePrefab = "EnemyGiantSpider_SpitWebs",
                health = 13.5f, evolveCost = 4.5f, damageMult = 1.1f, kit = WidowKit },
            new MonsterDef { id = "Undertow", art = "UmbUndertow", basePrefab = "EnemyDemonSnake",
                health = 13.5f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.2f, kit = UndertowKit },
            new MonsterDef { id = "ArgusMoth", art = "UmbArgusMoth", basePrefab = "EnemyFlyingEye_Red",
                health = 12.5f, speedMult = 0.9f, evolveCost = 4.5f, kit = ArgusKit },
            new MonsterDef { id = "Glitterswarm", art = "UmbGlitterswarm", basePrefab = "EnemyFlyingEye_Red",
                health = 12.5f, evolveCost = 4.5f, damageMult = 1.1f, kit = SwarmKit },
            new MonsterDef { id = "Pendulum", art = "UmbPendulum", basePrefab = "EnemyBeholder",
                health = 13.5f, evolveCost = 4.5f, damageMult = 1.1f, kit = PendulumKit },
            new MonsterDef { id = "SandWraith", art = "UmbSandWraith", basePrefab = "EnemySkeletonPope",
                health = 13f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.2f, kit = WraithKit }
        };

        // the per-species behaviours added to each form's traits in Register
        static readonly Dictionary<string, Type> Quirks = new Dictionary<string, Type>
        {
            { "ShadeImp", typeof(ImpQuickShadow) },      { "GloomLurker", typeof(LurkerEyes) },
            { "Twinned", typeof(TwinnedCrossed) },       { "Nailshade", typeof(NailshadeNarrowing) },
            { "MirrorWitch", typeof(WitchLookingGlass) }, { "Gloamcoil", typeof(GloamcoilDusk) },
            { "Hourglass", typeof(HourglassRewind) },    { "HollowKing", typeof(KingCrown) },
            { "Sundered", typeof(SunderedTorn) },        { "GlassSeraph", typeof(SeraphLight) },
            { "Bristleback", typeof(BristlePincushion) }, { "Unblinking", typeof(UnblinkingEye) },
            { "GlassWidow", typeof(WidowBrittle) },      { "EclipseWyrm", typeof(WyrmEclipse) },
            { "Undertow", typeof(UndertowLurk) },        { "ArgusMoth", typeof(ArgusEyes) },
            { "Glitterswarm", typeof(SwarmSurge) },      { "Pendulum", typeof(PendulumClock) },
            { "SandWraith", typeof(WraithHeldTime) }
        };

        /// <summary>
        /// startingMonsters lists exactly the three evolveCost-0 forms. The name is also the string
        /// the portrait override in Register compares against Deity.GetName, so changing it here
        /// changes which deity gets the idol.
        /// </summary>
        public static readonly GodDef God = new GodDef
        {
            name = "Umbrael",
            text = "Basic hits echo a beat later",
            flavour = "Every blow in the mirror\nlands twice.",
            winText = "THE MIRROR CRACKS",
            portraitArt = "DeityUmbrael",
            startingMonsters = new[] { "ShadeImp", "Glimmer", "GloomLurker" }
        };

        /// <summary>
        /// Order matters throughout: effects first, then traits, the decoy before its spawner, all
        /// forms before their evolution links, and the previous portrait lookup captured before it
        /// is replaced.
        /// </summary>
        public static void Register()
        {
            // Runs before any UmbraelFx member is read below, such as EchoSmear in the trait loop,
            // DecoyBurst in the decoy traits, and the DecoySpawner assignment.
            UmbraelFx.Build();
            UmbraelEcho.Index();

            // every Umbrael form echoes its hits a beat (0.6s) later
            foreach (var def in Monsters)
            {
                // A fresh traits object is made per form, so a quirk or the stealth flag added to
                // one form never reaches another; every form in Monsters gets echo on with the
                // same 0.6s delay and smear.
                var traits = new UmbraelTraits { echo = true, echoDelay = 0.6f, echoFx = UmbraelFx.EchoSmear };
                // Glimmer and Glassmoth have no Quirks entry, so their traits carry only the echo;
                // TryGetValue makes a missing species a skip rather than an exception.
                if (Quirks.TryGetValue(def.id, out var quirk))
                {
                    // The behaviour goes in as a Type taken from Quirks, one per species.
                    traits.behaviours.Add(quirk);
                }
                // GloomLurker is matched by its id string, so changing that id in Monsters would
                // drop its stealth without any error.
                if (def.id == "GloomLurker")
                {
                    traits.stealth = true;
                }
                // Traits are keyed by the definition's PrefabName, not by its id.
                MonsterTraits.Register(def.PrefabName, traits);
            }
            // The decoy gets its own traits under a literal prefab name: a 4-second lifetime and
            // DecoyBurst as its expiry effect. Unlike the forms in the loop above, echo is not set
            // here.
            MonsterTraits.Register("ModGlimmerDecoy", new UmbraelTraits { lifetime = 4f, expireFx = UmbraelFx.DecoyBurst });

            // the decoy minion and its spawner
            var decoy = MonsterFactory.Build(Decoy);
            // Build can return null; in that case no spawner is made and DecoySpawner is left as
            // it was.
            if (decoy != null)
            {
                // The spawner is made from the built decoy's GameObject, which is why the decoy is
                // built here, before the spawner call.
                UmbraelFx.DecoySpawner = FxKit.MinionSpawner(
                    "ModDecoySpawner", decoy.gameObject, "FxShadowPuff", "Play");
            }

            foreach (var def in Monsters)
            {
                MonsterFactory.Build(def);
            }
            // Comes after the loop, so every form that an evolveTo array names has already been
            // built when the links are made; most intermediates name apex forms further down the
            // list.
            MonsterFactory.LinkEvolutions(Monsters);

            // OnAttackSpawned below passes each spawned attack to the owner's UmbraelBehaviour,
            // and HeroShots receives the same event. Each Register call adds both handlers once
            // more, since += does not check for an existing subscription.
            MonsterEvents.AttackSpawned += OnAttackSpawned;
            MonsterEvents.AttackSpawned += HeroShots.OnAttackSpawned;

            DeityFactory.Register(God);
            // the third pick: its idol
            Func<SlotTier, Deity, exSpriteAnimClip> prevPortrait = SlotGods.PortraitFor;
            // prevPortrait is captured before the assignment, so the lambda falls back to the
            // lookup it replaces; reading SlotGods.PortraitFor inside the lambda would call the
            // lambda itself. Only tier T3 with a perk named Umbrael gets the idol. Any other tier,
            // a null perk or another deity goes to the previous lookup, and the result is null if
            // there was none. For example, T1 with Umbrael still gets the previous portrait.
            SlotGods.PortraitFor = (tier, perk) => tier == SlotTier.T3 && perk != null && perk.GetName() == God.name
                ? Idol() : prevPortrait?.Invoke(tier, perk);

            Strike.KeepAllScales();
        }

        /// <summary>
        /// Cache for the idol clip, filled on first use by Idol.
        /// </summary>
        static exSpriteAnimClip s_idol;
        /// <summary>
        /// Loads the clip once. If SlotArt.Clip returns null, the field stays null and the next
        /// call tries again.
        /// </summary>
        static exSpriteAnimClip Idol() => s_idol != null ? s_idol : (s_idol = SlotArt.Clip("DeityGoldIdolUmbrael"));

        /// <summary>
        /// Forwards each spawned attack to the owning player's UmbraelBehaviour, if the player has
        /// one.
        /// </summary>
        static void OnAttackSpawned(Player owner, GameObject fx, GameObject template)
        {
            // A null owner or null fx short-circuits to null, so GetComponent is never called on a
            // null owner and the behaviour never receives a null fx; template is passed on
            // unchecked.
            var behaviour = owner != null && fx != null ? owner.GetComponent<UmbraelBehaviour>() : null;
            if (behaviour != null)
            {
                behaviour.OnAttackSpawned(fx, template);
            }
        }

        // --- clip dressing no generic builder expresses ---
        // the special's pose: once, input off, rooted
        static ClipBuilder Special(SpriteSheet sh, string anim, string clip)
        {
            // Returns the builder unbuilt so each kit can add its own frame events and closing
            // AnimRun. Input and movement are cut at frame 0, so the pose is locked from its first
            // frame.
            return new ClipBuilder(sh, anim, clip).Once().Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
        }

        // the held rigging state: looping, or null when the export lacks it
        static exSpriteAnimClip Looped(SpriteSheet sh, string anim, string clip) =>
            sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Loop().Build() : null;
        /// <summary>
        /// One-shot counterpart of Looped, with the same null result when the sheet has no such
        /// animation.
        /// </summary>
        static exSpriteAnimClip Once(SpriteSheet sh, string anim, string clip) =>
            sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Once().Build() : null;

        // ---------------- base three ----------------

        static void ImpKit(Player p, SpriteSheet sh)
        {
            // Kit.Attacks gives the player's attack list, which this kit clears and refills below,
            // so the stock entries must be read first.
            var attacks = Kit.Attacks(p);
            // attacks[0] is taken before Clear because it is the template every new basic attack
            // is built from; after Clear the list would be empty and indexing it would throw.
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // claw and slash share the ImpClaw effect and differ only in the third float, 0
            // against 14. Each AddEffect returns the new effect's index, which is what the clip
            // events carry.
            int claw = Kit.AddEffect(p, UmbraelFx.ImpClaw, true, dot: false, 4f, 7f, 0f, float.NaN);
            int slash = Kit.AddEffect(p, UmbraelFx.ImpClaw, true, dot: false, 4f, 7f, 14f, float.NaN);
            // Both effect indices must exist before the clip is built, which is why the AddEffect
            // calls come first in every kit here.
            var rake = Kit.Melee(sh, "Rake", "ModImpRake", voice, 2f, claw, 60f, 4f, slash, 40f).Build();
            // the step: invincible and without collision while its shadow
            // fades out and back in
            var step = Special(sh, "Step", "ModImpStep")
                .Ev(1, "AnimStartInvincibility").Ev(2, "AnimCollideOff")
                .EvF(2, "AnimShadowAlpha", 0f).Ev(4, "ModUmbSmokeStep")
                .EvO(4, "AnimSound", voice).Ev(6, "AnimCollideOn")
                .EvF(6, "AnimShadowAlpha", 1f).Ev(7, "AnimStopInvincibility").Ev(-1, "AnimRun").Build();
            // After Clear and Add, the imp has exactly one basic attack, made from the stock
            // template and the rake clip.
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, rake, 1.1f, 8f, 22f, -1f));
            // SetSpecial's last value rises with the tier: 5 to 5.5 among the base three, 6 to 6.5
            // for intermediates, and 7 to 7.5 for apex forms.
            Kit.SetSpecial(p, Kit.Attack(special, step, 0f, 35f, 90f, 0f), 5.5f);
            // Every kit in this file except DecoyKit sets the BasicSpecialMove order.
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            // Strike.Feet takes the mark read at the start of the kit and a per-form value,
            // ranging from 5 for GloomLurker to 20 for GlassSeraph.
            Strike.Feet(p, mark, 7f);
        }

        static void GlimmerKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // The shot fires this single MirrorShard effect. The split's mirror image comes from
            // the ModMirrorImage event and uses no effect index.
            int shard = Kit.AddEffect(p, UmbraelFx.MirrorShard, false, false, 4f, 9f, 0f, float.NaN);
            var shot = Kit.Shot(sh, "Shard", "ModGlimmerShard", 2, voice, 0f, shard).Build();
            // the split: a mirror image at frame 3
            var split = Special(sh, "Split", "ModGlimmerSplit")
                .Ev(3, "ModMirrorImage").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, shot, 1.3f, 45f, 100f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, split, 0f, 30f, 160f, 30f), 5f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 9f);
        }

        /// <summary>
        /// Kit for the decoy minion: one shot and no special. No attack order is set, and the decoy
        /// bursts on death.
        /// </summary>
        static void DecoyKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            int mark = Strike.Mark(p);
            int shard = Kit.AddEffect(p, UmbraelFx.RingShard, false, false, 4f, 9f, 0f, float.NaN);
            // The voice argument is null here, the only Shot call in this file that is given no
            // voice.
            var shot = Kit.Shot(sh, "Shard", "ModDecoyShard", 2, null, 0f, shard).Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, shot, 1.6f, 40f, 110f, 30f));
            // DecoyBurst is used both here, with no delay on death, and as the expireFx of the
            // 4-second lifetime in Register's decoy traits.
            Kit.AddDeathSpawn(p, UmbraelFx.DecoyBurst, delay: 0f);
            Strike.Feet(p, mark, 9f);
            Strike.DeathAtFeet(p);
        }

        static void LurkerKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            // Effects(p)[0] is the player's first stock effect, read before this kit adds any
            // effects; the bite and the ambush effect both take it as their last argument.
            var statusFx = Kit.Effects(p)[0];
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, UmbraelFx.LurkerBite, true, dot: true, 12f, 5f, 0f, float.NaN, 0, statusFx);
            Kit.AddEffect(p, UmbraelFx.LurkerAmbush, true, dot: true, 12f, 5f, 0f, float.NaN, 0, statusFx);
            // the Gloom: a cloud of darkness
            int cloud = Kit.AddEffect(p, UmbraelFx.Darkness, false, false, 10f, 0.01f, 0f, float.NaN);
            // Built by hand instead of with Kit.Melee. It multiplies input with free facing from
            // frame 0 and cuts input at frame 2. At frame 3 it applies AnimMoveStick at 110
            // together with ModAmbush carrying the bite index, and it stops the move at frame 4.
            var ambush = new ClipBuilder(sh, "Ambush", "ModLurkerAmbush").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(2, "AnimInputMultiplyStop")
                .Ev(2, "AnimInputOff").EvF(3, "AnimMoveStick", 110f)
                .Ev(3, "ModAmbush", bite).EvO(3, "AnimSound", voice)
                .Ev(4, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            // The darkness cloud is triggered through AnimAttack at frame 3, on the same frame as
            // the sound.
            var gloom = Special(sh, "Gloom", "ModLurkerGloom").Ev(3, "AnimAttack", cloud).EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, ambush, 1.2f, 12f, 30f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, gloom, 0f, 0f, 80f, 0f), 5.5f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 5f);
        }

        // ---------------- intermediates ----------------

        // Twinned: two cuts for its basic, and a special that swaps places
        static void TwinnedKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            // As in LurkerKit, the first stock effect is read before any effect is added; all
            // three cuts take it as their last argument.
            var statusFx = Kit.Effects(p)[0];
            int mark = Strike.Mark(p);
            // the two cuts, forward then back, and the swap's cut
            int east = Kit.AddEffect(p, UmbraelFx.TwinCut, true, dot: false, 8f, 12f, 0f, float.NaN, 0, statusFx);
            int west = Kit.AddEffect(p, UmbraelFx.TwinCut, true, dot: false, -8f, 12f, 180f, float.NaN, 0, statusFx);
            int cross = Kit.AddEffect(p, UmbraelFx.TwinSwapCut, true, dot: false, 8f, 12f, 0f, float.NaN, 0, statusFx);
            // Melee receives east and west as its two hit indices, matching the forward and back
            // cuts.
            var cut = Kit.Melee(sh, "Cut", "ModTwinnedCut", voice, 2f, east, 60f, 4f, west, 0f).Build();
            // The swap event at frame 3 comes before the cross cut at frame 6, which fires on the
            // frame the move of 50 starts; the move stops at frame 7.
            var swap = Special(sh, "Swap", "ModTwinnedSwap")
                .Ev(3, "ModUmbTwinSwap").EvO(3, "AnimSound", voice)
                .EvF(6, "AnimMoveStick", 50f).Ev(6, "AnimAttack", cross).Ev(7, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, cut, 1.2f, 10f, 26f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, swap, 0f, 40f, 150f, 0f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 12f);
        }

        // Nailshade (ratman): nail volleys at three spreads, and a pin that
        // vanishes and pounces
        static void NailshadeKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // spread and angle are index-aligned: i = 0 builds Fling with 15, i = 1 builds
            // FlingMid with 10, and i = 2 builds FlingTight with 5. The empty first entry makes
            // the clip names Fling and ModNailshadeFling.
            string[] spread = { "", "Mid", "Tight" };
            float[] angle = { 15f, 10f, 5f };
            var flings = new List<exSpriteAnimClip>();
            for (int i = 0; i < 3; i++)
            {
                // Each pass adds three Nail effects, a centre one with 0.01 and a plus and minus
                // angle pair, so nine in all. For example, i = 1 gives 0.01, 10 and -10.
                int nail = Kit.AddEffect(p, UmbraelFx.Nail, false, false, 10f, 13f, 0.01f, float.NaN);
                int up = Kit.AddEffect(p, UmbraelFx.Nail, false, false, 10f, 13f, angle[i], float.NaN);
                int down = Kit.AddEffect(p, UmbraelFx.Nail, false, false, 10f, 13f, -angle[i], float.NaN);
                flings.Add(Kit.Shot(sh, "Fling" + spread[i], "ModNailshadeFling" + spread[i], 2, voice, 0f, nail, up, down).Build());
            }
            int pinFx = Kit.AddEffect(p, UmbraelFx.Pin, false, false, 10f, 14f, 0f, float.NaN);
            int pounce = Kit.AddEffect(p, UmbraelFx.NailRake, true, false, 9f, 9f, 0f, float.NaN);
            // The pin hides the ratman from frame 4 to frame 6: invincible, collision off and
            // shadow at 0 until ModUmbPinPounce. All three are restored before the pounce hit at
            // frame 7.
            var pin = new ClipBuilder(sh, "Pin", "ModNailshadePin").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(3, "AnimInputMultiplyStop")
                .Ev(3, "AnimInputOff").Ev(3, "AnimAttack", pinFx).EvO(3, "AnimSound", voice)
                .Ev(4, "AnimMoveStop").Ev(4, "AnimStartInvincibility").Ev(4, "AnimCollideOff")
                .EvF(4, "AnimShadowAlpha", 0f).Ev(6, "ModUmbPinPounce")
                .Ev(6, "AnimCollideOn").EvF(6, "AnimShadowAlpha", 1f).Ev(6, "AnimStopInvincibility")
                .EvF(7, "AnimMoveStick", 50f).Ev(7, "AnimAttack", pounce).Ev(8, "AnimMoveStop")
                .Ev(-1, "AnimRun").Build();
            attacks.Clear();
            // Flings are added in spread order, so attack indices 0, 1 and 2 are wide, mid and
            // tight, the same order as the Idles and Runs arrays below.
            foreach (var clip in flings)
            {
                attacks.Add(Kit.Attack(basic, clip, 1.3f, 30f, 90f, 25f));
            }
            Kit.SetSpecial(p, Kit.Attack(special, pin, 0f, 30f, 130f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 13f);
            // idle and run clips for the narrower spreads
            NailshadeNarrowing.Idles = new[] { null as exSpriteAnimClip,
                Looped(sh, "IdleMid", "ModNailshadeIdleMid"), Looped(sh, "IdleTight", "ModNailshadeIdleTight") };
            NailshadeNarrowing.Runs = new[] { null as exSpriteAnimClip,
                Looped(sh, "RunMid", "ModNailshadeRunMid"), Looped(sh, "RunTight", "ModNailshadeRunTight") };
        }

        // MirrorWitch: a reflected bolt, and a special that sets up a
        // standing mirror
        static void WitchKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bolt = Kit.AddEffect(p, UmbraelFx.ReflectBolt, false, false, 11f, 16f, 0f, float.NaN);
            var shard = Kit.Shot(sh, "Reflect", "ModWitchReflect", 3, voice, 0f, bolt).Build();
            // The mirror is placed by the ModUmbStandingMirror event at frame 3; no effect index
            // is added for it.
            var mirror = Special(sh, "Mirror", "ModWitchMirror")
                .Ev(3, "ModUmbStandingMirror").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, shard, 1.4f, 55f, 120f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, mirror, 0f, 30f, 120f, 20f), 6.5f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 16f);
        }

        // Gloamcoil (snake): a bite, and a special that slithers forward,
        // lunging and leaving darkness pools behind
        static void GloamcoilKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // strike and lunge both have dot set, and the slither uses lunge while the bite clip
            // uses strike.
            int strike = Kit.AddEffect(p, UmbraelFx.CoilBite, true, dot: true, 14f, 10f, 0f, float.NaN);
            int lunge = Kit.AddEffect(p, UmbraelFx.CoilSlither, true, dot: true, 4f, 4f, 0f, float.NaN);
            int pool = Kit.AddEffect(p, UmbraelFx.GloamPool, false, false, -6f, 0.01f, 0f, float.NaN);
            var bite = Kit.Melee(sh, "Strike", "ModGloamcoilStrike", voice, 3f, strike, 70f).Build();
            // The slither moves with AnimMove at 230 from frame 2 to frame 6. It drops pool at
            // frames 2, 4 and 6, three pools per use, while the lunge hit fires once at frame 2.
            var slither = new ClipBuilder(sh, "Slither", "ModGloamcoilSlither").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(1, "AnimInputMultiplyStop")
                .Ev(1, "AnimInputOff").EvF(2, "AnimMove", 230f)
                .Ev(2, "AnimAttack", lunge).Ev(2, "AnimAttack", pool).EvO(2, "AnimSound", voice)
                .Ev(4, "AnimAttack", pool).Ev(6, "AnimMoveStop").Ev(6, "AnimAttack", pool)
                .Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, bite, 1.2f, 12f, 28f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, slither, 0f, 25f, 85f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 9f);
        }

        // Glassmoth: two fanned scales, and a glitter dust special
        static void GlassmothKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // far and near are the same MothScale effect with 9 and -9 as the third float, a
            // symmetric pair fired together by the Scales shot.
            int far = Kit.AddEffect(p, UmbraelFx.MothScale, false, false, 8f, 12f, 9f, float.NaN);
            int near = Kit.AddEffect(p, UmbraelFx.MothScale, false, false, 8f, 12f, -9f, float.NaN);
            int dust = Kit.AddEffect(p, UmbraelFx.Glitter, false, false, 10f, 4f, 0f, float.NaN);
            var scales = Kit.Shot(sh, "Scales", "ModGlassmothScales", 2, voice, 0f, far, near).Build();
            // The special is a plain Shot, not a Special pose, so no frame-0 input or move events
            // are added to it here.
            var glitter = Kit.Shot(sh, "Dust", "ModGlassmothDust", 3, voice, 0f, dust).Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, scales, 1.2f, 40f, 95f, 35f));
            Kit.SetSpecial(p, Kit.Attack(special, glitter, 0f, 20f, 90f, 20f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 12f);
        }

        // Hourglass: a sand shard, and a rewind special that marks where it
        // stood
        static void HourglassKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int shard = Kit.AddEffect(p, UmbraelFx.SandShard, false, false, 5f, 16f, 0f, float.NaN);
            var shot = Kit.Shot(sh, "Shard", "ModHourglassShard", 2, voice, 0f, shard).Build();
            // The rewind clip places only the mark at frame 1, along with the sound; the Snap clip
            // stored below is a separate one-shot.
            var rewind = Special(sh, "Rewind", "ModHourglassRewind")
                .Ev(1, "ModUmbRewindMark").EvO(1, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, shot, 1.3f, 45f, 100f, 35f));
            Kit.SetSpecial(p, Kit.Attack(special, rewind, 0f, 0f, 140f, 0f), 6f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 16f);
            // Static and shared by every Hourglass; null when the sheet has no Snap animation.
            HourglassRewind.SnapClip = Once(sh, "Snap", "ModHourglassSnap");
        }

        // ---------------- apex ----------------

        // HollowKing: a cleave with and without its crown, and a special that
        // throws the crown
        static void KingKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int cleave = Kit.AddEffect(p, UmbraelFx.KingCleave, true, dot: false, 10f, 16f, 0f, float.NaN);
            // two looks for one attack: the crown on, the crown cast off
            var cleaveC = Kit.Melee(sh, "Cleave", "ModKingCleave", voice, 4f, cleave, 70f).Build();
            // Both clips use the same cleave effect and the same Melee values, so only the
            // animation differs between crowned and bare.
            var cleaveB = Kit.Melee(sh, "CleaveBare", "ModKingCleaveBare", voice, 4f, cleave, 70f).Build();
            var throwC = Special(sh, "Throw", "ModKingThrow")
                .Ev(4, "ModUmbThrowCrown").EvO(4, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            // Two basic attacks from the same template: cleaveC at index 0 and cleaveB at index 1.
            attacks.Add(Kit.Attack(basic, cleaveC, 1.5f, 16f, 38f, -1f));
            attacks.Add(Kit.Attack(basic, cleaveB, 1.5f, 16f, 38f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, throwC, 0f, 30f, 110f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 16f);
            // The bare idle and run are stored for KingCrown; each is null when the sheet lacks
            // it.
            KingCrown.BareIdle = Looped(sh, "IdleBare", "ModKingIdleBare");
            KingCrown.BareRun = Looped(sh, "RunBare", "ModKingRunBare");
        }

        // Sundered (minotaur): a crossing cut, and a special that rejoins its
        // halves; it starts on its solo idle and run when the export has them
        static void SunderedKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int scissor = Kit.AddEffect(p, UmbraelFx.Scissor, true, dot: false, 8f, 14f, 0f, float.NaN);
            // The Melee builder gets one extra event, ModUmbPaleCut at frame 2, before Build.
            var cross = Kit.Melee(sh, "Cross", "ModSunderedCross", voice, 3f, scissor, 60f).Ev(2, "ModUmbPaleCut").Build();
            // ModUmbRejoinSet at frame 0 comes before ModUmbRejoin at frame 2.
            var rejoin = Special(sh, "Rejoin", "ModSunderedRejoin")
                .Ev(0, "ModUmbRejoinSet").Ev(2, "ModUmbRejoin").EvO(2, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, cross, 1.3f, 12f, 30f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, rejoin, 0f, 0f, 45f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 14f);
            SunderedTorn.SoloIdle = Looped(sh, "IdleSolo", "ModSunderedIdleSolo");
            SunderedTorn.SoloRun = Looped(sh, "RunSolo", "ModSunderedRunSolo");
            // Only a non-null solo clip is passed to R.Set, so a sheet without IdleSolo or RunSolo
            // leaves m_animationIdle or m_animationRun untouched here.
            if (SunderedTorn.SoloIdle != null)
            {
                R.Set(p, "m_animationIdle", SunderedTorn.SoloIdle);
            }
            if (SunderedTorn.SoloRun != null)
            {
                R.Set(p, "m_animationRun", SunderedTorn.SoloRun);
            }
        }

        // GlassSeraph: a burst of three feathers, and a special releasing
        // five prismatic feathers in a fan
        static void SeraphKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var burst = new List<int>();
            // Three feathers at -14, 0.01 and 14. Each AddEffect appends one index in loop order,
            // and ToArray hands them to Shot in that order.
            foreach (float perp in new[] { -14f, 0.01f, 14f })
            {
                burst.Add(Kit.AddEffect(p, UmbraelFx.Feather, false, false, 12f, 20f, perp, float.NaN));
            }
            var ray = new List<int>();
            // Five prism feathers from -30 to 30 in steps of 15, centre at 0.01, passed to Shot in
            // that order.
            foreach (float perp in new[] { -30f, -15f, 0.01f, 15f, 30f })
            {
                ray.Add(Kit.AddEffect(p, UmbraelFx.PrismFeather, false, false, 12f, 20f, perp, float.NaN));
            }
            var burstClip = Kit.Shot(sh, "Feathers", "ModSeraphFeathers", 3, voice, 0f, burst.ToArray()).Build();
            var rayClip = Kit.Shot(sh, "Prism", "ModSeraphPrism", 5, voice, 0.03f, ray.ToArray()).Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, burstClip, 1.5f, 50f, 110f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, rayClip, 0f, 30f, 130f, 20f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 20f);
        }

        // Bristleback: three lobbed quills, and a shake special firing six
        // nails in turn
        static void BristlebackKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var lob = new List<int>();
            // Three quills at -22, 0.01 and 22, lobbed together by the Lob shot.
            foreach (float perp in new[] { -22f, 0.01f, 22f })
            {
                lob.Add(Kit.AddEffect(p, UmbraelFx.Quill, false, false, 2f, 3f, perp, float.NaN));
            }
            var rings = new List<int>();
            // The six nails go 70, 110 and 150, then their negatives, so the staggered delays
            // below fire one side before the other.
            foreach (float perp in new[] { 70f, 110f, 150f, -70f, -110f, -150f })
            {
                rings.Add(Kit.AddEffect(p, UmbraelFx.ShakeNail, false, false, 0f, 10f, perp, float.NaN));
            }
            var lobClip = Kit.Shot(sh, "Lob", "ModBristleLob", 3, voice, 0.05f, lob.ToArray()).Build();
            // six nails from frame 3, 0.03s apart
            var shake = Special(sh, "Shake", "ModBristleShake");
            for (int i = 0; i < rings.Count; i++)
            {
                // The delay grows with the index: rings[0] fires at 0s, rings[3] (-70) at 0.09s,
                // and rings[5] (-150) at 0.15s.
                shake.Ev(3, "AnimAttack", rings[i], 0.03f * i);
            }
            shake.EvO(3, "AnimSound", voice).Ev(-1, "AnimRun");
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, lobClip, 1.5f, 25f, 70f, 15f));
            // shake is built only here, after its six nail events, the sound and AnimRun have all
            // been added.
            Kit.SetSpecial(p, Kit.Attack(special, shake.Build(), 0f, 0f, 45f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 10f);
        }

        // Unblinking (beholder): a gaze beam, and a blackout special
        static void EyeKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int beam = Kit.AddEffect(p, UmbraelFx.GazeBeam, true, dot: false, 9f, 18f, 0f, float.NaN);
            var gaze = Kit.Shot(sh, "Gaze", "ModEyeGaze", 3, voice, 0f, beam).Build();
            // The sound plays at frame 1, ahead of the ModUmbLightsOut event at frame 4.
            var blackout = Special(sh, "Blackout", "ModEyeBlackout")
                .EvO(1, "AnimSound", voice).Ev(4, "ModUmbLightsOut").Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, gaze, 1.5f, 20f, 55f, 15f));
            Kit.SetSpecial(p, Kit.Attack(special, blackout, 0f, 0f, 80f, 0f), 7.5f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 18f);
            // Shut loops and Crack plays once; each is null when the sheet lacks it, and both are
            // shared through static fields.
            UnblinkingEye.ShutClip = Looped(sh, "Shut", "ModEyeShut");
            UnblinkingEye.CrackClip = Once(sh, "Crack", "ModEyeCrack");
        }

        // GlassWidow (spider): a fang bite, and a special that lays a glaze
        // web
        static void WidowKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            // Named claw, but it holds the WidowFang effect index the fang clip uses.
            int claw = Kit.AddEffect(p, UmbraelFx.WidowFang, true, dot: false, 12f, 7f, 0f, float.NaN);
            var fang = Kit.Melee(sh, "Fang", "ModWidowFang", voice, 3f, claw, 50f).Build();
            // The web is laid by the ModUmbGlazeWeb event at frame 3, with no effect index.
            var web = Special(sh, "Web", "ModWidowWeb")
                .Ev(3, "ModUmbGlazeWeb").EvO(3, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, fang, 1.3f, 12f, 28f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, web, 0f, 20f, 120f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 8f);
        }

        // EclipseWyrm (dragon): a two-bite lunge, a disc roll, and a swallow
        // special that ends in an eclipse
        static void WyrmKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int lunge = Kit.AddEffect(p, UmbraelFx.WyrmBite, true, dot: true, 18f, 16f, 0f, float.NaN);
            int bite = Kit.AddEffect(p, UmbraelFx.WyrmGlassBite, true, dot: true, 18f, 20f, 0f, float.NaN);
            // Two hits on one clip: lunge (WyrmBite) and then bite (WyrmGlassBite), both with dot
            // set.
            var jaws = Kit.Melee(sh, "Fangs", "ModWyrmFangs", voice, 3f, lunge, 60f, 5f, bite, 30f).Build();
            // The disc roll is a Melee with a null voice and no effect index.
            var roll = Kit.Melee(sh, "Disc", "ModWyrmDiscRoll", null).Build();
            var eclipse = Special(sh, "Swallow", "ModWyrmSwallow")
                .EvO(3, "AnimSound", voice).Ev(7, "ModUmbEclipse").Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, jaws, 1.6f, 14f, 32f, -1f));
            // The roll is a second basic attack after jaws, with 0.6 where every other basic
            // attack here passes 1.1 to 1.6.
            attacks.Add(Kit.Attack(basic, roll, 0.6f, 0f, 20f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, eclipse, 0f, 0f, 60f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 18f);
            // Disc loops and Burst plays once; both are stored statically for WyrmEclipse and are
            // null when missing.
            WyrmEclipse.DiscClip = Looped(sh, "Disc", "ModWyrmDisc");
            WyrmEclipse.BurstClip = Once(sh, "Burst", "ModWyrmBurst");
        }

        // Undertow: a venom bite, and a dive special that sinks into a lurk
        static void UndertowKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, UmbraelFx.VenomBite, true, dot: false, 13f, 13f, 0f, float.NaN);
            var venom = Kit.Melee(sh, "Venom", "ModUndertowVenom", voice, 3f, bite, 60f).Build();
            var dive = Special(sh, "Dive", "ModUndertowDive")
                .EvO(2, "AnimSound", voice).Ev(6, "ModUmbLurk").Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, venom, 1.4f, 12f, 30f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, dive, 0f, 0f, 120f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 13f);
            // Three lurk clips: Lurk loops, while LurkBite and Surface play once; any of them may
            // be null.
            UndertowLurk.LurkClip = Looped(sh, "Lurk", "ModUndertowLurk");
            UndertowLurk.BiteClip = Once(sh, "LurkBite", "ModUndertowLurkBite");
            UndertowLurk.SurfaceClip = Once(sh, "Surface", "ModUndertowSurface");
        }

        // ArgusMoth: a three-scale volley, and a storm special of three
        // ever wider volleys
        static void ArgusKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var volley = new List<int>();
            foreach (float perp in new[] { -14f, 0.01f, 14f })
            {
                volley.Add(Kit.AddEffect(p, UmbraelFx.ArgusScale, false, false, 8f, 18f, perp, float.NaN));
            }
            // storm holds three rows of three effect indices. Row v uses a = 10, 20 and 30, so
            // each row fires -a, 0.01 and a. That is nine effects, on top of the volley's three.
            var storm = new List<int[]>();
            foreach (float a in new[] { 10f, 20f, 30f })
            {
                storm.Add(new[] {
                    Kit.AddEffect(p, UmbraelFx.ArgusScale, false, false, 8f, 18f, -a, float.NaN),
                    Kit.AddEffect(p, UmbraelFx.ArgusScale, false, false, 8f, 18f, 0.01f, float.NaN),
                    Kit.AddEffect(p, UmbraelFx.ArgusScale, false, false, 8f, 18f, a, float.NaN)});
            }
            var volleyClip = Kit.Shot(sh, "Volley", "ModArgusVolley", 2, voice, 0f, volley.ToArray()).Build();
            // Built by hand: multiplied input with free facing and a move stop at frame 0, then
            // input cut at frame 1.
            var stormB = new ClipBuilder(sh, "Storm", "ModArgusStorm").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(1, "AnimInputMultiplyStop")
                .Ev(1, "AnimInputOff").Ev(0, "AnimMoveStop");
            for (int v = 0; v < 3; v++)
            {
                foreach (int e in storm[v])
                {
                    // Row v fires on frame 1 + 3v, so the row with a = 10 fires at frame 1, a = 20
                    // at frame 4, and a = 30 at frame 7.
                    stormB.Ev(1 + v * 3, "AnimAttack", e);
                }
            }
            stormB.EvO(1, "AnimSound", voice).Ev(-1, "AnimRun");
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, volleyClip, 1.4f, 50f, 110f, 40f));
            Kit.SetSpecial(p, Kit.Attack(special, stormB.Build(), 0f, 30f, 120f, 20f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 18f);
            // CatchClip is a one-shot, null when the sheet has no Catch animation.
            ArgusEyes.CatchClip = Once(sh, "Catch", "ModArgusCatch");
        }

        // Glitterswarm: a bite, and a surge special that rushes forward
        // biting on three frames
        static void SwarmKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int bite = Kit.AddEffect(p, UmbraelFx.SwarmBite, true, dot: false, 6f, 16f, 0f, float.NaN);
            // rush is one effect index fired three times, at frames 2, 3 and 4, while
            // AnimMoveStick at 260 runs from frame 2 until frame 6.
            int rush = Kit.AddEffect(p, UmbraelFx.SurgeBite, true, dot: true, 4f, 6f, 0f, float.NaN);
            var swarm = Kit.Melee(sh, "Bite", "ModSwarmBite", voice, 2f, bite, 60f).Build();
            // ModUmbSurgeStart at frame 2 and ModUmbSurgeEnd at frame 6 bracket the rush and its
            // three hits.
            var surge = new ClipBuilder(sh, "Surge", "ModSwarmSurge").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f).Ev(2, "AnimInputMultiplyStop")
                .Ev(2, "ModUmbSurgeStart").EvF(2, "AnimMoveStick", 260f).EvO(2, "AnimSound", voice).Ev(2, "AnimAttack", rush)
                .Ev(3, "AnimAttack", rush).Ev(4, "AnimAttack", rush)
                .Ev(6, "AnimMoveStop").Ev(6, "ModUmbSurgeEnd")
                .Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, swarm, 1.3f, 12f, 32f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, surge, 0f, 10f, 50f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 18f);
        }

        // Pendulum: a swing, and a special that stops the clock
        static void PendulumKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int wedge = Kit.AddEffect(p, UmbraelFx.PendulumSpin, false, false, 0f, 11f, 0f, float.NaN);
            var snap = Kit.Melee(sh, "Swing", "ModPendulumSwing", voice, 2f, wedge, 0f).Build();
            // ModUmbStopClock fires at frame 1 together with the sound.
            var stop = Special(sh, "Stop", "ModPendulumStop")
                .Ev(1, "ModUmbStopClock").EvO(1, "AnimSound", voice).Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, snap, 1.5f, 0f, 20f, -1f));
            Kit.SetSpecial(p, Kit.Attack(special, stop, 0f, 0f, 36f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 14f);
        }

        // SandWraith: a sand ball shot, and a time-out special
        static void WraithKit(Player p, SpriteSheet sh)
        {
            var attacks = Kit.Attacks(p);
            var basic = attacks[0];
            var special = Kit.Special(p);
            var voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int ball = Kit.AddEffect(p, UmbraelFx.SandBall, false, false, 13f, 18f, 0f, float.NaN);
            var shot = Kit.Shot(sh, "Fist", "ModWraithFist", 2, voice, 0f, ball).Build();
            // The sound plays at frame 2 and ModUmbTimeOut at frame 4.
            var hold = Special(sh, "TimeOut", "ModWraithTimeOut")
                .EvO(2, "AnimSound", voice).Ev(4, "ModUmbTimeOut").Ev(-1, "AnimRun").Build();
            attacks.Clear();
            attacks.Add(Kit.Attack(basic, shot, 1.4f, 35f, 100f, 30f));
            Kit.SetSpecial(p, Kit.Attack(special, hold, 0f, 20f, 120f, 0f), 7f);
            Kit.Order(p, Attacks.eAttackOrderType.BasicSpecialMove);
            Strike.Feet(p, mark, 18f);
        }
    }
}
