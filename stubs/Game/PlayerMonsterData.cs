// Stand-in for the game's PlayerMonsterData: one monster a player may spawn as, and its evolution.
using System;
using UnityEngine;

[Serializable]
public class PlayerMonsterData
{
    private GameObject m_prefab;
    private PlayerData m_owner;

    public PlayerMonsterData(GameObject prefab, PlayerData owner)
    {
        m_prefab = prefab;
        m_owner = owner;
    }

    public GameObject GetPrefab()
    {
        return m_prefab;
    }

    public float GetEvolveCost(int index)
    {
        Player p = m_prefab != null ? m_prefab.GetComponent<Player>() : null;
        Player[] to = p != null ? p.GetEvolveTo() : null;
        if (to == null || index < 0 || index >= to.Length || to[index] == null) return -1f;
        return to[index].GetEvolveCost();
    }

    // Evolves into the index-th evolution when the owner can pay its ectoplasm.
    public bool Evolve(int index)
    {
        float cost = GetEvolveCost(index);
        if (cost < 0f || (m_owner != null && !m_owner.SpendEctoplasm(cost))) return false;
        m_prefab = m_prefab.GetComponent<Player>().GetEvolveTo()[index].gameObject;
        return true;
    }
}
