using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;

namespace CrawlFurther
{
    /// <summary>Entry point for CrawlFurther mods.</summary>
    public static class Further
    {
        static readonly Dictionary<string, ConfigFile> s_configs = new Dictionary<string, ConfigFile>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Attach to your own plugin. Use the returned FurtherMod to register packs, patch, and configure.</summary>
        public static FurtherMod AddMod(BaseUnityPlugin plugin, Action start)
        {
            var mod = new FurtherMod(plugin, start);
            FurtherCore.Register(mod);
            return mod;
        }

        /// <summary>A pack registrar runs once when the game is fully ready; register content (such as monsters) then.</summary>
        public static void AddPack(string name, Action register)
        {
            ContentManager.AddPack(name, register);
        }

        public static bool IsReady { get { return ContentManager.Registered; } }
        public static string Status { get { return ContentManager.Status; } }

        /// <summary>A shared config file in the BepInEx config folder. Mods look it up or create it by file name.</summary>
        public static ConfigFile Config(string fileName)
        {
            if (!fileName.EndsWith(".cfg", StringComparison.OrdinalIgnoreCase)) fileName += ".cfg";
            ConfigFile c;
            if (!s_configs.TryGetValue(fileName, out c))
                s_configs[fileName] = c = new ConfigFile(Path.Combine(Paths.ConfigPath, fileName), true);
            return c;
        }
    }
}
