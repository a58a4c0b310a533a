/*
 * Builds the ghost-form content at load and answers, for each player, which form, body, portrait
 * and fodder they get. Register runs once: it builds the effect prefabs, the six blob monsters and
 * the blob choices, in that order, because each later step reads fields the earlier one set. DefOf
 * turns the per-player Chosen index into a form entry, with locked tiers dropped back to the first
 * page. BodyFor and FormPrefab clone the ghost prefab into a body with the form's clips and cache
 * it by form, ghost and look. TryMerge fuses nearby Gels into a Brute or Titan, and SpawnWisp
 * drops wisp pickups inside the current room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Ghosts;
using CrawlFurther.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.UI;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Ghosts
{
    /// <summary>
    /// The ghost pack: the form pages a shade can choose, the bodies those forms take,
    /// the effects they use, the blob monsters they spawn, and the Binder's merge.
    /// </summary>
    public static class GhostPack
    {
        #region PUBLIC STATE

        /// <summary>
        /// The order is the page order: Chosen stores indices into this list, and DefOf falls back
        /// to entry 0, the Wisp. Only the last two entries set a tier.
        /// </summary>
        public static readonly List<GhostFormEntry> Forms = new List<GhostFormEntry>
        {
            new GhostFormEntry { form = GhostForm.Wisp, name = "WISP",
                portraitArt = "GhostWisp",
                summary = "The standard ghost, no changes",
                flavour = "Float, gather, return.\nThe old way." },
            new GhostFormEntry { form = GhostForm.Gleaner, name = "GLEANER",
                portraitArt = "GhostGleaner", bodyArt = "FormGleaner",
                summary = "Ectoplasm flies to you, worth less. Earns Motes",
                flavour = "Every scrap of the dead\nends up in its sack." },
            new GhostFormEntry { form = GhostForm.Binder, name = "BINDER",
                portraitArt = "GhostBinder", bodyArt = "FormBinder",
                summary = "Earn Gels. The ghost button fuses them",
                flavour = "Two make a brute.\nThree make a titan." },
            new GhostFormEntry { form = GhostForm.Poltergeist, name = "POLTERGEIST",
                portraitArt = "GhostPoltergeist", bodyArt = "FormPoltergeist",
                summary = "Attack throws a weak hex bolt. Earns Spitters",
                flavour = "It cannot touch you.\nIt can throw the cutlery." },
            new GhostFormEntry { form = GhostForm.Banshee, name = "BANSHEE",
                portraitArt = "GhostBanshee", bodyArt = "FormBanshee",
                summary = "Attack wails: slows the hero, costs ectoplasm",
                flavour = "Her grief has a voice.\nThe living stumble." },
            new GhostFormEntry { form = GhostForm.Sexton, name = "SEXTON",
                portraitArt = "GhostSexton", bodyArt = "FormSexton",
                summary = "Back digs a grave that rises near the hero",
                flavour = "Every grave he digs\nis already full." },
            new GhostFormEntry { form = GhostForm.Kindler, name = "KINDLER",
                portraitArt = "GhostKindler", bodyArt = "FormKindler",
                summary = "Attack lights a Fusebelly from afar",
                flavour = "A long taper.\nShort fuses." },
            new GhostFormEntry { form = GhostForm.Mason, name = "MASON",
                portraitArt = "GhostMason", bodyArt = "FormMason",
                summary = "Attack makes your Garglings spit stones",
                flavour = "Stone sentries that\nnever leave their post." },
            new GhostFormEntry { form = GhostForm.Hexer, name = "HEXER",
                portraitArt = "GhostHexer", bodyArt = "FormHexer",
                summary = "Attack throws a pin: hexed heroes take more",
                flavour = "A doll for every hero.\nA pin for every doll." },
            new GhostFormEntry { form = GhostForm.Miser, name = "MISER",
                portraitArt = "GhostMiser", bodyArt = "FormMiser",
                summary = "Back spends all your bodies on one big Mimic",
                flavour = "Why spend one coin\nwhen you can spend three?" },
            new GhostFormEntry { form = GhostForm.Silver, tier = SlotTier.Silver,
                name = "SILVER SHADE", portraitArt = "GhostSilver",
                summary = "Your own look. Eight silver orbs upgrade a body",
                flavour = "Every death leaves silver.\nEight lift you higher." },
            new GhostFormEntry { form = GhostForm.Gold, tier = SlotTier.Gold,
                name = "GOLD SPECTRE", portraitArt = "GhostGold",
                summary = "Your own look. Ghost button leaves a thrall",
                flavour = "Leave every body behind.\nIt keeps fighting for you." },
        };
        /// <summary>
        /// Maps a player's Id to an index into Forms. DefOf treats a missing, negative or too-large
        /// index as the first page.
        /// </summary>
        public static readonly Dictionary<int, int> Chosen = new Dictionary<int, int>();
        /// <summary>
        /// Holds built portrait clips keyed by portrait art name, so each sheet's Idle clip is
        /// built only once.
        /// </summary>
        private static readonly Dictionary<string, exSpriteAnimClip> s_portraits =
            new Dictionary<string, exSpriteAnimClip>();

        /// <summary>
        /// BuildFx fills these. Any of them can stay null when its base effect or sheet is not
        /// found, which is why later code checks them before use.
        /// </summary>
        public static GameObject GooGlob, GooPuddle, MergeBurst, WispPickup, WispCollect, WispFade,
            HexBolt, HexPuffWall, HexPuffHit, GleanerAura,
            BlobSpawnSplash, MoteBite, GelSlam,
            BruteSlam, BruteQuake, TitanSlam, TitanEngulf, KingSlam, KingQuake, KingDrop, KingDropPool;
        /// <summary>
        /// Register fills these from the built blob monsters. A blob whose build failed stays null,
        /// and every user below checks for that.
        /// </summary>
        public static Player Mote, Spitter, Gel, Brute, Titan, King;
        /// <summary>
        /// Cached bodies, keyed "form number|ghost name|look key". Regular forms have an empty look
        /// key, so their keys end in "|". ForgetLook removes entries by the look suffix.
        /// </summary>
        private static readonly Dictionary<string, GameObject> s_formPrefabs =
            new Dictionary<string, GameObject>();
        /// <summary>
        /// Maps the number of Gels fused to the resulting body. Register fills only 2 (Brute) and 3
        /// (Titan), so TryMerge refuses any other count.
        /// </summary>
        private static readonly Dictionary<int, Player> s_byGels =
            new Dictionary<int, Player>();
        /// <summary>How many forms of the regular tier the page list holds.</summary>
        public static int RegularCount
        {
            // Counts on every call by walking the whole list. Nothing is cached.
            get { int n = 0; foreach (var f in Forms) if (f.tier == SlotTier.Regular) n++; return n; }
        }
        public static Powerup GleanerPenalty;

        private const float GrowBrute = 1.3f;
        private const float GrowTitan = 1.2f;
        private const float GrowKing = 1.3f;
        /// <summary>
        /// Used as the bodies cost of the King blob choice in RegisterBlobs.
        /// </summary>
        public const int KingBodies = 3;
        /// <summary>
        /// The frame of the Poltergeist's Throw clip on which the hex bolt fires.
        /// </summary>
        private const int ThrowRelease = 3;
        /// <summary>
        /// Used as the outer attack range of the Poltergeist's throw. TryMerge's 90-unit radius is
        /// the same distance, written there as the squared literal 8100.
        /// </summary>
        public const float FuseRange = 90f;
        /// <summary>
        /// TryMerge keeps at most this many Gels, the nearest ones.
        /// </summary>
        public const int MaxGels = 3;

        #endregion

        #region HOW A SHADE CHOOSES

        /// <summary>
        /// Goes through DefOf. The Wisp fallback only applies if DefOf yields null.
        /// </summary>
        public static GhostForm FormOf(PlayerData pd) { var d = DefOf(pd); return d != null ? d.form : GhostForm.Wisp; }

        /// <summary>The definition of a shade's chosen page, with the locked tiers falling
        /// back to the first page.</summary>
        public static GhostFormEntry DefOf(PlayerData pd)
        {
            int i;
            // Bots, null data, players with no choice and out-of-range indices all get Forms[0].
            // For example, with twelve entries a stored 12 fails the range check and gives the
            // Wisp.
            if (pd == null || pd.IsBot || !Chosen.TryGetValue(pd.Id, out i) || i < 0 || i >= Forms.Count)
                return Forms[0];
            GhostFormEntry def = Forms[i];
            // A locked tier falls back to the first page, not to a regular page the player might
            // have picked before. The unlock check runs on every call, so unlocking takes effect
            // at once.
            if (def.tier == SlotTier.Silver && !Unlocks.IsUnlocked(Unlocks.IdFor("Ghost", SlotTier.Silver)))
                return Forms[0];
            if (def.tier == SlotTier.Gold && !Unlocks.IsUnlocked(Unlocks.IdFor("Ghost", SlotTier.Gold)))
                return Forms[0];
            return def;
        }

        /// <summary>
        /// A linear search of Forms that returns the first match, or null when no entry has the
        /// form.
        /// </summary>
        public static GhostFormEntry Def(GhostForm f)
        {
            foreach (GhostFormEntry d in Forms) if (d.form == f) return d;
            return null;
        }

        /// <summary>The portrait page's animation for a def: a player's own portrait for
        /// the tiers, the one picture sheet otherwise.</summary>
        public static exSpriteAnimClip PortraitClip(CrawlFurther.Ghosts.GhostFormDef def, int playerId)
        {
            if (def == null) return null;
            // Silver and Gold pages try the player's own portrait first. They fall through to the
            // shared sheet when the player has none.
            if (def.tier != SlotTier.Regular)
            {
                exSpriteAnimClip own = GhostCustom.PortraitClip(playerId, def.tier);
                if (own != null) return own;
            }
            exSpriteAnimClip c;
            // A cached clip is reused. The c != null check also skips a cached entry that has
            // since been destroyed.
            if (s_portraits.TryGetValue(def.portraitArt, out c) && c != null) return c;
            SpriteSheet sh = SpriteSheets.Get(def.portraitArt);
            // Returns null without caching anything, so a sheet with no Idle animation is looked
            // up again on every call.
            if (sh == null || !sh.Has("Idle")) return null;
            c = new ClipBuilder(sh, "Idle", "ModGhostPortrait_" + def.portraitArt).Loop().Build();
            s_portraits[def.portraitArt] = c;
            return c;
        }

        #endregion

        #region BUILDERS

        /// <summary>
        /// The order matters: GooPuddle is built before GooGlob and KingDropPool, which spawn it,
        /// and the two hex puffs exist before SplitContacts wires them into the bolt. The status
        /// fetched first is shared by the puddle, the glob and the Titan's engulf.
        /// </summary>
        private static void BuildFx()
        {
            Status status = FxFactory.GetStatus("StatusLavaSteveGoo");
            // Goo puddle: the lava zone reskinned, damaging from its second frame
            GooPuddle = FxFactory.Clone("LavaEffectLongerReworkZone", "ModGooPuddle");
            if (GooPuddle != null)
            {
                SpriteSheet sh = SpriteSheets.Get("FxGooPuddle");
                exSpriteAnimClip clip = new ClipBuilder(sh, "Life", "ModGooPuddleLife")
                    .Once().Ev(1, "AnimDamageOn").Ev(-3, "AnimDamageOff").Build();
                FxFactory.Reskin(GooPuddle, clip, sh);
                FxFactory.SetEffect(GooPuddle, true, 0f, 0f, 0f, null, null, null, 1f);
                // The puddle applies the goo status to heroes only, so it never slows the player's
                // own monsters.
                FxFactory.SetStatusZone(GooPuddle, status, hitsHero: true, hitsMonster: false);
                FxKit.NoTint(GooPuddle);
                Strike.Ground(GooPuddle, "FxGooPuddle", 16, 9, 26f, 7f);
            }
            // The glob in flight: the web ball reskinned; it leaves a puddle where it lands
            GooGlob = FxKit.Projectile("ModGooGlob", "webBall", "FxGooGlob", "Fly",
                160f, 0.9f, 0.5f, 0.2f, status, 0.5f, 20f, 8f, false, true);
            if (GooGlob != null)
            {
                FxFactory.SetEffect(GooGlob, false, 0.9f, 0f, 0f, GooPuddle, null, null, null, false);
                FxFactory.SetContacts(GooGlob, true, GooPuddle, false);
                Strike.ArtAt(GooGlob, "FxGooGlob", 9, 17);
            }
            // The burst shown where Gels fuse
            MergeBurst = FxKit.Visual("ModMergeBurst", "FxMergeBurst", "Play", false, 0f);
            // The hex bolt: the skeleton mage's projectile reskinned
            HexBolt = FxKit.Projectile("ModHexBolt", "DFX_skelMageNewProjectile", "FxHexBolt", "Fly",
                150f, 1.1f, 0.3f, 0.2f, null, 1f, 0f, 0f, true, true);
            // Hex puffs: one for walls, one for hits
            HexPuffWall = FxKit.Visual("ModHexPuffWall", "FxHexPuff", "Wall", false, 0f);
            // Both puffs use the one FxHexPuff sheet and differ only in the animation played, Wall
            // or Hit.
            HexPuffHit = FxKit.Visual("ModHexPuffHit", "FxHexPuff", "Hit", false, 0f);
            Strike.ArtAt(HexPuffWall, "FxHexPuff", 9, 13);
            Strike.ArtAt(HexPuffHit, "FxHexPuff", 9, 13);
            // SplitContacts changes nothing if the bolt or either puff is null, so a missing sheet
            // leaves the bolt's vanilla splashes in place.
            SplitContacts(HexBolt, HexPuffWall, HexPuffHit);
            // The Gleaner's mark
            GleanerAura = Aura("ModGleanerAura", "FxGleanerAura");
            // Wisps: the game's ectoplasm pickup with the FxWisp frames, and its collect
            // and fade effects reskinned to the same sheet.
            WispPickup = FxFactory.Clone("EctoplasmPickup", "ModWispPickup");
            if (WispPickup != null)
            {
                SpriteSheet sh = SpriteSheets.Get("FxWisp");
                if (sh != null && sh.Has("Idle"))
                {
                    exSpriteAnimClip idle = new ClipBuilder(sh, "Idle", "ModWispIdle").Loop().Build();
                    FxFactory.Reskin(WispPickup, idle, sh);
                }
                // Either end effect can be null when FxWisp lacks its animation. The pickup is
                // still used, with whatever it had before.
                WispCollect = WispEnd("EctoplasmCollect", "ModWispCollect", "Collect");
                WispFade = WispEnd("EctoplasmDisappear", "ModWispFade", "Fade");
                Pickup pk = WispPickup.GetComponent<Pickup>();
                MsgParams f = R.Get<MsgParams>(pk, "m_messageParams");
                if (f != null) f.m_float = 0.5f;
                // The collect spawn is only replaced when the reskinned one was built. Otherwise
                // the vanilla collect effect stays.
                if (WispCollect != null) R.Set(pk, "m_spawnOnCollect", WispCollect);
                // On expiry the wisp fades in place
                FxFactory.SetEffect(WispPickup, false, 12f, 0f, 0f,
                    WispFade ?? R.Get<GameObject>(WispPickup.GetComponent<Effect>(), "m_spawnOnDestroy"));
                WispPickup.transform.localScale = new Vector3(0.85f, 0.85f, 1f);
            }
            // The Mote's bite: the giant rat's bite, aimed
            MoteBite = FxFactory.Clone("DamageGiantRatAttack", "ModMoteBite");
            FxFactory.SetDamage(MoteBite, 0.4f, -1f, 0.2f);
            // Rotating returns the object to use, and it is stored back. MoteKit and everything
            // later therefore reference the aimed version, not the plain clone.
            MoteBite = AimedMelee.Rotating(MoteBite);
            // Each hit box is the art's size times the blob's art scale. For example, a BlobMote
            // scale of 2 gives a 20 by 20 box, and with no manifest entry Px returns 1 and the box
            // stays 10 by 10.
            Strike.HitBox(MoteBite, 10f * Px("BlobMote"), 10f * Px("BlobMote"));
            // The Gel's slam
            GelSlam = FxKit.BodyHit("ModGelSlam", 0.75f, 0f, 0.6f, 0.25f, null, 1f);
            Strike.HitBox(GelSlam, 16f * Px("BlobGel"), 12f * Px("BlobGel"));
            // The Brute's slam and quake
            BruteSlam = FxKit.BodyHit("ModBruteSlam", 1.2f, 0f, 1f, 0.25f, null, 1f);
            Strike.HitBox(BruteSlam, 28.599998f * Px("BlobBrute"), 20.8f * Px("BlobBrute"));
            BruteQuake = Quake("ModBruteQuake", damage: 0.8f, knock: 1.2f);
            TitanSlam = FxKit.BodyHit("ModTitanSlam", 1.6f, 0f, 1.3f, 0.25f, null, 1f);
            Strike.HitBox(TitanSlam, 36f * Px("BlobTitan"), 24f * Px("BlobTitan"));
            // The Titan's engulf, aimed, carrying the goo status
            TitanEngulf = AimedMelee.Rotating(FxKit.BodyHit("ModTitanEngulf", 1f,
                0.3f, 0.2f, 0.6f, status, 1f));
            Strike.HitBox(TitanEngulf, 31.2f * Px("BlobTitan"), 26.400002f * Px("BlobTitan"));
            KingSlam = FxKit.BodyHit("ModKingSlam", 1.2f, 0f, 1.1f, 0.25f, null, 1f);
            Strike.HitBox(KingSlam, 52f * Px("BlobKing"), 36.399998f * Px("BlobKing"));
            KingQuake = Quake("ModKingQuake", damage: 0.5f, knock: 1f);
            KingDrop = FxKit.TimedHit("ModKingDrop", "TrollGroundPoundBigShockwave",
                "FxGooDrop", "Fall", 4, 5, 0.6f, 0.4f, null, 1f, 0f, 1f, null, false);
            Strike.Ground(KingDrop, "FxGooDrop", 13, 41, 16f, 8f);
            // A drop that leaves a goo puddle where it lands
            KingDropPool = FxKit.TimedHit("ModKingDropPool", "TrollGroundPoundBigShockwave",
                "FxGooDrop", "Fall", 4, 5, 0.6f, 0.4f, null, 1f, 0f, 1f, null, false);
            if (KingDropPool != null)
            {
                Strike.Ground(KingDropPool, "FxGooDrop", 13, 41, 16f, 8f);
                FxFactory.SetEffect(KingDropPool, true, 0f, 0f, 0f,
                    GooPuddle, null, false, null, false);
            }
            // The blobs' spawn splash, as a single green ring pair
            BlobSpawnSplash = FxFactory.Clone("FX_SlimeSpawnShockwave", "ModBlobSpawnSplash");
            if (BlobSpawnSplash != null)
            {
                // The back child is removed first, and RingPair then reskins what remains with the
                // green ring frames.
                FxFactory.StripChildren(BlobSpawnSplash, "ShockwaveBack");
                RingPair(BlobSpawnSplash, 17, 14, "FxBlobSpawn");
            }
        }

        /// <summary>A slime quake: the troll's ground-pound shockwave in the blobs'
        /// green ring, with its own damage and a tighter box.</summary>
        private static GameObject Quake(string name, float damage, float knock)
        {
            // Returns null when the troll shockwave base is not found, and callers keep the null
            // field.
            GameObject go = FxKit.Swipe(name, "TrollGroundPoundBigShockwave", damage, knock);
            if (go == null) return null;
            // The blob's ring in place of the shockwave's own
            FxFactory.StripChildren(go, "BigShockwaveBack");
            RingPair(go, 26, 16, "FxBlobQuake");
            // The scale is reset to one, so the hit collider set below is in unscaled units
            // regardless of the base's scale.
            go.transform.localScale = Vector3.one;
            FxFactory.SetDamage(go, damage, -1f, knock);
            // Only the last contacts argument is set here, and the rest are passed as null.
            FxFactory.SetContacts(go, null, null, true);
            Strike.Collider(go, 42f, 18f, 0f, 0f);
            return go;
        }

        internal static GameObject Aura(string name, string art)
        {
            // The effect it returns is passed straight on. A null from Visual skips the SetEffect
            // call and comes back as null.
            GameObject go = FxKit.Visual(name, art, "Play", true, 0f);
            if (go != null) FxFactory.SetEffect(go, false, 0f, 0f, 8f, null, null, false, null, false);
            return go;
        }

        /// <summary>A wisp end effect: the vanilla effect reskinned to FxWisp, played once,
        /// its children stripped, anchored at its bottom centre, tints off.</summary>
        private static GameObject WispEnd(string vanilla, string name, string anim)
        {
            SpriteSheet sh = SpriteSheets.Get("FxWisp");
            // The check happens before cloning, so a missing sheet or animation never leaves a
            // stray clone behind.
            if (sh == null || !sh.Has(anim)) return null;
            GameObject go = FxFactory.Clone(vanilla, name);
            if (go == null) return null;
            FxFactory.StripChildren(go);
            exSpriteAnimClip c = new ClipBuilder(sh, anim, name + "Clip").Once().Build();
            FxFactory.Reskin(go, c, sh);
            FxFactory.SetEffect(go, true, 0f, 0f, 0f);
            exSprite sp = go.GetComponent<exSprite>();
            if (sp != null)
            {
                // The bottom-centre anchor with a 2-pixel downward offset places the wisp's base
                // at the effect's origin.
                sp.anchor = exPlane.Anchor.BotCenter;
                sp.offset = new Vector2(0f, -2f);
                // White leaves the sprite colour neutral, and NoTints below stops any tinter from
                // changing it afterwards.
                sp.color = Color.white;
            }
            NoTints(go);
            return go;
        }

        private static void NoTints(GameObject go)
        {
            // The true argument includes inactive children, so tinters on disabled child objects
            // are switched off as well.
            foreach (ColorTinter ct in go.GetComponentsInChildren<ColorTinter>(true)) ct.enabled = false;
        }

        /// <summary>A shockwave pair: front ring plus its back, both from the sheet,
        /// the base point set over the bottom-centre anchor, tints off so the green
        /// drawn is the green shown.</summary>
        internal static void RingPair(GameObject go, int gx, int gy, string sheet)
        {
            SpriteSheet sh = SpriteSheets.Get(sheet);
            // With no sheet the object is left entirely as it was, including its own tints.
            if (sh == null) return;
            string pre = "Mod" + sheet;
            exSpriteAnimation an = go.GetComponent<exSpriteAnimation>();
            // The existing default clip, or null, is handed to MakeClip along with the new Ring
            // frames.
            exSpriteAnimClip wrap = an != null ? an.defaultAnimation : null;
            FxFactory.Reskin(go, SpriteSheets.MakeClip(sh, "Ring", wrap, pre + "Ring"), sh);
            // Only the first child is treated as the back ring. Any further children keep their
            // own frames but still get the anchor and tint changes below.
            Transform back = go.transform.childCount > 0 ? go.transform.GetChild(0) : null;
            if (back != null)
            {
                exSpriteAnimation ban = back.GetComponent<exSpriteAnimation>();
                FxFactory.Reskin(back.gameObject,
                    SpriteSheets.MakeClip(sh, "Back", ban != null ? ban.defaultAnimation : null, pre + "Back"), sh);
            }
            foreach (exSprite sp in go.GetComponentsInChildren<exSprite>(true))
            {
                sp.anchor = exPlane.Anchor.BotCenter;
                // This moves the ground point (gx, gy), counted from the cell's top-left, onto the
                // object's bottom-centre origin. For example, with a 64 by 48 cell and gx 26, gy
                // 16, the offset is (32 - 26 - 0.5, 16 + 1 - 48) = (5.5, -31).
                sp.offset = new Vector2(sh.manifest.cellW * 0.5f - gx - 0.5f,
                    gy + 1f - sh.manifest.cellH);
                sp.color = Color.white;
            }
            NoTints(go);
        }

        /// <summary>A bullet's two splash effects: the wall one for a contact in the wall
        /// layer, the hit one for the other contacts that spawn or destroy, and as the
        /// bullet's own hit spawn.</summary>
        internal static void SplitContacts(GameObject fx, GameObject wall, GameObject hit)
        {
            DamageEffect d = fx != null ? fx.GetComponent<DamageEffect>() : null;
            // If the effect or either splash is missing, nothing is changed.
            if (d == null || wall == null || hit == null || d.m_contactData == null) return;
            int wallLayer = LayerMask.NameToLayer("Wall");
            foreach (ContactData c in d.m_contactData)
            {
                if (c == null) continue;
                // This tests the Wall layer's bit in the contact's mask. For example, if Wall were
                // layer 8, the mask must have bit 256 set. NameToLayer returns -1 for an unknown
                // name, which skips the wall branch.
                if (wallLayer >= 0 && (c.m_layerMask.value & (1 << wallLayer)) != 0) c.m_spawnOnHit = wall;
                else if (c.m_destroyOnHit || c.m_spawnOnHit != null) c.m_spawnOnHit = hit;
            }
            // Also sets the effect's own hit spawn through reflection, since that field is set by
            // name here rather than directly.
            R.Set(d, "m_spawnOnHit", hit);
        }

        /// <summary>A body's art scale from the sheet manifest, 1 when it has none.</summary>
        private static float Px(string sheet)
        {
            float p;
            // Gives 1 for a sheet with no manifest scale, which keeps hit boxes at the raw sizes
            // written in BuildFx.
            return ArtScale.BySheet.TryGetValue(sheet, out p) ? p : 1f;
        }

        #endregion

        #region BLOB KITS

        /// <summary>
        /// The three small blobs use the medium slime as their base and the three fused ones the
        /// large slime. Only the fused ones get the FusedBlob mark, and only the King gets the
        /// KingRain trait.
        /// </summary>
        private static readonly MonsterDef[] Blobs =
        {
            new MonsterDef { id = "BlobMote", basePrefab = "EnemySlime1BlueMedium", health = 0.6f,
                speedMult = 1.45f, kit = MoteKit, keepEvolutions = true },
            new MonsterDef { id = "BlobSpitter", basePrefab = "EnemySlime1BlueMedium", health = 1.2f,
                kit = SpitterKit, keepEvolutions = true },
            new MonsterDef { id = "BlobGel", basePrefab = "EnemySlime1BlueMedium", health = 1.4f,
                kit = GelKit, keepEvolutions = true },
            new MonsterDef { id = "BlobBrute", basePrefab = "EnemySlime1BlueLarge", health = 3.5f,
                speedMult = 0.9f, kit = BruteKit, keepEvolutions = true, customize = Fused },
            new MonsterDef { id = "BlobTitan", basePrefab = "EnemySlime1BlueLarge", health = 6f,
                speedMult = 0.8f, kit = TitanKit, keepEvolutions = true, customize = Fused },
            new MonsterDef { id = "BlobKing", basePrefab = "EnemySlime1BlueLarge", health = 6.5f,
                speedMult = 0.8f, kit = KingKit, keepEvolutions = true, customize = Fused,
                traits = new MonsterTraits().Add<KingRain>() },
        };

        private static void MoteKit(Player p, SpriteSheet sh)
        {
            // Each kit follows the same steps. It reads the first vanilla attack as a template
            // before Clear empties the list, takes a Strike mark before adding effects, and hands
            // that mark to Strike.Feet at the end. l[0] throws if the base prefab has no attacks.
            List<AttackData> l = Kit.Attacks(p);
            AttackData orig = l[0];
            int mark = Strike.Mark(p);
            // The index AddEffect returns is what the Bite clip's attack event refers to.
            int e = Kit.AddEffect(p, MoteBite, true, true, 6f, 6f);
            l.Clear();
            l.Add(Kit.Attack(orig, Kit.Melee(sh, "Bite", "ModMoteBite", Kit.Voice(p), 3f, e, 70).Build(),
                cooldown: 0.9f, rangeInner: 8f, rangeOuter: 18f));
            Strike.Feet(p, mark, nodeY: 5f);
        }

        private static void SpitterKit(Player p, SpriteSheet sh)
        {
            List<AttackData> l = Kit.Attacks(p);
            AttackData orig = l[0];
            int mark = Strike.Mark(p);
            // The glob is added with different flags from the melee effects. The Shot clip fires
            // it on frame 3.
            int e = Kit.AddEffect(p, GooGlob, false, false, 10f, 1f);
            l.Clear();
            l.Add(Kit.Attack(orig, Kit.Shot(sh, "Spit", "ModSpitterSpit", 3, Kit.Voice(p), 0f, e).Build(),
                cooldown: 1.6f, rangeInner: 32f, rangeOuter: 60f, rangeRetreat: 25f));
            Strike.Feet(p, mark, nodeY: 9f);
        }

        private static void GelKit(Player p, SpriteSheet sh)
        {
            List<AttackData> l = Kit.Attacks(p);
            AttackData orig = l[0];
            int mark = Strike.Mark(p);
            int e = Kit.AddEffect(p, GelSlam, true, true, 9f, 6f);
            l.Clear();
            l.Add(Kit.Attack(orig, Kit.Melee(sh, "Slam", "ModGelSlam", Kit.Voice(p), 3f, e, 60).Build(),
                cooldown: 1.4f, rangeInner: 8f, rangeOuter: 22f));
            Strike.Feet(p, mark, nodeY: 6f);
        }

        /// <summary>The Brute: a slam, and as its special a bounce that lands a quake
        /// at the target.</summary>
        private static void BruteKit(Player p, SpriteSheet sh)
        {
            List<AttackData> l = Kit.Attacks(p);
            AttackData orig = l[0];
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int e = Kit.AddEffect(p, BruteSlam, true, true, 16.9f, 10.4f);
            // The quake is spawned at the target's position, not at the Brute.
            int q = Kit.AddEffect(p, BruteQuake, false, false, 0f, 0f, 0f, float.NaN,
                DamageEffectData.eSpawnPoint.Target);
            l.Clear();
            l.Add(Kit.Attack(orig,
                Kit.Melee(sh, "Slam", "ModBruteSlam", voice, 4f, e, 60).Build(),
                cooldown: 1.40f, rangeInner: 15.599999f, rangeOuter: 36.399998f));
            // On frame 0 the Brute is free to face. On frame 2 input stops, it moves 140 with
            // collision off. On frame 5 it stops, collides again and fires the quake, so the quake
            // lands where the bounce ends.
            exSpriteAnimClip slam = new ClipBuilder(sh, "Bounce", "ModBruteBounce").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(2, "AnimMove", 140f, 0f).Ev(2, "AnimCollideOff")
                .Ev(5, "AnimMoveStop").Ev(5, "AnimCollideOn").Ev(5, "AnimAttack", q, 0f)
                .EvO(5, "AnimSound", voice, 0f).Ev(-1, "AnimRun").Build();
            // The bounce becomes the special with no cooldown of its own and a charge of 5. The
            // Titan uses 6 and the King 7.
            Kit.EnableSpecial(p, Kit.Attack(orig, slam, cooldown: 0f, rangeInner: 25f, rangeOuter: 58f), charge: 5f);
            Strike.Feet(p, mark, nodeY: 11.7f);
        }

        /// <summary>The Titan: a slam, and as its special a lunge that engulfs the
        /// hero in front.</summary>
        private static void TitanKit(Player p, SpriteSheet sh)
        {
            List<AttackData> l = Kit.Attacks(p);
            AttackData orig = l[0];
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int e = Kit.AddEffect(p, TitanSlam, true, true, 21.6f, 12f);
            int q = Kit.AddEffect(p, TitanEngulf, true, true, 21.6f, 13.200001f);
            l.Clear();
            l.Add(Kit.Attack(orig,
                Kit.Melee(sh, "Slam", "ModTitanSlam", voice, 4f, e, 50).Build(),
                cooldown: 1.6f, rangeInner: 19.2f, rangeOuter: 43.2f));
            exSpriteAnimClip engulf = new ClipBuilder(sh, "Engulf", "ModTitanEngulf").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(2, "AnimInputMultiplyStop").Ev(2, "AnimInputOff")
                .EvF(2, "AnimMove", 160f, 0f).Ev(2, "AnimAttack", q, 0f).EvO(2, "AnimSound", voice, 0f)
                .Ev(5, "AnimMoveStop").Ev(-1, "AnimRun").Build();
            Kit.EnableSpecial(p, Kit.Attack(orig, engulf, cooldown: 0f, rangeInner: 25f, rangeOuter: 72.200005f), charge: 6f);
            Strike.Feet(p, mark, nodeY: 12f);
        }

        /// <summary>The King: a slam that also lands a quake, and as its special the
        /// goo rain.</summary>
        private static void KingKit(Player p, SpriteSheet sh)
        {
            List<AttackData> l = Kit.Attacks(p);
            AttackData orig = l[0];
            UnityEngine.Object voice = Kit.Voice(p);
            int mark = Strike.Mark(p);
            int e = Kit.AddEffect(p, KingSlam, true, true, 27.3f, 11.7f);
            int rainHit = Kit.AddEffect(p, KingQuake, false, false, 44.199997f, 0f);
            l.Clear();
            exSpriteAnimClip melee = Kit.Melee(sh, "Slam", "ModKingSlam", voice, 4f, e, 40)
                .Ev(4, "AnimAttack", rainHit, 0f).Build();
            l.Add(Kit.Attack(orig, melee, cooldown: 1.8f, rangeInner: 15.599999f, rangeOuter: 39f));
            // The rain: wind-up, then the rain event with the voice on frame 4
            exSpriteAnimClip spec = new ClipBuilder(sh, "Rain", "ModKingRain").Once()
                .EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f)
                .Ev(3, "AnimInputMultiplyStop").Ev(3, "AnimInputOff")
                .Ev(4, "ModBlobKingRain")
                .EvO(4, "AnimSound", voice, 0f)
                .Ev(-1, "AnimRun").Build();
            Kit.EnableSpecial(p, Kit.Attack(orig, spec, cooldown: 0f, rangeInner: 20f, rangeOuter: 100f), charge: 7f);
            Strike.Feet(p, mark, nodeY: 15.599999f);
        }

        /// <summary>Marks a fused blob body.</summary>
        private static void Fused(GameObject go, Player p)
        {
            // Adds the marker only once, so running it twice on one body has no further effect.
            if (go.GetComponent<FusedBlob>() == null) go.AddComponent<FusedBlob>();
        }

        #endregion

        public static void Register()
        {
            // Runs first because the blob kits read the effect fields BuildFx sets.
            BuildFx();
            PoltergeistLimits.Register();
            Dictionary<string, Player> byId = new Dictionary<string, Player>();
            foreach (MonsterDef def in Blobs)
            {
                Player p = MonsterFactory.Build(def);
                // A failed build is simply left out of byId. The TryGetValue calls below then
                // leave that field null.
                if (p != null) byId[def.id] = p;
            }
            // Each blob's spawn splash becomes the green one
            if (BlobSpawnSplash != null)
                foreach (Player q in byId.Values)
                    foreach (DamageEffectData fx in Kit.Effects(q))
                        if (fx != null && fx.m_object != null && fx.m_object.name == "FX_SlimeSpawnShockwave")
                            fx.m_object = BlobSpawnSplash;
            // The ghost button drives each blob's special
            foreach (Player q in byId.Values)
                if (q.GetComponent<BlobSpecialInput>() == null) q.gameObject.AddComponent<BlobSpecialInput>();
            // TryGetValue sets the field to null when the id is missing, so a rebuild does not
            // keep a stale prefab.
            byId.TryGetValue("BlobMote", out Mote);
            byId.TryGetValue("BlobSpitter", out Spitter);
            byId.TryGetValue("BlobGel", out Gel);
            byId.TryGetValue("BlobBrute", out Brute);
            byId.TryGetValue("BlobTitan", out Titan);
            byId.TryGetValue("BlobKing", out King);

            // Gels are marked so the Binder's merge finds them
            if (Gel != null) MonsterTraits.Register(Gel.gameObject.name, new BlobTraits { gel = true });
            // The bodies a fusion makes (two Gels make a Brute, three a Titan)
            if (Brute != null) s_byGels[2] = Brute;
            if (Titan != null) s_byGels[3] = Titan;

            // The Titan leaves Gels behind when it dies
            GameObject spawner = Gel != null
                ? FxKit.MinionSpawner("ModGelSpawner", Gel.gameObject, "FxMergeBurst", "Play", 0.5f)
                : null;
            if (Titan != null && spawner != null)
            {
                Kit.AddDeathSpawn(Titan, spawner);
                Strike.DeathAtFeet(Titan);
            }
            Strike.KeepAllScales();
            // Runs after the blob fields are set, because the blob choices capture those prefabs.
            // Blob skips any that are null.
            RegisterBlobs();
            Plugin.Log.LogInfo("Ghost forms ready: " + byId.Count + " blob monsters");
            // A failure here is logged and does not stop GhostCustom.Load below.
            try { GhostFodder.Register(); }
            catch (Exception e) { Plugin.Log.LogError("Ghost forms (Banshee to Miser) failed: " + e); }
            GhostCustom.Load();
        }

        /// <summary>Whether a mouse player's middle click is taken by a ghost-button
        /// action: the Binder's merge as a ghost, a blob's special, or the Gold thrall.</summary>
        public static bool MiddleClickInUse(PlayerData pd)
        {
            // Only human players on a mouse are considered. Every other player keeps middle click
            // free.
            if (pd == null || !pd.IsHuman || !GhostControls.IsMouse((int)pd.ControllerId)) return false;
            GameObject go = pd.GameObject;
            Player p = go != null ? go.GetComponent<Player>() : null;
            if (p == null) return false;
            // While the player is a ghost, middle click is taken only when their fodder is the
            // Gel, that is, when a merge is possible.
            if (ModUtil.IsGhost(p)) return FusesGels(pd);
            if (BlobSpecialInput.SpecialOnGhostButton(p)) return true;
            // A Gold player uses it only while not the hero.
            return FormOf(pd) == GhostForm.Gold && !pd.IsHero;
        }

        public static GameObject FormPrefab(GhostForm form, GameObject ghost)
        {
            GhostFormEntry d = Def(form);
            // Tier forms return null here, since their bodies need a player's own look.
            return d == null || d.tier != SlotTier.Regular ? null : BodyPrefab(d, ghost, null, null);
        }

        /// <summary>The body one player's ghost becomes: the regular forms from their
        /// form art, the tiers from the player's own look (none without one).</summary>
        public static GameObject BodyFor(PlayerData pd, GameObject ghost)
        {
            GhostFormEntry def = DefOf(pd);
            if (def == null || ghost == null) return null;
            if (def.tier == SlotTier.Regular) return BodyPrefab(def, ghost, null, null);
            SpriteSheet custom = GhostCustom.BodySheet(pd.Id, def.tier);
            // A tier player without a custom body sheet gets no body.
            return custom != null ? BodyPrefab(def, ghost, custom, custom.id) : null;
        }

        /// <summary>Drops the cached bodies built for a look and returns their clips.</summary>
        internal static List<exSpriteAnimClip> ForgetLook(string lookKey)
        {
            List<exSpriteAnimClip> freed = new List<exSpriteAnimClip>();
            List<string> gone = new List<string>();
            // The keys are collected first and removed afterwards, because removing from a
            // dictionary while enumerating its Keys throws.
            foreach (string k in s_formPrefabs.Keys) if (k.EndsWith("|" + lookKey)) gone.Add(k);
            foreach (string k in gone)
            {
                GameObject g = s_formPrefabs[k];
                s_formPrefabs.Remove(k);
                Player q = g != null ? g.GetComponent<Player>() : null;
                if (q == null) continue;
                // BodyPrefab stores the idle clip as the dead clip too. The Contains check keeps
                // that clip from being listed twice.
                foreach (string f in new[] { "m_animationSpawn", "m_animationIdle", "m_animationRun", "m_animationDead" })
                {
                    exSpriteAnimClip an = R.Get<exSpriteAnimClip>(q, f);
                    if (an != null && !freed.Contains(an)) freed.Add(an);
                }
            }
            return freed;
        }

        private static GameObject BodyPrefab(GhostFormEntry def, GameObject ghost, SpriteSheet custom, string lookKey)
        {
            // The Wisp is the plain ghost and has no body.
            if (ghost == null || def.form == GhostForm.Wisp) return null;
            // For example, the Gleaner on a ghost named G with no look gives "<Gleaner's
            // number>|G|".
            string key = (int)def.form + "|" + ghost.name + "|" + (lookKey ?? "");
            GameObject cached;
            if (s_formPrefabs.TryGetValue(key, out cached) && cached != null) return cached;
            // A custom sheet wins over the form's body art. A regular form with no bodyArt gets no
            // body.
            SpriteSheet fsh = custom ?? (def.bodyArt != null ? SpriteSheets.Get(def.bodyArt) : null);
            if (fsh == null) return null;
            GhostForm form = def.form;
            cached = MonsterFactory.ClonePrefab(ghost,
                ghost.name + "_Mod" + form + (lookKey != null ? "_" + s_formPrefabs.Count : ""));
            Player p = cached.GetComponent<Player>();
            Renderer ren = cached.GetComponent<Renderer>();
            try
            {
                // A custom sheet brings its own atlas. A regular form gets the form sheet under a
                // copy of the ghost's material.
                exAtlas atlas = custom != null ? custom.atlas : PlayerAtlas(fsh,
                    ren != null ? ren.sharedMaterial : null, ghost.name);
                string prefix = "ModGhost" + form + "_" + ghost.name + "_" + (lookKey != null ? s_formPrefabs.Count + "_" : "");
                exSpriteAnimClip clip = Retarget(SpriteSheets.MakeClip(fsh, "Spawn",
                    R.Get<exSpriteAnimClip>(p, "m_animationSpawn"), prefix + "Spawn"), atlas);
                exSpriteAnimClip idle = Retarget(SpriteSheets.MakeClip(fsh, "Idle",
                    R.Get<exSpriteAnimClip>(p, "m_animationIdle"), prefix + "Idle"), atlas);
                exSpriteAnimClip run = Retarget(SpriteSheets.MakeClip(fsh, "Run",
                    R.Get<exSpriteAnimClip>(p, "m_animationRun"), prefix + "Run"), atlas);
                if (clip != null)
                {
                    // Spawn plays once, while idle and run loop.
                    clip.wrapMode = WrapMode.Once;
                    R.Set(p, "m_animationSpawn", clip);
                }
                if (idle != null)
                {
                    idle.wrapMode = WrapMode.Loop;
                    R.Set(p, "m_animationIdle", idle);
                    // The dead clip is set to the idle clip as well.
                    R.Set(p, "m_animationDead", idle);
                }
                if (run != null)
                {
                    run.wrapMode = WrapMode.Loop;
                    R.Set(p, "m_animationRun", run);
                }
                exSprite sp = cached.GetComponent<exSprite>();
                // The first idle frame and the new material are set now, so the body shows the
                // form's art before any clip has played.
                if (sp != null && idle != null && idle.frameInfos.Count > 0)
                {
                    sp.SetSprite(atlas, idle.frameInfos[0].index);
                    if (ren != null) ren.sharedMaterial = atlas.material;
                }
                exSpriteAnimation anim = cached.GetComponent<exSpriteAnimation>();
                if (anim != null)
                {
                    // The animation component's clip list and default clip are emptied, so none of
                    // the cloned ghost's clips remain on it.
                    anim.animations = new List<exSpriteAnimClip>();
                    anim.defaultAnimation = null;
                }
                // These forms get an attack of their own. The Gleaner, Binder, Sexton and Miser
                // bodies keep the cloned attacks.
                switch (form)
                {
                    case GhostForm.Poltergeist: ArmPoltergeist(p, fsh, atlas, prefix); break;
                    case GhostForm.Banshee: GhostFodder.ArmAbility(p, fsh, atlas, prefix, "Wail", 3, 5f); break;
                    case GhostForm.Kindler: GhostFodder.ArmAbility(p, fsh, atlas, prefix, "Ignite", 3, 1.5f); break;
                    case GhostForm.Mason: GhostFodder.ArmAbility(p, fsh, atlas, prefix, "Rouse", 3, 4f); break;
                    case GhostForm.Hexer: GhostFodder.ArmHexer(p, fsh, atlas, prefix); break;
                }
            }
            catch (Exception e)
            {
                // A half-built prefab must never be handed to a player
                Plugin.Log.LogError("Ghost form " + form + " (" + ghost.name + ") build failed: " + e);
                // The half-built clone is destroyed and nothing is cached, so the next call tries
                // the build again.
                UnityEngine.Object.Destroy(cached);
                return null;
            }
            // Cached only after every step has succeeded.
            s_formPrefabs[key] = cached;
            return cached;
        }

        private static readonly Dictionary<string, exAtlas> s_playerAtlas =
            new Dictionary<string, exAtlas>();

        /// <summary>A player body's own atlas: the form sheet's texture under a copy of
        /// the body's material, cached per sheet and owner; the sheet's own atlas when
        /// the body has no material.</summary>
        private static exAtlas PlayerAtlas(SpriteSheet fsh, Material home, string owner)
        {
            // Without a material to copy, the sheet's own atlas is used directly.
            if (home == null) return fsh.atlas;
            string key = fsh.id + "|" + owner;
            exAtlas atlas;
            if (s_playerAtlas.TryGetValue(key, out atlas) && atlas != null) return atlas;
            atlas = ScriptableObject.CreateInstance<exAtlas>();
            atlas.name = "ModAtlas_" + fsh.id + "_" + owner;
            atlas.texture = fsh.atlas.texture;
            // Texture and elements are the sheet's own objects. Only the material is a new copy.
            atlas.elements = fsh.atlas.elements;
            atlas.material = new Material(home);
            atlas.material.name = home.name + "+" + fsh.id;
            // The copied material keeps the body's shader and settings, with its main texture
            // swapped to the form sheet.
            atlas.material.mainTexture = fsh.atlas.texture;
            // Both objects are flagged so they are not freed by an unused-asset unload while
            // cached here.
            atlas.hideFlags = atlas.hideFlags | HideFlags.DontUnloadUnusedAsset;
            atlas.material.hideFlags = atlas.material.hideFlags | HideFlags.DontUnloadUnusedAsset;
            s_playerAtlas[key] = atlas;
            return atlas;
        }

        /// <summary>Points every frame of a clip at the given atlas.</summary>
        internal static exSpriteAnimClip Retarget(exSpriteAnimClip c, exAtlas atlas)
        {
            if (c == null) return null;
            // A new frame list replaces the clip's own. The clip object itself is changed and
            // returned, not copied.
            List<exSpriteAnimClip.FrameInfo> fi = new List<exSpriteAnimClip.FrameInfo>(c.frameInfos.Count);
            foreach (exSpriteAnimClip.FrameInfo f in c.frameInfos)
                fi.Add(new exSpriteAnimClip.FrameInfo { atlas = atlas, index = f.index, length = f.length,
                    textureGUID = f.textureGUID });
            c.frameInfos = fi;
            return c;
        }

        #region POLTERGEIST

        private static void ArmPoltergeist(Player p, SpriteSheet fsh, exAtlas atlas, string pre)
        {
            // A sheet with no Throw animation leaves the body with its cloned attacks unchanged.
            if (!fsh.Has("Throw")) return;
            // The cloned effects are cleared before the bolt is added, so the bolt is the body's
            // only effect.
            Kit.Effects(p).Clear();
            int e = Kit.AddEffect(p, HexBolt, false, false, 12f, -1f);
            exSpriteAnimClip c = Retarget(new ClipBuilder(fsh, "Throw", pre + "Throw").Once()
                .Ev(ThrowRelease, "AnimAttack", e, 0f).Ev(-1, "AnimRun").Build(), atlas);
            // The attack template is the vanilla skeleton mage's first attack. Only the clip,
            // cooldown and ranges are set here.
            AttackData attack = Kit.Attack(Kit.Attacks(MonsterFactory.FindVanilla("EnemySkeletonMage"))[0], c,
                cooldown: 1.8f, rangeInner: 40f, rangeOuter: FuseRange);
            // The template's sound is removed.
            attack.m_sound = null;
            List<AttackData> l = Kit.Attacks(p);
            l.Clear();
            l.Add(attack);
        }

        #endregion

        /// <summary>The fodder a player's ghost spawns: the form's own, else the blob
        /// chosen for the player.</summary>
        public static GameObject FodderFor(PlayerData pd, GameObject vanilla)
        {
            // The form's own fodder comes first. Otherwise the blob chosen for the player is used,
            // with the vanilla prefab as its fallback.
            return GhostFodder.FodderFor(FormOf(pd)) ?? GhostBlobs.PrefabOf(pd, vanilla);
        }

        /// <summary>The game's own fodder for a player, the large one where the deity
        /// uses it.</summary>
        public static GameObject PlainBlob(PlayerData pd)
        {
            PlayerSetup setup = pd != null ? pd.Setup : null;
            if (setup == null) return null;
            Deity dei = null;
            // Any exception from GetDeity is swallowed. A null deity then means the regular
            // fodder.
            try { dei = pd.GetDeity(); } catch {}
            return dei != null && dei.GetUseLargeFodder() && setup.m_fodderLarge != null
                ? setup.m_fodderLarge : setup.m_fodder;
        }

        private static void RegisterBlobs()
        {
            GhostBlobDef plain = new GhostBlobDef { id = "Plain", name = "Regular Blob",
                summary = "The game's own blob, nothing added", prefab = pd => PlainBlob(pd) };
            GhostBlobs.Register(plain);
            GhostBlobs.Regular = plain;

            // The blob bodies, each the own pick of one form
            Blob("Mote", "Mote Blob", "Quick and fragile. They come in pairs", Mote, "PickMote", GhostForm.Gleaner);
            Blob("Spitter", "Spitter Blob", "Spits goo along the floor that slows", Spitter,
                "PickSpitter", GhostForm.Poltergeist);
            Blob("Gel", "Gel Blob", "Fuses into bigger blobs: ghost button", Gel, "PickGel",
                GhostForm.Binder);
            // Returns each regular form's own blob. Anything that is not a GhostFormEntry is
            // treated as the Wisp, which has none.
            GhostBlobs.OwnOf = f =>
            {
                GhostFormEntry e = f as GhostFormEntry;
                switch (e != null ? e.form : GhostForm.Wisp)
                {
                    case GhostForm.Gleaner: return GhostBlobs.Find("Mote");
                    case GhostForm.Poltergeist: return GhostBlobs.Find("Spitter");
                    case GhostForm.Binder: return GhostBlobs.Find("Gel");
                    default: return null;
                }
            };
            // The King has no unlock here, fits only the tier forms and costs KingBodies bodies.
            if (King != null) GhostBlobs.Register(new GhostBlobDef { id = "King", name = "King Blob",
                summary = "Ghost button rains globs. Costs more", prefab = pd => King.gameObject,
                art = "BlobKing", bodies = KingBodies, fits = f => f != null && f.tier != SlotTier.Regular });
        }

        /// <summary>One blob body, its picture the blob of its own id.</summary>
        private static void Blob(string id, string name, string summary, Player p, string unlock,
            GhostForm owner)
        {
            // A missing blob prefab registers no choice at all.
            if (p == null) return;
            GhostBlobs.Register(new GhostBlobDef { id = id, name = name, summary = summary,
                prefab = pd => p.gameObject, art = "Blob" + id, unlock = unlock,
                fits = f => f != null && (f.tier != SlotTier.Regular
                    || (f is GhostFormEntry && ((GhostFormEntry)f).form == owner)) });
        }

        /// <summary>Whether the player's fodder is the Gel.</summary>
        public static bool FusesGels(PlayerData pd)
        {
            // Compares prefab identity, with null as the vanilla argument, so only the Gel prefab
            // itself counts.
            return pd != null && Gel != null && FodderFor(pd, null) == Gel.gameObject;
        }

        /// <summary>Whether the player's fodder is the Mote.</summary>
        public static bool SpawnsMotes(PlayerData pd)
        {
            return pd != null && Mote != null && FodderFor(pd, null) == Mote.gameObject;
        }

        /// <summary>The Binder's merge: the nearest living Gels the player spawned within
        /// range (up to 3) fuse into one body of the next size at their midpoint.</summary>
        public static bool TryMerge(Player ghost)
        {
            PlayerData who = ghost.GetPlayerData();
            Vector2 at = ghost.transform.position;
            List<Player> parents = new List<Player>();
            // Searches every ModMonster in the scene on each call.
            foreach (ModMonster mm in UnityEngine.Object.FindObjectsOfType<ModMonster>())
            {
                BlobTraits bt = mm != null ? mm.Traits as BlobTraits : null;
                if (bt == null || !bt.gel) continue;
                Player p = mm.GetComponent<Player>();
                Health h = mm.GetComponent<Health>();
                // Only living, AI-driven Gels count. A body under a player's control is skipped.
                if (p == null || h == null || !h.IsAlive() || !p.GetIsAI()) continue;
                // The Gel must have been spawned by this same player. This is a reference check on
                // the player data, not on the Id.
                if (!ReferenceEquals(R.Get<PlayerData>(p, "m_spawner"), who)) continue;
                if (((Vector2)p.transform.position - at).sqrMagnitude > 8100f) continue;   // 90
                parents.Add(p);
            }
            parents.Sort((a, b) =>
            {
                return ((Vector2)(a.transform.position - (Vector3)at)).sqrMagnitude
                    .CompareTo(((Vector2)(b.transform.position - (Vector3)at)).sqrMagnitude);
            });
            // The list was sorted nearest first, so this keeps the three nearest.
            if (parents.Count > MaxGels) parents.RemoveRange(MaxGels, parents.Count - MaxGels);
            Player result;
            // For example, four Gels in range are cut to the nearest three and make a Titan. A
            // single Gel fails, and nothing is despawned.
            if (parents.Count < 2 || !s_byGels.TryGetValue(parents.Count, out result)) return false;

            Vector2 mid = Vector2.zero;
            foreach (Player p in parents) mid += (Vector2)p.transform.position;
            // The new body appears at the average position of the fused Gels.
            mid /= parents.Count;
            // The Gels are despawned before the new body spawns, and the message needs no
            // receiver.
            foreach (Player p in parents) p.SendMessage("MsgDespawn", SendMessageOptions.DontRequireReceiver);
            if (MergeBurst != null) SystemPool.Spawn(MergeBurst, mid);
            GameObject act = ExtentionsMethodsPool.Spawn(result.gameObject, mid, Quaternion.identity);
            // The new body is started as AI owned by the ghost's object.
            if (act != null) act.GetComponent<Player>().InitAsAI(ghost.gameObject);
            return true;
        }

        /// <summary>Drops one wisp pickup at a random point in view inside the current
        /// room, trying a few points.</summary>
        public static void SpawnWisp(Vector2 near)
        {
            if (WispPickup == null) return;
            GhostPickupManager gpm = SystemLevel.GetGhostPickupManager();
            Transform pile = gpm != null ? R.Get<Transform>(gpm, "m_pickupContainer") : null;
            CameraMain cam = SystemLevel.GetCamera();
            if (cam == null) return;
            Room room = R.Get<Room>(Singleton<SystemLevel>.Get, "m_currentRoom");
            // The half-extent of 95% of the view, measured from the camera centre, so points stay
            // just inside the screen edges.
            Vector2 ext = (Vector2)cam.GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0.95f, 0.95f, 0f))
                - (Vector2)cam.transform.position;
            // Up to six random points are tried. If all fall outside the room, no wisp is dropped
            // and nothing reports it.
            for (int i = 0; i < 6; i++)
            {
                Vector2 at = (Vector2)cam.transform.position
                    + Vector2.Scale(ext, new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)));
                // With no current room, the first random point is accepted.
                if (room != null && !room.IsPointInRoom(at)) continue;
                GameObject wp = ExtentionsMethodsPool.Spawn(WispPickup, at, Quaternion.identity);
                // Parented under the ghost pickup manager's container when one is found. Otherwise
                // it stays at the scene root.
                if (wp != null && pile != null) wp.transform.parent = pile;
                return;
            }
        }
    }
}
