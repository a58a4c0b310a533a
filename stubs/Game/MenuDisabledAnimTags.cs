// Stand-in for the game's MenuDisabledAnimTags: greys a menu sprite while its item is disabled.
using UnityEngine;

public class MenuDisabledAnimTags : MonoBehaviour
{
    public Color m_disabledColor = Color.gray;
    private MenuTextMenuItem m_item;

    private void Update()
    {
        if (m_item == null) m_item = GetComponentInParent<MenuTextMenuItem>();
        exSprite sprite = GetComponent<exSprite>();
        if (m_item != null && sprite != null) sprite.color = m_item.GetEnabled() ? Color.white : m_disabledColor;
    }
}
