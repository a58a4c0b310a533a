// Stand-in for the engine's UnityEngine.Sprite.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}
