// Stand-in for the game's MenuTextMenuItemData: the data an item of a MenuTextMenu is built from.
using System;
using UnityEngine;

[Serializable]
public class MenuTextMenuItemData
{
    public string m_text;
    public string m_message;
    public bool m_enabled = true;
    public bool m_visible = true;
    public MenuTextMenuItem m_prefabMenuItem;
    public ePlatform m_platforms = ePlatform.kPlatform_All;
    public Rect m_mouseRect;
}
