/*
 * Builds the gilded secret's effect templates and status-overlay indicators once and keeps each in
 * a public static field for other code to read. Build must run before any field is used, since
 * every field stays null until then. Each effect is made by cloning a template through FxKit or
 * FxFactory, and a Strike call then sets its art anchor, hit box or ground area. Some effects are
 * passed into others, so the effect that is passed in must be built first. The private Zone helper
 * turns a cloned lava zone into a lingering status area.
 */
using UnityEngine;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.Content.Gods.Vhorrul;

namespace CrawlFurther.Content.Secrets
{
    public static class GoldFx
    {
        /// <summary>
        /// These templates are null until Build has run, and they stay null wherever the factory
        /// call returns null.
        /// </summary>
        public static GameObject HitSplat;
        public static GameObject MimicSnap;
        public static GameObject MimicSpring;
        public static GameObject Coins;
        public static GameObject KeySwing;
        public static GameObject KeyShot;
        public static GameObject ChainLink;
        public static GameObject Clank;
        public static GameObject Bolt;
        public static GameObject BoltPop;
        public static GameObject Seal;
        public static GameObject Tithe;
        public static GameObject Ripple;
        public static GameObject WyrmMaul;
        public static GameObject MoltenGlob;
        public static GameObject MoltenPool;
        public static GameObject Shatter;
        public static GameObject VaultSlam;
        public static GameObject Quake;
        public static GameObject Payout;
        public static GameObject Ingot;
        public static GameObject Smite;
        public static GameObject SmiteFx;
        public static GameObject Kneel;
        public static GameObject Jewel;
        public static GameObject JewelBreak;
        public static GameObject Shard;
        public static GameObject Quill;
        public static GameObject Ink;
        public static GameObject Mark;
        public static GameObject Interest;
        public static GameObject Stamp;

        /// <summary>
        /// Holds three indicators: index 0 plays "One", 1 plays "Two" and 2 plays "Three" from the
        /// same FxGiltBank sheet.
        /// </summary>
        public static StatusOverlayDef[] IndBank;
        public static StatusOverlayDef IndShackle;
        public static StatusOverlayDef IndTax;
        public static StatusOverlayDef IndGilded;
        public static StatusOverlayDef IndDebt;

        public static void Build()
        {
            // The two statuses are looked up once by name. goo goes to MoltenPool and to Ink, and
            // dizzy goes to Kneel.
            var goo = FxFactory.GetStatus("StatusLavaSteveGoo");
            var dizzy = FxFactory.GetStatus("StatusDizzy");

            HitSplat = GodArt.HitSplat("ModGoldHitSplat", "FxGiltSplat", 11, 11);

            // MimicSnap, MimicSpring and WyrmMaul are wrapped in AimedMelee.Rotating. VaultSlam
            // and Smite use the bare body hit without this wrapper.
            MimicSnap = AimedMelee.Rotating(FxKit.BodyHit("ModGoldMimicSnap", 0.9f, 0f, 0.6f, 0.12f));
            Strike.HitBox(MimicSnap, 12f, 10f);
            MimicSpring = AimedMelee.Rotating(FxKit.BodyHit("ModGoldMimicSpring", 1.3f, 0f, 1.4f, 0.15f));
            Strike.HitBox(MimicSpring, 18f, 14f);

            Coins = FxKit.Visual("ModGoldCoins", "FxGiltHoard", "Cash", false, 0f);
            Strike.ArtAt(Coins, "FxGiltHoard", 9, 20);

            KeySwing = FxKit.Swipe("ModGoldKeySwing", "OrcSwipe", 1.1f, 0.9f);
            GodArt.Swipe(KeySwing, "FxGiltKeyArc", "Swing", 15, 21);
            Strike.Collider(KeySwing, 22f, 16f, 11f, 2f);
            KeyShot = FxKit.Projectile("ModGoldKey", "DFX_skelMageNewProjectile", "FxGiltKey", "Fly", 200f, 0.55f, 0.6f, 0.2f);
            Strike.ArtAt(KeyShot, "FxGiltKey", 10, 8);

            ChainLink = FxKit.Visual("ModGoldChainLink", "FxGiltChain", "Link", true);
            // FxKit.Visual can return null, so the effect and art setup here is skipped when the
            // clone failed.
            if (ChainLink != null)
            {
                FxFactory.SetEffect(ChainLink, false, 0f, 0f, 0f, null, null, false, null, true);
                Strike.ArtAt(ChainLink, "FxGiltChain", 4, 3);
            }
            Clank = FxKit.Visual("ModGoldClank", "FxGiltClank", "Play", false, 0f);
            Strike.ArtAt(Clank, "FxGiltClank", 9, 19);

            BoltPop = FxKit.Visual("ModGoldBoltPop", "FxGiltBoltPop", "Play", false, 0f);
            Strike.ArtAt(BoltPop, "FxGiltBoltPop", 10, 13);
            // Bolt is built after BoltPop because BoltPop is handed to SetContacts on the next
            // line. If the order were reversed, that call would receive null.
            Bolt = FxKit.Projectile("ModGoldBolt", "DFX_skelMageNewProjectile", "FxGiltBolt", "Fly", 170f, 0.8f, 0.9f, 0.4f, null, 1f, 0f, 0f, true, true);
            if (Bolt != null) { Strike.ArtAt(Bolt, "FxGiltBolt", 12, 4); FxFactory.SetContacts(Bolt, true, BoltPop, false); }

            Seal = FxKit.TimedHit("ModGoldSeal", "TrollGroundPoundBigShockwave", "FxGiltSeal", "Fall", 5, 7, 0.7f, 0.8f);
            Strike.Ground(Seal, "FxGiltSeal", 17, 43, 24f, 10f);

            Tithe = FxKit.Visual("ModGoldTithe", "FxGiltTithe", "Play", false, 0f);
            Strike.ArtAt(Tithe, "FxGiltTithe", 8, 20);
            Ripple = FxKit.TimedHit("ModGoldRipple", "TrollGroundPoundBigShockwave", "FxGiltRipple", "Play", 0, 2, 0.3f, 2.4f);
            Strike.Ground(Ripple, "FxGiltRipple", 24, 10, 36f, 14f);

            WyrmMaul = AimedMelee.Rotating(FxKit.BodyHit("ModGoldWyrmMaul", 1.4f, 0f, 1f, 0.12f));
            Strike.HitBox(WyrmMaul, 18f, 14f);

            // MoltenPool has to exist before MoltenGlob, because the glob's SetEffect and
            // SetContacts calls both take the pool as an argument.
            MoltenPool = FxKit.TimedHit("ModGoldMoltenPool", "TrollGroundPoundBigShockwave", "FxGiltPool", "Life", 1, 7, 0.35f, 0.1f, goo, 0.5f, 0.5f);
            Strike.Ground(MoltenPool, "FxGiltPool", 13, 5, 22f, 8f);
            // Unlike the other projectiles, this one is cloned from "webBall" and passes 20f and
            // 8f where they pass 0f.
            MoltenGlob = FxKit.Projectile("ModGoldMoltenGlob", "webBall", "FxGiltMolten", "Fly", 150f, 0.7f, 0.6f, 0.2f, null, 1f, 20f, 8f, true, true);
            if (MoltenGlob != null)
            {
                Strike.ArtAt(MoltenGlob, "FxGiltMolten", 7, 16);
                FxFactory.SetEffect(MoltenGlob, false, 0.7f, 0f, 0f, MoltenPool, null, null, null, false);
                FxFactory.SetContacts(MoltenGlob, true, MoltenPool, false);
            }

            Shatter = FxKit.TimedHit("ModGoldShatter", "TrollGroundPoundBigShockwave", "FxGiltShatter", "Play", 0, 2, 0.8f, 1f);
            Strike.Ground(Shatter, "FxGiltShatter", 16, 17, 16f, 12f);

            VaultSlam = FxKit.BodyHit("ModGoldVaultSlam", 1.5f, 0f, 1.4f, 0.12f);
            Strike.HitBox(VaultSlam, 20f, 14f);
            Quake = FxKit.TimedHit("ModGoldQuake", "TrollGroundPoundBigShockwave", "FxGiltQuake", "Ring", 0, 3, 0.5f, 0.9f);
            Strike.Ground(Quake, "FxGiltQuake", 21, 9, 40f, 14f);

            Payout = FxKit.TimedHit("ModGoldPayout", "TrollGroundPoundBigShockwave", "FxGiltPayout", "Play", 0, 3, 0.6f, 1.6f);
            Strike.Ground(Payout, "FxGiltPayout", 33, 14, 60f, 22f);
            Ingot = FxKit.Projectile("ModGoldIngot", "DFX_skelMageNewProjectile", "FxGiltIngot", "Fly", 180f, 0.7f, 0.6f, 0.6f);
            Strike.ArtAt(Ingot, "FxGiltIngot", 6, 5);

            Smite = FxKit.BodyHit("ModGoldSmite", 1.3f, 0f, 1.2f, 0.12f);
            Strike.HitBox(Smite, 16f, 14f);
            SmiteFx = FxKit.Visual("ModGoldSmiteFx", "FxGiltSmite", "Play", false, 0f);
            Strike.ArtAt(SmiteFx, "FxGiltSmite", 17, 13);
            // Kneel is the only timed hit here that takes the dizzy status.
            Kneel = FxKit.TimedHit("ModGoldKneel", "TrollGroundPoundBigShockwave", "FxGiltKneel", "Play", 7, 9, 1.2f, 0.6f, dizzy);
            Strike.Ground(Kneel, "FxGiltKneel", 24, 12, 30f, 13f);

            // Jewel is built with true where JewelBreak passes false, and the two read different
            // animations ("Orbit" and "Break") from one sheet.
            Jewel = FxKit.Visual("ModGoldJewel", "FxGiltJewel", "Orbit", true, 0f);
            if (Jewel != null) { FxFactory.SetEffect(Jewel, false, 0f, 0f, 0f, null, null, false, null, false); Strike.ArtAt(Jewel, "FxGiltJewel", 12, 9); }
            JewelBreak = FxKit.Visual("ModGoldJewelBreak", "FxGiltJewel", "Break", false, 0f);
            Strike.ArtAt(JewelBreak, "FxGiltJewel", 12, 9); // the same frame as the orbit, so the break starts where it ended
            Shard = FxKit.Projectile("ModGoldShard", "DFX_skelMageNewProjectile", "FxGiltShard", "Fly", 210f, 0.7f, 0.5f, 0.3f, null, 1f, 0f, 0f, true, true);
            Strike.ArtAt(Shard, "FxGiltShard", 10, 3);

            // Ink comes from Zone and not from FxKit. It is built before Quill because Quill's
            // SetContacts takes it.
            Ink = Zone("ModGoldInk", "FxGiltInk", 12, 6, 20f, 7f, goo);
            Quill = FxKit.Projectile("ModGoldQuill", "DFX_skelMageNewProjectile", "FxGiltQuill", "Fly", 200f, 0.6f, 0.6f, 0.2f, null, 1f, 0f, 0f, true, true);
            if (Quill != null) { Strike.ArtAt(Quill, "FxGiltQuill", 12, 3); FxFactory.SetContacts(Quill, true, Ink, false); }
            Mark = FxKit.TimedHit("ModGoldMark", "TrollGroundPoundBigShockwave", "FxGiltMark", "Play", 4, 5, 0.2f, 0.1f);
            Strike.Ground(Mark, "FxGiltMark", 10, 29, 22f, 10f);
            Interest = FxKit.TimedHit("ModGoldInterest", "TrollGroundPoundBigShockwave", "FxGiltInterest", "Play", 2, 4, 0.3f, 0.6f);
            Strike.Ground(Interest, "FxGiltInterest", 17, 23, 20f, 12f);
            Stamp = FxKit.Visual("ModGoldStamp", "FxGiltStamp", "Play", false, 0f);
            Strike.ArtAt(Stamp, "FxGiltStamp", 10, 19);

            // The array order matches the animation names, so code that indexes IndBank by count
            // has to stay in step with this order.
            IndBank = new[]
            {
                ModStatus.Indicator("ModIndGoldBank1", "FxGiltBank", "One"),
                ModStatus.Indicator("ModIndGoldBank2", "FxGiltBank", "Two"),
                ModStatus.Indicator("ModIndGoldBank3", "FxGiltBank", "Three"),
            };
            // Shackle and Gilded pass -2f and OverlayAt.Feet. Tax and Debt keep Indicator's
            // defaults.
            IndShackle = ModStatus.Indicator("ModIndGoldShackle", "FxGiltShackle", "Loop", -2f, OverlayAt.Feet);
            IndTax = ModStatus.Indicator("ModIndGoldTax", "FxGiltTax", "Loop");
            IndGilded = ModStatus.Indicator("ModIndGoldGilded", "FxGiltGilded", "Loop", -2f, OverlayAt.Feet);
            IndDebt = ModStatus.Indicator("ModIndGoldDebt", "FxGiltDebt", "Loop");

            // Build logs this line whenever it reaches its end, even if some clones came back
            // null.
            Plugin.Log.LogInfo("Gilded Secret FX templates built");
        }

        /// <summary>
        /// Makes a lingering status zone by cloning "LavaEffectLongerReworkZone" under the given
        /// name. If the clone or the named sheet is missing, the clone is returned as it is, which
        /// may be null or not yet reskinned.
        /// </summary>
        private static GameObject Zone(string name, string sheet, int gx, int gy, float w, float h, Status status)
        {
            var zone = FxFactory.Clone("LavaEffectLongerReworkZone", name);
            SpriteSheet s = SpriteSheets.Get(sheet);
            if (zone == null || s == null) return zone;
            // The clip comes from the sheet's "Life" animation and is named name plus "Life", so
            // Ink's clip is "ModGoldInkLife". It plays once, with AnimDamageOn at index 1 and
            // AnimDamageOff at index -3.
            FxFactory.Reskin(zone, new ClipBuilder(s, "Life", name + "Life").Once().Ev(1, "AnimDamageOn").Ev(-3, "AnimDamageOff").Build(), s);
            FxFactory.SetEffect(zone, true, 0f, 0f, 0f, null, null, null, 1f, null);
            // This ties the passed status to the zone; for Ink that status is goo.
            FxFactory.SetStatusZone(zone, status, true, false);
            FxKit.NoTint(zone);
            // The ground area uses the caller's frame offsets and size, so Ink gets 12, 6 with 20
            // by 7.
            Strike.Ground(zone, sheet, gx, gy, w, h);
            return zone;
        }
    }
}
