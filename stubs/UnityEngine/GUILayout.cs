// Stand-in for the engine's UnityEngine.GUILayout: auto-laid-out IMGUI controls; they record and answer
// clicks as GUI does (see GUIRecord), their rects come from GUILayoutUtility.
namespace UnityEngine
{
    public class GUILayout
    {
        static Rect Place(GUIContent content, GUIStyle style, GUILayoutOption[] options)
        {
            return GUILayoutUtility.GetRect(content, style, options);
        }

        public static void Label(string text, params GUILayoutOption[] options) { Label(new GUIContent(text), GUI.skin.label, options); }
        public static void Label(Texture image, params GUILayoutOption[] options) { Label(new GUIContent(image), GUI.skin.label, options); }
        public static void Label(GUIContent content, params GUILayoutOption[] options) { Label(content, GUI.skin.label, options); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Label(new GUIContent(text), style, options); }
        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { Label(new GUIContent(image), style, options); }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Label(Place(content, style, options), content, style);
        }

        public static void Box(string text, params GUILayoutOption[] options) { Box(new GUIContent(text), GUI.skin.box, options); }
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { Box(new GUIContent(text), style, options); }
        public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Box(Place(content, style, options), content, style);
        }

        public static bool Button(string text, params GUILayoutOption[] options) { return Button(new GUIContent(text), GUI.skin.button, options); }
        public static bool Button(Texture image, params GUILayoutOption[] options) { return Button(new GUIContent(image), GUI.skin.button, options); }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { return Button(content, GUI.skin.button, options); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return Button(new GUIContent(text), style, options); }
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) { return Button(new GUIContent(image), style, options); }
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.Button(Place(content, style, options), content, style);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return Toggle(value, new GUIContent(text), GUI.skin.toggle, options); }
        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return Toggle(value, content, GUI.skin.toggle, options); }
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return Toggle(value, new GUIContent(text), style, options); }
        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.Toggle(Place(content, style, options), value, content, style);
        }

        public static string TextField(string text, params GUILayoutOption[] options) { return TextField(text, -1, GUI.skin.textField, options); }
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return TextField(text, maxLength, GUI.skin.textField, options); }
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return TextField(text, -1, style, options); }
        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.TextField(Place(new GUIContent(text), style, options), text, maxLength, style);
        }

        public static void Space(float pixels) { GUILayoutUtility.Space(pixels); }
        /// <summary>
        /// This does nothing here, where Unity inserts a space that expands and pushes the
        /// following controls to the far side.
        /// </summary>
        public static void FlexibleSpace() { }

        public static void BeginHorizontal(params GUILayoutOption[] options) { GUILayoutUtility.Begin(true, options); }
        /// <summary>
        /// The style is ignored here, so no background or padding is drawn or applied, unlike
        /// Unity.
        /// </summary>
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { GUILayoutUtility.Begin(true, options); }
        public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] options) { GUIRecord.Label(text); GUILayoutUtility.Begin(true, options); }
        public static void EndHorizontal() { GUILayoutUtility.End(true); }

        public static void BeginVertical(params GUILayoutOption[] options) { GUILayoutUtility.Begin(false, options); }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { GUILayoutUtility.Begin(false, options); }
        public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) { GUIRecord.Label(text); GUILayoutUtility.Begin(false, options); }
        public static void EndVertical() { GUILayoutUtility.End(true); }

        public static void BeginArea(Rect screenRect) { GUILayoutUtility.BeginArea(screenRect); }
        public static void BeginArea(Rect screenRect, string text) { GUIRecord.Label(text); GUILayoutUtility.BeginArea(screenRect); }
        /// <summary>
        /// The style is ignored here, where Unity draws its background behind the area.
        /// </summary>
        public static void BeginArea(Rect screenRect, GUIStyle style) { GUILayoutUtility.BeginArea(screenRect); }
        public static void EndArea() { GUILayoutUtility.End(false); }

        /// <summary>
        /// This stub neither clips nor scrolls. It opens a plain vertical group and returns the
        /// position unchanged, where Unity returns the position the user scrolled to.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            GUILayoutUtility.Begin(false, options);
            return scrollPosition;
        }

        /// <summary>
        /// The style and the always-show flags are ignored here, where Unity draws the scrollbars
        /// they ask for.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options)
        {
            return BeginScrollView(scrollPosition, options);
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
        {
            return BeginScrollView(scrollPosition, options);
        }

        public static void EndScrollView() { GUILayoutUtility.End(true); }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height); }
        /// <summary>
        /// These options are built, but the layout here reads only fixed width and height, so
        /// minimum, maximum and expand options have no effect, unlike Unity.
        /// </summary>
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(GUILayoutOption.Type.minWidth, minWidth); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(GUILayoutOption.Type.maxWidth, maxWidth); }
        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(GUILayoutOption.Type.minHeight, minHeight); }
        public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(GUILayoutOption.Type.maxHeight, maxHeight); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.stretchWidth, expand); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.stretchHeight, expand); }
    }
}
