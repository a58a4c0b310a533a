// Stand-in for the game's MenuMain: the title and main menu (Play, Library, Options, Credits, Quit).
using UnityEngine;

public class MenuMain : MonoBehaviour
{
    private MenuTextMenu m_menuMain;
    private MenuStateMachine m_states;

    private void Start()
    {
        if (m_menuMain == null) return;
        m_menuMain.SetOwner(gameObject);
    }

    // Play: the players join.
    private void MsgStart()
    {
        Open("MenuJoin");
    }

    private void MsgLibrary()
    {
        Open("MenuLibrary");
    }

    private void MsgOptions()
    {
        Open("MenuOptions");
    }

    private void MsgCredits()
    {
        Open("MenuCredits");
    }

    private void MsgQuit()
    {
        Application.Quit();
    }

    private static void Open(string menu)
    {
        if (Singleton<SystemMenu>.HasInstance()) SystemMenu.Instance.OpenMenu(menu);
    }

    // The game's title menu: the Title sprite, the BuildNumber line and the Menu list.
    public static MenuMain Build(Transform parent)
    {
        GameObject root = SystemMenu.NewObject(parent, "MenuMain", false);
        MenuMain main = root.AddComponent<MenuMain>();
        GameObject title = SystemMenu.NewSprite(root.transform, "Title", "AtlasMenuMain", 0, new Vector3(0f, 40f, 0f)).gameObject;
        GameObject build = SystemMenu.NewTextMesh(root.transform, "BuildNumber", null, "CrawlSmall", new Vector3(60f, -60f, 0f)).gameObject;
        build.AddComponent<MenuBuildNumber>();
        main.m_menuMain = SystemMenu.NewList(root.transform, "Menu", root, new Vector3(0f, -10f, 0f));
        main.m_menuMain.m_itemsData.Add(new MenuTextMenuItemData { m_text = "PLAY", m_message = "MsgStart" });
        main.m_menuMain.m_itemsData.Add(new MenuTextMenuItemData { m_text = "VAULT", m_message = "MsgLibrary" });
        main.m_menuMain.m_itemsData.Add(new MenuTextMenuItemData { m_text = "OPTIONS", m_message = "MsgOptions" });
        main.m_menuMain.m_itemsData.Add(new MenuTextMenuItemData { m_text = "CREDITS", m_message = "MsgCredits" });
        main.m_menuMain.m_itemsData.Add(new MenuTextMenuItemData { m_text = "QUIT", m_message = "MsgQuit" });
        main.m_states = root.AddComponent<MenuStateMachine>();
        SystemMenu.AddStates(main.m_states, SystemMenu.NewState("MenuLoop", title, build, main.m_menuMain.gameObject));
        return main;
    }
}
