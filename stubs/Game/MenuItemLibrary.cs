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
}
