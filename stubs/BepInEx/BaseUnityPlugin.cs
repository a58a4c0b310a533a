// Stand-in for the plug-in loader's BepInEx.BaseUnityPlugin: the base of every plug-in class.
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; private set; }
        public ConfigFile Config { get; private set; }
        public PluginInfo Info { get; private set; }

        protected BaseUnityPlugin()
        {
            // A class without BepInPlugin fails here with a null reference, while BepInEx throws
            // InvalidOperationException naming the class.
            BepInPlugin meta = MetadataHelper.GetMetadata(this);
            PluginInfo info;
            if (!Chainloader.PluginInfos.TryGetValue(meta.GUID, out info))
                info = new PluginInfo { Metadata = meta, Dependencies = MetadataHelper.GetDependencies(GetType()),
                                        TypeName = GetType().FullName, Location = GetType().Assembly.Location };
            Info = info;
            Logger = BepInEx.Logging.Logger.CreateLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false);
        }
    }
}
