// Stand-in for the engine's UnityEngine.FilterMode.
namespace UnityEngine
{
    public enum FilterMode
    {
        Point, Bilinear, Trilinear
    }
}
