// Stand-in for the engine's UnityEngine.Texture.
namespace UnityEngine
{
    public class Texture : Object
    {
    }
}
