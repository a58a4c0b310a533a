// Stand-in for another mod: the deity API mod's plug-in class; it patches the god select (GodSelect.cs).
using BepInEx;
using HarmonyLib;

namespace CrawlAPI
{
    [BepInPlugin(Guid, "CrawlAPI", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "org.anumania.plugins.crawlapi";

        private void Awake()
        {
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
        }
    }
}
