// Stand-in for the game's MenuTextMenu: a list (or grid) of menu items built from m_itemsData, with a
// selection the player moves; choosing an item sends its message to the menu's owner.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MenuTextMenu : MonoBehaviour
{
    public List<MenuTextMenuItemData> m_itemsData = new List<MenuTextMenuItemData>();
    public MenuTextMenuItem m_prefabMenuItem;

    private List<MenuTextMenuItem> m_itemsAll = new List<MenuTextMenuItem>();
    private List<MenuTextMenuItem> m_items = new List<MenuTextMenuItem>();
    private bool m_initialised;
    private int m_maxItems;
    private int m_scrollOffset;
    private int m_columns = 1;
    private float m_itemSpacing = 1f;
    private float m_columnSpacing = 4f;
    private GameObject m_arrowUp;
    private GameObject m_arrowDown;
    private GameObject m_prefabArrow;
    private Vector2 m_arrowOffset = new Vector2(0f, 1f);
    private int m_selectedItem = -1;
    private int m_playerId = -1;
    private GameObject m_owner;
    private bool m_active = true;
    private List<Action> m_initCallbacks = new List<Action>();
    private int m_shownFrame = -1;

    // A list shown this frame takes no input until the next: the press that showed it is not its own.
    private void OnEnable()
    {
        m_shownFrame = Time.frameCount;
    }

    private void Start()
    {
        if (!m_initialised) Initialise();
    }

    public void Initialise()
    {
        foreach (MenuTextMenuItem item in m_itemsAll)
            if (item != null) Destroy(item.gameObject);
        m_itemsAll.Clear();
        foreach (MenuTextMenuItemData data in m_itemsData) m_itemsAll.Add(MakeItem(data));
        if (m_prefabArrow != null && m_arrowUp == null)
        {
            m_arrowUp = (GameObject)Instantiate(m_prefabArrow, transform);
            m_arrowDown = (GameObject)Instantiate(m_prefabArrow, transform);
        }
        UpdateItemPositions();
        if (m_items.Count > 0) SetSelectedItem(Mathf.Clamp(m_selectedItem, 0, m_items.Count - 1));
        m_initialised = true;
        List<Action> callbacks = new List<Action>(m_initCallbacks);
        m_initCallbacks.Clear();
        foreach (Action a in callbacks) a();
    }

    public void RegisterInitCallback(Action callback)
    {
        if (m_initialised) callback();
        else m_initCallbacks.Add(callback);
    }

    private MenuTextMenuItem MakeItem(MenuTextMenuItemData data)
    {
        MenuTextMenuItem prefab = data.m_prefabMenuItem != null ? data.m_prefabMenuItem : m_prefabMenuItem;
        MenuTextMenuItem item;
        if (prefab != null)
        {
            item = (MenuTextMenuItem)Instantiate(prefab, transform);
            item.gameObject.SetActive(true);
        }
        else
        {
            GameObject go = new GameObject("Item");
            go.transform.SetParent(transform, false);
            item = go.AddComponent<MenuTextMenuItem>();
        }
        item.name = string.IsNullOrEmpty(data.m_text) ? "Item" : data.m_text;
        item.Initialise(this, data);
        return item;
    }

    public MenuTextMenuItem AddItem(MenuTextMenuItemData data)
    {
        return InsertItem(m_itemsData.Contains(data) ? m_itemsData.IndexOf(data) : m_itemsData.Count, data);
    }

    // Builds the item for data at index of the full list; data joins m_itemsData there unless it is in it.
    public MenuTextMenuItem InsertItem(int index, MenuTextMenuItemData data)
    {
        if (data == null) return null;
        index = Mathf.Clamp(index, 0, m_itemsAll.Count);
        if (!m_itemsData.Contains(data)) m_itemsData.Insert(Mathf.Min(index, m_itemsData.Count), data);
        MenuTextMenuItem item = MakeItem(data);
        m_itemsAll.Insert(index, item);
        MenuTextMenuItem selected = GetSelectedItem();
        UpdateItemPositions();
        if (selected != null) m_selectedItem = m_items.IndexOf(selected);
        return item;
    }

    public void Clear()
    {
        foreach (MenuTextMenuItem item in m_itemsAll)
            if (item != null) Destroy(item.gameObject);
        m_itemsAll.Clear();
        m_items.Clear();
        m_itemsData.Clear();
        m_selectedItem = -1;
        m_scrollOffset = 0;
        UpdateItemPositions();
    }

    private void UpdateItemPositions()
    {
        m_items.Clear();
        for (int i = 0; i < m_itemsAll.Count; i++)
            if (m_itemsAll[i] != null && (i >= m_itemsData.Count || m_itemsData[i].m_visible)) m_items.Add(m_itemsAll[i]);
        int cols = Mathf.Max(1, m_columns);
        int rows = m_items.Count == 0 ? 0 : (m_items.Count - 1) / cols + 1;
        for (int i = 0; i < m_itemsAll.Count; i++)
            if (m_itemsAll[i] != null && !m_items.Contains(m_itemsAll[i])) m_itemsAll[i].gameObject.SetActive(false);
        for (int i = 0; i < m_items.Count; i++)
        {
            int row = i / cols - m_scrollOffset;
            bool shown = m_maxItems <= 0 || (row >= 0 && row <= m_maxItems);
            m_items[i].gameObject.SetActive(shown);
            m_items[i].transform.localPosition = new Vector3(m_columnSpacing * ((i % cols) - (cols - 1) * 0.5f),
                -row * m_itemSpacing, 0f) + m_items[i].GetOffset();
        }
        if (m_arrowUp != null)
        {
            m_arrowUp.SetActive(m_maxItems > 0 && m_scrollOffset > 0);
            m_arrowUp.transform.localPosition = new Vector3(m_arrowOffset.x, m_arrowOffset.y, 0f);
        }
        if (m_arrowDown != null)
        {
            m_arrowDown.SetActive(m_maxItems > 0 && m_scrollOffset + m_maxItems < rows - 1);
            m_arrowDown.transform.localPosition = new Vector3(m_arrowOffset.x, -(m_maxItems + 1) * m_itemSpacing - m_arrowOffset.y, 0f);
        }
    }

    public int GetItemCount()
    {
        return m_items.Count;
    }

    public int GetSelectedId()
    {
        return m_selectedItem;
    }

    public MenuTextMenuItem GetSelectedItem()
    {
        return m_selectedItem >= 0 && m_selectedItem < m_items.Count ? m_items[m_selectedItem] : null;
    }

    public string GetSelectedString()
    {
        MenuTextMenuItem item = GetSelectedItem();
        return item != null ? item.GetText() : null;
    }

    public void SetSelectedItem(int id)
    {
        if (m_items.Count == 0) { m_selectedItem = -1; return; }
        id = Mathf.Clamp(id, 0, m_items.Count - 1);
        for (int i = 0; i < m_items.Count; i++) m_items[i].SetSelected(i == id);
        m_selectedItem = id;
        if (m_maxItems > 0)
        {
            int row = id / Mathf.Max(1, m_columns);
            if (row < m_scrollOffset) m_scrollOffset = row;
            if (row > m_scrollOffset + m_maxItems) m_scrollOffset = row - m_maxItems;
            UpdateItemPositions();
        }
    }

    public void SetItemString(int index, string text)
    {
        if (index < 0 || index >= m_itemsAll.Count) return;
        if (index < m_itemsData.Count) m_itemsData[index].m_text = text;
        if (m_itemsAll[index] != null) m_itemsAll[index].SetText(text);
    }

    public bool HasPrevColumn()
    {
        return m_columns > 1 && m_selectedItem > 0 && m_selectedItem % m_columns > 0;
    }

    public bool HasNextColumn()
    {
        return m_columns > 1 && m_selectedItem >= 0 && m_selectedItem % m_columns < m_columns - 1
            && m_selectedItem + 1 < m_items.Count;
    }

    public void SetOwner(GameObject owner)
    {
        m_owner = owner;
    }

    public void SetPlayerId(int playerId)
    {
        m_playerId = playerId;
    }

    public void SetActive(bool active)
    {
        m_active = active;
    }

    public bool GetActive()
    {
        return m_active;
    }

    // Sends an item's message to the owner (or up the menu's parents when it has none).
    public void SendItemMessage(string message)
    {
        if (string.IsNullOrEmpty(message)) return;
        if (m_owner != null) m_owner.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        else SendMessageUpwards(message, SendMessageOptions.DontRequireReceiver);
    }

    public void ActionSelected()
    {
        MenuTextMenuItem item = GetSelectedItem();
        if (item != null) item.OnAction();
    }

    // Whether the list reads its player's input this frame.
    public bool GetTakesInput()
    {
        return m_initialised && m_active && isActiveAndEnabled && Time.frameCount != m_shownFrame;
    }

    private void Update()
    {
        if (!GetTakesInput() || m_items.Count == 0) return;
        int cols = Mathf.Max(1, m_columns);
        int sel = Mathf.Max(0, m_selectedItem);
        if (Down(eInput.Up) && sel - cols >= 0) SetSelectedItem(sel - cols);
        else if (Down(eInput.Down) && sel + cols < m_items.Count) SetSelectedItem(sel + cols);
        else if (cols > 1 && Down(eInput.Left) && HasPrevColumn()) SetSelectedItem(sel - 1);
        else if (cols > 1 && Down(eInput.Right) && HasNextColumn()) SetSelectedItem(sel + 1);
        else if (Down(eInput.Accept)) ActionSelected();
    }

    private bool Down(eInput input)
    {
        return m_playerId >= 0 ? SystemInput.InputDown(input, m_playerId) : SystemInput.InputDown(input);
    }

    // Shows or hides the item at index of the full list; the selection stays on the same item where it can.
    public void SetItemVisible(int index, bool visible)
    {
        if (index < 0 || index >= m_itemsData.Count) return;
        m_itemsData[index].m_visible = visible;
        MenuTextMenuItem selected = GetSelectedItem();
        UpdateItemPositions();
        if (selected != null) SetSelectedItem(Mathf.Max(0, m_items.IndexOf(selected)));
    }

    // Items per row, the rows shown at once (0: all), the spacing of rows and columns, and the scroll
    // arrows' prefab.
    public void SetLayout(int columns, int maxItems, float itemSpacing, float columnSpacing, GameObject arrow = null)
    {
        m_prefabArrow = arrow;
        m_columns = columns;
        m_maxItems = maxItems;
        m_itemSpacing = itemSpacing;
        m_columnSpacing = columnSpacing;
    }
}
