/*
 * Polls developer hotkeys on each Tick, only when the config flag is on. F8 exports all ex2D
 * atlases and clips to ex2d_export under the mod folder, and F9 toggles the tint test.
 */
using System.IO;
using UnityEngine;

namespace CrawlFurther.Diagnostics
{
    // Developer hotkeys, off unless DebugKeys is set in CrawlMod.Debug.cfg.
    internal static class DevKeys
    {
        private static bool? s_enabled;
        private static bool Enabled
        {
            get
            {
                // Read once and cached. A failed config read turns the keys off for the session.
                if (s_enabled == null)
                {
                    try { s_enabled = Further.Config("CrawlMod.Debug.cfg").Bind("General", "DebugKeys", false, "Developer hotkeys F8 (export all ex2D atlases and clips) and F9 (tint test). Leave off.").Value; }
                    catch { s_enabled = false; }
                }
                return s_enabled.Value;
            }
        }

        public static void Tick()
        {
            if (!Enabled) return;
            if (Input.GetKeyDown(KeyCode.F8))
                Art.Ex2DExport.All(Path.Combine(FurtherCore.ModDir, "ex2d_export"));
            if (Input.GetKeyDown(KeyCode.F9))
                TintTest.Toggle();
        }
    }
}
