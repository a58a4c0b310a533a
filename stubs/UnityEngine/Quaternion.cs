// Stand-in for the engine's UnityEngine.Quaternion.
namespace UnityEngine
{
    public struct Quaternion
    {
    }
}
