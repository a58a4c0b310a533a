// Stand-in for the engine's UnityEngine.GUI: immediate-mode controls. Nothing is rendered; every text drawn
// goes to GUIRecord.Labels, every button/toggle to GUIRecord.Buttons, and a button returns true once when
// the host clicked its text (GUIRecord.Click); the focused text field returns what the host typed (GUIRecord.Type).
namespace UnityEngine
{
    public class GUI
    {
        public delegate void WindowFunction(int id);

        private static GUISkin s_skin;

        public static GUISkin skin
        {
            get { return s_skin ?? (s_skin = new GUISkin { name = "GameSkin" }); }
            set { s_skin = value; }
        }

        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static string tooltip { get; set; } = "";
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        internal static string Text(GUIContent content) { return content != null ? content.text : null; }

        public static void Label(Rect position, string text) { Label(position, new GUIContent(text), skin.label); }
        public static void Label(Rect position, Texture image) { Label(position, new GUIContent(image), skin.label); }
        public static void Label(Rect position, GUIContent content) { Label(position, content, skin.label); }
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text), style); }
        public static void Label(Rect position, Texture image, GUIStyle style) { Label(position, new GUIContent(image), style); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { GUIRecord.Label(Text(content)); }

        public static void Box(Rect position, string text) { Box(position, new GUIContent(text), skin.box); }
        public static void Box(Rect position, GUIContent content) { Box(position, content, skin.box); }
        public static void Box(Rect position, string text, GUIStyle style) { Box(position, new GUIContent(text), style); }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { GUIRecord.Label(Text(content)); }

        public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text), skin.button); }
        public static bool Button(Rect position, Texture image) { return Button(position, new GUIContent(image), skin.button); }
        public static bool Button(Rect position, GUIContent content) { return Button(position, content, skin.button); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text), style); }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return Button(position, new GUIContent(image), style); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            return GUIRecord.Button(Text(content)) && enabled;
        }

        public static bool Toggle(Rect position, bool value, string text) { return Toggle(position, value, new GUIContent(text), skin.toggle); }
        public static bool Toggle(Rect position, bool value, GUIContent content) { return Toggle(position, value, content, skin.toggle); }
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return Toggle(position, value, new GUIContent(text), style); }
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            if (GUIRecord.Button(Text(content)) && enabled) { changed = true; return !value; }
            return value;
        }

        public static string TextField(Rect position, string text) { return TextField(position, text, -1, skin.textField); }
        public static string TextField(Rect position, string text, int maxLength) { return TextField(position, text, maxLength, skin.textField); }
        public static string TextField(Rect position, string text, GUIStyle style) { return TextField(position, text, -1, style); }
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            return GUIRecord.TextField(text, maxLength);
        }

        /// <summary>
        /// Nothing is drawn in this stub and the texture is never read, where Unity draws it into
        /// the rect with the given scale mode and alpha blending.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return Window(id, clientRect, func, new GUIContent(text), skin.window); }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content) { return Window(id, clientRect, func, content, skin.window); }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { return Window(id, clientRect, func, new GUIContent(text), style); }
        /// <summary>
        /// In this stub the window function runs at once, inside this call, laid out in a GUILayout
        /// area shrunk by the style's padding. Unity instead queues windows and draws them after
        /// the rest of the GUI. The rect comes back unchanged, so a window here never moves, where
        /// Unity returns the position the user dragged it to.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            GUIRecord.Label(Text(content));
            Matrix4x4 m = matrix;
            GUILayout.BeginArea(new Rect(clientRect.x + style.padding.left, clientRect.y + style.padding.top,
                clientRect.width - style.padding.horizontal, clientRect.height - style.padding.vertical));
            try { func(id); }
            finally { GUILayout.EndArea(); matrix = m; }
            return clientRect;
        }

        /// <summary>
        /// These window calls are no-ops here, where Unity makes windows draggable, focused or
        /// raised.
        /// </summary>
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }
        public static void FocusWindow(int windowID) { }
        public static void BringWindowToFront(int windowID) { }

        /// <summary>
        /// Groups neither clip nor offset their contents here, unlike Unity, where controls inside
        /// a group are placed relative to the group's corner.
        /// </summary>
        public static void BeginGroup(Rect position) { }
        public static void BeginGroup(Rect position, string text) { GUIRecord.Label(text); }
        public static void BeginGroup(Rect position, GUIStyle style) { }
        public static void EndGroup() { }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            return BeginScrollView(position, scrollPosition, viewRect, false, false);
        }

        /// <summary>
        /// The position is only clamped to the scrollable range and is never moved by input, and
        /// the view is neither clipped nor shows scrollbars. Unity returns the position the user
        /// scrolled to.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Mathf.Max(0f, viewRect.width - position.width));
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Mathf.Max(0f, viewRect.height - position.height));
            return scrollPosition;
        }

        public static void EndScrollView() { }
        public static void EndScrollView(bool handleScrollWheel) { EndScrollView(); }
    }
}
