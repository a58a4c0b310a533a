// Stand-in for the engine's UnityEngine.KeyCode.
namespace UnityEngine
{
    public enum KeyCode
    {
    }
}
