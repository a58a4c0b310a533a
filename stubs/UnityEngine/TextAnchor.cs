// Stand-in for the engine's UnityEngine.TextAnchor.
namespace UnityEngine
{
    public enum TextAnchor
    {
    }
}
