// Stand-in for the plug-in loader's BepInEx.PluginInfo: what the loader knows of one loaded plug-in.
using System.Collections.Generic;

namespace BepInEx
{
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public IEnumerable<BepInDependency> Dependencies { get; internal set; }
        public string TypeName { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }

        public override string ToString() { return Metadata.Name + " " + Metadata.Version; }
    }
}
