// Stand-in for the engine's UnityEngine.GUIStyleState: the background and text colour of one IMGUI style state.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;

        internal GUIStyleState Copy() { return new GUIStyleState { background = background, textColor = textColor }; }
    }
}
