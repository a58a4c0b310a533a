// Stand-in for the engine's UnityEngine.Material.
namespace UnityEngine
{
    public class Material : Object
    {
    }
}
