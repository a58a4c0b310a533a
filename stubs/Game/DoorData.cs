// Stand-in for the game's DoorData: a door of a room and the room it leads to.
using System;
using UnityEngine;

[Serializable]
public class DoorData
{
    public Room m_room;
    public GameObject m_door;
}
