// Stand-in for the plug-in loader's BepInEx.MetadataHelper: reads a plug-in class's attributes.
using System;

namespace BepInEx
{
    public static class MetadataHelper
    {
        public static BepInPlugin GetMetadata(Type pluginType)
        {
            object[] a = pluginType.GetCustomAttributes(typeof(BepInPlugin), false);
            return a.Length > 0 ? (BepInPlugin)a[0] : null;
        }

        public static BepInPlugin GetMetadata(object plugin) { return GetMetadata(plugin.GetType()); }

        public static BepInDependency[] GetDependencies(Type pluginType)
        {
            return (BepInDependency[])pluginType.GetCustomAttributes(typeof(BepInDependency), true);
        }
    }
}
