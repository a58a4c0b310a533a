/*
 * Builds effect templates for the mod's weapons and keeps them in public static fields. Build
 * makes them from cloned vanilla effects through four helpers: Swipe for melee hitboxes, Shot for
 * projectiles, Zone for damage areas on the invisible axe hit, and Vis for visuals. Swipe and Zone
 * return null when their clone fails, and later steps check for that before editing a template.
 * OnSpawn chains behaviour initialisers onto FxFactory's per-template spawn table. After both
 * weapon sets exist, BuildImpacts makes per-weapon hit and wall puffs and rewires the projectiles'
 * contact entries so that monster and wall hits spawn them.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Content.Weapons
{
    // Weapon-effect templates, each cloned from a vanilla effect with its sprite sheet and its
    // animation swapped. Behaviours are attached to every spawned copy through OnSpawn.
    public static class WeaponFx
    {
        public static GameObject HookJab, Hook, ChainLink;
        public static GameObject GlaiveSlash, Glaive;
        public static GameObject RiftSlashA, RiftSlashB, RiftMark, RiftSnap;
        public static GameObject DiceSwing, Jackpot;
        /// <summary>
        /// Indexed by face value minus one: Dice[0] shows "Die1" and Dice[5] shows "Die6", filled
        /// in that order by the loop in Build.
        /// </summary>
        public static readonly GameObject[] Dice = new GameObject[6];
        public static GameObject TideCleave, TideCrash, Wave, Splash;
        public static GameObject LeechStab, LeechSlash, Bead, LeechHeal;
        public static GameObject BriarArrow, ThornPatch;
        public static GameObject BellHit, BellRing, BellToll;
        public static GameObject LanternSwing, SoulBolt, SoulFire, Wisp;
        public static GameObject ArcBolt, Arc, Spark;
        /// <summary>
        /// Keyed by the ids in ImpactIds. An id whose impact sheet is missing gets no entry here,
        /// and an id whose sheet lacks a "Wall" clip gets no entry in ImpactWall.
        /// </summary>
        public static readonly Dictionary<string, GameObject> ImpactHit = new Dictionary<string, GameObject>();
        public static readonly Dictionary<string, GameObject> ImpactWall = new Dictionary<string, GameObject>();
        /// <summary>
        /// Each id names a sheet "FxWpn" + id + "Impact" that BuildImpacts looks up, and is also
        /// the key Impacts uses to find a projectile's puffs.
        /// </summary>
        private static readonly string[] ImpactIds =
        {
            "Gravehook","Moonglaive","Tidebreaker","Wickstaff","Arcbolt","HydraBow",
            "Heartseeker","Blightstaff","Orrery","Grudgestone","Midas","Kunai"
        };
        public static GameObject FrostSlash, FrostChill, FrostChill2, FrostShatter;
        public static GameObject MercySlash, MercyX;
        public static GameObject ReapA, ReapB, ReapSoul;
        /// <summary>
        /// Filled in BuildImpacts, where slot i shows the clip "Stacks" + (i + 1), so the array
        /// index is the stack count minus one.
        /// </summary>
        public static readonly GameObject[] ReapStacks = new GameObject[5];
        public static GameObject StarSlam, StarWell;
        public static GameObject HydraArrow, HydraShard, HydraSplit;
        public static GameObject GuardBash, GuardRing, GuardBlock;
        public static GameObject HeartBolt, HeartPierce;
        public static GameObject KrisStab, KrisBack;
        public static GameObject BlightSwing, BlightBolt, BlightCloud, BlightSpore;
        public static GameObject OrrerySwing, OrreryBolt, OrreryStar;
        public static GameObject GrudgeStone, GrudgeBrand;
        public static GameObject MidasCoin, MidasGold;
        /// <summary>
        /// Animation clips rather than GameObjects: slots 0 to 2 hold the looping "Coin", "Coin2"
        /// and "Coin3" clips. A slot stays null when the Midas sheet or that clip is missing.
        /// </summary>
        public static readonly exSpriteAnimClip[] MidasTiers = new exSpriteAnimClip[3];
        public static GameObject LanceThrust, LanceCharge, LanceReady;
        public static GameObject LashBody, LashTip;
        public static GameObject Kunai, KunaiSlash, KunaiMark, KunaiPop;

        /// <summary>
        /// Physics layer indices used as bit positions in contact masks: 1 &lt;&lt; 9 is 512 for
        /// walls and 1 &lt;&lt; 14 is 16384 for monsters.
        /// </summary>
        public const int LayerWall = 9;
        public const int LayerMonster = 14;

        // every spawned copy of the template gets the behaviour T (added if missing), after any
        // initialiser registered earlier for the same template
        internal static void OnSpawn<T>(GameObject tmpl, Action<T> init) where T : Component
        {
            // A failed clone leaves nothing registered, which lets Build call OnSpawn on templates
            // without checking them for null first.
            if (tmpl == null) return;
            Action<GameObject> prev;
            // TryGetValue leaves prev null when the template has no initialiser yet. The new
            // lambda captures that earlier delegate, so initialisers run in registration order.
            // For example, OnSpawn<A> followed by OnSpawn<B> on one template gives every copy A's
            // setup and then B's.
            FxFactory.OnSpawn.TryGetValue(tmpl, out prev);
            FxFactory.OnSpawn[tmpl] = go => {
                if (prev != null) prev(go);
                T c = go.GetComponent<T>();
                // The cast to object compares only the reference and skips UnityEngine.Object's
                // overloaded equality, so the component is added only when GetComponent returned
                // no object at all.
                if ((object)c == null) c = go.AddComponent<T>();
                if (init != null) init(c);
            };
        }

        /// <summary>
        /// Changes only the exSprite's anchor and offset. Colliders stay where they are, so callers
        /// that move the art also move the hitbox themselves with Box or ScaleColliders.
        /// </summary>
        internal static void Anchor(GameObject go, exPlane.Anchor a, Vector2 offset)
        {
            if (go == null) return;
            exSprite sprite = go.GetComponent<exSprite>();
            if (sprite != null) { sprite.anchor = a; sprite.offset = offset; }
        }

        static void ScaleColliders(GameObject go, float k)
        {
            // Factors within 0.01 of 1 are treated as no change, so a default colliderScale of 1f
            // leaves the cloned vanilla colliders untouched.
            if (go == null || Mathf.Abs(k - 1f) < 0.01f) return;
            foreach (CapsuleCollider c in go.GetComponents<CapsuleCollider>()) {
                c.radius *= k;
                // Unity's capsule direction 2 is the Z axis. A capsule lying along Z keeps its
                // height, and every scaled value keeps its z, so only the XY footprint grows. With
                // k = 1.25, a radius of 4 becomes 5.
                if (c.direction != 2) c.height *= k;
                c.center = new Vector3(c.center.x * k, c.center.y * k, c.center.z);
            }
            foreach (BoxCollider b in go.GetComponents<BoxCollider>()) {
                b.size = new Vector3(b.size.x * k, b.size.y * k, b.size.z);
                b.center = new Vector3(b.center.x * k, b.center.y * k, b.center.z);
            }
        }

        /// <summary>
        /// Overwrites every BoxCollider on the object with the same width, height and centre and
        /// keeps each collider's own depth. Absolute sizes replace whatever the vanilla clone or
        /// ScaleColliders set.
        /// </summary>
        internal static void Box(GameObject go, float w, float h, float cx = 0f, float cy = 0f)
        {
            if (go == null) return;
            foreach (BoxCollider c in go.GetComponents<BoxCollider>()) {
                c.size = new Vector3(w, h, c.size.z);
                c.center = new Vector3(cx, cy, c.center.z);
            }
        }

        // a melee swing: the vanilla swipe's hitbox with the weapon's art, damage on for frames 0-2
        internal static GameObject Swipe(string name, string vanilla, string art, string anim, float damage, float knock,
            Vector2 hitCentre, float colliderScale = 1f, Status status = null, float statusChance = 0f)
        {
            SpriteSheet sheet = SpriteSheets.Get(art);
            // The clone comes from the named vanilla effect. When that clone fails, null is
            // returned; when only the sheet is missing, the bare clone comes back without
            // reskinning or damage settings.
            GameObject go = FxFactory.Clone(vanilla, name);
            if (go == null || sheet == null) return go;
            FxFactory.StripChildren(go);
            // The clip plays once, and events on frames 0 and 2 switch damage on and off, so the
            // hitbox is live only from the swing's first frame until its third.
            exSpriteAnimClip clip = new ClipBuilder(sheet, anim, name + "Clip").Once()
                .Ev(0, "AnimDamageOn").Ev(2, "AnimDamageOff").Build();
            FxFactory.Reskin(go, clip, sheet);
            // The art offset is scaled by the same factor as the colliders, so sprite and hitbox
            // stay aligned. TideCleave's (5.5, 1.3) at scale 1.2 becomes (6.6, 1.56).
            Anchor(go, exPlane.Anchor.MiddleCenter, hitCentre * colliderScale);
            FxFactory.SetEffect(go, true, 0f, 0f, 0f, null, null, null, null, null);
            FxFactory.SetDamage(go, damage, -1f, knock, status, statusChance, -1f, false, null, true);
            // Colliders are scaled after SetDamage and the reskin, so the factor applies to the
            // vanilla swipe's hitbox sizes.
            ScaleColliders(go, colliderScale);
            FxKit.NoTint(go);
            return go;
        }

        internal static GameObject Shot(string name, string vanilla, string art, string anim, float speed, float life,
            float damage, float knock, bool destroyOnHit = true, float accel = 0f, float speedMax = 0f)
        {
            // A thin wrapper over FxKit.Projectile that always passes a null status, 1f and true
            // for its fixed arguments. GrudgeStone and MidasCoin call FxKit.Projectile directly
            // because they need false in that slot.
            return FxKit.Projectile(name, vanilla, art, anim, speed, life, damage, knock, null, 1f, accel, speedMax,
                true, destroyOnHit);
        }

        // a damage zone on the invisible axe hit, its damage window set by the on/off frames
        internal static GameObject Zone(string name, ClipBuilder cb, SpriteSheet sh, float damage, float rate, float knock,
            int on, int off, Status status = null, float statusChance = 0f, bool attached = false)
        {
            // Every zone starts from the same vanilla invisible axe hit. Only the clip, collider
            // box and damage numbers tell zones apart.
            GameObject go = FxFactory.Clone("DFX_Axe_InvisibleHit", name);
            if (go == null || sh == null) return go;
            FxFactory.StripChildren(go);
            // The damage events are added to the caller's builder before Build, so the ClipBuilder
            // passed in is changed in place. The on and off frame numbers go to Ev as given.
            cb.Ev(on, "AnimDamageOn").Ev(off, "AnimDamageOff");
            FxFactory.Reskin(go, cb.Build(), sh);
            Anchor(go, exPlane.Anchor.MiddleCenter, Vector2.zero);
            // The two SetEffect calls differ only in their eighth and tenth arguments, which the
            // attached flag selects. BellHit and StarSlam pass true.
            if (attached)
                FxFactory.SetEffect(go, true, 0f, 0f, 0f, null, null, null, null, null);
            else
                FxFactory.SetEffect(go, true, 0f, 0f, 0f, null, null, false, null, false);
            // Unlike Swipe, which passes -1f, a zone passes its own rate, so zones such as
            // SoulFire (.4) and OrreryStar can set that value per template.
            FxFactory.SetDamage(go, damage, rate, knock, status, statusChance, -1f, false, null, true);
            FxKit.NoTint(go);
            return go;
        }

        internal static GameObject Vis(string name, string art, string anim, bool loop = false, float life = 0f,
            exPlane.Anchor a = exPlane.Anchor.MiddleCenter)
        {
            // Vis centres the visual with no offset unless an anchor is given. Arc is the one
            // template that passes MiddleLeft.
            GameObject go = FxKit.Visual(name, art, anim, loop, life);
            Anchor(go, a, Vector2.zero);
            return go;
        }

        /// <summary>
        /// Builds the first weapon set, then BuildSecondSet, then BuildImpacts. That last step
        /// edits the contacts of projectiles made in the first two, so it must run after them.
        /// </summary>
        public static void Build()
        {
            Status dizzy = FxFactory.GetStatus("StatusDizzy");
            // the ground-holding bind (StatusStuckToFloor) and bleed (StatusBleeding)
            Status ground = FxFactory.GetStatus("StatusStuckToFloor");
            Status bleed  = FxFactory.GetStatus("StatusBleeding");

            HookJab = Swipe("ModWpnHookJab", "SpearSwipe", "FxWpnGravehook", "Jab", 1.05f, .5f,
                new Vector2(1.7f, -2.1f));
            Hook = Shot("ModWpnHook", "SpearProjectile", "FxWpnGravehook", "Hook", 340f, .5f, 1f,
                0, true, 0.04f, 0.1f);
            // Shot can return null, so edits that go straight to FxFactory are guarded. OnSpawn on
            // the next line checks for null itself.
            if (Hook != null) FxFactory.SetContacts(Hook, true, null, false);
            OnSpawn<WpnTetherFx>(Hook, null);
            ChainLink = Vis("ModWpnChainLink", "FxWpnGravehook", "Chain");

            GlaiveSlash = Swipe("ModWpnGlaiveSlash", "1HandedSwordSwipe1", "FxWpnMoonglaive", "Slash", .9f, .6f,
                new Vector2(8.4f, 0.4f));
            // the thrown disc: a hitbox around its drawn size and destroy-on-hit off, so the disc
            // stays in play after it has struck
            Glaive = Shot("ModWpnGlaive", "SpearProjectile", "FxWpnMoonglaive", "Glaive",
                0f, 2.4f, .85f, .3f, false, 0f, 0f);
            if (Glaive != null) {
                // The shot is made with speed 0 and SetMotion then sets its motion, SetDamage adds
                // a rate of 0.35, and SetEffect keeps its 2.4 second life. These replace the
                // values Shot applied.
                FxFactory.SetMotion(Glaive, 0f, 0f, 0f, null, 50f);
                FxFactory.SetDamage(Glaive, 0.85f, 0.35f, 0.3f, null, -1f, -1f, true);
                FxFactory.SetEffect(Glaive, false, 2.4f, 0f, 0f, null, null, false, null, false);
                // A 14 by 14 box replaces the spear projectile's collider, and the art is
                // recentred on it.
                Box(Glaive, 14f, 14f);
                Anchor(Glaive, exPlane.Anchor.MiddleCenter, Vector2.zero);
            }
            // Reset runs on each spawned copy's WpnGlaiveFx after the component is found or added.
            OnSpawn<WpnGlaiveFx>(Glaive, g => g.Reset());

            RiftSlashA = Swipe("ModWpnRiftSlashA", "1HandedSwordSwipe2", "FxWpnRiftblade", "SlashA", .9f, .5f,
                new Vector2(8.4f, -0.8f));
            RiftSlashB = Swipe("ModWpnRiftSlashB", "DamageHeroSwipeSkewed", "FxWpnRiftblade", "SlashB", .9f, .5f,
                new Vector2(5.5f, 1.3f));
            // Both rift slashes share one behaviour type, each registered on its own template.
            OnSpawn<WpnRiftFx>(RiftSlashA, null);
            OnSpawn<WpnRiftFx>(RiftSlashB, null);
            RiftMark = Vis("ModWpnRiftMark", "FxWpnRiftblade", "Mark", true, 1.1f);
            RiftSnap = Vis("ModWpnRiftSnap", "FxWpnRiftblade", "Snap");

            DiceSwing = Swipe("ModWpnDiceSwing", "1HandedSwordSwipe2", "FxWpnSnakeEyes", "Swing", 1f, .9f,
                new Vector2(8.4f, -0.8f));
            // the wild hit's base strength
            OnSpawn<WpnDiceFx>(DiceSwing, d => d.baseDamage = 1f);
            // one die face per rolled value
            for (int i = 0; i < 6; i++)
                Dice[i] = Vis("ModWpnDie" + (i + 1), "FxWpnSnakeEyes", "Die" + (i + 1));
            // the jackpot's damage zone
            SpriteSheet sfSheet = SpriteSheets.Get("FxWpnSnakeEyes");
            // The zone's damage events sit on frames 0 and 3, with rate 0 and knockback 2.2. The
            // 34 by 26 box then replaces the axe hit's collider size.
            Jackpot = Zone("ModWpnJackpot",
                new ClipBuilder(sfSheet, "Jackpot", "ModWpnJackpotClip").Once(),
                sfSheet, .8f, 0f, 2.2f, 0, 3);
            Box(Jackpot, 34f, 26f);

            TideCleave = Swipe("ModWpnTideCleave", "DamageHeroSwipeSkewed", "FxWpnTidebreaker", "Cleave", 1f, .8f,
                new Vector2(5.5f, 1.3f), 1.2f);
            TideCrash = Swipe("ModWpnTideCrash", "DamageHeroSwipeSkewed", "FxWpnTidebreaker", "Crash", 1.2f, 1f,
                new Vector2(5.5f, 1.3f), 1.25f);
            Wave = Shot("ModWpnWave", "SpearProjectile", "FxWpnTidebreaker", "Wave", 150f, .65f, .4f, 0,
                false, 0.04f, 0.1f);
            // As with Glaive, the wave's damage is set again with a rate of 0.3, its collider
            // becomes a 14 by 26 box, and the art is recentred on that box.
            if (Wave != null) { FxFactory.SetDamage(Wave, 0.4f, 0.3f, 0f, null, -1f, -1f, true); Box(Wave, 14f, 26f); Anchor(Wave, exPlane.Anchor.MiddleCenter, Vector2.zero); }
            OnSpawn<WpnWaveFx>(Wave, w => w.Reset());
            Splash = Vis("ModWpnSplash", "FxWpnTidebreaker", "Splash");

            LeechStab = Swipe("ModWpnLeechStab", "DaggerDashthrough", "FxWpnLeechfang", "Stab", .75f, .4f,
                new Vector2(6.9f, -1.9f), 1f, bleed, 0.15f);
            LeechSlash = Swipe("ModWpnLeechSlash", "1HandedSwordSwipe1", "FxWpnLeechfang", "Slash", .75f, .5f,
                new Vector2(8.4f, 0.4f), 1f, bleed, 0.15f);
            OnSpawn<WpnLeechFx>(LeechStab, null);
            OnSpawn<WpnLeechFx>(LeechSlash, null);
            Bead = Vis("ModWpnBloodBead", "FxWpnLeechfang", "Bead", true, 1.5f);
            // Reset runs on each spawned copy's WpnBeadFx. ReapSoul and BlightSpore register the
            // same component type with Reset later.
            OnSpawn<WpnBeadFx>(Bead, b => b.Reset());
            LeechHeal = Vis("ModWpnLeechHeal", "FxWpnLeechfang", "Heal");

            SpriteSheet briar = SpriteSheets.Get("FxWpnBriarbow");
            // the patch: a damage zone left by the arrow that binds monsters to the floor
            ThornPatch = Zone("ModWpnThornPatch",
                new ClipBuilder(briar, "Grow", "ModWpnThornPatchClip").Once().Then("Life", 5).Then("Wilt", 1),
                briar, .2f, .5f, 0f, 4, -4, ground, 0.5f);
            Box(ThornPatch, 30f, 16f);
            BriarArrow = Shot("ModWpnBriarArrow", "DFX_HeroArrow", "FxWpnBriarbow", "Arrow", 380f, .5f, .95f,
                .5f, true);
            if (BriarArrow != null) {
                FxFactory.SetContacts(BriarArrow, null, ThornPatch, false);
                FxFactory.SetEffect(BriarArrow, false, 0.5f, 0f, 0f, ThornPatch, null, null, null, true);
            }

            SpriteSheet maul = SpriteSheets.Get("FxWpnDirgeMaul");
            BellHit = Zone("ModWpnBellHit",
                new ClipBuilder(maul, "Clang", "ModWpnBellHitClip").Once(),
                maul, 1f, 0f, 1f, 0, 2, null, 0f, true);
            // The box centre x of 13 matches the anchor offset of (13, 0) on the next line, so the
            // art and the hitbox move by the same amount. StarSlam repeats this pair.
            Box(BellHit, 29.5f, 20.9f, 13f);
            Anchor(BellHit, exPlane.Anchor.MiddleCenter, new Vector2(13f, 0f));
            BellRing = Zone("ModWpnBellRing",
                new ClipBuilder(maul, "Ring", "ModWpnBellRingClip").Once(),
                maul, .35f, 0f, .7f, 0, 4, dizzy, 1f);
            Box(BellRing, 52f, 32f);
            OnSpawn<WpnBellFx>(BellRing, null);
            BellToll = Zone("ModWpnBellToll",
                new ClipBuilder(maul, "Toll", "ModWpnBellTollClip").Once(),
                maul, .35f, 0f, .9f, 0, 4, dizzy, 1f);
            Box(BellToll, 76f, 46f);

            SpriteSheet staff = SpriteSheets.Get("FxWpnWickstaff");
            LanternSwing = Swipe("ModWpnLanternSwing", "MagicStaffSwipe", "FxWpnWickstaff", "Swing", .2f, .8f,
                new Vector2(5.2f, -1.3f));
            // SoulFire is made before SoulBolt for the same reason ThornPatch comes first: the
            // bolt's contact and effect point at the fire template.
            SoulFire = Zone("ModWpnSoulFire",
                new ClipBuilder(staff, "Fire", "ModWpnSoulFireClip").Once().Repeat(6),
                staff, .12f, .4f, 0f, 0, -1);
            Box(SoulFire, 22f, 12f);
            OnSpawn<WpnSoulFireFx>(SoulFire, f => f.Reset());
            Wisp = Shot("ModWpnWisp", "DFX_HeroArrow", "FxWpnWickstaff", "Wisp", 0f, 1.6f, .5f, .3f, true);
            if (Wisp != null) {
                // The wisp drops the arrow clone's children and is given speed 0 through Shot.
                // SetMotion, a 1.6 second life and an 8 by 8 box then replace the arrow's
                // settings.
                FxFactory.StripChildren(Wisp);
                FxFactory.SetMotion(Wisp, 0f, 0f, 0f, null, 50f);
                FxFactory.SetEffect(Wisp, false, 1.6f, 0f, 0f, null, null, false, null, true);
                Anchor(Wisp, exPlane.Anchor.MiddleCenter, Vector2.zero);
                Box(Wisp, 8f, 8f);
            }
            OnSpawn<WpnSeekFx>(Wisp, s => s.Reset());
            SoulBolt = Shot("ModWpnSoulBolt", "DFX_HeroArrow", "FxWpnWickstaff", "Bolt", 170f, .85f, .6f, .3f, true);
            if (SoulBolt != null) {
                FxFactory.SetContacts(SoulBolt, null, SoulFire, false);
                FxFactory.SetEffect(SoulBolt, false, 0.85f, 0f, 0f, SoulFire, null, null, null, true);
            }

            ArcBolt = Shot("ModWpnArcBolt", "DFX_HeroArrow", "FxWpnArcbolt", "Bolt", 420f, .6f, .8f, .4f, true);
            OnSpawn<WpnChainFx>(ArcBolt, c => c.Reset());
            // Anchored at its middle-left edge, so the arc art extends from the spawn position to
            // one side instead of being centred on it.
            Arc = Vis("ModWpnArc", "FxWpnArcbolt", "Arc", false, 0f, exPlane.Anchor.MiddleLeft);
            Spark = Vis("ModWpnSpark", "FxWpnArcbolt", "Spark");

            // BuildSecondSet has to run before BuildImpacts, which reads templates from both sets.
            BuildSecondSet();
            BuildImpacts();
            Plugin.Log.LogInfo("Weapon FX templates built");
        }

        // destroy-on-hit stays only on the contacts that include walls: the shot passes through
        // the bodies it hits and stops at walls
        static void Pierce(GameObject go) {
            DamageEffect de = go != null ? go.GetComponent<DamageEffect>() : null;
            if (de == null || de.m_contactData == null) return;
            List<ContactData> walls = new List<ContactData>();
            foreach (ContactData cd in de.m_contactData) {
                if (cd == null) continue;
                int m = cd.m_layerMask.value;
                bool wall = (m & (1 << LayerWall)) != 0;
                if (wall && (m & (1 << LayerMonster)) != 0) {
                    // a contact on both layers is split: walls move to a contact of their own
                    cd.m_layerMask = (LayerMask)(m & ~(1 << LayerWall));
                    walls.Add(new ContactData {
                        m_layerMask = (LayerMask)(1 << LayerWall),
                        m_destroyOnHit = true, m_spawnOnHit = cd.m_spawnOnHit,
                        m_spawnDirection = cd.m_spawnDirection,
                        m_knockbackDirection = cd.m_knockbackDirection,
                        m_spawnAtMiddle = cd.m_spawnAtMiddle, m_hitCorpses = cd.m_hitCorpses,
                        m_hitFriendly = cd.m_hitFriendly });
                    wall = false;
                }
                cd.m_destroyOnHit = wall;
            }
            de.m_contactData.AddRange(walls);
        }

        // a visual with both optional effect flags switched on
        static GameObject VisRot(string name, string art, string anim) {
            GameObject g = Vis(name, art, anim);
            if (g != null) FxFactory.SetEffect(g, true, 0f, 0f, 0f, null, null, true, null, true);
            return g;
        }

        // ---- the second set of weapons ----
        static void BuildSecondSet() {
            // The chill is applied through this named vanilla status.
            Status chill = FxFactory.GetStatus("StatusLavaSteveGoo");
            Status dizzy = FxFactory.GetStatus("StatusDizzy");

            FrostSlash = Swipe("ModWpnFrostSlash", "1HandedSwordSwipe1", "FxWpnFrostbrand", "Slash",
                1f, .6f, new Vector2(8.4f, 0.4f), 1f, chill, 0.35f);
            OnSpawn<WpnFrostFx>(FrostSlash, null);
            FrostChill = Vis("ModWpnFrostChill", "FxWpnFrostbrand", "Chill", true, 2.7f);
            FrostChill2 = Vis("ModWpnFrostChill2", "FxWpnFrostbrand", "Chill2", true, 2.7f);
            SpriteSheet frost = SpriteSheets.Get("FxWpnFrostbrand");
            FrostShatter = Zone("ModWpnFrostShatter",
                new ClipBuilder(frost, "Shatter", "ModWpnFrostShatterClip").Once(),
                frost, WpnChill.ShatterDamage, 0f, .8f, 0, 2);
            Box(FrostShatter, 48f, 30f);

            MercySlash = Swipe("ModWpnMercySlash", "1HandedSwordSwipe2", "FxWpnMercyblade", "Slash",
                1f, .6f, new Vector2(8.4f, -0.8f));
            OnSpawn<WpnMercyFx>(MercySlash, null);
            MercyX = Vis("ModWpnMercyX", "FxWpnMercyblade", "Mercy");

            // reaper: two scythe sweeps and the soul pickup
            ReapA = Swipe("ModWpnReapA", "DamageHeroSwipeSkewed", "FxWpnReaper", "Reap",
                1f, .8f, new Vector2(5.5f, 1.3f), 1.25f);
            // ReapB uses a different clip ("Reap2") and knockback 0.9 against ReapA's 0.8. Both
            // are scaled by 1.25.
            ReapB = Swipe("ModWpnReapB", "DamageHeroSwipeSkewed", "FxWpnReaper", "Reap2",
                1f, .9f, new Vector2(5.5f, 1.3f), 1.25f);
            OnSpawn<WpnReapFx>(ReapA, null);
            OnSpawn<WpnReapFx>(ReapB, null);
            ReapSoul = Vis("ModWpnReapSoul", "FxWpnReaper", "Soul", true, 1.5f);
            OnSpawn<WpnBeadFx>(ReapSoul, b => b.Reset());

            SpriteSheet star = SpriteSheets.Get("FxWpnStarfall");
            // Built on the same pattern and numbers as BellHit, including the offset box and
            // matching anchor.
            StarSlam = Zone("ModWpnStarSlam",
                new ClipBuilder(star, "Slam", "ModWpnStarSlamClip").Once(),
                star, 1f, 0f, 1f, 0, 2, null, 0f, true);
            Box(StarSlam, 29.5f, 20.9f, 13f);
            Anchor(StarSlam, exPlane.Anchor.MiddleCenter, new Vector2(13f, 0f));
            StarWell = Zone("ModWpnStarWell",
                new ClipBuilder(star, "Well", "ModWpnStarWellClip").Once(),
                star, WpnGravityFx.Implode, 0f, 1.2f, 6, -1, null, 0f, false);
            Box(StarWell, 40f, 26f);
            OnSpawn<WpnGravityFx>(StarWell, g => g.Reset());

            // The shard is made before the arrow. BuildImpacts later gives both the HydraBow
            // puffs.
            HydraShard = Shot("ModWpnHydraShard", "DFX_HeroArrow", "FxWpnHydraBow", "Shard",
                380f, .35f, WpnSplitFx.ShardDamage, .3f, true);
            HydraArrow = Shot("ModWpnHydraArrow", "DFX_HeroArrow", "FxWpnHydraBow", "Arrow",
                380f, .6f, 1.1f, .5f, true);
            OnSpawn<WpnSplitFx>(HydraArrow, a => a.Reset());
            // VisRot turns on both optional SetEffect flags that plain Vis leaves at their
            // defaults.
            HydraSplit = VisRot("ModWpnHydraSplit", "FxWpnHydraBow", "Split");

            GuardBash = Swipe("ModWpnGuardBash", "1HandedSwordSwipe2", "FxWpnBulwark", "Bash",
                1f, 1f, new Vector2(8.4f, -0.8f));
            OnSpawn<WpnGuardFx>(GuardBash, null);
            // The ring loops for 5.5 seconds, while GuardBlock plays once.
            GuardRing = Vis("ModWpnGuardRing", "FxWpnBulwark", "Guard", true, 5.5f);
            GuardBlock = Vis("ModWpnGuardBlock", "FxWpnBulwark", "Block");

            HeartBolt = Shot("ModWpnHeartBolt", "DFX_HeroArrowCrossbow", "FxWpnHeartseeker", "Bolt",
                500f, .6f, WpnPierceFx.BaseDamage, .8f, true);
            // the bolt pierces the bodies it hits; walls still end its flight
            Pierce(HeartBolt);
            // Pierce runs first, so the split contacts already exist when BuildImpacts later
            // assigns the Heartseeker puffs to them.
            OnSpawn<WpnPierceFx>(HeartBolt, p => p.Reset());
            HeartPierce = Vis("ModWpnHeartPierce", "FxWpnHeartseeker", "Pierce");

            KrisStab = Swipe("ModWpnKrisStab", "DaggerDashthrough", "FxWpnKris", "Stab",
                1f, .5f, new Vector2(6.9f, -1.9f));
            OnSpawn<WpnKrisFx>(KrisStab, null);
            KrisBack = Vis("ModWpnKrisBack", "FxWpnKris", "Backstab");

            BlightSwing = Swipe("ModWpnBlightSwing", "MagicStaffSwipe", "FxWpnBlightstaff", "Swing",
                .2f, .8f, new Vector2(5.2f, -1.3f));
            BlightBolt = Shot("ModWpnBlightBolt", "DFX_HeroArrow", "FxWpnBlightstaff", "Bolt",
                170f, .85f, .45f, .3f, true);
            OnSpawn<WpnBlightBoltFx>(BlightBolt, null);
            BlightCloud = Vis("ModWpnBlightCloud", "FxWpnBlightstaff", "Cloud", true, 2.3f);
            BlightSpore = Vis("ModWpnBlightSpore", "FxWpnBlightstaff", "Spore", true, 1.5f);
            OnSpawn<WpnBeadFx>(BlightSpore, b => b.Reset());

            SpriteSheet orr = SpriteSheets.Get("FxWpnOrrery");
            OrrerySwing = Swipe("ModWpnOrrerySwing", "MagicStaffSwipe", "FxWpnOrrery", "Swing",
                .2f, .8f, new Vector2(5.2f, -1.3f));
            OrreryBolt = Shot("ModWpnOrreryBolt", "DFX_HeroArrow", "FxWpnOrrery", "Bolt",
                260f, .6f, .45f, .3f, true);
            // The star clip repeats 16 times with damage events on frames 0 and -1. Damage and
            // rate come from WpnOrbitFx, and the 9 by 9 box matches a small orbiting star.
            OrreryStar = Zone("ModWpnOrreryStar",
                new ClipBuilder(orr, "Star", "ModWpnOrreryStarClip").Once().Repeat(16),
                orr, WpnOrbitFx.Damage, WpnOrbitFx.Rate, .4f, 0, -1);
            Box(OrreryStar, 9f, 9f);
            OnSpawn<WpnOrbitFx>(OrreryStar, o => o.Reset());

            // the thrown stone is a clone of the vanilla sling token
            GrudgeStone = FxKit.Projectile("ModWpnGrudgeStone", "SlingProjectile", "FxWpnGrudgestone",
                "Stone", 0f, .75f, WpnGrudgeFx.BaseDamage, .5f, null, 1f, 0f, 0f, false, false);
            if (GrudgeStone != null)
                FxFactory.SetMotion(GrudgeStone, 0f, 0f, 0f, null, 50f);
            OnSpawn<WpnGrudgeFx>(GrudgeStone, g => g.Reset());
            GrudgeBrand = Vis("ModWpnGrudgeBrand", "FxWpnGrudgestone", "Grudge", true, 8.5f);

            // midas: the coin is thrown from the vanilla sling token
            MidasCoin = FxKit.Projectile("ModWpnMidasCoin", "SlingProjectile", "FxWpnMidas",
                "Coin", 210f, .9f, WpnMidasFx.Base, .5f, null, 1f, 0.28f, 0.1f, false, false);
            OnSpawn<WpnMidasFx>(MidasCoin, m => m.Reset());
            MidasGold = Vis("ModWpnMidasGold", "FxWpnMidas", "Gold");

            LanceThrust = Swipe("ModWpnLanceThrust", "SpearSwipe", "FxWpnLance", "Thrust",
                1f, .8f, new Vector2(1.7f, -2.1f));
            OnSpawn<WpnChargeFx>(LanceThrust, null);
            LanceCharge = VisRot("ModWpnLanceCharge", "FxWpnLance", "Charge");

            // WpnLashFx.BodyX is used both as the art offset x and, on the next Box call, as the
            // collider centre x, so the lash body's art and hitbox line up.
            LashBody = Swipe("ModWpnLashBody", "SpearSwipe", "FxWpnLash", "Lash",
                WpnLashFx.BodyDamage, .3f, new Vector2(WpnLashFx.BodyX, 0f));
            Box(LashBody, 26f, 8f, WpnLashFx.BodyX);
            OnSpawn<WpnLashFx>(LashBody, l => l.Reset());
            SpriteSheet lash = SpriteSheets.Get("FxWpnLash");
            LashTip = Zone("ModWpnLashTip",
                new ClipBuilder(lash, "Crack", "ModWpnLashTipClip").Once(),
                lash, WpnLashFx.TipDamage, 0f, 1.1f, 0, 2, dizzy, 0.25f);
            Box(LashTip, 14f, 12f);

            Kunai = Shot("ModWpnKunai", "KnivesProjectile", "FxWpnKunai", "Kunai", 320f, .4f, .8f, .3f, true);
            OnSpawn<WpnKunaiFx>(Kunai, null);
            KunaiSlash = Swipe("ModWpnKunaiSlash", "1HandedSwordSwipe1", "FxWpnKunai", "Slash",
                .9f, .6f, new Vector2(8.4f, 0.4f));
            // The kunai slash has its own behaviour, WpnHuntSlashFx, separate from the thrown
            // kunai's WpnKunaiFx.
            OnSpawn<WpnHuntSlashFx>(KunaiSlash, null);
            KunaiMark = Vis("ModWpnKunaiMark", "FxWpnKunai", "Mark", true, 3.2f);
            KunaiPop = Vis("ModWpnKunaiPop", "FxWpnKunai", "Pop");
        }

        // the hit puff for a weapon (registered by weapon id in BuildImpacts)
        public static GameObject ImpHit(string id)
        { GameObject g; return ImpactHit.TryGetValue(id, out g) ? g : null; }
        /// <summary>
        /// Returns null for any id with no wall puff, including ids whose sheet has no "Wall" clip.
        /// </summary>
        public static GameObject ImpWall(string id)
        { GameObject g; return ImpactWall.TryGetValue(id, out g) ? g : null; }

        // the shot's monster contacts spawn the weapon's own hit puff and its wall contacts the
        // weapon's wall puff; a contact that hits both is split so each side gets its own puff
        static void Impacts(GameObject proj, string id, bool wallContact = true) {
            // Both null checks let Impacts run on templates whose clone failed.
            DamageEffect de = proj != null ? proj.GetComponent<DamageEffect>() : null;
            if (de == null || de.m_contactData == null) return;
            GameObject hit = ImpHit(id);
            // With wallContact false, wall is null, so a wall-only contact gets no spawn. A
            // contact on both layers loses its wall bit and gets no separate wall contact in its
            // place.
            GameObject wall = wallContact ? ImpWall(id) : null;
            List<ContactData> extra = new List<ContactData>();
            // New contacts are collected in extra and appended after the loop, because adding to a
            // list while a foreach walks it throws an InvalidOperationException.
            foreach (ContactData cd in de.m_contactData) { if (cd == null) continue;
                // a contact that already spawns another of our weapon effects is left alone
                if (cd.m_spawnOnHit != null && cd.m_spawnOnHit.name.StartsWith("ModWpn", StringComparison.Ordinal)
                    && !ImpactOwn(cd.m_spawnOnHit))
                    continue;
                int m = cd.m_layerMask.value;
                // For example, a mask of 16896 (512 for walls plus 16384 for monsters) becomes
                // 16384 on this contact, and a new contact with mask 512 spawns the wall puff.
                if ((m & (1 << LayerMonster)) != 0 && (m & (1 << LayerWall)) != 0) {
                    // monsters keep this contact; walls move to a contact of their own
                    cd.m_layerMask = (LayerMask)(m & ~(1 << LayerWall));
                    cd.m_spawnOnHit = hit;
                    if (wall != null) extra.Add(new ContactData {
                        m_layerMask = (LayerMask)(1 << LayerWall),
                        m_destroyOnHit = cd.m_destroyOnHit, m_spawnOnHit = wall,
                        m_spawnDirection = cd.m_spawnDirection,
                        m_knockbackDirection = cd.m_knockbackDirection,
                        m_spawnAtMiddle = cd.m_spawnAtMiddle, m_hitCorpses = cd.m_hitCorpses,
                        m_hitFriendly = cd.m_hitFriendly });
                } else if ((m & (1 << LayerMonster)) != 0) cd.m_spawnOnHit = hit;
                else if ((m & (1 << LayerWall)) != 0) cd.m_spawnOnHit = wall;
                // a contact on neither layer spawns nothing
                else cd.m_spawnOnHit = null;
            }
            de.m_contactData.AddRange(extra);
            // This field is set even when hit is null, for example when the weapon's impact sheet
            // was missing.
            de.m_spawnOnHit = hit; // the primary contact
        }

        // is this GameObject ours (belonging to any weapon's impact puffs)?
        static bool ImpactOwn(GameObject go) {
            // A linear scan over both dictionaries, matching by reference equality of the stored
            // GameObjects.
            foreach (KeyValuePair<string, GameObject> p in ImpactHit) if (p.Value == go) return true;
            foreach (KeyValuePair<string, GameObject> p in ImpactWall) if (p.Value == go) return true;
            return false;
        }

        // the sling token's shadow child is reskinned onto the thrown piece's own sheet, its
        // animation stopped
        static void SlingShadow(GameObject proj, string sheetId) {
            Transform sh = proj != null ? proj.transform.Find("Shadow") : null;
            SpriteSheet sheet = SpriteSheets.Get(sheetId);
            // When the shadow child, the sheet or the sheet's "Shadow" clip is missing, a warning
            // is logged and the vanilla shadow is left as it was.
            if (sh == null || sheet == null || !sheet.Has("Shadow")) {
                Plugin.Log.LogWarning("Weapon shadow: missing for " + sheetId); return;
            }
            exSprite ex = sh.GetComponent<exSprite>();
            if (ex == null) return;
            // Only the first frame of the "Shadow" clip is shown, and the animation is disabled
            // below, so that frame stays fixed.
            ex.SetSprite(sheet.atlas, sheet.Anim("Shadow").frames[0], false);
            Renderer rend = sh.GetComponent<Renderer>();
            // The renderer shares the sheet atlas's material, so the new frame draws from the
            // matching texture.
            if (rend != null && sheet.atlas.material != null) rend.sharedMaterial = sheet.atlas.material;
            exSpriteAnimation anim = sh.GetComponent<exSpriteAnimation>();
            if (anim != null) anim.enabled = false;
        }

        // a wall puff: a cloned vanilla contact effect reskinned to the sheet's wall frames,
        // played once
        static GameObject WallPuff(string name, SpriteSheet sh, string vanilla) {
            // The vanilla name picks the generic contact effect to clone. Callers pass either
            // ContactGenericWall or ContactGenericSmall.
            GameObject g = FxFactory.Clone(vanilla, name);
            if (g == null) return null;
            FxFactory.StripChildren(g);
            FxFactory.Reskin(g, new ClipBuilder(sh, "Wall", name + "Clip").Once().Build(), sh);
            exSprite ex = g.GetComponent<exSprite>();
            // Anchor, offset and white colour are reset, so the puff is centred on the contact
            // point and shows the sheet's own colours.
            if (ex != null) { ex.anchor = exPlane.Anchor.MiddleCenter; ex.offset = Vector2.zero; ex.color = Color.white; }
            FxFactory.SetEffect(g, true, 0f, 0f, 0f, null, null, true, 0f, false);
            // no random start angle and no fade-out
            Effect eff = g.GetComponent<Effect>();
            if (eff != null) { R.Set(eff, "m_startAngle", new MinMaxRange(0f)); R.Set(eff, "m_fadeOutTime", 0f); }
            // Same motion call as the static projectiles, so the puff keeps the motion set here.
            FxFactory.SetMotion(g, 0f, 0f, 0f, null, 50f);
            FxKit.NoTint(g); // the sheet's own colours
            // drawn above the wall art
            DepthHandler dh = g.GetComponent<DepthHandler>();
            if (dh != null) dh.m_heightOffset = -4f;
            return g;
        }

        // ---- the impact pass, the wall puffs and the stack markers ----
        static void BuildImpacts() {
            // Each id is independent: a missing sheet logs a warning and skips that id only,
            // leaving its dictionary entries unset.
            foreach (string id in ImpactIds) { string sheetName = "FxWpn" + id + "Impact";
                SpriteSheet sh = SpriteSheets.Get(sheetName);
                if (sh == null) { Plugin.Log.LogWarning("Weapon impact: missing sheet " + sheetName); continue; }
                GameObject hit = VisRot("ModWpn" + id + "Hit", sheetName, "Hit");
                // the hit puff is drawn above the floor art
                DepthHandler dh = hit != null ? hit.GetComponent<DepthHandler>() : null;
                // Hit puffs get -22, a larger offset than the -4 that WallPuff gives wall puffs.
                if (dh != null) dh.m_heightOffset = -22f;
                ImpactHit[id] = hit;
                // Kunai, Moonglaive and Grudgestone clone the wall contact effect, and every other
                // id clones the small generic one.
                string vanilla = (id == "Kunai" || id == "Moonglaive" || id == "Grudgestone")
                    ? "ContactGenericWall" : "ContactGenericSmall";
                // A wall puff is made only when the impact sheet has a "Wall" clip. Otherwise
                // ImpWall returns null for that id and its wall contacts spawn nothing.
                if (sh.Has("Wall")) ImpactWall[id] = WallPuff("ModWpn" + id + "Wall", sh, vanilla);
            }
            // Each projectile is paired with its weapon id. HydraArrow and HydraShard share
            // "HydraBow" and so spawn the same puffs.
            Impacts(Hook, "Gravehook");
            Impacts(Glaive, "Moonglaive", false);  // no wall puff
            Impacts(Wave, "Tidebreaker");
            Impacts(Wisp, "Wickstaff");
            Impacts(ArcBolt, "Arcbolt");
            Impacts(HydraArrow, "HydraBow");
            Impacts(HydraShard, "HydraBow");
            Impacts(HeartBolt, "Heartseeker");
            Impacts(BlightBolt, "Blightstaff");
            Impacts(OrreryBolt, "Orrery");
            Impacts(GrudgeStone, "Grudgestone", false); // no wall puff
            Impacts(MidasCoin, "Midas");
            Impacts(Kunai, "Kunai");

            // Only the two projectiles cloned from the sling token have their shadow reskinned.
            SlingShadow(GrudgeStone, "FxWpnGrudgestone");
            SlingShadow(MidasCoin, "FxWpnMidas");

            // reaper's soul-stacks: one marker per stack count
            for (int i = 0; i < ReapStacks.Length; i++)
                ReapStacks[i] = Vis("ModWpnReapStacks" + (i + 1), "FxWpnReaperStacks", "Stacks" + (i + 1), true);
            LanceReady = Vis("ModWpnLanceReady", "FxWpnLance", "Ready", true);
            SpriteSheet midas = SpriteSheets.Get("FxWpnMidas");
            string[] midasClips = { "Coin", "Coin2", "Coin3" };
            if (midas != null)
                for (int i = 0; i < midasClips.Length; i++)
                    if (midas.Has(midasClips[i]))
                        MidasTiers[i] = new ClipBuilder(midas, midasClips[i],
                            "ModWpnMidas" + midasClips[i] + "Clip").Loop().Build();
        }
    }
}
