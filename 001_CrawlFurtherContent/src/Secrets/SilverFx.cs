/*
 * Builds the effect templates and status indicators for the silver moon and star ghosts and keeps
 * each one in a static field for attack code to use. Build must run before those fields are read,
 * and it depends on the FxKit, Strike and FxFactory helpers and on the named sprite sheets. The
 * projectiles and ground hits are then passed to SilverImpact.Theme. Theme replaces each contact's
 * neutral impact puff with a silver-skinned clone, made once per source prefab and then cached.
 */
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using UnityEngine;

// Effect templates for the moon/star ghosts.
namespace CrawlFurther.Content.Secrets
{
    public static class SilverFx
    {
        public static UnityEngine.GameObject HitSplat, DeathFx;
        public static UnityEngine.GameObject GlaiveHit, GlaiveFx, CrescentWave;
        public static UnityEngine.GameObject MoonfallS, MoonfallM, MoonfallL;
        public static UnityEngine.GameObject GoreHit, AntlerFx;
        public static UnityEngine.GameObject ChargeBurst, CometHit, CometTrail;
        public static UnityEngine.GameObject Bounce, Starshot, Star, StarBurst, Link, Starfall, StarHit, Arrival;
        public static StatusOverlayDef[] Phase;
        public static StatusOverlayDef AntlerGlow, Veil;
        public const string Prefix = "ModSilver";

        public static void Build()
        {
            // This dizzy status goes only to MoonfallL, ChargeBurst and StarHit; every other hit
            // passes null.
            Status dizzy = FxFactory.GetStatus("StatusDizzy");

            HitSplat = CrawlFurther.Content.Gods.Vhorrul.GodArt.HitSplat("ModSilHitSplat", "FxSilSplat", 13, 7);
            DeathFx = FxKit.Visual("ModSilDeathFx", "FxSilDeath", "Play");
            Strike.ArtAt(DeathFx, "FxSilDeath", 16, 28);

            GlaiveHit = AimedMelee.Rotating(FxKit.BodyHit("ModSilGlaiveHit", 1.4f, 0f, 1f, 0.14f));
            Strike.HitBox(GlaiveHit, 24f, 20f);
            GlaiveFx = AimedMelee.Rotating(FxKit.Visual("ModSilGlaiveFx", "FxSilGlaive", "Sweep"));
            Strike.ArtAt(GlaiveFx, "FxSilGlaive", 13, 13);

            // A moon sliver travelling toward the player.
            CrescentWave = FxKit.Projectile("ModSilCrescentWave", "DFX_skelMageNewProjectile", "FxSilCrescent", "Fly",
                170f, 0.6f, 0.8f, 0.6f, null, 1f, 0f, 0f, true, true);
            Strike.ArtAt(CrescentWave, "FxSilCrescent", 11, 6);
            Strike.Collider(CrescentWave, 10f, 12f);

            // The three Moonfall sizes share one set of frame timings.
            float[] full = { 0.16f, 0.14f, 0.1f, 0.08f, 0.06f, 0.05f, 0.06f, 0.07f, 0.09f };
            // The sizes differ in their two multipliers (0.8/0.8, 1.2/1.0, 1.6/1.4) and their
            // ground box (24x10, 32x13, 40x16). Only the full size carries dizzy.
            MoonfallS = FxKit.TimedHit("ModSilMoonfallS", "TrollGroundPoundBigShockwave", "FxSilMoonfall", "Small", 5, 7, 0.8f, 0.8f, null, 1f, 0f, 1f, full, false);
            Strike.Ground(MoonfallS, "FxSilMoonfall", 25, 44, 24f, 10f);
            MoonfallM = FxKit.TimedHit("ModSilMoonfallM", "TrollGroundPoundBigShockwave", "FxSilMoonfall", "Mid", 5, 7, 1.2f, 1f, null, 1f, 0f, 1f, full, false);
            Strike.Ground(MoonfallM, "FxSilMoonfall", 25, 44, 32f, 13f);
            MoonfallL = FxKit.TimedHit("ModSilMoonfallL", "TrollGroundPoundBigShockwave", "FxSilMoonfall", "Full", 5, 7, 1.6f, 1.4f, dizzy, 1f, 0f, 1f, full, false);
            Strike.Ground(MoonfallL, "FxSilMoonfall", 25, 44, 40f, 16f);

            GoreHit = AimedMelee.Rotating(FxKit.BodyHit("ModSilGoreHit", 1.3f, 0f, 1.3f, 0.14f));
            Strike.HitBox(GoreHit, 18f, 18f);
            AntlerFx = AimedMelee.Rotating(FxKit.Visual("ModSilAntlerFx", "FxSilAntler", "Slash"));
            Strike.ArtAt(AntlerFx, "FxSilAntler", 15, 12);

            ChargeBurst = FxKit.TimedHit("ModSilChargeBurst", "TrollGroundPoundBigShockwave", "FxSilChargeBurst", "Play", 0, 2, 0.6f, 2.4f, dizzy);
            Strike.Ground(ChargeBurst, "FxSilChargeBurst", 18, 23, 26f, 14f);
            CometHit = AimedMelee.Rotating(FxKit.BodyHit("ModSilCometHit", 0.9f, 0.4f, 1.4f, 1.15f));
            Strike.HitBox(CometHit, 20f, 16f);
            CometTrail = FxKit.Visual("ModSilCometTrail", "FxSilCometTrail", "Play");
            // CometTrail is null-checked before SetEffect and ArtAt touch it.
            if (CometTrail != null) { FxFactory.SetEffect(CometTrail, true, 0f, 0f, 0f, null, null, false, null, true); Strike.ArtAt(CometTrail, "FxSilCometTrail", 9, 6); }

            Bounce = FxKit.Visual("ModSilBounce", "FxSilBounce", "Play");
            Strike.ArtAt(Bounce, "FxSilBounce", 15, 27);
            StarBurst = FxKit.Visual("ModSilStarBurst", "FxSilStar", "Burst");
            Strike.ArtAt(StarBurst, "FxSilStar", 15, 23);
            // Star must be built before Starshot, because Starshot passes Star to SetEffect and
            // SetContacts. Building it later would hand them null.
            Star = FxKit.Inert("ModSilStar", "FxSilStar", "Land", true, 0f, null, "Idle", 15);
            Strike.ArtAt(Star, "FxSilStar", 15, 23);
            // The handler reuses an existing SilStarFx or adds one, then calls Reset. An instance
            // that already has the component is therefore reset rather than given a second copy.
            if (Star != null) FxFactory.OnSpawn[Star] = i => { var l = i.GetComponent<SilStarFx>() ?? i.AddComponent<SilStarFx>(); l.Reset(); };

            Starshot = FxKit.Projectile("ModSilStarshot", "webBall", "FxSilStarshot", "Fly",
                165f, 0.55f, 0.9f, 0.4f, null, 1f, 0f, 0f, false, true);
            if (Starshot != null)
            {
                Strike.ArtAt(Starshot, "FxSilStarshot", 7, 17);
                // Star is passed here and to SetContacts, which ties the landing star to the shot.
                FxFactory.SetEffect(Starshot, false, 0.55f, 0f, 0f, Star, null, null, null, false);
                FxFactory.SetContacts(Starshot, true, Star, false);
                Strike.Collider(Starshot, 8f, 8f);
            }
            Link = FxKit.Visual("ModSilLink", "FxSilLink", "Play");
            Strike.ArtAt(Link, "FxSilLink", 3, 2);
            Starfall = FxKit.Visual("ModSilStarfall", "FxSilStarfall", "Fall");
            Strike.ArtAt(Starfall, "FxSilStarfall", 9, 47);
            StarHit = FxKit.TimedHit("ModSilStarHit", "TrollGroundPoundBigShockwave", "FxSilStarHit", "Play", 0, 2, 1.5f, 0.8f, dizzy);
            Strike.Ground(StarHit, "FxSilStarHit", 18, 25, 26f, 12f);
            Arrival = FxKit.Visual("ModSilArrival", "FxSilArrival", "Play");
            Strike.ArtAt(Arrival, "FxSilArrival", 31, 47);

            // Status indicators: the five moon phases, the antler glow and the veil.
            Phase = new StatusOverlayDef[5];
            // Each index matches Phase: 0 is New and 4 is Full. Each name is both the indicator id
            // suffix and the clip name in FxSilPhase.
            string[] names = { "New", "Crescent", "Half", "Gibbous", "Full" };
            for (int i = 0; i < 5; i++)
                Phase[i] = ModStatus.Indicator("ModIndSilPhase" + names[i], "FxSilPhase", names[i]);
            AntlerGlow = ModStatus.Indicator("ModIndSilAntlers", "FxSilAntlerGlow", "Loop");
            // Veil is the only indicator with an explicit offset of -4 and OverlayAt.Down; the
            // others use the defaults.
            Veil = ModStatus.Indicator("ModIndSilVeil", "FxSilVeil", "Loop", -4f, CrawlFurther.Monsters.OverlayAt.Down);

            // Theme reads the DamageEffect components these templates already carry, so it has to
            // come after they are built. A null template is skipped.
            SilverImpact.Theme(CrescentWave); SilverImpact.Theme(Starshot); SilverImpact.Theme(MoonfallS);
            SilverImpact.Theme(MoonfallM); SilverImpact.Theme(MoonfallL); SilverImpact.Theme(ChargeBurst);
            SilverImpact.Theme(StarHit);
            Plugin.Log.LogInfo("Silver FX templates built");
        }
    }

    public static class SilverImpact
    {
        /// <summary>
        /// The cache is keyed by the neutral puff prefab, so every themed template that shares a
        /// puff also shares one silver clone.
        /// </summary>
        private static readonly Dictionary<UnityEngine.GameObject, UnityEngine.GameObject> s_puff =
            new Dictionary<UnityEngine.GameObject, UnityEngine.GameObject>();
        public static void Theme(UnityEngine.GameObject fx)
        {
            if (fx == null) return;
            // Passing true includes inactive children, so disabled effect parts are themed too.
            var effects = fx.GetComponentsInChildren<global::DamageEffect>(true);
            for (int e = 0; e < effects.Length; e++)
            {
                var set = effects[e].m_contactData;
                if (set == null) continue;
                for (int c = 0; c < set.Count; c++)
                {
                    if (set[c] == null || set[c].m_spawnOnHit == null) continue;
                    UnityEngine.GameObject replacement = Of(set[c].m_spawnOnHit);
                    // A null result leaves the original puff in place.
                    if (replacement != null) set[c].m_spawnOnHit = replacement;
                }
            }
        }

        private static UnityEngine.GameObject Of(UnityEngine.GameObject neutral)
        {
            // Only prefabs named with the "ModImpactMod" prefix are replaced; all others return
            // null and keep their puff.
            if (neutral == null || !neutral.name.StartsWith("ModImpactMod")) return null;
            UnityEngine.GameObject cached;
            if (s_puff.TryGetValue(neutral, out cached)) return cached;
            SpriteSheet sheet = SpriteSheets.Get("FxSilImpact");
            bool wall = neutral.name.StartsWith("ModImpactModWall");
            // A missing sheet returns null without caching, so a later call tries again.
            if (sheet == null) return null;
            // For example, "ModImpactModWallS" becomes "ModImpactSilWallS".
            string name = "ModImpactSil" + neutral.name.Substring("ModImpactMod".Length);
            UnityEngine.GameObject p = MonsterFactory.ClonePrefab(neutral, name);
            // The clone is registered under its new name so it can be looked up like any other
            // template.
            FxFactory.Templates[name] = p;
            // Wall puffs take the sheet's "Wall" clip and all others take "Hit". The clip is built
            // with Once().
            FxFactory.Reskin(p, new ClipBuilder(sheet, wall ? "Wall" : "Hit", name + "Clip").Once().Build(), sheet);
            exSprite g = p.GetComponent<exSprite>();
            // The anchor is reset to MidCenter with zero offset and white colour, whatever sprite
            // settings the source puff had.
            if (g != null) { g.anchor = exPlane.Anchor.MidCenter; g.offset = UnityEngine.Vector2.zero; g.color = UnityEngine.Color.white; }
            // The clone is cached only after it is fully built.
            s_puff[neutral] = p;
            return p;
        }
    }
}
