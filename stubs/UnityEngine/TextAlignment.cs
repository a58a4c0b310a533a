// Stand-in for the engine's UnityEngine.TextAlignment.
namespace UnityEngine
{
    public enum TextAlignment
    {
        Left, Center, Right
    }
}
