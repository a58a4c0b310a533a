// Stand-in for the plug-in loader's BepInEx.Configuration.ConfigDefinition: a setting's section and key.
namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; private set; }
        public string Key { get; private set; }

        /// <summary>
        /// Unlike BepInEx, null, padded or '=' or bracket-bearing names are not rejected.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }

        public override bool Equals(object obj)
        {
            ConfigDefinition o = obj as ConfigDefinition;
            return o != null && o.Section == Section && o.Key == Key;
        }

        public override int GetHashCode() { return (Section + "\n" + Key).GetHashCode(); }
        public override string ToString() { return Section + "." + Key; }
    }
}
