// Stand-in for the engine's UnityEngine.TextMesh.
namespace UnityEngine
{
    public class TextMesh : Component
    {
    }
}
