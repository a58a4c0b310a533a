// Stand-in for the game's Room: one room of a floor: its area, doors, props and what it spawns.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Room : MonoBehaviour
{
    public bool m_isPowerupRoom;
    public bool m_isPortalRoom;
    public bool m_bossRoom;
    public bool m_corridor;
    public bool m_hasEnemies;
    public bool m_hasTraps;
    public bool m_hasStairs;
    public Vector2 m_size = new Vector2(320f, 180f);
    public List<DoorData> m_doors = new List<DoorData>();
    public GameObject m_prefabMonsterStatue;
    private List<GameObject> m_propRectObjects = new List<GameObject>();
    private List<Rect> m_propRects = new List<Rect>();
    private List<GameObject> m_unspawnedEnemies = new List<GameObject>();
    private bool m_seen;
    private bool m_doorsLocked;

    public Rect GetRect()
    {
        Vector2 c = transform.position;
        return new Rect(c.x - m_size.x * 0.5f, c.y - m_size.y * 0.5f, m_size.x, m_size.y);
    }

    public bool IsPointInRoom(Vector2 point)
    {
        return GetRect().Contains(point);
    }

    // The nearest point to this one within the room's walls.
    public Vector3 ClampInRoom(Vector3 point)
    {
        Rect r = GetRect();
        return new Vector3(Mathf.Clamp(point.x, r.xMin, r.xMax - 0.01f), Mathf.Clamp(point.y, r.yMin, r.yMax - 0.01f), point.z);
    }

    // The whole room is on screen (not partly scrolled in).
    public bool IsFullyInRoom()
    {
        return m_seen;
    }

    public Vector2 CalcRandomPointInRoom(float margin)
    {
        Rect r = GetRect();
        return new Vector2(UnityEngine.Random.Range(r.xMin + margin, r.xMax - margin),
            UnityEngine.Random.Range(r.yMin + margin, r.yMax - margin));
    }

    public bool GetSeenRoom()
    {
        return m_seen;
    }

    public void OnEntered()
    {
        m_seen = true;
    }

    public bool HasStairs()
    {
        return m_hasStairs;
    }

    public void CloseDoors(bool instant)
    {
        m_doorsLocked = true;
    }

    public void OpenDoors()
    {
        m_doorsLocked = false;
    }

    public bool GetDoorsLocked()
    {
        return m_doorsLocked;
    }

    // The fight is over when no monster in the room is left alive: the doors open.
    private void Update()
    {
        if (m_doorsLocked && !Array.Exists(FindObjectsOfType<Player>(), p => !p.GetIsHero() && !p.GetIsGhost()
            && p.GetComponent<Health>() != null && p.GetComponent<Health>().IsAlive() && IsPointInRoom(p.transform.position)))
            OpenDoors();
    }

    public void AddUnspawnedEnemy(GameObject prefab)
    {
        if (prefab != null) m_unspawnedEnemies.Add(prefab);
    }

    public int GetNumUnspawnedEnemies()
    {
        return m_unspawnedEnemies.Count;
    }

    public GameObject SpawnInRoom(GameObject prefab)
    {
        if (prefab == null) return null;
        GameObject go = SystemPool.Spawn(prefab, CalcRandomPointInRoom(20f));
        if (go != null) go.transform.parent = transform;
        return go;
    }

    public GameObject SpawnInRoom(GameObject prefab, Vector3 position)
    {
        if (prefab == null) return null;
        GameObject go = SystemPool.Spawn(prefab, position);
        if (go != null) go.transform.parent = transform;
        return go;
    }

    public void AddPropRect(Rect rect)
    {
        m_propRects.Add(rect);
    }

    // Spawns props from the group into the room, each where no other prop stands; returns how many.
    // A monster drawn (a statue group's) stands there as a monster statue.
    public int SpawnProps(SpawnGroup group)
    {
        if (group == null) return 0;
        int n = 0;
        for (int tries = 0; tries < 8 && n < 2; tries++)
        {
            GameObject prefab = group.GetObject();
            if (prefab == null) continue;
            Vector2 at = CalcRandomPointInRoom(24f);
            Rect r = new Rect(at.x - 8f, at.y - 8f, 16f, 16f);
            if (m_propRects.Exists(o => o.Overlaps(r))) continue;
            Player monster = prefab.GetComponent<Player>();
            GameObject go = SystemPool.Spawn(monster != null ? m_prefabMonsterStatue : prefab, at);
            if (go == null) continue;
            if (monster != null) go.GetComponent<PropMonsterStatue>().SetMonster(monster);
            go.transform.parent = transform;
            m_propRects.Add(r);
            m_propRectObjects.Add(go);
            n++;
        }
        return n;
    }

    // The shop: a row of pedestals, each stocked with an item drawn from its group.
    public void SpawnShop(GameObject pedestal, SpawnGroup[] groups)
    {
        for (int i = 0; i < groups.Length; i++)
        {
            GameObject item = groups[i] != null ? groups[i].GetObject() : null;
            IPurchasable purchasable = item != null ? item.GetComponent<IPurchasable>() : null;
            if (purchasable == null) continue;
            Vector3 at = transform.position + new Vector3((i - (groups.Length - 1) * 0.5f) * 40f, 40f, 0f);
            GameObject go = SpawnInRoom(pedestal, at);
            if (go != null) go.GetComponent<PropPurchasable>().SetPurchasable(purchasable);
        }
    }
}
