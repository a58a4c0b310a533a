/*
 * Holds the shared parts of ZhekraFx: the statuses and overlays, the small builders that turn a
 * name, a sprite sheet and numbers into an attack template, and the entry point Build. Build
 * fetches four existing game statuses, clones six new ones, and registers overlays and indicators.
 * Only then does it call BuildCommon, BuildTier2 and BuildTier3 in that order, because those read
 * the status fields and each other's templates as arguments. Zone, Lob and Drop return null when
 * their first step yields null, and Vis and Dart skip the art step in that case.
 */
using System.Collections.Generic;
using BepInEx;
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Art;

namespace CrawlFurther.Content.Gods.Zhekra
{
    public static partial class ZhekraFx
    {
        /// <summary>
        /// Root, Slow, Daze and Bleed are looked up by name in Build. The other six come from
        /// MakeStatus and stay null if its base status is missing.
        /// </summary>
        public static Status Acid, Swarm, Frenzy, Mark, Implant, Trail, Root, Slow, Daze, Bleed;
        public static StatusOverlayDef JellyGlow;
        /// <summary>
        /// Eggs holds three indicators, L1 to L3 of the FxZhkImplantLumps sheet, filled in Build.
        /// </summary>
        public static StatusOverlayDef[] Eggs;

        static Status MakeStatus(string name, string cls, float duration, Color tint,
            params PlayerModifier[] mods)
        {
            // Every new status is a clone of ModStatus.Slow with its fields overwritten. If that
            // base is missing, a warning is logged and the caller gets null.
            var baseStatus = ModStatus.Slow;
            if (baseStatus == null)
            {
                Plugin.Log.LogWarning("Zhekra: no base status for " + name);
                return null;
            }
            var go = MonsterFactory.ClonePrefab(baseStatus.gameObject, name);
            var s = go.GetComponent<Status>();
            s.m_class = cls;
            s.m_duration = duration;
            // These assignments reset the base's behaviour so the clone keeps none of its damage,
            // attack or move locks, tint flash or damage effects.
            s.m_stacks = true;
            s.m_damage = 0f;
            s.m_preventAttack = false;
            s.m_preventMove = false;
            // The modifiers are copied into a new list. With no mods passed, as for Mark and
            // Implant, the list is empty.
            s.m_modifiers = new List<PlayerModifier>(mods);
            s.m_tintColour = tint;
            s.m_tintFlashTime = 0f;
            s.m_effects = new DamageEffectData[0];
            return s;
        }

        /// <summary>
        /// Builds a percentage modifier at priority 500 for one stat. Build passes values such as
        /// 0.83 for Acid's resistances and 1.15 for Swarm's speed.
        /// </summary>
        static PlayerModifier Mul(PlayerModifier.eType t, float v)
        {
            return new PlayerModifier
            {
                m_modify = t,
                m_type = ValueModifier.eModifierType.eMODIFY_BY_PERCENTAGE,
                m_value = v,
                m_priority = 500f
            };
        }

        // ---- receipt shapes --------------------------------------------

        static GameObject Melee(string name, float damage, float knock,
            float w, float h, Status status = null, float chance = 1f)
        {
            // Every melee clones DamageGiantRatAttack and wraps it in AimedMelee.Rotating before
            // damage and hitbox are set, passing -1 as the second damage value.
            var go = AimedMelee.Rotating(FxFactory.Clone("DamageGiantRatAttack", name));
            FxFactory.SetDamage(go, damage, -1f, knock, status, chance);
            Strike.HitBox(go, w, h);
            return go;
        }

        static GameObject Body(string name, float damage, float rate,
            float knock, float life, float w, float h,
            Status status = null, float chance = 1f, bool aimed = true)
        {
            var go = FxKit.BodyHit(name, damage, rate, knock, life, status, chance);
            // Unlike Melee, the Rotating wrap is optional here. Strikes built with aimed: false,
            // such as FeedStab and ReflexCut, keep the plain BodyHit object.
            if (aimed) go = AimedMelee.Rotating(go);
            Strike.HitBox(go, w, h);
            return go;
        }

        // ---- visuals ---------------------------------------------------

        static GameObject Vis(string name, string sheet, string anim,
            int gx, int gy, bool loop = false, float life = 0f)
        {
            var go = FxKit.Visual(name, sheet, anim, loop, life);
            if (go != null) Strike.ArtAt(go, sheet, gx, gy);
            return go;
        }

        // ---- projectiles -----------------------------------------------

        static GameObject Dart(string name, string sheet, string anim,
            int gx, int gy, float speed, float life, float damage, float knock,
            Status status = null, float chance = 1f, bool rotate = true,
            string vanilla = "DFX_skelMageNewProjectile")
        {
            // vanilla defaults to DFX_skelMageNewProjectile, and every Dart call in these files
            // keeps that default. The two zeros before rotate are where Lob passes 20 and 8.
            var go = FxKit.Projectile(name, vanilla, sheet, anim, speed, life,
                damage, knock, status, chance, 0f, 0f, rotate);
            if (go != null) Strike.ArtAt(go, sheet, gx, gy);
            return go;
        }

        // ---- zones -----------------------------------------------------

        /// <summary>
        /// A ground hazard cloned from the long lava zone, reskinned with a
        /// one-shot clip whose frame events switch the contact damage on and
        /// off. Resin zones also get the sticky resin component on spawn.
        /// </summary>
        static GameObject Zone(string name, string sheet, int gx, int gy,
            float w, float h, Status status, bool resin)
        {
            var go = FxFactory.Clone("LavaEffectLongerReworkZone", name);
            if (go == null) return null;
            var sheetObj = SpriteSheets.Get(sheet);
            var life = new ClipBuilder(sheetObj, "Life", name + "Life")
                .Once().Ev(1, "AnimDamageOn").Ev(-3, "AnimDamageOff").Build();
            FxFactory.Reskin(go, life, sheetObj);
            FxFactory.SetEffect(go, true, 0f, 0f, 0f, null, null, null, 1f);
            // The same builder serves Resin with Root and GlueField with Slow, and the status is
            // handed to SetStatusZone.
            FxFactory.SetStatusZone(go, status, true, false);
            Strike.Ground(go, sheet, gx, gy, w, h);
            FxKit.NoTint(go);
            // Only resin zones add ZhkResinFx, and the existence check keeps a second one from
            // being added to the same object.
            if (resin) FxFactory.OnSpawn[go] = i => { if (i.GetComponent<ZhkResinFx>() == null) i.AddComponent<ZhkResinFx>(); };
            return go;
        }

        /// <summary>
        /// A landed acid blob, built on the mage's slime splash effect.
        /// </summary>
        static GameObject Pool(string name, string sheet, int gx, int gy,
            float w, float h)
        {
            // Every pool carries Acid and uses the Life animation; AcidPool and AcidPoolWide
            // differ only in grid position and size.
            var go = FxKit.TimedHit(name, "SkMageSlimeEffect", sheet,
                "Life", 2, 15, 0.25f, 0.02f, Acid, 1f, 0.6f, 1f, null, false);
            Strike.Ground(go, sheet, gx, gy, w, h);
            return go;
        }

        /// <summary>
        /// A thrown acid glob built on the web ball projectile; it leaves
        /// the given object behind when it expires or hits.
        /// </summary>
        static GameObject Lob(string name, string sheet, int gx, int gy,
            float speed, float life, float damage, GameObject spawn)
        {
            // Lobs always carry Acid and a 0.4 knockback, which is why BuildCommon calls SetDamage
            // on ResinGlob afterwards to use Root.
            var go = FxKit.Projectile(name, "webBall", sheet, "Fly", speed, life,
                damage, 0.4f, Acid, 1f, 20f, 8f, false);
            if (go == null) return null;
            FxFactory.SetEffect(go, false, life, 0f, 0f, spawn, null, null, null, false);
            FxFactory.SetContacts(go, true, spawn);
            Strike.ArtAt(go, sheet, gx, gy);
            return go;
        }

        // ---- drops -----------------------------------------------------

        /// <summary>
        /// A falling hit that ends on the mark, built on the skydrop
        /// explosion, leaving the given object behind.
        /// </summary>
        static GameObject Drop(string name, string sheet, int gx, int gy,
            float damage, Status status, GameObject leave)
        {
            var go = FxKit.TimedHit(name, "skydropExplode", sheet, "Play",
                4, 5, damage, 0.6f, status, 1f, 0f, 1f, null, false);
            if (go == null) return null;
            // Every drop uses the same 18 by 8 ground box, whatever its sheet.
            Strike.Ground(go, sheet, gx, gy, 18f, 8f);
            FxFactory.SetEffect(go, true, 0f, 0f, 0f, leave, null,
                false, null, false);
            return go;
        }

        // ---- build -----------------------------------------------------

        public static void Build()
        {
            // These four must be set before the tier builders run, since calls such as Zone and
            // Drop receive them by value.
            Root = FxFactory.GetStatus("StatusStuckToFloor");
            Slow = FxFactory.GetStatus("StatusLavaSteveGoo");
            Daze = FxFactory.GetStatus("StatusDizzy");
            Bleed = FxFactory.GetStatus("StatusBleeding");

            // Acid gets 3 as its duration and 0.83 for both melee and ranged resistance. Frenzy
            // pairs 1.2 speed with 0.8 armour over 4.
            Acid = MakeStatus("ModStatusZhkAcid", "ModZhkAcid", 3f,
                new Color(0.55f, 1f, 0.2f, 0.22f),
                Mul(PlayerModifier.eType.eMELEE_RESISTANCE, 0.83f),
                Mul(PlayerModifier.eType.eRANGED_RESISTANCE, 0.83f));
            Swarm = MakeStatus("ModStatusZhkSwarm", "ModZhkSwarm", 0.6f,
                Color.black,
                Mul(PlayerModifier.eType.eSPEED, 1.15f),
                Mul(PlayerModifier.eType.eMELEE_DAMAGE, 1.1f));
            Frenzy = MakeStatus("ModStatusZhkFrenzy", "ModZhkFrenzy", 4f,
                new Color(1f, 0.7f, 0.15f, 0.15f),
                Mul(PlayerModifier.eType.eSPEED, 1.2f),
                Mul(PlayerModifier.eType.eARMOUR, 0.8f));
            Mark = MakeStatus("ModStatusZhkMark", "ModZhkMark", 4f,
                new Color(1f, 0.75f, 0.2f, 0.2f));
            Implant = MakeStatus("ModStatusZhkImplant", "ModZhkImplant", 4f,
                new Color(0.9f, 0.85f, 0.7f, 0.18f));
            Trail = MakeStatus("ModStatusZhkTrail", "ModZhkTrail", 0.4f, Color.black,
                Mul(PlayerModifier.eType.eSPEED, 1.3f));

            // Overlays are registered here for Acid, Frenzy, Swarm and Mark only; Implant and
            // Trail get none.
            ModStatus.RegisterOverlay("ModStatusZhkAcid", "FxZhkAcidMark");
            ModStatus.RegisterOverlay("ModStatusZhkFrenzy", "FxZhkFrenzy", "Loop", -3.5f, OverlayAt.TopOfSprites);
            ModStatus.RegisterOverlay("ModStatusZhkSwarm", "FxZhkSwarm");
            ModStatus.RegisterOverlay("ModStatusZhkMark", "FxZhkMark");
            JellyGlow = ModStatus.Indicator("ModIndZhkJelly", "FxZhkJellyGlow", "Loop", -2f, OverlayAt.TopOfSprites);
            Eggs = new StatusOverlayDef[]
            {
                ModStatus.Indicator("ModIndZhkEggs1", "FxZhkImplantLumps", "L1"),
                ModStatus.Indicator("ModIndZhkEggs2", "FxZhkImplantLumps", "L2"),
                ModStatus.Indicator("ModIndZhkEggs3", "FxZhkImplantLumps", "L3")
            };

            BuildCommon();
            BuildTier2();
            BuildTier3();
            Plugin.Log.LogInfo("Zhekra FX templates built");
        }
    }
}
