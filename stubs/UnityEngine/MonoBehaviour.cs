// Stand-in for the engine's UnityEngine.MonoBehaviour: the base of scripts, driven by the frame loop.
namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
    }
}
