/*
 * A diagnostic switch that repoints sprite animation frames between the game's enemy and hero
 * atlases and tinted copies of them. The first time it is turned on, Build makes one copy per
 * matching atlas with red and blue swapped and stores original-to-copy pairs. Later toggles reuse
 * those pairs: turning on maps each frame's atlas forward, and turning off maps it back by
 * searching the pairs' values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Art;

namespace CrawlFurther.Diagnostics
{
    internal static class TintTest
    {
        private static bool s_on;
        /// <summary>
        /// Original atlas to tinted copy; filled once and kept across toggles.
        /// </summary>
        private static readonly Dictionary<exAtlas, exAtlas> s_swap = new Dictionary<exAtlas, exAtlas>();

        public static void Toggle()
        {
            try
            {
                s_on = !s_on;
                if (s_on && s_swap.Count == 0)
                    Build();
                int changed = 0;
                foreach (exSpriteAnimClip clip in Resources.FindObjectsOfTypeAll<exSpriteAnimClip>())
                    foreach (exSpriteAnimClip.FrameInfo fi in clip.frameInfos)
                    {
                        if (fi.atlas == null)
                            continue;
                        // target stays null for frames whose atlas has no counterpart, so those
                        // frames are left alone and not counted in changed.
                        exAtlas target = null;
                        if (s_on)
                        {
                            s_swap.TryGetValue(fi.atlas, out target);
                        }
                        else
                            foreach (KeyValuePair<exAtlas, exAtlas> kv in s_swap)
                                if (kv.Value == fi.atlas)
                                    target = kv.Key;
                        if (target != null)
                        {
                            fi.atlas = target;
                            ++changed;
                        }
                    }
                FurtherCore.Log.LogInfo("Tint test " + (s_on ? "ON" : "OFF") + ", frames repointed: " + changed);
            }
            catch (Exception e)
            {
                FurtherCore.Log.LogError(e);
            }
        }

        private static void Build()
        {
            foreach (exAtlas a in Resources.FindObjectsOfTypeAll<exAtlas>())
            {
                if (a.name != "AtlasEnemies" && a.name != "AtlasHero")
                    continue;
                Texture2D copy = SpriteUtil.CopyTexture(a.texture);
                Color32[] px = copy.GetPixels32();
                for (int i = 0; i < px.Length; ++i)
                {
                    Color32 c = px[i];
                    // Fully transparent pixels are skipped; the others swap red and blue, so (200,
                    // 50, 10, 255) becomes (10, 50, 200, 255).
                    if (c.a == 0)
                        continue;
                    px[i] = new Color32(c.b, c.g, c.r, c.a);
                }
                copy.SetPixels32(px);
                copy.Apply(false);
                // Keyed by the original atlas; the copy reuses its elements and material.
                s_swap[a] = SpriteUtil.MakeAtlas(a.name + "_ModTint", copy, a.elements, a.material);
                FurtherCore.Log.LogInfo("Built tinted atlas for " + a.name);
            }
        }
    }
}
