// Stand-in for the engine's UnityEngine.Renderer.
namespace UnityEngine
{
    public class Renderer : Component
    {
    }
}
