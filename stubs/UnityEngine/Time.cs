// Stand-in for the engine's UnityEngine.Time: game time advanced by EngineLoop.Frame (1/60 s a frame).
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = EngineLoop.FrameTime;

        internal static float s_levelLoadTime;

        public static float timeSinceLevelLoad { get { return time - s_levelLoadTime; } }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // Here realtimeSinceStartup grows by the given dt, just like unscaledTime; in Unity it
            // follows wall-clock time.
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }
}
