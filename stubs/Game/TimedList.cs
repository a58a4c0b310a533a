// Stand-in for the game's TimedList<T>: items that each stay listed for a time.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TimedList<T>
{
    private List<T> m_items = new List<T>();
    private List<float> m_endTimes = new List<float>();

    public void Add(T item, float duration)
    {
        Remove(item);
        m_items.Add(item);
        m_endTimes.Add(duration < 0f ? float.MaxValue : Time.time + duration);
    }

    public void Add(T item)
    {
        Add(item, -1f);
    }

    public bool Remove(T item)
    {
        int i = m_items.IndexOf(item);
        if (i < 0) return false;
        m_items.RemoveAt(i);
        m_endTimes.RemoveAt(i);
        return true;
    }

    public bool Contains(T item)
    {
        Update();
        return m_items.Contains(item);
    }

    public bool Empty()
    {
        Update();
        return m_items.Count == 0;
    }

    public void Clear()
    {
        m_items.Clear();
        m_endTimes.Clear();
    }

    public void Update()
    {
        for (int i = m_items.Count - 1; i >= 0; i--)
        {
            if (Time.time >= m_endTimes[i])
            {
                m_items.RemoveAt(i);
                m_endTimes.RemoveAt(i);
            }
        }
    }
}
