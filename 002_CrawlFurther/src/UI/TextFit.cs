/*
 * Lays text out for a TextMesh-backed GUIText by adding up the font's own glyph advances. Words
 * are wrapped greedily against a width the caller gives for each line index, and the last line is
 * cut with "..." when a line limit is passed. Set anchors the GUIText at a top-left point, turns
 * off its own wrapping and hands it the joined lines, and LineHeight gives callers the spacing of
 * one line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CrawlFurther.Compat;
using UnityEngine;

namespace CrawlFurther.UI
{
    // Wraps text by hand: measures the font's own advances and lays the lines out
    // against a width given per line.
    internal static class TextFit
    {
        public delegate float LineWidth(int line);

        // Places a GUIText at a top-left corner and sets the laid-out lines.
        public static void Set(GUIText g, string text, Vector2 topLeft, LineWidth width, int maxLines)
        {
            if (g == null) return;
            TextMesh m = g.GetComponent<TextMesh>();
            // Without a TextMesh the text is set unwrapped.
            if (m == null) { g.SetText(text); return; }
            Vector3 p = g.transform.localPosition;
            g.transform.localPosition = new Vector3(topLeft.x, topLeft.y, p.z);
            m.anchor = TextAnchor.UpperLeft;
            m.alignment = TextAlignment.Left;
            g.SetWrapWidth(0);
            g.SetText(string.Join("\n", Lines(m, text ?? "", width, maxLines).ToArray()));
        }

        public static float LineHeight(TextMesh tm)
        {
            // 7 is the fallback when there is no font.
            if (tm == null || tm.font == null) return 7f;
            return tm.font.lineHeight * tm.lineSpacing * Scale(tm);
        }

        private static float Scale(TextMesh tm)
        {
            int rs = tm.fontSize > 0 ? tm.fontSize : tm.font.fontSize;
            float fs = tm.font.fontSize > 0 ? tm.font.fontSize : rs;
            // With characterSize 1, fontSize 16 and a font size of 8, the scale is 1 * 0.1 * 16 /
            // 8 = 0.2.
            return tm.characterSize * 0.1f * rs / fs;
        }

        public static List<string> Lines(TextMesh tm, string text, LineWidth width, int maxLines)
        {
            List<string> outv = new List<string>();
            text = text.Replace("\r", string.Empty);
            // Asks for every glyph of the text, plus '.' for the ellipsis, so that their advances
            // can be read.
            if (tm.font != null) tm.font.RequestCharactersInTexture(text + ".", FontSize(tm), tm.fontStyle);
            float space = Advance(tm, ' ');

            foreach (string para in text.Split(new[] { '\n' }))
            {
                StringBuilder line = new StringBuilder();
                float lw = 0f;
                foreach (string word in para.Split(' '))
                {
                    float ww = Width(tm, word);
                    // The width callback gets the index of the line now being filled, so each line
                    // can have its own width.
                    float max = width(outv.Count);
                    // The line.Length check keeps a word wider than max on a line of its own
                    // instead of looping.
                    if (line.Length > 0 && lw + space + ww > max)
                    {
                        outv.Add(line.ToString());
                        line.Length = 0;
                        lw = 0f;
                    }
                    if (line.Length > 0) { line.Append(' '); lw += space; }
                    line.Append(word);
                    lw += ww;
                }
                // Each paragraph ends its line, so empty paragraphs stay as blank lines.
                outv.Add(line.ToString());
            }

            while (outv.Count > 0 && outv[outv.Count - 1].Length == 0) outv.RemoveAt(outv.Count - 1);

            // maxLines of 0 or less means no limit.
            if (maxLines > 0 && outv.Count > maxLines)
            {
                outv.RemoveRange(maxLines, outv.Count - maxLines);
                int li = maxLines - 1;
                string s = outv[li];
                float w = width(li), dots = Width(tm, "...");
                while (s.Length > 0 && Width(tm, s) + dots > w) s = s.Substring(0, s.Length - 1);
                outv[li] = s.TrimEnd() + "...";
            }
            return outv;
        }

        private static int FontSize(TextMesh tm) { return tm.fontSize > 0 ? tm.fontSize : (tm.font != null ? tm.font.fontSize : 0); }

        private static float Advance(TextMesh tm, char c)
        {
            CharacterInfo ci;
            if (tm.font != null && tm.font.GetCharacterInfo(c, out ci, FontSize(tm), tm.fontStyle))
                return ci.advance * tm.characterSize * 0.1f;
            // 4 is used when the font is missing or has no glyph for the character.
            return 4f;
        }

        // Text between '<' and '>' is markup and takes no width.
        public static float Width(TextMesh tm, string s)
        {
            float w = 0f;
            bool tag = false;
            foreach (char c in s)
            {
                // An unclosed '<' makes the rest of the string take no width.
                if (c == '<') tag = true;
                else if (tag) { if (c == '>') tag = false; }
                else w += Advance(tm, c);
            }
            return w;
        }
    }
}
