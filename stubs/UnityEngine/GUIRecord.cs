// Part of the engine stand-in (no engine counterpart): records what the IMGUI calls draw in a frame, so the
// host can print it, holds the button the host clicked until the Nth GUI/GUILayout button with that text asks,
// and holds what the host typed until the focused text field asks: the first field drawn, or the next one on
// each Tab press, as the engine's IMGUI moves keyboard focus.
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
        private static int s_clickNthNext, s_clickNth, s_seen;
        private static string s_typeNext;
        private static string s_type;
        private static int s_focus = 1, s_fields, s_fieldsDrawn;

        public static void Click(string text, int nth = 1) { s_clickNext = text; s_clickNthNext = nth; }

        public static void Type(string text) { s_typeNext = text; }

        public static void BeginFrame()
        {
            s_labels = new List<string>();
            s_buttons = new List<string>();
            s_click = s_clickNext;
            s_clickNth = s_clickNthNext;
            s_clickNext = null;
            s_type = s_typeNext;
            s_typeNext = null;
            if (Input.GetKeyDown(KeyCode.Tab)) s_focus = s_focus < s_fieldsDrawn ? s_focus + 1 : 1;
            BeginPass(EventType.Repaint);
        }

        // An engine loop that runs OnGUI once per event (Layout, then Repaint) names each pass; what is drawn
        // is recorded in the Repaint pass.
        public static void BeginPass(EventType type)
        {
            Event.current = new Event { type = type };
            GUILayoutUtility.Reset();
            s_seen = 0;
            s_fields = 0;
        }

        public static void EndFrame()
        {
            Labels = s_labels;
            Buttons = s_buttons;
            s_click = null;
            s_type = null;
            s_fieldsDrawn = s_fields;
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
            if (s_click == null || s_click != text || ++s_seen < s_clickNth) return false;
            s_click = null;
            return true;
        }

        // Records a text field; returns what the host typed into it when it is the focused one, else its text.
        internal static string TextField(string text, int maxLength)
        {
            Label(text);
            if (++s_fields != s_focus || s_type == null) return text;
            text = maxLength >= 0 && s_type.Length > maxLength ? s_type.Substring(0, maxLength) : s_type;
            s_type = null;
            return text;
        }
    }
}
