// Stand-in for the engine's UnityEngine.Collider.
namespace UnityEngine
{
    public class Collider : Component
    {
    }
}
