// Stand-in for another mod: the online-play mod's plug-in class, with its version and settings.
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace CrawlOnline
{
    [BepInPlugin(Guid, "Crawl Online", Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "crawl.online";
        public const string Version = "0.4.1";

        public static ConfigEntry<bool> CfgUnlockAll;
        public static ConfigEntry<KeyCode> CfgOverlayKey;

        private void Awake()
        {
            CfgUnlockAll = Config.Bind("Host", "UnlockAll", false, "While hosting, every character is unlocked");
            CfgOverlayKey = Config.Bind("General", "OverlayKey", KeyCode.F8, "Key that shows or hides the online overlay");
        }
    }
}
