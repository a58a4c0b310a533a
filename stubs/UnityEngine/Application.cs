// Stand-in for the engine's UnityEngine.Application.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string unityVersion { get { return "5.6.7f1"; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = 60;
        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Game_Data");
        public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Persistent");

        public static void Quit() { Environment.Exit(0); }
    }
}
