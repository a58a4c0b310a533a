// Stand-in for the engine's UnityEngine.Vector3.
namespace UnityEngine
{
    public struct Vector3
    {
    }
}
