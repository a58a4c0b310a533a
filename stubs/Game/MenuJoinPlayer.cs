// Stand-in for the game's MenuJoinPlayer: one player's panel of the join screen: press to join, then
// pick a god (m_deitySelect); its states are Join, Menu, Options, Controls, InputBinding, InputDiagram
// and DeitySelected (READY).
using UnityEngine;

public class MenuJoinPlayer : MonoBehaviour
{
    private int m_playerId;
    private PlayerData m_data;
    private MenuStateMachine m_states;
    private exSpriteAnimation m_inputDiagram;
    private MenuDeitySelectPlayer m_deitySelect;
    private MenuJoinOptions m_options;

    public void SetPlayerId(int playerId)
    {
        m_playerId = playerId;
        if (m_states != null) m_states.SetPlayerId(playerId);
    }

    private void OnEnterState()
    {
        if (m_data == null) m_data = SystemPlayers.GetPlayer(m_playerId);
        string state = m_states != null ? m_states.GetStateName() : string.Empty;
        if (m_inputDiagram == null) return;
        m_inputDiagram.gameObject.SetActive(state == "InputDiagram");
        // the diagram pictures the player's controller: a pad, or the keys
        if (state == "InputDiagram" && m_data != null)
            m_inputDiagram.Play(m_data.ControllerId >= eController.Pad1 && m_data.ControllerId <= eController.Pad4 ? "InputDiagramPad" : "InputDiagramKeys");
    }

    public PlayerData GetPlayerData()
    {
        return m_data;
    }

    // The join screen: four player panels, each with its god select, its controls page, its input
    // binding page and its input diagram, run by one state machine.
    public static GameObject BuildJoin(Transform parent)
    {
        GameObject join = SystemMenu.NewObject(parent, "MenuJoin", false);
        for (int i = 0; i < 4; i++)
        {
            GameObject root = SystemMenu.NewObject(join.transform, "MenuJoinPlayer" + (i + 1));
            root.transform.localPosition = new Vector3(-75f + 50f * i, 0f, 0f);
            MenuJoinPlayer panel = root.AddComponent<MenuJoinPlayer>();
            panel.m_playerId = i;
            GameObject press = SystemMenu.NewText(root.transform, "TextJoin", "PRESS TO JOIN", "CrawlMedium", Vector3.zero).gameObject;
            panel.m_deitySelect = MenuDeitySelectPlayer.Build(root.transform, i);
            panel.m_options = MenuJoinOptions.Build(root, i);
            GameObject diagram = SystemMenu.NewSprite(root.transform, "InputDiagram", "AtlasMenuMain", 0, Vector3.zero).gameObject;
            panel.m_inputDiagram = diagram.AddComponent<exSpriteAnimation>();
            foreach (string clip in new[] { "InputDiagramKeys", "InputDiagramPad" }) panel.m_inputDiagram.AddAnimation(DiagramClip(clip));
            GameObject ready = SystemMenu.NewText(root.transform, "TextReady", "READY", "CrawlMedium", Vector3.zero).gameObject;
            panel.m_states = root.AddComponent<MenuStateMachine>();
            panel.m_states.SetPlayerId(i);
            MenuState diagramState = SystemMenu.NewState("InputDiagram", diagram);
            diagramState.m_backState = "Options";
            diagramState.m_backTransitionOnInput = true;
            SystemMenu.AddStates(panel.m_states, SystemMenu.NewState("Join", press),
                SystemMenu.NewState("Menu", panel.m_deitySelect.gameObject),
                SystemMenu.NewState("Options", panel.m_options.GetOptionsMenu().gameObject),
                SystemMenu.NewState("Controls", panel.m_options.GetMenu().gameObject),
                SystemMenu.NewState("InputBinding", panel.m_options.GetBindingPage().gameObject),
                diagramState, SystemMenu.NewState("DeitySelected", ready));
            panel.m_options.SetStates(panel.m_states);
        }
        return join;
    }

    // A controls picture of the menu atlas.
    private static exSpriteAnimClip DiagramClip(string name)
    {
        exSpriteAnimClip clip = ScriptableObject.CreateInstance<exSpriteAnimClip>();
        clip.name = name;
        clip.frameInfos.Add(new exSpriteAnimClip.FrameInfo { atlas = SystemMenu.FindAsset<exAtlas>("AtlasMenuMain"), index = 0, length = 0.1f });
        clip.length = 0.1f;
        return clip;
    }

    // In Join the first free panel takes the controller that pressed Accept. A panel whose player left
    // shows Join again.
    private void Update()
    {
        if (m_states == null) return;
        string state = m_states.GetStateName();
        PlayerData pd = SystemPlayers.GetPlayer(m_playerId);
        if (state != "Join" && state != string.Empty && pd != null && !pd.IsActive) m_states.SetState("Join");
        else if (state == "Join")
        {
            if (pd == null || pd.IsActive || FirstFreePanel() != this) return;
            for (int c = 0; c < 8; c++)
                if (SystemInput.InputDown(eInput.Accept, (eController)c) && !ControllerTaken((eController)c))
                {
                    pd.Join((eController)c, false);
                    m_data = pd;
                    m_states.SetState("Menu");
                    return;
                }
        }
    }

    // Each frame of the state machine: in Menu, Special opens the controls page and Back on the god strip
    // leaves (the panel's other lists take their own Back); a chosen god queues DeitySelected, and Back
    // there goes back to the god select.
    private void OnUpdateState(string state)
    {
        PlayerData pd = SystemPlayers.GetPlayer(m_playerId);
        if (state == "Menu" && pd != null)
        {
            if (SystemInput.InputDown(eInput.Special, m_playerId)) m_states.SetState("Options");
            else if (SystemInput.InputDown(eInput.Back, m_playerId) && m_deitySelect.GetMenuTakesInput())
            {
                pd.Leave();
                m_states.SetState("Join");
            }
        }
        else if (state == "DeitySelected" && SystemInput.InputDown(eInput.Back, m_playerId)) m_states.SetState("Menu");
    }

    private static MenuJoinPlayer FirstFreePanel()
    {
        MenuJoinPlayer first = null;
        foreach (MenuJoinPlayer p in FindObjectsOfType<MenuJoinPlayer>())
            if (p.m_states != null && p.m_states.GetStateName() == "Join" && !SystemPlayers.GetPlayer(p.m_playerId).IsActive
                && (first == null || p.m_playerId < first.m_playerId)) first = p;
        return first;
    }

    private static bool ControllerTaken(eController c)
    {
        foreach (PlayerData p in SystemPlayers.GetPlayers())
            if (p != null && p.IsHuman && p.ControllerId == c) return true;
        return false;
    }
}
