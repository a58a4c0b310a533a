using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace CrawlFurther
{
    // A handle an extension mod's own BaseUnityPlugin gets from Further.AddMod. It carries everything the
    // core needs: what to patch and where the files live.
    public sealed class FurtherMod
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Dir { get; private set; }
        public Assembly Assembly { get; private set; }
        public ManualLogSource Log { get; private set; }
        public ConfigFile Config { get; private set; }
        public Harmony Harmony { get { return m_harmony ?? (m_harmony = new Harmony(Id)); } }

        private Harmony m_harmony;
        internal Action Start;

        internal FurtherMod(BaseUnityPlugin plugin, Action start)
        {
            BepInPlugin meta = MetadataHelper.GetMetadata(plugin);
            Id = meta.GUID;
            Name = meta.Name;
            Assembly = plugin.GetType().Assembly;
            Dir = Path.GetDirectoryName(Assembly.Location);
            Log = (ManualLogSource)AccessTools.Property(typeof(BaseUnityPlugin), "Logger").GetValue(plugin, null);
            Config = plugin.Config;
            Start = start;
        }

        // Patch this mod's own HarmonyPatch classes, in the given order (class names). Unlisted classes
        // patch after the listed ones, in type-name order.
        public void PatchAll(params string[] order)
        {
            FurtherCore.PatchAll(Assembly, Harmony, order, Log);
        }
    }
}
