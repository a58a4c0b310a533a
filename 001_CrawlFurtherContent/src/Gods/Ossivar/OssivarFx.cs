/*
 * Builds and holds the shared effect templates for the Ossivar monsters: visuals, thrown
 * projectiles, melee hit boxes, ground hits, animation clips and one status. Every field stays
 * null until Build runs. Build first looks up the bleed and poison statuses, then fills each field
 * through the helpers Clip, Standing, Vis, Thrown and Melee, which call FxKit or FxFactory and
 * then place art or hit boxes with Strike. Extra behaviour is attached by storing a delegate in
 * FxFactory.OnSpawn under a template; the delegate receives each spawned object. A missing sprite
 * sheet or strip in Clip or Standing logs a warning and leaves that field null, and Build carries
 * on.
 */
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Content.Gods.Vhorrul;

namespace CrawlFurther.Content.Gods.Ossivar
{
    /// <summary>The small Ossivar shared effects, built once from the vanilla templates.</summary>
    public static class OssivarFx
    {
        // The chance an Ossivar rake causes bleeding.
        public const float RakeBleedChance = 0.3f;

        /// <summary>
        /// Build checks BonePile, PlateOrbit, Skull and GasConeArt for null before configuring
        /// them, so callers check a template before spawning it, as OssivarMonster.ModDropBones
        /// does with BonePile.
        /// </summary>
        public static GameObject BonePile;
        public static GameObject MarrowVeins;
        public static GameObject PlateOrbit;
        public static GameObject PlateShatter;
        public static GameObject RatSpawner;
        public static GameObject RatBite;
        public static GameObject HitSplat;
        public static GameObject Skull;
        public static GameObject SpikeBurst;
        public static GameObject SkullLob;
        public static GameObject SkullFloor;
        public static GameObject RattleSwipe;
        public static GameObject HoundBite;
        public static GameObject HoundHowl;
        public static GameObject Scent;
        public static GameObject CrowPeck;
        public static GameObject Splinter;
        public static GameObject Caw;
        /// <summary>
        /// SkullChatter and SkullRoll are looping clips only, not spawnable templates; SkullFloor
        /// is the template that plays Land and then Chatter.
        /// </summary>
        public static exSpriteAnimClip SkullChatter;
        public static exSpriteAnimClip SkullRoll;
        public static GameObject LancerThrust;
        public static GameObject BoneSpear;
        public static GameObject SpearStand;
        public static GameObject DigSpade;
        public static GameObject DigHole;
        public static GameObject TuskGore;
        public static GameObject TuskRush;
        public static GameObject TuskShard;
        public static GameObject PileGlow;
        public static GameObject BarghestBite;
        public static GameObject PounceBite;
        public static GameObject PounceDust;
        public static GameObject MarrowBolt;
        public static GameObject VultureRake;
        public static GameObject DiveShadow;
        public static GameObject DiveHit;
        public static GameObject WatchRing;
        public static exSpriteAnimClip SpearCrumble;
        /// <summary>
        /// Built by MakeStatus from a clone of ModStatus.Slow, so it stays null when that template
        /// is missing.
        /// </summary>
        public static Status Buried;
        public static StatusOverlayDef EyeFlare;
        public static GameObject LanceSweep;
        public static GameObject JoustTip;
        public static GameObject JoustTrample;
        public static GameObject LanceThrow;
        public static GameObject FootThrustTip;
        public static GameObject HookRake;
        public static GameObject Harpoon;
        public static GameObject RopeSeg;
        public static GameObject MalletSmash;
        public static GameObject StoneRise;
        public static GameObject Headstone;
        public static GameObject StoneFall;
        public static GameObject CoffinSlam;
        public static GameObject WhirlHit;
        public static GameObject FlingHit;
        public static GameObject MammothTusk;
        public static GameObject StepDust;
        public static GameObject Crack;
        public static GameObject CrossSpike;
        public static GameObject RazorSlash;
        public static GameObject Quill;
        public static GameObject CerberusBite;
        public static GameObject GasConeHit;
        public static GameObject GasConeArt;
        public static GameObject GrimBite;
        public static GameObject GrimLunge;
        public static GameObject GrimRing;
        public static GameObject CrowShot;
        public static GameObject CrowWall;
        public static GameObject OssuarySlam;
        public static GameObject RibCrack;
        public static GameObject Rib;
        public static GameObject WyrmBite;
        public static GameObject WyrmLash;
        public static GameObject MarrowLine;
        public static GameObject RocStab;
        public static GameObject RocDrop;
        public static GameObject DropShadow;

        // Art clips, kept so an effect can swap its picture in a piece of code.
        public static exSpriteAnimClip StoneCrack;
        /// <summary>
        /// Headstone clips from the FxOssHeadstone sheet: a crack, three fall directions and a
        /// crumble, each built to play once.
        /// </summary>
        public static exSpriteAnimClip StoneFallSide;
        public static exSpriteAnimClip StoneFallFront;
        public static exSpriteAnimClip StoneFallBack;
        public static exSpriteAnimClip StoneCrumble;
        /// <summary>
        /// Rib clips come in pairs, a plain strip and an L strip; Rise and Break play once and
        /// Stand loops.
        /// </summary>
        public static exSpriteAnimClip RibRise;
        public static exSpriteAnimClip RibRiseL;
        public static exSpriteAnimClip RibStand;
        public static exSpriteAnimClip RibStandL;
        public static exSpriteAnimClip RibBreak;
        public static exSpriteAnimClip RibBreakL;

        // ----- helpers -------------------------------------------------------

        private static exSpriteAnimClip Clip(string sheet, string anim, bool loop = false)
        {
            // Returns null with a warning rather than building when the sheet is absent or lacks
            // the strip, so each clip field can be null after Build.
            SpriteSheet s = SpriteSheets.Get(sheet);
            if (s == null || !s.Has(anim))
            {
                Plugin.Log.LogWarning("Ossivar: missing " + sheet + "/" + anim);
                return null;
            }

            // The clip name joins a prefix, the sheet and the strip, so Clip("FxOssSkull",
            // "Chatter", true) builds a looping clip named ModOss_FxOssSkull_Chatter.
            ClipBuilder b = new ClipBuilder(s, anim, "ModOss_" + sheet + "_" + anim);
            return (loop ? b.Loop() : b.Once()).Build();
        }

        /// <summary>A strip that plays once and then changes to a second strip.</summary>
        private static GameObject Standing(string name, string sheet, string first, string then, int gx, int gy)
        {
            SpriteSheet s = SpriteSheets.Get(sheet);
            // Both strips must exist, because the clip plays the first once and then moves on to
            // the second.
            if (s == null || !s.Has(first) || !s.Has(then))
            {
                Plugin.Log.LogWarning("Ossivar: missing " + sheet + "/" + first);
                return null;
            }

            // The clip takes the template name plus Clip, so Headstone's clip is
            // ModOssHeadstoneClip, playing Rise and then Stand.
            exSpriteAnimClip clip = new ClipBuilder(s, first, name + "Clip").Once().Then(then, 60).Build();
            GameObject fx = FxFactory.Visual(name, s, clip, false, 60f);
            Strike.ArtAt(fx, sheet, gx, gy);
            return fx;
        }

        private static GameObject Vis(string name, string sheet, string anim, int gx, int gy, bool loop = false)
        {
            // Vis has no null check of its own; FxKit.Visual makes the template and Strike.ArtAt
            // places its art at gx, gy on the same sheet.
            GameObject fx = FxKit.Visual(name, sheet, anim, loop);
            Strike.ArtAt(fx, sheet, gx, gy);
            return fx;
        }

        /// <summary>A throw from the caster's hands.</summary>
        private static GameObject Thrown(string name, string sheet, int gx, int gy, float speed, float life, float damage, float knock, Status status = null, float chance = 1.0f, bool rotate = true, bool destroyOnHit = true)
        {
            // Every throw made here clones DFX_skelMageNewProjectile and flies the sheet's Fly
            // strip; the two zeros before rotate are the slots MarrowBolt fills with 40 and 115
            // when it calls FxKit.Projectile directly.
            GameObject fx = FxKit.Projectile(name, "DFX_skelMageNewProjectile", sheet, "Fly",
                speed, life, damage, knock, status, chance, 0.0f, 0.0f, rotate, destroyOnHit);
            Strike.ArtAt(fx, sheet, gx, gy);
            return fx;
        }

        private static GameObject Melee(string name, float damage, float knock, float w, float h, Status status = null, float chance = 1.0f, float life = 0.15f, float rate = 0.0f)
        {
            // The parameter order differs from FxKit.BodyHit's, which takes rate third and knock
            // fourth; the direct BodyHit calls in Build, such as StoneRise, follow that order. The
            // result is wrapped in AimedMelee.Rotating before the box is sized.
            GameObject fx = AimedMelee.Rotating(FxKit.BodyHit(name, damage, rate, knock, life, status, chance));
            Strike.HitBox(fx, w, h);
            return fx;
        }

        private static void Add<T>(GameObject template) where T : Component
        {
            // A null template gets no spawn hook, so missing art does not add a dictionary entry
            // under a null key.
            if (template != null)
            {
                // Indexer assignment replaces any hook already stored for this template, and the
                // component is added only when the spawned object lacks it, so it never gets a
                // second copy.
                FxFactory.OnSpawn[template] = delegate(GameObject i) { if (i.GetComponent<T>() == null) { i.AddComponent<T>(); } };
            }
        }

        public static void Build()
        {
            // Both statuses are looked up once and shared by every template below; poison is used
            // only by the gas cone.
            Status bleed = FxFactory.GetStatus("StatusBleeding");
            Status poison = FxFactory.GetStatus("StatusPoisoned");

            // The pile and its plates.
            BonePile = FxKit.Visual("ModBonePile", "FxBonePile", "Life", false);
            if (BonePile != null)
            {
                Strike.ArtAt(BonePile, "FxBonePile", 10, 12);
                // BonePile sets its own hook instead of using Add, because it needs two components
                // and a Restart call on each spawn.
                FxFactory.OnSpawn[BonePile] = delegate(GameObject i)
                {
                    // BonePileFx is added only when absent, while OssBoneCrawlFx is fetched or
                    // added and then restarted every time a pile spawns.
                    if (i.GetComponent<BonePileFx>() == null) { i.AddComponent<BonePileFx>(); }

                    (i.GetComponent<OssBoneCrawlFx>() ?? i.AddComponent<OssBoneCrawlFx>()).Restart();
                };
            }

            MarrowVeins = Vis("ModOssMarrowVeins", "FxBonePile", "Veins", 10, 12, true);
            PlateOrbit = FxKit.Visual("ModBonePlateOrbit", "FxBonePlate", "Play", true);
            // PlateOrbit is configured only when the visual was built, since SetEffect would
            // otherwise get a null template.
            if (PlateOrbit != null) { FxFactory.SetEffect(PlateOrbit, false, 0f, 0f, 9f, null, null, true, null, false); }
            PlateShatter = Vis("ModBonePlateShatter", "FxOssBonePlateBreak", "Play", 17, 21);

            // GodArt builds the hit splat from the bone-chip sheet with art placed at 16, 12.
            HitSplat = GodArt.HitSplat("ModOssHitSplat", "FxOssBoneChips", 16, 12);

            // ----- the skull ------------------------------------------------
            // A boomerang throw with the skull's art.
            Skull = FxKit.Projectile("ModSkullBoomerang", "AxeThrowProjectileBoomerang", "FxSkull", "Fly",
                230.0f, 1.1f, 1.0f, 0.4f, null, 1.0f, 0.0f, 0.0f, false, false);
            // Skull starts from the boomerang axe projectile with the skull's Fly strip; SetDamage
            // and SetMotion then override its settings, keeping the same 230 speed in SetMotion's
            // first slot.
            if (Skull != null)
            {
                FxFactory.SetDamage(Skull, 1.0f, 0.35f, 0.4f,
                    null, -1.0f, -1.0f, true, null, true);
                FxFactory.SetMotion(Skull, 230.0f, -420.0f, 0.0f, null, 50.0f, 0.0f, null, -1.0f, true);
            }

            SpikeBurst = FxKit.TimedHit("ModOssuarySpikeBurst", "TrollGroundPoundBigShockwave",
                "FxOssSpikeBurst", "Play", 0, 3, 1.2f, 1.6f, bleed, 0.5f);
            // Strike.Ground sets the art point 30, 14 and a 52 by 21 ground area on the
            // spike-burst template.
            Strike.Ground(SpikeBurst, "FxOssSpikeBurst", 30, 14, 52.0f, 21.0f);

            SkullLob = Thrown("ModOssSkullLob", "FxOssSkull", 12, 13, 170.0f, 0.38f, 0.8f, 0.4f, null, 1.0f, false, true);
            // SkullLob is not rotated in flight and gets OssSkullLobFx on spawn, while SkullFloor
            // below is the separate template for the landed skull.
            Add<OssSkullLobFx>(SkullLob);

            SkullFloor = Standing("ModOssSkullFloor", "FxOssSkull", "Land", "Chatter", 12, 13);
            SkullChatter = Clip("FxOssSkull", "Chatter", true);
            SkullRoll = Clip("FxOssSkull", "Roll", true);

            // ----- the rattler ----------------------------------------------
            RattleSwipe = Melee("ModOssRattleSwipe", 0.6f, 0.4f, 12.0f, 10.0f);

            // ----- the houndmaster ------------------------------------------
            HoundBite = AimedMelee.Rotating(FxFactory.Clone("DamageGiantRatAttack", "ModHoundBite"));
            // Like BarghestBite and RatBite, HoundBite starts from a clone of
            // DamageGiantRatAttack, is made to rotate, has its damage values replaced and then
            // gets its own hit box.
            FxFactory.SetDamage(HoundBite, 0.6f, -1.0f, RakeBleedChance, bleed, 0.25f);
            Strike.HitBox(HoundBite, 10.0f, 10.0f);

            // Picture on top of the shockwave ring.
            HoundHowl = FxKit.TimedHit("ModHoundHowl", "TrollGroundPoundBigShockwave",
                "FxOssHowl", "Ring", 0, 3, 0.25f, 0.15f, bleed, 1.0f, 0f, 1f,
                new[] { 0.0667f, 0.0667f, 0.0667f, 0.0667f });
            // The howl ring uses four equal step times of 0.0667 and a 48 by 22 ground area.
            Strike.Ground(HoundHowl, "FxOssHowl", 25, 17, 48.0f, 22.0f);

            Scent = Vis("ModOssScent", "FxOssScent", "Drop", 4, 6);

            CrowPeck = Melee("ModCrowPeck", 0.6f, 0.5f, 10.0f, 10.0f, null, 1.0f, RakeBleedChance);

            // ----- the bonereader -------------------------------------------
            Splinter = Vis("ModOssSplinter", "FxOssSplinter", "Play", 10, 16);
            Caw = Vis("ModOssCaw", "FxOssCaw", "Ring", 24, 10);

            // ----- the lancer -----------------------------------------------
            LancerThrust = Melee("ModLancerThrust", 1.1f, 0.8f, 32.0f, 10.0f, bleed, RakeBleedChance, 0.2f);

            BoneSpear = Thrown("ModBoneSpear", "FxOssSpear", 16, 17, 230.0f, 0.45f, 0.9f, 0.5f, bleed, RakeBleedChance, true, true);
            // The spear flight component is attached on spawn; SpearStand and SpearCrumble below
            // are separate pictures from the same FxOssSpear sheet.
            Add<OssSpearFlightFx>(BoneSpear);

            SpearStand = Vis("ModOssSpearStand", "FxOssSpear", "Stand", 16, 17, true);
            SpearCrumble = Clip("FxOssSpear", "Crumble", false);

            // ----- the grave-digger -----------------------------------------
            DigSpade = Melee("ModOssDigSpade", 1.0f, 0.6f, 17.0f, 11.0f);
            DigHole = Vis("ModOssDigHole", "FxOssDigHole", "Play", 14, 6);

            // Buried lasts 1.5, tints with a brown at alpha 0.15, and multiplies the ms and br
            // modifiers by 0.6 each.
            Buried = MakeStatus("ModStatusOssBuried", "ModOssBuried", 1.5f, new Color(0.45f, 0.32f, 0.20f, 0.15f), Mul(PlayerModifier.eType.ms, 0.6f), Mul(PlayerModifier.eType.br, 0.6f));
            // The overlay is registered under the same name as the cloned status,
            // ModStatusOssBuried, and draws the dirt loop on the legs.
            ModStatus.RegisterOverlay("ModStatusOssBuried", "FxOssDirtLegs", "Loop", -2f, OverlayAt.Legs);

            // ----- the mammoth ----------------------------------------------
            TuskGore = Melee("ModOssTuskGore", 1.1f, 1.3f, 16.0f, 20.0f);
            // TuskRush passes life 0.55 and rate 0.4 instead of Melee's defaults of 0.15 and 0, on
            // a wider 23 by 20 box.
            TuskRush = Melee("ModOssTuskRush", 1.0f, 1.4f, 23.0f, 20.0f, null, 1.0f, 0.55f, 0.4f);
            TuskShard = Thrown("ModOssTuskShard", "FxBoneShard", 5, 5, 170.0f, 0.35f, 0.5f, RakeBleedChance);
            PileGlow = Vis("ModOssPileGlow", "FxOssPileGlow", "Play", 10, 10);

            BarghestBite = AimedMelee.Rotating(FxFactory.Clone("DamageGiantRatAttack", "ModOssBarghestBite"));
            FxFactory.SetDamage(BarghestBite, 0.9f, -1.0f, 0.4f, bleed, RakeBleedChance);
            Strike.HitBox(BarghestBite, 14.0f, 17.0f);
            PounceBite = Melee("ModOssPounceBite", 0.9f, 1.0f, 18.0f, 17.0f);
            PounceDust = Vis("ModOssPounceDust", "FxOssPounceDust", "Play", 22, 12);

            // ----- the host -------------------------------------------------
            EyeFlare = ModStatus.Indicator("ModIndOssEyes", "FxOssEyeFlare", "Loop", 1.0f);

            // ----- the marrow witch -----------------------------------------
            MarrowBolt = FxKit.Projectile("ModMarrowBolt", "DFX_PriestessRune", "FxMarrowBolt", "Fly",
                60.0f, 3.2f, 0.9f, 0.5f, null, 1.0f, 40.0f, 115.0f, true, true);
            // MarrowBolt calls FxKit.Projectile directly because it clones DFX_PriestessRune
            // instead of the mage projectile that Thrown uses, and sets the two extra values 40
            // and 115.
            Strike.ArtAt(MarrowBolt, "FxMarrowBolt", 12, 6);

            // ----- the crow flock -------------------------------------------
            VultureRake = Melee("ModOssVultureRake", 1.0f, 0.6f, 20.0f, 12.0f, bleed, RakeBleedChance, 0.25f);
            DiveShadow = Vis("ModOssDiveShadow", "FxOssDiveShadow", "Play", 15, 6);
            // DiveHit and RocDrop share the FxOssDiveImpact art and the same five step times; they
            // differ in the 1.2 and 1.0 second values and in ground width, 20 against 18.
            DiveHit = FxKit.TimedHit("ModOssDiveHit", "TrollGroundPoundBigShockwave",
                "FxOssDiveImpact", "Play", 0, 2, 1.2f, 1.0f, null, 1.0f, 0f, 1f,
                new[] { 0.05f, 0.06f, 0.07f, 0.08f, 0.1f });
            Strike.Ground(DiveHit, "FxOssDiveImpact", 26, 22, 20.0f, 10.0f);

            WatchRing = Vis("ModOssWatchRing", "FxOssWatchRing", "Loop", 17, 7, true);

            // ----- the lancer, ritual ---------------------------------------
            LanceSweep = Melee("ModOssLanceSweep", 1.4f, 1.1f, 36.0f, 21.0f);
            // JoustTip and JoustTrample both pass life 0.5 and rate 0.5; the tip hits harder, at
            // 1.5 against 1.0 damage.
            JoustTip = Melee("ModOssJoustTip", 1.5f, 1.2f, 17.0f, 12.0f, null, 1.0f, 0.5f, 0.5f);
            JoustTrample = Melee("ModOssJoustTrample", 1.0f, 0.8f, 18.0f, 12.0f, null, 1.0f, 0.5f, 0.5f);
            LanceThrow = Thrown("ModOssLanceThrow", "FxOssSpear", 16, 17, 220.0f, 0.5f, 1.2f, 0.8f);

            // ----- the grave-digger, ritual ---------------------------------
            FootThrustTip = Melee("ModOssFootThrust", 1.2f, 1.0f, 14.0f, 10.0f, null, 1.0f, RakeBleedChance, RakeBleedChance);
            HookRake = Melee("ModOssHookRake", 1.2f, 0.9f, 28.0f, 18.0f, bleed, RakeBleedChance, 0.15f);

            // ----- the galleon ----------------------------------------------
            Harpoon = Thrown("ModOssHarpoon", "FxOssHarpoon", 11, 5, 240.0f, 0.42f, 1.3f, RakeBleedChance, bleed);
            // OssHarpoonFx is added on spawn; RopeSeg below is a looping rope segment drawn
            // separately from the harpoon.
            Add<OssHarpoonFx>(Harpoon);
            RopeSeg = Vis("ModOssRope", "FxOssRope", "Seg", 7, 2, true);
            MalletSmash = Melee("ModOssMalletSmash", 1.3f, 1.2f, 24.0f, 15.0f);

            // ----- the carver -----------------------------------------------
            StoneRise = FxKit.BodyHit("ModOssStoneRise", 0.8f, 0f, 0.8f, 0.2f, null, 1.0f);
            Strike.HitBox(StoneRise, 12.0f, 8.0f);
            // Headstone plays Rise once, then stands; the five headstone clips after StoneFall are
            // kept for swapping its picture later.
            Headstone = Standing("ModOssHeadstone", "FxOssHeadstone", "Rise", "Stand", 30, 28);
            StoneFall = FxKit.BodyHit("ModOssStoneFall", 1.4f, 0f, 1.2f, 0.2f, null, 1.0f);
            Strike.HitBox(StoneFall, 28.0f, 10.0f);

            StoneCrack = Clip("FxOssHeadstone", "Crack", false);
            StoneFallSide = Clip("FxOssHeadstone", "FallSide", false);
            StoneFallFront = Clip("FxOssHeadstone", "FallFront", false);
            StoneFallBack = Clip("FxOssHeadstone", "FallBack", false);
            StoneCrumble = Clip("FxOssHeadstone", "Crumble", false);

            CoffinSlam = Melee("ModOssCoffinSlam", 1.4f, 1.4f, 27.0f, 15.0f);
            // WhirlHit and FlingHit are plain body hits with no rotation wrapper; FlingHit carries
            // the higher knock of 1.6.
            WhirlHit = FxKit.BodyHit("ModOssCoffinWhirl", 1.1f, 0f, 1.1f, 0.15f, null, 1.0f);
            FlingHit = FxKit.BodyHit("ModOssCoffinFling", 1.5f, 0f, 1.6f, 0.15f, null, 1.0f);
            Strike.HitBox(FlingHit, 16.0f, 14.0f);

            MammothTusk = Melee("ModOssMammothTusk", 1.4f, 1.4f, 23.0f, 26.0f);
            StepDust = Vis("ModOssStepDust", "FxOssStepDust", "Ring", 20, 8);
            Crack = Vis("ModOssCrack", "FxOssCrack", "Crack", 8, 3);
            CrossSpike = FxKit.TimedHit("ModOssCrossSpike", "TrollGroundPoundBigShockwave",
                "FxOssCrossSpike", "Play", 1, 3, 1.3f, 0.9f, null, 1.0f, 0f, 1f,
                new[] { 0.04f, 0.05f, 0.12f, 0.1f, 0.08f });
            Strike.Ground(CrossSpike, "FxOssCrossSpike", 9, 15, 12.0f, 10.0f);

            // ----- the dire razor-boar --------------------------------------
            RazorSlash = Melee("ModOssRazorSlash", 1.1f, 0.9f, 20.0f, 22.0f, bleed, RakeBleedChance, 0.15f);
            Quill = Thrown("ModOssQuill", "FxOssQuill", 8, 3, 200.0f, 0.5f, 0.6f, RakeBleedChance, null, 1.0f, true, true);

            // ----- the crowned hound ----------------------------------------
            CerberusBite = Melee("ModOssCerberusBite", 1.2f, 0.8f, 25.0f, 25.0f);
            // In BodyHit order the gas cone deals 0.4 damage at rate 0.3 with no knock, lasts 1.4,
            // and applies poison at chance 1.0.
            GasConeHit = FxKit.BodyHit("ModOssGasCone", 0.4f, 0.3f, 0, 1.4f, poison, 1.0f);
            Strike.HitBox(GasConeHit, 36.0f, 14.0f, 22.0f, 0);
            GasConeArt = Vis("ModOssGasConeArt", "FxOssGasCone", "Loop", 2, 15, true);
            // The art is configured only when built, and its 1.6 value sits in the same slot that
            // PlateOrbit leaves at 0.
            if (GasConeArt != null) { FxFactory.SetEffect(GasConeArt, false, 1.6f, 0, 0, null, null, false, null, true); }

            // ----- the gravetender ------------------------------------------
            GrimBite = Melee("ModOssGrimBite", 1.3f, 0.8f, 19.0f, 18.0f);
            GrimLunge = Melee("ModOssGrimLunge", 1.4f, 0.6f, 22.0f, 13.0f, bleed, 0.4f, 0.3f, RakeBleedChance);
            GrimRing = Vis("ModOssGrimRing", "FxOssGrimRing", "Fill", 14, 6);

            // ----- the flock master -----------------------------------------
            CrowShot = Thrown("ModOssCrowShot", "FxOssCrow", 8, 7, 140.0f, 1.2f, 0.9f, 0.4f);
            // CrowShot gets OssCrowSeekFx on spawn; CrowWall uses the same crow art and art point
            // but is added with no extra component.
            Add<OssCrowSeekFx>(CrowShot);
            CrowWall = Thrown("ModOssCrowWall", "FxOssCrow", 8, 7, 160.0f, 0.5f, 0.7f, 0.4f);

            // The slam uses the FxSpikeRing sheet and, unlike the other ground hits, passes 0.6
            // where they pass 1 and gives no step-time array.
            OssuarySlam = FxKit.TimedHit("ModOssuarySlam", "TrollGroundPoundBigShockwave",
                "FxSpikeRing", "Play", 0, 3, 1.3f, 1.4f, null, 1.0f, 0f, 0.6f);
            Strike.Ground(OssuarySlam, "FxSpikeRing", 26, 13, 40.0f, 16.0f);

            // ----- the colossus ---------------------------------------------
            RibCrack = Vis("ModOssRibCrack", "FxOssRibCrack", "Play", 26, 18);
            // Rib plays Rise then Stand as a template; the six rib clips that follow hold the
            // plain and L strips separately.
            Rib = Standing("ModOssRib", "FxOssRib", "Rise", "Stand", 11, 19);

            RibRise = Clip("FxOssRib", "Rise", false);
            RibRiseL = Clip("FxOssRib", "RiseL", false);
            RibStand = Clip("FxOssRib", "Stand", true);
            RibStandL = Clip("FxOssRib", "StandL", true);
            RibBreak = Clip("FxOssRib", "Break", false);
            RibBreakL = Clip("FxOssRib", "BreakL", false);

            WyrmBite = Melee("ModOssWyrmBite", 1.3f, 0.9f, 14.0f, 14.0f, bleed, 0.4f);
            WyrmLash = Melee("ModOssWyrmLash", 1.5f, 1.3f, 35.0f, 60.0f, null, 1.0f, 0.12f);
            MarrowLine = Vis("ModOssMarrowLine", "FxOssMarrowLine", "Seg", 7, 2, true);

            // ----- the roc --------------------------------------------------
            RocStab = Melee("ModOssRocStab", 1.3f, 0.7f, 22.0f, 14.0f, bleed, RakeBleedChance, 0.25f);
            // RocDrop reuses the dive impact art and timings with its own 1.0 value and a ground
            // area of 18 by 10.
            RocDrop = FxKit.TimedHit("ModOssRocDrop", "TrollGroundPoundBigShockwave",
                "FxOssDiveImpact", "Play", 0, 2, 1.0f, 1.0f, null, 1.0f, 0f, 1f,
                new[] { 0.05f, 0.06f, 0.07f, 0.08f, 0.1f });
            Strike.Ground(RocDrop, "FxOssDiveImpact", 26, 22, 18.0f, 10.0f);
            DropShadow = Vis("ModOssDropShadow", "FxOssDropShadow", "Loop", 11, 5, true);

            // ----- the rat brood --------------------------------------------
            RatBite = AimedMelee.Rotating(FxFactory.Clone("DamageGiantRatAttack", "ModBoneRatBite"));
            // The rat bite keeps -1 in SetDamage's second slot, the same value HoundBite and
            // BarghestBite pass there, and has the smallest hit box, 9 by 9.
            FxFactory.SetDamage(RatBite, 0.5f, -1.0f, 0.2f, null);
            Strike.HitBox(RatBite, 9.0f, 9.0f);

            // Logged once at the end, after every template has been attempted, including those
            // left null.
            Plugin.Log.LogInfo("Ossivar FX templates built");
        }

        /// <summary>
        /// Returns null when ModStatus.Slow is null; otherwise the result is a renamed clone of the
        /// Slow prefab with its fields replaced.
        /// </summary>
        private static Status MakeStatus(string name, string cls, float duration, Color tint, params PlayerModifier[] mods)
        {
            Status template = ModStatus.Slow;
            if (template == null)
            {
                return null;
            }

            // The clone comes from MonsterFactory.ClonePrefab under the given name, and the Status
            // component is read from that clone, not from the Slow template.
            Status status = MonsterFactory.ClonePrefab(template.gameObject, name).GetComponent<Status>();
            status.m_class = cls;
            status.m_duration = duration;
            // Stacking is turned on, damage is set to zero, and attacking and moving stay allowed,
            // so the status acts only through its modifiers.
            status.m_stacks = true;
            status.m_damage = 0f;
            status.m_preventAttack = false;
            status.m_preventMove = false;
            // The List constructor copies the params array, so the status holds its own modifier
            // list.
            status.m_modifiers = new System.Collections.Generic.List<PlayerModifier>(mods);
            status.m_tintColour = tint;
            status.m_tintFlashTime = 0.0f;
            // An empty effects array replaces whatever the Slow clone had, so no damage effects
            // carry over.
            status.m_effects = new DamageEffectData[0];
            return status;
        }

        /// <summary>
        /// Builds a Multiply modifier at priority 500; Mul(..., 0.6f) applied to a value of 100
        /// would give 60.
        /// </summary>
        private static PlayerModifier Mul(PlayerModifier.eType type, float value)
        {
            return new PlayerModifier
            {
                m_modify = type,
                m_type = ValueModifier.eModifierType.Multiply,
                m_value = value,
                m_priority = 500f
            };
        }
    }
}
