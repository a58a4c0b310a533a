/*
 * Creates the Jinx effect templates (visuals, melee hits, projectiles, ground hits) and its status
 * indicators, and stores each one in a public static field for other code to spawn from. Build is
 * the only entry point. It fetches the shared statuses and publishes the curse list to ChanceFx.
 * It then runs BuildShared, BuildStarters, BuildSeconds, BuildFinals and BuildIndicators in that
 * order and logs. The order matters because BuildFinals wires JuggleBall to Confetti and
 * ConfettiPop, which BuildShared must already have set. Templates that need per-instance setup
 * register a callback in FxFactory.OnSpawn, keyed by the template, which adds or reuses a
 * component on each spawned copy.
 */
using CrawlFurther.Art;
using CrawlFurther.Content.Gods.Sylvene;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Jinx
{
    /// <summary>
    /// Static registry with no instance state. Every field below is null until Build runs. The null
    /// checks throughout show that a factory call can return null, so callers should expect some
    /// templates to stay null.
    /// </summary>
    public static class JinxFx
    {
        /// <summary>
        /// Sprite sheet name shared by the Strings projectile; kept public so other code can refer
        /// to the same art.
        /// </summary>
        public const string StringArt = "FxJinxString";

        /// <summary>
        /// Effect templates filled by the Build phases. A field is only as ready as the phase that
        /// assigns it, so read none of them before Build has finished.
        /// </summary>
        public static GameObject WildCard;
        public static GameObject Confetti;
        public static GameObject ConfettiPop;
        public static GameObject KnifeRain;
        public static GameObject DiamondPlate;
        public static GameObject DiamondBreak;

        public static GameObject PopPuff;
        public static GameObject Shuffle;
        public static GameObject SurgeAura;

        public static GameObject Wheel;
        public static GameObject JackSpawner;

        public static GameObject Blink;
        /// <summary>
        /// Animation clips, not GameObjects, indexed Hearts, Spades, Diamonds, Clubs (0 to 3). An
        /// entry stays null when the FxWildCard sheet is missing or lacks that suit's clip.
        /// </summary>
        public static exSpriteAnimClip[] Suits;

        public static GameObject JackPunch;
        public static GameObject LooseJackButt;

        public static GameObject Card;

        public static GameObject Ace;
        public static GameObject Die;

        public static GameObject DieShard;

        public static GameObject DieFace;

        public static GameObject Whip;
        public static GameObject Hoop;
        public static GameObject Lash;

        public static GameObject Strings;
        public static GameObject CrystalBolt;
        public static GameObject FateMark;

        public static GameObject SnakeBite;

        public static GameObject SnakeDie;

        public static GameObject PikeThrust;

        public static GameObject TrapCard;
        public static GameObject TrapSnap;
        public static GameObject DieSlam;
        public static GameObject DieRoll;
        public static GameObject Imprint;
        /// <summary>
        /// The array fields are filled at fixed sizes: HoopEncore 2, Tarot 3, BetCall and
        /// WedgeBurst 3, Reels 4. The index order is set by the name arrays in the Build phases.
        /// </summary>
        public static GameObject[] HoopEncore;
        public static GameObject[] Tarot;
        public static GameObject RouletteBite;
        public static GameObject BetMark;
        public static GameObject Ram;

        public static GameObject D20Shard;
        public static GameObject CritBurst;
        public static GameObject Fumble;
        public static GameObject AdvantageStrike;
        public static GameObject GorgonLash;
        public static GameObject Gaze;
        public static GameObject ClubSlam;
        public static GameObject Riposte;
        public static GameObject Topple;
        public static GameObject WhirlSlash;
        public static GameObject OrbitCard;
        public static GameObject TierFall;
        public static GameObject Chip;
        public static GameObject ChipSpray;
        public static GameObject Pot;
        public static GameObject PotBurst;
        public static GameObject PotBust;
        public static GameObject Sabre;
        public static GameObject Crunch;

        public static GameObject PuppetJab;
        public static GameObject StringBead;
        public static GameObject EyeOrb;
        public static GameObject OmenOrb;

        public static GameObject OracleGhost;
        public static GameObject BanditSlam;
        public static GameObject Coin;
        public static GameObject JuggleBall;
        public static GameObject MarotteBash;
        public static GameObject TaDa;
        public static GameObject ChimeraMaul;
        public static GameObject FireRing;
        public static GameObject Pawprint;

        /// <summary>
        /// BetCall and WedgeBurst are parallel arrays: index 0 is Red, 1 is Black, 2 is Zero.
        /// </summary>
        public static GameObject[] BetCall;

        public static GameObject[] WedgeBurst;

        public static GameObject[] Reels;

        /// <summary>
        /// Status overlay definitions built last, by BuildIndicators. Wind has 3 entries, Loaded 6
        /// and Stake 7.
        /// </summary>
        public static StatusOverlayDef[] Wind;
        public static StatusOverlayDef[] Stake;
        public static StatusOverlayDef[] Loaded;

        public static StatusOverlayDef AceReady;
        public static StatusOverlayDef Lucky;

        public static StatusOverlayDef Strung;

        /// <summary>
        /// Statuses are fetched once here and passed down, so every phase shares the same Status
        /// objects.
        /// </summary>
        public static void Build()
        {
            var dizzy = FxFactory.GetStatus("StatusDizzy");
            var fire = FxFactory.GetStatus("StatusOnFire");
            var poison = FxFactory.GetStatus("StatusPoisoned");
            var stuck = FxFactory.GetStatus("StatusStuckToFloor");
            // Assigns static state owned by ChanceFx before any template exists. Frozen is fetched
            // inline because no phase below uses it. The array order is fire, poison, frozen,
            // dizzy.
            ChanceFx.Curses = new[]
            {
                fire, poison, FxFactory.GetStatus("StatusFrozen"), dizzy,
            };

            // Phase order is load-bearing: BuildFinals reads Confetti and ConfettiPop, which only
            // BuildShared assigns.
            BuildShared(dizzy);
            BuildStarters(dizzy);
            BuildSeconds(dizzy, fire, poison, stuck);
            BuildFinals(dizzy, fire, stuck);
            BuildIndicators();

            Plugin.Log.LogInfo("Jinx FX templates built");
        }

        /// <summary>
        /// Builds a looping visual that does not destroy itself when its animation ends. Its
        /// lifetime comes only from life, which defaults to 0. The optional SetEffect call is
        /// skipped when FxKit returns null, and the null is passed back to the caller.
        /// </summary>
        private static GameObject Loop(string name, string art, string anim, float life = 0f)
        {
            var go = FxKit.Visual(name, art, anim, loop: true);
            if (go != null)
            {
                FxFactory.SetEffect(go, destroyOnAnimEnd: false, destroyAfter: life, offsetX: 0f, offsetY: 0f, canFlip: false, freeRotate: false);
            }

            return go;
        }

        /// <summary>
        /// Delegates to Strike.Ground and hands back the same object. The calls below ignore the
        /// return value.
        /// </summary>
        private static GameObject Ground(GameObject go, string art, int gx, int gy, float w, float h)
        {
            Strike.Ground(go, art, gx, gy, w, h);
            return go;
        }

        private static void BuildShared(Status dizzy)
        {
            Confetti = FxKit.Visual("ModConfetti", "FxConfetti", "Play");
            // The durations array gives this hit six timing values. The other TimedHit calls use
            // five to eight, so the counts are not interchangeable between templates.
            ConfettiPop = FxKit.TimedHit("ModConfettiPop", "skydropExplode", "FxConfetti", "Play", 1, 3, 0.6f, 0.8f, dizzy, 0.3f, rate: 0f, colliderScale: 0.6f, durations: new[] { 0.35f, 0.08f, 0.1f, 0.1f, 0.12f, 0.12f });
            Ground(ConfettiPop, "FxConfetti", 17, 19, 26, 14);

            KnifeRain = FxKit.TimedHit("ModKnifeRain", "skydropExplode", "FxKnifeRain", "Play", 3, 5, 1.0f, 0.5f, null, 1.0f, rate: 0f, colliderScale: 0.4f, durations: new[] { 0.30f, 0.20f, 0.12f, 0.06f, 0.15f, 0.30f });
            Ground(KnifeRain, "FxKnifeRain", 11, 27, 14, 8);

            WildCard = FxKit.Visual("ModWildCardFlip", "FxWildCard", "Play");
            if (WildCard != null)
            {
                // Indexer assignment replaces any callback already registered for this template.
                // The component is reused if the spawned copy already has one, otherwise it is
                // added, and then Bind is called on every spawn.
                FxFactory.OnSpawn[WildCard] = (i) => { (i.GetComponent<JinxCardOverHead>() ?? i.AddComponent<JinxCardOverHead>()).Bind(); };
            }

            var hand = SpriteSheets.Get("FxWildCard");
            // The array is always allocated with four slots, even when the sheet is missing, so
            // code indexing Suits by suit gets a null entry rather than an out-of-range error.
            Suits = new exSpriteAnimClip[4];
            var suits = new[] { "Hearts", "Spades", "Diamonds", "Clubs" };
            for (var i = 0; i < 4; i++)
            {
                if (hand != null && hand.Has(suits[i]))
                {
                    // Each suit clip plays once with a single 0.9-second duration.
                    Suits[i] = new ClipBuilder(hand, suits[i], "ModSuit" + suits[i]).Once().Durations(new[] { 0.9f }).Build();
                }
            }

            Wheel = FxKit.Visual("ModWheelOfFortune", "FxWheel", "Play");

            // Loops an "Orbit" animation. Unlike Loop, it raises the effect by offsetY 10 and
            // allows flipping.
            DiamondPlate = FxKit.Visual("ModJinxDiamondPlate", "FxJinxDiamondPlate", "Orbit", loop: true);
            if (DiamondPlate != null)
            {
                FxFactory.SetEffect(DiamondPlate, destroyOnAnimEnd: false, destroyAfter: 0f, offsetX: 0f, offsetY: 10, spawnOnDestroy: null, alsoSpawn: null, canFlip: true, snap: null, freeRotate: false);
                Strike.ArtAt(DiamondPlate, "FxJinxDiamondPlate", 14, 8);
            }

            DiamondBreak = FxKit.Visual("ModJinxDiamondBreak", "FxJinxDiamondBreak", "Break");
            if (DiamondBreak != null)
            {
                Strike.ArtAt(DiamondBreak, "FxJinxDiamondBreak", 14, 17);
            }

            PopPuff = FxKit.Visual("ModJinxPopPuff", "FxJinxPopPuff", "Play");
            if (PopPuff != null)
            {
                Strike.ArtAt(PopPuff, "FxJinxPopPuff", 17, 27);
            }

            Shuffle = FxKit.Visual("ModJinxShuffle", "FxJinxShuffle", "Play");
            if (Shuffle != null)
            {
                Strike.ArtAt(Shuffle, "FxJinxShuffle", 17, 27);
            }

            // With life 3.0, Loop passes destroyAfter 3.0, so this aura is timed rather than tied
            // to its looping animation.
            SurgeAura = Loop("ModJinxSurge", "FxJinxSurge", "Loop", 3.0f);
            if (SurgeAura != null)
            {
                Strike.ArtAt(SurgeAura, "FxJinxSurge", 13, 21);
            }

            Blink = FxKit.Visual("ModJinxBlink", "FxJinxBlink", "Play");
            if (Blink != null)
            {
                Strike.ArtAt(Blink, "FxJinxBlink", 12, 31);
            }
        }

        private static void BuildStarters(Status dizzy)
        {
            // Body-hit melee templates: the BodyHit template is wrapped by AimedMelee.Rotating,
            // then its hit box is sized through Strike.HitBox.
            JackPunch = AimedMelee.Rotating(FxKit.BodyHit("ModJackBoxPunch", 1.0f, rate: 0f, knock: 1.2f, life: 0.2f));
            Strike.HitBox(JackPunch, 16, 10);
            LooseJackButt = AimedMelee.Rotating(FxKit.BodyHit("ModLooseJackButt", 1.0f, rate: 0f, knock: 1.0f, life: 0.2f));
            Strike.HitBox(LooseJackButt, 13, 10);

            Card = FxKit.Projectile("ModCard", "DFX_skelMageNewProjectile", "FxCard", "Fly", speed: 200f, life: 0.9f, damage: 0.4f, knock: 0.3f, accel: 0f, speedMax: 0f, rotate: true, destroyOnHit: true);
            if (Card != null)
            {
                // Runs for each spawned card. It reuses or adds a ChanceFx component and switches
                // on randomCurse.
                FxFactory.OnSpawn[Card] = (i) =>
                {
                    var roll = i.GetComponent<ChanceFx>() ?? i.AddComponent<ChanceFx>();
                    roll.randomCurse = true;
                    // Disabling and re-enabling forces Unity to run OnDisable and then OnEnable
                    // again. Any setup in OnEnable therefore sees randomCurse, which was set after
                    // AddComponent had already fired the first OnEnable.
                    roll.enabled = false;
                    roll.enabled = true;
                };
            }

            Ace = FxKit.Projectile("ModJinxAce", "DFX_skelMageNewProjectile", "FxJinxAce", "Fly", speed: 300f, life: 0.7f, damage: 1f, knock: 0.6f, status: dizzy, accel: 0f, speedMax: 0f, rotate: true, destroyOnHit: false);

            Die = FxKit.Projectile("ModDie", "webBall", "FxDie", "Fly", speed: 160f, life: 0.8f, damage: 0.5f, knock: 0.6f, accel: 30f, speedMax: 10f, rotate: false, destroyOnHit: true);
            Strike.ArtAt(Die, "FxDie", 10, 22);
            if (Die != null)
            {
                // Same ChanceFx pattern as Card, but it sets randomDamage with a baseDamage of
                // 0.25 before the enable toggle, so OnEnable runs with those values.
                FxFactory.OnSpawn[Die] = (i) =>
                {
                    var die = i.GetComponent<ChanceFx>() ?? i.AddComponent<ChanceFx>();
                    die.randomDamage = true;
                    die.baseDamage = 0.25f;
                    die.enabled = false;
                    die.enabled = true;
                    // A RollReadout is reused or added as well, set to fromSource with a max of 6.
                    var face = i.GetComponent<RollReadout>() ?? i.AddComponent<RollReadout>();
                    face.fromSource = true;
                    face.max = 6;
                };
            }

            DieShard = FxKit.Projectile("ModDieShard", "DFX_skelMageNewProjectile", "FxJinxDieShard", "Fly", speed: 170f, life: 0.6f, damage: 0.5f, knock: 0.4f, accel: 0f, speedMax: 0f, rotate: true, destroyOnHit: true);
            Strike.HitBox(DieShard, 8f, 7f);

            DieFace = FxKit.Visual("ModDieFace", "FxDieFace", "Play");
        }

        private static void BuildSeconds(Status dizzy, Status onFire, Status poison, Status root)
        {
            // Whip's hit box is 28 by 10, wider than most melee boxes in this file, which are 13
            // to 22 wide.
            Whip = AimedMelee.Rotating(FxKit.BodyHit("ModRingmasterWhip", 1.0f, rate: 0f, knock: 0.8f, life: 0.2f));
            Strike.HitBox(Whip, 28, 10);

            // All three hoops share art, damage and fire status. They differ only in name,
            // animation clip and launch speed.
            Hoop = MakeHoop("ModFlamingHoop", "Fly", 220f, onFire);

            // Two encore hoops, launched at 270 and 320. Either entry is null if MakeHoop returns
            // null.
            HoopEncore = new[] { MakeHoop("ModFlamingHoopEncore1", "Encore", 270f, onFire), MakeHoop("ModFlamingHoopEncore2", "Encore", 320f, onFire) };

            Lash = GodsBArc.Swipe("ModMarionetteLash", "OrcSwipe", "FxJinxLash", "Play", 9, 14, 0.9f, 0.6f, null, 1f, -1f, 0);

            // Zero knockback and destroyOnHit false, so a string carries on after a hit. Each
            // spawned copy gets a HookFx with strength 110.
            Strings = FxKit.Projectile("ModPuppetString", "DFX_skelMageNewProjectile", StringArt, "Fly", speed: 210f, life: 0.75f, damage: 0.3f, knock: 0f, status: dizzy, accel: 0f, speedMax: 0f, rotate: true, destroyOnHit: false);
            if (Strings != null)
            {
                FxFactory.OnSpawn[Strings] = (i) => { (i.GetComponent<HookFx>() ?? i.AddComponent<HookFx>()).strength = 110f; };
            }

            CrystalBolt = FxKit.Projectile("ModCrystalBolt", "DFX_skelMageNewProjectile", "FxOrb", "Fly", 160f, 1.1f, 0.9f, 0.4f, dizzy, 0.25f, 0f, 0f, true, true);

            // An inert looping mark. Each spawned copy gets a FateMarkFx and Arm is called on it
            // immediately, so each instance starts armed.
            FateMark = FxKit.Inert("ModFateMark", "FxFateMark", "Play", loop: true);
            if (FateMark != null)
            {
                Strike.ArtAt(FateMark, "FxFateMark", 12, 24);
                FxFactory.OnSpawn[FateMark] = (i) => { (i.GetComponent<FateMarkFx>() ?? i.AddComponent<FateMarkFx>()).Arm(); };
            }

            // Index 0 is Tower, 1 is Fool, 2 is Star. Each entry uses the FxTarot sheet with the
            // card name as the clip.
            Tarot = new GameObject[3];
            var cards = new[] { "Tower", "Fool", "Star" };
            for (var i = 0; i < 3; i++)
            {
                Tarot[i] = FxKit.Visual("ModTarot" + cards[i], "FxTarot", cards[i]);
            }

            // The only body hit here that carries a status roll: poison with statusChance 0.35.
            SnakeBite = AimedMelee.Rotating(FxKit.BodyHit("ModSnakeBite", 1.0f, rate: 0f, knock: 0.6f, life: 0.15f, status: poison, statusChance: 0.35f));
            Strike.HitBox(SnakeBite, 14, 10);

            // Same art and speed profile as Die, but with no OnSpawn callback, so it gets neither
            // ChanceFx nor RollReadout. Its art anchor is 10, 13 instead of Die's 10, 22.
            SnakeDie = FxKit.Projectile("ModSnakeDie", "webBall", "FxDie", "Fly", speed: 175f, life: 0.85f, damage: 0.5f, knock: 0.5f, accel: 30f, speedMax: 10f, rotate: false, destroyOnHit: true);
            Strike.ArtAt(SnakeDie, "FxDie", 10, 13);

            PikeThrust = AimedMelee.Rotating(FxKit.BodyHit("ModJinxPikeThrust", 1.1f, rate: 0f, knock: 0.9f, life: 0.15f));
            Strike.HitBox(PikeThrust, 22, 10);

            TrapSnap = FxKit.TimedHit("ModJinxTrapSnap", "skydropExplode", "FxJinxTrapCard", "Snap", 1, 3, 0.9f, 0.3f, root, 1.0f, rate: 0f, colliderScale: 1.0f, durations: new[] { 0.05f, 0.06f, 0.08f, 0.08f, 0.08f, 0.1f });
            Ground(TrapSnap, "FxJinxTrapCard", 13, 23, 14, 10);

            // The trap card and its snap share the FxJinxTrapCard sheet and the 13, 23 anchor, so
            // the snap lines up with the card that was lying there.
            TrapCard = FxKit.Inert("ModJinxTrapCard", "FxJinxTrapCard", "Land", true, 0f, null, "Lie", 9);
            if (TrapCard != null)
            {
                Strike.ArtAt(TrapCard, "FxJinxTrapCard", 13, 23);
                // Arm is called on the JinxTrapFx of each spawned card. The TrapSnap template is
                // already built at this point.
                FxFactory.OnSpawn[TrapCard] = (i) => { (i.GetComponent<JinxTrapFx>() ?? i.AddComponent<JinxTrapFx>()).Arm(); };
            }

            DieSlam = AimedMelee.Rotating(FxKit.BodyHit("ModJinxDieSlam", 1.0f, rate: 0f, knock: 1.0f, life: 0.15f));
            Strike.HitBox(DieSlam, 14, 12);
            // Unlike DieSlam, DieRoll is not wrapped by AimedMelee.Rotating. It also lives longer:
            // 0.42 against 0.15.
            DieRoll = FxKit.BodyHit("ModJinxDieRoll", 0.8f, rate: 0f, knock: 0.9f, life: 0.42f);
            Strike.HitBox(DieRoll, 16, 14);

            Imprint = FxKit.TimedHit("ModJinxImprint", "skydropExplode", "FxJinxImprint", "Play", 1, 3, 0.15f, 1.0f, null, 1.0f, rate: 0f, colliderScale: 1.0f, durations: new[] { 0.04f, 0.06f, 0.08f, 0.1f, 0.14f, 0.16f });
            Ground(Imprint, "FxJinxImprint", 27, 15, 26, 10);
        }

        /// <summary>
        /// Builds a boomerang-based hoop projectile, then overrides its damage and motion. The
        /// overrides set a per-hit rate of 0.35 and collisionAtStart.
        /// </summary>
        private static GameObject MakeHoop(string name, string anim, float speed, Status onFire)
        {
            var hoop = FxKit.Projectile(name, "AxeThrowProjectileBoomerang", "FxHoop", anim, speed, 1.2f, 0.8f, 0.6f, onFire, 0.3f, 0f, 0f, false, false);
            // Returns null without configuring anything if the projectile could not be built.
            // Callers store that null as is.
            if (hoop == null)
            {
                return null;
            }

            FxFactory.SetDamage(hoop, damage: 0.8f, rate: 0.35f, knockback: 0.6f, status: onFire, statusChance: 0.3f, stun: -1f, collisionAtStart: true, nullifyable: null, enabled: true);
            // Acceleration is minus 1.73 times the launch speed, so speed divided by acceleration
            // is the same for every hoop. For example, 220 gives -380.6 and 320 gives -553.6.
            FxFactory.SetMotion(hoop, speed: speed, accel: -speed * 1.73f, speedMax: 0f, trail: null, trailDist: 50f, trailTime: 0f, collide: null, bounce: -1f, enabled: true);
            return hoop;
        }

        private static void BuildFinals(Status dizzy, Status onFire, Status root)
        {
            // Bleeding is fetched here because only ChimeraMaul uses it.
            var bleed = FxFactory.GetStatus("StatusBleeding");

            RouletteBite = AimedMelee.Rotating(FxKit.BodyHit("ModJinxRouletteBite", 1.3f, rate: 0f, knock: 1.0f, life: 0.15f));
            Strike.HitBox(RouletteBite, 16, 10);

            // A timed loop: life 2.5 becomes destroyAfter 2.5 in Loop.
            BetMark = Loop("ModJinxBetMark", "FxJinxBetWheel", "Mark", life: 2.5f);
            if (BetMark != null)
            {
                Strike.ArtAt(BetMark, "FxJinxBetWheel", 37, 17);
            }

            // The names serve as name suffixes and as clip names in FxJinxBetWheel and
            // FxJinxWedgeBurst. For example, i = 1 builds ModJinxBetCallBlack and
            // ModJinxWedgeBlack.
            var names = new[] { "Red", "Black", "Zero" };
            BetCall = new GameObject[3];
            WedgeBurst = new GameObject[3];

            for (var i = 0; i < 3; i++)
            {
                BetCall[i] = FxKit.Visual("ModJinxBetCall" + names[i], "FxJinxBetWheel", names[i]);
                if (BetCall[i] != null)
                {
                    // Uses the same 37, 17 anchor as BetMark, so a call overlays the mark it
                    // answers.
                    Strike.ArtAt(BetCall[i], "FxJinxBetWheel", 37, 17);
                }

                WedgeBurst[i] = FxKit.TimedHit("ModJinxWedge" + names[i], "skydropExplode", "FxJinxWedgeBurst", names[i], 1, 3, 1.5f, 0.8f, null, 1.0f, rate: 0f, colliderScale: 1.0f, durations: new[] { 0.04f, 0.06f, 0.08f, 0.1f, 0.1f, 0.12f });
                Ground(WedgeBurst[i], "FxJinxWedgeBurst", 10, 22, 16, 9);
            }

            Ram = AimedMelee.Rotating(FxKit.BodyHit("ModJinxRam", 1.2f, rate: 0f, knock: 1.2f, life: 0.2f));
            Strike.HitBox(Ram, 16, 16);

            D20Shard = FxKit.Projectile("ModJinxD20Shard", "DFX_skelMageNewProjectile", "FxJinxD20Shard", "Fly", speed: 180f, life: 0.7f, damage: 0.7f, knock: 0.4f, accel: 0f, speedMax: 0f, rotate: false, destroyOnHit: true);
            CritBurst = FxKit.TimedHit("ModJinxCritBurst", "skydropExplode", "FxJinxCrit", "Crit", 1, 3, 1.5f, 1.4f, null, 1.0f, rate: 0f, colliderScale: 1.0f, durations: new[] { 0.04f, 0.05f, 0.06f, 0.08f, 0.1f, 0.12f, 0.14f });
            Ground(CritBurst, "FxJinxCrit", 19, 35, 40, 18);
            Fumble = FxKit.Visual("ModJinxFumble", "FxJinxCrit", "Fumble");
            AdvantageStrike = FxKit.Visual("ModJinxStrike", "FxJinxStrike", "Play");
            if (AdvantageStrike != null)
            {
                Strike.ArtAt(AdvantageStrike, "FxJinxStrike", 8, 5);
            }

            GorgonLash = AimedMelee.Rotating(FxKit.BodyHit("ModJinxGorgonLash", 1.2f, rate: 0f, knock: 0.8f, life: 0.15f));
            Strike.HitBox(GorgonLash, 18, 16);

            // A TimedHit wrapped by AimedMelee.Rotating with canFlip set. It is the one TimedHit
            // here built on DamageBeholderBeam, and it carries the root status.
            Gaze = AimedMelee.Rotating(FxKit.TimedHit("ModJinxGaze", "DamageBeholderBeam", "FxJinxGaze", "Play", 2, 4, 0.9f, 0.2f, root, 1.0f, rate: 0f, colliderScale: 1.0f, durations: new[] { 0.05f, 0.05f, 0.12f, 0.12f, 0.08f, 0.08f }, canFlip: true));
            if (Gaze != null)
            {
                Strike.ArtAt(Gaze, "FxJinxGaze", 65, 5);
                // The collider is 62 by 14 with cx 31, half its width. It is set after ArtAt,
                // inside the null check, because Gaze may be null.
                Strike.Collider(Gaze, 62, 14, cx: 31);
            }

            ClubSlam = FxKit.TimedHit("ModJinxClubSlam", "skydropExplode", "FxJinxClubSlam", "Play", 0, 2, 1.4f, 1.2f, dizzy, 0.3f, rate: 0f, colliderScale: 1.0f, durations: new[] { 0.05f, 0.07f, 0.08f, 0.1f, 0.12f });
            Ground(ClubSlam, "FxJinxClubSlam", 15, 19, 26, 10);

            Riposte = FxKit.Projectile("ModJinxRiposte", "DFX_skelMageNewProjectile", "FxJinxRiposte", "Fly", speed: 210f, life: 0.8f, damage: 0.8f, knock: 0.5f, accel: 0f, speedMax: 0f, rotate: true, destroyOnHit: true);

            Topple = AimedMelee.Rotating(FxKit.BodyHit("ModJinxTopple", 1.2f, rate: 0f, knock: 1.0f, life: 0.15f));
            Strike.HitBox(Topple, 16, 16);

            WhirlSlash = FxKit.BodyHit("ModJinxWhirlSlash", 1.0f, rate: 0.2f, knock: 0.8f, life: 0.3f);
            Strike.HitBox(WhirlSlash, 30, 20);

            // Speed 0 with a 6-second life, the longest in this file. The motion component is
            // switched off, so nothing in this template moves it.
            OrbitCard = FxKit.Projectile("ModJinxOrbitCard", "DFX_skelMageNewProjectile", "FxJinxOrbitCard", "Fly", speed: 0f, life: 6f, damage: 0.8f, knock: 0.4f, accel: 0f, speedMax: 0f, rotate: false, destroyOnHit: true);
            if (OrbitCard != null)
            {
                FxFactory.SetMotion(OrbitCard, speed: 0f, accel: 0f, speedMax: 0f, trail: null, trailDist: 50f, trailTime: 0f, collide: null, bounce: -1f, enabled: false);
                Strike.Collider(OrbitCard, 7f, 8f);
            }

            TierFall = FxKit.Visual("ModJinxTierFall", "FxJinxTierFall", "Play");
            if (TierFall != null)
            {
                Strike.ArtAt(TierFall, "FxJinxTierFall", 16, 34);
            }

            Chip = FxKit.Projectile("ModJinxChip", "DFX_skelMageNewProjectile", "FxJinxChip", "Fly", speed: 200f, life: 0.8f, damage: 1.0f, knock: 0.4f, accel: 0f, speedMax: 0f, rotate: false, destroyOnHit: true);
            if (Chip != null)
            {
                // Only Chip gets the JinxChipTag. ChipSpray below uses the same art and values
                // except speed, so the tag is the one marker that tells a live Chip apart.
                FxFactory.OnSpawn[Chip] = (i) => { if (i.GetComponent<JinxChipTag>() == null) { i.AddComponent<JinxChipTag>(); } };
            }

            ChipSpray = FxKit.Projectile("ModJinxChipSpray", "DFX_skelMageNewProjectile", "FxJinxChip", "Fly", speed: 190f, life: 0.8f, damage: 1.0f, knock: 0.4f, accel: 0f, speedMax: 0f, rotate: false, destroyOnHit: true);

            // Inert pot using the Land and Tick clips. PotBurst and PotBust use the same FxJinxPot
            // sheet and the 17, 18 anchor, so all three line up in place.
            Pot = FxKit.Inert("ModJinxPot", "FxJinxPot", "Land", true, 0f, null, "Tick", 8);
            if (Pot != null)
            {
                Strike.ArtAt(Pot, "FxJinxPot", 17, 18);
                // The component is added only when absent. Unlike FateMark and TrapCard, no Arm
                // call follows.
                FxFactory.OnSpawn[Pot] = (i) => { if (i.GetComponent<JinxPotFx>() == null) { i.AddComponent<JinxPotFx>(); } };
            }

            PotBurst = FxKit.Visual("ModJinxPotBurst", "FxJinxPot", "Burst");
            if (PotBurst != null)
            {
                Strike.ArtAt(PotBurst, "FxJinxPot", 17, 18);
            }

            PotBust = FxKit.Visual("ModJinxPotBust", "FxJinxPot", "Bust");
            if (PotBust != null)
            {
                Strike.ArtAt(PotBust, "FxJinxPot", 17, 18);
            }

            Sabre = GodsBArc.Swipe("ModJinxSabre", "OrcSwipe", "FxJinxSabre", "Play", 9, 14, 1.2f, 0.8f, null, 1f, -1f, 0);
            Crunch = FxKit.TimedHit("ModJinxCrunch", "skydropExplode", "FxJinxCrunch", "Play", 0, 1, 0.6f, 0.2f, null, 1.0f, rate: 0f, colliderScale: 1.0f, durations: new[] { 0.05f, 0.06f, 0.07f, 0.08f, 0.1f });
            Ground(Crunch, "FxJinxCrunch", 17, 21, 14, 10);

            PuppetJab = AimedMelee.Rotating(FxKit.BodyHit("ModPuppetJab", 1.1f, rate: 0f, knock: 0.8f, life: 0.15f));
            Strike.HitBox(PuppetJab, 16, 14);

            StringBead = Loop("ModJinxStringBead", "FxJinxStrung", "Bead");
            if (StringBead != null)
            {
                Strike.ArtAt(StringBead, "FxJinxStrung", 5, 8);
            }

            EyeOrb = FxKit.Projectile("ModJinxEyeOrb", "DFX_skelMageNewProjectile", "FxJinxEyeOrb", "Fly", speed: 150f, life: 1.2f, damage: 1.1f, knock: 0.4f, accel: 0f, speedMax: 0f, rotate: true, destroyOnHit: true);

            // Reuses the EyeOrb sheet with its Ghost clip. It does not get destroyed on hit and
            // has a shorter life of 0.9 against 1.2.
            OmenOrb = FxKit.Projectile("ModJinxOmenOrb", "DFX_skelMageNewProjectile", "FxJinxEyeOrb", "Ghost", speed: 150f, life: 0.9f, damage: 0f, knock: 0f, accel: 0f, speedMax: 0f, rotate: true, destroyOnHit: false);
            if (OmenOrb != null)
            {
                // Damage is zeroed again on the damage component, alongside the zero passed to
                // Projectile.
                FxFactory.SetDamage(OmenOrb, damage: 0f);
            }

            OracleGhost = FxKit.Visual("ModJinxOracleGhost", "FxJinxOracleGhost", "Act");
            // The anchor is derived from the sheet's cell size. For a 32-by-48 cell the ArtAt
            // point would be 16, 46: half the width and two above the bottom. This is skipped if
            // either the template or the sheet is missing.
            var oracle = SpriteSheets.Get("FxJinxOracleGhost");
            if (OracleGhost != null && oracle != null)
            {
                Strike.ArtAt(OracleGhost, "FxJinxOracleGhost", oracle.manifest.cellW / 2, oracle.manifest.cellH - 2);
            }

            BanditSlam = AimedMelee.Rotating(FxKit.BodyHit("ModBanditSlam", 1.4f, rate: 0f, knock: 1.4f, life: 0.15f));
            Strike.HitBox(BanditSlam, 16, 12);

            Coin = FxKit.Projectile("ModJackpotCoin", "DFX_skelMageNewProjectile", "FxCoin", "Fly", speed: 190f, life: 0.9f, damage: 0.6f, knock: 0.3f, accel: 0f, speedMax: 0f, rotate: false, destroyOnHit: true);

            Reels = new GameObject[4];
            var reelNames = new[] { "Cherry", "Bell", "Skull", "Seven" };
            for (var i = 0; i < 4; i++)
            {
                Reels[i] = FxKit.Visual("ModReel" + reelNames[i], "FxReel", reelNames[i]);
            }

            // This step needs BuildShared to have run, because the SetEffect and SetContacts calls
            // below reference ConfettiPop and Confetti.
            JuggleBall = FxKit.Projectile("ModJuggleBall", "webBall", "FxJuggleBall", "Fly", speed: 170f, life: 0.9f, damage: 0.9f, knock: 0.8f, accel: 25f, speedMax: 10f, rotate: false, destroyOnHit: true);
            if (JuggleBall != null)
            {
                // destroyAfter 0.9 matches the projectile's 0.9 life. ConfettiPop is named as the
                // object to spawn on destroy.
                FxFactory.SetEffect(JuggleBall, destroyOnAnimEnd: false, destroyAfter: 0.9f, offsetX: 0f, offsetY: 0f, spawnOnDestroy: ConfettiPop, alsoSpawn: null, freeRotate: false);
                // Registers Confetti as the contact effect, with the two boolean flags set to true
                // and false.
                FxFactory.SetContacts(JuggleBall, true, Confetti, false);
                Strike.ArtAt(JuggleBall, "FxJuggleBall", 10, 30);
            }

            MarotteBash = AimedMelee.Rotating(FxKit.BodyHit("ModJinxMarotteBash", 1.5f, rate: 0f, knock: 1.6f, life: 0.15f));
            Strike.HitBox(MarotteBash, 14, 14);

            TaDa = FxKit.TimedHit("ModJinxTaDa", "skydropExplode", "FxJinxTaDa", "Play", 1, 3, 0.8f, 1.0f, null, 1.0f, rate: 0f, colliderScale: 1.0f, durations: new[] { 0.04f, 0.05f, 0.06f, 0.08f, 0.1f, 0.12f });
            Ground(TaDa, "FxJinxTaDa", 26, 18, 44, 20);

            // Same swipe frame arguments (9, 14) as Lash and Sabre. The last of the three adds
            // bleed with a 0.25 chance.
            ChimeraMaul = GodsBArc.Swipe("ModChimeraMaul", "OrcSwipe", "FxJinxMaul", "Play", 9, 14, 1.4f, 1f, bleed, 0.25f, -1f, 0);

            // One of the few templates with a nonzero rate (0.45). It has eight duration values,
            // and the six from the third onward hold at 0.2.
            FireRing = FxKit.TimedHit("ModFireRing", "skydropExplode", "FxFireRing", "Play", 1, 7, 0.7f, 0.4f, onFire, 0.4f, rate: 0.45f, colliderScale: 1f, durations: new[] { 0.06f, 0.08f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f });
            Ground(FireRing, "FxFireRing", 18, 15, 30, 12);

            // Rate 1.0 and eight durations, with a small ground footprint of 10 by 6 anchored at
            // 7, 9.
            Pawprint = FxKit.TimedHit("ModJinxPawprint", "skydropExplode", "FxJinxPawprint", "Play", 1, 7, 0.5f, 0.05f, null, 1.0f, rate: 1.0f, colliderScale: 1f, durations: new[] { 0.05f, 0.08f, 0.3f, 0.3f, 0.3f, 0.3f, 0.4f, 0.2f });
            Ground(Pawprint, "FxJinxPawprint", 7, 9, 10, 6);
        }

        /// <summary>
        /// Builds the overlay indicators. All of them are created through ModStatus.Indicator with
        /// facing 1.
        /// </summary>
        private static void BuildIndicators()
        {
            // Index 0 shows clip One, index 1 Two and index 2 Three.
            Wind = new[]
            {
                ModStatus.Indicator("ModJinxWind1", "FxJinxWind", "One", facing: 1f),
                ModStatus.Indicator("ModJinxWind2", "FxJinxWind", "Two", facing: 1f),
                ModStatus.Indicator("ModJinxWind3", "FxJinxWind", "Three", facing: 1f),
            };
            AceReady = ModStatus.Indicator("ModJinxAceReady", "FxJinxAce", "Over", facing: 1f);
            Lucky = ModStatus.Indicator("ModJinxLucky", "FxJinxLucky", "Loop", facing: 1f);
            Strung = ModStatus.Indicator("ModJinxStrung", "FxJinxStrung", "Cross", facing: 1f);
            // Loaded is numbered from one: index i uses clip P(i+1), so Loaded[0] shows P1 and
            // Loaded[5] shows P6.
            Loaded = new StatusOverlayDef[6];
            for (var i = 0; i < 6; i++)
            {
                Loaded[i] = ModStatus.Indicator("ModJinxLoaded" + (i + 1), "FxJinxLoadedPips", "P" + (i + 1), facing: 1f);
            }

            // Stake is numbered from zero, unlike Loaded: index i uses clip Pi and name
            // ModJinxStakei. That runs from P0 at Stake[0] to P6 at Stake[6].
            Stake = new StatusOverlayDef[7];
            for (var i = 0; i < 7; i++)
            {
                Stake[i] = ModStatus.Indicator("ModJinxStake" + i, "FxJinxStake", "P" + i, facing: 1f);
            }
        }
    }
}
