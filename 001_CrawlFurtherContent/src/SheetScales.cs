/*
 * Writes this pack's fixed scale factors for the blob sheets into the core's shared
 * ArtScale.BySheet table, replacing any value already set under the same sheet name.
 */
using System.Collections.Generic;
using CrawlFurther.Art;

namespace CrawlFurther.Content
{
    /// <summary>
    /// The mod's per-sheet art scale: a sheet that renders too big or small is
    /// corrected by a number here, without touching the sprites themselves.
    /// </summary>
    internal static class SheetScales
    {
        public static void Register()
        {
            Dictionary<string, float> by = ArtScale.BySheet;
            by["BlobMote"] = 0.92f;
            by["BlobSpitter"] = 0.8f;
            by["BlobGel"] = 0.8f;
            by["BlobBrute"] = 0.57f;
            by["BlobTitan"] = 0.58f;
            by["BlobKing"] = 0.5f;
        }
    }
}
