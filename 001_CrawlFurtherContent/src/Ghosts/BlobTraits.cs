/*
 * Adds a gel flag to the MonsterTraits of blob bodies.
 */
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Ghosts
{
    public class BlobTraits : MonsterTraits
    {
        public bool gel;
    }
}
