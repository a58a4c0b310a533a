// Stand-in for the game's MapGenerator: lays out a floor's rooms, from the first room on.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapGenerator : MonoBehaviour
{
    private List<Room> m_rooms = new List<Room>();

    // Lays out a floor: a row of rooms joined by doors, the last one the portal room.
    public void Generate(int roomCount)
    {
        foreach (Room r in m_rooms) if (r != null) UnityEngine.Object.Destroy(r.gameObject);
        m_rooms.Clear();
        for (int i = 0; i < roomCount; i++)
        {
            GameObject go = new GameObject("Room" + i);
            go.transform.parent = transform;
            Room room = go.AddComponent<Room>();
            go.transform.position = new Vector3(i * room.m_size.x, 0f, 0f);
            room.m_hasEnemies = i > 0 && i < roomCount - 1;
            room.m_isPortalRoom = i == roomCount - 1;
            if (i > 0)
            {
                Room prev = m_rooms[i - 1];
                prev.m_doors.Add(new DoorData { m_room = room });
                room.m_doors.Add(new DoorData { m_room = prev });
            }
            m_rooms.Add(room);
        }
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
