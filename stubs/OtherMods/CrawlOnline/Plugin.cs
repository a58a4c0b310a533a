// Stand-in for another mod: the online-play mod's plug-in class, with its version and settings. Its Session Mode
// setting starts this PC's session (no network: see Online.Follow).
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
        public static ConfigEntry<string> CfgSession;

        private void Awake()
        {
            CfgUnlockAll = Config.Bind("Host", "UnlockAll", false, "While hosting, every character is unlocked");
            CfgOverlayKey = Config.Bind("General", "OverlayKey", KeyCode.F8, "Key that shows or hides the online overlay");
            CfgSession = Config.Bind("Session", "Mode", "None",
                "Host: this PC hosts a session; Join: it joins one; None: no session. Taken at start and whenever it changes");
            CfgSession.SettingChanged += (sender, e) => Online.Follow(CfgSession.Value);
            Online.Follow(CfgSession.Value);
        }

        private void Update()
        {
            if (Online.Host != null) Online.Host.Update();
            if (Client.LocalInput.Capturing) Client.LocalInput.Capture();
        }
    }
}
