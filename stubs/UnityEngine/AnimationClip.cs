// Stand-in for the engine's UnityEngine.AnimationClip: a named clip's length and wrap mode (not played back).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public bool legacy { get; set; } = true;
        public WrapMode wrapMode { get; set; }
    }
}
