// Stand-in for the engine's UnityEngine.Component.
namespace UnityEngine
{
    public class Component : Object
    {
    }
}
