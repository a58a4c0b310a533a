// Stand-in for the engine's UnityEngine.ScaleMode.
namespace UnityEngine
{
    public enum ScaleMode
    {
        StretchToFill, ScaleAndCrop, ScaleToFit
    }
}
