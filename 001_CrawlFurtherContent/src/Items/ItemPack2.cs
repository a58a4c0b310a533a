/*
 * Builds the hero-side effect prefabs for a set of spells and artifacts, then defines those items
 * and registers them. BuildFx clones monster and god effect templates, restyles them with item
 * art, sets their damage, status and motion, and adds spawn hooks for per-instance setup. Each
 * item's customize callback then edits the powerup cloned from its cloneFrom item: it swaps these
 * prefabs into the private damage-effect lists, or replaces the modifier list and stores the
 * powerup in a static field. The callbacks read the static prefab fields only when they run, and
 * Register builds the effects before it registers any item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using HarmonyLib;
using CrawlFurther.Art;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using CrawlFurther.Content.Gods.Vhorrul;
using CrawlFurther.Content.Gods.BelMora;
using CrawlFurther.Content.Gods.Sylvene;
using CrawlFurther.Content.Gods.Umbrael;
using CrawlFurther.Content.Gods.Ossivar;
using CrawlFurther.Content.Gods.Jinx;

namespace CrawlFurther.Content.Items
{
    public static class ItemPack2
    {
        /// <summary>
        /// Each field is filled by its artifact's Passive keep callback with the powerup that was
        /// customized. It stays null until that artifact's customize callback has run.
        /// </summary>
        public static Powerup EmberHeart, VenomGland, RimeRing, LeechSeed, LuckyDie,
            AshHourglass, GlassMask, BarnacleShell, Tidecaller, BrineFlask, JestersBell,
            JokersWild, MarionetteCross;

        /// <summary>
        /// Filled by BuildFx and BuildVisuals. A field stays null when its source template or
        /// sprite sheet is missing, or when BuildFx threw before reaching it.
        /// </summary>
        public static GameObject HeroWax, HeroBrine, HeroWave, HeroSporeBomb, HeroWildCard,
            HeroDie, HeroStrings, ShardNova, SwapToken, TideBurst, HeroCandleBolt, HeroSpikes,
            HeroSkull, HeroLantern, HeroBellToll, HeroRoots, HeroWaxFire, HeroUndertowBrine,
            HeroSporeBurst, SwapFlash, ShadowEcho, ChainJumpFlash, EmberProc, VenomProc,
            RimeProc, LeechHeal, BrineRegen, BarnacleLoop, LuckyDodge, JesterCrit, JokerFlip,
            MarionetteTug, HourglassTurn, GlassCrack, EmberPop, WickPop;

        /// <summary>
        /// Indexed in the curse order Fire, Poison, Frost, Daze built in BuildVisuals. The Wild
        /// Card spawn hook picks an entry by the status's index in ChanceFx.Curses, so the two
        /// orders must match.
        /// </summary>
        public static GameObject[] CurseBursts = new GameObject[4];
        /// <summary>
        /// Entry i-1 holds the visual for a roll of i, so a roll of 6 uses index 5.
        /// </summary>
        public static GameObject[] DieRolls = new GameObject[6];
        /// <summary>
        /// Per-curse flight clips for the Wild Card, in the same order as CurseBursts.
        /// </summary>
        public static exSpriteAnimClip[] CardClips = new exSpriteAnimClip[4];
        /// <summary>
        /// Filled in the suit order Hearts, Spades, Diamonds, Clubs.
        /// </summary>
        public static exSpriteAnimClip[] JokerSuits = new exSpriteAnimClip[4];

        // Damage-effect objects live directly in the private m_specialAttackDamageEffects list.
        private static List<DamageEffectData> Special(Powerup pu)
        { return R.Get<List<DamageEffectData>>(pu, "m_specialAttackDamageEffects"); }

        /// <summary>
        /// Returns the m_effects list untyped; callers cast each entry to DamageEffectData and skip
        /// any entry that isn't one.
        /// </summary>
        private static IList Effects(Powerup pu)
        { return R.Get<IList>(pu, "m_effects"); }

        private static void AllSpecial(Powerup pu, GameObject fx) // swap every object
        {
            // A null fx leaves every entry alone, so the spell keeps the objects of the powerup it
            // was cloned from.
            if (fx == null) return;
            foreach (DamageEffectData d in Special(pu))
                d.m_object = fx;
        }

        /// <summary>
        /// Replaces only the first damage-effect entry. Later entries keep their cloned objects.
        /// </summary>
        private static void FirstSpecial(Powerup pu, GameObject fx, bool atHero = false)
        {
            List<DamageEffectData> ds = Special(pu);
            // With an empty list or a null fx nothing changes, including the offsets.
            if (ds.Count == 0 || fx == null) return;
            ds[0].m_object = fx;
            // A zero range on both axes removes any random offset, so the object appears at the
            // spawn point itself instead of beside it.
            if (atHero) { ds[0].m_offsetX = new MinMaxRange(0f); ds[0].m_offsetY = new MinMaxRange(0f); }
        }

        /// <summary>
        /// Builds a multiplying modifier at priority 0. A value of 0.75 multiplies the stat by
        /// three quarters, so 4 becomes 3.
        /// </summary>
        private static PlayerModifier Mul(PlayerModifier.eType t, float v)
        { return new PlayerModifier { m_modify = t, m_type = ValueModifier.eModifierType.MULTIPLY, m_value = v, m_priority = 0 }; }

        /// <summary>
        /// Returns a customize callback for artifacts. It replaces m_modifiers with a new list
        /// built from mods, so the cloned artifact's own modifiers are dropped even when mods is
        /// empty. It then hands the powerup to keep.
        /// </summary>
        private static Action<GameObject, Powerup> Passive(Action<Powerup> keep, params PlayerModifier[] mods)
        {
            return (go, pu) =>
            {
                // A new list each time, so two customized powerups never share one modifier list.
                R.Set(pu, "m_modifiers", new List<PlayerModifier>(mods));
                if (keep != null) keep(pu);
            };
        }

        /// <summary>
        /// Forwards to the ItemPack helper of the same name, so both packs build these the same
        /// way.
        /// </summary>
        private static GameObject HeroDropper(string name, GameObject trail, float trailDist,
            float life, float speed, string art = null)
        { return ItemPack.HeroDropper(name, trail, trailDist, life, speed, art); }

        /// <summary>
        /// Forwards to the ItemPack helper of the same name.
        /// </summary>
        private static GameObject Dressed(GameObject template, string name, string sheet,
            string anim, float damageMult = 1f)
        { return ItemPack.Dressed(template, name, sheet, anim, damageMult); }

        /// <summary>
        /// Creates the one-shot visuals, clips and curse and die tables. BuildFx calls it first,
        /// because later steps use EmberPop as the Ember Volley puff and the Wild Card and die
        /// spawn hooks read the tables.
        /// </summary>
        private static void BuildVisuals()
        {
            EmberProc = ItemArt.Visual("ModItemEmberHeartProc", "FxItemEmberHeart", "Proc");
            VenomProc = ItemArt.Visual("ModItemVenomGlandProc", "FxItemVenomGland", "Proc");
            RimeProc = ItemArt.Visual("ModItemRimeRingProc", "FxItemRimeRing", "Proc");
            LeechHeal = ItemArt.Visual("ModItemLeechSeedHeal", "FxItemLeechSeed", "Heal");
            BrineRegen = ItemArt.Visual("ModItemBrineFlaskRegen", "FxItemBrineFlask", "Regen");

            SpriteSheet soak = SpriteSheets.Get("FxItemBarnacle"); // one-shot, then it settles
            // Built only when the sheet exists and has both clips; otherwise BarnacleLoop stays
            // null.
            if (soak != null && soak.Has("On") && soak.Has("Loop"))
            {
                // The clip plays "On" once and then continues into "Loop".
                BarnacleLoop = FxFactory.Visual("ModItemBarnacleShell", soak,
                    new ClipBuilder(soak, "On", "ModItemBarnacleShellClip").Once().Then("Loop", 400).Build(), false);
                ItemArt.Place(BarnacleLoop, "FxItemBarnacle");
            }

            LuckyDodge = ItemArt.Visual("ModItemLuckyDieDodge", "FxItemLuckyDie", "Dodge");
            JesterCrit = ItemArt.Visual("ModItemJesterCrit", "FxItemJesterCrit", "Crit");
            JokerFlip = ItemArt.Visual("ModItemJokerFlip", "FxItemJokerFlip", "Flip");
            string[] suits = { "Hearts", "Spades", "Diamonds", "Clubs" };
            // The final false is passed through to ItemArt.Clip for every suit clip.
            for (int i = 0; i < 4; i++) JokerSuits[i] = ItemArt.Clip("FxItemJokerFlip", suits[i], false);
            MarionetteTug = ItemArt.Visual("ModItemMarionetteTug", "FxItemMarionetteTug", "Tug");

            HourglassTurn = ItemArt.Visual("ModItemHourglassTurn", "FxItemHourglass", "Proc");
            GlassCrack = ItemArt.Visual("ModItemGlassMaskCrack", "FxItemGlassMask", "Crack");
            ShadowEcho = ItemArt.Visual("ModItemShadowEcho", "FxItemShadowEcho", "Echo");
            SwapFlash = ItemArt.Visual("ModItemSwapFlash", "FxItemShadowSwap", "Flash");
            ChainJumpFlash = ItemArt.Visual("ModItemChainJump", "FxItemChainSpark", "Hit");
            EmberPop = ItemArt.Visual("ModItemEmberPop", "FxItemEmberVolley", "Pop");
            WickPop = ItemArt.Visual("ModItemWickPop", "FxItemWickBolt", "Pop");

            // pre-built so the play-time refill stays out of the hit path
            string[] cn = { "Fire", "Poison", "Frost", "Daze" };
            for (int i = 0; i < 4; i++)
            {
                // Names are built from the curse name, so index 0 gives the visual
                // "ModItemCurseFire" playing "CurseFire", and its card clip is "FlyFire".
                CurseBursts[i] = ItemArt.Visual("ModItemCurse" + cn[i], "FxItemWildCurse", "Curse" + cn[i]);
                CardClips[i] = ItemArt.Clip("FxItemWildCard", "Fly" + cn[i]); // the card's own tumble
            }
            // The loop counts 1 to 6 so the names read "ModItemDieRoll1" to "ModItemDieRoll6",
            // while the array stays zero-based.
            for (int i = 1; i <= 6; i++)
                DieRolls[i - 1] = ItemArt.Visual("ModItemDieRoll" + i, "FxItemDieRoll", "Roll" + i);
        }

        // dress a prefabbed projectile: its own art (optional) and its own hit
        private static void Dress(GameObject inst, exSpriteAnimClip clip, GameObject hitFx)
        {
            // A clip becomes the Effect's default animation, and ItemArt.Ensure sets it on the
            // sprite animation. Without a clip the projectile keeps its current art.
            if (clip != null)
            {
                exSpriteAnimation anim = inst.GetComponent<exSpriteAnimation>();
                Effect fx = inst.GetComponent<Effect>();
                if (fx != null) R.Set(fx, "m_animationDefault", clip);
                ItemArt.Ensure(anim, clip);
            }
            if (hitFx != null) ItemArt.Puffs(inst, hitFx);
            // Runs whether or not a clip or hitFx was given, so every sprite on the instance is
            // reset to white.
            foreach (exSprite sp in inst.GetComponents<exSprite>()) sp.color = Color.white;
        }

        /// <summary>
        /// Builds every hero prefab in dependency order: statuses, visuals, pools, then spells. The
        /// pools must exist before the Undertow wave that leaves them behind. The lantern blast
        /// must exist before the lantern's destroy and contact spawns are redirected to it.
        /// </summary>
        private static void BuildFx()
        {
            // The brine status is shared by both brine pools, the wax pool, the Undertow wave and
            // the lantern orb's damage.
            Status brine = FxFactory.GetStatus("StatusLavaSteveGoo");
            Status dizzy = FxFactory.GetStatus("StatusDizzy");
            BuildVisuals();

            // ---- shared pools that hold status effects -------------------------
            if (VhorrulFx.WaxPuddle != null)
            {
                // The wax pool, the burning wax pool and the spawn hook below are all built only
                // when the wax puddle template exists.
                HeroWax = MonsterFactory.ClonePrefab(VhorrulFx.WaxPuddle, "ModHeroWax");
                FxFactory.SetStatusZone(HeroWax, brine, false, true);
                ItemArt.Wear(HeroWax, "FxItemWaxSlick", "Life");
                HeroWaxFire = Dressed(VhorrulFx.BurningPool, "ModItemWaxFire", "FxItemWaxFire", "Life");
                {
                    // Chains hooks: the clone first runs whatever spawn hook the original wax
                    // puddle has, so its setup still happens. It then marks the puddle as
                    // hero-owned. TryGetValue leaves baseHook null when there is none, and the
                    // null check skips it.
                    Action<GameObject> baseHook;
                    FxFactory.OnSpawn.TryGetValue(VhorrulFx.WaxPuddle, out baseHook);
                    FxFactory.OnSpawn[HeroWax] = i =>
                    {
                        if (baseHook != null) baseHook(i);
                        WaxPuddleFx wax = i.GetComponent<WaxPuddleFx>();
                        if (wax != null) wax.heroOwned = true;
                    };
                }
            }
            if (BelMoraFx.Brine != null)
            {
                // Riptide Dash drops this pool; it is not added to FxFactory.Templates here.
                HeroBrine = MonsterFactory.ClonePrefab(BelMoraFx.Brine, "ModHeroBrine");
                FxFactory.SetStatusZone(HeroBrine, brine, false, true);
                ItemArt.Wear(HeroBrine, "FxItemRiptidePool", "Life");
                // a second brine pool — Undertow leaves this one
                HeroUndertowBrine = MonsterFactory.ClonePrefab(BelMoraFx.Brine, "ModHeroUndertowBrine");
                // Registered in FxFactory.Templates under its name, unlike HeroBrine.
                FxFactory.Templates[HeroUndertowBrine.name] = HeroUndertowBrine;
                FxFactory.SetStatusZone(HeroUndertowBrine, brine, false, true);
                ItemArt.Wear(HeroUndertowBrine, "FxItemUndertowBrine", "Life");
            }
            if (BelMoraFx.Wave != null)
            {
                // Both pools are cloned in the same block, so the HeroBrine fallback matters only
                // if the second clone comes back null. When BelMoraFx.Brine is missing, both are
                // null and the wave leaves no trail.
                HeroWave = MonsterFactory.ClonePrefab(BelMoraFx.Wave, "ModHeroWave");
                FxFactory.SetMotion(HeroWave, 150f, 0f, 0f,
                    HeroUndertowBrine ?? HeroBrine, 26f, 0f, null); // leaves brine behind
                // Brine is also the status of the wave's own hit.
                FxFactory.SetDamage(HeroWave, 0.7f, 0.5f, 2.2f, brine, 0.5f, -1f, true);
                ItemArt.Wear(HeroWave, "FxItemUndertowWave", "Fly", true);
                ItemArt.Puffs(HeroWave, ItemArt.Visual("ModItemUndertowSplash", "FxItemUndertowWave", "Pop"));
            }

            // ---- spells, by purpose --------------------------------------------
            HeroSporeBurst = Dressed(SylveneFx.PodBurst, "ModItemSporeBurst", "FxItemSporeBurst", "Burst");
            // Sylvene's pod, fired like a bomb: it flies once, then bursts where it lands.
            HeroSporeBomb = FxKit.Projectile("ModHeroSporeBomb", "webBall", "FxItemSporePod", "Fly",
                170f, 0.7f, 0.5f, 0.3f, null, 1f, 20f, 8f, false, true);
            if (HeroSporeBomb != null)
            {
                // The same burst object goes to both SetEffect and SetContacts.
                GameObject burst = HeroSporeBurst ?? SylveneFx.PodBurst;
                FxFactory.SetEffect(HeroSporeBomb, false, 0.7f, 0f, 0f, burst, null, null, null, false);
                FxFactory.SetContacts(HeroSporeBomb, true, burst, false);
                ItemArt.Place(HeroSporeBomb, "FxItemSporePod");
            }
            HeroWildCard = FxKit.Projectile("ModHeroWildCard", "DFX_skelMageNewProjectile",
                "FxItemWildCard", "Fly", 230f, 0.9f, 0.8f, 0.4f, null, 1f, 0f, 0f, true, true);
            if (HeroWildCard != null)
            {
                ItemArt.Place(HeroWildCard, "FxItemWildCard");
                // Runs on each spawned card. It gets or adds ChanceFx so a reused instance doesn't
                // gain a second copy.
                FxFactory.OnSpawn[HeroWildCard] = i =>
                {
                    ChanceFx chance = i.GetComponent<ChanceFx>() ?? i.AddComponent<ChanceFx>();
                    chance.randomCurse = true;
                    // Turning the component off and on makes Unity run its OnDisable and OnEnable
                    // again, so the new settings are applied to this spawn.
                    chance.enabled = false; chance.enabled = true;
                    DamageEffect dam = i.GetComponent<DamageEffect>();
                    Status s = dam != null ? R.Get<Status>(dam, "m_status") : null;
                    // The look follows the status the DamageEffect holds after the toggle. A
                    // status that is not in ChanceFx.Curses, or sits past index 3, gives -1 or an
                    // out-of-range index, and the card keeps its default art and hit.
                    int k = ChanceFx.Curses != null && s != null ? Array.IndexOf(ChanceFx.Curses, s) : -1;
                    if (k >= 0 && k < 4) Dress(i, CardClips[k], CurseBursts[k]); // sprite + burst
                };
            }
            HeroDie = FxKit.Projectile("ModHeroDie", "DFX_skelMageNewProjectile",
                "FxItemLoadedDie", "Fly", 200f, 0.9f, 0.4f, 0.6f, null, 1f, 0f, 0f, false, true);
            if (HeroDie != null)
            {
                // The scale is reset to one before the boxes are enlarged 1.3 times on X and Y.
                // Centres scale too, so a 10 by 10 box centred at (2, 0) becomes 13 by 13 centred
                // at (2.6, 0). Z is left as it is.
                HeroDie.transform.localScale = Vector3.one;
                foreach (BoxCollider bx in HeroDie.GetComponents<BoxCollider>())
                {
                    bx.size = new Vector3(bx.size.x * 1.3f, bx.size.y * 1.3f, bx.size.z);
                    bx.center = new Vector3(bx.center.x * 1.3f, bx.center.y * 1.3f, bx.center.z);
                }
                ItemArt.Place(HeroDie, "FxItemLoadedDie");
                // Each thrown die rerolls its damage through ChanceFx, starting from a base of
                // 0.3, then shows the face that was rolled.
                FxFactory.OnSpawn[HeroDie] = i =>
                {
                    ChanceFx chance = i.GetComponent<ChanceFx>() ?? i.AddComponent<ChanceFx>();
                    chance.randomDamage = true; chance.baseDamage = 0.3f;
                    chance.enabled = false; chance.enabled = true;
                    // Clamping keeps the index inside DieRolls: a lastRoll of 0 shows face 1
                    // (DieRolls[0]), and 9 shows face 6.
                    int idx = Mathf.Clamp(chance.lastRoll, 1, 6);
                    Dress(i, null, DieRolls[idx - 1]);
                    // The readout is reused if present. It takes its value from the source, with a
                    // maximum of 6.
                    RollReadout tag = i.GetComponent<RollReadout>() ?? i.AddComponent<RollReadout>();
                    tag.fromSource = true; tag.max = 6;
                    tag.besideHit = true;          // the hit owns the centre now
                };
            }
            // Dizzy is the status these strings carry on hit.
            HeroStrings = FxKit.Projectile("ModHeroStrings", "DFX_skelMageNewProjectile",
                "FxItemPuppetString", "Fly", 220f, 0.75f, 0.5f, 0.1f, dizzy, 0.5f, 0f, 0f, true, false);
            if (HeroStrings != null)
            {
                ItemArt.Place(HeroStrings, "FxItemPuppetString");
                ItemArt.Puffs(HeroStrings, ItemArt.Visual("ModItemStringSnap", "FxItemPuppetString", "Pop"));
            }
            ItemFixes.PierceMonsters(HeroStrings);
            // The shard is dressed at 0.7 damage and given its own pop. ShardNova is an emitter
            // built from this dressed shard.
            GameObject ring = Dressed(UmbraelFx.RingShard, "ModHeroRingShard", "FxItemNovaShard", "Fly", 0.7f);
            ItemArt.Puffs(ring, ItemArt.Visual("ModItemNovaShardPop", "FxItemNovaShard", "Pop"));
            ShardNova = FxKit.Emitter("ModHeroShardNova", ring, 6);
            HeroCandleBolt = Dressed(VhorrulFx.CandleBolt, "ModHeroCandleBolt", "FxItemEmberVolley", "Fly", 0.75f);
            ItemArt.Puffs(HeroCandleBolt, EmberPop);
            HeroSpikes = Dressed(OssivarFx.SpikeBurst, "ModHeroSpikeBurst", "FxItemMarrowSpikes", "Play", 0.7f);
            // Only the spikes that were built get a unit scale and a new collider.
            if (HeroSpikes != null)
            { ItemArt.UnitScale(HeroSpikes); Strike.Collider(HeroSpikes, 52f, 20.8f); }
            HeroSkull = Dressed(OssivarFx.Skull, "ModHeroSkull", "FxItemBoneBoomerang", "Fly", 0.7f);
            ItemArt.Puffs(HeroSkull, ItemArt.Visual("ModItemBoomerangChips", "FxItemBoneBoomerang", "Pop"));
            HeroLantern = Dressed(VhorrulFx.LanternOrb, "ModHeroLanternOrb", "FxItemSoulLantern", "Fly", 0.75f);
            HeroBellToll = Dressed(BelMoraFx.BellToll, "ModHeroBellToll", "FxItemBellToll", "Ring", 0.6f);
            // The root runner is a weakened clone at 0.8.
            HeroRoots = FxKit.Weakened(SylveneFx.RootRunner, "ModHeroRootRunner", 0.8f);
            if (HeroRoots != null)
            { FxFactory.SetContacts(HeroRoots, null, null, true); ItemArt.Runner(HeroRoots, "FxItemRootRunner"); }
            GameObject roots = Dressed(SylveneFx.RootSpike, "ModHeroRootSpike", "FxItemRootSnare", "Play", 0.8f);
            // Only trail references that still point at the original root spike are swapped. Any
            // other trail object on the runner is left as it is.
            if (HeroRoots != null && roots != null)
                foreach (ParticleMotion pm in HeroRoots.GetComponents<ParticleMotion>())
                    if (R.Get<GameObject>(pm, "m_trailObject") == SylveneFx.RootSpike)
                        R.Set(pm, "m_trailObject", roots);
            // A weakened copy of the lantern blast, so the hero's burst deals 0.75 of the
            // original.
            GameObject blast = FxKit.Weakened(VhorrulFx.LanternBlast, "ModHeroLanternBlast", 0.75f);
            if (blast != null)
            {
                // Removes all child objects of the blast.
                FxFactory.StripChildren(blast);           // the ground scorch goes
                ItemArt.Wear(blast, "FxItemSoulBurst", "Burst", false);
            }
            // The orb is rewired only when both the orb and its new blast exist; otherwise it
            // keeps the original blast.
            if (HeroLantern != null && blast != null)
            {
                Effect le = HeroLantern.GetComponent<Effect>();
                // Redirected only if the orb still spawned the original blast on destroy.
                if (le != null && R.Get<GameObject>(le, "m_spawnOnDestroy") == VhorrulFx.LanternBlast)
                    R.Set(le, "m_spawnOnDestroy", blast);
                // Damage for the orb itself, carrying the brine status.
                FxFactory.SetDamage(HeroLantern, 0.3f, 0.5f, 0.2f, brine, 1f, -1f, true, null, true);
                DamageEffect de = HeroLantern.GetComponent<DamageEffect>();
                // wall contacts: only a wall destroys the orb, and it bursts there
                int wallLayer = LayerMask.NameToLayer("Wall");
                if (de != null && de.m_contactData != null)
                    foreach (ContactData cd in de.m_contactData)
                        if (cd != null)
                        {
                            // Checks the layer's bit in the mask. With the wall on layer 9, bit 1
                            // << 9 = 512 must be set in m_layerMask.
                            bool wall = wallLayer >= 0 && (cd.m_layerMask.value & (1 << wallLayer)) != 0;
                            cd.m_destroyOnHit = wall;             // the wall only finishes it
                            cd.m_spawnOnHit = wall ? blast : null; // a close wall bursts it
                        }
                // Clears the DamageEffect's general spawn-on-hit, so only the wall contacts set
                // above spawn the blast.
                if (de != null) de.m_spawnOnHit = null;
            }
            // The token is an inert object; its behaviour comes from SwapTokenFx, which the hook
            // below adds.
            SwapToken = FxKit.Inert("ModHeroSwapToken", "FxItemShadowSwap", "Cast", true);
            ItemArt.Place(SwapToken, "FxItemShadowSwap");
            if (SwapToken != null)
                FxFactory.OnSpawn[SwapToken] = i =>
                {
                    // Added only when absent, so a reused instance never carries two.
                    if (i.GetComponent<SwapTokenFx>() == null) i.AddComponent<SwapTokenFx>();
                };
            // The tide burst is a timed hit. Its collider is then set through Strike.Collider, and
            // its art is placed from the tide-burst sheet.
            TideBurst = FxKit.TimedHit("ModTideBurst", "TrollGroundPoundBigShockwave",
                "FxItemTideBurst", "Ring", 0, 3, 0.3f, 2.4f, null, 1f, 0f, 0.8f, null, false);
            Strike.Collider(TideBurst, 56f, 24f);
            ItemArt.Place(TideBurst, "FxItemTideBurst");
        }

        public static void Register()
        {
            // A failure in BuildFx is logged, not thrown, and items are still registered. Prefab
            // fields not yet built stay null, and AllSpecial and FirstSpecial then leave those
            // spells with their cloned objects.
            try { BuildFx(); } catch (Exception e) { Plugin.Log.LogError("Item FX failed: " + e); }

            // Each item has its own try, so one failing registration is logged with its id and the
            // rest still register.
            foreach (ItemDef def in Items)
                try { ItemRegistry.Register(def); }
                catch (Exception e) { Plugin.Log.LogError("Item " + def.id + " failed: " + e); }
            // All definitions are appended, including any whose registration failed.
            ItemPack.Items.AddRange(Items);
        }

        /// <summary>
        /// The list is built when the class initializes, before BuildFx runs. The callbacks read
        /// the static prefab fields only when invoked, so they see the built effects, or null where
        /// building failed. Each entry copies its cloneFrom item and then applies customize to that
        /// copy.
        /// </summary>
        public static readonly List<ItemDef> Items = new List<ItemDef>
        {
            new ItemDef { id = "SpellEmberVolley", cloneFrom = "SpellFetidDischarge", cost = 45,
                group = "GroupSpellsPurchasable", name = "Ember Volley",
                description = "Fire a fan of flame bolts",
                bubbleArt = "IconEmberVolleyBubble",
                customize = (go, pu) => AllSpecial(pu, HeroCandleBolt) },
            new ItemDef { id = "SpellWaxSlick", cloneFrom = "SpellFetidDischarge", cost = 35,
                group = "GroupSpellsPurchasable", name = "Wax Slick",
                description = "Lay trails of wax that slow monsters",
                bubbleArt = "IconWaxSlickBubble",
                customize = (go, pu) => AllSpecial(pu, HeroDropper("ModHeroWaxRunner", HeroWax, 12f, 0.32f, 150f, "FxItemWaxRunner")) },
            new ItemDef { id = "SpellMarrowSpikes", cloneFrom = "SpellTribalShield", cost = 45,
                group = "GroupSpellsPurchasable", name = "Marrow Spikes",
                description = "Bone spikes erupt in front of you",
                bubbleArt = "IconMarrowSpikesBubble",
                customize = (go, pu) =>
                {
                    // FirstSpecial leaves the first entry alone when HeroSpikes is null, but the
                    // offset below is still set on whatever that entry holds.
                    FirstSpecial(pu, HeroSpikes);
                    // A fixed range of 18 on X places the spikes at that distance instead of at
                    // the cast point.
                    if (Special(pu).Count > 0) Special(pu)[0].m_offsetX = new MinMaxRange(18f); // in front of you
                } },
            new ItemDef { id = "SpellBoneBoomerang", cloneFrom = "SpellCycloneSummon", cost = 40,
                group = "GroupSpellsPurchasable", name = "Bone Boomerang",
                description = "Throw a skull that comes back to you",
                bubbleArt = "IconBoneBoomerangBubble",
                customize = (go, pu) => FirstSpecial(pu, HeroSkull) },
            new ItemDef { id = "SpellSporeBomb", cloneFrom = "SpellCycloneSummon", cost = 35,
                group = "GroupSpellsPurchasable", name = "Spore Bomb",
                description = "Lob a pod that bursts into a poison cloud on impact",
                bubbleArt = "IconSporeBombBubble",
                customize = (go, pu) => FirstSpecial(pu, HeroSporeBomb) },
            new ItemDef { id = "SpellRootSnare", cloneFrom = "SpellCycloneSummon", cost = 40,
                group = "GroupSpellsPurchasable", name = "Root Snare",
                description = "Roots race along the floor and snare monsters",
                bubbleArt = "IconRootSnareBubble",
                customize = (go, pu) => FirstSpecial(pu,  HeroRoots) },
            new ItemDef { id = "SpellShardNova", cloneFrom = "SpellTribalShield", cost = 50,
                group = "GroupSpellsPurchasable", name = "Shard Nova",
                description = "Mirror shards fly out from you in every direction",
                bubbleArt = "IconShardNovaBubble",
                customize = (go, pu) => FirstSpecial(pu, ShardNova, true) },
            new ItemDef { id = "SpellShadowSwap", cloneFrom = "SpellTribalShield", cost = 45,
                group = "GroupSpellsPurchasable", name = "Shadow Swap",
                description = "Swap places with the nearest monster",
                bubbleArt = "IconShadowSwapBubble",
                customize = (go, pu) => FirstSpecial(pu, SwapToken, true) },
            new ItemDef { id = "SpellSoulLantern", cloneFrom = "SpellCycloneSummon", cost = 40,
                group = "GroupSpellsPurchasable", name = "Soul Lantern",
                description = "Throw a lantern that bursts into flame",
                bubbleArt = "IconSoulLanternBubble",
                customize = (go, pu) => FirstSpecial(pu, HeroLantern) },
            new ItemDef { id = "SpellBellToll", cloneFrom = "SpellTribalShield", cost = 50,
                group = "GroupSpellsPurchasable", name = "Bell Toll",
                description = "A shockwave that may stun nearby monsters",
                bubbleArt = "IconBellTollBubble",
                customize = (go, pu) => FirstSpecial(pu, HeroBellToll, true) },
            new ItemDef { id = "SpellUndertow", cloneFrom = "SpellCycloneSummon", cost = 40,
                group = "GroupSpellsPurchasable", name = "Undertow",
                description = "Send a wave that knocks monsters back",
                bubbleArt = "IconUndertowBubble",
                customize = (go, pu) => FirstSpecial(pu, HeroWave) },
            new ItemDef { id = "SpellRiptide", cloneFrom = "SpellHyperdash", cost = 45,
                group = "GroupSpellsPurchasable", name = "Riptide Dash",
                description = "Dash forward, leaving a pool of brine",
                bubbleArt = "IconRiptideBubble",
                customize = (go, pu) => { FirstSpecial(pu, HeroBrine); ItemPack.DashArt(pu, "Riptide", "FxItemRiptideBlur", "FxItemRiptideDrop"); } },
            new ItemDef { id = "SpellWildCard", cloneFrom = "SpellCycloneSummon", cost = 35,
                group = "GroupSpellsPurchasable", name = "Wild Card",
                description = "Throw a card with a random curse",
                bubbleArt = "IconWildCardSpellBubble",
                customize = (go, pu) => FirstSpecial(pu, HeroWildCard) },
            new ItemDef { id = "SpellLoadedDice", cloneFrom = "SpellCycloneSummon", cost = 35,
                group = "GroupSpellsPurchasable", name = "Loaded Dice",
                description = "Throw a die that hits harder the higher it rolls",
                bubbleArt = "IconLoadedDiceBubble",
                customize = (go, pu) => FirstSpecial(pu, HeroDie) },
            new ItemDef { id = "SpellPuppetStrings", cloneFrom = "SpellFetidDischarge", cost = 35,
                group = "GroupSpellsPurchasable", name = "Puppet Strings",
                description = "Fire three piercing strings that may stun",
                bubbleArt = "IconPuppetStringsBubble",
                customize = (go, pu) => AllSpecial(pu, HeroStrings) },

            new ItemDef { id = "ArtifactEmberHeart", cloneFrom = "ArtifactThornOfWrath", cost = 40,
                group = "GroupArtifactsPurchasable", name = "Ember Heart", description = "Hits may set monsters on fire",
                bubbleArt = "IconEmberHeartBubble", hudArt = "IconEmberHeartHud",
                customize = Passive(pu => EmberHeart = pu) },
            new ItemDef { id = "ArtifactVenomGland", cloneFrom = "ArtifactThornOfWrath", cost = 35,
                group = "GroupArtifactsPurchasable", name = "Venom Gland", description = "Hits may poison monsters",
                bubbleArt = "IconVenomGlandBubble", hudArt = "IconVenomGlandHud",
                customize = Passive(pu => VenomGland = pu) },
            new ItemDef { id = "ArtifactRimeRing", cloneFrom = "ArtifactThornOfWrath", cost = 45,
                group = "GroupArtifactsPurchasable", name = "Rime Ring", description = "Hits now and then freeze monsters",
                bubbleArt = "IconRimeRingBubble", hudArt = "IconRimeRingHud",
                customize = Passive(pu => RimeRing = pu) },
            new ItemDef { id = "ArtifactLeechSeed", cloneFrom = "ArtifactThornOfWrath", cost = 40,
                group = "GroupArtifactsPurchasable", name = "Leech Seed", description = "Each monster you kill heals you a little",
                bubbleArt = "IconLeechSeedBubble", hudArt = "IconLeechSeedHud",
                customize = Passive(pu => LeechSeed = pu) },
            new ItemDef { id = "ArtifactThornMail", cloneFrom = "PowerupAcidBlood", cost = 35,
                group = "GroupArtifactsPurchasable", name = "Thorn Mail", description = "Thorns burst from the floor when you are hit",
                bubbleArt = "IconThornMailBubble", hudArt = "IconThornMailHud",
                customize = (go, pu) => {
                    // Reworks the thorn reaction cloned from the acid-blood powerup. Only the
                    // first two entries change, and entries that aren't DamageEffectData are
                    // skipped.
                    IList es = Effects(pu);
                    // If dressing returns null, entry 0 falls back to the raw thorn patch.
                    GameObject thorns = Dressed(SylveneFx.ThornPatch, "ModItemThornMail", "FxItemThornMail", "Life");
                    // Entry 0 spawns the thorns and entry 1 spawns nothing. Neither stays attached
                    // to the hero, so the thorns stay where they burst from the floor.
                    for (int i = 0; i < es.Count && i < 2; i++)
                    { DamageEffectData d = es[i] as DamageEffectData; if (d != null) { d.m_object = i == 0 ? (thorns ?? SylveneFx.ThornPatch) : null; d.m_attach = false; } }
                } },
            new ItemDef { id = "ArtifactSaintsWick", cloneFrom = "ArtifactSpellbookTears", cost = 40,
                group = "GroupArtifactsPurchasable", name = "Saint's Wick", description = "A floating candle shoots flames at your foes",
                bubbleArt = "IconSaintsWickBubble", hudArt = "IconSaintsWickHud",
                customize = (go, pu) => {
                    // A hero copy of the candle bolt, restyled with the wick art and pop, becomes
                    // the follower's shot.
                    GameObject bolt = ItemFixes.HeroCopy(HeroCandleBolt, "ModHeroWickBolt");
                    ItemArt.Wear(bolt, "FxItemWickBolt", "Fly", true); ItemArt.Puffs(bolt, WickPop);
                    // 220 is passed to AimAtMonsters for this bolt.
                    ItemFixes.AimAtMonsters(bolt, 220f);
                    // The candle follower uses the wick token art and fires the bolt built above.
                    // The values 8 and 170 are passed straight to ItemFixes.Follower.
                    ItemFixes.Follower(go, pu, "FxItemTokenWick", 8f, bolt, 170f);
                } },
            new ItemDef { id = "ArtifactLuckyDie", cloneFrom = "ArtifactThornOfWrath", cost = 45,
                group = "GroupArtifactsPurchasable", name = "Lucky Die", description = "Now and then a hit misses you completely",
                bubbleArt = "IconLuckyDieBubble", hudArt = "IconLuckyDieHud",
                customize = Passive(pu => LuckyDie = pu) },
            new ItemDef { id = "ArtifactAshHourglass", cloneFrom = "ArtifactThornOfWrath", cost = 35,
                group = "GroupArtifactsPurchasable", name = "Hourglass of Ash", description = "Spells recharge faster, but you move slower",
                bubbleArt = "IconAshHourglassBubble", hudArt = "IconAshHourglassHud",
                customize = Passive(pu => AshHourglass = pu,
                    Mul(PlayerModifier.eType.cooldown, 0.75f), Mul(PlayerModifier.eType.move, 0.9f)) },
            new ItemDef { id = "ArtifactGlassMask", cloneFrom = "ArtifactThornOfWrath", cost = 40,
                group = "GroupArtifactsPurchasable", name = "Glass Mask", description = "Deal more damage, but take even more",
                bubbleArt = "IconGlassMaskBubble", hudArt = "IconGlassMaskHud",
                customize = Passive(pu => GlassMask = pu,
                    Mul(PlayerModifier.eType.attack, 1.25f), Mul(PlayerModifier.eType.critDamage, 1.25f),
                    Mul(PlayerModifier.eType.baseDamageTaken, 0.74f)) },
            new ItemDef { id = "ArtifactBarnacleShell", cloneFrom = "ArtifactThornOfWrath", cost = 35,
                group = "GroupArtifactsPurchasable", name = "Barnacle Shell", description = "Take less damage while standing still",
                bubbleArt = "IconBarnacleShellBubble", hudArt = "IconBarnacleShellHud",
                customize = Passive(pu => BarnacleShell = pu) },
            new ItemDef { id = "ArtifactTidecaller", cloneFrom = "ArtifactThornOfWrath", cost = 40,
                group = "GroupArtifactsPurchasable", name = "Tidecaller Conch", description = "Waves burst out of you, knocking monsters back",
                bubbleArt = "IconTidecallerBubble", hudArt = "IconTidecallerHud",
                customize = Passive(pu => Tidecaller = pu) },
            new ItemDef { id = "ArtifactBrineFlask", cloneFrom = "ArtifactThornOfWrath", cost = 40,
                group = "GroupArtifactsPurchasable", name = "Brine Flask", description = "Regenerate health when badly hurt",
                bubbleArt = "IconBrineFlaskBubble", hudArt = "IconBrineFlaskHud",
                customize = Passive(pu => BrineFlask = pu) },
            new ItemDef { id = "ArtifactJestersBell", cloneFrom = "ArtifactThornOfWrath", cost = 45,
                group = "GroupArtifactsPurchasable", name = "Jester's Bell", description = "Every few hits strike extra hard",
                bubbleArt = "IconJestersBellBubble", hudArt = "IconJestersBellHud",
                customize = Passive(pu => JestersBell = pu) },
            new ItemDef { id = "ArtifactJokersWild", cloneFrom = "ArtifactThornOfWrath", cost = 35,
                group = "GroupArtifactsPurchasable", name = "Joker's Wild", description = "Kills may grant you a random boon",
                bubbleArt = "IconJokersWildBubble", hudArt = "IconJokersWildHud",
                customize = Passive(pu => JokersWild = pu) },
            new ItemDef { id = "ArtifactMarionetteCross", cloneFrom = "ArtifactThornOfWrath", cost = 40,
                group = "GroupArtifactsPurchasable", name = "Marionette Cross", description = "Monsters that hit you are stunned",
                bubbleArt = "IconMarionetteCrossBubble", hudArt = "IconMarionetteCrossHud",
                customize = Passive(pu => MarionetteCross = pu) }
        };
    }
}
