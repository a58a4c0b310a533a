// Stand-in for the engine's UnityEngine.Matrix4x4.
namespace UnityEngine
{
    public struct Matrix4x4
    {
    }
}
