// Stand-in for the game's MapGenerator: lays out a floor's rooms, from the first room on.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapGenerator : MonoBehaviour
{
    private List<Room> m_rooms = new List<Room>();
    private GameObject m_prefabPurchasable;
    private SpawnGroup[] m_purchasableGroups = new SpawnGroup[0];
    private GameObject m_prefabMonsterStatue;
    private GameObject m_prefabPortal;
    private GameObject m_prefabStairs;

    // What the rooms are furnished with: the shop's pedestal and the groups it is stocked from, the
    // statue a statue group's monster stands in, the portal to the boss and the stairs down.
    public void Setup(GameObject purchasable, SpawnGroup[] purchasableGroups, GameObject monsterStatue, GameObject portal, GameObject stairs)
    {
        m_prefabPurchasable = purchasable;
        m_purchasableGroups = purchasableGroups;
        m_prefabMonsterStatue = monsterStatue;
        m_prefabPortal = portal;
        m_prefabStairs = stairs;
    }

    // Lays out a floor: a row of rooms joined by doors, the last one the portal room (its portal leads
    // to the boss room, apart from the rest; the stairs down to the next floor stand beside it, out of
    // the portal's reach), and a shop beside the first room.
    public void Generate(int roomCount)
    {
        foreach (Room r in m_rooms) if (r != null) UnityEngine.Object.Destroy(r.gameObject);
        m_rooms.Clear();
        for (int i = 0; i < roomCount; i++)
        {
            Room room = AddRoom("Room" + i, i, 0);
            room.m_hasEnemies = i > 0 && i < roomCount - 1;
            room.m_isPortalRoom = i == roomCount - 1;
            if (i > 0) Join(m_rooms[i - 1], room);
        }
        Room portalRoom = m_rooms[roomCount - 1];
        Vector3 at = portalRoom.transform.position + new Vector3(0f, 40f, 0f);
        Place(portalRoom, m_prefabPortal, at);
        portalRoom.m_hasStairs = Place(portalRoom, m_prefabStairs, at + new Vector3(80f, 0f, 0f));
        AddRoom("RoomBoss", roomCount - 1, 3).m_bossRoom = true;
        Room shop = AddRoom("RoomShop", 0, -1);
        shop.m_isPowerupRoom = true;
        Join(m_rooms[0], shop);
        if (m_prefabPurchasable != null) shop.SpawnShop(m_prefabPurchasable, m_purchasableGroups);
    }

    private Room AddRoom(string name, int column, int row)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = transform;
        Room room = go.AddComponent<Room>();
        go.transform.position = new Vector3(column * room.m_size.x, row * room.m_size.y, 0f);
        room.m_prefabMonsterStatue = m_prefabMonsterStatue;
        m_rooms.Add(room);
        return room;
    }

    // A prop of the floor's plan stands here in the room (no room prop is put over it); whether it does.
    private static bool Place(Room room, GameObject prefab, Vector3 at)
    {
        if (prefab == null || room.SpawnInRoom(prefab, at) == null) return false;
        room.AddPropRect(new Rect(at.x - 16f, at.y - 16f, 32f, 32f));
        return true;
    }

    private static void Join(Room a, Room b)
    {
        a.m_doors.Add(new DoorData { m_room = b });
        b.m_doors.Add(new DoorData { m_room = a });
    }

    public Room GetRootRoom()
    {
        return m_rooms.Count > 0 ? m_rooms[0] : null;
    }

    public List<Room> GetRooms()
    {
        return m_rooms;
    }

    public Room GetRoomAt(Vector2 point)
    {
        return m_rooms.Find(r => r != null && r.IsPointInRoom(point));
    }
}
