// Stand-in for the game's MenuItemLibrary: an item of the library's lists (a category or an entry
// row), with a mark for new entries.
using UnityEngine;

public class MenuItemLibrary : MenuTextMenuItem
{
    private GameObject m_new;

    public void SetNew(bool isNew)
    {
        if (m_new != null) m_new.SetActive(isNew);
    }

    public static MenuItemLibrary BuildPrefab(Transform parent)
    {
        MenuItemLibrary row = SystemMenu.NewObject(parent, "ItemLibrary").AddComponent<MenuItemLibrary>();
        row.m_new = SystemMenu.NewSprite(row.transform, "New", "AtlasMenuMain", 0, new Vector3(-8f, 0f, 0f)).gameObject;
        return row;
    }
}
