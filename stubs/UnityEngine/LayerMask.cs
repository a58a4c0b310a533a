// Stand-in for the engine's UnityEngine.LayerMask.
namespace UnityEngine
{
    public struct LayerMask
    {
    }
}
