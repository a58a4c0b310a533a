// Stand-in for the game's MenuDeitySelectPlayer: one player's god-select panel. Its list m_menu holds
// Random, each god, then Trials; m_menuTrials lists the trial gods. The panel shows the selected god's
// portrait, name, texts and starting monsters; choosing one sets the player's god.
using System.Collections.Generic;
using UnityEngine;

public class MenuDeitySelectPlayer : MonoBehaviour
{
    private enum eSelectedItemType
    {
        None = 0,
        Random = 1,
        Deity = 2,
        Locked = 3,
        Trials = 4,
    }

    private int m_playerId;
    private MenuTextMenu m_menu;
    private MenuTextMenu m_menuTrials;
    private GameObject m_arrowL;
    private GameObject m_arrowR;
    private Deity m_deity;
    private exSpriteAnimation m_portrait;
    private TextMesh m_name;
    private GUIText m_text;
    private GUIText m_textFlavour;
    private exSprite[] m_monsters = new exSprite[0];
    private MenuItemImage m_prefabMenuItem;
    private MenuItemImage m_prefabMenuItemLocked;
    private exSpriteAnimClip m_deityPortraitDefault;
    private exSpriteAnimClip m_deityPortraitLocked;
    private eSelectedItemType m_selectedItemType;
    private int m_lastSelected = -2;
    private int m_lastSelectedTrials = -2;
    private bool m_selected;

    private void Start()
    {
        if (m_menu == null) return;
        m_menu.SetPlayerId(m_playerId);
        m_menu.SetOwner(gameObject);
        if (m_menu.m_itemsData.Count == 0)
        {
            m_menu.m_itemsData.Add(new MenuTextMenuItemData { m_message = "MsgSelect", m_prefabMenuItem = m_prefabMenuItem });
            foreach (Deity d in SystemDeity.GetDeities())
                if (!d.GetIsTrial())
                    m_menu.m_itemsData.Add(new MenuTextMenuItemData { m_message = "MsgSelect",
                        m_prefabMenuItem = SystemDeity.GetUnlocked(d) ? m_prefabMenuItem : m_prefabMenuItemLocked });
            m_menu.m_itemsData.Add(new MenuTextMenuItemData { m_message = "MsgTrials", m_prefabMenuItem = m_prefabMenuItem });
        }
        m_menu.Initialise(); // the strip holds its items once the panel has started
        if (m_menuTrials != null)
        {
            m_menuTrials.SetPlayerId(m_playerId);
            m_menuTrials.SetOwner(gameObject);
            if (m_menuTrials.m_itemsData.Count == 0)
                foreach (Deity d in SystemDeity.GetDeities())
                    if (d.GetIsTrial())
                        m_menuTrials.m_itemsData.Add(new MenuTextMenuItemData { m_message = "MsgSelectTrials", m_prefabMenuItem = m_prefabMenuItem });
        }
    }

    private void Update()
    {
        if (m_menuTrials != null && m_menuTrials.gameObject.activeSelf)
        {
            int t = m_menuTrials.GetSelectedId();
            if (t != m_lastSelectedTrials || m_selectedItemType == eSelectedItemType.None)
            {
                m_lastSelectedTrials = t;
                Deity d = TrialDeity(t);
                if (d != null) SetDeity(d, true);
            }
            if (SystemInput.InputDown(eInput.Back, m_playerId))
            {
                m_menuTrials.gameObject.SetActive(false);
                m_menu.gameObject.SetActive(true);
                m_lastSelected = -2;
            }
            return;
        }
        if (m_menu == null) return;
        int sel = m_menu.GetSelectedId();
        if (sel == m_lastSelected && m_selectedItemType != eSelectedItemType.None) return; // a cleared panel shows its god again
        m_lastSelected = sel;
        int count = m_menu.GetItemCount();
        if (sel == 0) SetRandomDeity();
        else if (sel == count - 1) SetTrialsDeity();
        else if (sel > 0)
        {
            Deity d = SystemDeity.GetDeity(sel - 1);
            if (d != null && SystemDeity.GetUnlocked(d)) SetDeity(d, true);
            else SetLockedDeity();
        }
        if (m_arrowL != null) m_arrowL.SetActive(m_menu.HasPrevColumn());
        if (m_arrowR != null) m_arrowR.SetActive(m_menu.HasNextColumn());
    }

    private Deity TrialDeity(int index)
    {
        int i = 0;
        foreach (Deity d in SystemDeity.GetDeities())
            if (d.GetIsTrial() && i++ == index) return d;
        return null;
    }

    private void SetRandomDeity()
    {
        m_deity = null;
        m_selectedItemType = eSelectedItemType.Random;
        ShowPanel("RANDOM", string.Empty, string.Empty, m_deityPortraitDefault, null);
    }

    private void SetTrialsDeity()
    {
        m_deity = null;
        m_selectedItemType = eSelectedItemType.Trials;
        ShowPanel("TRIALS", string.Empty, string.Empty, m_deityPortraitDefault, null);
    }

    private void SetLockedDeity()
    {
        m_deity = null;
        m_selectedItemType = eSelectedItemType.Locked;
        ShowPanel("LOCKED", string.Empty, string.Empty, m_deityPortraitLocked, null);
    }

    private void SetDeity(Deity deity, bool showMonsters)
    {
        m_deity = deity;
        m_selectedItemType = eSelectedItemType.Deity;
        ShowPanel(deity.GetName(), deity.GetText(), deity.GetTextFlavour(), deity.GetPortraitAnim(),
            showMonsters ? deity.GetStartingMonsters() : null);
    }

    private void ShowPanel(string name, string text, string flavour, exSpriteAnimClip portrait, GameObject[] monsters)
    {
        if (m_name != null) m_name.text = name ?? string.Empty;
        if (m_text != null) m_text.SetText(text ?? string.Empty);
        if (m_textFlavour != null) m_textFlavour.SetText(flavour ?? string.Empty);
        if (m_portrait != null && portrait != null)
        {
            if (m_portrait.GetAnimation(portrait.name) == null) m_portrait.AddAnimation(portrait);
            m_portrait.Play(portrait.name);
        }
        for (int i = 0; i < m_monsters.Length; i++)
            if (m_monsters[i] != null)
                m_monsters[i].gameObject.SetActive(monsters != null && i < monsters.Length && monsters[i] != null);
    }

    private void MsgSelect()
    {
        OnSelect(false);
    }

    private void MsgSelectTrials()
    {
        OnSelect(true);
    }

    private void MsgTrials()
    {
        if (m_menuTrials == null) return;
        m_menu.gameObject.SetActive(false);
        m_menuTrials.gameObject.SetActive(true);
        m_lastSelectedTrials = -2;
    }

    // The player takes the god of the strip's selected item (a random unlocked one for Random); the
    // join panel hears that the god is selected.
    private void OnSelect(bool trials)
    {
        int sel = trials ? m_menuTrials.GetSelectedId() : m_menu.GetSelectedId();
        Deity deity = trials ? TrialDeity(sel) : SystemDeity.GetDeity(sel - 1);
        if (!trials && sel == 0)
        {
            int id = SystemDeity.GetRandomUnlockedDeityId();
            deity = id >= 0 ? SystemDeity.GetDeity(id) : null;
        }
        if (deity == null || !SystemDeity.GetUnlocked(deity)) return;
        PlayerData player = SystemPlayers.GetPlayer(m_playerId);
        if (player != null) player.SetDeity(deity);
        m_selected = true;
        SendMessageUpwards("MsgQueueState", "DeitySelected", SendMessageOptions.DontRequireReceiver);
    }

    public int GetPlayerId()
    {
        return m_playerId;
    }

    // Whether the god strip reads the player's input (not while another list stands in its place).
    public bool GetMenuTakesInput()
    {
        return m_menu != null && m_menu.GetTakesInput();
    }

    // A player's god-select panel: the god strip (Menu) and the trials list, the portrait, the god's
    // name, texts and starting monsters, the TextWorships line and the column arrows.
    public static MenuDeitySelectPlayer Build(Transform parent, int playerId)
    {
        GameObject root = SystemMenu.NewObject(parent, "DeitySelect");
        MenuDeitySelectPlayer panel = root.AddComponent<MenuDeitySelectPlayer>();
        panel.m_playerId = playerId;
        Transform prefabs = SystemMenu.NewObject(root.transform, "Prefabs", false).transform;
        panel.m_prefabMenuItem = MenuItemImage.BuildPrefab(prefabs, "ItemDeity");
        panel.m_prefabMenuItemLocked = MenuItemImage.BuildPrefab(prefabs, "ItemDeityLocked");
        panel.m_menu = SystemMenu.NewList(root.transform, "Menu", root, new Vector3(0f, -30f, 0f));
        GameObject arrow = SystemMenu.NewSprite(prefabs, "Arrow", "AtlasMenuMain", 0, Vector3.zero).gameObject;
        panel.m_menu.SetLayout(3, 2, 6f, 6f, arrow); // three to a row, three rows shown
        panel.m_menu.SetPlayerId(playerId);
        panel.m_menuTrials = SystemMenu.NewList(root.transform, "MenuTrials", root, new Vector3(0f, -30f, 0f));
        panel.m_menuTrials.SetLayout(32, 0, 0f, 6f);
        panel.m_menuTrials.SetPlayerId(playerId);
        panel.m_menuTrials.gameObject.SetActive(false);
        panel.m_portrait = SystemMenu.NewSprite(root.transform, "Portrait", "AtlasMenuMain", 0, new Vector3(0f, 20f, 0f)).gameObject.AddComponent<exSpriteAnimation>();
        panel.m_name = SystemMenu.NewTextMesh(root.transform, "Name", null, "CrawlMedium", new Vector3(0f, 0f, 0f));
        SystemMenu.NewTextMesh(root.transform, "TextWorships", "WORSHIPS", "CrawlSmall", new Vector3(0f, 6f, 0f));
        panel.m_text = SystemMenu.NewText(root.transform, "Text", null, "CrawlTextBodyThin", new Vector3(0f, -8f, 0f));
        panel.m_textFlavour = SystemMenu.NewText(root.transform, "TextFlavour", null, "CrawlTextBodyThin", new Vector3(0f, -16f, 0f));
        panel.m_text.m_wrapWidth = panel.m_textFlavour.m_wrapWidth = 24f;
        panel.m_arrowL = SystemMenu.NewSprite(root.transform, "ArrowL", "AtlasMenuMain", 0, new Vector3(-20f, -30f, 0f)).gameObject;
        panel.m_arrowR = SystemMenu.NewSprite(root.transform, "ArrowR", "AtlasMenuMain", 0, new Vector3(20f, -30f, 0f)).gameObject;
        panel.m_monsters = new exSprite[3];
        for (int i = 0; i < 3; i++)
        {
            // each starter in its own box: the box's frame, and the monster clipped to it
            Transform box = SystemMenu.NewSprite(root.transform, "MonsterBox" + (i + 1), "AtlasMenuMain", 0, new Vector3(-10f + 10f * i, -45f, 0f)).transform;
            panel.m_monsters[i] = SystemMenu.NewSprite(box, "Monster", "AtlasMenuMain", 0, Vector3.zero);
            panel.m_monsters[i].gameObject.AddComponent<exClipping>();
        }
        return panel;
    }
}
