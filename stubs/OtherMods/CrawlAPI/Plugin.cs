// Stand-in for another mod: the deity API mod's plug-in class.
using BepInEx;

namespace CrawlAPI
{
    [BepInPlugin("org.anumania.plugins.crawlapi", "CrawlAPI", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
    }
}
