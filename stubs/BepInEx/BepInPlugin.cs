// Stand-in for the plug-in loader's BepInEx.BepInPlugin: the attribute naming a plug-in class.
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; protected set; }
        public string Name { get; protected set; }
        public Version Version { get; protected set; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            System.Version v;
            this.Version = System.Version.TryParse(Version, out v) ? v : null;
        }
    }
}
