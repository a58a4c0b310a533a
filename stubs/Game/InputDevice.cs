// Stand-in for the pad library's InControl.InputDevice: one pad with its name and controls.
using System.Collections.Generic;

namespace InControl
{
    public class InputDevice
    {
        public string Name;
        public string Meta;

        public InputDevice(string name)
        {
            Name = name;
            Meta = name;
        }
    }
}
