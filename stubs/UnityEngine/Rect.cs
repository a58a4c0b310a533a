// Stand-in for the engine's UnityEngine.Rect.
namespace UnityEngine
{
    public struct Rect
    {
    }
}
