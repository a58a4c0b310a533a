// Stand-in for the game's SpawnGroup: a weighted list of prefabs one is drawn from.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpawnGroup : MonoBehaviour
{
    private List<SpawnItem> m_items = new List<SpawnItem>();

    public List<SpawnItem> GetItems()
    {
        return m_items;
    }

    public GameObject GetObject()
    {
        float total = 0f;
        foreach (SpawnItem i in m_items) if (i != null && i.m_object != null) total += Mathf.Max(0f, i.m_chance);
        if (total <= 0f) return null;
        float pick = UnityEngine.Random.Range(0f, total);
        foreach (SpawnItem i in m_items)
        {
            if (i == null || i.m_object == null) continue;
            pick -= Mathf.Max(0f, i.m_chance);
            if (pick <= 0f) return i.m_object;
        }
        return null;
    }
}
