// Stand-in for the game's MenuItemLibraryMonster: a cell of the library's monster grid: the monster's
// picture, or a silhouette until found, with marks for new and challenge passed.
using UnityEngine;

public class MenuItemLibraryMonster : MenuTextMenuItem
{
    private exSprite m_image;
    private exSprite m_background;
    private MenuFlashEffect m_flashEffect;
    private GameObject m_new;
    private GameObject m_challengePassed;
    private bool m_found;
    private Color m_textColor = Color.white;
    private Color m_textColorDisabled = Color.gray;
    private Player m_monster;

    public void SetMonster(Player monster)
    {
        m_monster = monster;
        m_found = false;
        if (m_image != null) m_image.gameObject.SetActive(monster != null);
        if (m_new != null) m_new.SetActive(false);
        if (m_challengePassed != null) m_challengePassed.SetActive(false);
    }

    public void SetMonster(Player monster, SystemLibrary.LibraryEntryMonster libraryEntry)
    {
        SetMonster(monster);
        if (libraryEntry == null) return;
        m_found = libraryEntry.IsFound(string.Empty);
        exSprite src = monster != null ? monster.GetComponent<exSprite>() : null;
        if (m_image != null && src != null)
        {
            m_image.atlas = src.atlas;
            m_image.index = src.index;
            m_image.color = m_found ? Color.white : Color.black;
        }
        if (m_new != null) m_new.SetActive(libraryEntry.IsNew(string.Empty));
        if (m_challengePassed != null) m_challengePassed.SetActive(libraryEntry.GetChallengePassed(string.Empty));
        if (m_flashEffect != null) m_flashEffect.StartFlash(m_found ? m_textColor : m_textColorDisabled, 1f);
    }

    public Player GetMonster()
    {
        return m_monster;
    }

    public bool GetFound()
    {
        return m_found;
    }

    // A found monster's cell starts its challenge.
    public override void OnAction()
    {
        if (m_found) base.OnAction();
    }

    // The cell prefab: background, picture (which flashes), and the new and challenge-passed marks.
    public static MenuItemLibraryMonster BuildPrefab(Transform parent)
    {
        MenuItemLibraryMonster cell = SystemMenu.NewObject(parent, "ItemLibraryMonster").AddComponent<MenuItemLibraryMonster>();
        cell.m_background = SystemMenu.NewSprite(cell.transform, "Background", "AtlasMenuMain", 0, Vector3.zero);
        cell.m_image = SystemMenu.NewSprite(cell.transform, "Image", "AtlasMenuMain", 0, new Vector3(0f, 0f, -0.1f));
        cell.m_flashEffect = cell.m_image.gameObject.AddComponent<MenuFlashEffect>();
        cell.m_new = SystemMenu.NewSprite(cell.transform, "New", "AtlasMenuMain", 0, new Vector3(4f, 4f, -0.2f)).gameObject;
        cell.m_challengePassed = SystemMenu.NewSprite(cell.transform, "ChallengePassed", "AtlasMenuMain", 0, new Vector3(-4f, 4f, -0.2f)).gameObject;
        return cell;
    }
}
