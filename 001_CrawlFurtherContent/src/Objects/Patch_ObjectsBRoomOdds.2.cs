/*
 * A Harmony prefix runs ObjectPack2.BeforeRoomContent before every SystemLevel.SpawnRoomContent.
 * It returns void, so the game's method always follows.
 */
#pragma warning disable 0618
using System;
using HarmonyLib;
using UnityEngine;
using CrawlFurther.Heroes;
using CrawlFurther.Gods;
using CrawlFurther.UI;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Objects
{
    [HarmonyPatch(typeof(global::SystemLevel), "SpawnRoomContent")]
    internal static class Patch_ObjectsBRoomOdds
    {
        static void Prefix()
        {
            // Errors are only logged as warnings, so room spawning goes on.
            try { ObjectPack2.BeforeRoomContent(); }
            catch (Exception e) { Plugin.Log.LogWarning($"ObjectsB odds: {e.Message}"); }
        }
    }
}
