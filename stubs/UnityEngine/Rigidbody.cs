// Stand-in for the engine's UnityEngine.Rigidbody.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
    }
}
