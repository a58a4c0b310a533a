/*
 * Harmony postfixes that pass game events to ObjectKit. They cover room generation, level start,
 * run start, hero change, game completion and a trap being triggered. Hero change and game
 * completion clear bonuses. Failures are logged or swallowed so they can't break the game's own
 * method.
 */
using System;
using UnityEngine;
using HarmonyLib;
using CrawlFurther.Util;

namespace CrawlFurther.Objects
{
    // ---------- spawn a def wherever the level generates its rooms ----------
    [HarmonyPatch(typeof(SystemLevel), "SpawnRoomContent")]
    internal static class Patch_ObjectsRoomContent
    {
        private static void Postfix(SystemLevel __instance, Room room)
        {
            try { ObjectKit.OnRoomContent(__instance, room); }
            catch (Exception e) { FurtherCore.Log.LogError("Objects room spawn failed: " + e); }
        }
    }

    // when a level begins
    [HarmonyPatch(typeof(PlayerData), "OnLevelStart")]
    internal static class Patch_ObjectsLevelStart
    {
        private static void Postfix() { try { ObjectKit.OnFloorStart(); } catch { } }
    }

    // when a fresh run begins
    [HarmonyPatch(typeof(SystemGame), "OnStartGame")]
    internal static class Patch_ObjectsGameStart
    {
        private static void Postfix() { try { ObjectKit.OnGameStart(); } catch { } }
    }

    // a hero change clears the player's bonuses
    [HarmonyPatch(typeof(PlayerData), "OnHeroChange")]
    internal static class Patch_ObjectsHeroChange
    {
        private static void Postfix(PlayerData __instance) { try { ObjectKit.ClearBuffs(__instance); } catch { } }
    }

    [HarmonyPatch(typeof(PlayerData), "OnGameComplete")]
    internal static class Patch_ObjectsGameEnd
    {
        /// <summary>
        /// passes null where the hero-change patch passes the player whose data changed.
        /// </summary>
        private static void Postfix() { try { ObjectKit.ClearBuffs(null); } catch { } }
    }

    // tip when a player triggers a placed one, and report its secret for human players
    [HarmonyPatch(typeof(PropTrap), "OnAction")]
    internal static class Patch_ObjectsTrapEnter
    {
        private static void Postfix(PropTrap __instance, Player actioner, bool __result)
        {
            // runs only when the trap's action succeeded and there is a player behind it.
            if (!__result || actioner == null) return;
            try
            {
                // a trap with no def from ObjectKit gets neither a tip nor a secret.
                var def = ObjectKit.DefOf(__instance.gameObject); if (def == null) return;
                var player = actioner.GetPlayerData();
                ObjectKit.TipOnce(player, def, __instance);
                // the secret is reported only for a non-bot player, and only when the def has one.
                if (!string.IsNullOrEmpty(def.secret) && player != null && !player.IsBot)
                    UI.Secrets.Found(def.secret);
            }
            catch (Exception e) { FurtherCore.Log.LogWarning("Object trap tip: " + e.Message); }
        }
    }
}
