// Stand-in for the engine's UnityEngine.Space: world or local axes for Transform.Translate.
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
