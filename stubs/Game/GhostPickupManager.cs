// Stand-in for the game's GhostPickupManager: puts out the ectoplasm pickups ghosts collect and holds them.
using System;
using UnityEngine;

public class GhostPickupManager : MonoBehaviour
{
    private Transform m_pickupContainer;
    private GameObject m_prefabPickup;
    private float m_spawnInterval = 1f;
    private float m_spawnTimer;

    private void Awake()
    {
        if (m_pickupContainer == null)
        {
            GameObject go = new GameObject("Pickups");
            go.transform.parent = transform;
            m_pickupContainer = go.transform;
        }
    }

    // While a player is a ghost, ectoplasm comes out now and then at a random point in the current room.
    private void Update()
    {
        if (m_prefabPickup == null || !Singleton<SystemLevel>.HasInstance() || SystemLevel.GetCurrentRoom() == null) return;
        if (!SystemPlayers.GetActivePlayers().Exists(pd => pd.GameObject != null && pd.GameObject.GetComponent<Ghost>() != null)) return;
        m_spawnTimer -= Time.deltaTime;
        if (m_spawnTimer > 0f) return;
        m_spawnTimer = m_spawnInterval;
        SpawnPickup(m_prefabPickup, SystemLevel.Get.CalcRandomPointInCurrentRoom(16f));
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
