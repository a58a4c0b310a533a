/*
 * Defines eight purchasable hero items, four spells and four artifacts, as ItemDef entries that
 * the item registry builds from the powerup named in cloneFrom. Each entry's customize callback
 * then rewires the new powerup's effect slots to reskinned copies of god or monster effects.
 * Shared assets are built lazily on first use: the tallow pool and trail, and the plate orbit and
 * break visuals. HeroPerks, on the hero, counts kills into bone plates that absorb hits, and
 * replays damaging spawns as delayed shadow echoes when Hollow Crown is owned. A Harmony postfix
 * on PlayerData.OnKilledPlayer passes hero kills of non-heroes to HeroPerks and HeroPerks2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;
using BepInEx.Logging;
using CrawlFurther.Items;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using CrawlFurther.Content.Gods.Vhorrul;
using CrawlFurther.Content.Gods.Sylvene;
using CrawlFurther.Content.Gods.Umbrael;
namespace CrawlFurther.Content.Items
{
    public static class ItemPack
    {
        /// <summary>
        /// Filled in by the Marrow Flask and Hollow Crown customize callbacks; HeroPerks tests
        /// ownership against these, so Has returns false until those callbacks have run.
        /// </summary>
        public static global::Powerup MarrowFlask, HollowCrown;
        /// <summary>
        /// Cached plate visuals that Plates fills on the first read of any of the four plate
        /// properties.
        /// </summary>
        static GameObject s_marrowOrbit, s_jokerOrbit, s_marrowBreak, s_jokerBreak;
        /// <summary>
        /// Each holds two clips, indexed by shown plate count minus one in HeroPerks.Orbit.
        /// </summary>
        public static global::exSpriteAnimClip[] MarrowOrbitClips, JokerOrbitClips;
        /// <summary>
        /// Plates sets this before building anything, so a build that fails partway is not retried.
        /// </summary>
        static bool s_plates;

        /// <summary>
        /// Returns the same dictionary object that ItemRegistry.Items gives; nothing is built here.
        /// </summary>
        public static Dictionary<string, global::Powerup> Built { get { return ItemRegistry.Items; } }

        /// <summary>
        /// Reads the private special-attack effect list by reflection; callers index it without a
        /// null check.
        /// </summary>
        static List<global::DamageEffectData> SpecialEffects(global::Powerup pu)
        {
            return R.Get<List<global::DamageEffectData>>(pu, "m_specialAttackDamageEffects");
        }
        /// <summary>
        /// Returned as an untyped IList; SetObject casts each entry it touches.
        /// </summary>
        static IList Effects(global::Powerup pu)
        {
            return R.Get<IList>(pu, "m_effects");
        }
        /// <summary>
        /// Does nothing for a null list, an index past the end, a null object or an entry that is
        /// not DamageEffectData.
        /// </summary>
        static void SetObject(IList list, int i, GameObject go)
        {
            if (list == null || i >= list.Count || go == null) return;
            var d = list[i] as global::DamageEffectData;
            if (d != null) d.m_object = go;
        }

        /// <summary>
        /// Returns null when the HeroSlimeDropper template cannot be cloned; otherwise the copy
        /// gets this lifetime and speed and drops the trail object at trailDist spacing, with an
        /// optional art reskin.
        /// </summary>
        public static GameObject HeroDropper(string name, GameObject trail, float trailDist, float life, float speed, string art = null)
        {
            var go = FxFactory.Clone("HeroSlimeDropper", name);
            if (go == null) return null;
            FxFactory.SetEffect(go, false, life, 0f, 0f, null, null, null, null, true);
            FxFactory.SetMotion(go, speed, 0f, 0f, trail, trailDist, 0f, true, -1f, true, -1f);
            FxFactory.SetContacts(go, null, null, true);
            if (art != null) ItemArt.Runner(go, art);
            return go;
        }
        /// <summary>
        /// Makes a hero copy of the template with the damage multiplier, then puts the sheet and
        /// animation on it.
        /// </summary>
        public static GameObject Dressed(GameObject template, string name, string sheet, string anim, float damageMult = 1f)
        {
            return ItemArt.Wear(ItemFixes.HeroCopy(template, name, damageMult), sheet, anim);
        }

        /// <summary>
        /// Replaces special slot 1 (blur) and slot 2 (dropper) with reskinned clones registered in
        /// FxFactory.Templates; slots that are missing or empty stay as they are.
        /// </summary>
        public static void DashArt(global::Powerup pu, string id, string blurSheet, string dropSheet)
        {
            var sp = SpecialEffects(pu);
            if (sp.Count > 1 && sp[1].m_object != null)
            {
                // For id "MirrorStep" this clone is named "ModItemMirrorStepBlur".
                var blur = MonsterFactory.ClonePrefab(sp[1].m_object, "ModItem" + id + "Blur");
                FxFactory.Templates[blur.name] = blur;
                ItemArt.Wear(blur, blurSheet, "Play");
                sp[1].m_object = blur;
            }
            if (sp.Count > 2 && sp[2].m_object != null)
            {
                var drop = MonsterFactory.ClonePrefab(sp[2].m_object, "ModItem" + id + "Dropper");
                FxFactory.Templates[drop.name] = drop;
                var bit = ItemArt.Visual("ModItem" + id + "Bit", dropSheet, "Play", false);
                // Only motions that already drop a trail get the new bit, so trail-less motions
                // stay trail-less.
                foreach (var m in drop.GetComponents<global::ParticleMotion>())
                    if (R.Get<GameObject>(m, "m_trailObject") != null) R.Set(m, "m_trailObject", bit);
                sp[2].m_object = drop;
            }
        }

        // --------------- plate FX ---------------

        public static GameObject MarrowOrbit { get { Plates(); return s_marrowOrbit; } }
        public static GameObject JokerOrbit { get { Plates(); return s_jokerOrbit; } }
        public static GameObject MarrowBreak { get { Plates(); return s_marrowBreak; } }
        public static GameObject JokerBreak { get { Plates(); return s_jokerBreak; } }

        /// <summary>
        /// Builds two looping orbit visuals, two one-shot break visuals and, per plate type, clips
        /// for one and two plates.
        /// </summary>
        static void Plates()
        {
            if (s_plates) return;
            s_plates = true;
            s_marrowOrbit = ItemArt.Visual("ModItemMarrowPlates", "FxItemMarrowPlate", "Orbit1", true);
            s_jokerOrbit = ItemArt.Visual("ModItemJokerPlates", "FxItemJokerShield", "Orbit1", true);
            s_marrowBreak = ItemArt.Visual("ModItemMarrowPlateBreak", "FxItemMarrowPlate", "Break", false);
            s_jokerBreak = ItemArt.Visual("ModItemJokerPlateBreak", "FxItemJokerShield", "Break", false);
            MarrowOrbitClips = new[] { ItemArt.Clip("FxItemMarrowPlate", "Orbit1", true), ItemArt.Clip("FxItemMarrowPlate", "Orbit2", true) };
            JokerOrbitClips = new[] { ItemArt.Clip("FxItemJokerShield", "Orbit1", true), ItemArt.Clip("FxItemJokerShield", "Orbit2", true) };
            // Only the orbit visuals get this SetEffect call, and null ones are skipped.
            foreach (var fx in new[] { s_marrowOrbit, s_jokerOrbit })
                if (fx != null) FxFactory.SetEffect(fx, false, 0f, 0f, 0f, null, null, true, null, false);
        }

        static void ReskinToken(GameObject go, string art)
        {
            ItemFixes.TokenClips(go, art);
        }

        // --------------- shared tallow ---------------

        public static GameObject HeroTallow, HeroTallowTrail;

        /// <summary>
        /// Builds the hero tallow pool from the burning pool and a trail that drops it; it returns
        /// early when a source is missing, and Votive Candle then falls back to the originals.
        /// </summary>
        static void BuildTallow()
        {
            // Once the pool exists this returns at once, so a trail that failed to build is never
            // tried again.
            if (HeroTallow != null) return;
            var fire = VhorrulFx.BurningPool;
            if (fire == null) return;
            HeroTallow = Dressed(fire, "ModHeroTallowPool", "FxItemVotive", "Life");
            var eff = HeroTallow.GetComponent<global::DamageEffect>();
            // Only applied when the copy carries a DamageEffect.
            if (eff != null) R.Set(eff, "m_statusChance", 1f);
            var wick = VhorrulFx.WickTrail;
            if (wick == null) return;
            HeroTallowTrail = ItemFixes.HeroCopy(wick, "ModHeroTallowTrail");
            // Repoints trail motions that drop the burning pool so they drop the hero tallow
            // instead.
            foreach (var m in HeroTallowTrail.GetComponents<global::ParticleMotion>())
                if (R.Get<GameObject>(m, "m_trailObject") == VhorrulFx.BurningPool)
                    R.Set(m, "m_trailObject", HeroTallow);
        }

        /// <summary>
        /// Public entry to the private ReskinToken.
        /// </summary>
        public static void ReskinTokenPublic(GameObject go, string art)
        {
            ReskinToken(go, art);
        }

        /// <summary>
        /// Each customize callback receives the new item's GameObject and Powerup and rewires its
        /// effect objects.
        /// </summary>
        public static readonly List<ItemDef> Items = new List<ItemDef>
        {
            new ItemDef
            {
                id = "SpellWickwalk",
                cloneFrom = "SpellFetidDischarge",
                cost = 35f, group = "GroupSpellsPurchasable",
                name = "Wickwalk",
                description = "Fling wax runners that leave a trail of fire",
                bubbleArt = "IconItemWickwalkBubble",
                customize = (go, pu) =>
                {
                    // If this dressing fails, the runner below drops the plain burning pool.
                    var pool = Dressed(VhorrulFx.BurningPool, "ModItemWickFire", "FxItemWickFire", "Life");
                    // Runners drop a pool every 11 distance units, live .32 and move at speed 150.
                    var runner = HeroDropper("ModHeroWickRunner", pool ?? VhorrulFx.BurningPool, 11f, .32f, 150f, "FxItemWickRunner");
                    var sp = SpecialEffects(pu);
                    // Every special-attack slot fires the same runner.
                    for (int i = 0; i < sp.Count; i++) sp[i].m_object = runner;
                },
            },

            new ItemDef
            {
                id = "ArtifactVotiveCandle",
                cloneFrom = "PowerupAcidBlood",
                cost = 40f, group = "GroupArtifactsPurchasable",
                name = "Votive Candle",
                description = "Spill burning tallow when you are hit",
                bubbleArt = "IconItemVotiveBubble",
                hudArt = "IconVotiveCandleHud",
                customize = (go, pu) =>
                {
                    // Costs nothing after the first successful build.
                    BuildTallow();
                    var fx = Effects(pu);
                    // Slot 0 takes the trail and slot 1 the pool, each falling back to the
                    // original effect when the hero copy is null.
                    SetObject(fx, 0, HeroTallowTrail ?? VhorrulFx.WickTrail);
                    SetObject(fx, 1, HeroTallow ?? VhorrulFx.BurningPool);
                },
            },

            new ItemDef
            {
                id = "SpellGraveCall",
                cloneFrom = "SpellCycloneSummon",
                cost = 40f, group = "GroupSpellsPurchasable",
                name = "Grave Call",
                description = "Hurl a piercing bone spear",
                bubbleArt = "IconGraveCallBubble",
                customize = (go, pu) =>
                {
                    var spear = FxKit.Projectile("ModHeroSpineSpear", "DFX_skelMageNewProjectile", "FxItemGraveSpear", "Fly", 270f, .8f, 1.5f, 1f, null, 1f, 0f, 0f, true, false);
                    if (spear != null)
                    {
                        // Applied only when the projectile was created.
                        FxFactory.SetDamage(spear, 1.1f, .3f, 1f, null, -1f, -1f, true, null, true);
                        ItemArt.Place(spear, "FxItemGraveSpear");
                        ItemArt.Puffs(spear, ItemArt.Visual("ModItemGraveChips", "FxItemGraveSpear", "Pop", false));
                    }
                    // Called even when spear is null.
                    ItemFixes.PierceMonsters(spear);
                    var sp = SpecialEffects(pu);
                    // The spear spawns at a Y offset of 8.
                    if (sp.Count > 0) { sp[0].m_object = spear; sp[0].m_offsetY = new global::MinMaxRange(8f); }
                },
            },

            new ItemDef
            {
                id = "ArtifactMarrowFlask",
                cloneFrom = "ArtifactThornOfWrath",
                cost = 45f, group = "GroupArtifactsPurchasable",
                name = "Marrow Flask",
                description = "Kills grow bone plates that block hits",
                bubbleArt = "IconMarrowFlaskBubble",
                hudArt = "IconMarrowFlaskHud",
                customize = (go, pu) =>
                {
                    // An empty modifier list replaces the inherited modifiers, so the item's
                    // effect comes only from HeroPerks, found through MarrowFlask.
                    R.Set(pu, "m_modifiers", new List<global::PlayerModifier>());
                    MarrowFlask = pu;
                }
            },

            new ItemDef
            {
                id = "SpellThornwall",
                cloneFrom = "SpellTribalShield",
                cost = 30f, group = "GroupSpellsPurchasable",
                name = "Thornwall",
                description = "Plant a line of thorns that make monsters bleed",
                bubbleArt = "IconThornwallBubble",
                customize = (go, pu) =>
                {
                    // On failure the sower drops the plain thorn patch.
                    var thorn = Dressed(SylveneFx.ThornPatch, "ModItemThornwall", "FxItemThornwall", "Life");
                    var runner = HeroDropper("ModHeroThornSower", thorn ?? SylveneFx.ThornPatch, 12f, .3f, 160f, "FxItemThornRunner");
                    var sp = SpecialEffects(pu);
                    if (sp.Count > 0) sp[0].m_object = runner;
                },
            },

            new ItemDef
            {
                id = "ArtifactRottingApple",
                cloneFrom = "ArtifactSpellbookTears",
                cost = 35f, group = "GroupArtifactsPurchasable",
                name = "Rotting Apple",
                description = "A floating apple sends poisonous maggots at your foes",
                bubbleArt = "IconRottingAppleBubble",
                hudArt = "IconRottingAppleHud",
                customize = (go, pu) =>
                {
                    // The maggot copy deals .8 of the original damage.
                    var bite = ItemFixes.HeroCopy(SylveneFx.Maggots, "ModHeroMaggotSwarm", .8f);
                    if (bite != null)
                    {
                        ItemArt.Wear(bite, "FxItemMaggots", "Fly", true);
                        ItemArt.Puffs(bite, ItemArt.Visual("ModItemMaggotBite", "FxItemMaggots", "Pop", false));
                        // Sets speed 45, with 170 and 75 in the next two motion slots and 50 in
                        // the trail spacing slot.
                        FxFactory.SetMotion(bite, 45f, 170f, 75f, null, 50f, 0f, null, -1f, true, -1f);
                        var sound = bite.GetComponent<global::AudioCueSource>();
                        // Clears the spawn sound on the copy.
                        if (sound != null) R.Set(sound, "m_playOnSpawn", null);
                        // Aiming and seeking both use a range of 220.
                        ItemFixes.AimAtMonsters(bite, 220f);
                        ItemFixes.SeekMonsters(bite, 220f);
                    }
                    // Runs even when bite is null.
                    ItemFixes.Follower(go, pu, "FxItemTokenApple", 9f, bite, 170f);
                },
            },

            new ItemDef
            {
                id = "SpellMirrorStep",
                cloneFrom = "SpellHyperdash",
                cost = 50f, group = "GroupSpellsPurchasable",
                name = "Mirror Step",
                description = "Dash forward, shattering the floor behind you",
                bubbleArt = "IconMirrorStepBubble",
                customize = (go, pu) =>
                {
                    var sp = SpecialEffects(pu);
                    // Slot 0 takes the shatter burst, or the original decoy burst if dressing
                    // failed; DashArt then reskins slots 1 and 2.
                    var burst = Dressed(UmbraelFx.DecoyBurst, "ModItemMirrorShatter", "FxItemMirrorShatter", "Shatter");
                    if (sp.Count > 0) sp[0].m_object = burst ?? UmbraelFx.DecoyBurst;
                    DashArt(pu, "MirrorStep", "FxItemMirrorBlur", "FxItemMirrorGlint");
                },
            },

            new ItemDef
            {
                id = "ArtifactHollowCrown",
                cloneFrom = "ArtifactThornOfWrath",
                cost = 70f, group = "GroupArtifactsPurchasable",
                name = "Hollow Crown",
                description = "Your shadow repeats your blows",
                bubbleArt = "IconHollowCrownBubble",
                hudArt = "IconHollowCrownHud",
                customize = (go, pu) =>
                {
                    // As with Marrow Flask, inherited modifiers are dropped and HeroPerks drives
                    // the effect through HollowCrown.
                    R.Set(pu, "m_modifiers", new List<global::PlayerModifier>());
                    HollowCrown = pu;
                }
            },
        };

        /// <summary>
        /// Each registration sits in its own try, so a failing item is logged and the rest still
        /// register.
        /// </summary>
        public static void Register()
        {
            foreach (var item in Items)
            {
                try { ItemRegistry.Register(item); }
                catch (Exception e) { Plugin.Log.LogError("Item " + item.id + " failed: " + e); }
            }
        }
    }

    // --------------- the heroes' own rewards ---------------

    public class HeroPerks : MonoBehaviour
    {
        /// <summary>
        /// Total plates; cardPlates is the part of this total added by AddPlate, and the rest are
        /// bone plates.
        /// </summary>
        public int plates;
        int m_kills;
        GameObject m_plateFx;
        GameObject m_cardFx;
        /// <summary>
        /// -1 means no clip applied yet, which makes Orbit set one.
        /// </summary>
        int m_shownBone = -1, m_shownCard = -1;
        public int cardPlates;
        global::Player m_player;

        void Awake() { m_player = GetComponent<global::Player>(); }
        /// <summary>
        /// Every enable starts from zero, and UpdatePlateFx then despawns any orbit visuals.
        /// </summary>
        void OnEnable() { plates = 0; cardPlates = 0; m_kills = 0; UpdatePlateFx(); }

        global::PlayerData Data
        {
            get { return m_player != null ? m_player.GetPlayerData() : null; }
        }

        /// <summary>
        /// False when any part is null or the powerup is not owned.
        /// </summary>
        public static bool Has(global::PlayerData pd, global::Powerup pu)
        {
            return pd != null && pu != null && pd.GameData != null && pd.GameData.HasPowerup(pu);
        }

        /// <summary>
        /// A bone plate every fourth kill while Marrow Flask is owned, to a maximum of 2: kills 1–3
        /// add nothing, kill 4 adds one.
        /// </summary>
        public void OnKill()
        {
            if (!Has(Data, ItemPack.MarrowFlask)) return;
            // The counter advances before the cap check, so kills still count while two plates are
            // held.
            if ((++m_kills) % 4 != 0) return;
            if (plates >= 2) return;
            plates++;
            UpdatePlateFx();
        }
        /// <summary>
        /// No ownership check; card plates may raise the total to 3, one above the kill cap.
        /// </summary>
        public void AddPlate()
        {
            if (plates >= 3) return;
            plates++;
            cardPlates++;
            UpdatePlateFx();
        }

        // Returns true if a plate took the blow instead.
        public bool TryBlock()
        {
            // Card plates break first: with plates 3 and cardPlates 1, a hit leaves 2 and 0 and
            // shows the Joker break.
            if (plates <= 0) return false;
            var inc = ItemFixes.Incoming;
            // A null Incoming does not stop the block.
            if (inc != null && inc.m_isDamageFromStatus) return false;  // status damage passes through
            plates--;
            bool card = cardPlates > 0;
            if (card) cardPlates--;
            ItemArt.Pop(card ? ItemPack.JokerBreak : ItemPack.MarrowBreak, (Vector2)transform.position);
            UpdatePlateFx();
            return true;
        }

        void UpdatePlateFx()
        {
            // With plates 3 and cardPlates 1 this shows 2 bone plates and 1 card plate.
            int bone = Mathf.Max(0, plates - cardPlates);
            // The Min keeps the card count within the total.
            int card = Mathf.Min(cardPlates, plates);
            Orbit(ref m_plateFx, ref m_shownBone, bone, ItemPack.MarrowOrbit, ItemPack.MarrowOrbitClips);
            Orbit(ref m_cardFx, ref m_shownCard, card, ItemPack.JokerOrbit, ItemPack.JokerOrbitClips);
        }

        /// <summary>
        /// Spawns the orbit visual as a child just below the hero when first needed, despawns it at
        /// zero, and otherwise switches between the one- and two-plate clips; counts above 2 show
        /// as 2.
        /// </summary>
        void Orbit(ref GameObject fx, ref int shown, int n, GameObject tmpl, global::exSpriteAnimClip[] clips)
        {
            if (n > 0 && fx == null && tmpl != null)
            {
                fx = global::SystemPool.Spawn(tmpl, transform.position + new Vector3(0f, -.5f, 0f));
                if (fx != null) fx.transform.parent = transform;
                // A fresh visual must get its clip, so the shown count is reset.
                shown = -1;
            }
            if (n <= 0)
            {
                if (fx != null) global::SystemPool.Despawn(fx);
                fx = null; shown = -1; return;
            }
            int want = Mathf.Min(n, 2);
            // Stops when the right clip is already showing or there is nothing to change.
            if (fx == null || shown == want || clips == null) return;
            var an = fx.GetComponent<global::exSpriteAnimation>();
            var clip = clips[want - 1];
            ItemArt.Ensure(an, clip, true);
            shown = want;
        }

        /// <summary>
        /// With Hollow Crown, a spawn whose prefab has an enabled DamageEffect with positive damage
        /// is replayed .45 s later at 0.3 damage on top of the original source's modifiers, at most
        /// once per .35 s.
        /// </summary>
        public void TryEcho(GameObject spawned, GameObject prefab)
        {
            if (!Has(Data, ItemPack.HollowCrown)) return;
            // m_lastEcho starts at 0, so no echo can happen before time .35.
            if (Time.time - m_lastEcho < .35f) return;
            var dam = prefab != null ? prefab.GetComponent<global::DamageEffect>() : null;
            if (dam == null || !dam.enabled || R.Get<float>(dam, "m_damage") <= 0f) return;
            // The timestamp moves only when an echo is accepted.
            m_lastEcho = Time.time;
            var mod = new global::ValueModifierStack();
            var src = FxFactory.SourceOf(spawned);
            if (src != null && src.m_damageMod != null)
            {
                var list = R.Get<List<global::ValueModifier>>(src.m_damageMod, "m_modifiers");
                if (list != null) foreach (var m in list) mod.Add(m);
            }
            mod.Add("hollowcrown", global::ValueModifier.eModifierType.MUL, .3f, 100f);
            // Position, rotation and facing are captured now, because spawned may be gone by the
            // time the echo fires; a negative x scale means the hero faces left.
            StartCoroutine(EchoLater(prefab, spawned.transform.position, spawned.transform.rotation, mod, transform.position, transform.lossyScale.x < 0f));
        }

        float m_lastEcho;

        IEnumerator EchoLater(GameObject prefab, Vector3 pos, Quaternion rot, global::ValueModifierStack mod, Vector3 heroAt, bool left)
        {
            // Runs .45 s after TryEcho accepted the echo.
            yield return new WaitForSeconds(.45f);
            // Stops when the prefab or the player is gone.
            if (prefab == null || m_player == null) yield break;
            var puff = ItemArt.Pop(ItemPack2.ShadowEcho, (Vector2)heroAt);
            if (puff != null && left)
            {
                var sc = puff.transform.localScale;
                // Mirrors the puff for a left-facing hero.
                puff.transform.localScale = new Vector3(-Mathf.Abs(sc.x), sc.y, sc.z);
            }
            // The spawner message is sent between SpawnBegin and SpawnFinalize, so the echo
            // carries this hero's DamageSource and modifier stack before it finishes spawning.
            var go = global::SystemPool.SpawnBegin(prefab, pos, rot);
            if (go == null) yield break;
            go.SendMessage(global::Constants.MSG_SETSPAWNER,
                new global::DamageSource(go, gameObject, Data, -1, -1, mod, false), SendMessageOptions.DontRequireReceiver);
            global::SystemPool.SpawnFinalize(go);
        }
    }

    /// <summary>
    /// Targets the OnKilledPlayer overload that takes a PlayerData and a bool.
    /// </summary>
    [HarmonyPatch(typeof(global::PlayerData), "OnKilledPlayer", new Type[] { typeof(global::PlayerData), typeof(bool) })]
    static class Patch_HeroKill
    {
        static void Postfix(global::PlayerData __instance, global::PlayerData other)
        {
            // Only heroes harvest, and only from kills of non-heroes.
            if (__instance == null || !__instance.IsHero || other == null || other.IsHero) return;
            // Reads the killer's player object by reflection; a missing object skips both perk
            // components.
            var go = R.Get<GameObject>(__instance, "m_playerObject");
            var perks = go != null ? go.GetComponent<HeroPerks>() : null;
            if (perks != null) perks.OnKill();
            // HeroPerks2 gets the same kill notice on its own.
            var b = go != null ? go.GetComponent<HeroPerks2>() : null;
            if (b != null) b.OnKill();
        }
    }
}
