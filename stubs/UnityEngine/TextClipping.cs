// Stand-in for the engine's UnityEngine.TextClipping.
namespace UnityEngine
{
    public enum TextClipping
    {
        Overflow, Clip
    }
}
