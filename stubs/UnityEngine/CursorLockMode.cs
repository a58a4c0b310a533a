// Stand-in for the engine's UnityEngine.CursorLockMode.
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None, Locked, Confined
    }
}
