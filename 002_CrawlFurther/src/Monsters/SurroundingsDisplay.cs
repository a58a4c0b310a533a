using CrawlFurther.Art;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    // Where an overlay sits: over the head or below the feet
    public enum OverlayAt { Head, Feet }

    // How a number is tinted: normally, as a maximum, or as a minimum
    public enum NumberTone { Normal, Max, Min }
}
