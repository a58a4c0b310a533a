// Stand-in for the game's MenuButton: a placed button of a MenuButtonMenu; on action it sends its
// message to its owner.
using UnityEngine;

public class MenuButton : MonoBehaviour
{
    public string m_message;
    public bool m_enabled = true;
    private GameObject m_owner;
    private bool m_selected;

    public void Initialise(GameObject owner)
    {
        m_owner = owner;
        SetSelected(false);
    }

    public bool GetSelected()
    {
        return m_selected;
    }

    public virtual void SetSelected(bool selected)
    {
        m_selected = selected;
    }

    public virtual void OnAction()
    {
        if (!m_enabled || string.IsNullOrEmpty(m_message)) return;
        if (m_owner != null) m_owner.SendMessage(m_message, SendMessageOptions.DontRequireReceiver);
        else SendMessageUpwards(m_message, SendMessageOptions.DontRequireReceiver);
    }

    public static MenuButton Build(string name, string message, string label)
    {
        MenuButton button = SystemMenu.NewObject(null, name).AddComponent<MenuButton>();
        button.m_message = message;
        if (label != null) SystemMenu.NewText(button.transform, "Text", label, "CrawlMedium", Vector3.zero);
        return button;
    }
}
