// Stand-in for the pad library's InControl.InputDevice: one pad with its name and controls.
using System.Collections.Generic;

namespace InControl
{
    public class InputDevice
    {
        public string Name;
        public string Meta;
        private readonly Dictionary<InputControlType, InputControl> m_controls = new Dictionary<InputControlType, InputControl>();

        public InputDevice(string name)
        {
            Name = name;
            Meta = name;
        }

        public InputControl AddControl(InputControlType type)
        {
            InputControl c;
            if (!m_controls.TryGetValue(type, out c)) m_controls[type] = c = new InputControl(type);
            return c;
        }

        public bool HasControl(InputControlType type)
        {
            return m_controls.ContainsKey(type);
        }

        public InputControl GetControl(InputControlType type)
        {
            InputControl c;
            return m_controls.TryGetValue(type, out c) ? c : InputControl.Null;
        }
    }
}
