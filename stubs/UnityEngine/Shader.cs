// Stand-in for the engine's UnityEngine.Shader.
namespace UnityEngine
{
    public class Shader : Object
    {
    }
}
