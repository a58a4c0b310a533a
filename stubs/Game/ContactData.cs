// Stand-in for the game's ContactData: what a damage effect does when it touches something.
using System;
using UnityEngine;

[Serializable]
public class ContactData
{
    public enum eDirection
    {
        Effect = 0,
        Contact = 1,
        Away = 2,
    }

    public Collider m_collider;
    public LayerMask m_layerMask;
    public bool m_destroyOnHit;
    public GameObject m_spawnOnHit;
    public eDirection m_spawnDirection;
    public eDirection m_knockbackDirection;
    public bool m_spawnAtMiddle;
    public bool m_hitCorpses;
    public bool m_hitFriendly;
}
