// Stand-in for the engine's UnityEngine.Screen: the game window, 1920x1080.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
