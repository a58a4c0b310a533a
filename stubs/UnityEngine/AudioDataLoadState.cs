// Stand-in for the engine's UnityEngine.AudioDataLoadState.
namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded, Loading, Loaded, Failed
    }
}
