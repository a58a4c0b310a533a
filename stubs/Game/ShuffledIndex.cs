// Stand-in for the game's ShuffledIndex: indices 0..n-1 handed out in shuffled order.
using System;
using System.Collections.Generic;

[Serializable]
public class ShuffledIndex
{
    private List<int> m_ids = new List<int>();
    private int m_count;
    private int m_next;

    public ShuffledIndex(int count)
    {
        m_count = count;
        Shuffle();
    }

    public int GetNext()
    {
        if (m_count <= 0) return -1;
        if (m_next >= m_ids.Count) Shuffle();
        return m_ids[m_next++];
    }

    private void Shuffle()
    {
        m_ids.Clear();
        for (int i = 0; i < m_count; i++) m_ids.Add(i);
        for (int i = m_ids.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            int t = m_ids[i]; m_ids[i] = m_ids[j]; m_ids[j] = t;
        }
        m_next = 0;
    }
}
