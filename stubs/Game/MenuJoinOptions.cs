// Stand-in for the game's MenuJoinOptions: a player's options on the join screen: the Options list
// (controls, redefine, diagram, back), the Controls page listing each input's binding (reset, back),
// and the redefine run through its input-binding page, one input after another.
using UnityEngine;

public class MenuJoinOptions : MonoBehaviour
{
    private static readonly eInput[] Inputs = { eInput.Up, eInput.Down, eInput.Left, eInput.Right, eInput.Jump, eInput.Attack, eInput.Special };

    private int m_playerId;
    private MenuTextMenu m_menuOptions;
    private MenuTextMenu m_menuControls;
    private MenuStateMachine m_states;
    private MenuInputBinding m_menuInputBinding;
    private int m_step = -1;
    private int[] m_binding;

    private void OnEnable()
    {
        if (m_menuControls != null) m_menuControls.RegisterInitCallback(UpdateItemTextControls);
    }

    private void OnEnterState()
    {
        if (m_states != null && m_states.GetStateName() == "Controls") UpdateItemTextControls();
    }

    private eController Controller()
    {
        PlayerData pd = SystemPlayers.GetPlayer(m_playerId);
        return pd != null ? pd.ControllerId : eController.None;
    }

    // Each input's row shows what it is bound to.
    private void UpdateItemTextControls()
    {
        eController c = Controller();
        int[] binding = c != eController.None ? SystemInput.GetBinding(c) : null;
        foreach (eInput input in Inputs)
        {
            int at = m_menuControls.m_itemsData.FindIndex(d => d != null && d.m_message == null && d.m_text != null
                && d.m_text.StartsWith(Name(input) + ":"));
            int bound = binding != null && (int)input < binding.Length ? binding[(int)input] : 0;
            if (at >= 0) m_menuControls.SetItemString(at, Name(input) + ":" + (bound == 0 ? "default" : ((KeyCode)bound).ToString()));
        }
    }

    private static string Name(eInput input)
    {
        return input == eInput.Up ? "Up" : input == eInput.Down ? "Down" : input.ToString();
    }

    private void MsgOptionsControls() { if (m_states != null) m_states.SetState("Controls"); }
    private void MsgOptionsDiagram() { if (m_states != null) m_states.SetState("InputDiagram"); }
    private void MsgOptionsBack() { if (m_states != null) m_states.SetState("Menu"); }
    private void MsgControlsBack() { if (m_states != null) m_states.SetState("Options"); }

    // Redefine: the binding page asks for each input in turn.
    private void MsgOptionsRedefine()
    {
        if (Controller() == eController.None || m_menuInputBinding == null) return;
        m_step = 0;
        m_binding = new int[(int)eInput.Count];
        if (m_states != null) m_states.SetState("InputBinding");
        m_menuInputBinding.Begin(Controller(), Inputs[0]);
    }

    private void OnInputBound(int code)
    {
        if (m_step < 0) return;
        m_binding[(int)Inputs[m_step]] = code;
        if (++m_step < Inputs.Length) m_menuInputBinding.Begin(Controller(), Inputs[m_step]);
        else OnControlsRedefineComplete();
    }

    private void OnControlsRedefineComplete()
    {
        m_step = -1;
        SystemInput.SetBinding(Controller(), m_binding);
        if (m_states != null) m_states.SetState("Options");
    }

    private void MsgControlsReset()
    {
        eController c = Controller();
        if (c != eController.None) SystemInput.SetBinding(c, null);
        UpdateItemTextControls();
    }

    // The Options and Controls lists and the input binding page, on the player's panel.
    public static MenuJoinOptions Build(GameObject panel, int playerId)
    {
        MenuJoinOptions options = panel.AddComponent<MenuJoinOptions>();
        options.m_playerId = playerId;
        options.m_menuOptions = SystemMenu.NewList(panel.transform, "Options", panel, Vector3.zero);
        options.m_menuOptions.SetPlayerId(playerId);
        options.m_menuOptions.m_itemsData.Add(new MenuTextMenuItemData { m_text = "CONTROLS", m_message = "MsgOptionsControls" });
        options.m_menuOptions.m_itemsData.Add(new MenuTextMenuItemData { m_text = "REDEFINE", m_message = "MsgOptionsRedefine" });
        options.m_menuOptions.m_itemsData.Add(new MenuTextMenuItemData { m_text = "DIAGRAM", m_message = "MsgOptionsDiagram" });
        options.m_menuOptions.m_itemsData.Add(new MenuTextMenuItemData { m_text = "BACK", m_message = "MsgOptionsBack" });
        options.m_menuControls = SystemMenu.NewList(panel.transform, "Controls", panel, Vector3.zero);
        options.m_menuControls.SetPlayerId(playerId);
        foreach (eInput input in Inputs)
            options.m_menuControls.m_itemsData.Add(new MenuTextMenuItemData { m_text = Name(input) + ":default", m_enabled = false });
        options.m_menuControls.m_itemsData.Add(new MenuTextMenuItemData { m_text = "RESET", m_message = "MsgControlsReset" });
        options.m_menuControls.m_itemsData.Add(new MenuTextMenuItemData { m_text = "BACK", m_message = "MsgControlsBack" });
        options.m_menuInputBinding = MenuInputBinding.Build(panel.transform, true);
        return options;
    }

    public MenuTextMenu GetOptionsMenu()
    {
        return m_menuOptions;
    }

    public MenuTextMenu GetMenu()
    {
        return m_menuControls;
    }

    public MenuInputBinding GetBindingPage()
    {
        return m_menuInputBinding;
    }

    public void SetStates(MenuStateMachine states)
    {
        m_states = states;
    }
}
