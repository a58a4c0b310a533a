using CrawlFurther.Art;
using UnityEngine;

namespace CrawlFurther.Content.Gods.Ossivar
{
    // Clip-building idioms shared across the god.
    internal static class OssClips
    {
        public static ClipBuilder AimLock(this ClipBuilder c, int frame)
        {
            return c.EvF(0, "AnimInputMultiplyFreeFace", 0f, 0f).Ev(frame, "AnimInputMultiplyStop").Ev(frame, "AnimInputOff");
        }

        // A cast: input and movement off, the cast's event and optional sound at the given frame,
        // back to running at the end.
        public static ClipBuilder Channel(this ClipBuilder c, Object voice, int frame, string ev)
        {
            c.Ev(0, "AnimInputOff").Ev(0, "AnimMoveStop").Ev(frame, ev);
            if (voice != null) c.EvO(frame, "AnimSound", voice, 0f);
            return c.Ev(-1, "AnimRun");
        }
    }
}
