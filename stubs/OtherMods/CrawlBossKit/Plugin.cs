// Stand-in for another mod: the boss kit's plug-in class; its config holds the kit bosses' settings.
using BepInEx;

namespace BossKit
{
    [BepInPlugin("com.zac.crawlbosskit", "CrawlBossKit", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Kit.Config = Config;
        }
    }
}
