// Stand-in for the engine's UnityEngine.GUISkin.
namespace UnityEngine
{
    public class GUISkin : Object
    {
    }
}
