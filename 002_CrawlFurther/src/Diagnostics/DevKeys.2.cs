using CrawlFurther.UI;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Diagnostics
{
    /// Developer hotkeys, switched on by the DebugKeys setting in
    /// CrawlMod.Debug.cfg.
    internal static class DevKeys
    {
        static bool? s_enabled;
        static bool Enabled
        {
            get
            {
                if (s_enabled == null)
                {
                    try
                    {
                        s_enabled = Further.Config("CrawlMod.Debug.cfg").Bind(
                            "General", "DebugKeys", false,
                            "Developer hotkeys F8 (export all ex2D atlases and clips) "
                            + "and F9 (tint test). Leave off.").Value;
                    }
                    catch { s_enabled = false; }
                }
                return s_enabled.Value;
            }
        }

        /// F8 exports the ex2D art, F9 toggles the tint test. Both keys do
        /// nothing unless the developer switch is on.
        public static void Tick()
        {
            if (!Enabled) return;
            if (Input.GetKeyDown(KeyCode.F8))
                CrawlFurther.Art.Ex2DExport.All(System.IO.Path.Combine(FurtherCore.ModDir, "ex2d_export"));
            if (Input.GetKeyDown(KeyCode.F9)) TintTest.Toggle();
        }
    }
}
