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
        if (m_menuMain.m_itemsData.Count == 0)
        {
            m_menuMain.m_itemsData.Add(new MenuTextMenuItemData { m_text = "PLAY", m_message = "MsgStart" });
            m_menuMain.m_itemsData.Add(new MenuTextMenuItemData { m_text = "VAULT", m_message = "MsgLibrary" });
            m_menuMain.m_itemsData.Add(new MenuTextMenuItemData { m_text = "OPTIONS", m_message = "MsgOptions" });
            m_menuMain.m_itemsData.Add(new MenuTextMenuItemData { m_text = "CREDITS", m_message = "MsgCredits" });
            m_menuMain.m_itemsData.Add(new MenuTextMenuItemData { m_text = "QUIT", m_message = "MsgQuit" });
        }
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
}
