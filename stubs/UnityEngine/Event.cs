// Stand-in for the engine's UnityEngine.Event: the IMGUI event being processed (set by the frame's IMGUI pass).
namespace UnityEngine
{
    public class Event
    {
        public static Event current { get; set; }

        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public bool shift { get; set; }
        public bool control { get; set; }
        public bool alt { get; set; }

        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;

        /// <summary>
        /// This stub marks any event as used silently; Unity warns when Use is called on a Layout
        /// or Repaint event.
        /// </summary>
        public void Use() { type = EventType.Used; }
    }
}
