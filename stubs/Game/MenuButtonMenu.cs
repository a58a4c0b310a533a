// Stand-in for the game's MenuButtonMenu: buttons placed on a grid of m_columns per row (null where a
// cell is empty); the player moves between them and presses the selected one.
using System.Collections.Generic;
using UnityEngine;

public class MenuButtonMenu : MonoBehaviour
{
    private List<MenuButton> m_items = new List<MenuButton>();
    private List<MenuButton> m_itemsAll = new List<MenuButton>();
    private GameObject m_owner;
    private int m_columns = 3;
    private int m_selectedItem = -1;
    private int m_playerId = -1;
    private bool m_actioning;
    private bool m_initialised;

    public void Initialise(GameObject owner, int playerId)
    {
        m_owner = owner;
        m_playerId = playerId;
        m_itemsAll.Clear();
        foreach (MenuButton b in m_items)
            if (b != null)
            {
                b.Initialise(owner);
                m_itemsAll.Add(b);
            }
        m_initialised = true;
        if (m_selectedItem < 0 || GetButton(m_selectedItem) == null) SetSelectedItem(m_items.FindIndex(b => b != null), true);
        if (owner != null) owner.SendMessage("OnMenuInitialised", SendMessageOptions.DontRequireReceiver);
    }

    public MenuButton GetButton(int id)
    {
        return id >= 0 && id < m_items.Count ? m_items[id] : null;
    }

    public int GetButtonCount()
    {
        return m_items.Count;
    }

    public int GetSelectedId()
    {
        return m_selectedItem;
    }

    // silent: no selection sound.
    public void SetSelectedItem(int id, bool silent)
    {
        if (GetButton(id) == null) return;
        m_selectedItem = id;
        for (int i = 0; i < m_items.Count; i++)
            if (m_items[i] != null) m_items[i].SetSelected(i == id);
    }

    public bool GetActioning()
    {
        return m_actioning;
    }

    public void ActionSelected()
    {
        MenuButton b = GetButton(m_selectedItem);
        if (b == null) return;
        m_actioning = true;
        try { b.OnAction(); }
        finally { m_actioning = false; }
    }

    // The next button from the selected one by step, skipping empty cells; -1 when there is none.
    private int Next(int step)
    {
        for (int i = m_selectedItem + step; i >= 0 && i < m_items.Count; i += step)
        {
            if (Mathf.Abs(step) == 1 && i / m_columns != m_selectedItem / m_columns) return -1;
            if (m_items[i] != null) return i;
        }
        return -1;
    }

    private void Update()
    {
        if (!m_initialised || m_selectedItem < 0) return;
        int to = -1;
        if (Down(eInput.Up)) to = Next(-m_columns);
        else if (Down(eInput.Down)) to = Next(m_columns);
        else if (Down(eInput.Left)) to = Next(-1);
        else if (Down(eInput.Right)) to = Next(1);
        else if (Down(eInput.Accept)) ActionSelected();
        if (to >= 0) SetSelectedItem(to, false);
    }

    private bool Down(eInput input)
    {
        return m_playerId >= 0 ? SystemInput.InputDown(input, m_playerId) : SystemInput.InputDown(input);
    }

    // A button menu of rows of three; a null cell is left empty.
    public static MenuButtonMenu Build(Transform parent, string name, MenuButton[] cells)
    {
        MenuButtonMenu menu = SystemMenu.NewObject(parent, name).AddComponent<MenuButtonMenu>();
        for (int i = 0; i < cells.Length; i++)
        {
            if (cells[i] != null)
            {
                cells[i].transform.SetParent(menu.transform, false);
                cells[i].transform.localPosition = new Vector3(20f * (i % 3 - 1), -18f * (i / 3), 0f);
            }
            menu.m_items.Add(cells[i]);
        }
        return menu;
    }
}
