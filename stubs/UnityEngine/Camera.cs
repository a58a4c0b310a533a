// Stand-in for the engine's UnityEngine.Camera.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
    }
}
