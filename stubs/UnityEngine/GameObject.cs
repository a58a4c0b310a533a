// Stand-in for the engine's UnityEngine.GameObject: a named object holding components.
namespace UnityEngine
{
    public class GameObject : Object
    {
    }
}
