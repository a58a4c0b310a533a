// Stand-in for the engine's UnityEngine.Vector2.
namespace UnityEngine
{
    public struct Vector2
    {
    }
}
