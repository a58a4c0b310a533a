// Stand-in for the engine's UnityEngine.Font: a font's size, line height, material and glyph metrics.
// A dynamic font makes a glyph (advance = half the size) for each character requested.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Font : Object
    {
        private readonly Dictionary<long, CharacterInfo> m_made = new Dictionary<long, CharacterInfo>();

        public int fontSize { get; set; } = 16;
        public int lineHeight { get; set; } = 19;
        public bool dynamic { get; set; } = true;
        public Material material { get; set; }
        public CharacterInfo[] characterInfo { get; set; } = new CharacterInfo[0];

        public Font() { }
        public Font(string name) { this.name = name; }

        static long Key(char c, int size, FontStyle style) { return ((long)c << 32) | ((long)size << 8) | (long)style; }

        public void RequestCharactersInTexture(string characters) { RequestCharactersInTexture(characters, 0, FontStyle.Normal); }
        public void RequestCharactersInTexture(string characters, int size) { RequestCharactersInTexture(characters, size, FontStyle.Normal); }

        public void RequestCharactersInTexture(string characters, int size, FontStyle style)
        {
            if (!dynamic || characters == null) return;
            int s = size > 0 ? size : fontSize;
            foreach (char c in characters)
                m_made[Key(c, size, style)] = new CharacterInfo
                {
                    index = c, size = size, style = style, advance = Mathf.Max(1, Mathf.RoundToInt(s * 0.5f)),
                    glyphWidth = Mathf.RoundToInt(s * 0.45f), glyphHeight = s, maxY = s
                };
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info) { return GetCharacterInfo(ch, out info, 0, FontStyle.Normal); }
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) { return GetCharacterInfo(ch, out info, size, FontStyle.Normal); }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            foreach (CharacterInfo ci in characterInfo)
                if (ci.index == ch && (ci.size == 0 || size == 0 || ci.size == size)) { info = ci; return true; }
            return m_made.TryGetValue(Key(ch, size, style), out info);
        }

        public bool HasCharacter(char c)
        {
            CharacterInfo ci;
            // In this stub a dynamic font claims every character; Unity checks the font's own
            // glyph set.
            return dynamic || GetCharacterInfo(c, out ci);
        }
    }
}
