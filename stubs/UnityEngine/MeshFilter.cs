// Stand-in for the engine's UnityEngine.MeshFilter.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
    }
}
