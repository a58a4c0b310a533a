// Stand-in for the engine's UnityEngine.Font.
namespace UnityEngine
{
    public class Font : Object
    {
    }
}
