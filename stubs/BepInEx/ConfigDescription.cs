// Stand-in for the plug-in loader's BepInEx.Configuration.ConfigDescription: a setting's description.
namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public string Description { get; private set; }
        public object[] Tags { get; private set; }

        /// <summary>
        /// Null becomes empty here, while BepInEx throws ArgumentNullException.
        /// </summary>
        public ConfigDescription(string description, params object[] tags) { Description = description ?? ""; Tags = tags; }

        public static ConfigDescription Empty { get { return new ConfigDescription(""); } }
    }
}
