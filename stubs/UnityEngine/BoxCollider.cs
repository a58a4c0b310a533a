// Stand-in for the engine's UnityEngine.BoxCollider.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
    }
}
