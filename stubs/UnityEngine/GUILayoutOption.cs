// Stand-in for the engine's UnityEngine.GUILayoutOption: one layout option (fixed/min/max size, expand).
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal enum Type { fixedWidth, fixedHeight, minWidth, maxWidth, minHeight, maxHeight, stretchWidth, stretchHeight }

        internal Type type;
        internal object value;

        internal GUILayoutOption(Type type, object value) { this.type = type; this.value = value; }
    }
}
