// Stand-in for the game's GUIText: a text label of the game's menus and HUD; it keeps the text it was
// given and shows it (wrapped to its wrap width, in characters) on the TextMesh beside it.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GUIText : MonoBehaviour
{
    // The last wrap: the source text and width it was made for, and its lines.
    private class TextWrapper
    {
        public string m_source;
        public float m_width;
        public string m_wrapped;
    }

    public float m_wrapWidth;
    private string m_originalText;
    private TextWrapper m_textWrapper;
    private float m_fontScale = 1f;
    private float m_baseCharacterSize = -1f;

    public void SetText(string text)
    {
        m_originalText = text ?? string.Empty;
        TextMesh mesh = GetComponent<TextMesh>();
        if (mesh == null) return;
        if (m_wrapWidth <= 0f)
        {
            mesh.text = m_originalText;
            return;
        }
        if (m_textWrapper == null || m_textWrapper.m_source != m_originalText || m_textWrapper.m_width != m_wrapWidth)
            m_textWrapper = new TextWrapper { m_source = m_originalText, m_width = m_wrapWidth, m_wrapped = Wrap(m_originalText, (int)m_wrapWidth) };
        mesh.text = m_textWrapper.m_wrapped;
    }

    public string GetText()
    {
        return m_originalText;
    }

    public float GetWrapWidth()
    {
        return m_wrapWidth;
    }

    public void SetWrapWidth(float width)
    {
        m_wrapWidth = width;
        m_textWrapper = null;
        if (m_originalText != null) SetText(m_originalText);
    }

    public void SetFontScale(float scale)
    {
        m_fontScale = scale;
        TextMesh mesh = GetComponent<TextMesh>();
        if (mesh == null) return;
        if (m_baseCharacterSize < 0f) m_baseCharacterSize = mesh.characterSize;
        mesh.characterSize = m_baseCharacterSize * scale;
    }

    public float GetFontScale()
    {
        return m_fontScale;
    }

    private static string Wrap(string text, int width)
    {
        if (width <= 0) return text;
        StringBuilder sb = new StringBuilder();
        foreach (string para in text.Split('\n'))
        {
            if (sb.Length > 0) sb.Append('\n');
            int lineLength = 0;
            foreach (string word in para.Split(' '))
            {
                if (lineLength > 0 && lineLength + 1 + word.Length > width)
                {
                    sb.Append('\n');
                    lineLength = 0;
                }
                else if (lineLength > 0)
                {
                    sb.Append(' ');
                    lineLength++;
                }
                sb.Append(word);
                lineLength += word.Length;
            }
        }
        return sb.ToString();
    }
}
