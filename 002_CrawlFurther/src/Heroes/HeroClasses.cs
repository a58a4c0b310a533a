using System;
using System.Collections.Generic;
using HarmonyLib;
using CrawlFurther.Art;
using UnityEngine;

namespace CrawlFurther.Heroes
{
    // Hero classes, extending the origin choice the game already has: stats,
    // starting gold, a weapon, powerups and modifiers are the origin, completed
    // by a portrait. A class is a row added to HeroClasses.All.
    public static class HeroClasses
    {
        public const string MOD_SOURCE = "modorigin";

        /// Answers for tiered origins: their kind, portrait and resolved definition.
        public static ICustomHeroes CustomHeroes;

        public static readonly List<OriginDef> All = new List<OriginDef>();
        public static readonly Dictionary<int, int> Chosen = new Dictionary<int, int>();
        private static readonly Dictionary<string, exSpriteAnimClip> s_portraits = new Dictionary<string, exSpriteAnimClip>();
        private static readonly Dictionary<string, UnityEngine.Object> s_cache = new Dictionary<string, UnityEngine.Object>();
        private static readonly Dictionary<PlayerGameData, int> s_goldGiven = new Dictionary<PlayerGameData, int>();

        /// <summary>
        /// Adds an origin once per id. Free origins go before the first tiered one,
        /// Silver ones before the first Gold one, everything else at the end.
        /// </summary>
        public static void Register(OriginDef def)
        {
            if (def == null || All.Exists(d => d.id == def.id)) return;
            if (def.tier == Gods.SlotTier.Free)
            {
                int free = All.FindIndex(d => d.tier != Gods.SlotTier.Free);
                All.Insert(free < 0 ? All.Count : free, def);
                return;
            }
            if (def.tier == Gods.SlotTier.Silver)
            {
                int gold = All.FindIndex(d => d.tier == Gods.SlotTier.Gold);
                All.Insert(gold < 0 ? All.Count : gold, def);
                return;
            }
            All.Add(def);
        }

        /// <summary>The number of Free origins.</summary>
        public static int RegularCount
        {
            get { int n = 0; foreach (var d in All) if (d.tier == Gods.SlotTier.Free) n++; return n; }
        }

        /// <summary>How an origin plays for this player: tier slots ask their god; the rest are fixed.</summary>
        public static OriginKind KindFor(OriginDef def, int playerId)
        {
            if (def == null) return OriginKind.Plain;
            if (def.tier == Gods.SlotTier.Free) return def.Kind;
            return CustomHeroes != null ? CustomHeroes.KindOf(playerId, def.tier) : def.Kind;
        }

        /// <summary>The portrait clip for this player: a tiered origin's own portrait first, then the sheet's.</summary>
        public static exSpriteAnimClip PortraitClip(OriginDef def, int playerId)
        {
            if (def == null) return null;
            if (def.tier != Gods.SlotTier.Free && CustomHeroes != null)
            {
                var mine = CustomHeroes.PortraitClip(playerId, def.tier);
                if (mine != null) return mine;
            }
            int slot = HeroLooks.SlotOfId(playerId);
            // Free origins look for a sheet per player slot, falling back to the shared
            // sheet; each clip is built once per sheet id and named after it.
            string id = def.tier == Gods.SlotTier.Free
                ? def.portraitArt + "_P" + (slot + 1)
                : def.portraitArt;
            exSpriteAnimClip cached;
            if (s_portraits.TryGetValue(id, out cached) && cached != null) return cached;
            var sheet = SpriteSheets.Get(id);
            if (sheet == null || !sheet.Has("Idle"))
            {
                sheet = SpriteSheets.Get(def.portraitArt);
                id = def.portraitArt;
            }
            if (sheet == null || !sheet.Has("Idle")) return null;
            var clip = new ClipBuilder(sheet, "Idle", "ModOrigin_" + id).Loop().Build();
            s_portraits[id] = clip;
            return clip;
        }

        /// <summary>
        /// Whether a powerup is a spell, judged by the prefix of its name.
        /// </summary>
        public static bool IsSpellPowerup(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            // vanilla spells, the ArtifactSpellbook books, and ours
            return name.StartsWith("Spell", StringComparison.Ordinal)
                || name.StartsWith("ArtifactSpellbook", StringComparison.Ordinal)
                || name.StartsWith("ModSpell", StringComparison.Ordinal);
        }

        /// <summary>The origin this player picked, or the first one when nobody did.</summary>
        public static OriginDef For(PlayerData pd)
        {
            if (All.Count == 0) return null;
            int i;
            return pd != null && Chosen.TryGetValue(pd.Id, out i) && i >= 0 && i < All.Count
                ? All[i] : All[0];
        }

        public static Weapon FindWeapon(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            // registry weapons by their id, everything else as a prefab
            if (id.StartsWith("ModWeapon", StringComparison.Ordinal))
            {
                Weapon w;
                return Items.ItemRegistry.Weapons.TryGetValue(id.Substring("ModWeapon".Length), out w) ? w : null;
            }
            return FindPrefab<Weapon>(id);
        }

        /// <summary>
        /// A powerup by name: "Mod"-prefixed names come from the item registry,
        /// everything else is looked up as a prefab.
        /// </summary>
        public static Powerup FindSpell(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            if (id.StartsWith("Mod", StringComparison.Ordinal))
            {
                Powerup p;
                return Items.ItemRegistry.Items.TryGetValue(id.Substring("Mod".Length), out p) ? p : null;
            }
            return FindPrefab<Powerup>(id);
        }

        public static T FindPrefab<T>(string name) where T : Component
        {
            UnityEngine.Object cached;
            if (s_cache.TryGetValue(name, out cached) && cached != null)
                return (T)(object)cached;
            foreach (var c in Resources.FindObjectsOfTypeAll<T>())
            {
                if (c.gameObject.name != name) continue;
                if (c.transform.parent != null) continue;
                if (c.gameObject.scene.IsValid()) continue;
                s_cache[name] = c;
                return c;
            }
            FurtherCore.Log.LogWarning("Origin: prefab not found " + name);
            return null;
        }

        public static void Apply(PlayerData pd)
        {
            if (pd == null) return;
            var def = For(pd);
            if (def == null) return;
            // A tiered origin is resolved by its god for this player.
            if (def.tier != Gods.SlotTier.Free && CustomHeroes != null)
            {
                def = CustomHeroes.Resolve(pd.Id, def.tier);
            }
            var gd = pd.GameData;
            // Stats, weapon and gold only for players without a player object or not a hero;
            // modifiers and powerups for everyone.
            bool mine = Util.R.Get<GameObject>(pd, "m_playerObject") == null || !pd.IsHero;
            gd.RemoveModifiers(MOD_SOURCE);
            if (mine)
            {
                var deity = pd.GetDeity();
                SetStat(gd, deity, eHeroStatTypes.Vitality, def.vitality);
                SetStat(gd, deity, eHeroStatTypes.Strength, def.strength);
                SetStat(gd, deity, eHeroStatTypes.Dexterity, def.dexterity);
                if (def.weapon != null)
                {
                    var w = FindWeapon(def.weapon);
                    if (w != null)
                    {
                        var data = new WeaponData();
                        data.Init(w);
                        gd.SetWeaponData(data);
                    }
                }
                int given;
                s_goldGiven.TryGetValue(gd, out given);
                if (gd.StatsGame.GetStat(PlayerStats.eStat.Gold) < given) given = 0;   // a new game cleared the stats
                if (def.gold != given)
                {
                    gd.DebugIncrementLifeStat(PlayerStats.eStat.Gold, def.gold - given);
                    s_goldGiven[gd] = def.gold;
                }
            }
            foreach (var m in def.modifiers) gd.AddBaseModifier(MOD_SOURCE, m);
            foreach (string spellName in def.powerups)
            {
                var sp = spellName.StartsWith("Mod", StringComparison.Ordinal)
                    ? FindSpell(spellName) : FindPrefab<Powerup>(spellName);
                if (sp != null && !gd.HasPowerup(sp)) Powerup.Collect(sp, pd, true, false);
            }
        }

        private static void SetStat(PlayerGameData gd, Deity deity, eHeroStatTypes t, int delta)
        {
            var data = Singleton<Constants>.Get.m_heroStats[(int)t];
            int target = data.m_starting + delta;
            if (deity != null)
                foreach (var m in deity.GetHeroStatModifiers())
                    if (m.m_type == t) target += m.m_amount;
            int current = Mathf.FloorToInt(gd.StatsGame.GetStat(data.m_playerStat));
            if (current != target) gd.IncrementHeroStat(t, target - current);
        }
    }

    // Setting a player's deity applies the player's chosen origin again.
    [HarmonyPatch(typeof(PlayerData), "SetDeity", new Type[] { typeof(Deity) })]
    static class Patch_PlayerDataSetDeity
    {
        static void Postfix(PlayerData __instance)
        {
            try
            {
                HeroClasses.Apply(__instance);
            }
            catch (Exception ex)
            {
                FurtherCore.Log.LogError("Origin apply failed: " + ex);
            }
        }
    }
}
