// Stand-in for the engine's UnityEngine.Input, fed by the host: HostPress(key) holds that key down for the
// next frame (GetKeyDown and GetKey true), EndFrame (called by EngineLoop.Frame) releases it, so GetKeyUp
// is true for the frame after. Mouse buttons are the keys Mouse0, Mouse1...
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_up = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static void HostPress(KeyCode key) { s_down.Add(key); }

        public static void EndFrame()
        {
            s_up = s_down;
            s_down = new HashSet<KeyCode>();
        }

        public static bool GetKey(KeyCode key) { return s_down.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }

        public static bool anyKey { get { return s_down.Count > 0; } }

        public static bool anyKeyDown { get { return s_down.Count > 0; } }

        static KeyCode Mouse(int button) { return (KeyCode)Enum.Parse(typeof(KeyCode), "Mouse" + button); }

        public static bool GetMouseButton(int button) { return GetKey(Mouse(button)); }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(Mouse(button)); }

        public static bool GetMouseButtonUp(int button) { return GetKeyUp(Mouse(button)); }

        /// <summary>The host has no sticks and no mouse wheel: every axis rests at 0.</summary>
        public static float GetAxis(string axisName) { return 0f; }

        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
    }
}
