/*
 * Builds and holds the effect templates for the Sylvene creatures: seeds, bursts, clouds, patches,
 * projectiles and melee hit areas, each given damage, knockback, a status and a hit area. Build
 * fills the static fields in a fixed order. Many templates are passed by value into later ones,
 * such as the spike a runner drops, the seed a projectile plants where it ends, or the emitter a
 * lob hands off to. Several templates depend on a sprite sheet or a cloned vanilla object and stay
 * null when that is missing; the helpers then skip their setup. Behaviour beyond the template
 * itself is attached through FxFactory.OnSpawn hooks, which reuse or add a component on each
 * spawned instance and set its fields.
 */
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Sylvene
{
    /// <summary>
    /// Every field here is shared static state and is null, or for the arrays holds nulls, until
    /// Build has run, so Build must come before any reader.
    /// </summary>
    public static class SylveneFx
    {
        /// <summary>How long a planted seed takes to grow, and how near something must come to set it off.</summary>
        public const float GrowTime = 2.5f;
        /// <summary>
        /// Grow time handed to SeedFast's instances, shorter than the 2.5 that Seed gets.
        /// </summary>
        public const float FastGrowTime = 1.5f;
        /// <summary>
        /// Copied onto each seed's SeedFx on spawn and also used as RootSpike's ground width, so
        /// changing it changes both.
        /// </summary>
        public const float TriggerRadius = 20f;

        // Planting.
        public static GameObject Seed;
        /// <summary>
        /// Seed and SeedFast are the only two templates IsSeed recognises.
        /// </summary>
        public static GameObject SeedFast;
        /// <summary>
        /// PodBurstBig is also what PodSling plants where it ends, so it has to exist before
        /// PodSling is built.
        /// </summary>
        public static GameObject PodBurst;
        public static GameObject PodBurstBig;

        // Roots.
        public static GameObject RootSpike;
        /// <summary>
        /// Made by Runner, which hands the current RootSpike into the runner's motion, so RootSpike
        /// must be built before any runner.
        /// </summary>
        public static GameObject RootRunner;

        public static GameObject ThornPatch;
        public static GameObject Maggots;

        public static GameObject SporePuff;
        public static GameObject SproutPuff;
        public static GameObject TendMote;
        public static GameObject ThornLash;

        public static GameObject TaprootRunner;

        // A glob that plants a seed where it lands.
        public static GameObject SpitGlob;
        public static GameObject DivePuff;

        public static GameObject HuskClub;
        public static GameObject ShakeRing;
        public static GameObject BelchCloud;

        public static GameObject PollenLance;
        public static GameObject LanceBloom;

        public static GameObject ThornSwipeA;
        public static GameObject ThornSwipeB;
        public static GameObject SweepPatch;
        public static GameObject OvergrowPatch;

        // Strangler.
        public static GameObject StranglerBite;
        public static GameObject LassoLash;
        public static GameObject PodSling;
        public static GameObject SeedSling;

        // Gallwing.
        public static GameObject GallNeedle;
        public static GameObject NeedlePlain;
        public static GameObject WaspDash;
        public static GameObject BileDrop;
        public static GameObject BileSpray;
        public static GameObject BileLob;
        public static GameObject BileHit;
        public static GameObject BilePuddle;

        // Behemoth.
        public static GameObject BehemothGore;
        public static GameObject BehemothRam;

        // The bush that drags.
        public static GameObject Bush;
        public static GameObject BushSwing;
        public static GameObject BushSwingBig;

        /// <summary>
        /// The array references never change; BuildFinals fills slots 0 to 3, one per
        /// ChampionLance.LanceLength(n).
        /// </summary>
        public static readonly GameObject[] Lance = new GameObject[4];
        public static readonly GameObject[] Lunge = new GameObject[4];
        public static GameObject LanceTrim;

        // The Wheelpuff.
        public static GameObject PuffRing;
        public static GameObject PuffLand;
        public static GameObject PuffRoll;
        public static GameObject PuffWall;

        // The spine volley.
        public static GameObject Spine;

        // Stalkers.
        public static GameObject SporeSpine;
        public static GameObject StalkBurst;

        // Shamblers.
        public static GameObject ShamblerBurst;

        public static GameObject RootEruption;

        public static GameObject SproutRise;
        public static GameObject Wisp;

        public static GameObject Berry;
        public static GameObject BerrySmall;
        public static GameObject BerrySplit;
        public static GameObject BerryPop;
        public static GameObject Shimmer;

        public static GameObject PollenDart;
        public static GameObject PollenCloud;

        public static GameObject SeedShot;
        public static GameObject StrafeNeedle;
        public static GameObject FurrowVine;

        public static GameObject LilyBite;
        public static GameObject RotCloud;

        public static GameObject WyrmFront;
        public static GameObject WyrmBack;
        public static GameObject Thorn;

        public static GameObject Bladder;
        public static GameObject GasPuff;
        public static GameObject GasTile;
        public static GameObject BladderBurst;
        public static GameObject QueenStab;
        public static GameObject QueenDive;
        public static GameObject QueenSiphon;
        public static GameObject DroneRing;

        public static StatusOverlayDef GraftInd;
        public static GameObject SproutSpawner;
        public static StatusOverlayDef StalkInd;
        public static StatusOverlayDef DustInd;
        public static StatusOverlayDef SpoiledInd;
        public static GameObject ShamblerSpawner;

        /// <summary>
        /// Both clips are cut from the FxSylBush sheet in BuildFinals and stay null when that sheet
        /// is missing.
        /// </summary>
        public static exSpriteAnimClip BushDrag;
        public static exSpriteAnimClip BushTaut;
        public static GameObject Constrict;

        public static bool IsSeed(GameObject t)
        {
            // Compares by reference against the two seed templates only. A null argument gives
            // false, and before Build both fields are null, so any non-null t also gives false.
            return t != null && (t == Seed || t == SeedFast);
        }

        /// <summary>
        /// Builds every template in dependency order; the closing log line is reached only if
        /// nothing above throws.
        /// </summary>
        public static void Build()
        {
            // The statuses are looked up by name once and passed to BuildFinals, so both halves
            // work with the same status objects.
            var poison = FxFactory.GetStatus("StatusPoisoned");
            var bleed = FxFactory.GetStatus("StatusBleeding");
            var stuck = FxFactory.GetStatus("StatusStuckToFloor");

            PodBurst = FxKit.TimedHit("ModPodBurst", "skydropExplode", "FxSeed", "Burst", 1, 4, 0.75f, 0.6f, poison, 1f, 0f, 0.8f);
            // Each TimedHit in this file is followed by Strike.Ground with the same art name to
            // size its ground hit area; PodBurst reuses the FxSeed art here.
            Strike.Ground(PodBurst, "FxSeed", 10, 16, 26f, 12f);
            PodBurstBig = FxKit.TimedHit("ModSylPodBurst", "skydropExplode", "FxSylPodBurst", "Play", 2, 5, 0.75f, 0.6f, poison, 1f);
            Strike.Ground(PodBurstBig, "FxSylPodBurst", 21, 16, 34f, 16f);

            // Seeds come after the pod bursts but before anything that plants them. Plants
            // captures the field's value at call time, so a seed built later would reach Plants as
            // null and no hook would be set.
            Seed = MakeSeed("ModSeed", "FxSeed", GrowTime);
            SeedFast = MakeSeed("ModSylSeedFast", "FxSylSeedFast", FastGrowTime);

            // Must exist before either Runner call, since Runner reads RootSpike when it sets up
            // the runner's motion.
            RootSpike = FxKit.TimedHit("ModRootSpike", "skydropExplode", "FxRootLine", "Play",
                3, 5, 0.5f, 0.2f, stuck, 1f, 0f, 0.45f, null, true);
            // The ground width reuses TriggerRadius, 20.
            Strike.Ground(RootSpike, "FxRootLine", 15, 11, TriggerRadius, 8f);

            // Gets the RootSpike built just above.
            RootRunner = Runner("ModRootRunner");

            ThornPatch = FxKit.TimedHit("ModThornPatch", "SkMageSlimeEffect", "FxThornPatch", "Life",
                3, 21, 0.5f, 0.05f, bleed, 0.3f, 0.6f, 1f);
            Strike.Ground(ThornPatch, "FxThornPatch", 13, 5, 18f, 7f);

            Maggots = FxKit.Projectile("ModMaggotSwarm", "DFX_PriestessRune", "FxMaggots", "Fly",
                40f, 3.5f, 0.5f, 0.15f, poison, 0.3f, 40f, 100f, false, false);
            // Damage is set a second time, only when creation succeeded, with a second set of
            // arguments.
            if (Maggots != null)
                FxFactory.SetDamage(Maggots, 0.5f, 0.45f, 0.1f, poison, 0.3f, -1f, true, null, true);

            // SporePuff must precede LanceBloom, which plants it where it ends.
            SporePuff = FxKit.Cloud("ModSporePuff", "FxSporeCloud", "Play",
                70f, 0.6f, 0.5f, poison, 0.6f, 0.08f, 0.1f, 0.11f, 0.11f, 0.12f, 0.12f);
            Strike.Collider(SporePuff, 16f, 14f);
            SproutPuff = FxKit.Cloud("ModSproutPuff", "FxSylSproutPuff", "Play",
                50f, 0.35f, 0.5f, poison, 0.35f);
            Strike.Collider(SproutPuff, 11f, 10f);
            TendMote = FxKit.Visual("ModSylTendMote", "FxSylTendMote", "Play");

            // The body hit is wrapped by AimedMelee.Rotating before its hit box is sized; the
            // melee hits below follow the same pattern.
            ThornLash = AimedMelee.Rotating(FxKit.BodyHit("ModThornLash", 0.7f, 0f, 0.5f, 0.2f, bleed, 0.25f));
            Strike.HitBox(ThornLash, 22f, 14f);

            // A second runner from the same helper, which also plants a Seed where it ends, with
            // skipOnHero false.
            TaprootRunner = Runner("ModSylTaproot");
            Plants(TaprootRunner, Seed, false);

            SpitGlob = FxKit.Projectile("ModSylSpit", "DFX_skelMageNewProjectile", "FxPoisonGlob", "Fly",
                170f, 0.55f, 0.6f, 0.3f, poison, 0.5f, 0f, 0f, true, true);
            Strike.Collider(SpitGlob, 7f, 7f);
            // SpitGlob is the only template here passed true for skipOnHero.
            Plants(SpitGlob, Seed, true);

            DivePuff = FxKit.TimedHit("ModSylDivePuff", "skydropExplode", "FxSporeCloud", "Play",
                0, 3, 0.8f, 0.3f, poison, 1f);
            Strike.Ground(DivePuff, "FxSporeCloud", 10, 8, 18f, 12f);

            HuskClub = AimedMelee.Rotating(FxKit.BodyHit("ModHuskClub", 1.1f, 0f, 0.9f, 0.15f, poison, 0.3f));
            Strike.HitBox(HuskClub, 14f, 12f);
            ShakeRing = FxKit.Visual("ModSylShakeRing", "FxSylShakeRing", "Play");
            Strike.ArtAt(ShakeRing, "FxSylShakeRing", 20, 8);

            BelchCloud = FxKit.Cloud("ModSylBelchCloud", "FxSporeCloud", "Play",
                90f, 0.9f, 0.8f, poison, 1f, 0.08f, 0.1f, 0.12f, 0.14f, 0.16f, 0.16f);
            Strike.Collider(BelchCloud, 16f, 14f);

            PollenLance = FxKit.Projectile("ModPollenLance", "DFX_skelMageNewProjectile", "FxPollen", "Fly",
                280f, 0.8f, 0.9f, 0.4f, poison, 0.25f, 0f, 0f, true, false);
            if (PollenLance != null)
                FxFactory.SetDamage(PollenLance, 0.9f, 0.3f, 0.4f, poison, 0.25f, -1f, true, null, true);
            // Matches PollenLance except for its second argument, 0.55 instead of 0.8, and the
            // SporePuff it plants on end.
            LanceBloom = FxKit.Projectile("ModPollenLanceBloom", "DFX_skelMageNewProjectile", "FxPollen", "Fly",
                280f, 0.55f, 0.9f, 0.4f, poison, 0.25f, 0f, 0f, true, false);
            if (LanceBloom != null)
                FxFactory.SetDamage(LanceBloom, 0.9f, 0.3f, 0.4f, poison, 0.25f, -1f, true, null, true);
            Plants(LanceBloom, SporePuff, false);

            GraftInd = ModStatus.Indicator("ModSylGraftInd", "FxSylGraftPod", "Loop", 1f, OverlayAt.Body);

            // Two swings: a slash and an upslash.
            ThornSwipeA = AimedMelee.Rotating(GodsBArc.Swipe("ModThornSwipeA", "OrcSwipe", "FxSylThornSweep", "Slash", 9, 21, 0.9f, 0.6f, bleed, 0.25f, -1, 0));
            ThornSwipeB = AimedMelee.Rotating(GodsBArc.Swipe("ModThornSwipeB", "OrcSwipe2", "FxSylThornSweep", "Upslash", 9, 21, 1f, 0.8f, bleed, 0.25f, -1, 0));
            Strike.Collider(ThornSwipeB, 18.82f, 13.51f, 9f);

            // Both patches use a wither clip, so their damage stops once Wither begins.
            // OvergrowPatch differs only in damage 0.8 against 0.3, knock 0.3 against 0.05, chance
            // 0.4 against 0.6 and rate 0.8 against 0.6.
            SweepPatch = Lingering("ModSylSweepPatch", "SkMageSlimeEffect", "FxSylThornPatch", "Rise", "Life", 4,
                "Wither", 0.3f, 0.05f, bleed, 0.6f, 0.6f, 11, 10, 16f, 7f);
            OvergrowPatch = Lingering("ModSylOvergrowPatch", "SkMageSlimeEffect", "FxSylThornPatch", "Rise", "Life", 4,
                "Wither", 0.8f, 0.3f, bleed, 0.4f, 0.8f, 11, 10, 16f, 7f);

            // The Strangler.
            StranglerBite = AimedMelee.Rotating(FxKit.BodyHit("ModSylStranglerBite", 1f, 0f, 0.5f, 0.12f, poison, 0.25f));
            Strike.HitBox(StranglerBite, 14f, 12f);
            // Applies ModStatus.Root instead of one of the three looked-up statuses, at chance 1f,
            // over a larger box than the bite.
            Constrict = AimedMelee.Rotating(FxKit.BodyHit("ModSylConstrict", 1.3f, 0f, 0.2f, 0.12f, ModStatus.Root, 1f));
            Strike.HitBox(Constrict, 20f, 18f);

            LassoLash = FxKit.Projectile("ModSylLasso", "DFX_skelMageNewProjectile", "FxSylLasso", "Fly",
                220f, 0.28f, 1f, 0.5f, null, 1f, 0f, 0f, true, true);
            Strike.Collider(LassoLash, 10f, 8f);

            PodSling = FxKit.Projectile("ModSylPodSling", "DFX_skelMageNewProjectile", "FxSylPodSling", "Fly",
                190f, 0.6f, 0.4f, 0.2f, null, 1f, 0f, 0f, false, true);
            Strike.Collider(PodSling, 8f, 8f);
            // Needs PodBurstBig from the top of Build.
            Plants(PodSling, PodBurstBig, false);

            SeedSling = FxKit.Projectile("ModSylSeedSling", "DFX_skelMageNewProjectile", "FxSylSeedShot", "Fly",
                190f, 0.6f, 0.01f, 0f, null, 1f, 0f, 0f, true, true);
            // The extra setup runs only when creation succeeded, and Plants below also returns
            // early on null, so a missing SeedSling skips all three steps.
            if (SeedSling != null)
            {
                // Contacts off.
                FxFactory.SetContacts(SeedSling, false, null, false);
                Strike.Collider(SeedSling, 4f, 4f);
            }
            Plants(SeedSling, Seed, false);
            GallNeedle = FxKit.Projectile("ModGallNeedle", "DFX_skelMageNewProjectile", "FxGallNeedle", "Fly",
                230f, 0.5f, 0.8f, 0.3f, poison, 0.3f, 0f, 0f, true, true);
            Strike.Collider(GallNeedle, 10f, 6f);
            // GallNeedle plants SeedFast; NeedlePlain below uses the same art and speed with a
            // lower damage argument, 0.6, and plants nothing.
            Plants(GallNeedle, SeedFast, false);
            NeedlePlain = FxKit.Projectile("ModGallNeedlePlain", "DFX_skelMageNewProjectile", "FxGallNeedle", "Fly",
                230f, 0.5f, 0.6f, 0.3f, poison, 0.3f, 0f, 0f, true, true);
            Strike.Collider(NeedlePlain, 10f, 6f);

            WaspDash = AimedMelee.Rotating(FxKit.BodyHit("ModWaspDash", 0.9f, 0.3f, 0.6f, 0.4f, poison, 0.25f));
            Strike.HitBox(WaspDash, 16f, 12f);

            BileDrop = FxKit.Projectile("ModSylBileDrop", "DFX_skelMageNewProjectile", "FxSylBileDrop", "Fly",
                190f, 0.32f, 0.8f, 0.2f, poison, 0.4f, 0f, 0f, true, true);
            Strike.Collider(BileDrop, 7f, 7f);
            // BileSpray is built over BileDrop, so BileDrop must exist first, and BileLob below in
            // turn depends on BileSpray.
            BileSpray = FxKit.Emitter("ModSylBileSpray", BileDrop, 5);
            BileLob = FxKit.Projectile("ModSylBileLob", "DFX_skelMageNewProjectile", "FxSylBileDrop", "Fly",
                150f, 0.5f, 1.2f, 0.6f, poison, 0.6f, 0f, 0f, true, true);
            if (BileLob != null)
            {
                // Doubles the lob's size in x and y and leaves z at 1.
                BileLob.transform.localScale = new Vector3(2f, 2f, 1f);
                Strike.Collider(BileLob, 7f, 7f);
                // BileSpray is passed to both SetEffect and SetContacts, the same pairing Berry
                // uses with BerrySplit.
                FxFactory.SetEffect(BileLob, false, 0.5f, 0f, 0f, BileSpray, null, null, null, true);
                FxFactory.SetContacts(BileLob, true, BileSpray, false);
            }
            BileHit = FxKit.TimedHit("ModSylBileHit", "skydropExplode", "FxSylBileSplash", "Play",
                0, 3, 0.35f, 0.1f, poison, 0.6f, 0f, 1f);
            Strike.Ground(BileHit, "FxSylBileSplash", 13, 10, 14f, 8f);
            BilePuddle = FxKit.Visual("ModSylBilePuddle", "FxSylBilePuddle", "Life", true, 4f);
            if (BilePuddle != null)
            {
                Strike.ArtAt(BilePuddle, "FxSylBilePuddle", 12, 7);
                // On every spawn the puddle reuses a BilePuddleFx it already carries or adds one,
                // then enables it, so a reused instance is switched back on.
                FxFactory.OnSpawn[BilePuddle] = delegate(GameObject i)
                {
                    var d = i.GetComponent<BilePuddleFx>() ?? i.AddComponent<BilePuddleFx>();
                    d.enabled = true;
                };
            }
            SpoiledInd = ModStatus.Indicator("ModSylSpoiledInd", "FxSylSpoiled", "Loop", -2f, OverlayAt.Feet);

            // BuildFinals gets the statuses fetched above rather than fetching them again.
            BuildFinals(poison, bleed, stuck);
            Plugin.Log.LogInfo("Sylvene FX templates built");
        }

        /// <summary>
        /// The second half of Build, called only from it; the same ordering rule holds here, for
        /// example BerrySmall before BerrySplit before Berry.
        /// </summary>
        private static void BuildFinals(Status poison, Status bleed, Status stuck)
        {
            BehemothGore = AimedMelee.Rotating(GodsBArc.Swipe("ModBehemothGore",
                "OrcSwipe", "FxSylTuskHook", "Play", 9, 19, 1.4f, 1.2f, bleed, 0.3f, -1, 0));
            BehemothRam = AimedMelee.Rotating(FxKit.BodyHit("ModBehemothRam", 1.2f, 0.4f, 1.6f, 0.45f, bleed, 0.3f));
            Strike.HitBox(BehemothRam, 30f, 16f);

            // Bush and its two clips are made only when the FxSylBush sheet exists; the bush
            // swings below are built either way.
            var bush = SpriteSheets.Get("FxSylBush");
            if (bush != null)
            {
                // Both clips loop; Bush starts on Drag, and BushTaut comes from the same sheet.
                BushDrag = new ClipBuilder(bush, "Drag", "ModSylBushDrag").Loop().Build();
                BushTaut = new ClipBuilder(bush, "Taut", "ModSylBushTaut").Loop().Build();
                Bush = FxFactory.Visual("ModSylBush", bush, BushDrag, true);
                FxFactory.SetEffect(Bush, false, 0f, 0f, 0f, null, null, false, null, false);
                Strike.ArtAt(Bush, "FxSylBush", 13, 22);
            }
            // BushSwing and BushSwingBig share art and a 44 by 22 ground area; the big one has
            // higher damage and knock, 1.2 each, and chance 0.5 against 0.4.
            BushSwing = FxKit.TimedHit("ModSylBushSwing", "skydropExplode", "FxSylBushSwing", "Play",
                1, 4, 1f, 1f, bleed, 0.4f, 0f, 1f, null, true);
            Strike.Ground(BushSwing, "FxSylBushSwing", 28, 22, 44f, 22f);
            BushSwingBig = FxKit.TimedHit("ModSylBushSwingBig", "skydropExplode", "FxSylBushSwing", "Play",
                1, 4, 1.2f, 1.2f, bleed, 0.5f, 0f, 1f, null, true);
            Strike.Ground(BushSwingBig, "FxSylBushSwing", 28, 22, 44f, 22f);

            // For each of the four lengths, Lance gets a box LanceLength(n) long and 10 high, and
            // Lunge one 6 longer and 12 high. If LanceLength(2) were 30, Lance[2] would be 30 by
            // 10 and Lunge[2] 36 by 12.
            for (int n = 0; n < 4; n++)
            {
                float rn = ChampionLance.LanceLength(n);
                // The index is appended to the name, so the four templates are ModSylLance0 to
                // ModSylLance3.
                Lance[n] = AimedMelee.Rotating(FxKit.BodyHit("ModSylLance" + n, 1.2f, 0f, 0.8f, 0.12f, bleed, 0.3f));
                Strike.HitBox(Lance[n], rn, 10f);
                Lunge[n] = AimedMelee.Rotating(FxKit.BodyHit("ModSylLunge" + n, FastGrowTime, 0f, 1.2f, 0.14f, bleed, 0.4f));
                Strike.HitBox(Lunge[n], rn + 6f, 12f);
            }
            LanceTrim = FxKit.Visual("ModSylLanceTrim", "FxSylLanceTrim", "Play");

            // Wheelpuff.
            PuffRing = FxKit.TimedHit("ModSylPuffRing", "skydropExplode", "FxSylPuffSlam", "Play",
                1, 5, 1.3f, 1.1f, poison, 0.3f, 0f, 1f);
            // PuffRing and PuffLand share art; PuffLand hits harder, with chance 1 against 0.3,
            // over a larger area, 64 by 26 against 58 by 24.
            Strike.Ground(PuffRing, "FxSylPuffSlam", 42, 23, 58f, 24f);
            PuffLand = FxKit.TimedHit("ModSylPuffLand", "skydropExplode", "FxSylPuffSlam", "Play",
                1, 5, 2f, 1.4f, poison, 1f, 0f, 1f);
            Strike.Ground(PuffLand, "FxSylPuffSlam", 42, 23, 64f, 26f);
            // Unlike the other body hits, PuffRoll and PuffWall are not wrapped in
            // AimedMelee.Rotating, and their hit boxes take two more arguments.
            PuffRoll = FxKit.BodyHit("ModSylPuffRoll", 0.5f, 0.3f, 0.8f, 0.45f, null, 1f);
            Strike.HitBox(PuffRoll, 32f, 22f, 0f, 11f);
            PuffWall = FxKit.BodyHit("ModSylPuffWall", 1f, 0f, 1.2f, 0.3f, null, 1f);
            Strike.HitBox(PuffWall, 26f, 20f, 0f, 12f);
            Spine = FxKit.Projectile("ModSylSpine", "DFX_skelMageNewProjectile", "FxSylSpine", "Fly",
                240f, 0.55f, 1.1f, 0.3f, poison, 0.3f, 0f, 0f, true, true);
            Strike.Collider(Spine, 10f, 5f);

            // No status is passed here, only chance 1f.
            SporeSpine = FxKit.Projectile("ModSylSporeSpine", "DFX_skelMageNewProjectile", "FxSylSpine", "Fly",
                210f, 0.7f, 0.5f, 0.2f, null, 1f, 0f, 0f, true, true);
            Strike.Collider(SporeSpine, 12f, 8f);
            StalkBurst = FxKit.TimedHit("ModSylStalkBurst", "skydropExplode", "FxSylPodBurst", "Play",
                2, 5, 1.2f, 0.8f, poison, 1f);
            Strike.Ground(StalkBurst, "FxSylPodBurst", 21, 16, 34f, 16f);
            StalkInd = ModStatus.Indicator("ModSylStalkInd", "FxSylStalk", "Loop", 1f, OverlayAt.Body);
            // The burst itself is inert; its spawn hook reuses or adds ScatterSeeds, sets count to
            // 3 and enables it on every spawn.
            ShamblerBurst = FxKit.Inert("ModSylShamblerBurst", "FxSylPodBurst", "Play", true, 0f, null, null, 1);
            if (ShamblerBurst != null)
                FxFactory.OnSpawn[ShamblerBurst] = delegate(GameObject i)
                {
                    var s = i.GetComponent<ScatterSeeds>() ?? i.AddComponent<ScatterSeeds>();
                    s.count = 3;
                    s.enabled = true;
                };
            // Uses the stuck status like RootSpike, and also passes a seven-value array.
            RootEruption = FxKit.TimedHit("ModRootEruption", "skydropExplode", "FxSylRootErupt", "Play",
                3, 5, 1f, 1f, stuck, 0.6f, 0f, 1f, new[] { 0.3f, 0.25f, 0.2f, 0.08f, 0.1f, 0.15f, 0.2f }, true);
            Strike.Ground(RootEruption, "FxSylRootErupt", 18, 13, 29f, 13f);
            SproutRise = FxKit.TimedHit("ModSylSproutRise", "skydropExplode", "FxSylSproutBurst", "Play",
                1, 3, 0.6f, 0.5f, null, 1f, 0f, 1f);
            Strike.Ground(SproutRise, "FxSylSproutBurst", 11, 12, 16f, 10f);
            Wisp = FxKit.Visual("ModSylWisp", "FxSylHuskWisp", "Fly", true, 2f);
            // Same reuse-or-add and enable pattern as the puddle, here for WispFx.
            if (Wisp != null)
                FxFactory.OnSpawn[Wisp] = delegate(GameObject i)
                {
                    var f = i.GetComponent<WispFx>() ?? i.AddComponent<WispFx>();
                    f.enabled = true;
                };

            // Berry hands off to BerrySplit, and BerrySplit is built over BerrySmall and is given
            // BerryPop, so the chain is built from the end backwards.
            BerryPop = FxKit.Visual("ModSylBerryPop", "FxSylBerryPop", "Play");
            Strike.ArtAt(BerryPop, "FxSylBerryPop", 10, 12);
            BerrySmall = FxKit.Projectile("ModSylBerrySmall", "DFX_skelMageNewProjectile", "FxSylBerrySmall", "Fly",
                150f, 0.35f, 1f, 0.2f, poison, 0.3f, 0f, 0f, true, true);
            Strike.Collider(BerrySmall, 6f, 6f);
            BerrySplit = FxKit.Emitter("ModSylBerrySplit", BerrySmall, 3);
            // The split is configured only when the emitter was created.
            if (BerrySplit != null)
                FxFactory.SetEffect(BerrySplit, false, 0.3f, 0f, 0f, null, BerryPop, null, null, false);
            Berry = FxKit.Projectile("ModSylBerry", "DFX_skelMageNewProjectile", "FxSylBerry", "Fly",
                170f, 0.6f, 1f, 0.3f, poison, 0.35f, 0f, 0f, true, true);
            if (Berry != null)
            {
                FxFactory.SetEffect(Berry, false, 0.6f, 0f, 0f, BerrySplit, null, null, null, true);
                FxFactory.SetContacts(Berry, true, BerrySplit, false);
                Strike.Collider(Berry, 8f, 8f);
            }

            Shimmer = FxKit.Visual("ModSylShimmer", "FxSylShimmer", "Loop", true);

            PollenDart = FxKit.Projectile("ModPollenDart", "DFX_skelMageNewProjectile", "FxPollenDart", "Fly",
                170f, 0.7f, 1f, 0.4f, poison, 0.25f, 0f, 0f, true, true);
            Strike.Collider(PollenDart, 8f, 8f);
            PollenCloud = FxKit.TimedHit("ModSylPollenCloud", "skydropExplode", "FxSylPollenCloud", "Play",
                1, 6, 0.3f, 0.1f, poison, 0.3f, 0.5f, 1f, null, true);
            Strike.Ground(PollenCloud, "FxSylPollenCloud", 28, 18, 46f, 14f);
            // Placed at the feet with -2f, the same values as SpoiledInd.
            DustInd = ModStatus.Indicator("ModSylDustInd", "FxSylDust", "Loop", -2f, OverlayAt.Feet);

            SeedShot = FxKit.Projectile("ModSylSeedShot", "DFX_skelMageNewProjectile", "FxSylSeedShot", "Fly",
                240f, 0.45f, 1f, 0.3f, null, 1f, 0f, 0f, true, true);
            Strike.Collider(SeedShot, 6f, 6f);
            // SeedShot and StrafeNeedle both plant a plain Seed where they end.
            Plants(SeedShot, Seed, false);
            StrafeNeedle = FxKit.Projectile("ModSylStrafeNeedle", "DFX_skelMageNewProjectile", "FxGallNeedle", "Fly",
                220f, 0.5f, 0.6f, 0.2f, null, 1f, 0f, 0f, true, true);
            Strike.Collider(StrafeNeedle, 10f, 6f);
            Plants(StrafeNeedle, Seed, false);
            // FurrowVine stays null when this sheet is missing.
            var vine = SpriteSheets.Get("FxSylFurrowVine");
            if (vine != null)
            {
                // The clip plays Grow once, then Loop with 60.
                FurrowVine = FxFactory.Visual("ModSylFurrowVine", vine, new ClipBuilder(vine, "Grow", "ModSylFurrowVineClip")
                    .Once().Then("Loop", 60).Build(), false);
                FxFactory.SetEffect(FurrowVine, true, 0f, 0f, 0f, null, null, false, null, true);
                Strike.ArtAt(FurrowVine, "FxSylFurrowVine", 7, 3);
            }

            LilyBite = AimedMelee.Rotating(FxKit.BodyHit("ModLilyBite", 1.3f, 0f, 0.8f, 0.12f, poison, 0.5f));
            Strike.HitBox(LilyBite, 16f, 14f);
            // The largest cloud here, with first argument 110 against SporePuff's 70 and
            // BelchCloud's 90.
            RotCloud = FxKit.Cloud("ModSylRotCloud", "FxSylRotCloud", "Play",
                110f, 1.2f, 1f, poison, 1f, 0.08f, 0.1f, 0.12f, 0.14f, 0.16f, 0.16f);
            Strike.Collider(RotCloud, 14f, 12f);

            // WyrmFront and WyrmBack have identical arguments but are separate templates under
            // their own names.
            WyrmFront = AimedMelee.Rotating(FxKit.BodyHit("ModSylWyrmFront", 1.2f, 0f, 1.4f, 0.12f, bleed, 0.25f));
            Strike.HitBox(WyrmFront, 16f, 14f);
            WyrmBack = AimedMelee.Rotating(FxKit.BodyHit("ModSylWyrmBack", 1.2f, 0f, 1.4f, 0.12f, bleed, 0.25f));
            Strike.HitBox(WyrmBack, 16f, 14f);
            Thorn = FxKit.Projectile("ModSylThorn", "DFX_skelMageNewProjectile", "FxSylThorn", "Fly",
                130f, 0.9f, 0.6f, 0.2f, bleed, 0.2f, 0f, 0f, true, true);
            Strike.Collider(Thorn, 8f, 8f);

            Bladder = FxKit.Visual("ModSylBladder", "FxSylBladder", "Hop", true, 3f);
            // Same reuse-or-add and enable pattern, for BladderFx.
            if (Bladder != null)
                FxFactory.OnSpawn[Bladder] = delegate(GameObject i)
                {
                    var b = i.GetComponent<BladderFx>() ?? i.AddComponent<BladderFx>();
                    b.enabled = true;
                };
            // No wither is given, so Lingering keeps the damage on until the clip's last frame.
            GasPuff = Lingering("ModSylGasPuff", "SkMageSlimeEffect", "FxSylGasPuff", "Play", "Life", 5,
                null, 0.3f, 0.05f, poison, 0.5f, 0.6f, 12, 12, 16f, 9f);
            // Starts on Rise instead of Play, with a smaller ground area than GasPuff.
            GasTile = Lingering("ModSylGasTile", "SkMageSlimeEffect", "FxSylGasTile", "Rise", "Life", 5,
                null, 0.3f, 0.05f, poison, 0.5f, 0.6f, 8, 9, 12f, 8f);
            BladderBurst = FxKit.TimedHit("ModSylBladderBurst", "skydropExplode", "FxSylBladderBurst", "Play",
                1, 4, 1.1f, 0.6f, poison, 1f, 0f, 1f);
            Strike.Ground(BladderBurst, "FxSylBladderBurst", 18, 16, 26f, 12f);

            QueenStab = AimedMelee.Rotating(FxKit.BodyHit("ModSylQueenStab", 1.2f, 0f, 0.5f, 0.12f, poison, 0.4f));
            Strike.HitBox(QueenStab, 16f, 12f);
            QueenSiphon = AimedMelee.Rotating(FxKit.BodyHit("ModSylQueenSiphon", 1.4f, 0f, 0.6f, 0.12f, poison, 0.6f));
            Strike.HitBox(QueenSiphon, 18f, 14f);
            QueenDive = AimedMelee.Rotating(FxKit.BodyHit("ModSylQueenDive", 1.4f, 0.5f, 0.8f, 0.4f, poison, 0.6f));
            Strike.HitBox(QueenDive, 18f, 14f);
            // The widest art area in the file, 54 by 28.
            DroneRing = FxKit.Visual("ModSylDroneRing", "FxSylDroneRing", "Play");
            Strike.ArtAt(DroneRing, "FxSylDroneRing", 54, 28);
        }

        private static GameObject MakeSeed(string name, string art, float grow)
        {
            // Creates the inert seed with a Life clip, Ripe and 30; returns null with no hook when
            // this fails.
            var s = FxKit.Inert(name, art, "Life", true, 0f, null, "Ripe", 30);
            if (s != null)
                FxFactory.OnSpawn[s] = delegate(GameObject i)
                {
                    // Reuses a SeedFx already on the instance or adds one, then re-enables it.
                    var f = i.GetComponent<SeedFx>() ?? i.AddComponent<SeedFx>();
                    f.enabled = true;
                    // The hook captures grow, so Seed's instances get 2.5 and SeedFast's 1.5,
                    // while every seed gets the same TriggerRadius of 20.
                    f.growTime = grow;
                    f.triggerRadius = TriggerRadius;
                };
            return s;
        }

        private static GameObject Runner(string name)
        {
            // Returns null when the WebDropper clone is unavailable; the runner field then stays
            // null and Plants skips it.
            var r = FxFactory.Clone("WebDropper", name);
            if (r == null) return null;
            FxFactory.SetEffect(r, false, 0.6f, 0f, 0f, null, null, null, null, true);
            // RootSpike is read here, at call time, and handed to the motion setup.
            FxFactory.SetMotion(r, 170f, 0f, 0f, RootSpike, 13f, 0f, true, -1f, true, -1f);
            return r;
        }

        /// <summary>Arms `what` to appear where this one ends, optionally skipping it
        /// when it ends on the hero.</summary>
        private static void Plants(GameObject tmpl, GameObject what, bool skipOnHero)
        {
            // Nothing is registered when either the template or what it plants is null.
            if (tmpl == null || what == null) return;
            // The hook runs for each spawned instance; what and skipOnHero are captured from this
            // call.
            FxFactory.OnSpawn[tmpl] = delegate(GameObject i)
            {
                // Reuses a PlantOnEnd the instance already carries or adds one, then resets its
                // fields and enables it.
                var p = i.GetComponent<PlantOnEnd>() ?? i.AddComponent<PlantOnEnd>();
                p.spawn = what;
                p.skipOnHero = skipOnHero;
                p.enabled = true;
            };
        }

        /// <summary>A patch that rises, loops its life clip, and optionally withers; it deals
        /// damage from its first frame until the wither (or its last frame) begins.</summary>
        private static GameObject Lingering(string name, string vanilla, string art, string rise, string life,
            int loops, string wither, float damage, float knock, Status status, float chance, float rate,
            int gx, int gy, float w, float h)
        {
            // Both the sheet and the vanilla clone must be present for the patch to be set up.
            var sheet = SpriteSheets.Get(art);
            var t = FxFactory.Clone(vanilla, name);
            // Returns the bare clone when the sheet is missing, or null when the clone failed,
            // with none of the setup below.
            if (t == null || sheet == null) return t;
            // Children of the vanilla clone are removed before it is reskinned.
            FxFactory.StripChildren(t);
            // The clip plays rise once, then life repeated loops times, then wither once when one
            // is given.
            var cb = new ClipBuilder(sheet, rise, name + "Clip").Once().Then(life, loops);
            if (wither != null) cb.Then(wither, 1);
            // With a wither, baseN is the first wither frame; without one, it is the last frame.
            // If the built clip held 29 frames and Wither had 6, damage would turn off at frame
            // 23.
            int baseN = cb.FrameCount - (wither != null ? sheet.Anim(wither).frames.Length : 1);
            // Damage turns on at frame 0 and off at baseN.
            cb.Ev(0, "AnimDamageOn").Ev(baseN, "AnimDamageOff");
            FxFactory.Reskin(t, cb.Build(), sheet);
            var s = t.GetComponent<exSprite>();
            // Anchors the sprite at its bottom centre with no offset, so the patch rises from its
            // spawn point.
            if (s != null) { s.anchor = exPlane.Anchor.BotCenter; s.offset = Vector2.zero; }
            FxFactory.SetEffect(t, true, 0f, 0f, 0f, null, null, false, null, false);
            // Each ParticleMotion on the clone has its trail object cleared and is disabled.
            foreach (var m in t.GetComponents<ParticleMotion>())
            {
                R.Set(m, "m_trailObject", null);
                m.enabled = false;
            }
            // Damage is applied after the reskin and effect setup, with the caller's damage, rate,
            // knock, status and chance.
            FxFactory.SetDamage(t, damage, rate, knock, status, chance, -1f, false, null, true);
            ImpactFx.Theme(t, art);
            // The ground hit area is sized from the caller's gx, gy, w and h, and tinting is then
            // turned off.
            Strike.Ground(t, art, gx, gy, w, h);
            FxKit.NoTint(t);
            return t;
        }
    }
}
