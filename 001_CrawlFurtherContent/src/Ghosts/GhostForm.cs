/*
 * Numbers the ghost forms a player can take; None is another name for Wisp, and Silver and Gold
 * use values apart from the rest.
 */
namespace CrawlFurther.Content.Ghosts
{
    public enum GhostForm : int
    {
        Wisp       = 0,
        None       = Wisp,   // the plain ghost, no form of its own
        Gleaner    = 1,
        Binder     = 2,
        Poltergeist= 3,
        Banshee    = 4,
        Sexton     = 5,
        Kindler    = 6,
        Mason      = 7,
        Hexer      = 8,
        Miser      = 9,
        Silver     = 100,
        Gold       = 101,
    }
}
