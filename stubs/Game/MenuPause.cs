// Stand-in for the game's MenuPause: the pause menu of the player who paused (Resume, Tips, Quit);
// Tips shows the tip pages of its state machine m_tips until its Back state.
using UnityEngine;

public class MenuPause : MonoBehaviour
{
    private int m_playerId;
    private MenuTextMenu m_menuPause;
    private MenuStateMachine m_tips;

    private void Start()
    {
        if (m_menuPause == null) return;
        m_menuPause.SetOwner(gameObject);
        if (m_menuPause.m_itemsData.Count == 0)
        {
            m_menuPause.m_itemsData.Add(new MenuTextMenuItemData { m_text = "RESUME", m_message = "MsgResume" });
            m_menuPause.m_itemsData.Add(new MenuTextMenuItemData { m_text = "TIPS", m_message = "MsgTips" });
            m_menuPause.m_itemsData.Add(new MenuTextMenuItemData { m_text = "QUIT", m_message = "MsgQuit" });
        }
    }

    public void SetPlayerId(int playerId)
    {
        m_playerId = playerId;
        if (m_menuPause != null) m_menuPause.SetPlayerId(playerId);
        if (m_tips != null) m_tips.SetPlayerId(playerId);
    }

    public int GetPlayerId()
    {
        return m_playerId;
    }

    private void MsgResume()
    {
        gameObject.SetActive(false);
    }

    private void MsgTips()
    {
        if (m_tips == null) return;
        if (m_menuPause != null) m_menuPause.gameObject.SetActive(false);
        m_tips.gameObject.SetActive(true);
        m_tips.ResolveStateIds();
        m_tips.SetState(0);
    }

    private void MsgQuit()
    {
        gameObject.SetActive(false);
        if (Singleton<SystemMenu>.HasInstance()) SystemMenu.Instance.OpenMenu("MenuMain");
    }

    private void Update()
    {
        if (m_tips != null && m_tips.gameObject.activeSelf && m_tips.GetStateName() == "Back")
        {
            m_tips.gameObject.SetActive(false);
            if (m_menuPause != null) m_menuPause.gameObject.SetActive(true);
        }
    }
}
