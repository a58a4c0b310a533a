// Stand-in for the engine's UnityEngine.Color32.
namespace UnityEngine
{
    public struct Color32
    {
    }
}
