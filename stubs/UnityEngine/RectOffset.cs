// Stand-in for the engine's UnityEngine.RectOffset: left/right/top/bottom insets (IMGUI padding and margins).
namespace UnityEngine
{
    public class RectOffset
    {
        /// <summary>
        /// These are plain public fields here, whereas Unity's left, right, top and bottom are
        /// properties.
        /// </summary>
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int horizontal => left + right;
        public int vertical => top + bottom;

        public Rect Add(Rect rect) { return new Rect(rect.x - left, rect.y - top, rect.width + horizontal, rect.height + vertical); }
        public Rect Remove(Rect rect) { return new Rect(rect.x + left, rect.y + top, rect.width - horizontal, rect.height - vertical); }

        public override string ToString() { return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom); }
    }
}
