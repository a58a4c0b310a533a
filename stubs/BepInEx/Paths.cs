// Stand-in for the plug-in loader's BepInEx.Paths: the game's folder and the loader's folders in it.
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        public static string GameRootPath { get; private set; }
        public static string BepInExRootPath { get { return Path.Combine(GameRootPath, "BepInEx"); } }
        public static string PluginPath { get { return Path.Combine(BepInExRootPath, "plugins"); } }
        public static string ConfigPath { get { return Path.Combine(BepInExRootPath, "config"); } }
        public static string BepInExConfigPath { get { return Path.Combine(ConfigPath, "BepInEx.cfg"); } }

        // Called by the host when it starts: the folder it plays the game from.
        public static void SetGameRoot(string gameRoot) { GameRootPath = Path.GetFullPath(gameRoot); }
    }
}
