// Stand-in for the engine's UnityEngine.EventType.
namespace UnityEngine
{
    public enum EventType
    {
        /// <summary>
        /// Unity's enum has further members, such as MouseEnterWindow, that this stub lacks.
        /// </summary>
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, DragExited = 15, ContextClick = 16
    }
}
