// Stand-in for the engine's UnityEngine.TextureWrapMode.
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat, Clamp, Mirror, MirrorOnce
    }
}
