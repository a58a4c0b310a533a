using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Kaurn
{
    /// Kaurn's art — the gold bolts of the Pavilion's current and the dark rods of its base:
    /// strikes & stamps, thrown sparks and their static tails, arcs, plate husks, soldier
    /// orbitals, spinning bolts, magnetic fields, storm clouds, lodes, planet swarms, rod walls,
    /// lightning whip, and the status markers on the hero.
    public static class KaurnFx
    {
        /// The burrower's seam of lightning — one bead of a chain (crackling)
        public static GameObject ArcSeg;

        /// a chain linking the burrower and the hero
        public static GameObject ArcThin;

        /// the bright spine of a boss's full-charge storm bolt
        public static GameObject ArcWhite;

        /// every hot exchange renders a marker in ember orange
        public static GameObject ArcHot;

        /// what lands when Kaurn's hunting current strikes
        public static GameObject HitFx;

        /// the charge settling into the forge and the stripped plate, and the quell wiping a bastion clean
        public static GameObject Crackle;

        /// the boss's plating tell and its storm before the bolt lets go
        public static GameObject CrackleWhite;

        /// the lightning machine's spark, and the bite of the bolt that leaves it
        public static GameObject StaticSpark;

        /// the two hits a whipcrack came on — before the striking arm fell and again as it came back
        public static GameObject DoubleClang;

        /// the lit end of the rod Kaurn snaps from the furnace, and the plasma breath's welling core
        public static GameObject RodGlow;

        /// the guard's white tell before the fist comes down, and a hot watchman's rod
        public static GameObject RodDark;

        /// Kaurn's studs — the low points where its current grounds — and the rod a hot watchman hammers
        public static GameObject Stud;

        /// the furnace's iron rod where a chainsman holds it down
        public static GameObject Rod;

        /// a hot watchman's rod, licking the ground
        public static GameObject RodHot;

        /// the iron fence an aggrieved officer sets up a chord away from where his men waited
        public static GameObject RodFence;

        /// the plating an officer lays in his wake when the distance comes down
        public static GameObject RodVolley;

        /// where the forge will set when Kaurn's current kindles the stripped plate up there
        public static GameObject SlagRod;

        /// the rod a watchful officer hangs under the science bay's beam
        public static GameObject HangingWisp;

        /// a soldier's current, taken from wherever it was — his rim right here on the walkway
        public static GameObject Charge;

        /// a chipped rod the current has not stripped yet
        public static GameObject KindleOrb;

        /// the soldier's dispatch and the squire's knocks
        public static GameObject ImpBonk;

        /// hot wind and a racing glow as a pilot's bolt leaves the ring
        public static GameObject Rivet;

        /// a bolt's cast — charged cold in the air, and the glow racing down the ring
        public static GameObject Zap;

        /// the charger's burst & thunder
        public static GameObject RushHit;

        /// the thunder-officer's thunder
        public static GameObject RushBig;

        /// sparks thrown off forge work and the pavilion's floor
        public static GameObject Mote;

        public static GameObject Ring;

        /// the master smash's shock
        public static GameObject SmithSmash;

        /// discharge
        public static GameObject Surge;

        /// the stripped plate turning slow above its marks, and the technique's hot orbit
        public static GameObject Plates;

        /// shattering
        public static GameObject Shatter;

        /// its current stapling
        public static GameObject Staple;

        /// the hammer man's wire
        public static GameObject WireHook;

        /// a bite at a tethered loser, and the tear of the wire
        public static GameObject HoundBite;

        /// the black field
        public static GameObject MagPull;

        /// the white field
        public static GameObject MagPush;

        /// the current it's pulled from
        public static GameObject Ball;

        /// the lantern officer's bright latch and the sweep's cold catch
        public static GameObject StaticBolt;

        /// the mage's bolt
        public static GameObject Jolt;

        /// the guard's tracer
        public static GameObject Seeker;

        public static GameObject Field;

        /// the guard's fist down, and the wreck the cleared bastion begins with
        public static GameObject Quake;

        /// the whip massed into a head, and the compensator's vent
        public static GameObject Steam;

        /// the master smash's white ground and the dark tell before it
        public static GameObject MasterSmash;

        /// a spare lodged end-down on the walkway
        public static GameObject ThrownRod;

        /// that spark left where the rod strikes, winking out before someone walks through it
        public static GameObject RodLand;

        /// the pipewyrm's gold fire and its bite
        public static GameObject Breath;

        /// the archaeopterd's bite
        public static GameObject WyvernBite;

        /// what's left of the span where the watchbeast runs it
        public static GameObject RideStreak;

        /// the cry and the bolt behind it: one bright glyph for the whole column
        public static GameObject RideFlash;

        /// the priest's shocker rod, in its dark glow
        public static GameObject Canister;

        /// its landing
        public static GameObject CanBurst;

        /// the heavy's spent cell, with the thickest of the glow
        public static GameObject ChargeLob;

        /// spent cell
        public static GameObject ChargeBlast;

        /// the flashgun loader's horns
        public static GameObject BullGore;

        /// the back muscle's charge and its blocked landing
        public static GameObject Ram;

        /// charge
        public static GameObject RamHard;

        /// charge
        public static GameObject RamFull;

        /// the spined hound's bite
        public static GameObject WargBite;

        /// the forge's shock ring
        public static GameObject PolarRing;

        /// the grapple's spring
        public static GameObject Clamp;

        /// the magneteer's current, dragged red
        public static GameObject LodeSeg;

        /// the lance
        public static GameObject Lance;

        /// his storm band
        public static GameObject StormBand;

        public static GameObject StormBolt;

        /// where the escape was taken from
        public static GameObject SplitOrb;

        public static GameObject Shard;

        public static GameObject Orb;

        /// scattered current the orbs carry themselves by; a line marching toward its captain
        public static GameObject PlanetDots;

        /// and the orbs themselves
        public static GameObject PlanetBeam;

        /// kicked at a runner
        public static GameObject WhipHit;

        /// the hazard of its falling cone
        public static GameObject WhipVis;

        /// an invention's current, reaching for its inventor while they still stand inside it
        public static GameObject Bead;

        /// the rod's own current kicking back across
        public static GameObject PileTick;

        /// the pilot's relay baton, current braided into steel while it's held
        public static GameObject Relay;

        /// the answering baton
        public static GameObject RelayAnswer;

        /// the met baton
        public static GameObject RelayFlash;

        /// the marksman's dart
        public static GameObject Dart;

        /// the fall
        public static GameObject Drain;

        /// static tails
        public static GameObject SparkFall;

        /// the strike that fell where a chase bottomed out on a tool no one needs
        public static GameObject RodStrike;

        /// the hero's chain spark
        public static GameObject HeroChainSpark;

        /// her ball
        public static GameObject HeroBall;

        public static StatusOverlayDef MagnetInd;
        public static StatusOverlayDef WiredInd;
        public static StatusOverlayDef HairInd;

        static T Comp<T>(GameObject i) where T : Component =>
            i.GetComponent<T>() ?? i.AddComponent<T>();

        /// chain onto a template's add without clobbering the ones already there
        public static void OnSpawn(GameObject tmpl, Action<GameObject> fn)
        {
            if (tmpl == null) return;
            FxFactory.OnSpawn.TryGetValue(tmpl, out var prev);
            FxFactory.OnSpawn[tmpl] = i => { prev?.Invoke(i); fn(i); };
        }

        static void Node(GameObject tmpl, KrnNode.Kind kind, float height, float hot = 0f) =>
            OnSpawn(tmpl, i => Comp<KrnNode>(i).Init(kind, height, hot));

        static GameObject Seg(string name, string sheet, string anim, bool loop)
        {
            var g = FxKit.Visual(name, sheet, anim, loop);
            if (g == null) return null;
            var s = g.GetComponent<exSprite>();
            if (s != null) { s.anchor = exPlane.Anchor.MidCenter; s.offset = Vector2.zero; }
            FxFactory.SetEffect(g, !loop, 0f, 0f, 0f, null, null, false, null, true);
            return g;
        }

        static GameObject Proj(string name, string art, float speed, float life, float damage,
            float knock, Status status = null, float chance = 1f, bool rotate = true,
            bool destroyOnHit = true)
        {
            var g = FxKit.Projectile(name, "DFX_skelMageNewProjectile", art, "Fly", speed, life, damage, knock,
                status, chance, 0f, 0f, rotate, destroyOnHit);
            if (g != null && destroyOnHit) FxFactory.SetContacts(g, true, HitFx, false);
            return g;
        }

        static GameObject Look(string name, string sheet, string anim, int gx, int gy,
            bool loop = false, float life = 0f)
        {
            var g = FxKit.Visual(name, sheet, anim, loop, life);
            CrawlFurther.Monsters.Strike.ArtAt(g, sheet, gx, gy);
            return g;
        }

        /// a blow laid down for a moment — the studs, the heat spots, the wisps
        static GameObject Hit(string name, string sheet, int on, int off, float damage,
            float knock, int gx, int gy, float w, float h, Status status = null,
            float chance = 1f, float rate = 0f)
        {
            var g = FxKit.TimedHit(name, "TrollGroundPoundBigShockwave", sheet, "Play", on, off, damage, knock,
                status, chance, rate);
            CrawlFurther.Monsters.Strike.Ground(g, sheet, gx, gy, w, h);
            return g;
        }

        static GameObject Body(string name, float damage, float knock, float life,
            float w, float h, Status status = null, float chance = 1f, float rate = 0f,
            bool aimed = true)
        {
            var g = FxKit.BodyHit(name, damage, rate, knock, life, status, chance);
            if (aimed) g = AimedMelee.Rotating(g);
            CrawlFurther.Monsters.Strike.HitBox(g, w, h);
            return g;
        }

        /// a rod rising out of the pavilion's deck and settling into its work (a bolt lifting into
        /// the current — the underside of the prop just above where it left the deck)
        static GameObject Post(string name, string sheet, string rise, string then,
            int repeat, float life, int gx, int gy)
        {
            var g = FxKit.Inert(name, sheet, rise, false, life: life, thenAnim: then, thenRepeat: repeat);
            CrawlFurther.Monsters.Strike.Ground(g, sheet, gx, gy, 6f, 4f);
            return g;
        }

        public static readonly GameObject[] Planets = new GameObject[3];

        public static void Build()
        {
            var daze = ModStatus.Daze;
            var root = ModStatus.Root;
            var slow = ModStatus.Slow;

            ArcSeg   = Seg("ModKrnArcSeg", "FxKrnArc", "Crackle", true);
            ArcThin  = Seg("ModKrnArcThin", "FxKrnArc", "Thin", true);
            ArcWhite = Seg("ModKrnArcWhite", "FxKrnArc", "White", true);
            ArcHot   = Seg("ModKrnArcHot", "FxKrnArc", "Hot", true);

            HitFx        = Look("ModKrnHitFx", "FxKrnHit", "Play", 12, 9);
            Crackle      = Look("ModKrnCrackle", "FxKrnCrackle", "Play", 6, 6);
            CrackleWhite = Look("ModKrnCrackleWhite", "FxKrnCrackle", "White", 6, 6);
            StaticSpark  = Proj("ModKrnStaticSpark", "FxKrnStaticSpark", 200f, 0.5f, 0.4f, 0.2f);

            DoubleClang = Look("ModKrnDoubleClang", "FxKrnDoubleClang", "Play", 11, 12);

            // the rod's glow is keyed to its own bottom cell: the flare sits above it
            RodGlow = Look("ModKrnRodGlow", "FxKrnRodGlow", "Play", 7, 23);
            RodDark = FxKit.Inert("ModKrnRodDark", "FxKrnRodDark", "Play", loop: true);
            Strike.ArtAt(RodDark, "FxKrnRodDark", 7, 23);   // its bottom edge sits on the pillar's deck

            Stud = Post("ModKrnStud", "FxKrnStud", "Land", "Idle", 8, 6f, 6, 8);
            Node(Stud, KrnNode.Kind.Stud, 3f);
            Rod = Post("ModKrnRod", "FxKrnRod", "Rise", "Idle", 9, 6f, 7, 23);
            Node(Rod, KrnNode.Kind.Rod, 13f);
            RodHot = Post("ModKrnRodHot", "FxKrnRod", "Rise", "Hot", 1, 6f, 7, 23);
            Node(RodHot, KrnNode.Kind.Rod, 13f, hot: 3f);
            RodFence = Post("ModKrnRodFence", "FxKrnRod", "Rise", "Idle", 6, 4.5f, 7, 23);
            Node(RodFence, KrnNode.Kind.Rod, 13f);
            RodVolley = Post("ModKrnRodVolley", "FxKrnRod", "Rise", "Idle", 12, 9f, 7, 23);
            Node(RodVolley, KrnNode.Kind.Rod, 13f);
            SlagRod = Post("ModKrnSlagRod", "FxKrnSlagRod", "Rise", "Idle", 12, 9f, 7, 23);
            Node(SlagRod, KrnNode.Kind.Rod, 13f);

            // the watchful's rod: a prop on the beam, hanging by its own pin
            HangingWisp = FxKit.Inert("ModKrnHangingWisp", "FxKrnHangingWisp", "Hang", false,
                life: 3f, thenAnim: "Hang", thenRepeat: 12);
            Strike.ArtAt(HangingWisp, "FxKrnHangingWisp", 7, 21);
            Node(HangingWisp, KrnNode.Kind.Wisp, 14f);

            // the captain's wisp: the same piece the officers lit — a drift of rods, not a current
            Charge = FxKit.Inert("ModKrnCharge", "FxKrnCharge", "Idle", false, 8.5f,
                thenAnim: "Idle", thenRepeat: 30);
            Strike.ArtAt(Charge, "FxKrnCharge", 7, 11);   // the cells run down to where the rings of the ends bite; it hangs below the pivot
            Node(Charge, KrnNode.Kind.Charge, 4f);
            OnSpawn(Charge, i => Comp<KrnChargeFx>(i).Reset());

            KindleOrb = FxKit.Projectile("ModKrnKindleOrb", "DFX_skelMageNewProjectile",
                "FxKrnKindleOrb", "Fly", 30f, 5f, 0.5f, 0.3f, null, 1f, 0f, 0f, false, false);
            if (KindleOrb != null)
            {
                FxFactory.SetDamage(KindleOrb, 0.5f, 0.6f, 0.3f, null, -1f, -1f, true, null, true);
                Strike.ArtAt(KindleOrb, "FxKrnKindleOrb", 8, 9);
                Strike.Collider(KindleOrb, 8f, 8f);
            }
            Node(KindleOrb, KrnNode.Kind.Orb, 0f);

            ImpBonk = Body("ModKrnBonk", 0.9f, 0.6f, 0.15f, 12f, 12f);
            OnSpawn(ImpBonk, i => Comp<KrnBonkFx>(i).Reset());

            Rivet = Proj("ModKrnRivet", "FxKrnRivet", 160f, 0.42f, 0.6f, 0.3f);
            if (Rivet != null) FxFactory.SetEffect(Rivet, false, 0.42f, 0f, 0f, Stud, null, null, null, true);

            Zap = Proj("ModKrnZap", "FxKrnSpark", 220f, 0.3f, 0.7f, 0.3f);

            // the chargers: a colored blur the hero can read, a sheet through the same clip the
            // plain crew shows — the vest and hat sit still while the legs and cape do the work
            RushHit = Body("ModKrnRush", 0.8f, 0.8f, 0.45f, 11f, 11f, daze, chance: 0.3f, rate: 0.4f,
                aimed: false);
            RushBig = Body("ModKrnRushBig", 0.9f, 1f, 0.45f, 16f, 16f, daze, rate: 0.4f, aimed: false);

            Mote = Proj("ModKrnMote", "FxKrnMote", 160f, 0.9f, 0.7f, 0.4f);

            // the mage's shock ring and the priest's landing — the room winding up, naming the
            // target, before the full sweep goes out
            Ring = Hit("ModKrnRing", "FxKrnRing", 1, 4, 0.8f, 0.6f, 26, 11, 42f, 16f, daze, 0.35f);

            SmithSmash = Body("ModKrnSmash", 1.1f, 0.9f, 0.15f, 14f, 12f);

            Surge = Proj("ModKrnSurge", "FxKrnSurge", 150f, 0.45f, 0.8f, 0.6f,
                destroyOnHit: false);

            Plates = Look("ModKrnPlateOrbit", "FxKrnPlates", "Loop", 18, 22, loop: true);
            Shatter = Look("ModKrnPlateShatter", "FxKrnShatter", "Play", 20, 24);

            Staple = Proj("ModKrnStaple", "FxKrnStaple", 200f, 0.45f, 0.8f, 0.3f, root);

            WireHook = Proj("ModKrnWireHook", "FxKrnHook", 190f, 0.5f, 0.3f, 0.1f);
            OnSpawn(WireHook, i => Comp<KrnWireHookFx>(i).Reset());
            WiredInd = ModStatus.Indicator("ModIndKrnWired", "FxKrnWired", "Loop", 0f, OverlayAt.Center, false);

            HoundBite = Body("ModKrnHoundBite", 1f, 0.7f, 0.2f, 12f, 12f);

            MagPull = Look("ModKrnMagPull", "FxKrnMagField", "Pull", 27, 17);
            MagPush = Look("ModKrnMagPush", "FxKrnMagField", "Push", 27, 17);

            Ball = FxKit.Projectile("ModKrnBall", "DFX_skelMageNewProjectile", "FxKrnBall", "Fly", 60f, 1.7f, 0.9f,
                0.6f, null, 1f, 130f, 150f, true, true);
            if (Ball != null) FxFactory.SetContacts(Ball, true, HitFx, false);

            StaticBolt = FxKit.TimedHit("ModKrnStaticBolt", "TrollGroundPoundBigShockwave", "FxKrnStrike", "Play",
                6, 8, 1.2f, 0.5f, daze, 0.3f, 0f, 1f,
                new[] { 0.06f, .06f, .06f, .06f, .06f, .06f, .05f, .06f, .06f, .14f }, false);
            Strike.Ground(StaticBolt, "FxKrnStrike", 20, 61, 24f, 10f);   // all the way on the art's own floor

            HairInd = ModStatus.Indicator("ModIndKrnHair", "FxKrnHair", "Loop", 1f, OverlayAt.AboveTop, false);

            // the fall where a chase bottomed out: the same sweep's art, landed where the hero
            // is standing now (anchored on the deck line's middle so the floor row sits on it)
            RodStrike = FxKit.Visual("ModKrnRodStrike", "FxKrnStrike", "Play", false, 0f,
                new[] { 0.02f, .02f, .02f, .02f, .02f, .02f, .05f, .06f, .06f, .14f });
            Strike.ArtAt(RodStrike, "FxKrnStrike", 20, 61);

            Jolt = Proj("ModKrnJolt", "FxKrnJolt", 230f, 0.45f, 0.9f, 0.4f);
            Seeker = Proj("ModKrnSeeker", "FxKrnSeeker", 110f, 1.6f, 0.9f, 0.4f);
            OnSpawn(Seeker, i => Comp<KrnSeekerFx>(i).Reset());

            Field = Hit("ModKrnField", "FxKrnField", 2, 10, 0.3f, 0.1f, 26, 11, 44f, 16f,
                slow, 0.5f, 0.5f);
            Quake = Hit("ModKrnQuake", "FxKrnQuake", 1, 4, 1.4f, 1.6f, 31, 15, 48f, 18f, daze, 0.3f);
            Steam = Hit("ModKrnSteam", "FxKrnSteam", 1, 4, 0.8f, 2.4f, 38, 26, 60f, 24f);

            MasterSmash = Body("ModKrnMasterSmash", 1.3f, 1.2f, 0.15f, 16f, 12f, daze, 0.3f);

            RodLand = Hit("ModKrnRodLand", "FxKrnRodLand", 0, 2, 0.9f, 0.5f, 16, 12, 18f, 8f);

            // thrown down, not fired down: the art reads as a rod driven into the ground end
            // first, and it holds that pose at the kindling spot until the landing — the orbs
            // moved, so the telegraph must say the rod didn't
            ThrownRod = FxKit.Inert("ModKrnThrownRod", "FxKrnThrownRod", "Fly", false, 2f,
                thenAnim: "Fly", thenRepeat: 10);
            Strike.ArtAt(ThrownRod, "FxKrnThrownRod", 9, 9);   // centered: it goes down steep and lands end-on
            OnSpawn(ThrownRod, i => Comp<KrnLobFx>(i).Reset());

            Breath = FxKit.Projectile("ModKrnBreath", "DFX_skelMageNewProjectile", "FxKrnBreath", "Play", 0f, 0.36f,
                1.3f, 0.6f, null, 1f, 0f, 0f, true, false);
            if (Breath != null)
            {
                FxFactory.SetMotion(Breath, 0f, 0f, 0f, null, 50f, 0f, null, -1f, false, -1f);
                Strike.ArtAt(Breath, "FxKrnBreath", 2, 7);   // the pavilion light is the front of it: the source sits at the back, the pulse runs out locked to it
                Strike.Collider(Breath, 58f, 6f, 30f);
            }

            WyvernBite = Body("ModKrnWyvernBite", 1.4f, 1f, 0.15f, 16f, 14f);

            // the span the host runs it over: the missile art, stretched out of its hand
            RideStreak = FxKit.Visual("ModKrnRideStreak", "FxKrnRideStreak", "Fly", true);
            if (RideStreak != null)
            {
                var rs = RideStreak.GetComponent<exSprite>();
                if (rs != null) { rs.anchor = exPlane.Anchor.MidCenter; rs.offset = Vector2.zero; }
                FxFactory.SetEffect(RideStreak, false, 2f, 0f, 0f, null, null, false, null, true);
            }
            RideFlash = Look("ModKrnRideFlash", "FxKrnRideFlash", "Play", 20, 33);

            // the priest's shockers: the rod in its dark glow, and what it makes where it lands
            CanBurst = Hit("ModKrnCanBurst", "FxKrnCanBurst", 1, 4, 1f, 0.9f, 24, 19, 36f, 14f,
                daze, 0.3f);
            Canister = FxKit.Inert("ModKrnCanister", "FxKrnCanister", "Fly", false, life: 1.2f,
                thenAnim: "Fly", thenRepeat: 6);
            Strike.ArtAt(Canister, "FxKrnCanister", 6, 10);
            OnSpawn(Canister, i => { var c = Comp<KrnLobFx>(i); c.Reset(); c.land = CanBurst; });
            // two cells out of the same rod: the heavy weapons shot, sparks off Kaurn, puffed
            // where it lands
            ChargeBlast = Hit("ModKrnChargeBlast", "FxKrnChargeBlast", 1, 4, 1.3f, 1f, 22, 20,
                40f, 16f, daze, 0.4f);
            ChargeLob = FxKit.Inert("ModKrnChargeLob", "FxKrnCanister", "Fly", false, life: 1.2f,
                thenAnim: "Fly", thenRepeat: 6);
            Strike.ArtAt(ChargeLob, "FxKrnCanister", 6, 10);
            OnSpawn(ChargeLob, i => { var c = Comp<KrnLobFx>(i); c.Reset(); c.land = Charge;
                c.time = 0.45f; });

            BullGore = Body("ModKrnGore", 1.4f, 1.6f, 0.18f, 18f, 18f);

            // the back muscle's run: a bright body in front and its column behind it, sharing
            // one hitbox so the run can tear its column out with it
            Ram = Body("ModKrnRam", 0.8f, 1.2f, 2f, 18f, 16f, daze, 0.3f, aimed: false);
            RamHard = Body("ModKrnRamHard", 1.2f, 1.4f, 2f, 18f, 16f, daze, 0.4f, aimed: false);
            RamFull = Body("ModKrnRamFull", 1.6f, 1.8f, 2f, 18f, 16f, daze, 0.6f, aimed: false);
            foreach (var r in new[] { Ram, RamHard, RamFull })
                OnSpawn(r, i => Comp<KrnRamFx>(i).Reset());

            WargBite = Body("ModKrnWargBite", 1f, 0.8f, 0.15f, 14f, 14f);
            PolarRing = Look("ModKrnPolarRing", "FxKrnPolarRing", "Play", 33, 17);
            Clamp = Look("ModKrnClamp", "FxKrnClamp", "Play", 13, 20);
            LodeSeg = Seg("ModKrnLodeSeg", "FxKrnLodeArc", "Crackle", true);
            MagnetInd = ModStatus.Indicator("ModIndKrnMagnet", "FxKrnIndMagnet", "Loop", 1f, OverlayAt.AboveTop, false);

            Lance = Proj("ModKrnLance", "FxKrnLance", 260f, 0.65f, 1.2f, 0.8f, destroyOnHit: false);
            if (Lance != null)
                foreach (var c in Lance.GetComponents<BoxCollider>())
                    c.size = new Vector3(c.size.x * 2f, c.size.y * 0.8f, c.size.z);

            StormBand = Look("ModKrnStormBand", "FxKrnStormBand", "Loop", 113, 58, true, 3.2f);
            StormBolt = FxKit.TimedHit("ModKrnStormBolt", "TrollGroundPoundBigShockwave", "FxKrnStormBolt", "Play",
                3, 5, 1f, 0.5f);
            Strike.Ground(StormBolt, "FxKrnStormBolt", 16, 55, 32f, 14f);

            SplitOrb = Proj("ModKrnSplitOrb", "FxKrnSplitOrb", 150f, 0.9f, 0.9f, 0.6f,
                rotate: false);
            OnSpawn(SplitOrb, i => Comp<KrnSplitFx>(i).Reset());
            Shard = Proj("ModKrnShard", "FxKrnShard", 220f, 0.5f, 0.9f, 0.3f);
            Orb = Proj("ModKrnOrb", "FxKrnOrb", 150f, 1.2f, 1.1f, 0.8f, rotate: false);

            PlanetDots = Seg("ModKrnPlanetDots", "FxKrnPlanetLine", "Dots", true);
            PlanetBeam = Seg("ModKrnPlanetBeam", "FxKrnPlanetLine", "Beam", true);
            string[] pcol = { "Red", "Green", "Violet" };
            for (int i = 0; i < 3; i++)
            {
                Planets[i] = FxKit.Visual("ModKrnPlanet" + pcol[i], "FxKrnPlanet", pcol[i], true);
                if (Planets[i] != null) FxFactory.SetEffect(Planets[i], false, 2f, 0f, 0f, null, null, false, null, false);
                Strike.ArtAt(Planets[i], "FxKrnPlanet", 5, 5);
            }

            WhipHit = Body("ModKrnWhipHit", 1.3f, 0.8f, 0.15f, 40f, 10f);
            WhipVis = AimedMelee.Rotating(FxKit.Visual("ModKrnWhip", "FxKrnWhip", "Play", false));
            Strike.ArtAt(WhipVis, "FxKrnWhip", 2, 7);

            // the thin grip between a device and its current: a single live glyph drawn between
            // the two points.
            Bead = FxKit.Visual("ModKrnBead", "FxKrnBead", "Loop", true);
            if (Bead != null)
            {
                FxFactory.SetEffect(Bead, false, 1f, 0f, 0f, null, null, false, null, false);
                Strike.ArtAt(Bead, "FxKrnBead", 5, 5);
            }

            PileTick = Look("ModKrnPileTick", "FxKrnPileTick", "Play", 8, 9);

            Relay = Proj("ModKrnRelay", "FxKrnRelay", 240f, 0.6f, 1.1f, 0.5f);
            RelayAnswer = Proj("ModKrnRelayAnswer", "FxKrnRelay", 230f, 0.55f, 0.8f, 0.4f);
            RelayFlash = Look("ModKrnRelayFlash", "FxKrnRelayFlash", "Play", 11, 11);

            Dart = Proj("ModKrnDart", "FxKrnDart", 150f, 0.9f, 0.9f, 0.3f);
            OnSpawn(Dart, i => Comp<KrnWeaveFx>(i).Reset());

            Drain = Look("ModKrnDrain", "FxKrnDrain", "Play", 6, 25);
            SparkFall = FxKit.TimedHit("ModKrnSparkFall", "TrollGroundPoundBigShockwave", "FxKrnSparkFall", "Play",
                6, 7, 0.4f, 0.2f);
            Strike.Ground(SparkFall, "FxKrnSparkFall", 8, 33, 12f, 6f);

            HeroChainSpark = FxKit.Weakened(Zap, "ModKrnHeroChainSpark", 0.85f);
            if (HeroChainSpark != null)
            {
                FxFactory.SetEffect(HeroChainSpark, false, 0.8f, 0f, 0f, null, null, null, null, true);
                FxFactory.SetMotion(HeroChainSpark, 260f, 0f, 0f, null, 50f, 0f, null, -1f, true, -1f);
                FxFactory.OnSpawn[HeroChainSpark] = i => Comp<ChainSparkFx>(i).Reset();
            }
            HeroBall = FxKit.Weakened(Ball, "ModKrnHeroBall", 0.7f);

            Plugin.Log.LogInfo("Kaurn FX templates built");
        }

        public static exSpriteAnimClip Clip(string sheet, string anim, bool loop)
        {
            var s = SpriteSheets.Get(sheet);
            if (s == null || !s.Has(anim)) return null;
            var b = new ClipBuilder(s, anim, "ModKrn" + sheet + anim);
            if (loop) b.Loop(); else b.Once();
            return b.Build();
        }

        /// the seam for a chain of fixed beads — just enough beads to cover the span,
        /// the rest are despawned. Beads keep a fixed ORDER, one per index, so the same
        /// list walks the same strand each time the path is laid again.
        public static void Chain(List<GameObject> segs, GameObject tmpl, Vector2 a, Vector2 b,
            int maxSegs = 12)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            int n = len < 1f || tmpl == null ? 0 : Mathf.Clamp(Mathf.CeilToInt(len / 12f), 1, maxSegs);
            float ang = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            while (segs.Count < n) segs.Add(null);
            for (int i = 0; i < n; i++)
            {
                GameObject g = segs[i];
                if (g == null || !g.activeInHierarchy)
                { g = SystemPool.Spawn(tmpl, a); segs[i] = g; }
                if (g == null) continue;
                Vector2 p = a + d * ((i + 0.5f) / n);
                g.transform.position = new Vector3(p.x, p.y, g.transform.position.z);
                g.transform.rotation = Quaternion.Euler(0f, 0f, ang);
                g.transform.localScale = new Vector3(len / n / 12f, i % 2 == 0 ? 1f : -1f, 1f);
            }
            Clear(segs, n);
        }

        public static void Clear(List<GameObject> segs, int from = 0)
        {
            for (int i = segs.Count - 1; i >= from; i--)
            {
                if (segs[i] != null && segs[i].activeInHierarchy) SystemPool.Despawn(segs[i]);
                segs.RemoveAt(i);
            }
        }

        /// where a tether or a conduit reaches for the hero
        public static Vector2 HeroChest(GameObject hero) =>
            (Vector2)hero.transform.position + new Vector2(0f, 8f);

        public static float Angle(Vector2 from, Vector2 to)
        {
            Vector2 d = to - from;
            return Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
        }

        /// distance from p to the segment a-b, and where along it the foot was (0..1)
        public static float SegDist(Vector2 p, Vector2 a, Vector2 b, out float t)
        {
            Vector2 ab = b - a;
            t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Mathf.Max(ab.sqrMagnitude, 0.01f));
            return (a + ab * t - p).magnitude;
        }
    }
}
