// Stand-in for the plug-in loader's BepInEx.Configuration.ConfigEntry<T>: a typed setting.
using System;

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            m_value = defaultValue;
        }

        public T Value
        {
            get { return m_value; }
            set
            {
                // Values are compared as given, while BepInEx first clamps them to the
                // description's acceptable values.
                if (Equals(m_value, value)) return;
                m_value = value;
                if (SettingChanged != null) SettingChanged(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }
}
