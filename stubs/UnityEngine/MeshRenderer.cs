// Stand-in for the engine's UnityEngine.MeshRenderer: draws the object's MeshFilter mesh (or TextMesh).
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
