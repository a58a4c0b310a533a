/*
 * Runs ObjectPack2.BeforeRoomContent ahead of every SystemLevel.SpawnRoomContent call; the void
 * prefix never skips the original, and exceptions become logged warnings.
 */
using HarmonyLib;

namespace CrawlFurther.Content.Objects
{
    [HarmonyPatch(typeof(global::SystemLevel), nameof(global::SystemLevel.SpawnRoomContent))]
    internal static class Patch_ObjectsBRoomOdds
    {
        private static void Prefix()
        {
            try { ObjectPack2.BeforeRoomContent(); }
            catch (System.Exception ex) { Plugin.Log.LogWarning("ObjectsB odds: " + ex.Message); }
        }
    }
}
