// Stand-in for the engine's UnityEngine.AudioSource.
namespace UnityEngine
{
    public class AudioSource : Component
    {
    }
}
