// Stand-in for the engine's UnityEngine.SystemInfo.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int maxTextureSize { get { return 16384; } }
    }
}
