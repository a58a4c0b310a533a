// Stand-in for the engine's UnityEngine.Bounds.
namespace UnityEngine
{
    public struct Bounds
    {
    }
}
