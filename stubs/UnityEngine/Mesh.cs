// Stand-in for the engine's UnityEngine.Mesh.
namespace UnityEngine
{
    public class Mesh : Object
    {
    }
}
