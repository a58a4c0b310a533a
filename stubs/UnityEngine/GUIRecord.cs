// Part of the engine stand-in (no engine counterpart): records what the IMGUI calls draw in a frame, so the
// host can print it, and holds the button the host clicked until a GUI/GUILayout button with that text asks.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUIRecord
    {
        // What the last whole frame drew.
        public static List<string> Labels = new List<string>();
        public static List<string> Buttons = new List<string>();

        private static List<string> s_labels = new List<string>();
        private static List<string> s_buttons = new List<string>();
        private static string s_clickNext;
        private static string s_click;

        public static void Click(string text) { s_clickNext = text; }

        public static void BeginFrame()
        {
            s_labels = new List<string>();
            s_buttons = new List<string>();
            s_click = s_clickNext;
            s_clickNext = null;
            BeginPass(EventType.Repaint);
        }

        // An engine loop that runs OnGUI once per event (Layout, then Repaint) names each pass; what is drawn
        // is recorded in the Repaint pass.
        public static void BeginPass(EventType type)
        {
            Event.current = new Event { type = type };
            GUILayoutUtility.Reset();
        }

        public static void EndFrame()
        {
            Labels = s_labels;
            Buttons = s_buttons;
            s_click = null;
            Event.current = null;
        }

        static bool Recording => Event.current == null || Event.current.type == EventType.Repaint;

        internal static void Label(string text)
        {
            if (!string.IsNullOrEmpty(text) && Recording) s_labels.Add(text);
        }

        // Records a button (or toggle) and says whether the host clicked it.
        internal static bool Button(string text)
        {
            if (text == null) return false;
            if (Recording) s_buttons.Add(text);
            if (s_click != null && s_click == text) { s_click = null; return true; }
            return false;
        }
    }
}
