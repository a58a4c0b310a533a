// Stand-in for another mod: the deity API mod's list of the gods other mods gave it (a mod adds its god here).
using System.Collections.Generic;

namespace CrawlAPI
{
    public static class DeityAPI
    {
        public static List<Deity> customDeities = new List<Deity>();
    }
}
