/*
 * Builds, once, the effect templates for one boss and keeps them in public static fields, along
 * with the animation clips and status indicators that other code spawns, plays or shows. Build is
 * the entry point. It fetches four statuses by name, builds the first set of strikes, then runs
 * BuildTier2, BuildTier3 and BuildEchoes in that order. Echoes come last because they read the
 * templates the earlier steps filled. Per-spawn behaviour goes through Hook, which chains actions
 * into FxFactory.OnSpawn under each template, so several hooks on one template all run. Play and
 * Span work on spawned instances rather than templates.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Content.Gods.Sylvene;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Umbrael
{
    // Umbrael's weapon strikes, each built once here as an FX template.
    public static class UmbraelFx
    {
        // ---- Templates ----

        public static GameObject SwapFlash;
        public static GameObject DecoySpawner, DecoyBurst, RingShard, EchoSmear;
        public static GameObject EchoMark, EchoQuick, EchoSparkle;
        public static GameObject EchoBite;
        public static GameObject ImpClaw, SmokeStep, MirrorShard, Darkness;
        public static GameObject LurkerBite, LurkerAmbush, LurkEyes;
        /// <summary>
        /// Looping clip taken from the mirror shard sheet's "Hot" animation. It is null when the
        /// sheet or animation is missing, and it is built to be handed to Play.
        /// </summary>
        public static exSpriteAnimClip ShardHot;

        public static GameObject TwinCut, TwinSwapCut;
        public static GameObject Nail, Pin, Pinned, NailRake;
        public static GameObject ReflectBolt, Pane, PaneShatter, PaneFlash;
        public static GameObject CoilBite, CoilSlither, GloamPool;
        public static GameObject DuskEdge, MothScale, Glitter, SandShard;
        public static GameObject RewindMark, RewindSnap;
        /// <summary>
        /// One clip per DuskRadii entry at the same index. An entry is null where the sheet has no
        /// "R" animation for that radius.
        /// </summary>
        public static exSpriteAnimClip[] DuskEdges;

        public static GameObject KingCleave, Crown, CrownShade;
        public static GameObject Scissor, PaleHalf, PaleCut, Crack;
        public static GameObject RejoinHit, RejoinCut;
        public static GameObject Feather, PrismFeather, LightThread;
        public static GameObject Quill, Caltrop, ShakeNail, GazeBeam, GazeEnd;
        public static GameObject Blackout, EyeFlash;
        public static GameObject WidowFang, GlazeWeb, GlazeCrack;
        public static GameObject WyrmBite, WyrmGlassBite;
        public static GameObject Corona, CoronaHit, EclipseBurst;
        public static GameObject VenomBite, InkUnder;
        public static GameObject ArgusScale, ArgusCatch;
        public static GameObject SwarmBite, SurgeBite, SwarmGlint, SwarmGhost, GhostBite;
        public static GameObject PendulumSpin, BladeHit;
        public static GameObject Tick, TimeRing, SandBall, SandGlass, SandShadow, SandColumn;
        /// <summary>
        /// Five looping clips whose index matches the digit in the animation name, so SandFill[3]
        /// is "Fill3".
        /// </summary>
        public static exSpriteAnimClip[] SandFill;
        /// <summary>
        /// The held glass's twelve drain steps, "Drain0" to "Drain11", and the same steps lit once
        /// a hit is held, "DrainHeld0" to "DrainHeld11" (WraithHeldTime).
        /// </summary>
        public static exSpriteAnimClip[] SandDrain, SandDrainHeld;
        /// <summary>
        /// Built in BuildTier3 from the crowned shade sheet; only ShadeIdle loops.
        /// </summary>
        public static exSpriteAnimClip ShadeRise, ShadeIdle, ShadeSwing, ShadeFade;
        /// <summary>
        /// Built from the pale half sheet; PaleCutClip plays once and the other three loop.
        /// </summary>
        public static exSpriteAnimClip PaleIdle, PaleRush, PaleDrift, PaleCutClip;
        public static exSpriteAnimClip InkLoop, InkFade, FeatherSplit;

        // ---- Status indicators ----

        public static StatusOverlayDef GlazeInd;
        /// <summary>
        /// Index 0 shows the "One" animation, 1 shows "Two" and 2 shows "Three", so a count of n
        /// uses entry n-1 and counts above three have no entry.
        /// </summary>
        public static StatusOverlayDef[] StuckInd;

        /// <summary>
        /// Adds a per-spawn action to a template without dropping the actions already registered
        /// for it.
        /// </summary>
        private static void Hook(GameObject tmpl, Action<GameObject> a)
        {
            // A template whose build failed is skipped before OnSpawn is touched, so no null key
            // is written.
            if (tmpl == null) return;
            Action<GameObject> prev;
            // prev stays null when the template has no hook yet, and the null-conditional call
            // below covers that case.
            FxFactory.OnSpawn.TryGetValue(tmpl, out prev);
            // Hooks registered earlier on the same template run first.
            FxFactory.OnSpawn[tmpl] = i => { prev?.Invoke(i); a(i); };
        }

        // Plays a clip on the effect's animation, adding the clip first if
        // the animation does not have it yet.
        public static void Play(GameObject fx, exSpriteAnimClip clip)
        {
            // Does nothing when the effect is missing, has no exSpriteAnimation, or the clip is
            // null.
            exSpriteAnimation anim = fx != null
                ? fx.GetComponent<exSpriteAnimation>() : null;
            if (anim == null || clip == null) return;
            // The lookup is by clip name, so repeated calls add the clip only once. A different
            // clip that shares a name already present is not added, and the existing one plays
            // instead.
            if (anim.GetAnimation(clip.name) == null) anim.AddAnimation(clip);
            anim.Play(clip.name);
        }

        // Lays a line sprite along a world segment.
        public static void Span(GameObject line, Vector2 a, Vector2 b)
        {
            if (line == null) return;
            // Direction and length both come from this one vector.
            Vector2 d = b - a;
            // The sprite starts at a, and its current z is kept so its depth stays the same.
            line.transform.position = new Vector3(a.x, a.y, line.transform.position.z);
            // Atan2 turns the direction into an angle: a=(0,0) and b=(0,10) give 90 degrees, so
            // the sprite points straight up.
            line.transform.rotation = Quaternion.Euler(
                0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
            // Length is expressed as scale per 32 units: a 64-unit segment gives x-scale 2. A
            // zero-length segment is clamped to 0.05 so the sprite never collapses to zero width.
            line.transform.localScale = new Vector3(
                Mathf.Max(0.05f, d.magnitude / 32f), 1f, 1f);
        }

        /// <summary>
        /// Gives each spawned instance a DarknessFx reset to this radius. The component is added
        /// only when the instance does not already have one, so a reused instance keeps a single
        /// component.
        /// </summary>
        private static void Dark(GameObject tmpl, float radius)
        {
            Hook(tmpl, i =>
                (i.GetComponent<DarknessFx>() ?? i.AddComponent<DarknessFx>())
                    .Reset(radius));
        }

        /// <summary>
        /// Returns null when the sheet is unknown or lacks the animation, and callers store that
        /// null as is. loop picks a looping clip, otherwise a play-once clip.
        /// </summary>
        private static exSpriteAnimClip Clip(string sheet, string anim,
            string name, bool loop)
        {
            SpriteSheet s = SpriteSheets.Get(sheet);
            if (s == null || !s.Has(anim)) return null;
            ClipBuilder b = new ClipBuilder(s, anim, name);
            return (loop ? b.Loop() : b.Once()).Build();
        }

        // A free sprite laid at its grid centre.
        private static GameObject Vis(string name, string sheet, string anim,
            int gx, int gy, bool loop = false, float life = 0f)
        {
            // The art is only positioned when the visual was actually built; a failed build
            // returns null.
            GameObject vis = FxKit.Visual(name, sheet, anim, loop, life);
            if (vis != null) Strike.ArtAt(vis, sheet, gx, gy);
            return vis;
        }

        // An aimed bite cloned from the rat attack, with its own damage and
        // hit box.
        private static GameObject Bite(string name, float damage, float knock,
            float w, float h, Status status = null, float chance = 1f)
        {
            // Every bite starts from the same rat attack clone, so bites differ only in the
            // damage, knockback, status and hit box set below.
            GameObject bite = AimedMelee.Rotating(
                FxFactory.Clone("DamageGiantRatAttack", name));
            // With the defaults a bite carries no status and a chance of 1.
            FxFactory.SetDamage(bite, damage, -1f, knock, status, chance);
            Strike.HitBox(bite, w, h);
            return bite;
        }

        // A projectile on the skeleton mage's bolt, reskinned with its own
        // sprite; bouncing ones get their motion set as well.
        private static GameObject Missile(string name, string sheet, float speed,
            float life, float damage, float knock, float w, float h,
            bool bounce = false, Status status = null, float chance = 1f)
        {
            // Every missile is built on the same bolt base with its sheet's "Fly" animation; the
            // caller's values set speed, life, damage and knockback.
            GameObject g = FxKit.Projectile(name, "DFX_skelMageNewProjectile",
                sheet, "Fly", speed, life, damage, knock, status, chance);
            if (g == null) return null;
            // Only bouncing missiles get this extra motion call, which reuses the same speed
            // value.
            if (bounce)
                FxFactory.SetMotion(g, speed, 0f, 0f, null, 50f, 0f, true,
                    1f, true);
            // Runs only for a built missile, because a null result returned above.
            Strike.HitBox(g, w, h);
            return g;
        }

        public static void Build()
        {
            // Statuses are fetched once by name and passed down to the tier builders; poison is
            // only used by the venom bite.
            Status daze = FxFactory.GetStatus("StatusDizzy");
            Status root = FxFactory.GetStatus("StatusStuckToFloor");
            Status slow = FxFactory.GetStatus("StatusLavaSteveGoo");
            Status poison = FxFactory.GetStatus("StatusPoisoned");

            // Every Vis call passes the sheet's grid cell that its art is laid at, e.g. 12,24
            // here.
            SwapFlash = Vis("ModSwapFlash", "FxSwapFlash", "Play", 12, 24);

            // Reflections: the mark and its quick and sparkle variants share
            // one sheet.
            EchoMark = Vis("ModUmbEchoMark", "FxUmbEchoMark", "Play", 12, 16);
            EchoQuick = Vis("ModUmbEchoQuick", "FxUmbEchoMark", "Quick", 12, 16);
            EchoSparkle = Vis("ModUmbEchoSparkle", "FxUmbEchoMark", "Sparkle", 12, 16);
            EchoSmear = Vis("ModEchoSmear", "FxUmbEchoSmear", "Play", 12, 20);
            // Built here so it exists before BuildEchoes hooks the bite echoes that spawn it.
            EchoBite = Vis("ModUmbEchoBite", "FxUmbEchoBite", "Play", 9, 11);

            // Uses the sky-drop explosion as its base, reskinned with its own sheet.
            DecoyBurst = FxKit.TimedHit("ModDecoyBurst", "skydropExplode",
                "FxDecoyBurst", "Play", 1, 3, 0.75f, 0.6f, null, 1f, 0f, 0.6f);
            // Positions the burst's art and ground area using the same sheet that was passed to
            // TimedHit.
            Strike.Ground(DecoyBurst, "FxDecoyBurst", 26, 14, 22f, 12f);

            // The signature melee.
            ImpClaw = AimedMelee.Rotating(GodsBArc.Swipe("ModImpClaw",
                "OrcSwipe", "FxUmbImpClaw", "Play", 9, 12, 0.6f, 0.5f));
            // Sets this strike's collider, sized 16 by 14 with 5 as the third value.
            Strike.Collider(ImpClaw, 16f, 14f, 5f);

            SmokeStep = Vis("ModUmbSmokeStep", "FxUmbSmokeStep", "Life", 19, 16);
            // Each spawned smoke step darkens a radius of 16.
            Dark(SmokeStep, 16f);

            // Bouncing mirror shards, armed when they spawn.
            MirrorShard = Missile("ModMirrorShard", "FxMirrorShard", 200f, 1.4f,
                0.6f, 0.4f, 9f, 6f, true);
            // Built from the shard's own sheet; it is not attached to the template and has to be
            // played on spawned shards.
            ShardHot = Clip("FxMirrorShard", "Hot", "ModMirrorShardHot", true);
            // Each spawned shard gets a BankShotFx, reused if the instance already has one, and
            // re-armed on every spawn.
            Hook(MirrorShard, i => (i.GetComponent<BankShotFx>()
                ?? i.AddComponent<BankShotFx>()).Arm());
            // Same base as the mirror shard but with no bounce, a shorter life (0.9) and half the
            // damage (0.3).
            RingShard = Missile("ModRingShard", "FxUmbRingShard", 170f, 0.9f,
                0.3f, 0.3f, 8f, 5f);

            Darkness = Vis("ModDarkness", "FxDarkness", "Life", 30, 24);
            // Radius 26, wider than the smoke step's 16.
            Dark(Darkness, 26f);

            LurkerBite = Bite("ModLurkerBite", 0.8f, 0.5f, 14f, 12f);
            // Twice the lurker bite's damage (1.6 against 0.8), more knockback, and a 0.5 chance
            // to daze.
            LurkerAmbush = Bite("ModLurkerAmbush", 1.6f, 1.2f, 14f, 12f,
                daze, 0.5f);
            // Loops with no life value passed.
            LurkEyes = Vis("ModUmbLurkEyes", "FxUmbLurkEyes", "Loop",
                8, 8, true);

            // The order matters: BuildEchoes skips null templates, so running it before the tiers
            // would leave their strikes without echoes.
            BuildTier2(daze, root, slow);
            BuildTier3(daze, root, slow, poison);
            BuildEchoes();

            Plugin.Log.LogInfo("Umbrael FX templates built");
        }

        // Radii of the dusk edge clips.
        public static readonly int[] DuskRadii = { 16, 20, 24, 28, 32 };

        /// <summary>
        /// Maps a source template to its full-strength echo and is filled only in BuildEchoes.
        /// Sources whose echo failed have no entry, and the 0.5 echo is not kept here.
        /// </summary>
        public static readonly Dictionary<GameObject, GameObject> FullEcho =
            new Dictionary<GameObject, GameObject>();

        // The second charge's strikes.
        private static void BuildTier2(Status daze, Status root, Status slow)
        {
            // TwinCut and TwinSwapCut share the base, sheet, frames and collider; the swap version
            // only raises the two values after the frames, 1.1 and 0.8 against 1 and 0.7.
            TwinCut = AimedMelee.Rotating(GodsBArc.Swipe("ModTwinCut",
                "OrcSwipe2", "FxUmbTwinCut", "Play", 10, 14, 1f, 0.7f));
            Strike.Collider(TwinCut, 18f, 16f, 6f);
            TwinSwapCut = AimedMelee.Rotating(GodsBArc.Swipe("ModTwinSwapCut",
                "OrcSwipe2", "FxUmbTwinCut", "Play", 10, 14, 1.1f, 0.8f));
            Strike.Collider(TwinSwapCut, 18f, 16f, 6f);

            // Fast and short-lived: at 230 speed and 0.45 life it covers about 103 units.
            Nail = Missile("ModUmbNail", "FxUmbNail", 230f, 0.45f, 0.8f,
                0.3f, 8f, 5f);
            // Built before Pin because Pin's contacts refer to it.
            Pinned = Vis("ModUmbPinned", "FxUmbPinned", "Play", 10, 13);
            // Carries the root status, fetched as "StatusStuckToFloor" in Build.
            Pin = Missile("ModNailshadePin", "FxUmbPin", 270f, 0.55f, 0.6f,
                0.2f, 10f, 5f, false, root);
            // Wires Pinned into the pin's contacts, and only when the pin was built.
            if (Pin != null) FxFactory.SetContacts(Pin, true, Pinned);
            // The extra trailing arguments set a status of null, a chance of 1 and a further value
            // of 0.2.
            NailRake = AimedMelee.Rotating(GodsBArc.Swipe("ModNailshadeRake",
                "OrcSwipe2", "FxUmbNailRake", "Play", 10, 13, 1f, 0.8f, null,
                1f, 0.2f));
            Strike.Collider(NailRake, 18f, 16f, 6f);

            // Bounces and lasts 2.6, the longest life among these missiles.
            ReflectBolt = Missile("ModReflectBolt", "FxReflectBolt", 185f,
                2.6f, 0.9f, 0.5f, 9f, 7f, true);
            // The component is added once and, unlike the other hooks, not armed on each spawn.
            Hook(ReflectBolt, i =>
            {
                if (i.GetComponent<WitchBoltFx>() == null)
                    i.AddComponent<WitchBoltFx>();
            });

            // Built first because Pane takes it as an argument.
            PaneShatter = Vis("ModUmbPaneShatter", "FxUmbMirrorPane", "Shatter",
                12, 22);
            Pane = FxKit.Inert("ModUmbMirrorPane", "FxUmbMirrorPane", "Rise",
                true, 0f, PaneShatter, "Idle", 5);
            if (Pane != null)
            {
                // Uses the same grid cell, 12,22, as the shatter and flash, so all three pane
                // visuals line up.
                Strike.ArtAt(Pane, "FxUmbMirrorPane", 12, 22);
                // Every spawned pane re-arms its MirrorPaneFx, reusing the component when present.
                Hook(Pane, i =>
                    (i.GetComponent<MirrorPaneFx>()
                        ?? i.AddComponent<MirrorPaneFx>()).Arm());
            }
            PaneFlash = Vis("ModUmbPaneFlash", "FxUmbMirrorPane", "Flash",
                12, 22);

            CoilBite = Bite("ModGloamcoilBite", 1f, 0.6f, 14f, 12f);
            // A body hit rather than a clone of the rat attack, made to rotate like the bites.
            CoilSlither = AimedMelee.Rotating(
                FxKit.BodyHit("ModGloamcoilSlither", 0.8f, 0.5f, 0.8f, 0.4f));
            Strike.HitBox(CoilSlither, 22f, 10f);

            GloamPool = Vis("ModGloamPool", "FxUmbGloamPool", "Life", 16, 12);
            // Radius 13, the smallest darkness in the set.
            Dark(GloamPool, 13f);
            // Starts on R16, the first radius. The other radii are swapped in at run time from
            // DuskEdges.
            DuskEdge = Vis("ModUmbDuskEdge", "FxUmbDuskEdge", "R16",
                35, 29, true);
            // Sized from DuskRadii, so DuskEdges[i] matches DuskRadii[i]; for example DuskEdges[2]
            // is built from "R24".
            DuskEdges = new exSpriteAnimClip[DuskRadii.Length];
            for (int i = 0; i < DuskRadii.Length; i++)
                DuskEdges[i] = Clip("FxUmbDuskEdge", "R" + DuskRadii[i],
                    "ModUmbDuskEdgeR" + DuskRadii[i], true);
            MothScale = Missile("ModMothScale", "FxUmbMothScale", 210f, 0.5f,
                0.8f, 0.35f, 8f, 6f);

            // A cloud carrying the slow status fetched as "StatusLavaSteveGoo".
            Glitter = FxKit.Cloud("ModGlitterDust", "FxUmbGlitter", "Life",
                70f, 0.15f, 0.5f, slow);
            if (Glitter != null)
            {
                Strike.HitBox(Glitter, 22f, 14f);
                Strike.ArtAt(Glitter, "FxUmbGlitter", 13, 13);
                // Adds GlitterFx once per instance; it is not re-armed.
                Hook(Glitter, i =>
                {
                    if (i.GetComponent<GlitterFx>() == null)
                        i.AddComponent<GlitterFx>();
                });
            }
            SandShard = Missile("ModSandShard", "FxUmbSandShard", 190f, 0.6f,
                0.9f, 0.4f, 8f, 6f);

            // RewindMark and RewindSnap share a sheet and grid cell, so they overlap exactly.
            RewindMark = Vis("ModRewindMark", "FxUmbRewind", "Mark", 13, 22);
            RewindSnap = Vis("ModRewindSnap", "FxUmbRewind", "Snap", 13, 22);
        }

        // The third charge's strikes.
        private static void BuildTier3(Status daze, Status root, Status slow,
            Status poison)
        {
            // The largest swipe collider in the set at 32 by 26, with the highest damage values,
            // 1.5 and 1.3.
            KingCleave = AimedMelee.Rotating(GodsBArc.Swipe("ModKingCleave",
                "OrcSwipe2", "FxUmbKingCleave", "Play", 16, 26, 1.5f, 1.3f,
                null, 1f, 0.25f, 1));
            Strike.Collider(KingCleave, 32f, 26f, 8f);

            Crown = Vis("ModUmbCrown", "FxUmbCrown", "Fly", 10, 7, true);

            // The crowned shade and the clips it is played with.
            CrownShade = Vis("ModUmbCrownShade", "FxUmbCrownShade", "Rise",
                22, 46);
            // Only applied when the shade was built, since a failed Vis returns null.
            if (CrownShade != null)
                FxFactory.SetEffect(CrownShade, false, 0f, 0f, 0f, null,
                    null, true, null, false);
            // Only ShadeIdle loops; Rise, Swing and Fade are built to play once.
            ShadeRise = Clip("FxUmbCrownShade", "Rise", "ModUmbShadeRise",
                false);
            ShadeIdle = Clip("FxUmbCrownShade", "Idle", "ModUmbShadeIdle",
                true);
            ShadeSwing = Clip("FxUmbCrownShade", "Swing", "ModUmbShadeSwing",
                false);
            ShadeFade = Clip("FxUmbCrownShade", "Fade", "ModUmbShadeFade",
                false);

            // The trailing arguments set no status, a chance of 1, -1 as the next value and 2 as
            // the last.
            Scissor = AimedMelee.Rotating(GodsBArc.Swipe("ModSunderedCross",
                "OrcSwipe2", "FxUmbScissor", "Play", 10, 12, 1.2f, 0.9f,
                null, 1f, -1f, 2));
            Strike.Collider(Scissor, 22f, 18f, 8f);

            // Starts on the Idle loop. PaleIdle builds that same animation under its own name, so
            // Play can return to it.
            PaleHalf = Vis("ModUmbPaleHalf", "FxUmbPaleHalf", "Idle",
                26, 35, true);
            PaleIdle = Clip("FxUmbPaleHalf", "Idle", "ModUmbPaleIdle", true);
            PaleRush = Clip("FxUmbPaleHalf", "Rush", "ModUmbPaleRush", true);
            PaleDrift = Clip("FxUmbPaleHalf", "Drift", "ModUmbPaleDrift", true);
            // Named differently from the PaleCut strike template below.
            PaleCutClip = Clip("FxUmbPaleHalf", "Cut", "ModUmbPaleCutAnim",
                false);
            PaleCut = AimedMelee.Rotating(GodsBArc.Swipe("ModSunderedPaleCut",
                "OrcSwipe2", "FxUmbPaleCut", "Play", 13, 13, 0.6f, 0.6f,
                null, 1f, -1f, 1));
            Strike.Collider(PaleCut, 24f, 16f, 10f);

            // Crack and LightThread are line sprites that Span can lay along a segment; only the
            // thread has a life, 0.3.
            Crack = Vis("ModUmbCrack", "FxUmbCrack", "Line", 0, 1, true);
            LightThread = Vis("ModUmbLightThread", "FxUmbLightThread",
                "Line", 0, 1, false, 0.3f);
            if (Crack != null)
                FxFactory.SetEffect(Crack, false, 0f, 0f, 0f, null, null,
                    false, null, true);
            // The 0.3 here is the same value as the thread's life in the Vis call.
            if (LightThread != null)
                FxFactory.SetEffect(LightThread, false, 0.3f, 0f, 0f, null,
                    null, false, null, true);

            RejoinHit = FxKit.BodyHit("ModUmbRejoinHit", 1.4f, 1f, 1f, 0.3f);
            // A 14 by 14 box with a further offset of 8.
            Strike.HitBox(RejoinHit, 14f, 14f, 0f, 8f);
            RejoinCut = Vis("ModUmbRejoinCut", "FxUmbRejoinCut", "Play",
                12, 10);

            // Feather and PrismFeather have identical stats and sheet; only the prism version gets
            // FeatherSplitFx.
            Feather = Missile("ModSeraphFeather", "FxUmbFeather", 190f, 1.2f,
                1f, 0.4f, 9f, 6f, true);
            PrismFeather = Missile("ModSeraphPrism", "FxUmbFeather", 190f,
                1.2f, 1f, 0.4f, 9f, 6f, true);
            // Each spawned prism feather re-arms its FeatherSplitFx.
            Hook(PrismFeather, i =>
                (i.GetComponent<FeatherSplitFx>()
                    ?? i.AddComponent<FeatherSplitFx>()).Arm());
            // A play-once split clip from the same feather sheet.
            FeatherSplit = Clip("FxUmbFeather", "Split", "ModUmbFeatherSplit",
                false);

            // A ground hazard, left behind by the quill.
            Caltrop = FxFactory.Clone("SkMageSlimeEffect",
                "ModBristleCaltrop");
            // Built before the quill because the quill's SetEffect takes it as an argument.
            if (Caltrop != null)
            {
                SpriteSheet cs = SpriteSheets.Get("FxUmbCaltrop");
                // The damage events on frames 2 and 11 limit harm to that stretch of the clip; the
                // other frames deal none.
                FxFactory.Reskin(Caltrop,
                    new ClipBuilder(cs, "Life", "ModBristleCaltropLife").Once()
                        .Ev(2, "AnimDamageOn").Ev(11, "AnimDamageOff").Build(),
                    cs);
                FxFactory.SetEffect(Caltrop, true, 0f, 0f, 0f, null, null,
                    null, 1f, null);
                FxFactory.SetDamage(Caltrop, 0.4f, 0.6f, 0.05f, null, -1f,
                    -1f, false, null, true);
                FxKit.NoTint(Caltrop);
                // Positions the caltrop's art and ground area with its own sheet.
                Strike.Ground(Caltrop, "FxUmbCaltrop", 6, 7, 12f, 6f);
            }
            // The quill is made directly instead of through Missile, so its hit box and art are
            // set separately below.
            Quill = FxKit.Projectile("ModBristleQuill",
                "DFX_skelMageNewProjectile", "FxUmbQuill", "Fly", 150f, 0.42f,
                1f, 0.4f, null, 1f, 0f, 0f, false);
            if (Quill != null)
            {
                Strike.HitBox(Quill, 7f, 7f);
                Strike.ArtAt(Quill, "FxUmbQuill", 4, 10);
                // The 0.42 here matches the quill's life, and the caltrop is passed in as the
                // effect to leave.
                FxFactory.SetEffect(Quill, false, 0.42f, 0f, 0f, Caltrop,
                    null, null, null, false);
            }
            // Reuses the nail's sheet with its own speed, life and damage.
            ShakeNail = Missile("ModBristleShakeNail", "FxUmbNail", 210f,
                0.4f, 0.6f, 0.3f, 8f, 5f);

            // One indicator per stuck count.
            StuckInd = new[]
            {
                ModStatus.Indicator("ModUmbStuck1", "FxUmbStuckShot", "One",
                    0f, OverlayAt.Above, persist: false),
                ModStatus.Indicator("ModUmbStuck2", "FxUmbStuckShot", "Two",
                    0f, OverlayAt.Above, persist: false),
                ModStatus.Indicator("ModUmbStuck3", "FxUmbStuckShot", "Three",
                    0f, OverlayAt.Above, persist: false),
            };

            // The gaze beam, anchored at its left edge, with an end cap.
            GazeBeam = FxFactory.Clone("DamageBeholderBeam", "ModGazeBeam");
            // Everything for the beam, including its end cap, is built only when the clone
            // succeeds, so GazeEnd stays null otherwise.
            if (GazeBeam != null)
            {
                SpriteSheet bs = SpriteSheets.Get("FxUmbBeam");
                FxFactory.Reskin(GazeBeam,
                    new ClipBuilder(bs, "Play", "ModGazeBeamClip").Once()
                        .Build(),
                    bs);
                // Built before the beam's SetEffect call, which takes it as an argument.
                GazeEnd = FxKit.Visual("ModGazeBeamEnd", "FxUmbBeam", "End",
                    false, 0f);
                if (GazeEnd != null)
                {
                    FxFactory.SetEffect(GazeEnd, true, 0f, 0f, 0f, null, null,
                        true, null, true);
                    exSprite endSprite = GazeEnd.GetComponent<exSprite>();
                    if (endSprite != null)
                    {
                        // Anchoring at the middle left with zero offset makes the cap's position
                        // its left edge.
                        endSprite.anchor = exPlane.Anchor.MidLeft;
                        endSprite.offset = Vector2.zero;
                    }
                }
                // The end cap is passed to the beam here.
                FxFactory.SetEffect(GazeBeam, true, 0f, 0f, 0f, GazeEnd, null,
                    true, null, true);
                FxFactory.SetDamage(GazeBeam, 1.1f, 1f, 0.4f, null, -1f,
                    -1f, true, null, true);
                exSprite beamSprite = GazeBeam.GetComponent<exSprite>();
                if (beamSprite != null)
                {
                    // The beam is anchored at its left edge like the cap, and its colour is reset
                    // to white.
                    beamSprite.anchor = exPlane.Anchor.MidLeft;
                    beamSprite.offset = Vector2.zero;
                    beamSprite.color = Color.white;
                }
                // A long, thin collider: 50 by 8, with 25 as the third value.
                Strike.Collider(GazeBeam, 50f, 8f, 25f);
                FxKit.NoTint(GazeBeam);
            }
            Blackout = Vis("ModUmbBlackout", "FxUmbBlackout", "Life", 102, 79);
            // Radius 90, by far the largest darkness.
            Dark(Blackout, 90f);
            EyeFlash = Vis("ModUmbEyeFlash", "FxUmbEyeFlash", "Play", 93, 78);

            WidowFang = AimedMelee.Rotating(GodsBArc.Swipe("ModWidowFang",
                "OrcSwipe2", "FxUmbWidowFang", "Play", 8, 14, 1.2f, 0.8f));
            Strike.Collider(WidowFang, 16f, 18f, 6f);
            // A ground hit carrying the root status.
            GlazeWeb = FxKit.TimedHit("ModUmbGlazeWeb", "TrollGroundPoundBigShockwave",
                "FxUmbGlazeWeb", "Play", 4, 6, 0.4f, 0.1f, root);
            Strike.Ground(GlazeWeb, "FxUmbGlazeWeb", 15, 36, 24f, 12f);
            GlazeCrack = Vis("ModUmbGlazeCrack", "FxUmbGlazeCrack", "Play",
                15, 24);
            // An indicator that does not persist, like the stuck ones.
            GlazeInd = ModStatus.Indicator("ModUmbGlaze", "FxUmbGlaze", "Loop",
                0f, OverlayAt.Above, persist: false);

            WyrmBite = Bite("ModWyrmBite", 1.1f, 0.8f, 16f, 14f);
            // Same hit box as WyrmBite with less knockback (0.6), plus a 0.35 chance to daze.
            WyrmGlassBite = Bite("ModWyrmGlassBite", 1.1f, 0.6f, 16f, 14f,
                daze, 0.35f);

            Corona = Vis("ModUmbCorona", "FxUmbCorona", "Loop", 30, 29, true);
            // A wide body hit, 52 by 28 with an offset of 8, for the looping corona.
            CoronaHit = FxKit.BodyHit("ModUmbCoronaHit", 0.4f, 1f, 0.2f, 0.1f);
            Strike.HitBox(CoronaHit, 52f, 28f, 0f, 8f);
            EclipseBurst = FxKit.TimedHit("ModUmbEclipseBurst",
                "TrollGroundPoundBigShockwave", "FxUmbEclipseBurst", "Play",
                1, 3, 1.2f, 1.2f);
            Strike.Ground(EclipseBurst, "FxUmbEclipseBurst", 28, 22, 44f, 22f);

            // Carries poison at a 0.6 chance; its two echoes get their own art in BuildEchoes.
            VenomBite = AimedMelee.Rotating(GodsBArc.Swipe("ModUndertowVenom",
                "OrcSwipe", "FxUmbVenomBite", "Play", 9, 9, 1.2f, 0.6f,
                poison, 0.6f, -1f, 2));
            Strike.Collider(VenomBite, 16f, 14f, 6f);

            // Passed no follow-up visual and no next animation, unlike the mirror pane.
            InkUnder = FxKit.Inert("ModUmbInkUnder", "FxUmbInkUnder", "Spread",
                false, 0f, null, null, 1);
            if (InkUnder != null)
            {
                Strike.ArtAt(InkUnder, "FxUmbInkUnder", 15, 8);
                // Only called inside the guard, though Dark itself also ignores a null template.
                Dark(InkUnder, 14f);
            }
            // Loop and fade clips for the ink, played on spawned instances.
            InkLoop = Clip("FxUmbInkUnder", "Loop", "ModUmbInkLoop", true);
            InkFade = Clip("FxUmbInkUnder", "Fade", "ModUmbInkFade", false);

            ArgusScale = Missile("ModArgusScale", "FxUmbArgusScale", 200f,
                0.6f, 1f, 0.4f, 9f, 7f);
            ArgusCatch = Vis("ModUmbArgusCatch", "FxUmbArgusCatch", "Play",
                12, 25);

            SwarmBite = AimedMelee.Rotating(GodsBArc.Swipe("ModSwarmBite",
                "OrcSwipe", "FxUmbSwarmBite", "Play", 8, 11, 1.1f, 0.6f,
                null, 1f, -1f, 1));
            Strike.Collider(SwarmBite, 24f, 22f, 10f);
            // SurgeBite and GhostBite share a box size; the ghost bite's first value is half as
            // large, 0.25 against 0.5.
            SurgeBite = FxKit.BodyHit("ModUmbSurgeBite", 0.5f, 1f, 0.5f, 0.1f);
            Strike.HitBox(SurgeBite, 24f, 18f, 0f, 10f);
            SwarmGlint = Vis("ModUmbSwarmGlint", "FxUmbSwarmGlint", "Play",
                10, 16);
            SwarmGhost = Vis("ModUmbSwarmGhost", "FxUmbSwarmGhost", "Fly",
                19, 17, true);
            // Only applied when the ghost was built.
            if (SwarmGhost != null)
                FxFactory.SetEffect(SwarmGhost, false, 0f, 0f, 0f, null,
                    null, true, null, false);
            GhostBite = FxKit.BodyHit("ModUmbGhostBite", 0.25f, 1f, 0.3f, 0.1f);
            Strike.HitBox(GhostBite, 24f, 18f, 0f, 10f);

            PendulumSpin = FxKit.TimedHit("ModPendulumSpin",
                "TrollGroundPoundBigShockwave", "FxUmbPendulumSpin", "Play",
                1, 4, 1.5f, 1f);
            Strike.Ground(PendulumSpin, "FxUmbPendulumSpin", 16, 16, 30f, 24f);
            BladeHit = FxKit.BodyHit("ModUmbBladeHit", 1f, 1f, 0.6f, 0.12f);
            // A thin 30 by 10 box with an offset of 2.
            Strike.HitBox(BladeHit, 30f, 10f, 0f, 2f);
            Tick = Vis("ModUmbTick", "FxUmbTick", "Play", 5, 12);
            // Loops but has a 1.5 life.
            TimeRing = Vis("ModUmbTimeRing", "FxUmbTimeRing", "Loop", 42, 36,
                true, 1.5f);
            SandBall = Missile("ModSandBall", "FxUmbSandBall", 170f, 0.75f,
                1.2f, 0.6f, 9f, 8f);

            // One fill clip per grain count.
            SandGlass = Vis("ModUmbSandGlass", "FxUmbSandGlass", "Fill0",
                8, 17, true);
            // Fixed at five to match Fill0 to Fill4; SandGlass itself starts on Fill0.
            SandFill = new exSpriteAnimClip[5];
            for (int i = 0; i < 5; i++)
                SandFill[i] = Clip("FxUmbSandGlass", "Fill" + i,
                    "ModUmbSandFill" + i, true);
            SandDrain = new exSpriteAnimClip[12];
            SandDrainHeld = new exSpriteAnimClip[12];
            for (int i = 0; i < 12; i++)
            {
                SandDrain[i] = Clip("FxUmbSandGlass", "Drain" + i, "ModUmbSandDrain" + i, true);
                SandDrainHeld[i] = Clip("FxUmbSandGlass", "DrainHeld" + i, "ModUmbSandDrainHeld" + i, true);
            }

            // Shares the sheet and grid cell 14,83 with the sand column, so the shadow sits under
            // the falling column.
            SandShadow = Vis("ModUmbSandShadow", "FxUmbSandColumn", "Shadow",
                14, 83, false, 0f);
            SandColumn = FxKit.TimedHit("ModUmbSandColumn",
                "TrollGroundPoundBigShockwave", "FxUmbSandColumn", "Fall",
                2, 4, 0.2f, 1f);
            Strike.Ground(SandColumn, "FxUmbSandColumn", 14, 83, 20f, 10f);
        }

        // Registers a full-strength and a half-strength echo of each shared
        // strike.
        private static void BuildEchoes()
        {
            // The shared strikes to echo; templates that failed to build are skipped.
            foreach (GameObject tmpl in new[] {
                ImpClaw, MirrorShard, LurkerBite, LurkerAmbush, TwinCut,
                TwinSwapCut, Nail, ReflectBolt, CoilBite, MothScale,
                SandShard, KingCleave, Scissor, Feather, Quill, GazeBeam,
                WidowFang, WyrmBite, WyrmGlassBite, VenomBite, ArgusScale,
                SwarmBite, PendulumSpin, SandBall })
            {
                if (tmpl == null) continue;
                // The echo made without a scale is stored as the full-strength one.
                GameObject e = FxKit.EchoOf(tmpl);
                if (e != null)
                {
                    // The name gets a suffix: a template named X gives "XEchoWhole". It is
                    // registered in Templates under that name, replacing any entry already there.
                    e.name = tmpl.name + "EchoWhole";
                    FxFactory.Templates[e.name] = e;
                    FullEcho[tmpl] = e;
                }
                // The 0.5 echo's return value is not kept.
                FxKit.EchoOf(tmpl, 0.5f);
            }

            // Echoes of the bites spawn the echo bite art.
            foreach (GameObject h in new[] { LurkerBite, LurkerAmbush,
                CoilBite, WyrmBite, WyrmGlassBite })
            {
                if (h == null) continue;
                // Handles both echoes of a bite: the one FindEcho returns and the stored full one.
                // A bite with no full entry yields null, and nulls are skipped.
                foreach (GameObject e in new[] { FxKit.FindEcho(h),
                    FullEcho.TryGetValue(h, out GameObject f) ? f : null })
                    if (e != null)
                        Hook(e, i =>
                        {
                            // EchoBite is checked when the hook runs, and the art spawns at the
                            // echo instance's position.
                            if (EchoBite != null)
                                SystemPool.Spawn(EchoBite, i.transform.position);
                        });
            }
            // The venom bite's echoes get their own art and damage frame.
            EchoArt(FxKit.FindEcho(VenomBite), "FxUmbVenomBite", "Echo", 2);
            // VenomBite is null-checked first, because Dictionary.TryGetValue throws on a null
            // key.
            if (VenomBite != null && FullEcho.TryGetValue(VenomBite,
                    out GameObject vf))
                EchoArt(vf, "FxUmbVenomBite", "Echo", 2);
        }

        // Reskins an echo with its own clip, dealing damage on a single frame,
        // and makes all its sprites slightly translucent.
        private static void EchoArt(GameObject echo, string sheet, string anim,
            int damageFrame)
        {
            SpriteSheet s = SpriteSheets.Get(sheet);
            // Returns without changes when the echo, the sheet or the animation is missing.
            if (echo == null || s == null || !s.Has(anim)) return;
            // The clip is named after the echo. Damage turns on at damageFrame and off on the next
            // frame: with 2, it is on at frame 2 and off at 3, so the echo hurts on one frame
            // only.
            ClipBuilder b = new ClipBuilder(s, anim, echo.name + "Clip")
                .Once().Ev(damageFrame, "AnimDamageOn")
                .Ev(damageFrame + 1, "AnimDamageOff");
            FxFactory.Reskin(echo, b.Build(), s);
            // Passing true includes inactive children. Every sprite becomes white at 0.9 alpha,
            // replacing any earlier colour.
            foreach (exSprite s2 in echo.GetComponentsInChildren<exSprite>(true))
                s2.color = new Color(1f, 1f, 1f, 0.9f);
        }
    }
}
