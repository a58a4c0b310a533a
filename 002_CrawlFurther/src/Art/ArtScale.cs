using System.Collections.Generic;

namespace CrawlFurther.Art
{
    // Per-sheet scale factor for sheets whose source art needs resizing; 1 when none is set.
    public static class ArtScale
    {
        public static readonly Dictionary<string, float> BySheet = new Dictionary<string, float>();

        public static float Of(string sheet)
        {
            float f;
            return sheet != null && BySheet.TryGetValue(sheet, out f) ? f : 1f;
        }
    }
}
