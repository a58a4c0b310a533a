namespace CrawlFurther.Content.Ghosts
{
    public enum GhostForm : int
    {
        Wisp       = 0,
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
