// Stand-in for the game's MenuJoinOptions: a player's controls page on the join screen: the list of
// controls (with Back), and rebinding through its input-binding page.
using System.Collections.Generic;
using UnityEngine;

public class MenuJoinOptions : MonoBehaviour
{
    private int m_playerId;
    private MenuTextMenu m_menuControls;
    private MenuStateMachine m_states;
    private MenuInputBinding m_menuInputBinding;

    private static readonly string[] Rebindable = { "Up", "Down", "Left", "Right", "Jump", "Attack", "Special" };

    private void OnEnable()
    {
        if (m_menuControls == null) return;
        m_menuControls.SetOwner(gameObject);
        m_menuControls.SetPlayerId(m_playerId);
        m_menuControls.RegisterInitCallback(UpdateItemTextControls);
    }

    private void OnEnterState()
    {
        if (m_states != null && m_states.GetStateName() == "Options") UpdateItemTextControls();
    }

    private eController Controller()
    {
        PlayerData pd = SystemPlayers.GetPlayer(m_playerId);
        return pd != null ? pd.ControllerId : eController.None;
    }

    // Each control's row shows what it is bound to.
    private void UpdateItemTextControls()
    {
        eController c = Controller();
        int[] binding = c != eController.None ? SystemInput.GetBinding(c) : null;
        for (int k = 0; k < m_menuControls.m_itemsData.Count; k++)
        {
            string msg = m_menuControls.m_itemsData[k].m_message;
            string name = msg != null && msg.StartsWith("MsgControls") ? msg.Substring("MsgControls".Length) : null;
            if (System.Array.IndexOf(Rebindable, name) < 0) continue;
            eInput input = (eInput)System.Enum.Parse(typeof(eInput), name);
            int bound = binding != null && (int)input < binding.Length ? binding[(int)input] : 0;
            m_menuControls.SetItemString(k, name + ":" + (bound == 0 ? "default" : ((KeyCode)bound).ToString()));
        }
    }

    private void Redefine(eInput input)
    {
        if (m_menuInputBinding != null) m_menuInputBinding.Begin(Controller(), input);
        if (m_states != null) m_states.SetState("InputBinding");
    }

    private void MsgControlsUp() { Redefine(eInput.Up); }
    private void MsgControlsDown() { Redefine(eInput.Down); }
    private void MsgControlsLeft() { Redefine(eInput.Left); }
    private void MsgControlsRight() { Redefine(eInput.Right); }
    private void MsgControlsBack() { if (m_states != null) m_states.SetState("Menu"); }
    private void MsgControlsJump() { Redefine(eInput.Jump); }
    private void MsgControlsAttack() { Redefine(eInput.Attack); }
    private void MsgControlsSpecial() { Redefine(eInput.Special); }

    private void MsgControlsReset()
    {
        eController c = Controller();
        if (c != eController.None) SystemInput.SetBinding(c, null);
        UpdateItemTextControls();
    }

    // The binding page got its press: the control takes it.
    private void OnControlsRedefineComplete(int code)
    {
        eController c = Controller();
        if (c != eController.None && m_menuInputBinding != null)
        {
            int[] binding = SystemInput.GetBinding(c) ?? new int[(int)eInput.Count];
            binding[(int)m_menuInputBinding.GetInput()] = code;
            SystemInput.SetBinding(c, binding);
        }
        if (m_states != null) m_states.SetState("Options");
    }

    // The controls page (its Menu list) and its input binding page, on the player's panel.
    public static MenuJoinOptions Build(GameObject panel, int playerId)
    {
        MenuJoinOptions options = panel.AddComponent<MenuJoinOptions>();
        options.m_playerId = playerId;
        options.m_menuControls = SystemMenu.NewList(panel.transform, "Controls", panel, Vector3.zero);
        options.m_menuControls.SetPlayerId(playerId);
        foreach (string name in Rebindable)
            options.m_menuControls.m_itemsData.Add(new MenuTextMenuItemData { m_text = name, m_message = "MsgControls" + name });
        options.m_menuControls.m_itemsData.Add(new MenuTextMenuItemData { m_text = "Diagram", m_message = "MsgControlsDiagram" });
        options.m_menuControls.m_itemsData.Add(new MenuTextMenuItemData { m_text = "Reset", m_message = "MsgControlsReset" });
        options.m_menuControls.m_itemsData.Add(new MenuTextMenuItemData { m_text = "Back", m_message = "MsgControlsBack" });
        options.m_menuInputBinding = MenuInputBinding.Build(panel.transform, true);
        return options;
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

    private void MsgControlsDiagram()
    {
        if (m_states != null) m_states.SetState("InputDiagram");
    }
}
