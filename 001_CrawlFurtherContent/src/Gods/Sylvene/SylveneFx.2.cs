/*
 * Builds the effect templates that Sylvene skills spawn and keeps each one in a public static
 * field: ground hits, clouds, projectiles, melee strikes, lingering patches, seeds and status
 * overlays. Build looks up the poison, bleed and floor-stick statuses, makes the first group of
 * templates, then passes the same statuses to BuildFinals for the final forms' effects. Private
 * helpers shape single templates. MakeSeed and the OnSpawn handlers attach and enable a behaviour
 * component on each spawned instance. Runner clones a base runner that carries RootSpike, Plants
 * sets what a template leaves where it ends, and Lingering rebuilds a cloned patch into a timed
 * damage area. Later templates take earlier ones as arguments, so the build order matters, and
 * every template field is null until Build has run.
 */
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Art;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Sylvene
{
    /// <summary>
    /// Owns every Sylvene effect: hits, clouds, projectiles, seeds that wait
    /// on the floor and patches that cling. Built once; every skill points at
    /// a template here rather than inlining its own.
    /// </summary>
    public static class SylveneFx
    {
        /// <summary>How long a waiting seed sits before it pops.</summary>
        public const float GrowTime = 2.5f;

        /// <summary>The quick grow.</summary>
        public const float FastGrowTime = 1.5f;

        /// <summary>How close something must come before a seed pops.</summary>
        public const float TriggerRadius = 20f;

        // ----- effects ----------------------------------------------------------

        /// <summary>A seed that waits, then pops.</summary>
        public static GameObject Seed;
        /// <summary>The same seed on the quick grow.</summary>
        public static GameObject SeedFast;

        /// <summary>The pod burst.</summary>
        public static GameObject PodBurst;
        /// <summary>A bigger pod burst.</summary>
        public static GameObject PodBurstBig;

        /// <summary>The root line's spike.</summary>
        public static GameObject RootSpike;
        /// <summary>The root line's runner.</summary>
        public static GameObject RootRunner;
        /// <summary>A lingering line of thorns that bleeds.</summary>
        public static GameObject ThornPatch;
        /// <summary>A poisoning maggot swarm.</summary>
        public static GameObject Maggots;
        /// <summary>A poison spore cloud.</summary>
        public static GameObject SporePuff;
        /// <summary>A thin poison cloud.</summary>
        public static GameObject SproutPuff;
        /// <summary>
        /// Like every template field here, these hold null until Build assigns them, so a skill
        /// that reads one before Build has run gets null.
        /// </summary>
        public static GameObject TendMote;
        public static GameObject ThornLash;
        /// <summary>
        /// TaprootRunner comes from Runner, so it carries RootSpike, and Plants also makes it leave
        /// Seed where it ends. SpitGlob plants Seed too, but it is the only template here that
        /// passes skipOnHero as true.
        /// </summary>
        public static GameObject TaprootRunner, SpitGlob, DivePuff;
        public static GameObject HuskClub;
        /// <summary>
        /// ShakeRing, like TendMote, is made with FxKit.Visual and is given no status, unlike the
        /// hit templates around it.
        /// </summary>
        public static GameObject ShakeRing;
        /// <summary>
        /// BelchCloud reuses SporePuff's FxSporeCloud art but passes larger numbers and its own
        /// six-entry float table to FxKit.Cloud.
        /// </summary>
        public static GameObject BelchCloud;
        public static GameObject PollenLance;
        /// <summary>Two swings for the blade's two strokes.</summary>
        public static GameObject ThornSwipeA, ThornSwipeB;
        /// <summary>
        /// Both patches come from Lingering with the same base, art and Rise/Life/Wither clips.
        /// They differ only in damage (0.3 against 0.8), knock, chance and rate.
        /// </summary>
        public static GameObject SweepPatch, OvergrowPatch;
        public static GameObject StranglerBite;
        public static GameObject LassoLash;
        /// <summary>
        /// PodSling plants PodBurstBig and SeedSling plants Seed, so both are built after those
        /// templates.
        /// </summary>
        public static GameObject PodSling, SeedSling;
        /// <summary>
        /// GallNeedle plants SeedFast, the seed that waits FastGrowTime instead of GrowTime.
        /// </summary>
        public static GameObject GallNeedle;
        public static GameObject WaspDash;
        /// <summary>
        /// BileDrop is the projectile and BileHit a ground hit. BilePuddle is a visual whose spawns
        /// each get an enabled BilePuddleFx.
        /// </summary>
        public static GameObject BileDrop, BileHit, BilePuddle;

        // ----- final forms ----------------------------------------------------

        /// <summary>The Behemoth's tearing slam.</summary>
        public static GameObject BehemothGore, BehemothRam;
        /// <summary>The Pillion's living bush. The visual has a Drag and a
        /// Taut clip.</summary>
        public static GameObject Bush, BushSwing;
        /// <summary>
        /// BushSwingBig shares BushSwing's art and ground numbers and differs only in the damage
        /// arguments passed to FxKit.TimedHit.
        /// </summary>
        public static GameObject BushSwingBig;
        public static GameObject LanceTrim;
        public static GameObject PuffRing;
        public static GameObject PuffLand;
        public static GameObject PuffWall;
        public static GameObject Spine;
        /// <summary>
        /// ShamblerBurst is made with FxKit.Inert. Each spawn gets a ScatterSeeds component set to
        /// a count of 3.
        /// </summary>
        public static GameObject ShamblerBurst;
        public static GameObject RootEruption;
        public static GameObject SproutRise;
        /// <summary>
        /// Each Wisp spawn gets an enabled WispFx component.
        /// </summary>
        public static GameObject Wisp;
        /// <summary>
        /// Berry, BerrySmall, BerrySplit and BerryPop form one chain. BuildFinals builds them from
        /// the end backwards so that each exists before the template that refers to it.
        /// </summary>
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
        /// <summary>
        /// The two Wyrm halves are built with identical body-hit numbers and hit boxes.
        /// </summary>
        public static GameObject WyrmFront, WyrmBack;
        public static GameObject Thorn;
        public static GameObject Bladder;
        /// <summary>
        /// Both gas templates come from Lingering with no wither clip, so their damage stays on
        /// until the last frame.
        /// </summary>
        public static GameObject GasPuff, GasTile;
        public static GameObject BladderBurst;
        public static GameObject QueenStab;
        public static GameObject QueenDive;
        /// <summary>
        /// DroneRing is a visual only, given the largest ArtAt numbers in this class (54, 28).
        /// </summary>
        public static GameObject DroneRing;

        // ----- lance strikes and bush clips -----------------------------------

        /// <summary>
        /// One lance strike and one lunge per lance length.
        /// </summary>
        public static readonly GameObject[] Lance = new GameObject[4];
        /// <summary>
        /// readonly fixes only the two array references. BuildFinals fills slots 0 to 3 in a loop
        /// bounded by 4, so the array length and that bound must change together.
        /// </summary>
        public static readonly GameObject[] Lunge = new GameObject[4];
        /// <summary>
        /// Both clips are set only when the FxSylBush sheet loads. If it does not, they stay null
        /// along with Bush.
        /// </summary>
        public static exSpriteAnimClip BushDrag, BushTaut;

        /// <summary>Overlay for the graft.</summary>
        public static StatusOverlayDef GraftInd;
        /// <summary>Overlay for stalking.</summary>
        public static StatusOverlayDef StalkInd;
        /// <summary>Overlay for dust.</summary>
        public static StatusOverlayDef DustInd;
        /// <summary>Overlay for spoiled.</summary>
        public static StatusOverlayDef SpoiledInd;

        /// <summary>True for both seed templates.</summary>
        public static bool IsSeed(GameObject t)
            => t != null && (t == Seed || t == SeedFast);

        /// <summary>
        /// Must run before any skill reads a field here. Each status is looked up once and shared
        /// by every template that applies it, and whatever GetStatus returns, null included, is
        /// passed along as is.
        /// </summary>
        public static void Build()
        {
            Status poison = FxFactory.GetStatus("StatusPoisoned");
            Status bleed = FxFactory.GetStatus("StatusBleeding");
            Status stuck = FxFactory.GetStatus("StatusStuckToFloor");

            // The pod bursts come first because PodSling plants PodBurstBig further down in this
            // method.
            PodBurst = FxKit.TimedHit("ModPodBurst", "skydropExplode", "FxSeed", "Burst",
                1, 4, 0.75f, 0.6f, poison, 1f, 0f, 0.8f);
            Strike.Ground(PodBurst, "FxSeed", 10, 16, 26f, 12f);
            PodBurstBig = FxKit.TimedHit("ModSylPodBurst", "skydropExplode", "FxSylPodBurst", "Play",
                2, 5, 0.75f, 0.6f, poison);
            Strike.Ground(PodBurstBig, "FxSylPodBurst", 21, 16, 34f, 16f);
            // The seeds must exist before the Plants calls below, and SeedFast before GallNeedle.
            // A null seed makes Plants return without attaching anything.
            Seed = MakeSeed("ModSeed", "FxSeed", GrowTime);
            SeedFast = MakeSeed("ModSylSeedFast", "FxSylSeedFast", FastGrowTime);

            // RootSpike is built before Runner is called because Runner reads this field for
            // SetMotion. If it were moved below, RootRunner and TaprootRunner would carry null.
            RootSpike = FxKit.TimedHit("ModRootSpike", "skydropExplode", "FxRootLine", "Play",
                3, 5, 0.5f, 0.2f, stuck, 1f, 0f, 0.45f, null, true);
            // TriggerRadius is also passed as one of the spike's ground dimensions, so changing
            // the seed radius changes this hit too.
            Strike.Ground(RootSpike, "FxRootLine", 15, 11, TriggerRadius, 8f);
            RootRunner = Runner("ModRootRunner");

            ThornPatch = FxKit.TimedHit("ModThornPatch", "SkMageSlimeEffect", "FxThornPatch", "Life",
                3, 21, 0.5f, 0.05f, bleed, 0.3f, 0.6f, 1f);
            Strike.Ground(ThornPatch, "FxThornPatch", 13, 5, 18f, 7f);

            Maggots = FxKit.Projectile("ModMaggotSwarm", "DFX_PriestessRune", "FxMaggots", "Fly",
                40f, 3.5f, 0.5f, 0.15f, poison, 0.3f, 40f, 100f,
                false, false);
            // The extra SetDamage call runs only when FxKit.Projectile returned an object.
            if (Maggots != null)
                FxFactory.SetDamage(Maggots, 0.5f, 0.45f, 0.1f, poison, 0.3f,
                    -1f, true, null, true);

            // SporePuff, BelchCloud and RotCloud each get a six-entry float table. SproutPuff
            // below gets an empty one.
            SporePuff = FxKit.Cloud("ModSporePuff", "FxSporeCloud", "Play", 70f, 0.6f, 0.5f, poison,
                0.6f, new float[] { 0.08f, 0.1f, 0.11f, 0.11f, 0.12f, 0.12f });
            Strike.Collider(SporePuff, 16f, 14f);
            SproutPuff = FxKit.Cloud("ModSproutPuff", "FxSylSproutPuff", "Play", 50f, 0.35f, 0.5f, poison,
                0.35f, new float[0]);
            Strike.Collider(SproutPuff, 11f, 10f);

            TendMote = FxKit.Visual("ModSylTendMote", "FxSylTendMote", "Play", dim: false);

            // Each melee body hit is wrapped by AimedMelee.Rotating before its hit box is set, the
            // same pattern every melee template here follows.
            ThornLash = AimedMelee.Rotating(FxKit.BodyHit("ModThornLash", 0.7f, 0f, 0.5f, 0.2f, bleed, 0.25f));
            Strike.HitBox(ThornLash, 22f, 14f);

            TaprootRunner = Runner("ModSylTaproot");
            // Plants is applied after Runner has set the motion, so the taproot both carries
            // RootSpike and plants Seed at its end.
            Plants(TaprootRunner, Seed);
            SpitGlob = FxKit.Projectile("ModSylSpit", "DFX_skelMageNewProjectile", "FxPoisonGlob", "Fly",
                170f, 0.55f, 0.6f, 0.3f, poison, 0.5f);
            Strike.Collider(SpitGlob, 7f, 7f);
            // The true here is the skipOnHero flag that Plants copies onto the PlantOnEnd
            // component.
            Plants(SpitGlob, Seed, true);

            DivePuff = FxKit.TimedHit("ModSylDivePuff", "skydropExplode", "FxSporeCloud", "Play",
                0, 3, 0.8f, 0.3f, poison);
            Strike.Ground(DivePuff, "FxSporeCloud", 10, 8, 18f, 12f);
            HuskClub = AimedMelee.Rotating(FxKit.BodyHit("ModHuskClub", 1.1f, 0f, 0.9f, 0.15f, poison, 0.3f));
            Strike.HitBox(HuskClub, 14f, 12f);
            ShakeRing = FxKit.Visual("ModSylShakeRing", "FxSylShakeRing", "Play", dim: false);
            Strike.ArtAt(ShakeRing, "FxSylShakeRing", 20, 8);
            BelchCloud = FxKit.Cloud("ModSylBelchCloud", "FxSporeCloud", "Play", 90f, 0.9f, 0.8f, poison, 1f,
                new float[] { 0.08f, 0.1f, 0.12f, 0.14f, 0.16f, 0.16f });
            Strike.Collider(BelchCloud, 16f, 14f);
            PollenLance = FxKit.Projectile("ModPollenLance", "DFX_skelMageNewProjectile", "FxPollen", "Fly",
                280f, 0.8f, 0.9f, 0.4f, poison, 0.25f, 0f, 0f, true, false);
            if (PollenLance != null)
                FxFactory.SetDamage(PollenLance, 0.9f, 0.3f, 0.4f, poison, 0.25f,
                    -1f, true, null, true);

            // GraftInd and StalkInd pass 1f where SpoiledInd and DustInd pass -2f together with
            // OverlayAt.Crown.
            GraftInd = ModStatus.Indicator("ModSylGraftInd", "FxSylGraftPod", "Loop", 1f);
            ThornSwipeA = AimedMelee.Rotating(GodsBArc.Swipe("ModThornSwipeA", "OrcSwipe", "FxSylThornSweep", "Slash",
                9, 21, 0.9f, 0.6f, bleed, 0.25f));
            ThornSwipeB = AimedMelee.Rotating(GodsBArc.Swipe("ModThornSwipeB", "OrcSwipe2", "FxSylThornSweep", "Upslash",
                9, 21, 1f, 0.8f, bleed, 0.25f));
            Strike.Collider(ThornSwipeB, 18.82f, 13.51f, 9f);
            // Arguments in order: name, base to clone, sheet, rise clip, life clip, four life
            // loops, wither clip, then damage, knock, status, chance, rate, two ground offsets and
            // the box size.
            SweepPatch = Lingering("ModSylSweepPatch", "SkMageSlimeEffect", "FxSylThornPatch", "Rise",
                "Life", 4, "Wither", 0.3f, 0.05f, bleed, 0.6f, 0.6f, 11, 10, 16f, 7f);
            OvergrowPatch = Lingering("ModSylOvergrowPatch", "SkMageSlimeEffect", "FxSylThornPatch", "Rise",
                "Life", 4, "Wither", 0.8f, 0.3f, bleed, 0.4f, 0.8f, 11, 10, 16f, 7f);

            StranglerBite = AimedMelee.Rotating(FxKit.BodyHit("ModSylStranglerBite", 1f, 0f, 0.5f, 0.12f, poison, 0.25f));
            Strike.HitBox(StranglerBite, 14f, 12f);
            LassoLash = FxKit.Projectile("ModSylLasso", "DFX_skelMageNewProjectile", "FxSylLasso", "Fly",
                220f, 0.28f, 1f, 0.5f);
            Strike.Collider(LassoLash, 10f, 8f);
            PodSling = FxKit.Projectile("ModSylPodSling", "DFX_skelMageNewProjectile", "FxSylPodSling", "Fly",
                190f, 0.6f, 0.4f, 0.2f, null, 1f, 0f, 0f, false);
            Strike.Collider(PodSling, 8f, 8f);
            Plants(PodSling, PodBurstBig);
            // SeedSling passes only 0.01 damage and no status.
            SeedSling = FxKit.Projectile("ModSylSeedSling", "DFX_skelMageNewProjectile", "FxSylSeedShot", "Fly",
                190f, 0.6f, 0.01f, 0f);
            if (SeedSling != null)
            {
                // SetContacts and the collider are applied only when the projectile exists. Plants
                // checks for null itself, so its call sits outside this block.
                FxFactory.SetContacts(SeedSling, false, null, false);
                Strike.Collider(SeedSling, 4f, 4f);
            }
            Plants(SeedSling, Seed);

            GallNeedle = FxKit.Projectile("ModGallNeedle", "DFX_skelMageNewProjectile", "FxGallNeedle", "Fly",
                230f, 0.5f, 0.8f, 0.3f, poison, 0.3f);
            Strike.Collider(GallNeedle, 10f, 6f);
            Plants(GallNeedle, SeedFast);

            WaspDash = AimedMelee.Rotating(FxKit.BodyHit("ModWaspDash", 0.9f, 0.3f, 0.6f, 0.4f, poison, 0.25f));
            Strike.HitBox(WaspDash, 16f, 12f);

            BileDrop = FxKit.Projectile("ModSylBileDrop", "DFX_skelMageNewProjectile", "FxSylBileDrop", "Fly",
                190f, 0.32f, 0.8f, 0.2f, poison, 0.4f);
            Strike.Collider(BileDrop, 7f, 7f);
            BileHit = FxKit.TimedHit("ModSylBileHit", "skydropExplode", "FxSylBileSplash", "Play",
                0, 3, 0.35f, 0.1f, poison, 0.6f);
            Strike.Ground(BileHit, "FxSylBileSplash", 13, 10, 14f, 8f);
            BilePuddle = FxKit.Visual("ModSylBilePuddle", "FxSylBilePuddle", "Life", true, 4f);
            if (BilePuddle != null)
            {
                Strike.ArtAt(BilePuddle, "FxSylBilePuddle", 12, 7);
                // The handler runs for every spawned puddle. It reuses a BilePuddleFx already on
                // the host or adds one, then enables it.
                FxFactory.OnSpawn[BilePuddle] = host =>
                {
                    BilePuddleFx pool = host.GetComponent<BilePuddleFx>()
                        ?? host.AddComponent<BilePuddleFx>();
                    pool.enabled = true;
                };
            }

            SpoiledInd = ModStatus.Indicator("ModSylSpoiledInd", "FxSylSpoiled", "Loop", -2f, OverlayAt.Crown);
            // BuildFinals runs last and gets the same three statuses, so the log line below prints
            // only after every template has been attempted.
            BuildFinals(poison, bleed, stuck);

            Plugin.Log.LogInfo("Sylvene FX templates built");
        }

        /// <summary>The final forms' effects.</summary>
        static void BuildFinals(Status poison, Status bleed, Status stuck)
        {
            // BehemothGore is a swipe made by GodsBArc.Swipe. BehemothRam is a body hit with the
            // widest hit box of the melee strikes outside the lance loop, 30 by 16.
            BehemothGore = AimedMelee.Rotating(GodsBArc.Swipe("ModBehemothGore", "OrcSwipe", "FxSylTuskHook", "Play",
                9, 19, 1.4f, 1.2f, bleed, 0.3f));
            BehemothRam = AimedMelee.Rotating(FxKit.BodyHit("ModBehemothRam", 1.2f, 0.4f, 1.6f, 0.45f, bleed, 0.3f));
            Strike.HitBox(BehemothRam, 30f, 16f);

            // Two clips over the one bush sheet, so the carrier can switch which
            // is showing without re-cutting a frame.
            SpriteSheet bush = SpriteSheets.Get("FxSylBush");
            // With no FxSylBush sheet, Bush, BushDrag and BushTaut all stay null. BushSwing below
            // is still built, because it uses its own art.
            if (bush != null)
            {
                // Both clips are cut from the one sheet and loop. Bush starts on BushDrag, and
                // BushTaut is kept in a field so a carrier can switch to it.
                BushDrag = new ClipBuilder(bush, "Drag", "ModSylBushDrag").Loop().Build();
                BushTaut = new ClipBuilder(bush, "Taut", "ModSylBushTaut").Loop().Build();
                Bush = FxFactory.Visual("ModSylBush", bush, BushDrag, dim: true);
                FxFactory.SetEffect(Bush, false, 0f, 0f, 0f, null, null, false, null, false);
                Strike.ArtAt(Bush, "FxSylBush", 13, 22);
            }
            BushSwing = FxKit.TimedHit("ModSylBushSwing", "skydropExplode", "FxSylBushSwing", "Play",
                1, 4, 1f, 1f, bleed, 0.4f, 0f, 1f, null, true);
            Strike.Ground(BushSwing, "FxSylBushSwing", 28, 22, 44f, 22f);
            BushSwingBig = FxKit.TimedHit("ModSylBushSwingBig", "skydropExplode", "FxSylBushSwing", "Play",
                1, 4, 1.2f, 1.2f, bleed, 0.5f, 0f, 1f, null, true);
            Strike.Ground(BushSwingBig, "FxSylBushSwing", 28, 22, 44f, 22f);

            // One lance and one lunge per lance length; the lunge reaches further.
            for (int r = 0; r < 4; r++)
            {
                // The lunge box is 6 longer and 2 taller than the lance box. If LanceLength(2)
                // returned 40, Lance[2] would get a 40 by 10 box and Lunge[2] a 46 by 12 box.
                float length = ChampionLance.LanceLength(r);
                Lance[r] = AimedMelee.Rotating(FxKit.BodyHit("ModSylLance" + r, 1.2f, 0f, 0.8f, 0.12f, bleed, 0.3f));
                Strike.HitBox(Lance[r], length, 10f);
                Lunge[r] = AimedMelee.Rotating(FxKit.BodyHit("ModSylLunge" + r, 1.5f, 0f, 1.2f, 0.14f, bleed, 0.4f));
                Strike.HitBox(Lunge[r], length + 6f, 12f);
            }

            LanceTrim = FxKit.Visual("ModSylLanceTrim", "FxSylLanceTrim", "Play", dim: false);
            PuffRing = FxKit.TimedHit("ModSylPuffRing", "skydropExplode", "FxSylPuffRing", "Play",
                1, 4, 1.3f, 1.1f, poison, 0.3f);
            Strike.Ground(PuffRing, "FxSylPuffRing", 18, 12, 32f, 12f);
            PuffLand = FxKit.TimedHit("ModSylPuffLand", "skydropExplode", "FxSylPuffRing", "Play",
                1, 4, 1.3f, 1.2f, poison);
            Strike.Ground(PuffLand, "FxSylPuffRing", 18, 12, 34f, 14f);
            // PuffWall is not wrapped in AimedMelee.Rotating, is given no status, and is the only
            // hit box here set with four arguments.
            PuffWall = FxKit.BodyHit("ModSylPuffWall", 1f, 0f, 1.2f, 0.3f);
            Strike.HitBox(PuffWall, 26f, 20f, 0f, 12f);
            Spine = FxKit.Projectile("ModSylSpine", "DFX_skelMageNewProjectile", "FxSylSpine", "Fly",
                240f, 0.55f, 1.1f, 0.3f, poison, 0.3f);
            Strike.Collider(Spine, 10f, 5f);
            StalkInd = ModStatus.Indicator("ModSylStalkInd", "FxSylStalk", "Loop", 1f);
            // The trailing 1 is one of the arguments passed to FxKit.Inert. Seeds are scattered
            // only by the ScatterSeeds handler below.
            ShamblerBurst = FxKit.Inert("ModSylShamblerBurst", "FxSylPodBurst", "Play", true, 0f, null, null, 1);
            if (ShamblerBurst != null)
                FxFactory.OnSpawn[ShamblerBurst] = host =>
                {
                    ScatterSeeds pop = host.GetComponent<ScatterSeeds>()
                        ?? host.AddComponent<ScatterSeeds>();
                    pop.count = 3;
                    pop.enabled = true;
                };

            // RootEruption applies the floor-stick status and passes a seven-entry float table,
            // the only TimedHit here given one.
            RootEruption = FxKit.TimedHit("ModRootEruption", "skydropExplode",
                "FxSylRootErupt", "Play", 3, 5, 1f, 1f, stuck, 0.6f, 0f, 1f,
                new[] { 0.3f, 0.25f, 0.2f, 0.08f, 0.1f, 0.15f, 0.2f }, true);
            Strike.Ground(RootEruption, "FxSylRootErupt", 18, 13, 29f, 13f);

            SproutRise = FxKit.TimedHit("ModSylSproutRise", "skydropExplode",
                "FxSylSproutBurst", "Play", 1, 3, 0.6f, 0.5f);
            Strike.Ground(SproutRise, "FxSylSproutBurst", 11, 12, 16f, 10f);

            Wisp = FxKit.Visual("ModSylWisp", "FxSylHuskWisp", "Fly", true, 2f);
            if (Wisp != null)
                FxFactory.OnSpawn[Wisp] = host =>
                {
                    WispFx wisp = host.GetComponent<WispFx>() ?? host.AddComponent<WispFx>();
                    wisp.enabled = true;
                };

            // Berries: the big berry splits into small ones where it ends,
            // and the split leaves a pop behind.
            BerryPop = FxKit.Visual("ModSylBerryPop", "FxSylBerryPop", "Play", false);
            Strike.ArtAt(BerryPop, "FxSylBerryPop", 10, 12);
            BerrySmall = FxKit.Projectile("ModSylBerrySmall", "DFX_skelMageNewProjectile", "FxSylBerrySmall", "Fly",
                150f, 0.35f, 1f, 0.2f, poison, 0.3f);
            Strike.Collider(BerrySmall, 6f, 6f);
            // BerrySplit emits three BerrySmall and is handed BerryPop through SetEffect, so both
            // had to be built above.
            BerrySplit = FxKit.Emitter("ModSylBerrySplit", BerrySmall, 3);
            if (BerrySplit != null)
                FxFactory.SetEffect(BerrySplit, false, 0.3f, 0f, 0f, null, BerryPop, null, null, false);
            Berry = FxKit.Projectile("ModSylBerry", "DFX_skelMageNewProjectile", "FxSylBerry", "Fly",
                170f, 0.6f, 1f, 0.3f, poison, 0.35f);
            if (Berry != null)
            {
                // Berry is handed BerrySplit twice, through SetEffect and through SetContacts, and
                // gets its collider only when the projectile exists.
                FxFactory.SetEffect(Berry, false, 0.6f, 0f, 0f, BerrySplit, null, null, null, true);
                FxFactory.SetContacts(Berry, true, BerrySplit, false);
                Strike.Collider(Berry, 8f, 8f);
            }

            // Shimmer is a looping visual with no hit or spawn handler.
            Shimmer = FxKit.Visual("ModSylShimmer", "FxSylShimmer", "Loop", true);

            PollenDart = FxKit.Projectile("ModPollenDart", "DFX_skelMageNewProjectile", "FxPollenDart", "Fly",
                170f, 0.7f, 1f, 0.4f, poison, 0.25f);
            Strike.Collider(PollenDart, 8f, 8f);
            PollenCloud = FxKit.TimedHit("ModSylPollenCloud", "skydropExplode",
                "FxSylPollenCloud", "Play", 1, 6, 0.3f, 0.1f, poison, 0.3f, 0.5f, 1f, null, true);
            Strike.Ground(PollenCloud, "FxSylPollenCloud", 28, 18, 46f, 14f);
            DustInd = ModStatus.Indicator("ModSylDustInd", "FxSylDust", "Loop", -2f, OverlayAt.Crown);

            SeedShot = FxKit.Projectile("ModSylSeedShot", "DFX_skelMageNewProjectile", "FxSylSeedShot", "Fly",
                240f, 0.45f, 1f, 0.3f);
            Strike.Collider(SeedShot, 6f, 6f);
            // SeedShot and StrafeNeedle both plant the slow Seed, while GallNeedle plants SeedFast
            // even though StrafeNeedle reuses its art.
            Plants(SeedShot, Seed);
            StrafeNeedle = FxKit.Projectile("ModSylStrafeNeedle", "DFX_skelMageNewProjectile", "FxGallNeedle", "Fly",
                220f, 0.5f, 0.6f, 0.2f);
            Strike.Collider(StrafeNeedle, 10f, 6f);
            Plants(StrafeNeedle, Seed);

            // The living wall: grows once, then loops.
            var vine = SpriteSheets.Get("FxSylFurrowVine");
            // With no FxSylFurrowVine sheet, FurrowVine stays null.
            if (vine != null)
            {
                // The clip plays Grow once, then Loop with 60 passed to Then, the same call
                // Lingering uses for its life loops.
                FurrowVine = FxFactory.Visual("ModSylFurrowVine", vine,
                    new ClipBuilder(vine, "Grow", "ModSylFurrowVineClip").Once()
                        .Then("Loop", 60).Build(), dim: false);
                FxFactory.SetEffect(FurrowVine, true, 0f, 0f, 0f, null, null,
                    false, null, true);
                Strike.ArtAt(FurrowVine, "FxSylFurrowVine", 7, 3);
            }

            LilyBite = AimedMelee.Rotating(FxKit.BodyHit("ModLilyBite", 1.3f, 0f, 0.8f, 0.12f, poison, 0.5f));
            Strike.HitBox(LilyBite, 16f, 14f);
            RotCloud = FxKit.Cloud("ModSylRotCloud", "FxSylRotCloud", "Play", 110f, 1.2f, 1f, poison, 1f,
                new[] { 0.08f, 0.1f, 0.12f, 0.14f, 0.16f, 0.16f });
            Strike.Collider(RotCloud, 14f, 12f);

            // The two halves of the Wyrm.
            WyrmFront = AimedMelee.Rotating(FxKit.BodyHit("ModSylWyrmFront", 1.2f, 0f, 1.4f, 0.12f, bleed, 0.25f));
            Strike.HitBox(WyrmFront, 16f, 14f);
            WyrmBack = AimedMelee.Rotating(FxKit.BodyHit("ModSylWyrmBack", 1.2f, 0f, 1.4f, 0.12f, bleed, 0.25f));
            Strike.HitBox(WyrmBack, 16f, 14f);

            Thorn = FxKit.Projectile("ModSylThorn", "DFX_skelMageNewProjectile", "FxSylThorn", "Fly",
                130f, 0.9f, 0.6f, 0.2f, bleed, 0.2f);
            Strike.Collider(Thorn, 8f, 8f);

            // Each Bladder spawn gets an enabled BladderFx. BladderBurst further down is a
            // separate ground hit.
            Bladder = FxKit.Visual("ModSylBladder", "FxSylBladder", "Hop", true, 3f);
            if (Bladder != null)
                FxFactory.OnSpawn[Bladder] = host =>
                {
                    BladderFx bladder = host.GetComponent<BladderFx>()
                        ?? host.AddComponent<BladderFx>();
                    bladder.enabled = true;
                };
            // The two gas effects: one dense, one thin.
            GasPuff = Lingering("ModSylGasPuff", "SkMageSlimeEffect", "FxSylGasPuff", "Play",
                "Life", 5, null, 0.3f, 0.05f, poison, 0.5f, 0.6f, 12, 12, 16f, 9f);
            GasTile = Lingering("ModSylGasTile", "SkMageSlimeEffect", "FxSylGasTile", "Rise",
                "Life", 5, null, 0.3f, 0.05f, poison, 0.5f, 0.6f, 8, 9, 12f, 8f);
            BladderBurst = FxKit.TimedHit("ModSylBladderBurst", "skydropExplode", "FxSylBladderBurst",
                "Play", 1, 4, 1.1f, 0.6f, poison);
            Strike.Ground(BladderBurst, "FxSylBladderBurst", 18, 16, 26f, 12f);
            QueenStab = AimedMelee.Rotating(FxKit.BodyHit("ModSylQueenStab", 1.2f, 0f, 0.5f, 0.12f, poison, 0.4f));
            Strike.HitBox(QueenStab, 16f, 12f);
            QueenDive = AimedMelee.Rotating(FxKit.BodyHit("ModSylQueenDive", 1.4f, 0.5f, 0.8f, 0.4f, poison, 0.6f));
            Strike.HitBox(QueenDive, 18f, 14f);

            DroneRing = FxKit.Visual("ModSylDroneRing", "FxSylDroneRing", "Play", false);
            Strike.ArtAt(DroneRing, "FxSylDroneRing", 54, 28);
        }

        /// <summary>
        /// An inert seed wearing `art`, with a SeedFx behind it so it grows
        /// at `grow` and pops within the trigger radius.
        /// </summary>
        static GameObject MakeSeed(string name, string art, float grow)
        {
            // The seed is an inert template built from its Life clip, with "Ripe" and 30 also
            // passed to FxKit.Inert.
            var inert = FxKit.Inert(name, art, "Life", true, 0f, null, "Ripe", 30);
            if (inert != null)
                FxFactory.OnSpawn[inert] = host =>
                {
                    // Each spawn writes growTime and triggerRadius again, so a SeedFx found
                    // already on the host still takes this template's grow time.
                    SeedFx seed = host.GetComponent<SeedFx>() ?? host.AddComponent<SeedFx>();
                    seed.enabled = true;
                    seed.growTime = grow;
                    seed.triggerRadius = TriggerRadius;
                };
            return inert;
        }

        /// <summary>
        /// The world's `WebDropper` runner, turned into a root line runner
        /// that carries the root spike.
        /// </summary>
        static GameObject Runner(string name)
        {
            // If the WebDropper clone fails, null goes back to the caller, and Plants later
            // ignores that null runner.
            var runner = FxFactory.Clone("WebDropper", name);
            if (runner == null)
                return null;
            FxFactory.SetEffect(runner, false, 0.6f, 0f, 0f, null, null, null, null, true);
            // RootSpike is read at call time, so Runner must come after RootSpike is assigned in
            // Build.
            FxFactory.SetMotion(runner, 170f, 0f, 0f, RootSpike, 13f,
                0f, true, -1f, true, -1f);
            return runner;
        }

        /// <summary>
        /// Makes whatever is spawned from `tmpl` plant `what` where it ends.
        /// `skipOnHero` is passed on to the planter.
        /// </summary>
        static void Plants(GameObject tmpl, GameObject what, bool skipOnHero = false)
        {
            // A null template or target returns early, leaving the template with no handler, so
            // nothing is planted.
            if (tmpl == null || what == null)
                return;
            // The lambda captures what and skipOnHero, so every instance spawned from tmpl gets
            // the same target and flag.
            FxFactory.OnSpawn[tmpl] = host =>
            {
                PlantOnEnd seed = host.GetComponent<PlantOnEnd>()
                    ?? host.AddComponent<PlantOnEnd>();
                seed.spawn = what;
                seed.skipOnHero = skipOnHero;
                seed.enabled = true;
            };
        }

        /// <summary>
        /// Clones a burn patch into a lasting one played out over `rise`, then
        /// `loops` plays of `life`, then `wither` if given. Damage is on from the
        /// first frame until the final part; damage and space are the patch's own.
        /// </summary>
        static GameObject Lingering(string name, string vanilla, string art, string rise, string life, int loops,
            string wither, float damage, float knock, Status status, float chance, float rate, int gx, int gy,
            float w, float h)
        {
            // The sheet is looked up before cloning so that both can be checked together.
            SpriteSheet sheet = SpriteSheets.Get(art);
            GameObject fx = FxFactory.Clone(vanilla, name);
            // If the clone fails, null goes back to the caller. If only the sheet is missing, the
            // clone is returned without the rebuild below.
            if (fx == null || sheet == null)
                return fx;
            // The base's child objects are stripped before its clip is replaced.
            FxFactory.StripChildren(fx);
            // The clip plays rise once, then life the given number of loops, then wither once if
            // one is named.
            var builder = new ClipBuilder(sheet, rise, name + "Clip").Once().Then(life, loops);
            if (wither != null) builder.Then(wither, 1);
            // last is the first frame of wither, or the final frame when there is none. With a
            // 36-frame build and a 7-frame wither, damage turns off at frame 29.
            int last = builder.FrameCount - (wither != null ? sheet.Anim(wither).frames.Length : 1);
            // Damage turns on at frame 0, so the patch hurts while it rises.
            builder.Ev(0, "AnimDamageOn").Ev(last, "AnimDamageOff");
            FxFactory.Reskin(fx, builder.Build(), sheet);
            var spr = fx.GetComponent<exSprite>();
            // The sprite is anchored at its bottom centre with no offset.
            if (spr != null) { spr.anchor = exPlane.Anchor.BotCenter; spr.offset = Vector2.zero; }
            FxFactory.SetEffect(fx, true, 0f, 0f, 0f, null, null, false, null, false);
            foreach (ParticleMotion motion in fx.GetComponents<ParticleMotion>())
            {
                // Each ParticleMotion has m_trailObject set to null and is then disabled.
                R.Set(motion, "m_trailObject", null);
                motion.enabled = false;
            }
            // The damage numbers come from the caller, and the final true matches the one Maggots
            // and PollenLance pass to SetDamage.
            FxFactory.SetDamage(fx, damage, rate, knock, status, chance, -1f, false, null, true);
            ImpactFx.Theme(fx, art);
            // The ground box uses the caller's numbers, so each patch gets its own size.
            Strike.Ground(fx, art, gx, gy, w, h);
            // FxKit.NoTint is the last step on every patch that gets through the rebuild.
            FxKit.NoTint(fx);
            return fx;
        }
    }
}
