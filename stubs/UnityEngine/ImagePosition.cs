// Stand-in for the engine's UnityEngine.ImagePosition.
namespace UnityEngine
{
    public enum ImagePosition
    {
        ImageLeft, ImageAbove, ImageOnly, TextOnly
    }
}
