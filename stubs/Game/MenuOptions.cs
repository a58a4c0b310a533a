// Stand-in for the game's MenuOptions: the options list (tutorial, screen flicker, keyboards, reset
// controls, back).
using UnityEngine;

public class MenuOptions : MonoBehaviour
{
    private MenuTextMenu m_menuOptions;
    private bool m_tutorial = true;
    private bool m_flicker = true;

    private void OnEnable()
    {
        if (m_menuOptions == null) return;
        m_menuOptions.SetOwner(gameObject);
        m_menuOptions.RegisterInitCallback(InitMenuText);
    }

    private void InitMenuText()
    {
        m_menuOptions.SetItemString(Index("MsgTutorial"), "Tutorial: " + (m_tutorial ? "ON" : "OFF"));
        m_menuOptions.SetItemString(Index("MsgFlicker"), "Flicker: " + (m_flicker ? "ON" : "OFF"));
    }

    private int Index(string message)
    {
        return m_menuOptions.m_itemsData.FindIndex(d => d != null && d.m_message == message);
    }

    public bool GetTutorial()
    {
        return m_tutorial;
    }

    public bool GetFlicker()
    {
        return m_flicker;
    }

    private void MsgTutorial()
    {
        m_tutorial = !m_tutorial;
        InitMenuText();
    }

    private void MsgFlicker()
    {
        m_flicker = !m_flicker;
        InitMenuText();
    }

    private void MsgKeyboards()
    {
        if (Singleton<SystemMenu>.HasInstance()) SystemMenu.Instance.OpenMenu("MenuKeyboards");
    }

    private void MsgResetControls()
    {
        for (int c = 0; c < 8; c++) SystemInput.SetBinding((eController)c, null);
    }

    private void MsgBack()
    {
        if (Singleton<SystemMenu>.HasInstance()) SystemMenu.Instance.OpenMenu("MenuMain");
    }

    public static MenuOptions Build(Transform parent)
    {
        GameObject root = SystemMenu.NewObject(parent, "MenuOptions", false);
        MenuOptions options = root.AddComponent<MenuOptions>();
        SystemMenu.NewText(root.transform, "Title", "OPTIONS", "CrawlMedium", new Vector3(0f, 40f, 0f));
        options.m_menuOptions = SystemMenu.NewList(root.transform, "Menu", root, Vector3.zero);
        options.m_menuOptions.m_itemsData.Add(new MenuTextMenuItemData { m_message = "MsgTutorial" });
        options.m_menuOptions.m_itemsData.Add(new MenuTextMenuItemData { m_message = "MsgFlicker" });
        options.m_menuOptions.m_itemsData.Add(new MenuTextMenuItemData { m_text = "Keyboards", m_message = "MsgKeyboards" });
        options.m_menuOptions.m_itemsData.Add(new MenuTextMenuItemData { m_text = "Reset Controls", m_message = "MsgResetControls" });
        options.m_menuOptions.m_itemsData.Add(new MenuTextMenuItemData { m_text = "Back", m_message = "MsgBack" });
        return options;
    }
}
