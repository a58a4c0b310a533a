using CrawlFurther.Art;
using UnityEngine;

namespace CrawlFurther.Monsters
{
    // Where an overlay sits: over the head or below the feet
    // (Above: at its offset from the feet, but never lower than over the head).
    // The other names are the same places as the code calls them.
    public enum OverlayAt
    {
        Head = 0, Onto = Head, Free = Head, AboveHead = Head, TopOfSprites = Head, Crown = Head,
        Top = Head, AboveTop = Head, Upper = Head, Over = Head,
        Feet = 1, Under = Feet, Legs = Feet, Down = Feet, BottomLeft = Feet, Body = Feet,
        Chest = Feet, Center = Feet, Hero = Feet, Column = Feet,
        Above = 2,
    }

    // How a number is tinted: normally, as a maximum, or as a minimum
    // (gains, gold and heals as a maximum, warnings as a minimum)
    public enum NumberTone { Normal, Max, Min, Gain = Max, Gold = Max, Heal = Max, Warn = Min }
}
