// Stand-in for the game's MenuLibrary: the library (vault) menu: a strip of categories, then a
// category's entries (the monster grid, or the list of items, weapons or objects, or the achievements)
// with the selected entry's portrait and description; a found monster's cell starts its challenge.
using System.Collections.Generic;
using UnityEngine;

public class MenuLibrary : MonoBehaviour
{
    private enum eCategory
    {
        Monsters = 0,
        Weapons = 1,
        Items = 2,
        Objects = 3,
        Achievements = 4,
    }

    private MenuStateMachine m_states;
    private MenuTextMenu m_menuCategories;
    private MenuTextMenu m_menuItems;
    private MenuTextMenu m_menuItemsMonster;
    private MenuTextMenu m_menuItemsAchievements;
    private eCategory m_category;
    private int m_selectedCategory = -1;
    private int m_selectedItem = -1;
    private exSpriteAnimation m_portrait;
    private exSpriteAnimation m_spriteStamp;
    private TextMesh m_textButtonA;
    private GUIText m_textTitleAchievement;
    private GUIText m_textDescription;
    private GUIText m_textDescriptionMonster;
    private GUIText m_textDescriptionMonsterPassed;
    private GUIText m_textCategorySummary;
    private string m_stringMonstersCategorySummary = "{0} of {1} monsters found, {2} challenges passed";
    private string m_stringHeroChallenge = "Challenge: reach {0} ({1} best)";
    private string m_stringHeroChallengeNotAttempted = "Challenge: not attempted";
    private MenuItemLibraryMonster m_prefabMonsterCell;

    private void Awake()
    {
        foreach (MenuTextMenu m in new[] { m_menuCategories, m_menuItems, m_menuItemsMonster, m_menuItemsAchievements })
            if (m != null) m.SetOwner(gameObject);
    }

    private void OnEnable()
    {
        if (Singleton<SystemLibrary>.HasInstance()) SystemLibrary.UpdateHasNewEntries();
        m_selectedCategory = -1;
        m_selectedItem = -1;
    }

    // A page entered is drawn anew: its selected entry is read again.
    private void OnEnterState()
    {
        m_selectedItem = -1;
        if (m_states != null && m_states.GetStateName() == "Category") UpdateCategory(true, true);
    }

    private void Update()
    {
        string state = m_states != null ? m_states.GetStateName() : string.Empty;
        if (state == "Category") UpdateCategory(false, true);
        else if (state == "Monster" || state == "Achievements")
        {
            UpdateItem();
            if (SystemInput.InputDown(eInput.Back)) m_states.SetState("Category");
        }
    }

    // Redraws the category summary and stamp when the strip's selection changed (or when forced).
    private void UpdateCategory(bool force, bool showStamp)
    {
        int selected = m_menuCategories != null ? Mathf.Max(0, m_menuCategories.GetSelectedId()) : 0;
        if (!force && selected == m_selectedCategory) return;
        m_selectedCategory = selected;
        if (m_spriteStamp != null) m_spriteStamp.gameObject.SetActive(showStamp && selected <= (int)eCategory.Objects);
        if (m_textCategorySummary == null) return;
        m_textCategorySummary.gameObject.SetActive(selected == (int)eCategory.Monsters);
        if (selected != (int)eCategory.Monsters || !Singleton<SystemLibrary>.HasInstance()) return;
        int found = 0;
        foreach (SystemLibrary.LibraryEntryMonster e in SystemLibrary.GetMonsters()) if (e.IsFound(string.Empty)) found++;
        m_textCategorySummary.SetText(string.Format(m_stringMonstersCategorySummary, found, SystemLibrary.GetMonsters().Count,
            Mathf.RoundToInt(SystemLibrary.GetCompletionCountChallenges(string.Empty))));
    }

    private List<SystemLibrary.LibraryEntry> GetCategoryEntries(eCategory category)
    {
        switch (category)
        {
            case eCategory.Monsters: return new List<SystemLibrary.LibraryEntry>(SystemLibrary.GetMonsters().ToArray());
            case eCategory.Weapons: return SystemLibrary.GetWeapons();
            case eCategory.Items: return SystemLibrary.GetItems();
            case eCategory.Objects: return SystemLibrary.GetProps();
            default: return new List<SystemLibrary.LibraryEntry>();
        }
    }

    // Fills the category's page: monster cells, a list of entries, or the achievements.
    private void SetCategory(eCategory category)
    {
        m_category = category;
        if (category == eCategory.Achievements)
        {
            m_states.SetState("Achievements");
            m_menuItemsAchievements.Clear();
            foreach (AchievementBase a in FindObjectsOfType<AchievementBase>())
                m_menuItemsAchievements.AddItem(new MenuTextMenuItemData { m_text = a.m_name });
            m_menuItemsAchievements.SetSelectedItem(0);
            return;
        }
        m_states.SetState("Monster");
        if (m_textDescriptionMonsterPassed != null) m_textDescriptionMonsterPassed.gameObject.SetActive(false);
        List<SystemLibrary.LibraryEntry> entries = GetCategoryEntries(category);
        m_menuItems.Clear();
        m_menuItemsMonster.Clear();
        if (category == eCategory.Monsters)
        {
            foreach (SystemLibrary.LibraryEntry e in entries)
            {
                MenuItemLibraryMonster cell = m_menuItemsMonster.AddItem(new MenuTextMenuItemData
                    { m_message = "MsgStartChallenge", m_prefabMenuItem = m_prefabMonsterCell }) as MenuItemLibraryMonster;
                if (cell != null) cell.SetMonster(e.m_prefab != null ? e.m_prefab.GetComponent<Player>() : null, e as SystemLibrary.LibraryEntryMonster);
            }
            m_menuItemsMonster.SetSelectedItem(0);
        }
        else
        {
            for (int i = 0; i < entries.Count; i++)
                m_menuItems.AddItem(new MenuTextMenuItemData { m_text = (i + 1) + " " + (entries[i].IsFound(string.Empty) ? entries[i].m_name : "???") });
            m_menuItems.SetSelectedItem(0);
        }
    }

    // Shows the selected entry's portrait and description when the selection changed.
    private void UpdateItem()
    {
        MenuTextMenu list = m_category == eCategory.Monsters ? m_menuItemsMonster
            : m_category == eCategory.Achievements ? m_menuItemsAchievements : m_menuItems;
        int selected = list != null ? list.GetSelectedId() : -1;
        if (selected == m_selectedItem) return;
        m_selectedItem = selected;
        List<SystemLibrary.LibraryEntry> entries = GetCategoryEntries(m_category);
        if (selected < 0 || selected >= entries.Count) return;
        SystemLibrary.LibraryEntry e = entries[selected];
        bool found = e.IsFound(string.Empty);
        e.SetSeen(string.Empty);
        if (m_portrait != null && e.m_portrait != null && found)
        {
            if (m_portrait.GetAnimation(e.m_portrait.name) == null) m_portrait.AddAnimation(e.m_portrait);
            m_portrait.Play(e.m_portrait.name);
        }
        SystemLibrary.LibraryEntryMonster m = e as SystemLibrary.LibraryEntryMonster;
        GUIText desc = m != null ? m_textDescriptionMonster : m_textDescription;
        if (desc != null) desc.SetText(found ? e.m_description : "???");
        if (m_textDescriptionMonsterPassed != null)
            m_textDescriptionMonsterPassed.gameObject.SetActive(m != null && found && m.GetChallengePassed(string.Empty));
        if (m != null && m_textDescriptionMonster != null && found)
            m_textDescriptionMonster.SetText(e.m_description + "\n" + (m.GetHighScore(string.Empty) > 0
                ? string.Format(m_stringHeroChallenge, m.m_targetScore, m.GetHighScore(string.Empty))
                : m_stringHeroChallengeNotAttempted));
        if (m_textButtonA != null) m_textButtonA.gameObject.SetActive(m != null && found);
    }

    // The selected monster's challenge starts.
    private void StartChallenge()
    {
        int selected = m_menuItemsMonster != null ? m_menuItemsMonster.GetSelectedId() : -1;
        List<SystemLibrary.LibraryEntryMonster> monsters = SystemLibrary.GetMonsters();
        if (selected < 0 || selected >= monsters.Count || !monsters[selected].IsFound(string.Empty)) return;
        Player monster = monsters[selected].m_prefab != null ? monsters[selected].m_prefab.GetComponent<Player>() : null;
        if (monster != null) SystemMenu.StartChallengeMode(monster, eController.Keyboard);
    }

    private void MsgStartChallenge() { StartChallenge(); }
    private void MsgCategoryMonsters() { SetCategory(eCategory.Monsters); }
    private void MsgCategoryWeapons() { SetCategory(eCategory.Weapons); }
    private void MsgCategoryItems() { SetCategory(eCategory.Items); }
    private void MsgCategoryObjects() { SetCategory(eCategory.Objects); }
    private void MsgCategoryAchievements() { SetCategory(eCategory.Achievements); }

    private void MsgBack()
    {
        if (Singleton<SystemMenu>.HasInstance()) SystemMenu.Instance.OpenMenu("MenuMain");
    }

    // The vault: the category strip, the entry list, the monster grid (cells from an inactive prefab),
    // the achievements list, the portrait, the stamp and the texts.
    public static MenuLibrary Build(Transform parent)
    {
        GameObject root = SystemMenu.NewObject(parent, "MenuLibrary", false);
        MenuLibrary lib = root.AddComponent<MenuLibrary>();
        Transform prefabs = SystemMenu.NewObject(root.transform, "Prefabs", false).transform;
        MenuItemLibrary row = MenuItemLibrary.BuildPrefab(prefabs);
        lib.m_prefabMonsterCell = MenuItemLibraryMonster.BuildPrefab(prefabs);

        lib.m_menuCategories = SystemMenu.NewList(root.transform, "Categories", root, new Vector3(-40f, 30f, 0f));
        lib.m_menuCategories.m_prefabMenuItem = row;
        lib.m_menuCategories.m_itemsData.Add(new MenuTextMenuItemData { m_text = "MONSTERS", m_message = "MsgCategoryMonsters" });
        lib.m_menuCategories.m_itemsData.Add(new MenuTextMenuItemData { m_text = "WEAPONS", m_message = "MsgCategoryWeapons" });
        lib.m_menuCategories.m_itemsData.Add(new MenuTextMenuItemData { m_text = "ITEMS", m_message = "MsgCategoryItems" });
        lib.m_menuCategories.m_itemsData.Add(new MenuTextMenuItemData { m_text = "OBJECTS", m_message = "MsgCategoryObjects" });
        lib.m_menuCategories.m_itemsData.Add(new MenuTextMenuItemData { m_text = "ACHIEVEMENTS", m_message = "MsgCategoryAchievements" });
        lib.m_menuCategories.m_itemsData.Add(new MenuTextMenuItemData { m_text = "BACK", m_message = "MsgBack" });
        lib.m_menuItems = SystemMenu.NewList(root.transform, "Items", root, new Vector3(-40f, 30f, 0f));
        lib.m_menuItems.m_prefabMenuItem = row;
        lib.m_menuItems.SetLayout(1, 9, 6f, 0f);
        lib.m_menuItemsMonster = SystemMenu.NewList(root.transform, "ItemsMonster", root, new Vector3(-40f, 30f, 0f));
        lib.m_menuItemsMonster.m_prefabMenuItem = lib.m_prefabMonsterCell;
        lib.m_menuItemsMonster.SetLayout(6, 3, 12f, 12f);
        lib.m_menuItemsAchievements = SystemMenu.NewList(root.transform, "ItemsAchievements", root, new Vector3(-40f, 30f, 0f));
        lib.m_menuItemsAchievements.m_prefabMenuItem = row;

        GameObject portrait = SystemMenu.NewSprite(root.transform, "Portrait", "AtlasMenuMain", 0, new Vector3(40f, 20f, 0f)).gameObject;
        lib.m_portrait = portrait.AddComponent<exSpriteAnimation>();
        GameObject stamp = SystemMenu.NewSprite(root.transform, "Stamp", "AtlasMenuMain", 0, new Vector3(40f, -20f, 0f)).gameObject;
        lib.m_spriteStamp = stamp.AddComponent<exSpriteAnimation>();
        lib.m_textButtonA = SystemMenu.NewTextMesh(root.transform, "TextButtonA", "A: CHALLENGE", "CrawlSmall", new Vector3(40f, -50f, 0f));
        lib.m_textTitleAchievement = SystemMenu.NewText(root.transform, "TextTitleAchievement", null, "CrawlMedium", new Vector3(40f, 40f, 0f));
        lib.m_textDescription = SystemMenu.NewText(root.transform, "TextDescription", null, "CrawlTextBodyThin", new Vector3(40f, 0f, 0f));
        lib.m_textDescriptionMonster = SystemMenu.NewText(root.transform, "TextDescriptionMonster", null, "CrawlTextBodyThin", new Vector3(40f, 0f, 0f));
        lib.m_textDescriptionMonsterPassed = SystemMenu.NewText(root.transform, "TextDescriptionMonsterPassed", "CHALLENGE PASSED", "CrawlSmall", new Vector3(40f, -10f, 0f));
        lib.m_textCategorySummary = SystemMenu.NewText(root.transform, "TextCategorySummary", null, "CrawlTextBodyThin", new Vector3(40f, 0f, 0f));
        lib.m_textDescription.m_wrapWidth = lib.m_textDescriptionMonster.m_wrapWidth = lib.m_textCategorySummary.m_wrapWidth = 30f;

        lib.m_states = root.AddComponent<MenuStateMachine>();
        SystemMenu.AddStates(lib.m_states,
            SystemMenu.NewState("Category", lib.m_menuCategories.gameObject, lib.m_textCategorySummary.gameObject, stamp),
            SystemMenu.NewState("Monster", lib.m_menuItems.gameObject, lib.m_menuItemsMonster.gameObject, portrait,
                lib.m_textDescription.gameObject, lib.m_textDescriptionMonster.gameObject,
                lib.m_textDescriptionMonsterPassed.gameObject, lib.m_textButtonA.gameObject),
            SystemMenu.NewState("Achievements", lib.m_menuItemsAchievements.gameObject, lib.m_textTitleAchievement.gameObject));
        return lib;
    }
}
