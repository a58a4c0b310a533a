// Stand-in for the engine's UnityEngine.GUIContent.
namespace UnityEngine
{
    public class GUIContent
    {
    }
}
