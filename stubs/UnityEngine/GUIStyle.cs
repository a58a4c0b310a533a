// Stand-in for the engine's UnityEngine.GUIStyle.
namespace UnityEngine
{
    public class GUIStyle
    {
    }
}
