// Stand-in for the engine's UnityEngine.Coroutine.
namespace UnityEngine
{
    public class Coroutine
    {
    }
}
