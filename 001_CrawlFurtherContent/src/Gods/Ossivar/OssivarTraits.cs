/*
 * Trait defaults for this god's monsters: a one-plate cap, three flags left false, and
 * OssivarMonster added.
 */
using CrawlFurther.Monsters;

namespace CrawlFurther.Content.Gods.Ossivar
{
    public class OssivarTraits : MonsterTraits
    {
        public bool healOnBones;
        public bool shepherd;
        public bool pilesToCrows;

        public OssivarTraits()
        {
            maxPlates = 1;

            Add<OssivarMonster>();
        }
    }
}
