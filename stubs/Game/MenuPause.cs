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

    // A player paused the run: the game stops under the menu until it closes.
    public static void Open(int playerId)
    {
        if (!SystemMenu.Get.OpenMenu("MenuPause")) return;
        SystemMenu.Get.GetCurrentMenu().GetComponent<MenuPause>().SetPlayerId(playerId);
        SystemTime.PauseGame();
    }

    private void OnDisable()
    {
        if (SystemTime.Paused) SystemTime.UnPauseGame();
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
        if (Singleton<SystemGame>.HasInstance()) SystemGame.Get.QuitGame();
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

    // The pause menu: its list, and the tip pages (MenuTipVitae, MenuTipControls: a Tab, a Line, a
    // small header and a body each) in the Tips container of the tips state machine, ending in Back.
    public static MenuPause Build(Transform parent)
    {
        GameObject root = SystemMenu.NewObject(parent, "MenuPause", false);
        MenuPause pause = root.AddComponent<MenuPause>();
        pause.m_menuPause = SystemMenu.NewList(root.transform, "Menu", root, Vector3.zero);
        pause.m_menuPause.m_itemsData.Add(new MenuTextMenuItemData { m_text = "RESUME", m_message = "MsgResume" });
        pause.m_menuPause.m_itemsData.Add(new MenuTextMenuItemData { m_text = "TIPS", m_message = "MsgTips" });
        pause.m_menuPause.m_itemsData.Add(new MenuTextMenuItemData { m_text = "QUIT", m_message = "MsgQuit" });
        GameObject machine = SystemMenu.NewObject(root.transform, "TipsMachine");
        Transform tips = SystemMenu.NewObject(machine.transform, "Tips").transform;
        GameObject vitae = TipPage(tips, "MenuTipVitae", "VITAE", "Your hero grows stronger with each level.");
        GameObject controls = TipPage(tips, "MenuTipControls", "CONTROLS", "Move, attack and use your special to fight.");
        pause.m_tips = machine.AddComponent<MenuStateMachine>();
        MenuState first = SystemMenu.NewState("TipVitae", vitae);
        first.m_nextState = "TipControls";
        MenuState second = SystemMenu.NewState("TipControls", controls);
        foreach (MenuState s in new[] { first, second })
        {
            s.m_backState = "Back";
            s.m_transitionOnInput = s.m_backTransitionOnInput = true;
        }
        SystemMenu.AddStates(pause.m_tips, first, second, SystemMenu.NewState("Back"));
        machine.SetActive(false);
        return pause;
    }

    private static GameObject TipPage(Transform tips, string name, string header, string body)
    {
        GameObject page = SystemMenu.NewObject(tips, name);
        SystemMenu.NewSprite(page.transform, "Tab", "AtlasMenuMain", 0, new Vector3(-40f, 30f, 0f));
        SystemMenu.NewSprite(page.transform, "Line", "AtlasMenuMain", 0, new Vector3(0f, 24f, 0f));
        SystemMenu.NewTextMesh(page.transform, "Header", header, "CrawlSmall", new Vector3(-36f, 30f, 0f));
        SystemMenu.NewTextMesh(page.transform, "Body", body, "CrawlTextBodyThin", new Vector3(-40f, 18f, 0f));
        page.SetActive(false);
        return page;
    }
}
