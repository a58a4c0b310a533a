// Stand-in for the game's MenuKeyboards: the page that sets up keyboards 1-4 for players sharing the
// keyboard: picking one asks for its keys one input at a time (its binding page: the moves, the
// actions, then the menus' Accept and Back), Reset clears them all.
using UnityEngine;

public class MenuKeyboards : MonoBehaviour
{
    private static readonly eInput[] Inputs = { eInput.Up, eInput.Down, eInput.Left, eInput.Right, eInput.Jump, eInput.Attack, eInput.Special, eInput.Accept, eInput.Back };

    private MenuTextMenu m_menuOptions;
    private MenuStateMachine m_state;
    private MenuInputBinding m_menuInputBind;
    private int m_keyboard = -1;
    private int m_step;
    private int[] m_binding;

    private void OnEnable()
    {
        if (m_menuOptions == null) return;
        m_menuOptions.SetOwner(gameObject);
        m_menuOptions.RegisterInitCallback(InitMenuText);
    }

    // Each keyboard's row says whether it has keys.
    private void InitMenuText()
    {
        for (int i = 0; i < 4; i++)
        {
            int at = m_menuOptions.m_itemsData.FindIndex(d => d.m_message == "MsgKeys" + (i + 1));
            if (at >= 0)
                m_menuOptions.SetItemString(at, "Keyboard " + (i + 1) + ":" + (SystemInput.GetBinding((eController)(4 + i)) != null ? "set" : "default"));
        }
    }

    private void MsgKeys1() { PickKeys(0); }
    private void MsgKeys2() { PickKeys(1); }
    private void MsgKeys3() { PickKeys(2); }
    private void MsgKeys4() { PickKeys(3); }

    private void PickKeys(int keyboard)
    {
        m_keyboard = keyboard;
        m_step = 0;
        m_binding = new int[(int)eInput.Count];
        if (m_state != null) m_state.SetState("Bind");
        if (m_menuInputBind != null) m_menuInputBind.Begin((eController)(4 + keyboard), Inputs[0]);
    }

    // The binding page got a key for the current input: the next input, or the keyboard is done.
    private void OnInputBound(int code)
    {
        if (m_keyboard < 0) return;
        m_binding[(int)Inputs[m_step]] = code;
        if (++m_step < Inputs.Length)
        {
            m_menuInputBind.Begin((eController)(4 + m_keyboard), Inputs[m_step]);
            return;
        }
        SystemInput.SetBinding((eController)(4 + m_keyboard), m_binding);
        OnKeysSelected(m_keyboard);
    }

    private void OnKeysSelected(int i)
    {
        m_keyboard = -1;
        if (m_state != null) m_state.SetState("Options");
        InitMenuText();
    }

    private void MsgReset()
    {
        for (int i = 0; i < 4; i++) SystemInput.SetBinding((eController)(4 + i), null);
        InitMenuText();
    }

    private void MsgBack()
    {
        if (Singleton<SystemMenu>.HasInstance()) SystemMenu.Instance.OpenMenu("MenuOptions");
    }

    public static MenuKeyboards Build(Transform parent)
    {
        GameObject root = SystemMenu.NewObject(parent, "MenuKeyboards", false);
        MenuKeyboards kb = root.AddComponent<MenuKeyboards>();
        kb.m_menuOptions = SystemMenu.NewList(root.transform, "Menu", root, Vector3.zero);
        for (int i = 0; i < 4; i++)
            kb.m_menuOptions.m_itemsData.Add(new MenuTextMenuItemData { m_text = "Keyboard " + (i + 1), m_message = "MsgKeys" + (i + 1) });
        kb.m_menuOptions.m_itemsData.Add(new MenuTextMenuItemData { m_text = "Reset", m_message = "MsgReset" });
        kb.m_menuOptions.m_itemsData.Add(new MenuTextMenuItemData { m_text = "Back", m_message = "MsgBack" });
        kb.m_menuInputBind = MenuInputBinding.Build(root.transform, false);
        kb.m_state = root.AddComponent<MenuStateMachine>();
        SystemMenu.AddStates(kb.m_state, SystemMenu.NewState("Options", kb.m_menuOptions.gameObject),
            SystemMenu.NewState("Bind", kb.m_menuInputBind.gameObject));
        return kb;
    }
}
