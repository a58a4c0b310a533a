using System;
using System.Collections.Generic;
using CrawlFurther.Content.Gods;
using CrawlFurther.Monsters;
using CrawlFurther.Util;
using HarmonyLib;
using UnityEngine;

namespace CrawlFurther.Content.Gods
{
    // A monster whose owner holds one of our custom gods spawns, on death, the death perk
    // of that custom god's perk god and no other god's. The spawn list is swapped for the
    // kill and restored afterwards.
    [HarmonyPatch(typeof(Player), "OnKilled")]
    static class Patch_CustomPerkDeath
    {
        static readonly AccessTools.FieldRef<Player, bool> s_hero = AccessTools.FieldRefAccess<Player, bool>("m_isHero");
        static readonly AccessTools.FieldRef<Player, Player.ePlayerState> s_state = AccessTools.FieldRefAccess<Player, Player.ePlayerState>("m_state");
        static readonly AccessTools.FieldRef<Player, DamageEffectData[]> s_spawn = AccessTools.FieldRefAccess<Player, DamageEffectData[]>("m_spawnOnDeath");

        static void Prefix(Player __instance, out DamageEffectData[] __state)
        {
            __state = null;
            // most games use no custom god: every spawn table is the game's own
            if (!CustomGod.InUse || __instance == null) return;
            try
            {
                if (s_hero(__instance) || s_state(__instance) == Player.ePlayerState.GhostPlayer) return;
                PlayerData owner = CustomPerks.Owner(__instance);
                CustomGod.Record r = owner != null && !owner.IsHero ? CustomGod.Of(owner.GetDeity()) : null;
                if (r == null) return;   // not one of our slot gods: engine spawns stand untouched
                GameObject own = CustomGod.DeathPerk(r.PerkGod);
                HashSet<GameObject> perks = CustomGod.AllDeathPerks;
                DamageEffectData[] d = s_spawn(__instance) ?? new DamageEffectData[0];
                List<DamageEffectData> rebuilt = new List<DamageEffectData>(d.Length + 1);
                bool touched = false, haveOwn = false;
                // Strip every other god's death perk and make sure the owner's perk god's
                // one is in the list.
                foreach (DamageEffectData e in d)
                {
                    GameObject g = e != null ? e.m_object : null;
                    if (g != null && perks.Contains(g) && g != own) { touched = true; continue; }
                    if (g != null && g == own) haveOwn = true;
                    rebuilt.Add(e);
                }
                if (own != null && !haveOwn)
                {
                    rebuilt.Add(Data(__instance, own));
                    touched = true;
                }
                if (!touched) return;
                __state = d;
                s_spawn(__instance) = rebuilt.ToArray();
            }
            catch (Exception e) { CustomPerks.Warn("death", e); }
        }

        static void Postfix(Player __instance, DamageEffectData[] __state)
        {
            if (__state != null && __instance != null) s_spawn(__instance) = __state;
        }

        static readonly Dictionary<string, DamageEffectData> s_data = new Dictionary<string, DamageEffectData>();
        static DamageEffectData Data(Player p, GameObject fx)
        {
            string key = ModUtil.PrefabName(p.gameObject) + "|" + fx.name;
            DamageEffectData d;
            if (s_data.TryGetValue(key, out d)) return d;
            exSprite sprite = p.GetComponent<exSprite>();
            float lift = sprite != null ? sprite.offset.y + 2f : 0f;
            Vector2 node = R.Get<Vector2>(p, "m_attackSpawnNode");
            d = new DamageEffectData
            {
                m_object = fx, m_attach = false, m_destroyOnAnimEnd = false,
                m_offsetX = new MinMaxRange(0f), m_offsetY = new MinMaxRange(lift - node.y),
                m_angle = new MinMaxRange(0f), m_scaleX = new MinMaxRange(1f),
                m_scaleY = new MinMaxRange(1f), m_spawnDelay = new MinMaxRange(0f)
            };
            s_data[key] = d;
            return d;
        }
    }

    // Umbrael's echo stays off for monsters whose owner's custom god carries another god's perk.
    [HarmonyPatch(typeof(ModMonster), "QueueEcho")]
    static class Patch_CustomPerkNoEcho
    {
        static bool Prefix(ModMonster __instance)
        {
            if (!CustomGod.InUse) return true;
            try { return !CustomGod.PerkSwappedAway(__instance.GetComponent<Player>(), "Umbrael"); }
            // unreadable state keeps the game's verdict and must never break the hero's turn
            catch { return true; }
        }
    }

    // Jinx's wild card stays off for monsters whose owner's custom god carries another god's perk.
    [HarmonyPatch(typeof(Content.Gods.Jinx.JinxMonster), "ModWildCard")]
    static class Patch_CustomPerkNoWildCard
    {
        static bool Prefix(Content.Gods.Jinx.JinxMonster __instance)
        {
            if (!CustomGod.InUse) return true;
            try { return !CustomGod.PerkSwappedAway(__instance.GetComponent<Player>(), "Jinx"); }
            // unreadable state keeps the game's verdict and must never break the hero's turn
            catch { return true; }
        }
    }
}
