// Stand-in for the game's CameraMain: the play camera, following the current room.
using System;
using UnityEngine;

public class CameraMain : MonoBehaviour
{
    public void MoveTo(Room room)
    {
        if (room == null) return;
        Vector3 p = room.transform.position;
        transform.position = new Vector3(p.x, p.y, transform.position.z);
    }
}
