// Stand-in for the engine's UnityEngine.Vector4.
namespace UnityEngine
{
    public struct Vector4
    {
    }
}
