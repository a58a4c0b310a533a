// Stand-in for the plug-in loader's BepInEx.Configuration.ConfigFile: settings kept in a .cfg file of
// "[Section]" headers and "Key = value" lines ("#" lines are comments).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> m_entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Values read from the file that no code has bound yet; kept and written back.
        private readonly Dictionary<ConfigDefinition, string> m_orphans = new Dictionary<ConfigDefinition, string>();

        public string ConfigFilePath { get; private set; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        }

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigEntryBase have;
            if (m_entries.TryGetValue(configDefinition, out have))
                return (ConfigEntry<T>)have;
            // Any T is accepted here, while BepInEx's Bind throws ArgumentException when its value
            // converter cannot handle the type.
            ConfigEntry<T> entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            m_entries[configDefinition] = entry;
            string text;
            if (m_orphans.TryGetValue(configDefinition, out text))
            {
                m_orphans.Remove(configDefinition);
                bool save = SaveOnConfigSet;
                SaveOnConfigSet = false;
                entry.SetSerializedValue(text);
                SaveOnConfigSet = save;
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Reload()
        {
            string section = "";
            // Orphans from an earlier read stay, while BepInEx clears them first and raises
            // ConfigReloaded after reading.
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                ConfigDefinition def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                string value = line.Substring(eq + 1).Trim();
                ConfigEntryBase entry;
                if (m_entries.TryGetValue(def, out entry)) entry.SetSerializedValue(value);
                else m_orphans[def] = value;
            }
        }

        public void Save()
        {
            SortedDictionary<string, List<string>> sections = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
            foreach (ConfigEntryBase e in m_entries.Values)
            {
                StringBuilder b = new StringBuilder();
                if (e.Description.Description.Length > 0) b.AppendLine("## " + e.Description.Description.Replace("\n", "\n## "));
                b.AppendLine("# Setting type: " + e.SettingType.Name);
                b.AppendLine("# Default value: " + ConfigEntryBase.ToText(e.DefaultValue));
                b.AppendLine(e.Definition.Key + " = " + e.GetSerializedValue());
                Add(sections, e.Definition.Section, b.ToString());
            }
            foreach (KeyValuePair<ConfigDefinition, string> o in m_orphans)
                Add(sections, o.Key.Section, o.Key.Key + " = " + o.Value + Environment.NewLine);
            // No header naming the owning plug-in is written, while BepInEx writes its name,
            // version and GUID when the file has an owner.
            StringBuilder all = new StringBuilder();
            foreach (KeyValuePair<string, List<string>> s in sections)
            {
                all.AppendLine("[" + s.Key + "]").AppendLine();
                foreach (string e in s.Value) all.AppendLine(e);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, all.ToString());
        }

        private static void Add(SortedDictionary<string, List<string>> sections, string section, string text)
        {
            List<string> list;
            if (!sections.TryGetValue(section, out list)) sections[section] = list = new List<string>();
            list.Add(text);
        }

        /// <summary>
        /// This only saves, while BepInEx's ConfigFile also raises its own SettingChanged event
        /// with the changed entry.
        /// </summary>
        internal void OnSettingChanged(ConfigEntryBase entry) { if (SaveOnConfigSet) Save(); }
    }
}
