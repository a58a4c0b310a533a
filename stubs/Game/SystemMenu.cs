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
    private const int BossAttemptsPerGame = 3;
    private int m_bossAttemptsAllowed = BossAttemptsPerGame;
    private GameObject m_currentMenu;
    private Action m_promptAction1;
    private Action m_promptAction2;
    private Action m_promptBack;
    private GameObject m_prompt;
    private float m_titleIntroLeft;

    // The game's menus, each an inactive child until shown.
    protected override void Awake()
    {
        base.Awake();
        MenuMain.Build(transform);
        MenuOptions.Build(transform);
        MenuKeyboards.Build(transform);
        MenuCredits.Build(transform);
        MenuLibrary.Build(transform);
        MenuJoinPlayer.BuildJoin(transform);
        MenuEvolvePlayer.BuildEvolve(transform);
        MenuPause.Build(transform);
        MenuBoss.Build(transform);
    }

    // ---- pieces the menus are built from ----

    // An object under parent; a menu's root starts inactive so its scripts wake when it is shown.
    public static GameObject NewObject(Transform parent, string name, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (!active) go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static T FindAsset<T>(string name) where T : UnityEngine.Object
    {
        foreach (T a in Resources.FindObjectsOfTypeAll<T>()) if (a != null && a.name == name) return a;
        return null;
    }

    // The game's font of that name (made once when no font has it).
    public static Font GetFont(string name)
    {
        Font f = FindAsset<Font>(name);
        return f != null ? f : new Font(name);
    }

    public static TextMesh NewTextMesh(Transform parent, string name, string text, string font, Vector3 at)
    {
        TextMesh mesh = NewObject(parent, name).AddComponent<TextMesh>();
        mesh.transform.localPosition = at;
        mesh.font = GetFont(font);
        mesh.text = text ?? string.Empty;
        return mesh;
    }

    public static GUIText NewText(Transform parent, string name, string text, string font, Vector3 at)
    {
        GUIText g = NewTextMesh(parent, name, null, font, at).gameObject.AddComponent<GUIText>();
        g.SetText(text);
        return g;
    }

    // A sprite of the named atlas (AtlasMenuMain for the menus).
    public static exSprite NewSprite(Transform parent, string name, string atlas, int index, Vector3 at)
    {
        exSprite sprite = NewObject(parent, name).AddComponent<exSprite>();
        sprite.transform.localPosition = at;
        sprite.SetSprite(FindAsset<exAtlas>(atlas), index);
        return sprite;
    }

    public static MenuTextMenu NewList(Transform parent, string name, GameObject owner, Vector3 at)
    {
        MenuTextMenu list = NewObject(parent, name).AddComponent<MenuTextMenu>();
        list.transform.localPosition = at;
        list.SetOwner(owner);
        return list;
    }

    // A state that turns on its objects and turns off the others of the machine.
    public static MenuState NewState(string name, params GameObject[] turnOn)
    {
        MenuState s = new MenuState { m_name = name };
        s.m_turnOn.AddRange(turnOn);
        return s;
    }

    public static void AddStates(MenuStateMachine machine, params MenuState[] states)
    {
        machine.m_states.AddRange(states);
        foreach (MenuState s in states)
            foreach (MenuState other in states)
                if (other != s)
                    foreach (GameObject go in other.m_turnOn)
                        if (!s.m_turnOn.Contains(go) && !s.m_turnOff.Contains(go)) s.m_turnOff.Add(go);
        machine.ResolveStateIds();
    }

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

    // A new game has the game's boss tries again (tries added during a game last that game).
    public void OnStartGame()
    {
        m_bossAttemptsAllowed = BossAttemptsPerGame;
    }

    // The title intro at the game's start: the main menu opens once it has played for that long.
    public void PlayTitleIntro(float seconds)
    {
        m_titleIntroLeft = seconds;
    }

    // Shows the menu child of that name (hiding the one shown before); false when there is none.
    public bool OpenMenu(string name)
    {
        m_titleIntroLeft = 0f;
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

    // What the shown menus say: every text drawn (its renderer on, not faded out), an item's marked "> " when
    // its menu selects it.
    public static string[] VisibleMenuTexts()
    {
        List<string> lines = new List<string>();
        List<TextMesh> meshes = new List<TextMesh>(UnityEngine.Object.FindObjectsOfType<TextMesh>());
        // reading order: top to bottom, then left to right
        meshes.Sort((a, b) => a.transform.position.y != b.transform.position.y
            ? b.transform.position.y.CompareTo(a.transform.position.y) : a.transform.position.x.CompareTo(b.transform.position.x));
        foreach (TextMesh mesh in meshes)
        {
            Renderer drawn = mesh.GetComponent<Renderer>();
            if (string.IsNullOrEmpty(mesh.text) || mesh.color.a <= 0f || (drawn != null && !drawn.isVisible)) continue;
            MenuTextMenuItem item = mesh.GetComponentInParent<MenuTextMenuItem>();
            lines.Add(item == null ? mesh.text : (item.GetSelected() ? "> " : "  ") + mesh.text);
        }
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
        if (m_titleIntroLeft > 0f && (m_titleIntroLeft -= Time.deltaTime) <= 0f) OpenMenu("MenuMain");
        if (m_prompt != null && m_promptBack != null && SystemInput.InputDown(eInput.Back)) ClosePrompt(m_promptBack);
    }
}
