// Stand-in for the engine's UnityEngine.Texture2D.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
    }
}
