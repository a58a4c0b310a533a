// Stand-in for another mod: the boss kit's plug-in class; its config holds the kit bosses' settings, and it patches
// the game's boss choice (BossPick.cs).
using BepInEx;
using HarmonyLib;

namespace BossKit
{
    [BepInPlugin("com.zac.crawlbosskit", "CrawlBossKit", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Kit.Config = Config;
            new Harmony(Info.Metadata.GUID).PatchAll(typeof(Plugin).Assembly);
        }
    }
}
