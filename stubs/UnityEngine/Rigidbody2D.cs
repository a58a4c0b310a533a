// Stand-in for the engine's UnityEngine.Rigidbody2D.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
    }
}
