/*
 * Creates the effect templates the secret statues' monsters use and keeps them in public static
 * fields, so Build must run before any of those fields are read. Most templates come from FxKit,
 * then Strike attaches art offsets, hit boxes, colliders or ground areas; indicators come from
 * ModStatus. Projectiles and the column are finished only when their factory or sheet returned
 * something, so those fields can stay null. At the end StatueImpact swaps the hit puffs of the
 * listed effects for statue-themed clones, cached per source prefab so every effect reuses one
 * clone.
 */
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Content.Gods.Vhorrul;
using UnityEngine;

namespace CrawlFurther.Content.Secrets
{
    // The secret statues' effects: hits, visuals, projectiles, ground
    // strikes and status indicators, built from the existing libraries.
    public static class StmFx
    {
        public static GameObject HitSplat;
        public static GameObject DeathFx;
        public static GameObject Awaken;
        public static GameObject Arrival;
        public static GameObject RakeHit;
        public static GameObject RakeFx;
        public static GameObject Dust;
        public static GameObject Shard;
        public static GameObject Shell;
        public static GameObject Chip;
        public static StatusOverlayDef[] Crack;
        public static StatusOverlayDef Keystone;
        public static GameObject CutHit;
        public static GameObject CutFx;
        public static GameObject SlamHit;
        public static GameObject SlamFx;
        public static GameObject ThrustHit;
        public static GameObject ThrustFx;
        public static GameObject WhirlHit;
        public static GameObject WhirlFx;
        public static GameObject Orb;
        public static GameObject OrbSmall;
        public static GameObject Pillar;
        public static StatusOverlayDef[] Sigil;
        public static GameObject StampHit;
        public static GameObject StampFx;
        public static GameObject KnightMark;
        public static GameObject Landing;
        public static GameObject LeapDust;
        public static GameObject Checkmate;
        public static StatusOverlayDef Check;
        public static GameObject SmashHit;
        public static GameObject CapitalFx;
        public static GameObject ColumnBurst;
        public static GameObject Column;
        public static StatusOverlayDef Shelter;
        public static GameObject LamentHit;
        public static GameObject LamentFx;
        public static GameObject Snuff;
        public static StatusOverlayDef Seen;
        public static StatusOverlayDef Unseen;
        public static exSpriteAnimClip ColumnStand;
        public static exSpriteAnimClip ColumnCrumble;

        public static void Build()
        {
            // Looked up once and passed to Dust and Checkmate in the argument slot where Pillar,
            // Landing and ColumnBurst pass null.
            Status goo = FxFactory.GetStatus("StatusLavaSteveGoo");
            Status dizzy = FxFactory.GetStatus("StatusDizzy");
            // ---- battlefield marks (hits, deaths, awakening, arrival) ----
            HitSplat = GodArt.HitSplat("ModStmHitSplat", "FxStmSplat", 14, 6);
            DeathFx = FxKit.Visual("ModStmDeathFx", "FxStmDeath", "Play", false, 0f);
            Strike.ArtAt(DeathFx, "FxStmDeath", 21, 29);
            Awaken = FxKit.Visual("ModStmAwaken", "FxStmAwaken", "Play", false, 0f);
            Strike.ArtAt(Awaken, "FxStmAwaken", 25, 32);
            Arrival = FxKit.Visual("ModStmArrival", "FxStmArrival", "Play", false, 0f);
            Strike.ArtAt(Arrival, "FxStmArrival", 28, 45);

            // ---- the attacks ----
            RakeHit = AimedMelee.Rotating(FxKit.BodyHit("ModStmRakeHit",
                1.30f, 0, 1.10f, 0.14f));
            Strike.HitBox(RakeHit, 22f, 16f, 0f, 0f);
            RakeFx = AimedMelee.Rotating(FxKit.Visual("ModStmRakeFx", "FxStmRake", "Slash", false, 0f));
            Strike.ArtAt(RakeFx, "FxStmRake", 14, 12);

            Dust = FxKit.TimedHit("ModStmDust", "TrollGroundPoundBigShockwave",
                "FxStmDust", "Play", 0, 3, 0.3f, 0.2f, goo, 1.0f);
            Strike.Ground(Dust, "FxStmDust", 24, 15, 44f, 18f);
            Shard = FxKit.Projectile("ModStmShard", "DFX_skelMageNewProjectile",
                "FxStmShard", "Fly", 150f, 0.6f, 0.7f, 0.5f);
            // Projectile can return null; art and collider are attached only when it did not.
            if (Shard != null)
            {
                Strike.ArtAt(Shard, "FxStmShard", 12, 3);
                Strike.Collider(Shard, 8f, 6f);
            }
            Shell = FxKit.Visual("ModStmShell", "FxStmShell", "Play", false, 0f);
            Strike.ArtAt(Shell, "FxStmShell", 23, 27);
            Chip = FxKit.Visual("ModStmChip", "FxStmChip", "Play", false, 0f);
            Strike.ArtAt(Chip, "FxStmChip", 9, 4);
            // Six stages: Crack[i] plays clip (i+1) of FxStmCrack and is named
            // ModIndStmCrack(i+1), so Crack[0] is stage 1 and Crack[5] is stage 6.
            Crack = new StatusOverlayDef[6];
            for (int i = 0; i < 6; i++)
                Crack[i] = ModStatus.Indicator("ModIndStmCrack" + (i + 1),
                    "FxStmCrack", (i + 1).ToString());
            Keystone = ModStatus.Indicator("ModIndStmKeystone", "FxStmKeystone",
                "Loop", -3f, OverlayAt.AboveHead);

            // The idol's arsenal.
            CutHit = AimedMelee.Rotating(FxKit.BodyHit("ModStmCutHit",
                1.20f, 0, 1.00f, 0.14f));
            Strike.HitBox(CutHit, 26f, 18f, 0f, 0f);
            CutFx = AimedMelee.Rotating(FxKit.Visual("ModStmCutFx", "FxStmIdolCut", "Sweep", false, 0f));
            Strike.ArtAt(CutFx, "FxStmIdolCut", 15, 13);
            SlamHit = FxKit.BodyHit("ModStmSlamHit", 1.50f, 0, 1.70f, 0.14f);
            Strike.HitBox(SlamHit, 22f, 12f, 0f, 0f);
            SlamFx = FxKit.Visual("ModStmSlamFx", "FxStmIdolSlam", "Play", false, 0f);
            Strike.ArtAt(SlamFx, "FxStmIdolSlam", 18, 8);
            ThrustHit = AimedMelee.Rotating(FxKit.BodyHit("ModStmThrustHit",
                1.10f, 0, 0.90f, 0.12f));
            Strike.HitBox(ThrustHit, 36f, 10f, 0f, 0f);
            ThrustFx = AimedMelee.Rotating(FxKit.Visual("ModStmThrustFx", "FxStmIdolThrust", "Play", false, 0f));
            Strike.ArtAt(ThrustFx, "FxStmIdolThrust", 33, 2);
            WhirlHit = FxKit.BodyHit("ModStmWhirlHit", 0.90f, 0, 1.20f, 0.36f);
            Strike.HitBox(WhirlHit, 44f, 24f, 0f, 0f);
            WhirlFx = FxKit.Visual("ModStmWhirlFx", "FxStmIdolWhirl", "Spin", false, 0f);
            Strike.ArtAt(WhirlFx, "FxStmIdolWhirl", 22, 15);
            // Orb and OrbSmall share the FxStmIdolOrb art and offsets, differing only in the
            // numbers passed to Projectile and in collider size.
            Orb = FxKit.Projectile("ModStmIdolOrb", "DFX_skelMageNewProjectile",
                "FxStmIdolOrb", "Fly", 115f, 1.7f, 0.7f, 0.5f);
            if (Orb != null)
            {
                Strike.ArtAt(Orb, "FxStmIdolOrb", 7, 4);
                Strike.Collider(Orb, 7f, 7f);
            }
            OrbSmall = FxKit.Projectile("ModStmIdolOrbS", "DFX_skelMageNewProjectile",
                "FxStmIdolOrb", "Fly", 100f, 1.7f, 0.55f, 0.4f);
            if (OrbSmall != null)
            {
                Strike.ArtAt(OrbSmall, "FxStmIdolOrb", 7, 4);
                Strike.Collider(OrbSmall, 6f, 6f);
            }
            Pillar = FxKit.TimedHit("ModStmIdolPillar", "TrollGroundPoundBigShockwave",
                "FxStmIdolPillar", "Play", 5, 7, 1f, 1.2f, null, 1.0f);
            Strike.Ground(Pillar, "FxStmIdolPillar", 13, 15, 12f, 8f);
            // One sigil per entry of Rites, indexed the same way: Sigil[2] is ModIndStmSigilSpiral
            // playing the Spiral clip. Rites is a static readonly field initializer, so it is
            // filled before Build can run even though it is declared below.
            Sigil = new StatusOverlayDef[4];
            for (int i = 0; i < 4; i++)
                Sigil[i] = ModStatus.Indicator("ModIndStmSigil" + Rites[i],
                    "FxStmSigil", Rites[i], 2f);

            StampHit = FxKit.BodyHit("ModStmStampHit", 1.40f, 0, 1.40f, 0.14f);
            Strike.HitBox(StampHit, 20f, 16f, 0f, 0f);
            StampFx = FxKit.Visual("ModStmStampFx", "FxStmStamp", "Play", false, 0f);
            Strike.ArtAt(StampFx, "FxStmStamp", 13, 8);
            KnightMark = FxKit.Visual("ModStmKnightMark", "FxStmKnightMark", "Play", false, 0f);
            Strike.ArtAt(KnightMark, "FxStmKnightMark", 15, 7);
            Landing = FxKit.TimedHit("ModStmLanding", "TrollGroundPoundBigShockwave",
                "FxStmLanding", "Play", 0, 2, 1f, 1.3f, null, 1.0f);
            Strike.Ground(Landing, "FxStmLanding", 21, 12, 30f, 14f);
            LeapDust = FxKit.Visual("ModStmLeapDust", "FxStmLeapDust", "Play", false, 0f);
            Strike.ArtAt(LeapDust, "FxStmLeapDust", 14, 6);
            Checkmate = FxKit.TimedHit("ModStmCheckmate", "TrollGroundPoundBigShockwave",
                "FxStmCheckmate", "Play", 0, 2, 0.8f, 1f, dizzy, 1.0f);
            Strike.Ground(Checkmate, "FxStmCheckmate", 18, 27, 18f, 12f);
            Check = ModStatus.Indicator("ModIndStmCheck", "FxStmCheck", "Loop",
                1f);

            SmashHit = FxKit.BodyHit("ModStmSmashHit", 1.50f, 0, 1.80f, 0.14f);
            Strike.HitBox(SmashHit, 24f, 14f, 0f, 0f);
            CapitalFx = FxKit.Visual("ModStmCapitalFx", "FxStmCapital", "Play", false, 0f);
            Strike.ArtAt(CapitalFx, "FxStmCapital", 18, 13);
            ColumnBurst = FxKit.TimedHit("ModStmColumnBurst", "TrollGroundPoundBigShockwave",
                "FxStmColumn", "Burst", 4, 6, 1f, 2.2f, null, 1.0f);
            Strike.Ground(ColumnBurst, "FxStmColumn", 12, 29, 16f, 10f);
            // The column clips need the sheet itself; if FxStmColumn is missing, Column,
            // ColumnStand and ColumnCrumble all stay null while ColumnBurst is still built.
            SpriteSheet column = SpriteSheets.Get("FxStmColumn");
            if (column != null)
            {
                // Stand loops while the column stands; Crumble plays once.
                ColumnStand = new ClipBuilder(column, "Stand", "ModStmColumnStand").Loop().Build();
                ColumnCrumble = new ClipBuilder(column, "Crumble", "ModStmColumnCrumble").Once().Build();
                Column = FxFactory.Visual("ModStmColumn", column, ColumnStand, true, 0f);
                Strike.ArtAt(Column, "FxStmColumn", 12, 29);
            }
            Shelter = ModStatus.Indicator("ModIndStmShelter", "FxStmShelter", "Loop",
                -3f, OverlayAt.AboveHead);

            LamentHit = AimedMelee.Rotating(FxKit.BodyHit("ModStmLamentHit",
                1.40f, 0, 1.20f, 0.14f));
            Strike.HitBox(LamentHit, 26f, 22f, 0f, 0f);
            LamentFx = AimedMelee.Rotating(FxKit.Visual("ModStmLamentFx", "FxStmLament", "Slash", false, 0f));
            Strike.ArtAt(LamentFx, "FxStmLament", 14, 15);
            Snuff = FxKit.Visual("ModStmSnuff", "FxStmSnuff", "Play", false, 0f);
            Strike.ArtAt(Snuff, "FxStmSnuff", 6, 60);
            Seen = ModStatus.Indicator("ModIndStmSeen", "FxStmSeen", "Loop",
                1f);
            Unseen = ModStatus.Indicator("ModIndStmUnseen", "FxStmUnseen", "Loop",
                -3f, OverlayAt.AboveHead);

            // Secret statue hits use the statues' own impact art
            // (See also: StatueImpact).
            foreach (GameObject fx in new[] { Shard, Orb, OrbSmall, Pillar,
                Dust, Landing, Checkmate, ColumnBurst })
                StatueImpact.Theme(fx);
            // Theme returns at once for a null entry in the list above, such as a projectile whose
            // factory returned null, so this line is reached either way.
            Plugin.Log.LogInfo("Secret statue FX templates built");
        }

        public static readonly string[] Rites =
            { "Ring", "Fan", "Spiral", "Cross" };
    }

    // Swaps the neutral impact puffs on an effect's hits for the secret
    // statues' own, cloned once per neutral prefab.
    public static class StatueImpact
    {
        /// <summary>
        /// Maps each neutral puff prefab to its statue clone, so effects sharing a puff share one
        /// clone and later Theme calls reuse it.
        /// </summary>
        static readonly Dictionary<GameObject, GameObject> s_puff =
            new Dictionary<GameObject, GameObject>();

        public static void Theme(GameObject fx)
        {
            if (fx == null) return;
            // Includes inactive children and edits the template's ContactData in place.
            foreach (DamageEffect de in fx.GetComponentsInChildren<DamageEffect>(true))
            {
                if (de.m_contactData == null) continue;
                foreach (ContactData cd in de.m_contactData)
                {
                    if (cd == null || cd.m_spawnOnHit == null) continue;
                    GameObject puff = Of(cd.m_spawnOnHit);
                    // Puffs that Of rejects keep their original prefab.
                    if (puff != null) cd.m_spawnOnHit = puff;
                }
            }
        }

        static GameObject Of(GameObject neutral)
        {
            // Only prefabs whose name starts with ModImpactMod are replaced; others, including
            // clones already named ModImpactStm, give null.
            if (neutral == null || !neutral.name.StartsWith("ModImpactMod")) return null;
            GameObject found;
            if (s_puff.TryGetValue(neutral, out found)) return found;
            SpriteSheet sheet = SpriteSheets.Get("FxStmImpact");
            // A missing FxStmImpact sheet leaves nothing cached, so a later call tries again.
            if (sheet == null) return null;
            bool wall = neutral.name.StartsWith("ModImpactModWall");
            // Keeps the suffix: ModImpactModWallSmall becomes ModImpactStmWallSmall and, as a wall
            // puff, gets the Wall clip; other puffs get Hit.
            string name = "ModImpactStm" + neutral.name.Substring("ModImpactMod".Length);
            found = MonsterFactory.ClonePrefab(neutral, name);
            // Registered under the new name in FxFactory.Templates, replacing any entry already
            // stored under that name.
            FxFactory.Templates[name] = found;
            FxFactory.Reskin(found,
                new ClipBuilder(sheet, wall ? "Wall" : "Hit", name + "Clip").Once().Build(),
                sheet);
            exSprite s = found.GetComponent<exSprite>();
            if (s != null)
            {
                // After the reskin the sprite is re-centred with a mid-centre anchor and zero
                // offset, and its tint is reset to white.
                s.anchor = exPlane.Anchor.MidCenter;
                s.offset = Vector2.zero;
                s.color = Color.white;
            }
            s_puff[neutral] = found;
            return found;
        }
    }
}
