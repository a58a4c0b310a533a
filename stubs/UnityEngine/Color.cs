// Stand-in for the engine's UnityEngine.Color.
namespace UnityEngine
{
    public struct Color
    {
    }
}
