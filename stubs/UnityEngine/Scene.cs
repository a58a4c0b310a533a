// Stand-in for the engine's UnityEngine.SceneManagement.Scene: a loaded scene; default(Scene) is none
// (prefab assets are in no scene).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int m_handle;
        internal string m_name;

        public string name { get { return m_name; } }
        public bool isLoaded { get { return m_handle != 0; } }
        public bool IsValid() { return m_handle != 0; }
    }
}
