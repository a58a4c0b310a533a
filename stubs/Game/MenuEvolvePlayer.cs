// Stand-in for the game's MenuEvolvePlayer: one player's evolve screen. Its button menu m_menu holds
// rows of three (the player's monster buttons in the middle column, then Ready); its states switch
// between the menu and the evolve page.
using System.Collections.Generic;
using UnityEngine;

public class MenuEvolvePlayer : MonoBehaviour
{
    private PlayerData m_playerData;
    private MenuButtonMenu m_menu;
    private OverlayText m_name;
    private GUIText m_textDescription;
    private MenuStateMachine m_states;
    private MenuEvolvePlayerEvolve m_evolve;
    private int m_evolveMonster = -1;
    private bool m_ready;
    private int m_playerIndex;

    // Shown at the end of a level: the panel takes its player.
    private void OnEnable()
    {
        Initialise(SystemPlayers.GetPlayer(m_playerIndex));
    }

    public void Initialise(PlayerData playerData)
    {
        m_playerData = playerData;
        m_ready = false;
        if (m_name != null) m_name.SetText(playerData != null ? "P" + (playerData.Id + 1) : string.Empty);
        if (m_states != null) m_states.SetPlayerId(playerData != null ? playerData.Id : -1);
        if (m_menu != null) m_menu.Initialise(gameObject, playerData != null ? playerData.Id : -1);
    }

    private void OnMenuInitialised()
    {
        InitMonsterButtons();
    }

    private void InitMonsterButtons()
    {
        if (m_menu == null) return;
        int monster = 0;
        for (int i = 1; i < m_menu.GetButtonCount(); i += 3)
        {
            MenuButton button = m_menu.GetButton(i);
            MenuButtonEvolveMonster b = button != null ? button.GetComponent<MenuButtonEvolveMonster>() : null;
            if (b != null) b.SetMonsterData(m_playerData, monster++);
        }
    }

    private void UpdateMenuDescriptionText()
    {
        if (m_textDescription == null || m_menu == null) return;
        MenuButton b = m_menu.GetButton(m_menu.GetSelectedId());
        MenuButtonEvolveMonster monster = b != null ? b.GetComponent<MenuButtonEvolveMonster>() : null;
        PlayerMonsterData data = monster != null ? monster.GetMonsterData() : null;
        m_textDescription.SetText(data != null && data.GetPrefab() != null ? data.GetPrefab().name : string.Empty);
    }

    private void OnUpdateState(string state)
    {
        if (state != "Menu") return;
        UpdateMenuDescriptionText();
        if (m_playerData != null && m_playerData.GetInputDownBack() && !m_menu.GetActioning()) MsgReady();
    }

    // A monster button: its evolve page opens.
    private void MsgEvolve()
    {
        MenuButton b = m_menu.GetButton(m_menu.GetSelectedId());
        MenuButtonEvolveMonster monster = b != null ? b.GetComponent<MenuButtonEvolveMonster>() : null;
        if (monster == null) return;
        m_evolveMonster = monster.GetMonsterId();
        if (m_states != null) m_states.SetState("Evolve");
        if (m_evolve != null) m_evolve.OnShow(m_playerData, monster.GetMonsterData());
    }

    private void MsgReady()
    {
        m_ready = true;
    }

    public bool GetReady()
    {
        return m_ready;
    }

    public int GetEvolveMonster()
    {
        return m_evolveMonster;
    }

    // The evolve screen: one panel a player, each its name plate, description, button menu (three
    // monster rows, then Ready) and evolve page.
    public static GameObject BuildEvolve(Transform parent)
    {
        GameObject evolve = SystemMenu.NewObject(parent, "MenuEvolve", false);
        for (int p = 0; p < 4; p++)
        {
            GameObject root = SystemMenu.NewObject(evolve.transform, "MenuEvolvePlayer" + (p + 1));
            root.transform.localPosition = new Vector3(-75f + 50f * p, 0f, 0f);
            MenuEvolvePlayer panel = root.AddComponent<MenuEvolvePlayer>();
            panel.m_playerIndex = p;
            TextMesh name = SystemMenu.NewTextMesh(root.transform, "Name", null, "CrawlMedium", new Vector3(0f, 45f, 0f));
            panel.m_name = name.gameObject.AddComponent<OverlayText>();
            panel.m_textDescription = SystemMenu.NewText(root.transform, "TextDescription", null, "CrawlTextBodyThin", new Vector3(0f, -60f, 0f));
            MenuButton[] cells = new MenuButton[11];
            for (int m = 0; m < 3; m++)
            {
                cells[1 + m * 3] = MenuButton.Build("ButtonMonster" + (m + 1), "MsgEvolve", null);
                cells[1 + m * 3].gameObject.AddComponent<MenuButtonEvolveMonster>();
                SystemMenu.NewSprite(cells[1 + m * 3].transform, "Monster", "AtlasMenuMain", 0, Vector3.zero);
            }
            cells[10] = MenuButton.Build("ButtonReady", "MsgReady", "READY");
            panel.m_menu = MenuButtonMenu.Build(root.transform, "Buttons", cells);
            panel.m_evolve = MenuEvolvePlayerEvolve.Build(root.transform);
            panel.m_states = root.AddComponent<MenuStateMachine>();
            MenuState evolveState = SystemMenu.NewState("Evolve", panel.m_evolve.gameObject);
            evolveState.m_backState = "Menu";
            evolveState.m_backTransitionOnInput = true;
            SystemMenu.AddStates(panel.m_states, SystemMenu.NewState("Menu", panel.m_menu.gameObject), evolveState);
        }
        return evolve;
    }
}
