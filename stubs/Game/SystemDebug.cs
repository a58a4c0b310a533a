// Stand-in for the game's SystemDebug: the game's debug mode, its developer settings and its debug
// menu (opened with Tab + BackQuote while enabled; each item runs its action).
using System;
using System.Collections.Generic;
using UnityEngine;

public class SystemDebug : Singleton<SystemDebug>
{
    public Weapon m_weaponOverride;
    public bool m_debugChallengeMode;
    public Player m_debugChallengeModePlayer;
    public bool m_debugTutorialMode;
    public string m_startAtTutorialSequence;
    public bool m_debugHeroBattle;
    public GameObject m_debugHeroBattleOverride;
    public bool m_achievementPlayerReqDisabled;
    public bool m_challengeModeHidePassedFeature;

    private bool m_enabled;
    private List<DebugMenuItem> m_menuItems = new List<DebugMenuItem>();
    private GameObject m_prefabDebugMenu;
    private GameObject m_debugMenu;

    protected override void Awake()
    {
        base.Awake();
        if (m_prefabDebugMenu == null)
        {
            m_prefabDebugMenu = new GameObject("DebugMenu");
            m_prefabDebugMenu.SetActive(false);
            m_prefabDebugMenu.transform.SetParent(transform, false);
        }
    }

    public static bool Enabled
    {
        get { return Singleton<SystemDebug>.HasInstance() && Instance.m_enabled; }
    }

    private void OnDebuggingEnabled()
    {
        m_enabled = true;
    }

    public static void AddDebugItem(string type, string name, Action action)
    {
        Instance.m_menuItems.Add(new DebugMenuItem { m_type = type, m_name = name, m_action = action });
    }

    public static bool GetDebugMenuOpen()
    {
        return Singleton<SystemDebug>.HasInstance() && Instance.m_debugMenu != null;
    }

    private void Update()
    {
        if (!m_enabled) return;
        if (Input.GetKey(KeyCode.Tab) && Input.GetKeyDown(KeyCode.BackQuote)) ToggleDebugMenu();
    }

    public void ToggleDebugMenu()
    {
        if (m_debugMenu != null)
        {
            Destroy(m_debugMenu);
            m_debugMenu = null;
        }
        else if (m_prefabDebugMenu != null)
        {
            m_debugMenu = (GameObject)Instantiate(m_prefabDebugMenu);
            m_debugMenu.SetActive(true);
        }
    }

    // The open debug menu: one button per item.
    private void OnGUI()
    {
        if (!m_enabled || m_debugMenu == null) return;
        GUILayout.BeginArea(new Rect(10f, 10f, 400f, Screen.height - 20f));
        foreach (DebugMenuItem item in m_menuItems.ToArray())
            if (GUILayout.Button(item.m_name) && item.m_action != null) item.m_action();
        GUILayout.EndArea();
    }
}
