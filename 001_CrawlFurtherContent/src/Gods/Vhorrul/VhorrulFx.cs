/*
 * Builds every effect template and status the Vhorrul enemies use and keeps them in static fields
 * for their behaviours; until Build runs, those fields are null or empty. Build fetches three game
 * statuses, makes four new ones, then builds the floor, tier 1, 2, 3a and 3b templates in that
 * order, because later templates take earlier ones (WaxPuddle, BurningPool, PyreWax, EggGlob,
 * LanternBlast) as leave-behinds or payloads at the moment they are built. Hook attaches behaviour
 * components to instances as they spawn, and Flame marks a template as fire so its instances
 * ignite wax.
 */
using System;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;
using CFStrike = CrawlFurther.Monsters.Strike;

namespace CrawlFurther.Content.Gods.Vhorrul
{
    public static class VhorrulFx
    {
        // floor
        public static GameObject WaxPuddle, BurningPool, WaxLine, LineFlare, Pyre, PyreWax, WickTrail;
        /// <summary>
        /// CandleBolt is filled in BuildTier2 and LanternOrb and LanternBlast in BuildTier3b,
        /// despite this heading; HitSplat is filled last of all in Build.
        /// </summary>
        public static GameObject CandleBolt, LanternOrb, LanternBlast, HitSplat;

        // tier 1
        public static GameObject WaxGlob, MoltenGlob, WickBite, WickDashHit, WickDashTrail;
        public static GameObject Flare, Upwell, AshPuff, EmberPuff, MothDive;

        // tier 2
        public static GameObject KnightCut, KnightCut3, SealRing, LitRing, KindledSpill;
        public static GameObject WormBite, WaxRoad, SowDrop, EggGlob, WaxEgg, EggHatch;
        public static GameObject Glance, MatronRake, EmberMoth;
        public static GameObject CandelabraFlame, Fork;

        // tier 3a
        public static GameObject ColossusFist, ToppleShadow, CenserSmash, SigilFlame, LadleFan, BoilWave, LadleSwing;
        public static GameObject HexFlame, Poppet, Thread, WyrmStrike, CoilFlame, CoilClose, ScorpSnap;
        public static GameObject FuseSpark, FuseSmoke, FuseBlast, MotherSlam;
        /// <summary>
        /// They start empty so that reading them before Build finds no entries; ToppleHit later
        /// gets four and StokeRing three.
        /// </summary>
        public static GameObject[] ToppleHit = new GameObject[0], StokeRing = new GameObject[0];
        /// <summary>
        /// Filled with four clips, S0 to S3, one per wax layer from 0 to ColossusAccrete.MaxLayers.
        /// </summary>
        public static exSpriteAnimClip[] ShadowLengths = new exSpriteAnimClip[0];

        // tier 3b
        public static GameObject Grubling, GrubPop, GrubPopLit, GrubBrood, TickBite, TickDrop;
        public static GameObject SeraphLance, Smother, AshCloud;
        public static GameObject SoulCone, WheelFire, Drip, RingFlare, VotiveFlame;

        /// <summary>
        /// Extra clips built beside their templates; each stays null if its template's block is
        /// skipped.
        /// </summary>
        public static exSpriteAnimClip MothHunt, CoilWhite, PoppetFlinch, PoppetMelt, GrubLit;

        /// <summary>
        /// OnFire, Slow and Daze are fetched from the game by name; Kindled, Prone, Fever and
        /// Soulless come from MakeStatus and are null if its model is missing.
        /// </summary>
        public static Status Kindled, Prone, Fever, Soulless, OnFire, Slow, Daze;

        public const float PyreFlameRadius = 15f;

        /// <summary>
        /// Also reused as the width of the WickDashHit and MothDive boxes, so changing it widens
        /// those hits too.
        /// </summary>
        public const float PyreWaxRadius = 13f;

        public static void Build()
        {
            // Fetched first because the floor and tier builders pass them into zones, hits and
            // projectiles.
            OnFire = FxFactory.GetStatus("StatusOnFire");
            Slow   = FxFactory.GetStatus("StatusLavaSteveGoo");
            Daze   = FxFactory.GetStatus("StatusDizzy");

            // Order matters: each builder reads templates made by the ones before it as they stand
            // at that moment, so moving a builder earlier would hand its consumers null.
            BuildStatuses();
            BuildFloor();
            BuildTier1();
            BuildTier2();
            BuildTier3a();
            BuildTier3b();

            // Built from the FxVhWaxSplat sheet through GodArt.HitSplat, which returns null when
            // the clone or its Play clip is missing.
            HitSplat = GodArt.HitSplat("ModVhHitSplat", "FxVhWaxSplat", 13, 6);
            Plugin.Log.LogInfo("Vhorrul FX templates built");
        }

        /// <summary>
        /// Adds a spawn action for a template without losing one already registered: the new
        /// delegate calls the previous one first, then act. Pyre, EmberMoth, CandelabraFlame and
        /// CoilFlame get both Flame's hook and a component hook this way, run in registration
        /// order. Null templates are ignored.
        /// </summary>
        private static void Hook(GameObject tmpl, Action<GameObject> act)
        {
            if (tmpl == null) return;
            Action<GameObject> prev;
            FxFactory.OnSpawn.TryGetValue(tmpl, out prev);
            FxFactory.OnSpawn[tmpl] = i => { if (prev != null) prev(i); act(i); };
        }

        /// <summary>
        /// Get-or-add, so a hook running again on the same instance reuses its component instead of
        /// stacking a second.
        /// </summary>
        private static T Add<T>(GameObject i) where T : Component
        {
            var c = i.GetComponent<T>();
            return c != null ? c : i.AddComponent<T>();
        }

        /// <summary>
        /// Builds a short-lived melee hit of w by h: damage, rate, knockback, life, status and
        /// chance go to FxKit.BodyHit, aimed hits go through AimedMelee.Rotating, and the box is
        /// sized last. Example: Hit("ModVhKnightCut", 0.9f, 0.6f, 18f, 14f) gives 0.9 damage, 0.6
        /// knockback, an 18 by 14 box, 0.15 s life, no status, aimed, rate 0.3.
        /// </summary>
        private static GameObject Hit(string name, float dmg, float knock, float w, float h,
            float life = 0.15f, Status st = null, float chance = 0f, bool aimed = true, float rate = 0.3f)
        {
            GameObject f = FxKit.BodyHit(name, dmg, rate, knock, life, st, chance);
            // The result of Rotating replaces f, so the hit box is set on whatever it returns.
            if (aimed) f = AimedMelee.Rotating(f);
            CFStrike.HitBox(f, w, h);
            return f;
        }

        // ----- Wax, one for one a lava zone ---------------------------------

        private static GameObject WaxZone(string name, string sheet, string anim,
            int gx, int gy, float w, float h, float radius, bool line)
        {
            // Builds a wax zone from the game's lava zone: reskinned with a one-shot clip that
            // carries damage on and off events, given Slow as its zone status, and hooked so each
            // spawned copy carries a WaxPuddleFx with the given radius and line flag.
            SpriteSheet t = SpriteSheets.Get(sheet);
            GameObject g = FxFactory.Clone("LavaEffectLongerReworkZone", name);
            // A missing sheet returns the plain clone unskinned; a failed clone returns null.
            if (g == null || t == null) return g;

            exSpriteAnimClip clip = new ClipBuilder(t, anim, name + "Life")
                .Once().Ev(1, "AnimDamageOn").Ev(-2, "AnimDamageOff").Build();
            FxFactory.Reskin(g, clip, t);

            FxFactory.SetEffect(g, true, 0f, 0f, 0f, null, null, null, 1f);
            FxFactory.SetStatusZone(g, Slow, true, false);
            FxKit.NoTint(g);
            // This radius is added to an igniter's radius when IgniterFx checks for contact.
            Hook(g, i => { var p = Add<WaxPuddleFx>(i);
                p.radius = radius; p.line = line; });
            CFStrike.Ground(g, sheet, gx, gy, w, h);
            return g;
        }

        /// <summary>
        /// Marks a template as fire by hooking an IgniterFx of the given reach onto each spawn; it
        /// returns the same object so it can wrap an assignment, as StokeRing does.
        /// </summary>
        private static GameObject Flame(GameObject go, float radius = 10f)
        {
            if (go != null) Hook(go, i => Add<IgniterFx>(i).radius = radius);
            return go;
        }

        private static Status MakeStatus(string name, string cls, float duration,
            Color tint, params PlayerModifier[] mods)
        {
            // Every custom status is a clone of ModStatus.Slow's prefab; without it, each of the
            // four stays null.
            Status model = ModStatus.Slow;
            if (model == null) return null;
            Status s = MonsterFactory.ClonePrefab(model.gameObject, name).GetComponent<Status>();
            s.m_class = cls;
            s.m_duration = duration;
            // Stacking on, damage off, and neither attacks nor movement blocked: these statuses
            // act only through their modifiers and tint.
            s.m_stacks = true;
            s.m_damage = 0f;
            s.m_preventAttack = false;
            s.m_preventMove = false;
            s.m_modifiers = new System.Collections.Generic.List<PlayerModifier>(mods);
            s.m_tintColour = tint;
            s.m_tintFlashTime = 0f;
            s.m_effects = new DamageEffectData[0];
            return s;
        }

        /// <summary>
        /// A multiply modifier at priority 500; Mul(WalkSpeed, 0.80f) leaves 80 % walk speed.
        /// </summary>
        private static PlayerModifier Mul(PlayerModifier.eType t, float v)
        {
            return new PlayerModifier { m_modify = t,
                m_type = ValueModifier.eModifierType.Multiply, m_value = v, m_priority = 500f };
        }

        private static void BuildStatuses()
        {
            // Kindled lasts 5 s at 80 % walk speed with a faint orange tint; Prone lasts 1.1 s at
            // 80 % with a fully transparent tint; Fever lasts 4 s with only a red tint and no
            // modifier; Soulless lasts 4 s at 75 % cast speed.
            Kindled  = MakeStatus("ModStatusVhKindled",  "ModVhKindled",  5f,
                new Color(1.00f, 0.55f, 0.15f, 0.12f), Mul(PlayerModifier.eType.WalkSpeed, 0.80f));
            Prone    = MakeStatus("ModStatusVhProne",    "ModVhProne",    1.1f,
                new Color(0f, 0f, 0f, 0f), Mul(PlayerModifier.eType.WalkSpeed, 0.80f));
            Fever    = MakeStatus("ModStatusVhFever",    "ModVhFever",    4f,
                new Color(1.00f, 0.25f, 0.20f, 0.18f));
            Soulless = MakeStatus("ModStatusVhSoulless", "ModVhSoulless", 4f,
                new Color(0f, 0f, 0f, 0.15f), Mul(PlayerModifier.eType.CastSpeed, 0.75f));

            // Overlays are keyed by the prefab names given to MakeStatus, so the two must change
            // together; Prone gets no overlay.
            ModStatus.RegisterOverlay("ModStatusVhKindled",  "FxVhKindled",  "Loop", -2f, OverlayAt.Under);
            ModStatus.RegisterOverlay("ModStatusVhFever",    "FxVhFever",    "Loop", -2f, OverlayAt.Under);
            ModStatus.RegisterOverlay("ModStatusVhSoulless", "FxVhSoulless", "Loop",  1f, OverlayAt.Over);
        }

        // ----- The field ----------------------------------------------------

        private static void BuildFloor()
        {
            // Built first because the wax glob, wax road, egg hatch, boil wave, grub pop and drip
            // templates all take WaxPuddle; its puddle radius is 11.
            WaxPuddle = WaxZone("ModWaxPuddle", "FxWaxPuddle", "Life", 13, 6, 22f, 8f, 11f, false);

            SpriteSheet emberPatch = SpriteSheets.Get("FxEmberPatch");
            // BurningPool comes from a slime effect: its Loop clip repeats seven times and then
            // ends, it deals damage with a chance of OnFire, and Flame with the default radius 10
            // lets it ignite nearby wax.
            GameObject pool = FxFactory.Clone("SkMageSlimeEffect", "ModBurningPool");
            exSpriteAnimClip poolClip = new ClipBuilder(emberPatch, "Loop", "ModBurningPoolLife")
                .Repeat(7).Once().Ev(0, "AnimDamageOn").Ev(-3, "AnimDamageOff").Build();
            FxFactory.Reskin(pool, poolClip, emberPatch);
            FxFactory.SetEffect(pool, true, 0f, 0f, 0f, null, null, null, 1f);
            FxFactory.SetDamage(pool, 0.5f, 0.6f, 0.03f, OnFire, 0.15f, -1f, false, null, true);
            FxKit.NoTint(pool);
            // It is also the template handed to LineFlare, both wick trails, MoltenGlob, TickDrop
            // and GrubPopLit, and KindledSpill is the same object.
            Flame(pool);
            CFStrike.Ground(pool, "FxEmberPatch", 12, 12, 20f, 7f);
            BurningPool = pool;

            // A narrow strip of wax: radius 6, with the line flag set on its WaxPuddleFx.
            WaxLine = WaxZone("ModVhWaxLine", "FxVhWaxLine", "Life", 8, 4, 12f, 5f, 6f, true);

            // LineFlare gets no Flame hook itself; only the BurningPool it is handed ignites wax.
            LineFlare = FxKit.TimedHit("ModVhLineFlare", "TrollGroundPoundBigShockwave", "FxVhLineFlare",
                "Play", 1, 3, 0.8f, 0.4f, OnFire, 0.3f);
            if (LineFlare != null)
            {
                FxFactory.SetEffect(LineFlare, true, 0f, 0f, 0f, BurningPool, null, false, null, false);
                CFStrike.Ground(LineFlare, "FxVhLineFlare", 8, 16, 12f, 6f);
            }

            // A WebDropper clone handed BurningPool through SetMotion; WickDashTrail below is
            // built the same way with other values.
            WickTrail = FxFactory.Clone("WebDropper", "ModWickTrail");
            FxFactory.SetEffect(WickTrail, false, 1.2f, 0f, 0f);
            FxFactory.SetMotion(WickTrail, 0f, 0f, 0f, BurningPool, 9f);

            // PyreWax is built before Pyre because Pyre passes it on; it is a larger wax zone of
            // radius 13 that plays Set, Idle and Fade in turn.
            SpriteSheet vhp = SpriteSheets.Get("FxVhPyreWax");
            GameObject pWax = FxFactory.Clone("LavaEffectLongerReworkZone", "ModVhPyreWax");
            if (pWax != null && vhp != null)
            {
                exSpriteAnimClip wl = new ClipBuilder(vhp, "Set", "ModVhPyreWaxLife")
                    .Once().Then("Idle", 9).Then("Fade", 1).Ev(1, "AnimDamageOn").Ev(-2, "AnimDamageOff").Build();
                FxFactory.Reskin(pWax, wl, vhp);
                FxFactory.SetEffect(pWax, true, 0f, 0f, 0f, null, null, null, 1f);
                FxFactory.SetStatusZone(pWax, Slow, true, false);
                FxKit.NoTint(pWax);
                Hook(pWax, i => Add<WaxPuddleFx>(i).radius = PyreWaxRadius);
                CFStrike.Ground(pWax, "FxVhPyreWax", 15, 6, 26f, 8f);
                PyreWax = pWax;
            }

            SpriteSheet vhpy = SpriteSheets.Get("FxVhPyre");
            GameObject pyre = FxFactory.Clone("SkMageSlimeEffect", "ModVhPyre");
            if (pyre != null && vhpy != null)
            {
                exSpriteAnimClip pl = new ClipBuilder(vhpy, "Ignite", "ModVhPyreLife")
                    .Once().Then("Burn", 9).Then("Gutter", 1).Ev(2, "AnimDamageOn").Ev(-3, "AnimDamageOff").Build();
                FxFactory.Reskin(pyre, pl, vhpy);
                // Pyre is handed PyreWax, and under IgniterFx's test its radius of 15 against the
                // wax's 13 reaches about 19.8 units.
                FxFactory.SetEffect(pyre, true, 0f, 0f, 0f, PyreWax, null, null, 1f);
                FxFactory.SetDamage(pyre, 0.5f, 0.6f, 0.03f, OnFire, 0.15f, -1f, false, null, true);
                FxKit.NoTint(pyre);
                Flame(pyre, PyreFlameRadius);
                // A second hook on the same template: after Flame's IgniterFx, each copy gets a
                // VhPyreFx and a Restart.
                Hook(pyre, i => Add<VhPyreFx>(i).Restart());
                CFStrike.Ground(pyre, "FxVhPyre", 17, 22, 28f, 9f);
                Pyre = pyre;
            }

            // A looping visual that gets no Flame hook here, so it does not ignite wax.
            SigilFlame = FxKit.Visual("ModVhSigilFlame", "FxVhSigilFlame", "Loop", true);
            if (SigilFlame != null)
            {
                FxFactory.SetEffect(SigilFlame, false, 0f, 0f, 0f, null, null, false, null, false);
                CFStrike.ArtAt(SigilFlame, "FxVhSigilFlame", 5, 13);
            }
        }

        // ----- Tier 1 -------------------------------------------------------

        private static void BuildTier1()
        {
            // The game's web ball reskinned: it hits for 0.6 and passes WaxPuddle to both
            // SetEffect and SetContacts. It carries no Flame, so it lays wax without lighting it.
            WaxGlob = FxFactory.Clone("webBall", "ModWaxGlob");
            SpriteSheet waxGlob = SpriteSheets.Get("FxWaxGlob");
            FxFactory.Reskin(WaxGlob, new ClipBuilder(waxGlob, "Fly", "ModWaxGlobFly").Repeat(3).Once().Build(), waxGlob);
            FxFactory.SetEffect(WaxGlob, true, 0f, 0f, 0f, WaxPuddle);
            FxFactory.SetMotion(WaxGlob, 175f, 20f, 8f, null, 50f, 0f, true, 0.2f);

            FxFactory.SetDamage(WaxGlob, 0.6f, -1f, 0.2f, null, -1f, -1f, true, null, true);
            FxFactory.SetContacts(WaxGlob, true, WaxPuddle, false);
            CFStrike.ArtAt(WaxGlob, "FxWaxGlob", 6, 12);

            WickBite = Hit("ModVhWickBite", 0.8f, 0.5f, 12f, 11f, 0.15f, OnFire, 0.35f);

            // A dash hit lasting 0.5 s at rate 0.4, with OnFire at 0.2 chance; its width is
            // PyreWaxRadius, 13.
            WickDashHit = Hit("ModWickDashHit", 0.7f, 0.8f, PyreWaxRadius, 11f, 0.5f, OnFire, 0.2f, true, 0.4f);

            WickDashTrail = FxFactory.Clone("WebDropper", "ModVhWickDashTrail");
            FxFactory.SetEffect(WickDashTrail, false, 0.22f, 0f, 0f);
            FxFactory.SetMotion(WickDashTrail, 0f, 0f, 0f, BurningPool, 19f);

            Flare = FxKit.Visual("ModVhFlare", "FxVhFlare", "Play");
            if (Flare != null) CFStrike.ArtAt(Flare, "FxVhFlare", 10, 14);

            // Not wrapped by AimedMelee.Rotating, and it carries no status.
            Upwell = Hit("ModVhUpwell", 0.8f, 0.9f, 24f, 12f, 0.12f, null, 0f, false);

            // AshPuff and EmberPuff share one setup: the ash sheet, trail objects cleared on every
            // ParticleMotion, a 14 by 12 collider, and Daze at 0.5 chance.
            AshPuff = FxFactory.Clone("DFX_skelMageNewProjectile", "ModAshPuff");
            EmberPuff = FxFactory.Clone("DFX_skelMageNewProjectile", "ModVhEmberPuff");
            foreach (GameObject a in new[] { AshPuff, EmberPuff })
            {
                SpriteSheet ash = SpriteSheets.Get("FxAshCloud");
                FxFactory.Reskin(a, new ClipBuilder(ash, "Puff", a.name + "Drift").Once().Build(), ash);
                FxFactory.SetEffect(a, true, 0f, 0f, 0f, null, null, null, null, false);
                foreach (ParticleMotion pm in a.GetComponents<ParticleMotion>())
                    R.Set(pm, "m_trailObject", (GameObject)null);
                FxFactory.SetMotion(a, 160f, 150f, 18f, null, 50f, 0f);
                CFStrike.Collider(a, 14f, 12f);
                FxFactory.SetDamage(a, 0.5f, 0.5f, 0.1f, Daze, 0.5f, -1f, true, null, true);
                FxFactory.SetContacts(a, false, null, true);
                FxKit.NoTint(a);
            }
            // Only EmberPuff is marked as fire, with radius 9, so only it ignites wax; AshPuff
            // leaves puddles alone.
            Flame(EmberPuff, 9f);

            // A dive hit of 1.0 damage lasting 0.45 s, with OnFire at 0.4 chance and a width of
            // PyreWaxRadius.
            MothDive = Hit("ModMothDiveHit", 1.0f, 0.6f, PyreWaxRadius, 10f, 0.45f, OnFire, 0.4f, true, 0.45f);
        }

        // ----- Tier 2 -------------------------------------------------------

        private static void BuildTier2()
        {
            // No status here; KnightKindle sets OnFire on these two cuts while the knight is
            // kindled.
            KnightCut  = Hit("ModVhKnightCut",  0.9f, 0.6f, 18f, 14f);
            KnightCut3 = Hit("ModVhKnightCut3", 1.1f, 1.2f, 20f, 16f);

            // An alias, not a copy: KindledSpill and BurningPool are one template, so anything
            // hooked on one applies to both.
            KindledSpill = BurningPool;
            // SealRing and LitRing share the FxWaxShockwave sheet and a 56 by 22 ground area; the
            // plain ring carries Slow, the lit one OnFire, and only LitRing is marked as fire,
            // with radius 26.
            SealRing = FxKit.TimedHit("ModWaxShockwave", "TrollGroundPoundBigShockwave", "FxWaxShockwave",
                "Ring", 0, 3, 0.75f, 1.2f, Slow, 1f);
            CFStrike.Ground(SealRing, "FxWaxShockwave", 28, 13, 56f, 22f);
            LitRing = FxKit.TimedHit("ModVhLitRing", "TrollGroundPoundBigShockwave", "FxWaxShockwave",
                "Lit", 0, 3, 0.9f, 1.2f, OnFire, 1f);
            CFStrike.Ground(LitRing, "FxWaxShockwave", 28, 13, 56f, 22f);
            Flame(LitRing, 26f);

            // The wax glob renamed; it leaves a burning spot rather than a puddle.
            MoltenGlob = FxFactory.Clone("webBall", "ModMoltenGlob");
            SpriteSheet molten = SpriteSheets.Get("FxVhMoltenGlob");
            FxFactory.Reskin(MoltenGlob, new ClipBuilder(molten, "Fly", "ModMoltenGlobFly").Repeat(3).Once().Build(), molten);
            // MoltenGlob differs from WaxGlob in its first motion value (160 against 175), 0.9
            // damage with OnFire, BurningPool in place of WaxPuddle, and a Flame of radius 6.
            FxFactory.SetEffect(MoltenGlob, true, 0f, 0f, 0f, BurningPool);
            FxFactory.SetMotion(MoltenGlob, 160f, 20f, 8f, null, 50f, 0f, true, 0.2f);

            FxFactory.SetDamage(MoltenGlob, 0.9f, -1f, 0.3f, OnFire, 0.3f, -1f, true, null, true);
            FxFactory.SetContacts(MoltenGlob, true, BurningPool, false);
            FxKit.NoTint(MoltenGlob);
            CFStrike.ArtAt(MoltenGlob, "FxVhMoltenGlob", 7, 19);
            Flame(MoltenGlob, 6f);

            WormBite = Hit("ModVhWormBite", 1.0f, 0.5f, 14f, 12f);

            // A WebDropper clone handed WaxPuddle rather than BurningPool.
            WaxRoad = FxFactory.Clone("WebDropper", "ModVhWaxRoad");
            FxFactory.SetEffect(WaxRoad, false, 2f, 0f, 0f);
            FxFactory.SetMotion(WaxRoad, 0f, 0f, 0f, WaxPuddle, 14f);

            SowDrop = FxKit.Projectile("ModVhSowDrop", "DFX_skelMageNewProjectile", "FxVhSowDrop", "Fly",
                150f, 0.55f, 0.8f, 0.3f, Slow, 0.4f);
            CFStrike.ArtAt(SowDrop, "FxVhSowDrop", 5, 4);

            EggGlob = FxKit.Projectile("ModVhEggGlob", "DFX_skelMageNewProjectile", "FxVhSowDrop", "Fly",
                160f, 0.8f, 0.8f, 0.3f, null, 1f);
            CFStrike.ArtAt(EggGlob, "FxVhSowDrop", 5, 4);

            // EggHatch is an inert effect whose hook fires EggGlob at the hero from 4 units up and
            // leaves WaxPuddle where it stands; WaxEgg is built after it so it can be handed
            // EggHatch.
            EggHatch = FxKit.Inert("ModVhEggHatch", null, null, false, 0.3f);
            // Restart clears VhAimShotFx's done flag, so a reused instance fires again.
            Hook(EggHatch, i => { var s = Add<VhAimShotFx>(i); s.projectile = EggGlob;
                s.lift = 4f; s.leave = WaxPuddle; s.Restart(); });

            WaxEgg = FxKit.Inert("ModVhWaxEgg", "FxVhWaxEgg", "Life", true, 0f, EggHatch);
            CFStrike.ArtAt(WaxEgg, "FxVhWaxEgg", 5, 10);

            // Spawned by SowGreased when a shot glances off the coat.
            Glance = FxKit.Visual("ModVhGlance", "FxVhGlance", "Play");
            MatronRake = Hit("ModVhMatronRake", 0.9f, 0.6f, 16f, 14f);

            EmberMoth = FxKit.Projectile("ModVhEmberMoth", "DFX_PriestessRune", "FxVhEmberMoth",
                "Drift", 0f, 3.2f, 0.75f, 0.3f, OnFire, 0.3f, 0f, 0f, false);
            if (EmberMoth != null)
            {
                CFStrike.ArtAt(EmberMoth, "FxVhEmberMoth", 5, 4);
                // MothHunt is a separate looping clip from the same sheet and is only stored here.
                MothHunt = new ClipBuilder(SpriteSheets.Get("FxVhEmberMoth"), "Hunt", "ModVhEmberMothHunt").Loop().Build();
                Flame(EmberMoth, 6f);
                // Two hooks: IgniterFx of radius 6 from Flame, then VhMothFx with Restart.
                Hook(EmberMoth, i => Add<VhMothFx>(i).Restart());
            }

            CandleBolt = FxKit.Projectile("ModCandleBolt", "DFX_skelMageNewProjectile", "FxCandleBolt", "Fly",
                150f, 1.5f, 0.8f, 0.5f, OnFire, 0.2f);
            CFStrike.ArtAt(CandleBolt, "FxCandleBolt", 12, 5);
            Flame(CandleBolt, 6f);

            // Same projectile values and art as CandleBolt; the only difference is the VhForkFx
            // hook added below.
            CandelabraFlame = FxKit.Projectile("ModVhCandelabraFlame", "DFX_skelMageNewProjectile", "FxCandleBolt",
                "Fly", 150f, 1.5f, 0.8f, 0.5f, OnFire, 0.2f);
            CFStrike.ArtAt(CandelabraFlame, "FxCandleBolt", 12, 5);
            Flame(CandelabraFlame, 6f);
            Hook(CandelabraFlame, i => Add<VhForkFx>(i).Restart());
            Fork = FxKit.Visual("ModVhFork", "FxVhFork", "Play");
            if (Fork != null)
            {
                FxFactory.SetEffect(Fork, true, 0f, 0f, 0f, null, null, null, null, true);
                CFStrike.ArtAt(Fork, "FxVhFork", 4, 7);
            }
        }

        // ----- Tier 3a ------------------------------------------------------

        private static void BuildTier3a()
        {
            // ColossusAccrete adds 0.1 per wax layer to hits that come from this template.
            ColossusFist = Hit("ModVhColossusFist", 1.3f, 1.4f, 22f, 20f);

            ToppleShadow = FxKit.Visual("ModVhToppleShadow", "FxVhToppleShadow", "S0", false, 0.85f);
            if (ToppleShadow != null)
            {
                FxFactory.SetEffect(ToppleShadow, false, 0.85f, 0f, 0f, null, null, true, null, true);
                CFStrike.ArtAt(ToppleShadow, "FxVhToppleShadow", 2, 5);
                SpriteSheet t = SpriteSheets.Get("FxVhToppleShadow");
                // One clip per layer count: S0 to S3 match layers 0 to 3, and VhToppleShadow plays
                // the one for the current count.
                string[] dir = { "S0", "S1", "S2", "S3" };
                ShadowLengths = new exSpriteAnimClip[dir.Length];
                for (int i = 0; i < dir.Length; i++)
                    ShadowLengths[i] = new ClipBuilder(t, dir[i], "ModVhTopple" + dir[i]).Loop().Build();
            }

            ToppleHit = new GameObject[4];
            // Widths 28, 38, 48 and 58 follow ColossusAccrete's reach of 28 + SoakRange × layers,
            // one hit per layer.
            for (int n = 0; n < ToppleHit.Length; n++)
                ToppleHit[n] = Hit("ModVhTopple" + n, 1.6f, 2.4f, 28f + 10f * n, 16f, 0.12f);

            // CenserSmash uses the R1 frames of the stoke ring sheet at 26 by 10 and ignites wax
            // with its radius of 14.
            CenserSmash = FxKit.TimedHit("ModVhCenserSmash", "TrollGroundPoundBigShockwave", "FxVhStokeRing",
                "R1", 0, 2, 1.2f, 1.0f, OnFire, 0.3f);
            CFStrike.Ground(CenserSmash, "FxVhStokeRing", 40, 20, 26f, 10f);
            Flame(CenserSmash, 14f);

            StokeRing = new GameObject[3];
            for (int n = 0; n < StokeRing.Length; n++)
            {
                // Example: n = 1 gives r = 24, clip R2, a 48 by 19.2 ground area and an igniter of
                // radius 24.
                float r = 12f * (n + 1);
                GameObject g = FxKit.TimedHit("ModVhStokeRing" + (n + 1), "TrollGroundPoundBigShockwave", "FxVhStokeRing",
                    "R" + (n + 1), 0, 2, 1.0f, 0.8f, OnFire, 0.4f);
                CFStrike.Ground(g, "FxVhStokeRing", 40, 20, r * 2f, r * 0.8f);
                StokeRing[n] = Flame(g, r);
            }

            // LadleFan carries Slow at 0.6 chance; LadleSwing has no status.
            LadleFan = Hit("ModVhLadleFan", 1.1f, 0.8f, 28f, 22f, 0.15f, Slow, 0.6f);
            LadleSwing = Hit("ModVhLadleSwing", 1.0f, 1f, 30f, 22f);

            // Damage and motion are set again after FxKit.Projectile, and SetMotion is handed
            // WaxPuddle as the wax road's is; its 12 by 40 collider is far taller than wide.
            BoilWave = FxKit.Projectile("ModVhBoilWave", "DFX_skelMageNewProjectile", "FxVhBoilWave",
                "Roll", 115f, 0.62f, 1.3f, 2.2f, null, 1f, 0f, 0f, true, false);
            if (BoilWave != null)
            {
                FxFactory.SetDamage(BoilWave, 1.3f, 1f, 2.2f, null, -1f, -1f, true, null, true);
                FxFactory.SetMotion(BoilWave, 115f, 0f, 0f, WaxPuddle, 16f, 0f, false);
                CFStrike.Collider(BoilWave, 12f, 40f);
                CFStrike.ArtAt(BoilWave, "FxVhBoilWave", 10, 24);
            }

            // HagSympathy matches this template to turn hex flames towards the poppet and skips
            // igniters whose names start with ModVhHexFlame, so this name must stay as it is.
            HexFlame = FxKit.Projectile("ModVhHexFlame", "DFX_skelMageNewProjectile", "FxVhHexFlame",
                "Fly", 170f, 0.9f, 1f, 0.4f, OnFire, 0.3f);
            CFStrike.ArtAt(HexFlame, "FxVhHexFlame", 12, 5);
            Flame(HexFlame, 6f);

            Poppet = FxKit.Inert("ModVhPoppet", "FxVhPoppet", "Sit", false, 0f, null, "Sit", 60);
            if (Poppet != null)
            {
                CFStrike.ArtAt(Poppet, "FxVhPoppet", 5, 12);
                SpriteSheet pp = SpriteSheets.Get("FxVhPoppet");
                // Flinch plays once and then returns to Sit, while Melt plays once alone; both are
                // stored beside the poppet template.
                PoppetFlinch = new ClipBuilder(pp, "Flinch", "ModVhPoppetFlinch").Once().Then("Sit", 40).Build();
                PoppetMelt = new ClipBuilder(pp, "Melt", "ModVhPoppetMelt").Once().Build();
                Hook(Poppet, i => Add<VhPoppetFx>(i).Restart());
            }

            // A looping visual with no Flame hook.
            Thread = FxKit.Visual("ModVhThread", "FxVhThread", "Loop", true);
            if (Thread != null)
            {
                FxFactory.SetEffect(Thread, false, 0f, 0f, 0f, null, null, false, null, false);
                CFStrike.ArtAt(Thread, "FxVhThread", 1, 2);
            }

            WyrmStrike = Hit("ModVhWyrmStrike", 1.3f, 0.8f, 18f, 16f, 0.15f, OnFire, 0.2f);

            // Cloned as a timed hit, then reskinned with a looping Burn clip whose damage turns on
            // at frame 0; CoilWhite is a second looping clip from the same sheet.
            CoilFlame = FxKit.TimedHit("ModVhCoilFlame", "SkMageSlimeEffect", "FxVhCoil", "Burn",
                0, 3, 0.5f, 0.05f, OnFire, 0.15f, 0.6f);
            if (CoilFlame != null)
            {
                SpriteSheet coil = SpriteSheets.Get("FxVhCoil");
                FxFactory.Reskin(CoilFlame, new ClipBuilder(coil, "Burn", "ModVhCoilBurn")
                    .Loop().Ev(0, "AnimDamageOn").Build(), coil);
                FxFactory.SetEffect(CoilFlame, false, 3.2f, 0f, 0f, null, null, false, null, false);
                CFStrike.Ground(CoilFlame, "FxVhCoil", 5, 11, 8f, 6f);
                CoilWhite = new ClipBuilder(coil, "White", "ModVhCoilWhite").Loop().Build();
                Flame(CoilFlame, 6f);
                Hook(CoilFlame, i => Add<VhCoilFx>(i).Restart());
            }
            // A close burst of 1.5 damage lasting 0.65 s at rate 2, not aimed, with OnFire at 0.5
            // chance.
            CoilClose = Hit("ModVhCoilClose", 1.5f, 1f, 12f, 10f, 0.65f, OnFire, 0.5f, false, 2f);
            ScorpSnap = Hit("ModVhScorpSnap", 1.2f, 0.8f, 22f, 18f);

            // Each fuse spark gets a VhFuseSparkFx through its hook; FuseSmoke and FuseBlast
            // follow, and the blast ignites wax within radius 12.
            FuseSpark = FxKit.Inert("ModVhFuseSpark", "FxVhFuseSpark", "Fizz", false, 0f, null, "Fizz", 40);
            if (FuseSpark != null)
            {
                CFStrike.ArtAt(FuseSpark, "FxVhFuseSpark", 6, 9);
                Hook(FuseSpark, i => Add<VhFuseSparkFx>(i).Restart());
            }
            FuseSmoke = FxKit.Visual("ModVhFuseSmoke", "FxVhFuseSmoke", "Puff");
            if (FuseSmoke != null) CFStrike.ArtAt(FuseSmoke, "FxVhFuseSmoke", 3, 8);
            FuseBlast = FxKit.TimedHit("ModVhFuseBlast", "TrollGroundPoundBigShockwave", "FxVhFuseBlast",
                "Blast", 1, 4, 1.5f, 1.6f, OnFire, 0.5f);
            CFStrike.Ground(FuseBlast, "FxVhFuseBlast", 15, 16, 24f, 12f);
            Flame(FuseBlast, 12f);
        }

        // ----- Tier 3b ------------------------------------------------------

        private static void BuildTier3b()
        {
            MotherSlam = Hit("ModVhBroodSlam", 1.3f, 1.4f, 22f, 16f);

            // GrubPop leaves WaxPuddle and carries Slow; GrubPopLit uses the line flare art,
            // leaves BurningPool and carries OnFire.
            GrubPop = FxKit.TimedHit("ModVhGrubPop", "TrollGroundPoundBigShockwave", "FxVhGrubPop",
                "Pop", 0, 2, 0.6f, 0.5f, Slow, 0.6f);
            if (GrubPop != null)
            {
                FxFactory.SetEffect(GrubPop, true, 0f, 0f, 0f, WaxPuddle, null, false, null, false);
                CFStrike.Ground(GrubPop, "FxVhGrubPop", 13, 4, 16f, 8f);
            }
            GrubPopLit = FxKit.TimedHit("ModVhGrubPopLit", "TrollGroundPoundBigShockwave", "FxVhLineFlare",
                "Play", 1, 3, 0.9f, 0.5f, OnFire, 0.6f);
            if (GrubPopLit != null)
            {
                FxFactory.SetEffect(GrubPopLit, true, 0f, 0f, 0f, BurningPool, null, false, null, false);
                CFStrike.Ground(GrubPopLit, "FxVhLineFlare", 8, 16, 16f, 8f);
            }

            Grubling = FxKit.Inert("ModVhGrubling", "FxVhGrubling", "Crawl", false, 0f, null, "Crawl", 40);
            if (Grubling != null)
            {
                CFStrike.ArtAt(Grubling, "FxVhGrubling", 6, 7);
                GrubLit = new ClipBuilder(SpriteSheets.Get("FxVhGrubling"), "CrawlLit", "ModVhGrublingLit").Loop().Build();
                // Each grubling crawls as a VhCrawlFx of kind Grub; AshCloud below reuses the
                // component as kind Cloud.
                Hook(Grubling, i => Add<VhCrawlFx>(i).Restart(VhCrawlFx.Kind.Grub));
            }

            GrubBrood = FxKit.Inert("ModVhGrubBrood", null, null, false, 0.2f);
            // VhBroodFx hatches three grublings at 30, 150 and 270 degrees on a 9 by 5 oval, as
            // soon as its damage source is known.
            Hook(GrubBrood, i => Add<VhBroodFx>(i).Restart());

            // Fever with chance 1 on every bite.
            TickBite = Hit("ModVhTickBite", 1.1f, 0.6f, 20f, 18f, 0.15f, Fever, 1f);

            // A web ball clone handed BurningPool through both SetEffect and SetContacts.
            TickDrop = FxKit.Projectile("ModVhTickDrop", "webBall", "FxVhSowDrop", "Fly",
                140f, 0.45f, 0.6f, 0.3f, OnFire, 0.3f);
            if (TickDrop != null)
            {
                FxFactory.SetEffect(TickDrop, false, 0.45f, 0f, 0f, BurningPool, null, null, null, true);
                FxFactory.SetContacts(TickDrop, true, BurningPool, false);
                CFStrike.ArtAt(TickDrop, "FxVhSowDrop", 5, 17);
            }

            // Long and thin: 38 by 12, lasting 0.2 s.
            SeraphLance = Hit("ModSeraphLance", 1.3f, 1f, 38f, 12f, 0.2f);

            // Smother and AshCloud are spawned by SeraphSmother at each flame it puts out.
            Smother = FxKit.Visual("ModVhSmother", "FxVhSmother", "Rise");
            if (Smother != null)
            {
                CFStrike.ArtAt(Smother, "FxVhSmother", 10, 38);
            }

            // A cloud with Daze at chance 1, reskinned to loop its Drift clip, with a 14 by 10
            // collider.
            AshCloud = FxKit.Cloud("ModVhAshCloud", "FxVhAshCloud", "Drift", 0f, 0.6f, 1f, Daze, 1f);
            if (AshCloud != null)
            {
                SpriteSheet plume = SpriteSheets.Get("FxVhAshCloud");
                FxFactory.Reskin(AshCloud, new ClipBuilder(plume, "Drift", "ModVhAshCloudDrift").Loop().Build(), plume);
                FxFactory.SetEffect(AshCloud, false, 3f, 0f, 0f, null, null, null, null, false);
                CFStrike.Collider(AshCloud, 14f, 10f);
                CFStrike.ArtAt(AshCloud, "FxVhAshCloud", 11, 14);
                Hook(AshCloud, i => Add<VhCrawlFx>(i).Restart(VhCrawlFx.Kind.Cloud));
            }

            // LanternBlast is built before LanternOrb because the orb passes it to both SetEffect
            // and SetContacts; its one-shot clip fires a sound event, then damage on and off
            // events.
            LanternBlast = FxFactory.Clone("skydropExplode", "ModLanternBlast");
            SpriteSheet soul = SpriteSheets.Get("FxVhSoulBurst");
            if (LanternBlast != null && soul != null)
            {
                FxFactory.StripChildren(LanternBlast);
                exSpriteAnimClip burst = new ClipBuilder(soul, "Play", "ModSoulBurstPlay")
                    .Once().Ev(1, "AnimSound", 0, 0f).Ev(2, "AnimDamageOn").Ev(4, "AnimDamageOff").Build();
                FxFactory.Reskin(LanternBlast, burst, soul);
                FxFactory.SetEffect(LanternBlast, true, 0f, 0f, 0f, null, null, null, null, false);
                FxKit.NoTint(LanternBlast);
                CFStrike.ArtAt(LanternBlast, "FxVhSoulBurst", 21, 23);
                FxFactory.SetDamage(LanternBlast, 1.1f, -1f, 1f, OnFire, 0.3f, 0.2f, null, null, true);
            }

            // When FxKit.Projectile returns null, the orb stays null and the setup below is
            // skipped.
            LanternOrb = FxKit.Projectile("ModLanternOrb", "DFX_fishFireball", "FxLanternOrb", "Fly",
                175f, 1.3f, 1.1f, 0.6f, null, 1f, 110f, 30f);
            if (LanternOrb != null)
            {
                FxFactory.SetEffect(LanternOrb, false, 1.3f, 0f, 0f, LanternBlast, null, null, null, true);
                FxFactory.SetContacts(LanternOrb, true, LanternBlast, false);
                CFStrike.ArtAt(LanternOrb, "FxLanternOrb", 6, 6);
            }

            SoulCone = FxKit.Visual("ModVhSoulCone", "FxVhSoulCone", "Play");
            if (SoulCone != null)
            {
                FxFactory.SetEffect(SoulCone, true, 0f, 0f, 0f, null, null, null, null, true);
                CFStrike.ArtAt(SoulCone, "FxVhSoulCone", 2, 22);
            }

            WheelFire = Hit("ModVhWheelFire", 1.2f, 1f, 40f, 24f, 0.3f, OnFire, 0.3f, false, 0.5f);

            // Each drip that ChandelierHang places leaves a WaxPuddle; RingFlare, spawned on the
            // same ring points, is fire with radius 12, so against a puddle of radius 11 it
            // reaches about 16.3 units.
            Drip = FxKit.TimedHit("ModVhDrip", "TrollGroundPoundBigShockwave", "FxVhDrip",
                "Fall", 2, 3, 0.3f, 0.1f, null, 1f);
            if (Drip != null)
            {
                FxFactory.SetEffect(Drip, true, 0f, 0f, 0f, WaxPuddle, null, false, null, false);
                CFStrike.Ground(Drip, "FxVhDrip", 5, 17, 8f, 5f);
            }

            RingFlare = FxKit.TimedHit("ModVhRingFlare", "TrollGroundPoundBigShockwave", "FxVhRingFlare",
                "Play", 1, 3, 1.3f, 0.6f, OnFire, 0.5f);
            CFStrike.Ground(RingFlare, "FxVhRingFlare", 6, 16, 14f, 8f);
            Flame(RingFlare, 12f);

            // Like HexFlame and CandleBolt, a fire projectile, here with OnFire at 0.25 chance and
            // an igniter of radius 6.
            VotiveFlame = FxKit.Projectile("ModVhVotiveFlame", "DFX_skelMageNewProjectile", "FxVhVotiveFlame",
                "Fly", 150f, 1f, 1f, 0.4f, OnFire, 0.25f);
            CFStrike.ArtAt(VotiveFlame, "FxVhVotiveFlame", 12, 5);
            Flame(VotiveFlame, 6f);
        }
    }
}
