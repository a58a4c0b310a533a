/*
 * Builds the effects, the hex status and the six fodder monsters that ghost forms spawn, then
 * provides the ghost abilities and placement helpers that use them. Register is the entry point.
 * It calls BuildFx first so the effect prefabs exist before each MonsterDef's kit wires them into
 * attacks. It then builds the monsters, gives each one its own spawn ring and stores them in the
 * static Player fields. FodderFor and AuraFor map a form to those stored prefabs, and ArmAbility
 * and ArmHexer replace a ghost's attack list. DigGrave and SpendHoard spend the owner's bodies or
 * ectoplasm and spawn through CanPlace. Refund raises the static Refunding flag while it returns
 * ectoplasm, and SelfCheck reports every piece that failed to build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CrawlFurther.Art;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using CrawlFurther.UI;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Ghosts
{
    /// <summary>
    /// The fodder each ghost form spawns, their effects and attacks, and the
    /// ghost abilities built on them.
    /// 
    /// 1. Keener shrieks: a shot that slows who it hits.
    /// 2. Revenant claws.
    /// 3. Fusebelly licks, blows itself up as its special, and pops when it dies.
    /// 4. Gargling spits stones and, as its special, a three-stone fan.
    /// 5. Poppet jabs a pin that hexes the hero.
    /// 6. Mimic bites and spits a coin fan.
    /// 7. The Sexton digs graves, the Miser spends its bodies on one Mimic, the Hexer throws pins.
    /// </summary>
    public static class GhostFodder
    {
        // ---------------------------------------------------------------- forms
        public const float WailCost = 3f;
        /// <summary>
        /// Besides its own use, WailRange is also passed as the last Kit.Melee argument of the
        /// Fusebelly lick.
        /// </summary>
        public const float WailRange = 40f;
        /// <summary>
        /// IgniteRange is also the first numeric argument of the Coin projectile, the slot the
        /// other projectiles fill with 130 to 170.
        /// </summary>
        public const float IgniteRange = 140f;
        public const float HexerEctoplasm = 0.85f;
        /// <summary>
        /// DigGrave refuses a new grave once SextonGrave counts this many for the same owner.
        /// </summary>
        public const int MaxGraves = 3;
        public const float GraveTrigger = 52f;
        public const float GraveTimeout = 10f;

        /// <summary>
        /// True only while Refund runs, and reset in its finally block even when the refund throws,
        /// so other code can tell a refund apart from an ordinary ectoplasm change.
        /// </summary>
        public static bool Refunding;
        /// <summary>
        /// Looked up by name through Harmony. If the method is not found this is null, and Refund
        /// falls back to OnEctoplasmCollected.
        /// </summary>
        static readonly MethodInfo s_lifeStat = AccessTools.Method(typeof(PlayerGameData), "IncrementLifeStat");

        public static Player Keener, Revenant, Fusebelly, Gargling, Poppet, Mimic;

        /// <summary>Return ectoplasm to its ghost.</summary>
        public static void Refund(PlayerData pd, float amount)
        {
            // Nothing happens for missing data or a zero or negative amount, so a refund can never
            // become a charge.
            if (pd == null || amount <= 0f) return;
            Refunding = true;
            try
            {
                if (s_lifeStat != null && pd.GameData != null)
                {
                    // The stat depends on whether a boss encounter is active. The amount is
                    // negated before the call, so refunding 3 during a boss passes
                    // FodderEctoplasmSpentOnBossFloors with -3 to IncrementLifeStat.
                    PlayerStats.eStat eStat = SystemLevel.GetBossEncounterActive()
                        ? PlayerStats.eStat.FodderEctoplasmSpentOnBossFloors
                        : PlayerStats.eStat.FodderEctoplasmPickedUp;
                    s_lifeStat.Invoke(pd.GameData, new object[] { eStat, -amount });
                }
                else
                {
                    // Fallback when the reflected method or the game data is missing: the amount
                    // is credited as collected ectoplasm instead.
                    pd.OnEctoplasmCollected(amount);
                }
            }
            catch (Exception ex) { Plugin.Log.LogError("Grave refund failed: " + ex); }
            finally { Refunding = false; }
        }

        // --------------------------------------------------- status effects
        public static Status Hexed;
        /// <summary>
        /// Clones the Slow status prefab and overwrites its fields, so the result acts only through
        /// the given modifiers. It stacks, deals no damage, blocks neither attacks nor movement,
        /// has no tint flash and no damage effects. It returns null when Slow has not been loaded.
        /// </summary>
        static Status MakeStatus(string name, string cls, float duration, Color tint, params PlayerModifier[] mods)
        {
            Status template = ModStatus.Slow;
            if (template == null) return null;
            Status s = MonsterFactory.ClonePrefab(template.gameObject, name).GetComponent<Status>();
            s.m_class = cls;
            s.m_duration = duration;
            s.m_stacks = true;
            s.m_damage = 0f;
            s.m_preventAttack = false;
            s.m_preventMove = false;
            s.m_modifiers = new List<PlayerModifier>(mods);
            s.m_tintColour = tint;
            s.m_tintFlashTime = 0f;
            s.m_effects = new DamageEffectData[0];
            return s;
        }
        /// <summary>
        /// A multiply modifier at priority 500. A value below 1 lowers the stat, for example 0.8
        /// for 80 %.
        /// </summary>
        static PlayerModifier Mul(PlayerModifier.eType t, float v)
        {
            return new PlayerModifier { m_modify = t, m_type = ValueModifier.eModifierType.MultiplyBy, m_value = v, m_priority = 500f };
        }

        // ------------------------------------------------------- fx
        public static GameObject Shriek, ShriekWall, ShriekHit;
        public static GameObject Claw, Lick, FuseBlast, FusePop;
        public static GameObject Stone, StoneWall, StoneHit;
        public static GameObject Jab, HexPin, HexPinWall, HexPinHit;
        public static GameObject Chomp, Coin, CoinWall, CoinHit;
        public static GameObject WailRing, WailFizzle, IgniteFizzle, RouseDust, Grave, HoardBurst;
        public static GameObject HoardAura, SilverAura, GoldAura;
        public static StatusOverlayDef HoardInd, FuseSpark;

        /// <summary>
        /// Order matters here: Hexed must exist before Jab and HexPin are built, because both are
        /// handed the status. Effects that can come back null are null-checked before further
        /// setup, and SelfCheck reports the ones that stay null.
        /// </summary>
        static void BuildFx()
        {
            // A hexed hero moves and attacks at 0.8 times normal speed for 4 s, tinted purple at
            // low alpha.
            Hexed = MakeStatus("ModStatusGhostHexed", "ModGhostHexed", 4f, new Color(0.7f, 0.35f, 1f, 0.15f),
                Mul(PlayerModifier.eType.MoveSpeedMultiplier, 0.8f), Mul(PlayerModifier.eType.AttackSpeedMultiplier, 0.8f));
            ModStatus.RegisterOverlay("ModStatusGhostHexed", "FxHexMark", "Loop");

            HoardInd = ModStatus.Indicator("ModIndGhostHoard", "FxHoardAura", "Play", -2f, OverlayAt.Hero);
            FuseSpark = ModStatus.Indicator("ModIndFuseSpark", "FxFuseSpark", "Loop", 6f, OverlayAt.Hero);

            // Keener: a shrieking head that slows its target.
            Shriek = FxKit.Projectile("ModGhostShriek", "DFX_skelMageNewProjectile", "FxShriek", "Fly", 130f, 0.45f, 0.35f, 0.2f, ModStatus.Slow, 0.4f);
            ShriekWall = FxKit.Visual("ModGhostShriekWall", "FxShriek", "Wall");
            ShriekHit = FxKit.Visual("ModGhostShriekHit", "FxShriek", "Hit");
            // Pairs the projectile with its separate wall-impact and hit visuals.
            GhostPack.SplitContacts(Shriek, ShriekWall, ShriekHit);

            // Revenant: a claw turned to the target.
            Claw = AimedMelee.Rotating(FxKit.BodyHit("ModGhostRevenantClaw", 0.7f, 0f, 0.5f, 0.2f));
            Strike.HitBox(Claw, 16f, 14f);

            // Fusebelly: a lick, then a ground blast.
            Lick = AimedMelee.Rotating(FxKit.BodyHit("ModGhostFuseLick", 0.4f, 0f, 0.3f, 0.2f));
            Strike.HitBox(Lick, 12f, 10f);
            FuseBlast = FxKit.TimedHit("ModGhostFuseBlast", "skydropExplode", "FxFuseBlast", "Play", 1, 4, 1.4f, 1.2f);
            // Each ground blast is only anchored and given contacts if FxKit built it. FusePop is
            // a smaller copy of FuseBlast (22x14 against 44x26) that Register hangs on the
            // Fusebelly as its death spawn.
            if (FuseBlast != null)
            {
                Strike.Ground(FuseBlast, "FxFuseBlast", 36, 46, 44f, 26f);
                FxFactory.SetContacts(FuseBlast, null, null, true);
            }
            FusePop = FxKit.TimedHit("ModGhostFusePop", "skydropExplode", "FxFuseBlast", "Pop", 1, 3, 0.5f, 0.6f);
            if (FusePop != null)
            {
                Strike.Ground(FusePop, "FxFuseBlast", 36, 46, 22f, 14f);
                FxFactory.SetContacts(FusePop, null, null, true);
            }

            // Gargling: a spat stone shard.
            Stone = FxKit.Projectile("ModGhostStone", "DFX_skelMageNewProjectile", "FxStoneShard", "Fly", 150f, 0.7f, 0.6f, 0.4f);
            StoneWall = FxKit.Visual("ModGhostStoneWall", "FxStoneShard", "Wall");
            StoneHit = FxKit.Visual("ModGhostStoneHit", "FxStoneShard", "Hit");
            GhostPack.SplitContacts(Stone, StoneWall, StoneHit);

            // Poppet: a pin it jabs your legs with, or throws from across the room.
            Jab = AimedMelee.Rotating(FxKit.BodyHit("ModGhostPoppetJab", 0.5f, 0f, 0.3f, 0.2f, Hexed, 0.35f));
            Strike.HitBox(Jab, 12f, 10f);
            HexPin = FxKit.Projectile("ModGhostHexPin", "DFX_skelMageNewProjectile", "FxHexPin", "Fly", 170f, 1f, 0.05f, 0.1f, Hexed);
            HexPinWall = FxKit.Visual("ModGhostHexPinWall", "FxHexPin", "Wall");
            HexPinHit = FxKit.Visual("ModGhostHexPinHit", "FxHexPin", "Hit");
            GhostPack.SplitContacts(HexPin, HexPinWall, HexPinHit);

            // Mimic: a biting lunge and a spat coin.
            Chomp = AimedMelee.Rotating(FxKit.BodyHit("ModGhostMimicChomp", 0.8f, 0f, 0.6f, 0.2f));
            Strike.HitBox(Chomp, 16f, 12f);
            Coin = FxKit.Projectile("ModGhostCoin", "DFX_skelMageNewProjectile", "FxCoinShot", "Fly", IgniteRange, 0.6f, 0.35f, 0.2f);
            CoinWall = FxKit.Visual("ModGhostCoinWall", "FxCoinShot", "Wall");
            CoinHit = FxKit.Visual("ModGhostCoinHit", "FxCoinShot", "Hit");
            GhostPack.SplitContacts(Coin, CoinWall, CoinHit);

            // Centered visuals, each drawn from an existing sheet at the given art anchor.
            WailRing = Centered("ModGhostWailRing", "FxWailRing", "Play", 40, 22);
            WailFizzle = Centered("ModGhostWailFizzle", "FxShriek", "Hit", 11, 11);
            IgniteFizzle = Centered("ModGhostIgniteFizzle", "FxFuseBlast", "Pop", 36, 46);
            RouseDust = Centered("ModGhostRouseDust", "FxStoneShard", "Hit", 11, 8);
            HoardBurst = Centered("ModGhostHoardBurst", "FxHoardBurst", "Play", 38, 36);
            HoardAura = GhostPack.Aura("ModGhostHoardAura", "FxHoardAura");
            SilverAura = GhostPack.Aura("ModGhostSilverAura", "FxSilverAura");
            GoldAura = GhostPack.Aura("ModGhostGoldAura", "FxGoldAura");
            GhostSlots.BuildFx();

            // Built like Centered, but with false as SetEffect's first flag, and all further setup
            // is skipped if the visual is null.
            Grave = FxKit.Visual("ModGhostGrave", "FxGrave", "Rise");
            if (Grave != null)
            {
                FxFactory.SetEffect(Grave, false, 0f, 0f, 0f, null, null, false, null, false);
                Strike.ArtAt(Grave, "FxGrave", 11, 18);
                FxKit.NoTint(Grave);
            }
        }

        /// <summary>
        /// Internal wrapper so other classes in the assembly can build visuals the same way as this
        /// class.
        /// </summary>
        internal static GameObject CenteredFx(string name, string art, string anim, int gx, int gy)
        {
            return Centered(name, art, anim, gx, gy);
        }
        /// <summary>
        /// Returns null if the visual could not be built. Otherwise it anchors the art at grid
        /// point gx,gy and removes tinting.
        /// </summary>
        static GameObject Centered(string name, string art, string anim, int gx, int gy)
        {
            GameObject fx = FxKit.Visual(name, art, anim);
            if (fx == null) return null;
            FxFactory.SetEffect(fx, true, 0f, 0f, 0f, null, null, false, null, false);
            Strike.ArtAt(fx, art, gx, gy);
            FxKit.NoTint(fx);
            return fx;
        }

        // ------------------------------------------------------- fodder

        // A fresh clone of the slime's spawn ring, drawn with the fodder's own sheet
        // by a pair of rings.
        static GameObject SpawnRing(string sheet)
        {
            // Named "Mod" plus the sheet, so each ring is a separate object. The back shockwave
            // child is stripped and replaced by a pair of rings drawn from the sheet.
            GameObject root = FxFactory.Clone("FX_SlimeSpawnShockwave", "Mod" + sheet);
            if (root == null) return null;
            FxFactory.StripChildren(root, "ShockwaveBack");
            GhostPack.RingPair(root, 20, 15, sheet);
            return root;
        }

        /// <summary>
        /// Same form-to-fodder pairing that FodderFor uses, keyed by fodder id instead of prefab.
        /// </summary>
        static readonly Dictionary<GhostForm, string> s_fodderSheet = new Dictionary<GhostForm, string>
        {
            { GhostForm.Banshee, "FodKeener" },
            { GhostForm.Sexton, "FodRevenant" },
            { GhostForm.Kindler, "FodFusebelly" },
            { GhostForm.Mason, "FodGargling" },
            { GhostForm.Hexer, "FodPoppet" },
            { GhostForm.Miser, "FodMimic" },
        };

        /// <summary>
        /// All six share one base prefab and differ only in health, speedMult, kit and the
        /// Fusebelly's customize hook. The order must match s_rings, because Register uses the same
        /// index into both arrays.
        /// </summary>
        static readonly MonsterDef[] Defs =
        {
            // 1. Keener shrieks; its only attack is a slowing shriek.
            new MonsterDef
            {
                id = "FodKeener", basePrefab = "EnemySlime1BlueMedium", health = 0.7f, speedMult = 1.2f,
                kit = KeenerKit,
                keepEvolutions = true
            },

            // 2. Revenant claws, and is tougher than most fodder.
            new MonsterDef
            {
                id = "FodRevenant", basePrefab = "EnemySlime1BlueMedium", health = 1.4f, speedMult = 1.05f,
                kit = RevenantKit,
                keepEvolutions = true
            },

            // 3. Fusebelly licks and, as its special, blows itself up.
            new MonsterDef
            {
                id = "FodFusebelly", basePrefab = "EnemySlime1BlueMedium", health = 0.8f, speedMult = 1.1f,
                kit = FusebellyKit,
                keepEvolutions = true,
                customize = (go, p) => { if (go.GetComponent<KindlerFuse>() == null) go.AddComponent<KindlerFuse>(); }
            },

            // 4. Gargling spits stones; its special is a three-stone fan. The slowest fodder.
            new MonsterDef
            {
                id = "FodGargling", basePrefab = "EnemySlime1BlueMedium", health = 2.6f, speedMult = 0.3f,
                kit = GarglingKit,
                keepEvolutions = true
            },

            // 5. Poppet jabs a pin that hexes the hero, slowing its moves and attacks.
            new MonsterDef
            {
                id = "FodPoppet", basePrefab = "EnemySlime1BlueMedium", health = 1f, speedMult = 1.1f,
                kit = PoppetKit,
                keepEvolutions = true
            },

            // 6. Mimic bites, and a coin fan is its special.
            new MonsterDef
            {
                id = "FodMimic", basePrefab = "EnemySlime1BlueMedium", health = 1.6f, speedMult = 0.95f,
                kit = MimicKit,
                keepEvolutions = true
            },
        };

        /// <summary>
        /// Indexed by Defs position: Keener gets FxKeenerRise and so on down to Mimic with
        /// FxCoinRing. With fewer entries than Defs, Register would throw when it indexes past the
        /// end.
        /// </summary>
        static readonly string[] s_rings =
            { "FxKeenerRise", "FxGraveRaise", "FxWaxRing", "FxRubbleRing", "FxStuffingRing", "FxCoinRing" };

        /// <summary>
        /// Every kit follows one pattern. It keeps the base monster's first attack as a template,
        /// registers its effects to get their indices, then clears the list and adds new attacks
        /// whose clips fire those indices. The template must be read before atk.Clear. The sfx mark
        /// is taken before the effects are added and handed to Strike.Feet at the end.
        /// </summary>
        static void KeenerKit(Player p, SpriteSheet sh)
        {
            List<AttackData> atk = Kit.Attacks(p);
            var cast = atk[0];
            int sfx = Strike.Mark(p);
            // The returned index is what the Shriek clip fires. It is not the prefab itself.
            int wail = Kit.AddEffect(p, Shriek, false, false, 5f, 8f);
            atk.Clear();
            atk.Add(Kit.Attack(cast,
                Kit.Shot(sh, "Shriek", "ModFodKeenerShriek", 3, Kit.Voice(p), 0f, wail).Build(),
                1.3f, 20f, 52f, 16f));
            Strike.Feet(p, sfx, 8f);
        }

        static void RevenantKit(Player p, SpriteSheet sh)
        {
            List<AttackData> atk = Kit.Attacks(p);
            var swing = atk[0];
            int sfx = Strike.Mark(p);
            int claw = Kit.AddEffect(p, Claw, true, true, 8f, 6f);
            atk.Clear();
            atk.Add(Kit.Attack(swing,
                Kit.Melee(sh, "Claw", "ModFodRevenantClaw", Kit.Voice(p), 3f, claw, 70f).Build(),
                1.2f, 8f, 22f));
            Strike.Feet(p, sfx, 7f);
        }

        static void FusebellyKit(Player p, SpriteSheet sh)
        {
            List<AttackData> atk = Kit.Attacks(p);
            var cast = atk[0];
            var voice = Kit.Voice(p);
            int sfx = Strike.Mark(p);
            int lick = Kit.AddEffect(p, Lick, true, true, 8f, 9f);
            // The blast spawns at the target point rather than on the body, and passes NaN in one
            // of the effect's numeric slots.
            int blow = Kit.AddEffect(p, FuseBlast, false, false, 0f, 0f, 0f, float.NaN, DamageEffectData.eSpawnPoint.Target);

            atk.Clear();
            atk.Add(Kit.Attack(cast,
                Kit.Melee(sh, "Lick", "ModFodFusebellyLick", voice, 2f, lick, WailRange).Build(),
                1.1f, 6f, 18f));

            // The blast is the special: the body stops, sets off the blast on frame 5 and blows up.
            var blowUp = new ClipBuilder(sh, "Blow", "ModFodFusebellyBlow").Once()
                .Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").EvO(4, "AnimSound", voice, 0f)
                .Ev(5, "AnimAttack", blow).Ev(5, "AnimModBlowUp").Ev(-1, "AnimRun").Build();
            // The blow-up clip becomes the special attack with a 5 s argument. The lick stays the
            // only regular attack.
            Kit.EnableSpecial(p, Kit.Attack(cast, blowUp, 0f, 0f, 22f), 5f);
            Strike.Feet(p, sfx, 8f);
        }

        static void GarglingKit(Player p, SpriteSheet sh)
        {
            List<AttackData> atk = Kit.Attacks(p);
            var spit = atk[0];
            var voice = Kit.Voice(p);
            int sfx = Strike.Mark(p);
            int shot = Kit.AddEffect(p, Stone, false, false, 7f, 11f);
            // Three stone effects offset by (i - 1) * 18, which gives -18, 0 and 18, so the
            // special fires a symmetric fan around the aim.
            int[] fan = new int[3];
            for (int i = 0; i < 3; i++)
                fan[i] = Kit.AddEffect(p, Stone, false, false, 7f, 11f, (i - 1) * 18f);

            atk.Clear();
            atk.Add(Kit.Attack(spit,
                Kit.Shot(sh, "Spit", "ModFodGarglingSpit", 3, voice, 0f, shot).Build(),
                1.6f, 30f, 95f, 20f));
            Kit.EnableSpecial(p, Kit.Attack(spit,
                Kit.Shot(sh, "Fan", "ModFodGarglingFan", 4, voice, 0f, fan).Build(), 0f, 20f, 90f), 5f);
            Strike.Feet(p, sfx, 9f);
        }

        static void PoppetKit(Player p, SpriteSheet sh)
        {
            List<AttackData> atk = Kit.Attacks(p);
            var cast = atk[0];
            int sfx = Strike.Mark(p);
            int jab = Kit.AddEffect(p, Jab, true, true, 8f, 5f);
            atk.Clear();
            atk.Add(Kit.Attack(cast,
                Kit.Melee(sh, "Jab", "ModFodPoppetJab", Kit.Voice(p), 3f, jab, 60f).Build(),
                1f, 6f, 18f));
            Strike.Feet(p, sfx, 7f);
        }

        static void MimicKit(Player p, SpriteSheet sh)
        {
            List<AttackData> atk = Kit.Attacks(p);
            var cast = atk[0];
            var voice = Kit.Voice(p);
            int sfx = Strike.Mark(p);
            int bite = Kit.AddEffect(p, Chomp, true, true, 9f, 5f);
            // Same fan as the Gargling but narrower: offsets of -14, 0 and 14 for the coins.
            int[] fan = new int[3];
            for (int i = 0; i < 3; i++)
                fan[i] = Kit.AddEffect(p, Coin, false, false, 5f, 8f, (i - 1) * 14f);

            atk.Clear();
            atk.Add(Kit.Attack(cast,
                Kit.Melee(sh, "Chomp", "ModFodMimicChomp", voice, 3f, bite, 70f).Build(),
                1.3f, 8f, 22f));
            Kit.EnableSpecial(p, Kit.Attack(cast,
                Kit.Shot(sh, "Spit", "ModFodMimicSpit", 3, voice, 0.06f, fan).Build(), 0f, 20f, 80f), 5f);
            Strike.Feet(p, sfx, 6f);
        }

        /// <summary>
        /// Must run before anything reads the static fodder or effect fields, since those stay null
        /// until this has run.
        /// </summary>
        public static void Register()
        {
            BuildFx();
            var built = new Dictionary<string, Player>();
            for (int i = 0; i < Defs.Length; i++)
            {
                Player p = MonsterFactory.Build(Defs[i]);
                // A monster that fails to build is skipped. Its static field stays null, and
                // SelfCheck reports it.
                if (p == null) continue;
                built[Defs[i].id] = p;

                // Each monster gets a freshly cloned ring. Every effect whose object is the stock
                // slime shockwave is pointed at that ring, so each fodder spawns with its own
                // sheet.
                GameObject ring = SpawnRing(s_rings[i]);
                if (ring != null)
                    foreach (DamageEffectData ef in Kit.Effects(p))
                        if (ef != null && ef.m_object != null && ef.m_object.name == "FX_SlimeSpawnShockwave")
                            ef.m_object = ring;
            }
            // TryGetValue writes null for a missing id, so a failed build clears the field instead
            // of leaving an older value.
            built.TryGetValue("FodKeener", out Keener);
            built.TryGetValue("FodRevenant", out Revenant);
            built.TryGetValue("FodFusebelly", out Fusebelly);
            built.TryGetValue("FodGargling", out Gargling);
            built.TryGetValue("FodPoppet", out Poppet);
            built.TryGetValue("FodMimic", out Mimic);

            // The pop on death is wired only when both the monster and the pop effect exist.
            if (Fusebelly != null && FusePop != null)
            {
                Kit.AddDeathSpawn(Fusebelly, FusePop);
                Strike.DeathAtFeet(Fusebelly);
            }
            Strike.KeepAllScales();
            RegisterVault();
            // The count includes only the monsters that actually built.
            Plugin.Log.LogInfo("Ghost forms Banshee to Miser ready: " + built.Count + " fodder monsters");
        }

        /// <summary>Every ghost form goes on the Ghosts tab, the six fodder monsters on the Monsters tab.</summary>
        static void RegisterVault()
        {
            // One Ghosts tab entry per form, keyed "Ghost" plus the form name, with the display
            // name recased by CapFirst.
            foreach (GhostFormEntry g in GhostPack.Forms)
            {
                VaultRegistry.Add("Ghosts", "Ghost" + g.form,
                    CapFirst(g.name), g.summary, g.portraitArt);
            }
            VaultRegistry.Add("Monsters", "ModFodKeener", "Keener",
                "A Banshee's wailing head. Its shriek slows", "FodKeener");
            VaultRegistry.Add("Monsters", "ModFodRevenant", "Revenant",
                "A Sexton's ghoul. It claws out of a fresh grave", "FodRevenant");
            VaultRegistry.Add("Monsters", "ModFodFusebelly", "Fusebelly",
                "A Kindler's tallow bomb. It licks with its fuse and blows up", "FodFusebelly");
            VaultRegistry.Add("Monsters", "ModFodGargling", "Gargling",
                "A Mason's stone sentry. It barely moves and spits stones", "FodGargling");
            VaultRegistry.Add("Monsters", "ModFodPoppet", "Poppet",
                "A Hexer's voodoo doll. Its pin can hex the hero", "FodPoppet");
            VaultRegistry.Add("Monsters", "ModFodMimic", "Mimic",
                "A Miser's hoard with teeth. Stronger for every body spent", "FodMimic");
        }

        /// <summary>
        /// Lowercases the whole string, then uppercases the first character and every character
        /// after a space. "SECRET KEEPER" becomes "Secret Keeper".
        /// </summary>
        static string CapFirst(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            // "SECRET KEEPER" reads as a name, not a shout.
            char[] c = s.ToLowerInvariant().ToCharArray();
            for (int i = 0; i < c.Length; i++)
                if (i == 0 || c[i - 1] == ' ') c[i] = char.ToUpperInvariant(c[i]);
            return new string(c);
        }

        // ------------------------------------------------------- keys

        public static GameObject FodderFor(GhostForm f)
        {
            // Returns null for any form without fodder and for a fodder whose build failed.
            switch (f)
            {
                case GhostForm.Banshee: return Keener != null ? Keener.gameObject : null;
                case GhostForm.Sexton: return Revenant != null ? Revenant.gameObject : null;
                case GhostForm.Kindler: return Fusebelly != null ? Fusebelly.gameObject : null;
                case GhostForm.Mason: return Gargling != null ? Gargling.gameObject : null;
                case GhostForm.Hexer: return Poppet != null ? Poppet.gameObject : null;
                case GhostForm.Miser: return Mimic != null ? Mimic.gameObject : null;
                default: return null;
            }
        }

        /// <summary>
        /// Only Silver and Gold have an aura. Every other form gets null.
        /// </summary>
        public static GameObject AuraFor(GhostForm f)
        {
            switch (f)
            {
                case GhostForm.Silver: return SilverAura;
                case GhostForm.Gold: return GoldAura;
                default: return null;
            }
        }

        // ------------------------------------------------------- abilities

        static AttackData GhostAttack(exSpriteAnimClip clip, float cooldown)
        {
            // Borrows the skeleton mage's first attack as the template, applies the clip and
            // cooldown with 0 and 60 as the other two arguments, and removes the attack sound.
            AttackData a = Kit.Attack(
                Kit.Attacks(MonsterFactory.FindVanilla("EnemySkeletonMage"))[0], clip, cooldown, 0f, 60f);
            a.m_sound = null;
            return a;
        }

        public static void ArmAbility(Player p, SpriteSheet fsh, exAtlas atlas, string pre,
            string anim, int frame, float cooldown)
        {
            // Does nothing when the form's sheet lacks the animation. Otherwise every effect is
            // cleared, because the clip fires the AnimModGhostAbility event at the given frame
            // instead of an attack effect. The last frame returns to running.
            if (!fsh.Has(anim)) return;
            Kit.Effects(p).Clear();
            exSpriteAnimClip clip = GhostPack.Retarget(new ClipBuilder(fsh, anim, pre + anim).Once()
                .Ev(frame, "AnimModGhostAbility").Ev(-1, "AnimRun").Build(), atlas);
            List<AttackData> atk = Kit.Attacks(p);
            atk.Clear();
            atk.Add(GhostAttack(clip, cooldown));
        }

        public static void ArmHexer(Player p, SpriteSheet fsh, exAtlas atlas, string pre)
        {
            // Same as ArmAbility but the ghost really attacks: after the effects are cleared it
            // adds a single pin, which the Throw clip fires on frame 3, with a 6 s cooldown.
            if (!fsh.Has("Throw")) return;
            Kit.Effects(p).Clear();
            int pin = Kit.AddEffect(p, HexPin, false, false, 12f, -1f);
            exSpriteAnimClip clip = GhostPack.Retarget(new ClipBuilder(fsh, "Throw", pre + "Throw").Once()
                .Ev(3, "AnimAttack", pin).Ev(-1, "AnimRun").Build(), atlas);
            List<AttackData> atk = Kit.Attacks(p);
            atk.Clear();
            atk.Add(GhostAttack(clip, 6f));
        }

        // ------------------------------------------------------- placement

        // A spot inside the current, fully entered, non-powerup room with room to spawn.
        public static bool CanPlace(Vector2 pos)
        {
            // Fails for no room, a room not yet fully entered, a point outside the room, or a
            // powerup room. The game's own spawn-space check then decides. If that method is
            // missing or throws, the spot counts as free.
            Room room = SystemLevel.GetCurrentRoom();
            if (room == null || !room.IsFullyInRoom() || !room.IsPointInRoom(pos) || room.m_isPowerupRoom)
                return false;
            try
            {
                return s_spawnSpace == null ||
                    (bool)s_spawnSpace.Invoke(Singleton<SystemLevel>.Get, new object[] { pos });
            }
            catch { return true; }
        }

        public static GameObject SpawnOwnFodder(Player from, Vector2 pos, GameObject prefab)
        {
            // The spawned monster is initialised as AI with the spawning ghost passed in, and the
            // current room's doors are closed.
            if (from == null || prefab == null || !CanPlace(pos)) return null;
            GameObject go = ExtentionsMethodsPool.Spawn(prefab, pos, Quaternion.identity);
            if (go == null) return null;
            go.GetComponent<Player>().InitAsAI(from.gameObject);
            Room cur = SystemLevel.GetCurrentRoom();
            if (cur != null) cur.CloseDoors(false);
            return go;
        }

        /// <summary>
        /// Plays the ghost's own fodder-flash coroutine for the game's configured flash time, used
        /// to signal a refused ability. Any error is swallowed.
        /// </summary>
        internal static void Flash(Player ghost)
        {
            try
            {
                Ghost g = ghost.GetComponent<Ghost>();
                if (g != null && s_flash != null)
                    g.StartCoroutine((IEnumerator)s_flash.Invoke(g, new object[] { Singleton<Constants>.Get.m_fodderFlashTime }));
            }
            catch { }
        }

        /// <summary>The gravedigger: erects a grave at the player, up to three at once. A grave
        /// counts against the body limit.</summary>
        public static bool DigGrave(Player ghost)
        {
            PlayerData pd = ghost.GetPlayerData();
            if (pd == null || Grave == null) return false;
            Vector2 pos = ghost.transform.position;
            // Each refusal reason flashes the ghost: the body limit is reached, three graves
            // already stand, or the spot fails CanPlace.
            if (!pd.CanSpawnFodder() || SextonGrave.CountFor(pd) >= MaxGraves || !CanPlace(pos))
            {
                Flash(ghost);
                return false;
            }
            // A grave is a body: it counts against the limit like every other spawn.
            pd.OnFodderSpawned();

            GameObject go = SystemPool.Spawn(Grave, pos);
            if (go == null) return false;
            (go.GetComponent<SextonGrave>() ?? go.AddComponent<SextonGrave>()).Begin(pd, pos);

            Room cur = SystemLevel.GetCurrentRoom();
            if (cur != null) cur.CloseDoors(false);
            return true;
        }

        public static bool SpendHoard(Player ghost)
        {
            PlayerData pd = ghost.GetPlayerData();
            if (pd == null || Mimic == null) return false;
            // Uses every available body at once. With none, the ability is refused.
            int bodies = pd.GetFodderAvailable();
            if (bodies < 1)
            {
                Flash(ghost);
                return false;
            }
            Vector2 pos = ghost.transform.position;
            // The Mimic is spawned before any ectoplasm is spent, so a failed spawn costs nothing.
            GameObject mine = SpawnOwnFodder(ghost, pos, Mimic.gameObject);
            if (mine == null)
            {
                Flash(ghost);
                return false;
            }
            // Cost scales with bodies spent: 4 bodies cost 4 times EctoplasmFodderCost, and the
            // MimicHoard records 4.
            pd.SpendEctoplasm(bodies * SystemBalance.EctoplasmFodderCost);
            (mine.GetComponent<MimicHoard>() ?? mine.AddComponent<MimicHoard>()).bodies = bodies;
            if (HoardBurst != null) SystemPool.Spawn(HoardBurst, pos);
            return true;
        }

        public static bool Owns(Player p, PlayerData pd, string prefab)
        {
            // A match needs a living AI monster of the named prefab whose spawner field is this
            // exact PlayerData.
            if (p == null || pd == null || !p.GetIsAI()) return false;
            Health h = p.GetComponent<Health>();
            if (h == null || !h.IsAlive()) return false;
            if (ModUtil.PrefabName(p.gameObject) != prefab) return false;
            return R.Get<PlayerData>(p, "m_spawner") == pd;
        }

        // ------------------------------------------------------- check

        public static void SelfCheck(Action<string> bad)
        {
            var fodder = new Dictionary<string, Player>
            {
                { "Keener", Keener }, { "Revenant", Revenant }, { "Fusebelly", Fusebelly },
                { "Gargling", Gargling }, { "Poppet", Poppet }, { "Mimic", Mimic },
            };
            foreach (var kv in fodder)
                if (kv.Value == null) bad("ghost fodder " + kv.Key + " failed to build");

            if (Hexed == null) bad("ghost status Hexed failed to build");
            if (FuseSpark == null) bad("the Kindler's fuse spark failed to build");

            foreach (GameObject go in new[] { Shriek, Claw, Lick, FuseBlast, FusePop, Stone, Jab, HexPin,
                Chomp, Coin, WailRing, Grave, HoardBurst, HoardAura, SilverAura, GoldAura })
                if (go == null) bad("a ghost form effect failed to build");
            List<GhostFormEntry> forms = GhostPack.Forms;
            // Silver and Gold must be the last two entries of the form list.
            if (forms.Count < 2 || forms[forms.Count - 2].tier != SlotTier.Silver || forms[forms.Count - 1].tier != SlotTier.Gold)
                bad("ghost forms: silver and gold must be the last two entries");
            // Exactly 10 regular forms are expected.
            if (GhostPack.RegularCount != 10)
                bad("ghost forms: expected 10 regular forms, found " + GhostPack.RegularCount);
            // Each regular form needs body art with Spawn, Idle and Run clips.
            foreach (GhostFormEntry e in forms)
            {
                if (e.tier != SlotTier.Regular || e.form == GhostForm.None) continue;
                SpriteSheet sh = SpriteSheets.Get(e.bodyArt);
                if (sh == null || !sh.Has("Spawn") || !sh.Has("Idle") || !sh.Has("Run"))
                    bad("ghost form " + e.name + " body art missing");
            }
            MonsterTip tip = default(MonsterTip);
            // Every form except None needs a tip registered under "ModGhost" plus its id.
            foreach (GhostFormEntry e in forms)
            {
                if (e.form == GhostForm.None) continue;
                if (!TipRegistry.TryGet("ModGhost" + e.id, out tip))
                    bad("ghost form " + e.name + " has no tip (ModGhost" + e.id + ")");
            }
        }
        /// <summary>
        /// Looked up by name. CanPlace treats a missing s_spawnSpace as open space, and Flash skips
        /// the flash when s_flash is missing.
        /// </summary>
        static readonly MethodInfo s_spawnSpace = AccessTools.Method(typeof(SystemLevel), "CheckForSpawnSpace");
        static readonly MethodInfo s_flash = AccessTools.Method(typeof(Ghost), "CoroutineFlashFodderOpacity");
    }
}
