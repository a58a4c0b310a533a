/*
 * Builds and caches the violet pip clip for custom gods, falling back to the panel's vanilla pip,
 * and reads the vanilla pip's frame size.
 */
using CrawlFurther.Art;
using CrawlFurther.Util;

namespace CrawlFurther.Gods
{
    /// <summary>Mod icons on vanilla surfaces: the violet pip on the god grid (Patch_DeityMenuLayout).</summary>
    public static class ModIcons
    {
        /// <summary>
        /// Built once and shared by every panel.
        /// </summary>
        static exSpriteAnimClip s_violetPip;

        /// <summary>
        /// The vanilla pip frame's original size; 16x16 when it can't be read.
        /// </summary>
        public static void GodIconSize(MenuDeitySelectPlayer panel, out int w, out int h)
        {
            // The default stands if the clip has no frames, either side is 2 or less, or any read
            // throws.
            w = h = 16;
            try
            {
                exSpriteAnimClip pip = R.Get<exSpriteAnimClip>(panel, "m_deityPortraitDefault");
                if (pip == null || pip.frameInfos.Count == 0)
                    return;
                exSpriteAnimClip.FrameInfo fr = pip.frameInfos[0];
                exAtlas.Element el = fr.atlas.elements[fr.index];
                if (el.originalWidth > 2 && el.originalHeight > 2)
                {
                    w = el.originalWidth;
                    h = el.originalHeight;
                }
            }
            catch { }
        }

        public static exSpriteAnimClip VioletPip(MenuDeitySelectPlayer panel)
        {
            if (s_violetPip != null)
                return s_violetPip;
            SpriteSheet sheet = SpriteSheets.Get("ModVioletPip");
            // The fallback is not cached, so a later call tries the sheet again.
            if (sheet == null || !sheet.Has("Idle"))
                return VanillaPip(panel);
            s_violetPip = new ClipBuilder(sheet, "Idle", "ModVioletPip").Loop().Build();
            return s_violetPip;
        }

        public static exSpriteAnimClip VanillaPip(MenuDeitySelectPlayer panel) => R.Get<exSpriteAnimClip>(panel, "m_deityPortraitDefault");
    }
}
