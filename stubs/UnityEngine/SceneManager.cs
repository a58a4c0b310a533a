// Stand-in for the engine's UnityEngine.SceneManagement.SceneManager: one active scene; LoadScene records
// the name, makes it the active scene and raises sceneLoaded (objects are not torn down).
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static int s_nextHandle = 2;
        static Scene s_active = new Scene { m_handle = 1, m_name = "Main" };
        internal static readonly Scene s_dontDestroy = new Scene { m_handle = -1, m_name = "DontDestroyOnLoad" };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return s_active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            s_active = new Scene { m_handle = s_nextHandle++, m_name = sceneName };
            Time.s_levelLoadTime = Time.time;
            sceneLoaded?.Invoke(s_active, mode);
        }
    }
}
