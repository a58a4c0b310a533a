/*
 * Defines one god's monster roster, its two items and the Register routine that installs them.
 * Register builds the shared effects first and registers traits for every form, adding quirk
 * behaviours looked up by id. It then turns the broodling and geode-half templates into spawners
 * and builds the roster. After that it links evolutions, registers the deity, hooks the
 * attack-spawn event and the portrait lookup, and registers the items. Each kit rebuilds one
 * form's attack list from its base prefab's attacks, and several kits write clips or effects into
 * static fields of the quirk behaviour classes that read them. Frostbound is the customize step
 * for every roster form and for the geode half.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CrawlFurther.Content;
using CrawlFurther.Content.Items;
using CrawlFurther.Content.Gods.Ossivar;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    /// <summary>
    /// The Frost Widow. Twenty-one forms: nine that evolve and twelve final ones, plus the
    /// broodling and the geode half that her forms spawn.
    /// </summary>
    public static class YsveldPack
    {
        /// <summary>
        /// Two helper forms kept out of the roster list; Register builds each one separately into a
        /// template for a minion spawner. The broodling has no customize step, so Frostbound never
        /// gives it death ice or a YsvMonster component; the geode half does get them.
        /// </summary>
        public static readonly MonsterDef
            Broodling = new MonsterDef
            {
                id = "YsvBroodling", art = "YsvBroodling", basePrefab = "EnemyTinyRatFodder",
                health = 0.6f, speedMult = 1.25f, kit = BroodlingKit
            },
            GeodeHalf = new MonsterDef
            {
                id = "YsvGeodeHalf", art = "YsvGeodeHalf", basePrefab = "EnemyTinyRatFodder",
                health = 3, kit = GeodeHalfKit, customize = Frostbound
            };

        /// <summary>
        /// The roster runs in evolution order. The three forms with evolveCost 0 are the god's
        /// starting monsters, the next six cost 2.5 and each names two successors, and the last
        /// twelve cost 4.5 with no evolveTo. Every evolveTo id names a form defined further down
        /// this list, and the whole list is passed to LinkEvolutions. Fields left unset, such as
        /// damageMult on the starters, keep MonsterDef's defaults.
        /// </summary>
        public static readonly List<MonsterDef> Monsters = new List<MonsterDef>
        {
            new MonsterDef
            {
                // basePrefab names the existing enemy a form is built from; each kit reads that
                // player's first attack and passes it into Kit.Attack for its own attacks.
                id = "YsvRimeling", art = "YsvRimeling", basePrefab = "EnemyGiantSpider_Standard",
                health = 3.5f, evolveCost = 0, evolveTo = new[] { "YsvWeaver", "YsvLurker" }, kit = RimelingKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvHoarmoth", art = "YsvHoarmoth", basePrefab = "EnemyFlyingEye_Dodge",
                health = 3, evolveCost = 0, evolveTo = new[] { "YsvSilkmoth", "YsvVeilWitch" }, kit = HoarmothKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvShardling", art = "YsvShardling", basePrefab = "EnemyGnome",
                health = 4.5f, speedMult = 0.9f, evolveCost = 0, evolveTo = new[] { "YsvRimeKnight", "YsvHermit" }, kit = ShardlingKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvWeaver", art = "YsvWeaver", basePrefab = "EnemyGiantSpider_SpitWebs",
                health = 6, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "YsvMatron", "YsvLoom" },
                kit = WeaverKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvLurker", art = "YsvLurker", basePrefab = "EnemyGiantSpider_Standard",
                health = 6.5f, speedMult = 0.95f, evolveCost = 2.5f, damageMult = 1.3f, evolveTo = new[] { "YsvTarantula", "YsvHoarclaw" },
                kit = LurkerKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvSilkmoth", art = "YsvSilkmoth", basePrefab = "EnemyFlyingEye_Rapidfire",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "YsvEmpress", "YsvGlasswing" },
                kit = SilkmothKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvVeilWitch", art = "YsvVeilWitch", basePrefab = "EnemySkeletonMage",
                health = 5.5f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "YsvBride", "YsvWraith" }, kit = WitchKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvRimeKnight", art = "YsvRimeKnight", basePrefab = "EnemyOrc",
                health = 7, speedMult = 0.9f, evolveCost = 2.5f, damageMult = 1.2f, evolveTo = new[] { "YsvColossus", "YsvWarden" },
                kit = KnightKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvHermit", art = "YsvHermit", basePrefab = "EnemyWildShaman",
                health = 6, speedMult = 0.9f, evolveCost = 2.5f, damageMult = 1.4f, evolveTo = new[] { "YsvGeode", "YsvOracle" },
                kit = HermitKit, customize = Frostbound
            },
            // Level up
            new MonsterDef
            {
                id = "YsvMatron", art = "YsvMatron", basePrefab = "EnemyScorpion",
                health = 13.5f, speedMult = 0.85f, evolveCost = 4.5f, kit = MatronKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvLoom", art = "YsvLoom", basePrefab = "EnemyPriestess",
                health = 13, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.3f, kit = LoomKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvTarantula", art = "YsvTarantula", basePrefab = "EnemyGhoul",
                health = 14, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.1f, kit = TarantulaKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvHoarclaw", art = "YsvHoarclaw", basePrefab = "EnemyScorpion",
                health = 13.5f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.1f, kit = HoarclawKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvEmpress", art = "YsvEmpress", basePrefab = "EnemyFlyingEye_Red",
                health = 12.5f, speedMult = 0.85f, evolveCost = 4.5f, kit = EmpressKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvGlasswing", art = "YsvGlasswing", basePrefab = "EnemyBeholder",
                health = 12.5f, evolveCost = 4.5f, damageMult = 0.9f, kit = GlasswingKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvBride", art = "YsvBride", basePrefab = "EnemySkeletonPope",
                health = 13, speedMult = 0.8f, evolveCost = 4.5f, damageMult = 1.3f, kit = BrideKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvWraith", art = "YsvWraith", basePrefab = "EnemyFacelessShaman",
                health = 12.5f, speedMult = 0.95f, evolveCost = 4.5f, damageMult = 1.1f, kit = WraithKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvColossus", art = "YsvColossus", basePrefab = "EnemyTroll",
                health = 14, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.1f, kit = ColossusKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvWarden", art = "YsvWarden", basePrefab = "EnemyDarkGuardian",
                health = 14, speedMult = 0.85f, evolveCost = 4.5f, damageMult = 1.1f, kit = WardenKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvGeode", art = "YsvGeode", basePrefab = "EnemyMinotaur",
                health = 14, speedMult = 0.8f, evolveCost = 4.5f, damageMult = 1.1f, kit = GeodeKit, customize = Frostbound
            },
            new MonsterDef
            {
                id = "YsvOracle", art = "YsvOracle", basePrefab = "EnemyWitch",
                health = 12.5f, speedMult = 0.9f, evolveCost = 4.5f, damageMult = 1.2f, kit = OracleKit, customize = Frostbound
            }
        };

        // The behaviour each form adds to its traits.
        private static readonly Dictionary<string, Type> Quirks = new Dictionary<string, Type>
        {
            { "YsvRimeling", typeof(RimelingSnap) },
            { "YsvHermit", typeof(HermitTriangle) },
            { "YsvMatron", typeof(MatronWrap) },
            { "YsvLoom", typeof(LoomSpool) },
            { "YsvTarantula", typeof(TarantulaBrood) },
            { "YsvEmpress", typeof(EmpressStormQueen) },
            { "YsvGlasswing", typeof(GlasswingCocoon) },
            { "YsvBride", typeof(BrideWidowed) },
            { "YsvWraith", typeof(WraithPresence) },
            { "YsvColossus", typeof(ColossusDownhill) },
            { "YsvWarden", typeof(WardenChallenge) },
            { "YsvGeode", typeof(GeodeSplit) },
            { "YsvOracle", typeof(OracleSunburst) },
            { "YsvGeodeHalf", typeof(GeodeHalfCore) },
        };

        /// <summary>
        /// startingMonsters lists exactly the three forms with evolveCost 0. Register passes this
        /// def to DeityFactory.Register and keeps the returned deity in s_deity, which the portrait
        /// lookup compares against.
        /// </summary>
        public static readonly GodDef God = new GodDef
        {
            name = "Ysveld",
            text = "Blizzards lay sliding ice",
            flavour = "The Frost Widow's web\nis made of ice.",
            winText = "THE WIDOW'S VEIL IS LIFTED",
            portraitArt = "DeityYsveld",
            startingMonsters = new[] { "YsvRimeling", "YsvHoarmoth", "YsvShardling" }
        };

        /// <summary>Her two relics: the Icicle Requiem spell and the Widow's Shawl artifact.</summary>
        public static readonly List<ItemDef> Items = new List<ItemDef>
        {
            new ItemDef
            {
                // The spell is a copy of an existing shield spell, and customize then swaps its
                // first special-attack effect for the Requiem object.
                id = "SpellYsvRequiem", cloneFrom = "SpellTribalShield", cost = 45,
                group = "GroupSpellsPurchasable", name = "Icicle Requiem", description = "A ring of icicles falls around you a moment later",
                bubbleArt = "IconYsvRequiemBubble",
                customize = (go, pu) =>
                {
                    // SpecialFx returns the list stored under m_specialAttackDamageEffects on the
                    // cloned powerup.
                    var fx = YsveldPack.SpecialFx(pu);
                    // If the clone has no special effects, or YsveldFx.Build has not produced the
                    // Requiem object, the spell keeps the effects it was cloned with.
                    if (fx.Count == 0 || YsveldFx.HeroRequiem == null) return;
                    // The icicle mark and hit effects are dressed with the item's fall and shatter
                    // art; they are separate objects from HeroRequiem, and only fx[0] receives
                    // HeroRequiem.
                    ItemArt.Wear(YsveldFx.HeroIcicleMark, "FxItemIcicle", "Fall");
                    ItemArt.Wear(YsveldFx.HeroIcicleHit, "FxItemIcicle", "Shatter");
                    fx[0].m_object = YsveldFx.HeroRequiem;
                    // Both offsets collapse to a single zero value, so the first effect gets no
                    // offset in either axis.
                    fx[0].m_offsetX = new MinMaxRange(0);
                    fx[0].m_offsetY = new MinMaxRange(0);
                }
            },
            new ItemDef
            {
                id = "ArtifactYsvShawl", cloneFrom = "PowerupAcidBlood", cost = 40,
                group = "GroupArtifactsPurchasable", name = "Widow's Shawl", description = "Frost silk bursts out when you are hit, slowing monsters",
                bubbleArt = "IconYsvShawlBubble", hudArt = "IconYsvShawlHud",
                customize = (go, pu) =>
                {
                    // The cloned artifact's effect list; if nothing is found under m_effects, the
                    // artifact keeps everything it was cloned from.
                    var list = R.Get<System.Collections.IList>(pu, "m_effects");
                    if (list == null) return;
                    ItemArt.Wear(YsveldFx.HeroNova, "FxItemShawl", "Nova");
                    // If the shawl's own puff visual cannot be built, slot 1 falls back to the
                    // shared YsveldFx.Puff.
                    var puff = ItemArt.Visual("ModItemShawlPuff", "FxItemShawl", "Puff", false);
                    // The nova goes into slot 0 and the puff into slot 1. Each slot is replaced
                    // only when it exists and holds a DamageEffectData, and both are set not to
                    // attach.
                    if (list.Count > 0 && list[0] is DamageEffectData a) { a.m_object = YsveldFx.HeroNova; a.m_attach = false; }
                    if (list.Count > 1 && list[1] is DamageEffectData c) { c.m_object = puff ?? YsveldFx.Puff; c.m_attach = false; }
                }
            }
        };

        /// <summary>
        /// The attack order passed to Kit.Order by every roster kit; the broodling and geode-half
        /// kits never call Kit.Order.
        /// </summary>
        private static Attacks.eAttackOrderType InOrder { get { return Attacks.eAttackOrderType.Order; } }

        /// <summary>
        /// Base for specials where the form stands still: a play-once clip that turns input off and
        /// stops movement at frame 0. Callers append their own attack, sound and AnimRun events
        /// before Build.
        /// </summary>
        private static ClipBuilder Special(SpriteSheet sh, string anim, string clip)
        {
            return new ClipBuilder(sh, anim, clip).Once().Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop");
        }

        private static exSpriteAnimClip Looped(SpriteSheet sh, string anim, string clip)
        {
            // Returns null when the sheet lacks the animation. The idle and run clips that kits
            // store on behaviour classes can therefore be null, and whatever reads them has to
            // allow for that.
            return sh.Has(anim) ? new ClipBuilder(sh, anim, clip).Loop().Build() : null;
        }

        // Rimeling: bite; spit a frost glob; snap poses
        private static void RimelingKit(Player p, SpriteSheet sh)
        {
            // Every kit follows the same order. It reads the base attacks and voice and takes a
            // Strike mark before adding any effect. Then it adds effects; each AddEffect returns
            // the index that the clip events later carry. Finally it calls Strike.Feet with the
            // mark, builds the clips, and clears and refills the attack list.
            var atks = Kit.Attacks(p);
            var melee = atks[0];
            var spit = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int biteFx = Kit.AddEffect(p, YsveldFx.Bite, true, true, 9, 3);
            int globFx = Kit.AddEffect(p, YsveldFx.Glob, range: 9, speed: 5);
            Strike.Feet(p, mark, 5);
            var biteClip = Kit.Melee(sh, "Bite", "ModYsvRimelingBite", snd, 3, biteFx, 70).Build();
            var spitClip = Kit.Shot(sh, "Spit", "ModYsvRimelingSpit", 3, snd, 0, globFx).Build();
            // atks[0] was already read into melee before the Clear, so the new attack is still
            // built from the prefab's original one.
            atks.Clear();
            atks.Add(Kit.Attack(melee, biteClip, 1.3f, 10, 24, -1));
            Kit.SetSpecial(p, Kit.Attack(spit, spitClip, 0, 30, 90, 0), 5.5f);
            Kit.Order(p, InOrder);
            // These poses are stored for RimelingSnap, the quirk TraitsFor attaches to this form.
            // Static fields hold whatever the most recent run of this kit assigned, and each is
            // null if the sheet lacks that pose.
            RimelingSnap.SnapIdle = Looped(sh, "IdleSnap", "ModYsvRimelingIdleSnap");
            RimelingSnap.SnapRun = Looped(sh, "RunSnap", "ModYsvRimelingRunSnap");
        }

        // Hoarmoth: a spread of dust motes; a gust
        private static void HoarmothKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var melee = atks[0];
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var dust = new System.Collections.Generic.List<int>();
            // Three motes are fanned at offsets -16, near zero and 16. Their indices go into dust
            // in that order, and one Shot clip fires all three with a 0.03 stagger argument.
            foreach (float x in new[] { -16f, 0.01f, 16f })
                dust.Add(Kit.AddEffect(p, YsveldFx.Mote, range: 6, speed: 8, offset: x));
            int gustFx = Kit.AddEffect(p, YsveldFx.Gust, range: 8, speed: 7);
            Strike.Feet(p, mark, 8);
            var dustClip = Kit.Shot(sh, "Dust", "ModYsvHoarmothDust", 3, snd, 0.03f, dust.ToArray()).Build();
            var gustClip = Kit.Shot(sh, "Gust", "ModYsvHoarmothGust", 3, snd, 0, gustFx).Build();
            atks.Clear();
            atks.Add(Kit.Attack(melee, dustClip, 1.5f, 30, 80, 25));
            // The gust is built on the melee attack, because this kit never reads the prefab's
            // special.
            Kit.EnableSpecial(p, Kit.Attack(melee, gustClip, 0, 0, 50, 0), 5.5f);
            Kit.Order(p, InOrder);
        }

        // Shardling: ram; an icicle mark at its feet
        private static void ShardlingKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var melee = atks[0];
            var specialAtk = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int ramFx = Kit.AddEffect(p, YsveldFx.Ram, true, true, 8, 5);
            // With zero range and speed and the Player spawn point, the icicle mark is spawned at
            // the Shardling rather than sent forward.
            int markFx = Kit.AddEffect(p, YsveldFx.IcicleMark, range: 0, speed: 0, spawn: DamageEffectData.eSpawnPoint.Player);
            Strike.Feet(p, mark, 6);
            var ramClip = Kit.Melee(sh, "Ram", "ModYsvShardlingRam", snd, 3, ramFx, 90).Build();
            // At frame 4 the mark effect and the voice fire together, and the -1 event hands the
            // animation back to AnimRun.
            var shatterClip = Special(sh, "Icicle", "ModYsvShardlingIcicle")
                .Ev(4, "AnimAttack", markFx).EvO(4, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(melee, ramClip, 1.4f, 12, 27, -1));
            Kit.SetSpecial(p, Kit.Attack(specialAtk, shatterClip, 0, 20, 120, 0), 5.5f);
            Kit.Order(p, InOrder);
        }

        // Weaver: fangs; a thread tether
        private static void WeaverKit(Player p, SpriteSheet sh)
        {
            // Same shape as RimelingKit: a fangs bite from Kit.Melee and a thread shot as the
            // special, built on the prefab's own special attack.
            var atks = Kit.Attacks(p);
            var melee = atks[0];
            var tether = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int biteFx = Kit.AddEffect(p, YsveldFx.Fangs, true, true, 11, 4);
            int webFx = Kit.AddEffect(p, YsveldFx.Thread, range: 6, speed: 12);
            Strike.Feet(p, mark, 12);
            var biteClip = Kit.Melee(sh, "Fangs", "ModYsvWeaverFangs", snd, 3, biteFx, 60).Build();
            var tetherClip = Kit.Shot(sh, "Tether", "ModYsvWeaverTether", 3, snd, 0, webFx).Build();
            atks.Clear();
            atks.Add(Kit.Attack(melee, biteClip, 1.3f, 14, 30, -1));
            Kit.SetSpecial(p, Kit.Attack(tether, tetherClip, 0, 40, 110, 0), 6.5f);
            Kit.Order(p, InOrder);
        }

        // Lurker: bite; a snare ring where it stands
        private static void LurkerKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var melee = atks[0];
            // Falls back to the melee attack when the prefab has no special, so the snare always
            // has an attack to build on.
            var snare = Kit.Special(p) ?? melee;
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int biteFx = Kit.AddEffect(p, YsveldFx.LurkBite, true, true, 11, 4);
            // The snare ring spawns at the Player point with no range or speed, like the
            // Shardling's icicle mark.
            int snareFx = Kit.AddEffect(p, YsveldFx.SnareRing, range: 0, speed: 0, spawn: DamageEffectData.eSpawnPoint.Player);
            Strike.Feet(p, mark, 5);
            var biteClip = Kit.Melee(sh, "Bite", "ModYsvLurkerBite", snd, 3, biteFx, 70).Build();
            var snareClip = Special(sh, "Snare", "ModYsvLurkerSnare")
                .Ev(4, "AnimAttack", snareFx).EvO(4, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(melee, biteClip, 1.3f, 14, 30, -1));
            Kit.EnableSpecial(p, Kit.Attack(snare, snareClip, 0, 30, 110, 0), 6);
            Kit.Order(p, InOrder);
        }

        // Silkmoth: a fanned volley, then a dive that lands where you stood
        private static void SilkmothKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var melee = atks[0];
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var needles = new System.Collections.Generic.List<int>();
            foreach (float x in new[] { -14f, 0.01f, 14f })
                needles.Add(Kit.AddEffect(p, YsveldFx.Needle, range: 8, speed: 10, offset: x));
            int diveFx = Kit.AddEffect(p, YsveldFx.Dive, true, true, 4, 8);
            // The wake is the only Silkmoth effect spawned at the Target point rather than from
            // the moth itself.
            int wakeFx = Kit.AddEffect(p, YsveldFx.Wake, true, range: 0, speed: 0, spawn: DamageEffectData.eSpawnPoint.Target);
            Strike.Feet(p, mark, 10);
            var needleClip = Kit.Shot(sh, "Volley", "ModYsvSilkmothVolley", 3, snd, 0.03f, needles.ToArray()).Build();
            // Timeline: frame 0 frees facing under input multiply, and frame 2 ends that and turns
            // input off. Frame 3 moves 210 forward and fires both the dive hit and the
            // target-spawned wake with the voice. Frame 6 stops movement.
            var diveClip = new ClipBuilder(sh, "Dive", "ModYsvSilkmothDive").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0, 0).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(3, "AnimMove", 210, 0).Ev(3, "AnimAttack", diveFx).Ev(3, "AnimAttack", wakeFx)
                .EvO(3, "AnimSound", snd).Ev(6, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(melee, needleClip, 1.5f, 35, 95, 30));
            Kit.EnableSpecial(p, Kit.Attack(melee, diveClip, 0, 25, 80, 0), 6);
            Kit.Order(p, InOrder);
        }

        // Witch: a frost shard bolt; a ring of crystals
        private static void WitchKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            // The Witch's base attack becomes a bolt shot rather than a melee swing, while the
            // crystal ring keeps the prefab's own special attack.
            var bolt = atks[0];
            var crystalAtk = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int boltFx = Kit.AddEffect(p, YsveldFx.Shard, range: 13, speed: 12);
            // The crystal ring spawns at the Player point with zero range and speed.
            int ringFx = Kit.AddEffect(p, YsveldFx.CrystalRing, range: 0, speed: 0, spawn: DamageEffectData.eSpawnPoint.Player);
            Strike.Feet(p, mark, 12);
            var boltClip = Kit.Shot(sh, "Shard", "ModYsvWitchShard", 3, snd, 0, boltFx).Build();
            var crystalClip = Special(sh, "Crystals", "ModYsvWitchCrystals")
                .Ev(4, "AnimAttack", ringFx).EvO(4, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(bolt, boltClip, 1.4f, 50, 120, 40));
            Kit.SetSpecial(p, Kit.Attack(crystalAtk, crystalClip, 0, 40, 140, 30), 6.5f);
            Kit.Order(p, InOrder);
        }

        // Rime Knight: a cleave with edge ice; gains ice plates
        private static void KnightKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var cleave = atks[0];
            var plate = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int cleaveFx = Kit.AddEffect(p, YsveldFx.Cleave, true, true, 3, 8);
            int edgeFx = Kit.AddEffect(p, YsveldFx.EdgeIce, range: 20, speed: 0);
            int puffFx = Kit.AddEffect(p, YsveldFx.Puff, range: 5, speed: 12);
            Strike.Feet(p, mark, 12);
            // The cleave fires edge ice at frame 4 on top of the hit that Kit.Melee already sets
            // up.
            var cleaveClip = Kit.Melee(sh, "Cleave", "ModYsvKnightCleave", snd, 4, cleaveFx, 40)
                .Ev(4, "AnimAttack", edgeFx).Build();
            // Frame 4 grants two plates through the ModGainPlates event and fires a puff. The 2
            // matches the maxPlates that TraitsFor sets for YsvRimeKnight.
            var plateClip = Special(sh, "Plate", "ModYsvKnightPlate")
                .Ev(4, "ModGainPlates", 2).Ev(4, "AnimAttack", puffFx)
                .EvO(4, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(cleave, cleaveClip, 1.4f, 14, 28, -1));
            Kit.SetSpecial(p, Kit.Attack(plate, plateClip, 0, 0, 60, 0), 6.5f);
            Kit.Order(p, InOrder);
        }

        // Hermit: a staff jab; plants a crystal
        private static void HermitKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var staff = atks[0];
            var plant = Kit.Special(p) ?? staff;
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int jabFx = Kit.AddEffect(p, YsveldFx.Jab, true, true, 16, 10);
            Strike.Feet(p, mark, 10);
            var jabClip = Kit.Melee(sh, "Jab", "ModYsvHermitJab", snd, 3, jabFx, 60).Build();
            // The plant clip fires the YsvPlantCrystal event at frame 4 with no effect index; the
            // only effect this kit adds is the jab.
            var plantClip = Special(sh, "Plant", "ModYsvHermitPlant")
                .Ev(4, "YsvPlantCrystal").EvO(4, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(staff, jabClip, 1.4f, 12, 28, -1));
            Kit.EnableSpecial(p, Kit.Attack(plant, plantClip, 0, 20, 130, 20), 6.5f);
            Kit.Order(p, InOrder);
        }

        // Matron: impale, and a double impale when wrapped; lays two egg sacs
        private static void MatronKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var impale = atks[0];
            var brood = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int impaleFx = Kit.AddEffect(p, YsveldFx.Impale, true, true, 22, 4);
            int doubleFx = Kit.AddEffect(p, YsveldFx.ImpaleDouble, true, true, 22, 4);
            // Two egg sacs spawn at the Player point: one at range -14 with speed 0, one at range
            // 14 with speed 6. Register sets YsveldFx.EggSac before the loop that builds the
            // roster.
            int silkLFx = Kit.AddEffect(p, YsveldFx.EggSac, range: -14, speed: 0, spawn: DamageEffectData.eSpawnPoint.Player);
            int silkRFx = Kit.AddEffect(p, YsveldFx.EggSac, range: 14, speed: 6, spawn: DamageEffectData.eSpawnPoint.Player);
            Strike.Feet(p, mark, 8);
            var impaleClip = Kit.Melee(sh, "Impale", "ModYsvMatronImpale", snd, 4, impaleFx, 50).Build();
            // Same Impale animation under a different clip id, carrying the double-impale effect;
            // it is added as the second attack, after the plain impale.
            var wrapClip = Kit.Melee(sh, "Impale", "ModYsvMatronImpaleWrapped", snd, 4, doubleFx, 50).Build();
            var broodClip = Special(sh, "Brood", "ModYsvMatronBrood")
                .Ev(5, "AnimAttack", silkLFx).Ev(5, "AnimAttack", silkRFx, 0.12f)
                .EvO(5, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(impale, impaleClip, 1.6f, 16, 34, -1));
            atks.Add(Kit.Attack(impale, wrapClip, 1.6f, 16, 34, -1));
            Kit.SetSpecial(p, Kit.Attack(brood, broodClip, 0, 20, 120, 0), 7);
            Kit.Order(p, InOrder);
            // MatronWrap reads these two poses and the double-impale effect object; the poses are
            // null where the sheet lacks them.
            MatronWrap.WrapIdle = Looped(sh, "IdleWrap", "ModYsvMatronIdleWrap");
            MatronWrap.WrapRun = Looped(sh, "RunWrap", "ModYsvMatronRunWrap");
            MatronWrap.DoubleImpale = YsveldFx.ImpaleDouble;
        }

        // Loom: a lash and a pinning lash; a thrown spool
        private static void LoomKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var lash = atks[0];
            var sling = Kit.Special(p) ?? lash;
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int lashFx = Kit.AddEffect(p, YsveldFx.Lash, true, true, 20, 6);
            int pinFx = Kit.AddEffect(p, YsveldFx.LashPin, true, true, 20, 6);
            int spoolFx = Kit.AddEffect(p, YsveldFx.Spool, range: 14, speed: 14);
            Strike.Feet(p, mark, 14);
            var lashClip = Kit.Melee(sh, "Lash", "ModYsvLoomLash", snd, 3, lashFx, 30).Build();
            // The pinning lash reuses the Lash animation with its own clip id and effect, and goes
            // in as the second attack.
            var pinClip = Kit.Melee(sh, "Lash", "ModYsvLoomLashPin", snd, 3, pinFx, 30).Build();
            var spoolClip = Kit.Shot(sh, "Spool", "ModYsvLoomSpool", 3, snd, 0, spoolFx).Build();
            atks.Clear();
            atks.Add(Kit.Attack(lash, lashClip, 1.6f, 16, 40, -1));
            atks.Add(Kit.Attack(lash, pinClip, 1.6f, 16, 40, -1));
            Kit.EnableSpecial(p, Kit.Attack(sling, spoolClip, 0, 40, 120, 0), 7);
            Kit.Order(p, InOrder);
            // LoomSpool is handed the pin effect object itself, alongside the pin attack added to
            // the list.
            LoomSpool.PinLash = YsveldFx.LashPin;
        }

        // Tarantula: bite, then a flick of five hairs
        private static void TarantulaKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var melee = atks[0];
            var flick = Kit.Special(p) ?? melee;
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int biteFx = Kit.AddEffect(p, YsveldFx.TarBite, true, true, 14, 5);
            var hairs = new List<int>();
            // Five hairs at offsets -24, -12, near zero, 12 and 24, fired from one Shot clip with
            // a 0.02 stagger argument.
            foreach (float x in new[] { -24f, -12f, 0.01f, 12f, 24f })
                hairs.Add(Kit.AddEffect(p, YsveldFx.Hairs, range: 12, speed: 9, offset: x));
            Strike.Feet(p, mark, 9);
            var biteClip = Kit.Melee(sh, "Bite", "ModYsvTarantulaBite", snd, 3, biteFx, 50).Build();
            var flickClip = Kit.Shot(sh, "Flick", "ModYsvTarantulaFlick", 4, snd, 0.02f, hairs.ToArray()).Build();
            atks.Clear();
            atks.Add(Kit.Attack(melee, biteClip, 1.7f, 16, 32, -1));
            Kit.EnableSpecial(p, Kit.Attack(flick, flickClip, 0, 10, 46, 0), 6.5f);
            Kit.Order(p, InOrder);

            // Three idle and three run poses for the brood behaviour.
            var ids = new[] { "Idle0", "Idle1", "Idle2" };
            var runs = new[] { "Run0", "Run1", "Run2" };
            // Fresh three-slot arrays are assigned on every call, so TarantulaBrood always sees
            // the poses from the latest run of this kit.
            TarantulaBrood.BroodIdle = new exSpriteAnimClip[3];
            TarantulaBrood.BroodRun = new exSpriteAnimClip[3];
            for (int i = 0; i < 3; i++)
            {
                // Index i pairs Idle i with Run i; for example, i = 2 gives the clip ids
                // ModYsvTarantulaIdle2 and ModYsvTarantulaRun2. A pose missing from the sheet
                // leaves its slot null.
                TarantulaBrood.BroodIdle[i] = Looped(sh, ids[i], "ModYsvTarantula" + ids[i]);
                TarantulaBrood.BroodRun[i] = Looped(sh, runs[i], "ModYsvTarantula" + runs[i]);
            }
        }

        // Hoarclaw: a claw snap; a seizing lunge
        private static void HoarclawKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var snap = atks[0];
            var grapple = Kit.Special(p) ?? snap;
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int snapFx = Kit.AddEffect(p, YsveldFx.ClawSnap, true, true, 20, 8);
            int grabFx = Kit.AddEffect(p, YsveldFx.ClawGrab, true, true, 21, 8);
            Strike.Feet(p, mark, 8);
            var snapClip = Kit.Melee(sh, "Snap", "ModYsvHoarclawSnap", snd, 3, snapFx, 40).Build();
            // Frame 0 frees facing, and frame 1 ends that and turns input off. Frame 2 lunges 140
            // with AnimMoveStick and fires the grab hit with the voice. Frame 3 stops movement.
            var grabClip = new ClipBuilder(sh, "Seize", "ModYsvHoarclawSeize").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0, 0).Ev(1, "AnimInputMultiplyStop").Ev(1, "AnimInputOff")
                .EvF(2, "AnimMoveStick", 140, 0).Ev(2, "AnimAttack", grabFx).EvO(2, "AnimSound", snd).Ev(3, "AnimMoveStop")
                .Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(snap, snapClip, 1.5f, 14, 34, -1));
            Kit.EnableSpecial(p, Kit.Attack(grapple, grabClip, 0, 10, 46, 0), 7);
            Kit.Order(p, InOrder);
        }

        // Empress: a fan of aurora motes; a blizzard
        private static void EmpressKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var move = atks[0];
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var motes = new List<int>();
            // Five aurora motes at offsets -28, -14, near zero, 14 and 28.
            foreach (float x in new[] { -28f, -14f, 0.01f, 14f, 28f })
                motes.Add(Kit.AddEffect(p, YsveldFx.AuroraMote, range: 10, speed: 16, offset: x));
            int stormFx = Kit.AddEffect(p, YsveldFx.Storm, range: 14, speed: 14);
            Strike.Feet(p, mark, 16);
            var auroraClip = Kit.Shot(sh, "Aurora", "ModYsvEmpressAurora", 3, snd, 0.02f, motes.ToArray()).Build();
            var stormClip = Special(sh, "Blizzard", "ModYsvEmpressBlizzard")
                .Ev(4, "AnimAttack", stormFx).EvO(4, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(move, auroraClip, 1.6f, 40, 110, 35));
            // The blizzard is built on the base attack, since this kit never reads the prefab's
            // special.
            Kit.EnableSpecial(p, Kit.Attack(move, stormClip, 0, 20, 150, 0), 7);
            Kit.Order(p, InOrder);
        }

        // Glasswing: a glass slash and its keen double; the cocoon special
        private static void GlasswingKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var slash = atks[0];
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int sliceFx = Kit.AddEffect(p, YsveldFx.GlassSlash, true, true, 16, 9);
            int keenFx = Kit.AddEffect(p, YsveldFx.GlassDouble, true, true, 16, 9);
            Strike.Feet(p, mark, 10);
            var sliceClip = Kit.Melee(sh, "Slash", "ModYsvGlasswingSlash", snd, 3, sliceFx, 80).Build();
            var keenClip = Kit.Melee(sh, "Slash", "ModYsvGlasswingSlashKeen", snd, 3, keenFx, 80).Build();
            // The voice plays at frame 1 and the YsvCocoon event fires at frame 4; no effect index
            // is attached to the cocoon.
            var cocoonClip = Special(sh, "Cocoon", "ModYsvGlasswingCocoon")
                .EvO(1, "AnimSound", snd).Ev(4, "YsvCocoon").Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(slash, sliceClip, 1.4f, 14, 34, -1));
            atks.Add(Kit.Attack(slash, keenClip, 1.4f, 14, 34, -1));
            Kit.EnableSpecial(p, Kit.Attack(slash, cocoonClip, 0, 0, 50, 0), 7);
            Kit.Order(p, InOrder);
            // GlasswingCocoon gets curled, stunned and keen poses plus the double-slash effect
            // object; the keen slash attack is the list's second entry.
            GlasswingCocoon.CurledClip = Looped(sh, "Curled", "ModYsvGlasswingCurled");
            GlasswingCocoon.StunnedClip = Looped(sh, "Stunned", "ModYsvGlasswingStunned");
            GlasswingCocoon.KeenIdle = Looped(sh, "IdleKeen", "ModYsvGlasswingIdleKeen");
            GlasswingCocoon.KeenRun = Looped(sh, "RunKeen", "ModYsvGlasswingRunKeen");
            GlasswingCocoon.DoubleSlash = YsveldFx.GlassDouble;
        }

        // Bride: frost breath, a black breath once widowed; a sweep of her train
        private static void BrideKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var breath = atks[0];
            var sweep = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            var cones = new List<int>();
            var cones2 = new List<int>();
            // One loop fills both lists, so cones[i] and cones2[i] share offset i: -12, near zero,
            // then 12.
            foreach (float x in new[] { -12f, 0.01f, 12f })
            {
                cones.Add(Kit.AddEffect(p, YsveldFx.Breath, range: 12, speed: 14, offset: x));
                cones2.Add(Kit.AddEffect(p, YsveldFx.BlackBreath, range: 12, speed: 14, offset: x));
            }
            int sweepFx = Kit.AddEffect(p, YsveldFx.TrainSweep, range: 0, speed: 0, spawn: DamageEffectData.eSpawnPoint.Target);
            Strike.Feet(p, mark, 14);
            // frost fires fx[0] at frame 3, fx[1] at frame 4 and fx[2] at frame 5, so the three
            // cones go from -12 to 12 one frame apart. Any list passed in needs at least three
            // entries.
            System.Func<ClipBuilder, List<int>, exSpriteAnimClip> frost = (c, fx) => c.Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0, 0).Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .Ev(3, "AnimAttack", fx[0]).EvO(3, "AnimSound", snd).Ev(4, "AnimAttack", fx[1]).Ev(5, "AnimAttack", fx[2])
                .Ev(-1, "AnimRun").Build();
            // Kept as a function so the same sweep timing builds both the normal sweep here and
            // the widowed sweep stored on BrideWidowed.
            System.Func<ClipBuilder, exSpriteAnimClip> flourish = c => c.Once().Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop")
                .Ev(3, "AnimAttack", sweepFx).EvO(3, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(breath, frost(new ClipBuilder(sh, "Breath", "ModYsvBrideBreath"), cones), 1.8f, 14, 50, -1));
            // The widowed breath is the second attack; apart from clip and effects, it differs
            // from the first only in passing 90 where the first passes 50.
            atks.Add(Kit.Attack(breath, frost(new ClipBuilder(sh, "BreathWidow", "ModYsvBrideBreathWidow"), cones2), 1.8f, 14, 90, -1));
            Kit.SetSpecial(p, Kit.Attack(sweep, flourish(new ClipBuilder(sh, "Sweep", "ModYsvBrideSweep")), 0, 0, 40, 0), 7);
            Kit.Order(p, InOrder);
            BrideWidowed.WidowIdle = Looped(sh, "IdleWidow", "ModYsvBrideIdleWidow");
            BrideWidowed.WidowRun = Looped(sh, "RunWidow", "ModYsvBrideRunWidow");
            BrideWidowed.WidowSweep = flourish(new ClipBuilder(sh, "SweepWidow", "ModYsvBrideSweepWidow"));
        }

        // Wraith: claw; a vortex of frost shards
        private static void WraithKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var claw = atks[0];
            var vortex = Kit.Special(p) ?? claw;
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int clawFx = Kit.AddEffect(p, YsveldFx.WraithClaw, true, true, 13, 12);
            // The vortex spawns at the Player point with zero range and speed.
            int vortexFx = Kit.AddEffect(p, YsveldFx.Vortex, range: 0, speed: 0, spawn: DamageEffectData.eSpawnPoint.Player);
            Strike.Feet(p, mark, 12);
            var clawClip = Kit.Melee(sh, "Claw", "ModYsvWraithClaw", snd, 3, clawFx, 60).Build();
            var vortexClip = Special(sh, "Maelstrom", "ModYsvWraithMaelstrom")
                .Ev(4, "AnimAttack", vortexFx).EvO(4, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(claw, clawClip, 1.5f, 14, 32, -1));
            Kit.EnableSpecial(p, Kit.Attack(vortex, vortexClip, 0, 20, 130, 0), 7);
            Kit.Order(p, InOrder);
        }

        // Colossus: a slam with a quake; a glacier it rides into a belly hit and spray.
        private static void ColossusKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var slam = atks[0];
            var glacier = Kit.Special(p);
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int slamFx = Kit.AddEffect(p, YsveldFx.Slam, true, true, 18, 6);
            int slamIceFx = Kit.AddEffect(p, YsveldFx.SlamIce, true, true, 18, 6);
            int rollFx = Kit.AddEffect(p, YsveldFx.Quake, range: 18, speed: 0);
            int wallFx = Kit.AddEffect(p, YsveldFx.GlacierRunner, range: 18, speed: 0);
            int burstFx = Kit.AddEffect(p, YsveldFx.BellyHit, true, true, 14, 8);
            int sprayFx = Kit.AddEffect(p, YsveldFx.BellySpray, true, true, 0, 0, 0, float.NaN, DamageEffectData.eSpawnPoint.Target);
            Strike.Feet(p, mark, 12);
            // Both slam clips fire the shared quake effect at frame 3 alongside their own hit.
            var slamClip = Kit.Melee(sh, "Slam", "ModYsvColossusSlam", snd, 3, slamFx, 30).Ev(3, "AnimAttack", rollFx).Build();
            var slamIceClip = Kit.Melee(sh, "Slam", "ModYsvColossusSlamIce", snd, 3, slamIceFx, 30).Ev(3, "AnimAttack", rollFx).Build();
            // Frame 0 frees facing, and frame 1 ends it. Frame 2 raises the glacier wall with a
            // sound. Frame 5 rides forward 230 with AnimMoveStick while the belly hit and the
            // target-spawned spray fire with a second sound. Frame 9 stops movement.
            var glacierClip = Special(sh, "Glacier", "ModYsvColossusGlacier")
                .EvF(0, "AnimInputMultiplyFreeFace", 0, 0).Ev(1, "AnimInputMultiplyStop")
                .Ev(2, "AnimAttack", wallFx).EvO(2, "AnimSound", snd)
                .EvF(5, "AnimMoveStick", 230, 0).Ev(5, "AnimAttack", burstFx).Ev(5, "AnimAttack", sprayFx).EvO(5, "AnimSound", snd)
                .Ev(9, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(slam, slamClip, 1.8f, 18, 40, -1));
            atks.Add(Kit.Attack(slam, slamIceClip, 1.8f, 18, 40, -1));
            Kit.SetSpecial(p, Kit.Attack(glacier, glacierClip, 0, 40, 130, 0), 7.5f);
            Kit.Order(p, InOrder);
            // ColossusDownhill receives only idle and run poses; the ice slam attack is the list's
            // second entry.
            ColossusDownhill.IceIdle = Looped(sh, "IdleIce", "ModYsvColossusIdleIce");
            ColossusDownhill.IceRun = Looped(sh, "RunIce", "ModYsvColossusRunIce");
        }

        // Warden: smash; the shield up and the rush (shield before the wind-up, down after)
        private static void WardenKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var smash = atks[0];
            var rush = Kit.Special(p) ?? smash;
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int smashFx = Kit.AddEffect(p, YsveldFx.Smash, true, true, 18, 6);
            int rushHit = Kit.AddEffect(p, YsveldFx.RushHit, true, true, 14, 10);
            Strike.Feet(p, mark, 12);
            var smashClip = Kit.Melee(sh, "Smash", "ModYsvWardenSmash", snd, 4, smashFx, 40).Build();
            // YsvShieldUp fires at frame 0 with the facing release, the rush hit lands at frame 2,
            // movement stops at 6, and YsvShieldDown fires at 7.
            var rushClip = Special(sh, "Rush", "ModYsvWardenRush")
                .EvF(0, "AnimInputMultiplyFreeFace", 0, 0).Ev(0, "YsvShieldUp").Ev(1, "AnimInputMultiplyStop")
                .EvF(2, "AnimMoveStick", 180, 0).Ev(2, "AnimAttack", rushHit).EvO(2, "AnimSound", snd)
                .Ev(6, "AnimMoveStop").Ev(7, "YsvShieldDown").Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(smash, smashClip, 1.7f, 16, 34, -1));
            Kit.EnableSpecial(p, Kit.Attack(rush, rushClip, 0, 30, 70, 0), 7);
            Kit.Order(p, InOrder);
            // A play-once clip with no events, or null if the sheet lacks Challenge; it is stored
            // for WardenChallenge.
            WardenChallenge.ChallengeClip = sh.Has("Challenge") ? new ClipBuilder(sh, "Challenge", "ModYsvWardenChallenge").Once().Build() : null;
        }

        // Geode: slam and half slam; a burst of four shards. The same burst is built for the split-off halves.
        private static void GeodeKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var slam = atks[0];
            var blast = Kit.Special(p) ?? slam;
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int slamFx = Kit.AddEffect(p, YsveldFx.GeodeSlam, true, true, 15, 5);
            int halfFx = Kit.AddEffect(p, YsveldFx.HalfSlam, true, true, 10, 4);
            var shards = new List<int>();
            // Four shards at offsets -18, -6, 6 and 18, with no centre shard.
            foreach (float offset in new[] { -18f, -6f, 6f, 18f })
                shards.Add(Kit.AddEffect(p, YsveldFx.GeodeShard, range: 14, speed: 10, offset: offset));
            Strike.Feet(p, mark, 10);
            var slamClip = Kit.Melee(sh, "Slam", "ModYsvGeodeSlam", snd, 3, slamFx, 30).Build();
            var halfClip = Kit.Melee(sh, "HalfSlam", "ModYsvGeodeHalfSlam", snd, 3, halfFx, 40).Build();
            // row builds a burst clip from the shards list. At frame 3 it fires shard i with delay
            // i * 0.03, so the four go at 0, 0.03, 0.06 and 0.09.
            System.Func<string, string, exSpriteAnimClip> row = (anim, clip) =>
            {
                var c = Special(sh, anim, clip).EvF(0, "AnimInputMultiplyFreeFace", 0, 0).Ev(2, "AnimInputMultiplyStop");
                for (int i = 0; i < shards.Count; i++) c.Ev(3, "AnimAttack", shards[i], i * 0.03f);
                return c.EvO(3, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            };
            atks.Clear();
            atks.Add(Kit.Attack(slam, slamClip, 1.8f, 16, 34, -1));
            atks.Add(Kit.Attack(slam, halfClip, 1.5f, 12, 26, -1));
            Kit.EnableSpecial(p, Kit.Attack(blast, row("Burst", "ModYsvGeodeBurst"), 0, 20, 90, 0), 7);
            Kit.Order(p, InOrder);
            GeodeSplit.SeamIdle = Looped(sh, "IdleSeam", "ModYsvGeodeIdleSeam");
            GeodeSplit.SeamRun = Looped(sh, "RunSeam", "ModYsvGeodeRunSeam");
            // SplitClip is null when the sheet has no Split animation; the seam and half poses
            // below are null under the same rule.
            GeodeSplit.SplitClip = sh.Has("Split") ? new ClipBuilder(sh, "Split", "ModYsvGeodeSplit").Once().Build() : null;
            GeodeSplit.HalfIdle = Looped(sh, "HalfIdle", "ModYsvGeodeHalfIdle");
            GeodeSplit.HalfRun = Looped(sh, "HalfRun", "ModYsvGeodeHalfRun");
            // HalfBurst is built from this Geode's own shard indices and stored on GeodeSplit.
            GeodeSplit.HalfBurst = row("HalfBurst", "ModYsvGeodeHalfBurst");
        }

        // Oracle: a prism bolt; the sunburst
        private static void OracleKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var bolt = atks[0];
            var sunburst = Kit.Special(p) ?? bolt;
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int boltFx = Kit.AddEffect(p, YsveldFx.PrismBolt, range: 9, speed: 14);
            Strike.Feet(p, mark, 14);
            var boltClip = Kit.Shot(sh, "Bolt", "ModYsvOracleBolt", 3, snd, 0, boltFx).Build();
            // The sunburst clip fires the YsvSunburst event at frame 3 with no effect index; the
            // bolt is the only effect this kit adds.
            var burstClip = Special(sh, "Sunburst", "ModYsvOracleSunburst")
                .Ev(3, "YsvSunburst").EvO(3, "AnimSound", snd).Ev(-1, "AnimRun").Build();
            atks.Clear();
            atks.Add(Kit.Attack(bolt, boltClip, 1.5f, 40, 110, 35));
            Kit.EnableSpecial(p, Kit.Attack(sunburst, burstClip, 0, 0, 80, 0), 7);
            Kit.Order(p, InOrder);
        }

        // Broodling: what the egg sacs hatch. A small bite, tuned as a minion.
        private static void BroodlingKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var bite = atks[0];
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int spoil = Kit.AddEffect(p, YsveldFx.BroodBite, true, true, 6, 2);
            Strike.Feet(p, mark, 3);
            var clip = Kit.Melee(sh, "Bite", "ModYsvBroodlingBite", snd, 3, spoil, 60).Build();
            atks.Clear();
            atks.Add(Kit.Attack(bite, clip, 1.4f, 8, 18, -1));
            // The Ossivar pack's MinionAI tunes this player as a minion. This kit sets no special
            // and no attack order.
            Ossivar.MinionAI.Tune(p, 120f, 8, 12, 1.2f, 1.8f, 1.5f);
        }

        // A split-off half: a slam and no special attack.
        private static void GeodeHalfKit(Player p, SpriteSheet sh)
        {
            var atks = Kit.Attacks(p);
            var slam = atks[0];
            var snd = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int halfFx = Kit.AddEffect(p, YsveldFx.HalfSlam, true, true, 10, 4);
            Strike.Feet(p, mark, 6);
            var clip = Kit.Melee(sh, "Slam", "ModYsvGeodeHalfMinionSlam", snd, 3, halfFx, 40).Build();
            atks.Clear();
            atks.Add(Kit.Attack(slam, clip, 1.6f, 10, 22, -1));
            // The half has no special: the flag under m_hasSpecialAttack is set false, and no
            // special attack is built here.
            R.Set(p, "m_hasSpecialAttack", false);
            Ossivar.MinionAI.Tune(p, 160, 12, 18, 1.4f, 2, 1.2f);
        }

        // Every form leaves ice where it dies and carries the monster component.
        private static void Frostbound(GameObject go, Player p)
        {
            // Registers DeathIce as a death spawn, then calls Strike.DeathAtFeet.
            Kit.AddDeathSpawn(p, YsveldFx.DeathIce, 0);
            Strike.DeathAtFeet(p);
            // The callback adds YsvMonster only when the object lacks one, so repeated callbacks
            // never stack a second component.
            YsveldFx.Hook(go, i => { if (i.GetComponent<YsvMonster>() == null) i.AddComponent<YsvMonster>(); });
        }

        private static List<DamageEffectData> SpecialFx(Powerup pu)
        {
            return R.Get<List<DamageEffectData>>(pu, "m_specialAttackDamageEffects");
        }

        public static void Register()
        {
            // Traits, kits and spawners all read YsveldFx objects, so Build runs before anything
            // else.
            YsveldFx.Build();
            foreach (var def in Monsters)
                MonsterTraits.Register(def.PrefabName, TraitsFor(def.id));
            // The broodling skips TraitsFor: it expires after a lifetime of 8 with the puff effect
            // and gets no quirk behaviour.
            MonsterTraits.Register(Broodling.PrefabName, new MonsterTraits { lifetime = 8, expireFx = YsveldFx.Puff });
            MonsterTraits.Register(GeodeHalf.PrefabName, TraitsFor(GeodeHalf.id));

            // If the template cannot be built, neither EggSac nor BroodShake is assigned here.
            var broodlingTemplate = MonsterFactory.Build(Broodling);
            if (broodlingTemplate != null)
            {
                // An egg sac that hatches a broodling.
                YsveldFx.EggSac = FxKit.MinionSpawner("ModYsvEggSac", broodlingTemplate.gameObject, "FxYsvEggSac", "Hatch", 0.5f);
                Strike.ArtAt(YsveldFx.EggSac, "FxYsvEggSac", 14, 18);
                // Fur that drops a broodling when shed.
                YsveldFx.BroodShake = FxKit.MinionSpawner("ModYsvBroodShake", broodlingTemplate.gameObject, "FxYsvBroodFur", "Drop", 0.5f);
                Strike.ArtAt(YsveldFx.BroodShake, "FxYsvBroodFur", 10, 17);
            }

            // The spawner for the other half when a geode splits.
            var halfTemplate = MonsterFactory.Build(GeodeHalf);
            if (halfTemplate != null)
            {
                // The spawner goes on GeodeSplit.OtherHalf only when the half template was built.
                GeodeSplit.OtherHalf = FxKit.MinionSpawner("ModYsvGeodeHalfSpawn", halfTemplate.gameObject, "FxYsvGeodeCrack", "Play", 0.5f);
                Strike.ArtAt(GeodeSplit.OtherHalf, "FxYsvGeodeCrack", 26, 36);
            }

            // The roster is built only after the spawners exist. The return value of each Build is
            // not kept.
            foreach (var def in Monsters) MonsterFactory.Build(def);
            // Resolves the evolveTo ids within the same list.
            MonsterFactory.LinkEvolutions(Monsters);

            s_deity = DeityFactory.Register(God);

            MonsterEvents.AttackSpawned += OnAttackSpawned;

            // The idol is shown as this god's portrait in a god slot.
            var prev = SlotGods.PortraitFor;
            // Wraps the previous lookup. A god-tier slot whose perk is this deity shows the idol;
            // any other slot goes to the earlier delegate, or gets null when there was none, so
            // other gods' portraits keep working.
            SlotGods.PortraitFor = (tier, perk) =>
                tier == SlotTier.God && perk != null && perk == s_deity ? Idol() : (prev == null ? (exSpriteAnimClip)null : prev(tier, perk));

            Strike.KeepAllScales();
            // Items reach ItemRegistry only when the built item pack already holds SpellWickwalk;
            // otherwise they are only added to ItemPack.Items.
            bool spellsIn = ItemPack.Built.ContainsKey("SpellWickwalk");
            foreach (var def in Items)
            {
                if (spellsIn)
                    try { ItemRegistry.Register(def); }
                    catch (Exception e) { Plugin.Log.LogError("Item " + def.id + " failed: " + e); }
                // The Contains check keeps a repeated Register call from adding the same def
                // twice.
                if (!ItemPack.Items.Contains(def)) ItemPack.Items.Add(def);
            }
        }

        /// <summary>The Rime Knight carries ice plates; every form with a quirk gets its behaviour.</summary>
        private static MonsterTraits TraitsFor(string id)
        {
            // Only YsvRimeKnight gets plates, capped at 2, which matches the two plates its
            // special grants.
            var traits = id == "YsvRimeKnight"
                ? new MonsterTraits { maxPlates = 2, plateFx = YsveldFx.Plates, plateBreakFx = YsveldFx.PlateBreak }
                : new MonsterTraits();
            Type quirk;
            // Ids absent from Quirks, such as YsvHoarmoth or YsvRimeKnight, get traits with no
            // added behaviour.
            if (Quirks.TryGetValue(id, out quirk)) traits.behaviours.Add(quirk);
            return traits;
        }

        private static exSpriteAnimClip s_idol;
        /// <summary>
        /// Set once by Register and compared by reference in the portrait lookup.
        /// </summary>
        private static Deity s_deity;

        private static exSpriteAnimClip Idol()
        {
            // Built on first use and cached; if SlotArt.Clip returns null, the next call tries
            // again.
            if (s_idol == null) s_idol = SlotArt.Clip("DeityYsvIdol", "Idle", true);
            return s_idol;
        }

        private static void OnAttackSpawned(Player owner, GameObject fx, GameObject template)
        {
            // Forwards only when owner and fx are both non-null and the owner carries a
            // YsveldBehaviour; template is passed on unchecked.
            var b = owner != null && fx != null ? owner.GetComponent<YsveldBehaviour>() : null;
            if (b != null) b.OnAttackSpawned(fx, template);
        }
    }
}
