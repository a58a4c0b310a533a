/*
 * Marks glitter patches. Covers reports whether a point lies strictly within Radius of any live
 * patch, measured from a centre 6 units above each patch's Pos.
 */
using UnityEngine;
using CrawlFurther.Monsters;
using CrawlFurther.Util;

namespace CrawlFurther.Content.Gods.Umbrael;

/// A patch of glitter on the floor.
public class GlitterFx : Registered<GlitterFx>
{
    public const float Radius = 14;

    public static bool Covers(Vector2 p)
    {
        for (int i = 0; i < All.Count; i++)
            if (All[i] != null && (All[i].Pos + new Vector2(0, 6) - p).sqrMagnitude < Radius * Radius)
                return true;
        return false;
    }
}
