// Stand-in for the engine's UnityEngine.WrapMode.
namespace UnityEngine
{
    public enum WrapMode
    {
    }
}
