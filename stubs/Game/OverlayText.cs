// Stand-in for the game's OverlayText: a text drawn over a menu (a name plate); it shows its text on
// the TextMesh beside it.
using UnityEngine;

public class OverlayText : MonoBehaviour
{
    private string m_text;

    public void SetText(string text)
    {
        m_text = text ?? string.Empty;
        TextMesh mesh = GetComponent<TextMesh>();
        if (mesh != null) mesh.text = m_text;
    }

    public string GetText()
    {
        return m_text;
    }
}
