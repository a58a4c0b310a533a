// Stand-in for the engine's UnityEngine.Cursor: the mouse cursor's visibility and lock state.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }
}
