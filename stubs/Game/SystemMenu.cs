// Stand-in for the game's SystemMenu: the menus (children of this object, one active at a time),
// prompts, and the challenge and attract modes.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemMenu : Singleton<SystemMenu>
{
    private bool m_challengeMode;
    private bool m_attractMode;
    private Player m_challengeModeMonster;
    private eController m_challengeModeController = eController.None;
    private int m_bossAttemptsAllowed = 3;
    private GameObject m_currentMenu;
    private Action m_promptAction1;
    private Action m_promptAction2;
    private Action m_promptBack;
    private GameObject m_prompt;

    public static bool GetChallengeMode()
    {
        return Instance.m_challengeMode;
    }

    public static bool GetAttractMode()
    {
        return Instance.m_attractMode;
    }

    public static Player GetChallengeModeMonster()
    {
        return Instance.m_challengeModeMonster;
    }

    public static eController GetChallengeModeController()
    {
        return Instance.m_challengeModeController;
    }

    // Challenge mode for the monster, played with the controller; its library entry takes the score.
    public static void StartChallengeMode(Player monster, eController controller)
    {
        SystemMenu menu = Instance;
        menu.m_challengeMode = true;
        menu.m_challengeModeMonster = monster;
        menu.m_challengeModeController = controller;
        if (monster != null && Singleton<SystemLibrary>.HasInstance())
            SystemLibrary.SetChallengeEntry(SystemLibrary.GetMonsterEntry(monster.gameObject));
    }

    public static void EndChallengeMode()
    {
        Instance.m_challengeMode = false;
        Instance.m_challengeModeMonster = null;
    }

    public static void SetAttractMode(bool on)
    {
        Instance.m_attractMode = on;
    }

    public static int GetBossAttemptsAllowed()
    {
        return Instance.m_bossAttemptsAllowed;
    }

    public static void SetBossAttemptsAllowed(int attempts)
    {
        Instance.m_bossAttemptsAllowed = attempts;
    }

    // Shows the menu child of that name (hiding the one shown before); false when there is none.
    public bool OpenMenu(string name)
    {
        Transform t = transform.Find(name);
        if (t == null) return false;
        if (m_currentMenu != null && m_currentMenu != t.gameObject) m_currentMenu.SetActive(false);
        m_currentMenu = t.gameObject;
        m_currentMenu.SetActive(true);
        return true;
    }

    public void CloseMenu()
    {
        if (m_currentMenu != null) m_currentMenu.SetActive(false);
        m_currentMenu = null;
    }

    public GameObject GetCurrentMenu()
    {
        return m_currentMenu;
    }

    // What the shown menus say: each visible text, the items of each menu ("> " marks the selected one).
    public static string[] VisibleMenuTexts()
    {
        List<string> lines = new List<string>();
        HashSet<GUIText> inItems = new HashSet<GUIText>();
        foreach (MenuTextMenu menu in UnityEngine.Object.FindObjectsOfType<MenuTextMenu>())
        {
            MenuTextMenuItem selected = menu.GetSelectedItem();
            List<MenuTextMenuItem> items = new List<MenuTextMenuItem>(menu.GetComponentsInChildren<MenuTextMenuItem>());
            foreach (MenuTextMenuItem item in items)
            {
                foreach (GUIText g in item.GetComponentsInChildren<GUIText>()) inItems.Add(g);
                string text = item.GetText();
                if (!string.IsNullOrEmpty(text)) lines.Add((item == selected ? "> " : "  ") + text);
            }
        }
        foreach (GUIText g in UnityEngine.Object.FindObjectsOfType<GUIText>())
            if (!inItems.Contains(g) && !string.IsNullOrEmpty(g.GetText())) lines.Add(g.GetText());
        return lines.ToArray();
    }

    // A question with two answers for a player (-1: anyone); each answer runs its action.
    public void ShowPrompt(string title, string text, string option1, Action action1, string option2, Action action2,
        int playerId, Action onBack = null)
    {
        if (m_prompt != null) Destroy(m_prompt);
        m_promptAction1 = action1;
        m_promptAction2 = action2;
        m_promptBack = onBack;
        m_prompt = new GameObject("Prompt");
        m_prompt.transform.SetParent(transform, false);
        AddText(m_prompt, "Title", title);
        AddText(m_prompt, "Text", text);
        GameObject list = new GameObject("Menu");
        list.transform.SetParent(m_prompt.transform, false);
        MenuTextMenu menu = list.AddComponent<MenuTextMenu>();
        menu.m_itemsData.Add(new MenuTextMenuItemData { m_text = option1, m_message = "MsgPromptOption1" });
        menu.m_itemsData.Add(new MenuTextMenuItemData { m_text = option2, m_message = "MsgPromptOption2" });
        menu.SetOwner(gameObject);
        menu.SetPlayerId(playerId);
    }

    public bool GetPromptShown()
    {
        return m_prompt != null;
    }

    private static void AddText(GameObject parent, string name, string text)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<TextMesh>();
        go.AddComponent<GUIText>().SetText(text);
    }

    private void ClosePrompt(Action action)
    {
        if (m_prompt != null) Destroy(m_prompt);
        m_prompt = null;
        if (action != null) action();
    }

    private void MsgPromptOption1()
    {
        ClosePrompt(m_promptAction1);
    }

    private void MsgPromptOption2()
    {
        ClosePrompt(m_promptAction2);
    }

    private void Update()
    {
        if (m_prompt != null && m_promptBack != null && SystemInput.InputDown(eInput.Back)) ClosePrompt(m_promptBack);
    }
}
