// Stand-in for the pad library's InControl.InputManager: the attached pads.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
    public static class InputManager
    {
        private static readonly List<InputDevice> s_devices = new List<InputDevice>();
        public static readonly ReadOnlyCollection<InputDevice> Devices = s_devices.AsReadOnly();

        // A command button (Start, Menu...) was pressed on any pad this frame.
        public static bool CommandWasPressed
        {
            get
            {
                foreach (InputDevice d in s_devices)
                    foreach (InputControlType t in new[] { InputControlType.Start, InputControlType.Back, InputControlType.Select,
                        InputControlType.Options, InputControlType.Pause, InputControlType.Menu })
                        if (d.GetControl(t).WasPressed) return true;
                return false;
            }
        }

        /// <summary>
        /// Unlike InControl, whose AttachDevice and DetachDevice raise OnDeviceAttached and
        /// OnDeviceDetached, this stub only edits the list and raises no event.
        /// </summary>
        public static void AttachDevice(InputDevice device)
        {
            if (!s_devices.Contains(device)) s_devices.Add(device);
        }

        public static void DetachDevice(InputDevice device)
        {
            s_devices.Remove(device);
        }
    }
}
