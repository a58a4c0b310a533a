// Stand-in for the game's ShuffledIndex: indices 0..n-1 handed out in shuffled order.
using System;
using System.Collections.Generic;

[Serializable]
public class ShuffledIndex
{
    private int[] m_ids;
    private int m_next;

    public ShuffledIndex(int count)
    {
        m_ids = new int[Math.Max(0, count)];
        for (int i = 0; i < m_ids.Length; i++) m_ids[i] = i;
        Shuffle();
    }

    public int GetNext()
    {
        if (m_ids.Length == 0) return -1;
        if (m_next >= m_ids.Length) Shuffle();
        return m_ids[m_next++];
    }

    // The position in the current order: how many ids it has handed out.
    public static explicit operator int(ShuffledIndex index)
    {
        return index != null ? index.m_next : 0;
    }

    private void Shuffle()
    {
        for (int i = m_ids.Length - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            int t = m_ids[i]; m_ids[i] = m_ids[j]; m_ids[j] = t;
        }
        m_next = 0;
    }
}
