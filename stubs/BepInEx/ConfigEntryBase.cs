// Stand-in for the plug-in loader's BepInEx.Configuration.ConfigEntryBase: one setting of a config file.
using System;
using System.Globalization;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; private set; }
        public ConfigDefinition Definition { get; private set; }
        public ConfigDescription Description { get; private set; }
        public Type SettingType { get; private set; }
        public object DefaultValue { get; private set; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
                                  object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = configDescription ?? ConfigDescription.Empty;
        }

        public string GetSerializedValue() { return ToText(BoxedValue); }

        public void SetSerializedValue(string value)
        {
            // A value that fails to parse is dropped silently, while BepInEx also logs a warning
            // naming the setting.
            try { BoxedValue = FromText(value, SettingType); }
            catch (Exception) { }   // a value the type cannot take keeps the current one, as the loader does
        }

        internal static string ToText(object value)
        {
            if (value == null) return "";
            if (value is bool) return (bool)value ? "true" : "false";
            IFormattable f = value as IFormattable;
            return f != null && !(value is Enum) ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        internal static object FromText(string text, Type type)
        {
            // Strings are kept raw both ways, while BepInEx escapes and unescapes backslash
            // sequences.
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
