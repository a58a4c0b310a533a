/*
 * Dresses the boss scene for a built boss. The GetBossUnleashedSceneName postfix sets LastLost to
 * the boss's art, or to null. When a MenuBoss or hydra part starts, Dress points redrawn clip
 * frames and sprites in the scene at that art, and records each clip frame's old atlas. Undress
 * restores those frames when a scene loads, when the guard is destroyed or when a level loads.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using CrawlFurther.Compat;
using CrawlFurther.Util;

namespace CrawlFurther.Monsters
{
    internal static class BossScene
    {
        // frames swapped to the boss art, with the atlas each had before, so the
        // swap can be undone on scene load, guard destruction or level change
        private static readonly List<KeyValuePair<exSpriteAnimClip.FrameInfo, exAtlas>> s_undo =
            new List<KeyValuePair<exSpriteAnimClip.FrameInfo, exAtlas>>();
        /// <summary>
        /// guards the one-time sceneLoaded subscription, so Undress is hooked once however many
        /// times Dress runs.
        /// </summary>
        private static bool s_hooked;

        public static BossArt LastLost;
        public static void Dress(GameObject host)
        {
            var art = LastLost;
            // nothing to dress with, or a dressing is already in place
            if (art == null || art.atlas == null || s_undo.Count > 0) return;
            if (host != null && host.GetComponent<BossSceneGuard>() == null)
                host.AddComponent<BossSceneGuard>();
            // the handler is added only once and never removed.
            if (!s_hooked) { SceneManager.sceneLoaded += delegate { Undress(); }; s_hooked = true; }
            int swapped = 0;
            foreach (var a in UnityEngine.Object.FindObjectsOfType<exSpriteAnimation>())
                foreach (var clip in a.animations)
                    if (clip != null)
                        foreach (var fi in clip.frameInfos)
                            if (art.Has(fi.atlas, fi.index))
                            { s_undo.Add(new KeyValuePair<exSpriteAnimClip.FrameInfo, exAtlas>(fi, fi.atlas));
                              // the old atlas is recorded before the swap; sprites set below are
                              // only counted, not recorded.
                              fi.atlas = art.atlas; }
            foreach (var s in UnityEngine.Object.FindObjectsOfType<exSprite>())
                if (art.Has(s.atlas, s.index)) { s.SetSprite(art.atlas, s.index, false); swapped++; }
            FurtherCore.Log.LogInfo("Boss scene dressed with " + art.sheet + ": " + s_undo.Count + " frames, " + swapped + " sprites");
        }

        public static void Undress()
        {
            if (s_undo.Count == 0) return;
            // frames go back to the atlas they had before Dress; clearing the list then lets a
            // later Dress run again.
            foreach (var kv in s_undo) kv.Key.atlas = kv.Value;
            FurtherCore.Log.LogInfo("Boss scene undressed: " + s_undo.Count + " vanilla frames restored");
            s_undo.Clear();
        }
    }

    // undress when the dressed host goes away
    internal class BossSceneGuard : MonoBehaviour
    {
        private void OnDestroy() { BossScene.Undress(); }
    }

    [HarmonyPatch(typeof(Boss), "GetBossUnleashedSceneName")]
    internal static class Patch_BossUnleashedScene
    {
        private static void Postfix(Boss __instance)
        {
            BossArt a;
            // a boss without art sets null, so a later vanilla scene isn't dressed with a previous
            // boss's art.
            BossScene.LastLost = __instance != null && BossFactory.ArtOf.TryGetValue(__instance, out a) ? a : null;
        }
    }

    // dress the boss scene once its boss objects start
    [HarmonyPatch(typeof(MenuBoss), "Start")]
    internal static class Patch_MenuBossStart
    {
        private static void Postfix(MenuBoss __instance)
        {
            try { BossScene.Dress(__instance != null ? __instance.gameObject : null); }
            catch (System.Exception e) { FurtherCore.Log.LogError(e); }
        }
    }

    [HarmonyPatch(typeof(MenuBossHydraParts), "Start")]
    internal static class Patch_MenuBossHydraPartsStart
    {
        private static void Postfix(MenuBossHydraParts __instance)
        {
            try { BossScene.Dress(__instance != null ? __instance.gameObject : null); }
            catch (System.Exception e) { FurtherCore.Log.LogError(e); }
        }
    }

    [HarmonyPatch(typeof(SystemMain), "LoadLevel", new System.Type[] { typeof(string) })]
    [HarmonyAfter("crawl.online")]
    internal static class Patch_LoadLevelUndress
    {
        // __runOriginal is false when an earlier prefix skipped the load, and then nothing is
        // undone.
        private static void Prefix(bool __runOriginal) { if (__runOriginal) BossScene.Undress(); }
    }

    [HarmonyPatch(typeof(SystemMain), "LoadLevel", new System.Type[] { typeof(int) })]
    [HarmonyAfter("crawl.online")]
    internal static class Patch_LoadLevelUndressId
    {
        private static void Prefix(bool __runOriginal) { if (__runOriginal) BossScene.Undress(); }
    }
}
