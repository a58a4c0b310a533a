// Stand-in for the engine's UnityEngine.Transform: position, scale, rotation and the parent/child tree.
namespace UnityEngine
{
    public class Transform : Component
    {
    }
}
