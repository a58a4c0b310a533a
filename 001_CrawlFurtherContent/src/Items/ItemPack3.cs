/*
 * Builds twenty-five purchasable or hidden item prefabs, their effect objects and pickups, and
 * registers them with the shops, the shared item registry and the secrets list. Register drives
 * it. BuildFx fills the static effect fields, then Build clones a vanilla prefab for each ItemDef,
 * runs the entry's customize callback (which stores the Powerup in its static field) and appends
 * it to a shop SpawnGroup. After that the two hidden artifacts get pickup templates and secret
 * entries. DropPickup and OnCollect use this state at play time, and SelfCheck reports anything
 * that came out null.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using CrawlFurther;
using CrawlFurther.Art;
using CrawlFurther.Monsters;
using CrawlFurther.UI;
using CrawlFurther.Items;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Items {
    using Secrets = CrawlFurther.UI.Secrets;

    /// <summary>Seven shop potions, sixteen shop artifacts and two secret artifacts that are
    /// kept out of the shops and found as pickups instead.</summary>
    public static class ItemPack3 {
        /// <summary>
        /// Built Powerup components keyed by ItemDef id. Build fills it, so Get returns null for
        /// any id whose build failed or has not run yet.
        /// </summary>
        private static readonly Dictionary<string, Powerup> s_built = new Dictionary<string, Powerup>();
        /// <summary>
        /// Each is assigned by its item's customize callback during Build and stays null if that
        /// build threw or its source prefab was missing; OnCollect and the pickup code compare
        /// against these by reference.
        /// </summary>
        public static Powerup TrollMarrow, WyrmBlood, HaresDew, BerserkerGrog, Stoneskin,
            Quicksilver, ChaosBrew, PartyHat, BardLute, PetFerret, BubblePipe, RubberDuck,
            FireflyJar, DancingShoes, Whetstone, PhoenixFeather, SiphonGem, GluttonsFork,
            TallyStick, GamblersCoin, Bandage, WantedPoster, IronBoots, SkeletonKey, GildedHeart;

        /// <summary>
        /// Effect templates created in BuildFx; each stays null when its source art or prefab is
        /// unavailable, which SelfCheck reports by name for several of them.
        /// </summary>
        public static GameObject Confetti, LuteNote, Bubble, DuckSquawk, FireflyZapHit, FireflyZap,
            DanceStep, WhetSpark, PhoenixBurst, SiphonWisp, ForkHeal, CoinHeads, CoinTails,
            BandageAbsorb, BootsClank, KeyCollect, HeartCollect, HeartGlow;
        /// <summary>
        /// Fixed-size slots that BuildFx fills by index: Quaff from QuaffAnims (8 names),
        /// ChaosRolls from ChaosAnims (6), TallyPops from a five-name local list, so each array
        /// length must match its name list.
        /// </summary>
        public static readonly GameObject[] Quaff = new GameObject[8], TallyPops = new GameObject[5],
            ChaosRolls = new GameObject[6];
        /// <summary>
        /// Each name is used both as the animation name on the FxItem3Quaff sheet and as the suffix
        /// of the created object's name, e.g. "Marrow" gives "ModItem3QuaffMarrow".
        /// </summary>
        public static readonly string[] QuaffAnims = { "Marrow", "Wyrm", "Hare", "Grog", "Stone", "Quick", "Chaos", "Heart" };
        /// <summary>
        /// Same pairing as QuaffAnims, on the FxItem3ChaosRoll sheet with the "ModItem3Chaos"
        /// prefix.
        /// </summary>
        public static readonly string[] ChaosAnims = { "VS", "VD", "SV", "SD", "DV", "DS" };
        public static GameObject FerretTmpl, FireflyTmpl;
        public static exSpriteAnimClip FerretIdle, FerretRun, FireflyGlow, FireflyDim;

        /// <summary>
        /// Pickup templates keyed by item id. Register fills the two hidden artifacts up front, and
        /// DropPickup builds and caches any other item on first use.
        /// </summary>
        private static readonly Dictionary<string, GameObject> s_pickups = new Dictionary<string, GameObject>();

        /// <summary>
        /// Status overlay definitions made in BuildFx; all eight are checked for null in SelfCheck.
        /// </summary>
        public static StatusOverlayDef IndSluggish, IndBurn, IndShaky, IndHat, IndKey, IndBandage,
            IndWanted, IndHeart;

        /// <summary>
        /// Stat indices written as (stat, amount) pairs to Potion and cast to eHeroStatTypes there
        /// and in the Gilded Heart callback.
        /// </summary>
        private const int VIT = 0;
        private const int STR = 1;
        private const int DEX = 2;
        /// <summary>
        /// Names of the shop SpawnGroup assets; FindGroup looks these up, and an empty group string
        /// instead marks an item as kept out of every shop.
        /// </summary>
        private const string Potions = "GroupPotionsPurchasable";
        private const string Artifacts = "GroupArtifactsPurchasable";

        /// <summary>
        /// One entry per item, built in list order. cloneFrom names the vanilla prefab copied,
        /// group picks the shop, and customize runs on the copy after name, description, cost and
        /// icons are set.
        /// </summary>
        public static readonly List<ItemDef> Items = new List<ItemDef> {
            new ItemDef { id = "PotionTrollMarrow", cloneFrom = "StatUpHp", cost = 25f, group = Potions, name = "Troll Marrow",
                description = "Raises VIT, but the thick brew slows you for a while", bubbleArt = "IconTrollMarrowBubble",
                customize = Potion(pu => TrollMarrow = pu, VIT, 2) },
            new ItemDef { id = "PotionWyrmBlood", cloneFrom = "StatUpDmg", cost = 25f, group = Potions, name = "Wyrm Blood",
                description = "Raises STR, but burns going down", bubbleArt = "IconWyrmBloodBubble",
                customize = Potion(pu => WyrmBlood = pu, STR, 2) },
            new ItemDef { id = "PotionHaresDew", cloneFrom = "StatUpSpd", cost = 25f, group = Potions, name = "Hare's Dew",
                description = "Raises DEX, but your hands shake for a while", bubbleArt = "IconHaresDewBubble",
                customize = Potion(pu => HaresDew = pu, DEX, 2) },
            new ItemDef { id = "PotionBerserkerGrog", cloneFrom = "PotionDmgUpHpDown", cost = 20f, group = Potions, name = "Berserker's Grog",
                description = "More STR, less VIT", bubbleArt = "IconBerserkerGrogBubble",
                customize = Potion(pu => BerserkerGrog = pu, STR, 3, VIT, -2) },
            new ItemDef { id = "PotionStoneskin", cloneFrom = "PotionHpUpSpdDown", cost = 20f, group = Potions, name = "Stoneskin Draught",
                description = "More VIT, less DEX", bubbleArt = "IconStoneskinBubble",
                customize = Potion(pu => Stoneskin = pu, VIT, 3, DEX, -2) },
            new ItemDef { id = "PotionQuicksilver", cloneFrom = "PotionSpdUpDmgDown", cost = 20f, group = Potions, name = "Quicksilver",
                description = "More DEX, less STR", bubbleArt = "IconQuicksilverBubble",
                customize = Potion(pu => Quicksilver = pu, DEX, 3, STR, -2) },
            new ItemDef { id = "PotionChaosBrew", cloneFrom = "StatUpHp", cost = 10f, group = Potions, name = "Chaos Brew",
                description = "Raises one random stat and lowers another", bubbleArt = "IconChaosBrewBubble",
                customize = Potion(pu => ChaosBrew = pu) },
            new ItemDef { id = "ArtifactPartyHat", cloneFrom = "ArtifactThornOfWrath", cost = 30f, group = Artifacts, name = "Party Hat",
                description = "Kills pop confetti, and sometimes gold", bubbleArt = "IconPartyHatBubble", hudArt = "IconPartyHatHud",
                customize = Passive(pu => PartyHat = pu) },
            new ItemDef { id = "ArtifactBardLute", cloneFrom = "ArtifactSpellbookTears", cost = 40f, group = Artifacts, name = "Bard's Lute",
                description = "A floating lute strums stunning notes", bubbleArt = "IconBardLuteBubble", hudArt = "IconBardLuteHud",
                customize = (go, pu) => {
                    // Unlike the Passive entries, nothing here replaces the modifier lists, so the
                    // lute keeps whatever modifiers the cloned ArtifactSpellbookTears prefab
                    // carries.
                    BardLute = pu;
                    // LuteNote comes from BuildFx, so this callback relies on Register running
                    // BuildFx before any Build call.
                    ItemFixes.AimAtMonsters(LuteNote, 220f);
                    ItemFixes.Follower(go, pu, "FxItem3TokenLute", 7f, LuteNote, 170f);
                } },
            new ItemDef { id = "ArtifactPetFerret", cloneFrom = "ArtifactThornOfWrath", cost = 25f, group = Artifacts, name = "Pet Ferret",
                description = "A ferret that fetches gold for you", bubbleArt = "IconPetFerretBubble", hudArt = "IconPetFerretHud",
                customize = Passive(pu => PetFerret = pu) },
            new ItemDef { id = "ArtifactBubblePipe", cloneFrom = "ArtifactThornOfWrath", cost = 30f, group = Artifacts, name = "Bubble Pipe",
                description = "Blow slowing bubbles as you walk", bubbleArt = "IconBubblePipeBubble", hudArt = "IconBubblePipeHud",
                customize = Passive(pu => BubblePipe = pu) },
            new ItemDef { id = "ArtifactRubberDuck", cloneFrom = "ArtifactThornOfWrath", cost = 25f, group = Artifacts, name = "Rubber Duck",
                description = "Squeaks when you are hit, shoving monsters away", bubbleArt = "IconRubberDuckBubble", hudArt = "IconRubberDuckHud",
                customize = Passive(pu => RubberDuck = pu) },
            new ItemDef { id = "ArtifactFireflyJar", cloneFrom = "ArtifactThornOfWrath", cost = 35f, group = Artifacts, name = "Firefly Jar",
                description = "Fireflies circle you and zap your foes", bubbleArt = "IconFireflyJarBubble", hudArt = "IconFireflyJarHud",
                customize = Passive(pu => FireflyJar = pu) },
            new ItemDef { id = "ArtifactDancingShoes", cloneFrom = "ArtifactThornOfWrath", cost = 30f, group = Artifacts, name = "Dancing Shoes",
                description = "Dance off faster after casting a spell", bubbleArt = "IconDancingShoesBubble", hudArt = "IconDancingShoesHud",
                customize = Passive(pu => DancingShoes = pu) },
            new ItemDef { id = "ArtifactWhetstone", cloneFrom = "ArtifactThornOfWrath", cost = 40f, group = Artifacts, name = "Whetstone",
                description = "Your first hit on each monster deals extra damage", bubbleArt = "IconWhetstoneBubble", hudArt = "IconWhetstoneHud",
                customize = Passive(pu => Whetstone = pu) },
            new ItemDef { id = "ArtifactPhoenixFeather", cloneFrom = "ArtifactThornOfWrath", cost = 60f, group = Artifacts, name = "Phoenix Feather",
                description = "Saves you from death, once", bubbleArt = "IconPhoenixFeatherBubble", hudArt = "IconPhoenixFeatherHud",
                customize = Passive(pu => PhoenixFeather = pu) },
            new ItemDef { id = "ArtifactSiphonGem", cloneFrom = "ArtifactThornOfWrath", cost = 40f, group = Artifacts, name = "Siphon Gem",
                description = "Each monster you kill charges your spell a little", bubbleArt = "IconSiphonGemBubble", hudArt = "IconSiphonGemHud",
                customize = Passive(pu => SiphonGem = pu) },
            new ItemDef { id = "ArtifactGluttonsFork", cloneFrom = "ArtifactThornOfWrath", cost = 30f, group = Artifacts, name = "Glutton's Fork",
                description = "Health pickups heal you more", bubbleArt = "IconGluttonsForkBubble", hudArt = "IconGluttonsForkHud",
                customize = Passive(pu => GluttonsFork = pu) },
            new ItemDef { id = "ArtifactTallyStick", cloneFrom = "ArtifactThornOfWrath", cost = 35f, group = Artifacts, name = "Tally Stick",
                description = "Kills carve notches that add to your damage", bubbleArt = "IconTallyStickBubble", hudArt = "IconTallyStickHud",
                customize = Passive(pu => TallyStick = pu) },
            new ItemDef { id = "ArtifactGamblersCoin", cloneFrom = "ArtifactThornOfWrath", cost = 35f, group = Artifacts, name = "Gambler's Coin",
                description = "Flip a coin each fight: heads for damage, tails for speed", bubbleArt = "IconGamblersCoinBubble", hudArt = "IconGamblersCoinHud",
                customize = Passive(pu => GamblersCoin = pu) },
            new ItemDef { id = "ArtifactBandage", cloneFrom = "ArtifactThornOfWrath", cost = 35f, group = Artifacts, name = "Patchwork Bandage",
                description = "Softens the first hit you take each fight", bubbleArt = "IconBandageBubble", hudArt = "IconBandageHud",
                customize = Passive(pu => Bandage = pu) },
            new ItemDef { id = "ArtifactWantedPoster", cloneFrom = "ArtifactThornOfWrath", cost = 40f, group = Artifacts, name = "Wanted Poster",
                description = "The toughest monster in a fight takes extra damage from you", bubbleArt = "IconWantedPosterBubble", hudArt = "IconWantedPosterHud",
                customize = Passive(pu => WantedPoster = pu) },
            new ItemDef { id = "ArtifactIronBoots", cloneFrom = "ArtifactThornOfWrath", cost = 30f, group = Artifacts, name = "Iron Boots",
                description = "No more knockback, but you move slower", bubbleArt = "IconIronBootsBubble", hudArt = "IconIronBootsHud",
                customize = Passive(pu => IronBoots = pu, Mul(PlayerModifier.eType.MoveSpeed, 0.92f)) },
            new ItemDef { id = "ArtifactSkeletonKey", cloneFrom = "ArtifactThornOfWrath", cost = 0f, group = "", name = "Skeleton Key",
                description = "A key that fits no door you have seen. Deal more damage", bubbleArt = "IconSkeletonKeyBubble", hudArt = "IconSkeletonKeyHud",
                customize = Passive(pu => SkeletonKey = pu, Mul(PlayerModifier.eType.Damage, 1.1f), Mul(PlayerModifier.eType.AttackSpeed, 1.1f)) },
            new ItemDef { id = "ArtifactGildedHeart", cloneFrom = "ArtifactThornOfWrath", cost = 0f, group = "", name = "Gilded Heart",
                description = "Raises every stat and heals you as each fight starts", bubbleArt = "IconGildedHeartBubble", hudArt = "IconGildedHeartHud",
                customize = (go, pu) => {
                    // Passive must run first: it resets m_heroStatModifiers to an empty list, so
                    // calling it after the next line would wipe the stat bonuses.
                    Passive(p => GildedHeart = p)(go, pu);
                    // Gives +1 to each of VIT, STR and DEX through the same constants that Potion
                    // uses.
                    R.Set(pu, "m_heroStatModifiers", new List<HeroStatModifier> {
                        new HeroStatModifier { m_type = (eHeroStatTypes)VIT, m_amount = 1 },
                        new HeroStatModifier { m_type = (eHeroStatTypes)STR, m_amount = 1 },
                        new HeroStatModifier { m_type = (eHeroStatTypes)DEX, m_amount = 1 } });
                } },
        };

        /// <summary>
        /// The null check avoids the exception Dictionary throws on a null key, so Get(null) simply
        /// returns null.
        /// </summary>
        public static Powerup Get(string id) { Powerup p; return id != null && s_built.TryGetValue(id, out p) ? p : null; }

        /// <summary>
        /// Builds a multiplying PlayerModifier at priority 0; Iron Boots and Skeleton Key pass
        /// their factors through it.
        /// </summary>
        private static PlayerModifier Mul(PlayerModifier.eType t, float v) {
            return new PlayerModifier { m_modify = t, m_type = ValueModifier.eModifierType.Multiply, m_value = v, m_priority = 0.0f };
        }
        /// <summary>
        /// Returns a customize callback that hands R.Set a fresh list copied from mods for
        /// m_modifiers and an empty list for m_heroStatModifiers, then passes the Powerup to keep.
        /// With no mods both lists end up empty.
        /// </summary>
        private static Action<GameObject, Powerup> Passive(Action<Powerup> keep, params PlayerModifier[] mods) {
            return (go, pu) => { R.Set(pu, "m_modifiers", new List<PlayerModifier>(mods)); R.Set(pu, "m_heroStatModifiers", new List<HeroStatModifier>()); if (keep != null) keep(pu); };
        }
        /// <summary>
        /// Returns a customize callback that reads stats as (stat, amount) pairs. Berserker's Grog
        /// passes STR, 3, VIT, -2, which gives two modifiers: STR +3 and VIT -2.
        /// </summary>
        private static Action<GameObject, Powerup> Potion(Action<Powerup> keep, params int[] stats) {
            return (go, pu) => {
                var hs = new List<HeroStatModifier>();
                // The i + 1 < Length test drops a trailing unpaired value; Chaos Brew passes no
                // pairs and so gets an empty list.
                for (int i = 0; i + 1 < stats.Length; i += 2) hs.Add(new HeroStatModifier { m_type = (eHeroStatTypes)stats[i], m_amount = stats[i + 1] });
                // The potion's m_modifiers gets an empty list, so any modifiers from the cloned
                // prefab do not carry over.
                R.Set(pu, "m_heroStatModifiers", hs); R.Set(pu, "m_modifiers", new List<PlayerModifier>());
                if (keep != null) keep(pu);
            };
        }

        /// <summary>
        /// Every small one-shot effect goes through here with the same final false argument.
        /// </summary>
        private static GameObject Pop(string name, string sheet, string anim) { return ItemArt.Visual(name, sheet, anim, false); }

        /// <summary>
        /// Creates all effect templates in one pass. Register wraps it in a single try, so an
        /// exception part way through leaves the later fields null while the earlier ones stay set.
        /// </summary>
        private static void BuildFx() {
            // Object names are the prefix plus the animation name, so each slot gets its own
            // object name.
            for (int i = 0; i < QuaffAnims.Length; i++) Quaff[i] = Pop("ModItem3Quaff" + QuaffAnims[i], "FxItem3Quaff", QuaffAnims[i]);
            for (int i = 0; i < ChaosAnims.Length; i++) ChaosRolls[i] = Pop("ModItem3Chaos" + ChaosAnims[i], "FxItem3ChaosRoll", ChaosAnims[i]);
            string[] tally = { "One", "Two", "Three", "Four", "Five" };
            for (int i = 0; i < 5; i++) TallyPops[i] = Pop("ModItem3Tally" + tally[i], "FxItem3Tally", tally[i]);
            Confetti = Pop("ModItem3Confetti", "FxItem3Confetti", "Burst");
            DanceStep = Pop("ModItem3DanceStep", "FxItem3Dance", "Step");
            WhetSpark = Pop("ModItem3WhetSpark", "FxItem3Whet", "Spark");
            PhoenixBurst = Pop("ModItem3PhoenixBurst", "FxItem3Phoenix", "Burst");
            SiphonWisp = Pop("ModItem3SiphonWisp", "FxItem3Siphon", "Wisp");
            ForkHeal = Pop("ModItem3ForkHeal", "FxItem3Fork", "Heal");
            CoinHeads = Pop("ModItem3CoinHeads", "FxItem3Coin", "Heads");
            CoinTails = Pop("ModItem3CoinTails", "FxItem3Coin", "Tails");
            BandageAbsorb = Pop("ModItem3BandageAbsorb", "FxItem3Bandage", "Absorb");
            BootsClank = Pop("ModItem3BootsClank", "FxItem3Boots", "Clank");
            KeyCollect = Pop("ModItem3KeyCollect", "FxItem3Key", "Collect");
            HeartCollect = Pop("ModItem3HeartCollect", "FxItem3Heart", "Collect");
            HeartGlow = Pop("ModItem3HeartGlow", "FxItem3Heart", "Beat");
            FireflyZap = Pop("ModItem3FireflyZap", "FxItem3Firefly", "Zap");
            // Both statuses are looked up by vanilla name and fed into the projectiles below,
            // dizzy for the lute note and ooze for the bubble.
            Status dizzy = FxFactory.GetStatus("StatusDizzy");
            Status ooze = FxFactory.GetStatus("StatusLavaSteveGoo");
            // Every step that follows is guarded by a null check, so a missing source leaves
            // LuteNote null and SelfCheck reports "Lute note missing".
            LuteNote = FxKit.Projectile("ModItem3LuteNote", "DFX_skelMageNewProjectile", "FxItem3Note", "Fly",
                80f, 2.2f, 0.35f, 0.30f, dizzy, 0.30f, 260f, 120f, false, true);
            if (LuteNote != null) {
                ItemArt.Place(LuteNote, "FxItem3Note");
                ItemArt.Puffs(LuteNote, Pop("ModItem3NotePop", "FxItem3Note", "Pop"));
                ItemFixes.SeekMonsters(LuteNote, 220f);
            }
            // Built like the lute note but carrying the ooze status, and its pop object is reused
            // both as the puff and as the effect passed to FxFactory.SetEffect.
            Bubble = FxKit.Projectile("ModItem3Bubble", "DFX_skelMageNewProjectile", "FxItem3Bubble", "Fly",
                45f, 2.6f, 0.15f * 2f, 0.10f, ooze, 1.00f, 0.0f, 0.0f, false, true);
            if (Bubble != null) {
                ItemArt.Place(Bubble, "FxItem3Bubble");
                GameObject bpop = Pop("ModItem3BubblePop", "FxItem3Bubble", "Pop");
                ItemArt.Puffs(Bubble, bpop);
                // The same bpop object is handed to both calls, so the bubble's end puff and its
                // hit puff share one template.
                FxFactory.SetEffect(Bubble, false, 2.6f, 0.0f, 0.0f, bpop, null, null, null, false);
                var bub = Bubble.GetComponent<AudioCueSource>();
                if (bub != null) R.Set(bub, "m_playOnSpawn", null);
            }
            // Gets a box collider from Strike.Collider after creation and is placed on the
            // FxItem3Duck sheet origin.
            DuckSquawk = FxKit.TimedHit("ModItem3DuckSquawk", "TrollGroundPoundBigShockwave", "FxItem3Duck", "Squeak",
                0, 3, 0.10f, 3.2f, null);
            if (DuckSquawk != null) {
                Strike.Collider(DuckSquawk, 80f, 34f, 0f, 0f);
                ItemArt.Place(DuckSquawk, "FxItem3Duck");
            }
            // The hit object's own exSprite is disabled below, so the zap hit draws nothing itself
            // and only its hit box and puffs remain.
            FireflyZapHit = FxKit.BodyHit("ModItem3FireflyHit", 0.2f, 1.0f, 0.30f, 0.10f * 1.2f);
            if (FireflyZapHit != null) {
                exSprite box = FireflyZapHit.GetComponent<exSprite>();
                if (box != null) box.enabled = false;
                Strike.HitBox(FireflyZapHit, 10f, 10, 0f, 0f);
                ItemArt.Puffs(FireflyZapHit);
            }
            // Ferret and firefly templates are placed from their sheet origins, and their clips
            // are kept in separate fields so other code can swap animations on spawned copies.
            FerretTmpl = FxKit.Visual("ModItem3Ferret", "FxItem3Ferret", "Idle", true);
            ItemArt.Place(FerretTmpl, "FxItem3Ferret");
            FerretIdle = ItemArt.Clip("FxItem3Ferret", "Idle", true);
            FerretRun = ItemArt.Clip("FxItem3Ferret", "Run", true);
            FireflyTmpl = FxKit.Visual("ModItem3Firefly", "FxItem3Firefly", "Glow", true);
            ItemArt.Place(FireflyTmpl, "FxItem3Firefly");
            FireflyGlow = ItemArt.Clip("FxItem3Firefly", "Glow", true);
            FireflyDim = ItemArt.Clip("FxItem3Firefly", "Dim", true);
            // Indicators that pass OverlayAt.Head attach at the head; the others use the default
            // position of ModStatus.Indicator.
            IndSluggish = ModStatus.Indicator("ModItem3IndSluggish", "FxItem3IndSluggish", "Loop", -2f, OverlayAt.Head);
            IndBurn = ModStatus.Indicator("ModItem3IndBurn", "FxItem3IndBurn", "Loop", -2f, OverlayAt.Head);
            IndShaky = ModStatus.Indicator("ModItem3IndShaky", "FxItem3IndShaky", "Loop", 1f);
            IndHat = ModStatus.Indicator("ModItem3IndHat", "FxItem3PartyHat", "Hat", -3f);
            IndKey = ModStatus.Indicator("ModItem3IndKey", "FxItem3IndKey", "Loop", -2f, OverlayAt.Head);
            IndBandage = ModStatus.Indicator("ModItem3IndBandage", "FxItem3IndBandage", "Loop", 1f);
            IndWanted = ModStatus.Indicator("ModItem3IndWanted", "FxItem3Wanted", "Mark", 1f);
            IndHeart = ModStatus.Indicator("ModItem3IndHeart", "FxItem3IndHeart", "Loop", -2f, OverlayAt.Head);
        }

        /// <summary>
        /// Turns a clone of the vanilla flying health-potion pickup into a collectible for pu. It
        /// returns null when the clone fails or pu is null, and keeps the potion's original look
        /// when the sheet lacks the requested animation.
        /// </summary>
        private static GameObject BuildPickup(string id, Powerup pu, string sheet, GameObject collectFx, string anim = "Lie") {
            GameObject go = FxFactory.Clone("HealthPickupPotion_ComeFlyingOut", "ModItem3Pickup" + id);
            if (go == null || pu == null) return null;
            SpriteSheet art = SpriteSheets.Get(sheet);
            // The default anim is "Lie"; DropPickup asks for "Idle" on the item's icon sheet
            // instead.
            if (art != null && art.Has(anim)) {
                FxFactory.Reskin(go, new ClipBuilder(art, anim, go.name + "Clip").Loop().Build(), art);
                int nx, ny;
                // Sheets with a registered origin are placed by it; otherwise the sprite sits on
                // its bottom centre, 3 units lower.
                if (ItemArt.Origin(sheet, out nx, out ny)) ItemArt.Place(go, sheet);
                else { exSprite sp = go.GetComponent<exSprite>(); if (sp != null) { sp.anchor = exPlane.Anchor.BotCenter; sp.offset = new Vector2(0f, -3f); } }
            }
            // Called with all zero timings, so the clone gets no timed effect from the potion
            // prefab.
            FxFactory.SetEffect(go, false, 0f, 0f, 0f);
            // Clearing the trail and turning off off-screen destruction lets a dropped pickup stay
            // where it lies instead of being removed once it leaves the view.
            foreach (var pm in go.GetComponents<ParticleMotion>()) { R.Set(pm, "m_trailObject", null); R.Set(pm, "m_destroyWhenOffScreen", false); }
            // Sets the pickup area to 11 by 9, lifted 2 units, while keeping each collider's
            // depth.
            foreach (var bc in go.GetComponents<BoxCollider>()) { bc.size = new Vector3(11f, 9f, bc.size.z); bc.center = new Vector3(0f, 2f, bc.center.z); }
            // Collecting sends MsgCollectPowerup with the powerup prefab, plays collectFx and is
            // limited to the hero; monsters and ghosts are blocked.
            var pickup = go.GetComponent<Pickup>();
            if (pickup != null) {
                R.Set(pickup, "m_message", "MsgCollectPowerup");
                // The powerup rides along as the message's object.
                R.Set(pickup, "m_messageParams", new MsgParams { m_object = pu.gameObject, m_float = 0f });
                R.Set(pickup, "m_spawnOnCollect", collectFx);
                R.Set(pickup, "m_canHeroCollect", true); R.Set(pickup, "m_canMonsterCollect", false); R.Set(pickup, "m_canGhostCollect", false);
            }
            // The tint inherited from the health potion is disabled so the new art shows in its
            // own colours.
            var tint = go.GetComponent<ColorTinter>();
            if (tint != null) tint.enabled = false;
            return go;
        }

        /// <summary>Drop one of the items as a collectible, building its pickup the first time.</summary>
        public static GameObject DropPickup(string id, Vector3 pos) {
            // Cache hits skip all building; a cached entry that has been destroyed or set to null
            // is rebuilt as if it were missing.
            GameObject src;
            // A null id also lands in this branch, where Get returns null, so it is logged as a
            // missing item and null is returned.
            if (id == null || !s_pickups.TryGetValue(id, out src) || src == null) {
                Powerup pu = Get(id); var def = Items.Find(d => d.id == id);
                if (pu == null || def == null) { Plugin.Log.LogWarning("ItemPack3: no item " + id + " to drop"); return null; }
                // The pickup uses the icon sheet minus its "Bubble" suffix: "IconPetFerretBubble"
                // has 19 characters, and cutting the last 6 leaves "IconPetFerret". Names without
                // the suffix are used as they are.
                string key = def.bubbleArt != null && def.bubbleArt.EndsWith("Bubble") ? def.bubbleArt.Substring(0, def.bubbleArt.Length - 6) : def.bubbleArt;
                src = BuildPickup(id, pu, key, KeyCollect, "Idle");
                if (src == null) return null;
                // Only a successfully built template is cached, so a failed build is tried again
                // on the next drop.
                s_pickups[id] = src;
            }
            // Spawns from the cached template at the given x and y on depth 0 with a random turn
            // of 0 to 360 degrees; any exception is logged and turned into a null result.
            try { return SystemPool.Spawn(src, new Vector3(pos.x, pos.y, 0.0f), Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 360f))); }
            catch (Exception e) { Plugin.Log.LogWarning("ItemPack3 drop " + id + ": " + e.Message); return null; }
        }

        /// <summary>
        /// Resources.FindObjectsOfTypeAll also returns loaded assets. Requiring an invalid scene
        /// keeps only the SpawnGroup assets, skipping copies that live in a scene, and the first
        /// name match wins.
        /// </summary>
        private static SpawnGroup FindGroup(string name) {
            foreach (var g in Resources.FindObjectsOfTypeAll<SpawnGroup>()) {
                if (g.gameObject.name == name && !g.gameObject.scene.IsValid()) return g;
            }
            return null;
        }


        /// <summary>
        /// Returns a looping clip for the icon, or null when art is null, the sheet is unknown or
        /// it lacks anim, so Build keeps the cloned prefab's icon in those cases.
        /// </summary>
        private static exSpriteAnimClip Icon(string art, string anim) {
            SpriteSheet sheet = art != null ? SpriteSheets.Get(art) : null;
            if (sheet == null || !sheet.Has(anim)) return null;
            return new ClipBuilder(sheet, anim, "Mod" + art + anim).Loop().Build();
        }

        /// <summary>
        /// Clones one item, fills it in and registers it. If the vanilla source is missing it
        /// returns without logging, so the only sign is a null Get and the SelfCheck message.
        /// </summary>
        private static void Build(ItemDef def) {
            GameObject src = FxFactory.Vanilla(def.cloneFrom);
            if (src == null) return;
            GameObject go = MonsterFactory.ClonePrefab(src, "Mod" + def.id);
            var pu = go.GetComponent<Powerup>();
            pu.m_displayName = def.name; pu.m_description = def.description; pu.m_cost = def.cost;
            exSpriteAnimClip bubble = Icon(def.bubbleArt, "Bubble");
            if (bubble != null) R.Set(pu, "m_animPurchasableBubble", bubble);
            exSpriteAnimClip hud = Icon(def.hudArt, "Hud");
            if (hud != null) R.Set(pu, "m_guiIcon", hud);
            // Runs after name, cost and icons are set, so the callback's field writes take
            // precedence, and its keep action publishes the static Powerup field.
            if (def.customize != null) def.customize(go, pu);
            // Stored in both this pack's table and the shared ItemPack.Built table under the same
            // id.
            s_built[def.id] = pu; ItemPack.Built[def.id] = pu;

            // Shop items copy the group's first entry so they inherit its other settings, with the
            // object and a chance of 100 overwritten. Items with an empty group get no shop entry
            // and are marked so bots do not buy them.
            if (!string.IsNullOrEmpty(def.group)) {
                SpawnGroup shop = FindGroup(def.group);
                if (shop != null) {
                    var list = R.Get<List<SpawnItem>>(shop, "m_items");
                    // An empty shop list falls back to a default SpawnItem.
                    SpawnItem template = list.Count > 0 ? list[0] : null;
                    SpawnItem entry = template != null ? R.Clone<SpawnItem>(template) : new SpawnItem();
                    entry.m_object = go; entry.m_chance = 100f;
                    list.Add(entry);
                } else Plugin.Log.LogWarning("Shop group not found: " + def.group);
            } else R.Set(pu, "m_shouldBotPurchase", false);

            Plugin.Log.LogInfo("Item built: " + def.name + " (" + def.cloneFrom + ")");
        }

        /// <summary>
        /// The order matters: effects first because callbacks and pickups read them, then items,
        /// then the pickups that need SkeletonKey and GildedHeart set. Each call appends to the
        /// shop lists, ItemPack.Items and the secrets list again.
        /// </summary>
        public static void Register() {
            // A failure here is logged and loading continues, so items still build with whatever
            // effects were made.
            try { BuildFx(); } catch (Exception e) { Plugin.Log.LogError("Items3 FX failed: " + e); }
            // Each item has its own try, so one failing definition does not stop the rest.
            foreach (var def in Items) {
                try { Build(def); } catch (Exception e) { Plugin.Log.LogError("Item " + def.id + " failed: " + e); }
            }
            // All definitions are added, including any whose build failed.
            ItemPack.Items.AddRange(Items);
            try {
                // Each hidden artifact gets a pickup only if its build set the static field; its
                // collect effect is the matching KeyCollect or HeartCollect object.
                if (SkeletonKey != null) s_pickups["ArtifactSkeletonKey"] = BuildPickup("ArtifactSkeletonKey", SkeletonKey, "FxItem3Key", KeyCollect);
                if (GildedHeart != null) s_pickups["ArtifactGildedHeart"] = BuildPickup("ArtifactGildedHeart", GildedHeart, "FxItem3Heart", HeartCollect);
            } catch (Exception e) { Plugin.Log.LogError("Items3 pickups failed: " + e); }
            // Runs outside any try, so an exception here reaches the caller of Register.
            RegisterSecrets();
        }

        /// <summary>
        /// Secret ids match the item ids, which OnCollect and SelfCheck look up, and the icon
        /// sheets are the bubble art names without "Bubble".
        /// </summary>
        private static void RegisterSecrets() {
            Secrets.Add(new SecretDef { id = "ArtifactSkeletonKey", group = "Items", iconSheet = "IconSkeletonKey",
                name = "Skeleton Key", riddle = "Look for a cracked wall. The key behind it is made of bone.",
                rarity = "Rare: hidden in a wall",
                text = "Found behind a cracked wall. It opens the keyhole with no door." });
            Secrets.Add(new SecretDef { id = "ArtifactGildedHeart", group = "Items", iconSheet = "IconGildedHeart",
                name = "Gilded Heart", riddle = "Take the bone key to the keyhole that has no door.",
                rarity = "Very rare: behind a lock",
                text = "Guarded by the keyhole with no door. Raises every stat and heals you as fights start." });
        }

        /// <summary>Marks a collected secret as found, resets the tally when the Tally Stick is
        /// collected, and passes the collected item on to the hero's perks.</summary>
        internal static void OnCollect(Powerup prefab, PlayerData pd) {
            // Nothing happens when either argument is null.
            if (prefab == null || pd == null) return;
            // Prefabs are matched by reference to the stored static fields, so a copy of the item
            // would not count as found.
            if (prefab == SkeletonKey) Secrets.Found("ArtifactSkeletonKey");
            if (prefab == GildedHeart) Secrets.Found("ArtifactGildedHeart");
            var hero = pd.GameObject;
            var perks = hero != null ? hero.GetComponent<HeroPerks3>() : null;
            // The tally reset happens before the perks are told and runs even when the hero has no
            // HeroPerks3 component.
            if (prefab == TallyStick) HeroPerks3.ResetTally(pd);
            if (perks != null) perks.OnCollect(prefab);
        }

        /// <summary>Reports items, effects, pickups and shop groups that are missing, and any secret
        /// that turns up in a shop group.</summary>
        public static void SelfCheck(Action<string> bad) {
            // An item whose build failed or never ran gives one message each; SelfCheck reports
            // through bad and never throws for a missing piece.
            foreach (var def in Items) if (Get(def.id) == null) bad("items3: " + def.id + " failed to build");
            // Values are typed as object so GameObject templates and StatusOverlayDef indicators
            // can be checked in one loop.
            var fx = new Dictionary<string, object> {
                { "Lute note", LuteNote }, { "bubble", Bubble }, { "duck squeak", DuckSquawk },
                { "firefly hit", FireflyZapHit }, { "ferret", FerretTmpl }, { "firefly", FireflyTmpl },
                { "confetti", Confetti }, { "phoenix burst", PhoenixBurst },
                { "sluggish indicator", IndSluggish }, { "burn indicator", IndBurn }, { "shaky indicator", IndShaky },
                { "party hat", IndHat }, { "key indicator", IndKey }, { "bandage indicator", IndBandage },
                { "wanted mark", IndWanted }, { "heart indicator", IndHeart } };
            // Each missing entry is reported under its readable label.
            foreach (var kv in fx) if (kv.Value == null) bad("items3: " + kv.Key + " missing");
            foreach (var go in Quaff) if (go == null) bad("items3: a potion burst is missing");
            foreach (var go in ChaosRolls) if (go == null) bad("items3: a chaos roll pop is missing");
            foreach (var go in TallyPops) if (go == null) bad("items3: a tally pop is missing");
            GameObject pk;
            // Both hidden artifacts must have a cached pickup from Register; a null cache entry
            // counts as missing.
            if (!s_pickups.TryGetValue("ArtifactSkeletonKey", out pk) || pk == null) bad("items3: Skeleton Key pickup missing");
            if (!s_pickups.TryGetValue("ArtifactGildedHeart", out pk) || pk == null) bad("items3: Gilded Heart pickup missing");
            // A missing group or item list gives one message and skips the secret check for that
            // group.
            foreach (string groupName in new[] { Potions, Artifacts }) {
                SpawnGroup group = FindGroup(groupName);
                var shop = group != null ? R.Get<List<SpawnItem>>(group, "m_items") : null;
                if (shop == null) { bad("items3: shop group " + groupName + " missing"); continue; }
                // A secret must never be sold in a shop.
                Powerup[] secrets = { SkeletonKey, GildedHeart };
                // A null secret is skipped here, since its failed build has already been reported
                // above.
                foreach (Powerup s in secrets)
                    if (s != null && shop.Exists(delegate(SpawnItem i) { return i != null && i.m_object == s.gameObject; }))
                        bad("items3: secret " + s.m_displayName + " is in a shop pool");
            }
            // The secret list is searched by id through Secrets.All.
            if (Secrets.All.Find(delegate(SecretDef e) { return e.id == "ArtifactSkeletonKey"; }) == null) bad("items3: Skeleton Key secret not registered");
        }
    }
}
