// Stand-in for the game's GhostPickupManager: holds the ectoplasm pickups ghosts collect.
using System;
using UnityEngine;

public class GhostPickupManager : MonoBehaviour
{
    private Transform m_pickupContainer;

    private void Awake()
    {
        if (m_pickupContainer == null)
        {
            GameObject go = new GameObject("Pickups");
            go.transform.parent = transform;
            m_pickupContainer = go.transform;
        }
    }

    public Pickup[] GetGhostPickups()
    {
        return m_pickupContainer != null ? m_pickupContainer.GetComponentsInChildren<Pickup>() : new Pickup[0];
    }

    public GameObject SpawnPickup(GameObject prefab, Vector2 position)
    {
        GameObject go = SystemPool.Spawn(prefab, position);
        if (go != null && m_pickupContainer != null) go.transform.parent = m_pickupContainer;
        return go;
    }
}
