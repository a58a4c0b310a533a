// Stand-in for the engine's UnityEngine.Collider2D.
namespace UnityEngine
{
    public class Collider2D : Component
    {
    }
}
