/*
 * Builds and holds the shared effect templates for one god's content: projectiles, melee hit
 * boxes, ground hits, floor art, rings and spawners. They sit in static fields that stay null
 * until Build runs, and stay null wherever a sprite sheet or animation is missing. Build must run
 * first, and its steps keep a fixed order: BuildFloor makes Ice before Spike uses it, Puff exists
 * before any Bolt asks for it, and each follow-up hit is built before the inert template that
 * carries it. Per-spawn behaviour comes through Hook, which chains actions into FxFactory.OnSpawn
 * by template, so every Frost and Add call on one template runs on each spawned instance in the
 * order it was registered.
 */
using System;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ysveld
{
    public static class YsveldFx
    {
        /// <summary>
        /// Ice, DeathIce and Gale are set in BuildFloor. Spike passes Ice to SetEffect, so Ice must
        /// be set before BuildT3B runs.
        /// </summary>
        public static GameObject Ice, DeathIce;
        public static GameObject Gale;
        /// <summary>
        /// Index-matched with FloeMelt. BuildFloor stops at the first index whose sheet lacks a
        /// Form, Idle or Melt animation, so that slot and every later one stay null.
        /// </summary>
        public static readonly GameObject[] FloeLay = new GameObject[4];
        public static readonly GameObject[] FloeMelt = new GameObject[4];
        public static GameObject Puff, Bind;
        /// <summary>
        /// Two rime indicators, built from the One and Two animations of the same sheet, both
        /// placed at the top.
        /// </summary>
        public static StatusOverlayDef[] IndRime;
        public static StatusOverlayDef IndIce;

        public static GameObject Glob, Mote, Gust, Bite, Ram, IcicleMark, IcicleHit, SkidShard;
        /// <summary>
        /// These are standalone clips, not templates. Each is null when its sheet or animation is
        /// missing, so anything that swaps them in must allow for null.
        /// </summary>
        public static exSpriteAnimClip GustClip, GustSleetClip, IcicleIceClip;
        public static GameObject Fangs, Thread, Bead, Snap, StrumBead, StrumTwang, LurkBite, Snare, SnareSnap, SnareRing,
            Needle, Dive, Wake, WakeStreak, Shard, Crystal, CrystalBurst, CrystalRing, PipFlash, Cleave, EdgeIce,
            Plates, PlateBreak, Jab, HermitCrystal, HermitCrystalMelt, HermitCrystalFlash, TriangleLink, TriangleFrost,
            TrianglePulse;
        public static exSpriteAnimClip SnareIcedClip;
        public static GameObject Impale, ImpaleDouble, EggSac, Wrap, Lash, LashPin, Spool, SpoolBead, SpoolSnap,
            TarBite, Hairs, BroodShake, ClawSnap, ClawGrab, GrabHold, GrabFling, CurlTrail, CurlSpin, CurlCrash,
            AuroraMote, Storm, AuroraRibbons, GlassSlash, GlassDouble, Cocoon, CocoonBurst, CocoonShatter, ShieldBlock;
        public static readonly GameObject[] SpoolShow = new GameObject[3];
        /// <summary>
        /// One slot for each cocoon stage, C1 to C3. A slot stays null when the cocoon sheet lacks
        /// that stage.
        /// </summary>
        public static readonly exSpriteAnimClip[] CocoonCracks = new exSpriteAnimClip[3];
        public static GameObject Breath, BlackBreath, TrainSweep, TrainSweepArt, BlackVeil, WraithClaw, Vortex, VortexBurst,
            ColdRing, Slam, SlamIce, Quake, Spike, GlacierRunner, BellyHit, BellySpray, Smash, RushHit,
            Sigil, Brand, ChallengeBang, GeodeSlam, HalfSlam, GeodeShard, GeodeCrack, PrismBolt, SlabFlash,
            BroodBite;
        public static exSpriteAnimClip AuroraLoopClip, AuroraFlareClip, PrismClip, LensClip;
        public static GameObject BrideMark, BrideHit, HeroNova, HeroRequiem, HeroIcicleMark, HeroIcicleHit;

        /// <summary>
        /// Chains an action after the previous OnSpawn hook.
        /// </summary>
        public static void Hook(GameObject tmpl, Action<GameObject> a)
        {
            // A null template gets no hook. This lets callers pass templates whose build failed,
            // as the Frost loops below do.
            if (tmpl == null) return;
            Action<GameObject> prev;
            // TryGetValue leaves prev null when nothing is registered yet, and the wrapper checks
            // for that.
            FxFactory.OnSpawn.TryGetValue(tmpl, out prev);
            // The new wrapper runs the earlier hook before this action, so hooks fire in
            // registration order. For IcicleHit, the Frost hook added in Icicle runs before the
            // YsvIcicleFx hook added in BuildT1.
            FxFactory.OnSpawn[tmpl] = i => { if (prev != null) prev(i); a(i); };
        }

        /// <summary>
        /// Gives each spawned instance a YsvRimeFx, reusing one already present, and sets its
        /// coldSnap flag on every spawn. Only Bite is given coldSnap true.
        /// </summary>
        static void Frost(GameObject tmpl, bool coldSnap = false)
        {
            Hook(tmpl, i => (i.GetComponent<YsvRimeFx>() ?? i.AddComponent<YsvRimeFx>()).coldSnap = coldSnap);
        }

        /// <summary>
        /// Makes sure each spawned instance has a component of type T, reusing an existing one,
        /// then runs the optional arm action on it at every spawn.
        /// </summary>
        static void Add<T>(GameObject tmpl, Action<T> arm = null) where T : Component
        {
            Hook(tmpl, i =>
            {
                var f = i.GetComponent<T>() ?? i.AddComponent<T>();
                if (arm != null) arm(f);
            });
        }

        /// <summary>
        /// Anchors every exSprite on the object at its middle with zero offset. A null object is
        /// ignored.
        /// </summary>
        static void Center(GameObject go)
        {
            if (go == null) return;
            var ps = go.GetComponents<exSprite>();
            for (int i = 0; i < ps.Length; i++)
            {
                ps[i].anchor = exPlane.Anchor.MidCenter;
                ps[i].offset = Vector2.zero;
            }
        }

        /// <summary>
        /// Makes a projectile from the base projectile using the art's Fly animation, then centres
        /// it and sizes its collider to w by h. It returns null if the projectile could not be
        /// made.
        /// </summary>
        static GameObject Bolt(string name, string art, float speed, float life, float dmg, float knock,
            float w, float h, Status st = null, float chance = 1f, bool destroyOnHit = true)
        {
            var tmpl = FxKit.Projectile(name, "DFX_skelMageNewProjectile", art, "Fly", speed, life,
                dmg, knock, st, chance, 0, 0, true, destroyOnHit);
            if (tmpl == null) return null;
            Center(tmpl);
            Strike.Collider(tmpl, w, h);
            // Only projectiles that die on hit get Puff as their contact effect, and only if Puff
            // was built. Gust passes destroyOnHit false and so gets no Puff.
            if (destroyOnHit && Puff != null) FxFactory.SetContacts(tmpl, true, Puff);
            return tmpl;
        }

        /// <summary>
        /// Builds a body-hit template that turns to face its aim, with a w by h hit box. Life
        /// defaults to 0.15; longer moves pass their own, such as Dive with 0.3 and BellyHit with
        /// 0.45.
        /// </summary>
        static GameObject Melee(string name, float dmg, float knock, float w, float h, float life = 0.15f)
        {
            var tmpl = AimedMelee.Rotating(FxKit.BodyHit(name, dmg, 0, knock, life));
            Strike.HitBox(tmpl, w, h);
            return tmpl;
        }

        /// <summary>
        /// Returns a looping clip, or null when the sheet or the named animation is missing.
        /// </summary>
        static exSpriteAnimClip Loop(string sheet, string anim, string clip)
        {
            var s = SpriteSheets.Get(sheet);
            if (s == null || !s.Has(anim)) return null;
            return new ClipBuilder(s, anim, clip).Loop().Build();
        }

        /// <summary>
        /// Replaces the object's clip with a chained one: first played once, then mid with count n,
        /// then end when end is given. Snare gets Land, Idle with 7, then Fade; Vortex passes no
        /// end.
        /// </summary>
        static void Life(GameObject go, string sheet, string first, string mid, int n, string end, string clipName)
        {
            if (go == null) return;
            var s = SpriteSheets.Get(sheet);
            if (s == null) return;
            var b = new ClipBuilder(s, first, clipName).Once().Then(mid, n);
            if (end != null) b.Then(end);
            FxFactory.Reskin(go, b.Build(), s);
        }

        /// <summary>
        /// Makes a centred, untinted visual with its DepthHandler removed. The first SetEffect flag
        /// is the inverse of loop, as in BuildFloor, where the held lay gets false and the one-shot
        /// melt gets true. It returns null if the sheet or clip is missing.
        /// </summary>
        static GameObject FloorVisual(string name, string sheet, exSpriteAnimClip clip, bool loop)
        {
            var s = SpriteSheets.Get(sheet);
            if (s == null || clip == null) return null;
            var go = FxFactory.Visual(name, s, clip, loop);
            if (go == null) return null;
            Center(go);
            var d = go.GetComponent<DepthHandler>();
            // DestroyImmediate removes the component at once rather than at the end of the frame,
            // so it is already gone when the template is next used.
            if (d != null) UnityEngine.Object.DestroyImmediate(d);
            FxKit.NoTint(go);
            FxFactory.SetEffect(go, !loop, 0, 0, 0, null, null, false, null, false);
            return go;
        }

        /// <summary>
        /// Builds a falling-icicle pair. The returned inert marker plays Fall and carries the
        /// ground hit, and that hit comes back through the out parameter with its damage, ground
        /// area and Frost hook already set.
        /// </summary>
        static GameObject Icicle(string name, float dmg, out GameObject hit)
        {
            // The hit has to exist before the marker, because the marker takes it as its last
            // argument.
            hit = FxKit.TimedHit(name + "Hit", "skydropExplode", "FxYsvIcicle", "Shatter", 0, 2, dmg, 0.6f);
            if (hit != null)
            {
                FxFactory.SetDamage(hit, dmg, -1, 0.6f, null, -1, 0, false, null, true);
                Strike.Ground(hit, "FxYsvIcicle", 16, 60, 18f, 10f);
                Frost(hit);
            }
            var tmpl = FxKit.Inert(name, "FxYsvIcicle", "Fall", true, 0, hit);
            Strike.ArtAt(tmpl, "FxYsvIcicle", 16, 60);
            return tmpl;
        }

        /// <summary>
        /// Wraps a template in an inert holder with life 1.2, which sets up a YsvRingFx with the
        /// template, count, radius, centre delay and coldRead at each spawn. SnareRing passes 2 at
        /// radius 14, CrystalRing 1 at 20 with coldRead, and HeroRequiem 6 at 24.
        /// </summary>
        static GameObject Ring(string name, GameObject tmpl, int count, float radius, float centreDelay,
            bool coldRead = false)
        {
            var tr = FxKit.Inert(name, null, null, false, 1.2f);
            Add<YsvRingFx>(tr, r => r.Setup(tmpl, count, radius, centreDelay, coldRead));
            return tr;
        }

        /// <summary>
        /// An inert template with no art, there only to host a component for the given life.
        /// </summary>
        static GameObject Spawner(string name, float life)
        {
            return FxKit.Inert(name, null, null, false, life);
        }

        /// <summary>
        /// Fills every field. Later calls use templates made by earlier ones, so any new entry that
        /// refers to another template must come after it.
        /// </summary>
        public static void Build()
        {
            // Looked up once and shared by Glob, which applies it with chance 0.6, and HeroNova.
            var slow = FxFactory.GetStatus("StatusLavaSteveGoo");

            IndRime = new[]
            {
                ModStatus.Indicator("ModIndRime1", "FxCommonIndRime", "One", 1, OverlayAt.Top, false),
                ModStatus.Indicator("ModIndRime2", "FxCommonIndRime", "Two", 1, OverlayAt.Top, false),
            };
            IndIce = ModStatus.Indicator("ModIndIce", "FxCommonIndIce", "Loop", -2, OverlayAt.BottomLeft, false);

            // Runs before the tiers because it builds Ice, which Spike in BuildT3B hands to
            // SetEffect.
            BuildFloor();

            // Puff must exist before BuildT1, since Bolt attaches it only when it is non-null.
            Puff = FxKit.Visual("ModYsvPuff", "FxYsvPuff", "Play");
            Center(Puff);
            Bind = FxKit.Visual("ModYsvBind", "FxYsvBind", "Bind");
            Strike.ArtAt(Bind, "FxYsvBind", 14, 23);

            BuildT1(slow);
            BuildT2();
            BuildT3A();
            BuildT3B();
            BuildHeroItems(slow);

            Plugin.Log.LogInfo("Ysveld FX templates built");
        }

        static void BuildFloor()
        {
            var sheet = SpriteSheets.Get("FxYsvFloe");
            string[] pose = { "Form0", "Form1", "Form2", "Form3" };
            string[] idle = { "Idle0", "Idle1", "Idle2", "Idle3" };
            string[] melt = { "Melt0", "Melt1", "Melt2", "Melt3" };
            for (int i = 0; i < 4; i++)
            {
                // This uses break, not continue: the first incomplete index ends the loop, leaving
                // that slot and every later one null.
                if (sheet == null || !sheet.Has(pose[i]) || !sheet.Has(idle[i]) || !sheet.Has(melt[i])) break;
                // Laid once, held, taken once: one floe, not a stream of them.
                var lay = FxFactory.Visual("ModYsvFloe" + i, sheet,
                    new ClipBuilder(sheet, pose[i], "ModYsvFloeLay" + i).Once().Then(idle[i], 400).Build(), false);
                var meltc = FxFactory.Visual("ModYsvFloeMelt" + i, sheet,
                    new ClipBuilder(sheet, melt[i], "ModYsvFloeMelt" + i).Once().Build(), false);
                // Both pieces get the same treatment as FloorVisual: centred, untinted and
                // stripped of DepthHandler. Each keeps its own SetEffect flag below.
                foreach (var t in new[] { lay, meltc })
                {
                    if (t == null) continue;
                    Center(t);
                    var d = t.GetComponent<DepthHandler>();
                    if (d != null) UnityEngine.Object.DestroyImmediate(d);
                    FxKit.NoTint(t);
                }
                // The held lay gets false and the one-shot melt gets true, the same
                // inverse-of-loop rule FloorVisual uses.
                if (lay != null) FxFactory.SetEffect(lay, false, 0, 0, 0, null, null, false, null, false);
                if (meltc != null) FxFactory.SetEffect(meltc, true, 0, 0, 0, null, null, false, null, false);
                FloeLay[i] = lay;
                FloeMelt[i] = meltc;
            }

            Ice = Spawner("ModYsvIce", 0.2f);
            // Ice, DeathIce and EdgeIce share YsvIceSpawn and differ only in Arm values: 1 and
            // 6.5, 3 and 8, and 2 and 6.
            Add<YsvIceSpawn>(Ice, z => z.Arm(1, 6.5f));
            DeathIce = Spawner("ModYsvDeathIce", 0.2f);
            Add<YsvIceSpawn>(DeathIce, z => z.Arm(3, 8f));

            // Gale's visual life and its SetEffect value are both 0.9.
            Gale = FxKit.Visual("ModYsvGale", "FxYsvGale", "Blow", true, 0.9f);
            if (Gale != null)
            {
                Center(Gale);
                var d = Gale.GetComponent<DepthHandler>();
                if (d != null) UnityEngine.Object.DestroyImmediate(d);
                FxFactory.SetEffect(Gale, false, 0.9f, 0, 0, null, null, false, null, false);
                Add<YsvGaleFx>(Gale, g => g.Arm());
                FxKit.NoTint(Gale);
            }
        }

        static void BuildT1(Status slow)
        {
            // Glob is the only tier-one bolt that carries the slow status, applied with chance
            // 0.6.
            Glob = Bolt("ModYsvGlob", "FxYsvGlob", 150, 0.7f, 0.7f, 0.3f, 9, 9, slow, 0.6f);
            Mote = Bolt("ModYsvMote", "FxYsvMote", 170, 0.5f, 0.6f, 0.2f, 7, 7);

            // Gust passes destroyOnHit false, so it gets no Puff. Its knock of 2.4 is far above
            // the other tier-one bolts, which use 0.2 to 0.3.
            Gust = Bolt("ModYsvGust", "FxYsvGust", 150, 0.45f, 0.5f, 2.4f, 14, 22, null, 1f, false);
            GustClip = Loop("FxYsvGust", "Fly", "ModYsvGustFly");
            GustSleetClip = Loop("FxYsvGust", "Sleet", "ModYsvGustSleet");
            Add<YsvGustFx>(Gust);

            Bite = Melee("ModYsvBite", 0.8f, 0.5f, 12, 12);
            // Bite is frosted here with coldSnap and left out of the loop below, so it gets one
            // rime hook, not two.
            Frost(Bite, true);
            Ram = Melee("ModYsvRam", 0.9f, 1.1f, 12, 14);

            IcicleMark = Icicle("ModYsvIcicle", 0.9f, out IcicleHit);
            var fs = SpriteSheets.Get("FxYsvIcicle");
            // The ice fall clip is optional; IcicleIceClip stays null when the sheet lacks
            // FallIce.
            if (fs != null && fs.Has("FallIce"))
                IcicleIceClip = new ClipBuilder(fs, "FallIce", "ModYsvIcicleFallIce").Once().Build();
            // Marker and hit use the same component type and are told apart only by its mark flag.
            Add<YsvIcicleFx>(IcicleMark, f => f.mark = true);
            Add<YsvIcicleFx>(IcicleHit, f => f.mark = false);

            SkidShard = Bolt("ModYsvSkidShard", "FxYsvSkidShard", 130, 0.6f, 0.4f, 0.3f, 8, 5);
            Add<YsvSkidFx>(SkidShard);

            // Hook skips null entries, so templates that failed to build need no check here.
            foreach (var t in new[] { Glob, Mote, Gust, Ram, SkidShard })
                Frost(t);
        }

        static void BuildT2()
        {
            Fangs = Melee("ModYsvFangs", 1.0f, 0.6f, 16, 14);

            Thread = Bolt("ModYsvThread", "FxYsvThread", 230, 0.6f, 0.3f, 0.1f, 10, 8);
            Add<YsvThreadFx>(Thread);
            Bead = FxKit.Visual("ModYsvSilkBead", "FxYsvThread", "Bead", true);
            Center(Bead);
            Snap = FxKit.Visual("ModYsvSilkSnap", "FxYsvThread", "Snap");
            Center(Snap);

            StrumBead = FxKit.Visual("ModYsvStrumBead", "FxYsvStrumBead", "Run", true);
            Center(StrumBead);
            StrumTwang = FxKit.Visual("ModYsvStrumTwang", "FxYsvStrumBead", "Twang");
            Center(StrumTwang);
            LurkBite = Melee("ModYsvLurkBite", 1.1f, 0.6f, 14, 12);

            // Inert first gives the Snare its Land clip. Life then replaces that clip with the
            // full Land, Idle, Fade sequence.
            Snare = FxKit.Inert("ModYsvSnare", "FxYsvSnare", "Land", true);
            Life(Snare, "FxYsvSnare", "Land", "Idle", 7, "Fade", "ModYsvSnareLife");
            Strike.ArtAt(Snare, "FxYsvSnare", 10, 15);
            Add<YsvSnareFx>(Snare, z => z.Arm());
            SnareIcedClip = Loop("FxYsvSnare", "Iced", "ModYsvSnareIced");
            SnareSnap = FxKit.Visual("ModYsvSnareSnap", "FxYsvSnare", "Snap");
            Strike.ArtAt(SnareSnap, "FxYsvSnare", 10, 15);
            // Built after Snare because the ring spawns the Snare template; it places 2 at radius
            // 14.
            SnareRing = Ring("ModYsvSnareRing", Snare, 2, 14, -1);

            Needle = Bolt("ModYsvNeedle", "FxYsvNeedle", 220, 0.55f, 0.8f, 0.2f, 10, 5);
            Dive = Melee("ModYsvDive", 0.9f, 0.9f, 20, 14, 0.3f);
            Wake = Spawner("ModYsvWake", 0.5f);
            Add<YsvWakeFx>(Wake);
            var ws = SpriteSheets.Get("FxYsvFrostWake");
            // Built only when the wake sheet exists; otherwise WakeStreak stays null.
            WakeStreak = ws != null ? FloorVisual("ModYsvWakeStreak", "FxYsvFrostWake",
                new ClipBuilder(ws, "Streak", "ModYsvWakeStreak").Once().Build(), false) : null;

            Shard = Bolt("ModYsvShard", "FxYsvShard", 210, 0.8f, 0.9f, 0.4f, 12, 6);
            // The burst is built before Crystal, which takes it as its follow-up. Only the burst
            // sets damage and is frosted below; Crystal is not.
            CrystalBurst = FxKit.TimedHit("ModYsvCrystalBurst", "skydropExplode", "FxYsvCrystal", "Shatter", 0, 2, 1.0f, 0.6f);
            if (CrystalBurst != null)
            {
                FxFactory.SetDamage(CrystalBurst, 1.0f, -1, 0.6f, null, -1, 0, false, null, true);
                Strike.Ground(CrystalBurst, "FxYsvCrystal", 18, 26, 18f, 10f);
            }
            Crystal = FxKit.Inert("ModYsvCrystal", "FxYsvCrystal", "Grow", true, 0, CrystalBurst);
            Strike.ArtAt(Crystal, "FxYsvCrystal", 18, 26);
            CrystalRing = Ring("ModYsvCrystalRing", Crystal, 1, 20, -1, true);

            PipFlash = FxKit.Visual("ModYsvPipFlash", "FxYsvPipFlash", "Flash");
            Strike.ArtAt(PipFlash, "FxYsvPipFlash", 8, 8);

            // The TimedHit result is wrapped to turn with aim, as Melee does, but it keeps its own
            // slash art and ArtAt placement.
            Cleave = AimedMelee.Rotating(FxKit.TimedHit("ModYsvCleave", "OrcSwipe", "FxYsvCleave", "Slash", 0, 1, 1.2f, 0.9f,
                null, 1f, 0f, 1f, null, true));
            Strike.ArtAt(Cleave, "FxYsvCleave", 16, 24);
            EdgeIce = Spawner("ModYsvEdgeIce", 0.2f);
            Add<YsvIceSpawn>(EdgeIce, z => z.Arm(2, 6));

            Plates = FxKit.Visual("ModYsvPlates", "FxYsvPlates", "Orbit", true);
            Strike.ArtAt(Plates, "FxYsvPlates", 14, 21);
            PlateBreak = FxKit.Visual("ModYsvPlateBreak", "FxYsvPlateBreak", "Play");
            Strike.ArtAt(PlateBreak, "FxYsvPlateBreak", 15, 23);

            Jab = Melee("ModYsvJab", 0.9f, 0.6f, 16, 10);
            var hc = SpriteSheets.Get("FxYsvHermitCrystal");
            if (hc != null)
            {
                HermitCrystal = FxFactory.Visual("ModYsvHermitCrystal", hc,
                    new ClipBuilder(hc, "Grow", "ModYsvHermitCrystalLife").Once().Then("Idle", 45).Build(), false);
                if (HermitCrystal != null) FxFactory.SetEffect(HermitCrystal, true, 0, 0, 0, null, null, false, null, false);
                Strike.ArtAt(HermitCrystal, "FxYsvHermitCrystal", 9, 22);
            }
            HermitCrystalMelt = FxKit.Visual("ModYsvHermitCrystalMelt", "FxYsvHermitCrystal", "Melt");
            Strike.ArtAt(HermitCrystalMelt, "FxYsvHermitCrystal", 9, 22);
            HermitCrystalFlash = FxKit.Visual("ModYsvHermitCrystalFlash", "FxYsvHermitCrystal", "Flash");
            Strike.ArtAt(HermitCrystalFlash, "FxYsvHermitCrystal", 9, 22);
            var tri = SpriteSheets.Get("FxYsvTriangle");
            if (tri != null)
            {
                // Link loops and passes loop true to FloorVisual. Frost plays Form once, then
                // holds Frost with count 200, and passes false.
                TriangleLink = FloorVisual("ModYsvTriangleLink", "FxYsvTriangle",
                    new ClipBuilder(tri, "Link", "ModYsvTriangleLink").Loop().Build(), true);
                TriangleFrost = FloorVisual("ModYsvTriangleFrost", "FxYsvTriangle",
                    new ClipBuilder(tri, "Form", "ModYsvTriangleFrost").Once().Then("Frost", 200).Build(), false);
                TrianglePulse = FxKit.Visual("ModYsvTrianglePulse", "FxYsvTriangle", "Pulse");
                Center(TrianglePulse);
            }

            foreach (var t in new[] { Fangs, Thread, LurkBite, Needle, Dive, Shard, CrystalBurst, Cleave, Jab })
                Frost(t);
        }

        static void BuildT3A()
        {
            Impale = Melee("ModYsvImpale", 1.4f, 1.0f, 22, 14, 0.18f);
            // Each double variant does exactly twice the damage of its single: ImpaleDouble 2.8
            // against 1.4, and GlassDouble 2.6 against 1.3.
            ImpaleDouble = Melee("ModYsvImpaleDouble", 2.8f, 1.4f, 22, 14, 0.18f);
            Wrap = FxKit.Visual("ModYsvWrap", "FxYsvWrap", "Loop", true, 1.2f);
            Strike.ArtAt(Wrap, "FxYsvWrap", 10, 16);
            Lash = Melee("ModYsvLash", 1.2f, 0.8f, 24, 12);
            // LashPin uses the same damage, knock and box as Lash; it differs only by the YsvPinFx
            // hook.
            LashPin = Melee("ModYsvLashPin", 1.2f, 0.8f, 24, 12);
            Add<YsvPinFx>(LashPin);

            Spool = Bolt("ModYsvSpool", "FxYsvSpool", 210, 0.7f, 0.3f, 0.1f, 10, 8);
            Add<YsvSpoolHookFx>(Spool);
            SpoolBead = FxKit.Visual("ModYsvSpoolBead", "FxYsvSpool", "Bead", true);
            Center(SpoolBead);
            SpoolSnap = FxKit.Visual("ModYsvSpoolSnap", "FxYsvSpool", "Snap");
            Center(SpoolSnap);
            // Three looping visuals, from animations S1 to S3, stored in SpoolShow slots 0 to 2.
            for (int i = 0; i < 3; i++) { SpoolShow[i] = FxKit.Visual("ModYsvSpoolS" + (i + 1), "FxYsvSpool", "S" + (i + 1), true); Center(SpoolShow[i]); }
            TarBite = Melee("ModYsvTarBite", 1.4f, 0.8f, 16, 12);
            // Hairs has the shortest life of this method's bolts, 0.22, against 0.7 for Spool and
            // 0.6 for AuroraMote.
            Hairs = Bolt("ModYsvHairs", "FxYsvHairs", 200, 0.22f, 0.9f, 0.3f, 9, 6);

            ClawSnap = Melee("ModYsvClawSnap", 1.3f, 0.7f, 16, 14);

            // Low damage (0.5), zero knock and life 0.2; the grab behaviour comes from the
            // YsvGrabFx hook.
            ClawGrab = Melee("ModYsvClawGrab", 0.5f, 0f, 16, 14, 0.2f);
            Add<YsvGrabFx>(ClawGrab);
            GrabHold = FxKit.Visual("ModYsvGrabHold", "FxYsvGrab", "Hold", true);
            Strike.ArtAt(GrabHold, "FxYsvGrab", 15, 19);
            GrabFling = FxKit.Visual("ModYsvGrabFling", "FxYsvGrab", "Fling");
            Strike.ArtAt(GrabFling, "FxYsvGrab", 15, 19);

            CurlTrail = FxKit.Visual("ModYsvCurlTrail", "FxYsvCurlTrail", "Trail");
            Strike.ArtAt(CurlTrail, "FxYsvCurlTrail", 14, 21);
            CurlSpin = FxKit.Visual("ModYsvCurlSpin", "FxYsvCurlTrail", "Spin", true);
            Strike.ArtAt(CurlSpin, "FxYsvCurlTrail", 14, 21);
            CurlCrash = FxKit.Visual("ModYsvCurlCrash", "FxYsvCurlTrail", "Crash");
            Strike.ArtAt(CurlCrash, "FxYsvCurlTrail", 14, 21);

            AuroraMote = Bolt("ModYsvAuroraMote", "FxYsvAuroraMote", 180, 0.6f, 1.0f, 0.3f, 8, 8);
            Storm = FxKit.Cloud("ModYsvStorm", "FxYsvStorm", "Loop", 0f, 0.35f, 0.5f);
            if (Storm != null)
            {
                var ss = SpriteSheets.Get("FxYsvStorm");
                // Reskin swaps the cloud's clip for Loop played once, followed by Loop with count
                // 6.
                FxFactory.Reskin(Storm, new ClipBuilder(ss, "Loop", "ModYsvStormLife").Once().Then("Loop", 6).Build(), ss);
                FxFactory.SetMotion(Storm, 0, 0, 0, null, 50, 0);
                Center(Storm);
                Strike.Collider(Storm, 24f, 16f);
                // Reset is called on every spawned instance, including when an existing
                // YsvHomingFx is reused.
                Add<YsvHomingFx>(Storm, h => h.Reset());
            }
            AuroraRibbons = FxKit.Visual("ModYsvAurora", "FxYsvAurora", "Loop", true);
            Strike.ArtAt(AuroraRibbons, "FxYsvAurora", 13, 14);
            AuroraLoopClip = Loop("FxYsvAurora", "Loop", "ModYsvAuroraLoop");
            AuroraFlareClip = Loop("FxYsvAurora", "Flare", "ModYsvAuroraFlare");

            GlassSlash = Melee("ModYsvGlassSlash", 1.3f, 0.6f, 16, 14);
            GlassDouble = Melee("ModYsvGlassDouble", 2.6f, 1.2f, 18, 16);

            var ck = SpriteSheets.Get("FxYsvCocoon");
            if (ck != null)
            {
                // The cocoon plays Grow once, then C0 with count 2. Stages C1 to C3 are kept as
                // separate looping clips in CocoonCracks.
                Cocoon = FxFactory.Visual("ModYsvCocoon", ck, new ClipBuilder(ck, "Grow", "ModYsvCocoonGrow").Once().Then("C0", 2).Build(), false);
                if (Cocoon != null) FxFactory.SetEffect(Cocoon, false, 0, 0, 0, null, null, false, null, false);
                Strike.ArtAt(Cocoon, "FxYsvCocoon", 18, 34);
                string[] stage = { "C1", "C2", "C3" };
                for (int i = 0; i < 3; i++)
                    if (ck.Has(stage[i])) CocoonCracks[i] = new ClipBuilder(ck, stage[i], "ModYsvCocoon" + stage[i]).Loop().Build();
            }
            CocoonBurst = FxKit.Visual("ModYsvCocoonBurst", "FxYsvCocoon", "Burst");
            Strike.ArtAt(CocoonBurst, "FxYsvCocoon", 18, 34);
            CocoonShatter = FxKit.Visual("ModYsvCocoonShatter", "FxYsvCocoon", "Shatter");
            Strike.ArtAt(CocoonShatter, "FxYsvCocoon", 18, 34);
            ShieldBlock = FxKit.Visual("ModYsvShieldBlock", "FxYsvShieldBlock", "Play");
            Center(ShieldBlock);

            // Storm is frosted along with the hits. Spool, Wrap, ClawGrab and the visuals are not.
            foreach (var t in new[] { Impale, ImpaleDouble, Lash, LashPin, TarBite, Hairs, ClawSnap, AuroraMote, Storm,
                                      GlassSlash, GlassDouble })
                Frost(t);
        }

        static void BuildT3B()
        {
            Breath = FxKit.Cloud("ModYsvBreath", "FxYsvBreath", "Puff", 110, 0.45f, 0.35f);
            Center(Breath);
            Strike.Collider(Breath, 18f, 14f);
            BlackBreath = FxKit.Cloud("ModYsvBlackBreath", "FxYsvBreath", "Black", 110, 0.45f, 0.35f);
            if (BlackBreath != null)
            {
                var bs = SpriteSheets.Get("FxYsvBreath");
                // Only BlackBreath is reskinned, to Black once with Repeat(2). Plain Breath keeps
                // the clip from FxKit.Cloud.
                FxFactory.Reskin(BlackBreath, new ClipBuilder(bs, "Black", "ModYsvBlackBreathLife").Once().Repeat(2).Build(), bs);
                Center(BlackBreath);
                Strike.Collider(BlackBreath, 18f, 14f);
            }
            TrainSweep = Spawner("ModYsvTrainSweep", 0.5f);
            Add<YsvSweepFx>(TrainSweep);
            TrainSweepArt = FxKit.Visual("ModYsvTrainSweepArt", "FxYsvTrainSweep", "Sweep");
            Strike.ArtAt(TrainSweepArt, "FxYsvTrainSweep", 41, 28);
            if (TrainSweepArt != null) FxFactory.SetEffect(TrainSweepArt, true, 0, 0, 0, null, null, false, null, false);

            BlackVeil = FxKit.Visual("ModYsvBlackVeil", "FxYsvBlackVeil", "Play");
            Strike.ArtAt(BlackVeil, "FxYsvBlackVeil", 20, 42);

            WraithClaw = Melee("ModYsvWraithClaw", 1.2f, 0.7f, 16, 16);

            // VortexBurst is built before Vortex, which carries it as its follow-up. Life then
            // sets Vortex to Open once, then Spin with count 7, with no end.
            VortexBurst = FxKit.TimedHit("ModYsvVortexBurst", "skydropExplode", "FxYsvVortex", "Burst", 1, 4, 1.30f, 1f);
            if (VortexBurst != null) { FxFactory.SetDamage(VortexBurst, 1.30f, -1, 1f, null, -1, 0, false, null, true); Strike.Ground(VortexBurst, "FxYsvVortex", 21, 24, 22f, 12f); }
            Vortex = FxKit.Inert("ModYsvVortex", "FxYsvVortex", "Open", true, 0, VortexBurst);
            Life(Vortex, "FxYsvVortex", "Open", "Spin", 7, null, "ModYsvVortexLife");
            Strike.ArtAt(Vortex, "FxYsvVortex", 21, 24);
            Add<YsvVortexFx>(Vortex, z => z.Arm());

            var cr = SpriteSheets.Get("FxYsvColdRing");
            ColdRing = cr != null ? FxFactory.Visual("ModYsvColdRing", cr, new ClipBuilder(cr, "Loop", "ModYsvColdRing").Loop().Build(), true) : null;
            Strike.ArtAt(ColdRing, "FxYsvColdRing", 34, 16);
            if (ColdRing != null) FxKit.NoTint(ColdRing);

            Slam = Melee("ModYsvSlam", 1.4f, 1.4f, 20, 16, 0.2f);
            // SlamIce hits for 1.7 against Slam's 1.4, with the same knock, box and life.
            SlamIce = Melee("ModYsvSlamIce", 1.7f, 1.4f, 20, 16, 0.2f);
            Quake = FxKit.TimedHit("ModYsvQuake", "TrollGroundPoundBigShockwave", "FxYsvQuake", "Play", 0, 3, 0.6f, 1f);
            Strike.Ground(Quake, "FxYsvQuake", 26, 12, 46f, 18f);
            Spike = FxKit.TimedHit("ModYsvSpike", "skydropExplode", "FxYsvSpike", "Play", 1, 4, 0.9f, 0.8f);
            if (Spike != null)
            {
                FxFactory.SetDamage(Spike, 0.9f, -1, 0.8f, null, -1, 0, false, null, true);
                Strike.Ground(Spike, "FxYsvSpike", 9, 15, 16f, 9f);
                // Spike passes Ice to SetEffect, which is why BuildFloor runs before this method.
                FxFactory.SetEffect(Spike, true, 0, 0, 0, Ice, null, false, null, false);
            }
            // Cloned from the WebDropper template. SetMotion passes Spike, so Spike must be built
            // above this.
            GlacierRunner = FxFactory.Clone("WebDropper", "ModYsvGlacierRunner");
            if (GlacierRunner != null)
            {
                FxFactory.SetEffect(GlacierRunner, false, 0.5f, 0, 0, null, null, null, null, true);
                FxFactory.SetMotion(GlacierRunner, 210, 0, 0, Spike, 19, 0, true, -1f, true);
            }

            BellyHit = Melee("ModYsvBellyHit", 1.4f, 1.6f, 26, 18, 0.45f);
            // BellySpray's life of 0.45 matches BellyHit's hit life.
            BellySpray = FxKit.Visual("ModYsvBellySpray", "FxYsvBellySlide", "Spray", true, 0.45f);
            Strike.ArtAt(BellySpray, "FxYsvBellySlide", 22, 12);
            Smash = Melee("ModYsvSmash", 1.4f, 1.2f, 18, 14, 0.18f);

            RushHit = Melee("ModYsvRushHit", 1.1f, 1.6f, 20, 18, 0.3f);

            Sigil = FxKit.Visual("ModYsvSigil", "FxYsvChallenge", "Sigil", true);
            Strike.ArtAt(Sigil, "FxYsvChallenge", 8, 14);
            Brand = FxKit.Visual("ModYsvBrand", "FxYsvChallenge", "Brand", true);
            Strike.ArtAt(Brand, "FxYsvChallenge", 8, 14);
            ChallengeBang = FxKit.Visual("ModYsvChallengeBang", "FxYsvChallenge", "Bang");
            Strike.ArtAt(ChallengeBang, "FxYsvChallenge", 8, 14);

            GeodeSlam = Melee("ModYsvGeodeSlam", 1.4f, 1.3f, 22, 14, 0.18f);
            HalfSlam = Melee("ModYsvHalfSlam", 1.1f, 1.0f, 16, 12, 0.18f);
            GeodeShard = Bolt("ModYsvGeodeShard", "FxYsvGeodeShard", 200, 0.7f, 0.9f, 0.4f, 9, 6);
            GeodeCrack = FxKit.Visual("ModYsvGeodeCrack", "FxYsvGeodeCrack", "Play");
            Strike.ArtAt(GeodeCrack, "FxYsvGeodeCrack", 26, 36);

            PrismBolt = Bolt("ModYsvPrismBolt", "FxYsvPrismBolt", 190, 0.8f, 1.2f, 0.3f, 9, 7);
            PrismClip = Loop("FxYsvPrismBolt", "Fly", "ModYsvPrismFly");
            LensClip = Loop("FxYsvPrismBolt", "Lens", "ModYsvPrismLens");
            Add<YsvLensFx>(PrismBolt);
            var sl = SpriteSheets.Get("FxYsvSlabFlash");
            SlabFlash = sl != null ? FloorVisual("ModYsvSlabFlash", "FxYsvSlabFlash",
                new ClipBuilder(sl, "Flash", "ModYsvSlabFlash").Once().Build(), false) : null;

            // The smallest melee here: 0.4 damage, a 9 by 9 box and life 0.12.
            BroodBite = Melee("ModYsvBroodBite", 0.4f, 0.3f, 9, 9, 0.12f);

            foreach (var t in new[] { Breath, BlackBreath, WraithClaw, VortexBurst, Slam, SlamIce, Quake, Spike,
                                      BellyHit, Smash, RushHit,
                                      GeodeSlam, HalfSlam, GeodeShard, PrismBolt, BroodBite })
                Frost(t);
        }

        static void BuildHeroItems(Status slow)
        {
            BrideMark = Icicle("ModYsvRequiemIcicle", 1.2f, out BrideHit);
            // FxKit.Weakened builds the hero's hit from BrideHit with 0.6.
            HeroIcicleHit = FxKit.Weakened(BrideHit, "ModYsvHeroIcicleHit", 0.6f);
            // The marker is cloned and registered by name in FxFactory.Templates. SetEffect then
            // points its follow-up at HeroIcicleHit instead of BrideHit.
            HeroIcicleMark = MonsterFactory.ClonePrefab(BrideMark, "ModYsvHeroIcicle");
            FxFactory.Templates["ModYsvHeroIcicle"] = HeroIcicleMark;
            FxFactory.SetEffect(HeroIcicleMark, true, 0, 0, 0, HeroIcicleHit, null, null, null, false);
            // A ring of six hero icicles at radius 24.
            HeroRequiem = Ring("ModYsvHeroRequiem", HeroIcicleMark, 6, 24, -1);

            // The damage argument is 0 and the status is slow, so the nova only slows.
            // Strike.Ground gives it a 48 by 20 area.
            HeroNova = FxKit.TimedHit("ModYsvHeroNova", "TrollGroundPoundBigShockwave", "FxYsvNova", "Play",
                                      0, 4, 0, 0.6f, slow);
            if (HeroNova != null) Strike.Ground(HeroNova, "FxYsvNova", 26, 12, 48f, 20f);
        }
    }
}
