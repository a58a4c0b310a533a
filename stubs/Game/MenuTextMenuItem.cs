// Stand-in for the game's MenuTextMenuItem: one item of a MenuTextMenu; on action it sends its message.
using UnityEngine;

public class MenuTextMenuItem : MonoBehaviour
{
    private string m_message;
    private float m_textSize = 1f;
    private float m_textSizeSelected = 1f;
    private GUIText m_textComponent;
    private Rect m_mouseRect;
    private Vector3 m_offset;
    protected MenuTextMenu m_menu;
    protected MenuTextMenuItemData m_data;
    protected bool m_selected;
    protected bool m_enabled = true;

    public virtual void Initialise(MenuTextMenu menu, MenuTextMenuItemData data)
    {
        m_menu = menu;
        m_data = data;
        m_message = data != null ? data.m_message : null;
        m_enabled = data == null || data.m_enabled;
        if (data != null && data.m_mouseRect.width > 0f) m_mouseRect = data.m_mouseRect;
        if (m_textComponent == null) m_textComponent = GetComponentInChildren<GUIText>(true);
        SetText(data != null ? data.m_text : null);
        SetSelected(false);
    }

    public string GetMessage()
    {
        return m_message;
    }

    public virtual string GetText()
    {
        if (m_textComponent != null) return m_textComponent.GetText();
        return m_data != null ? m_data.m_text : null;
    }

    // An item given a text shows it (a text label is made for it the first time).
    public virtual void SetText(string text)
    {
        if (m_data != null) m_data.m_text = text;
        if (m_textComponent == null && text != null)
        {
            gameObject.AddComponent<TextMesh>();
            m_textComponent = gameObject.AddComponent<GUIText>();
            SetSelected(m_selected);
        }
        if (m_textComponent != null) m_textComponent.SetText(text ?? string.Empty);
    }

    public Vector3 GetOffset()
    {
        return m_offset;
    }

    public bool GetEnabled()
    {
        return m_enabled;
    }

    public bool GetSelected()
    {
        return m_selected;
    }

    public virtual void SetSelected(bool selected)
    {
        m_selected = selected;
        if (m_textComponent != null) m_textComponent.SetFontScale(selected ? m_textSizeSelected : m_textSize);
    }

    // The item is chosen: its message goes to the menu's owner.
    public virtual void OnAction()
    {
        if (!m_enabled) return;
        if (m_menu != null) m_menu.SendItemMessage(m_message);
        else if (!string.IsNullOrEmpty(m_message)) SendMessageUpwards(m_message, SendMessageOptions.DontRequireReceiver);
    }
}
