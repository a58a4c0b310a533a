// Stand-in for the game's SpawnConstraints: where in a room a prop may be placed.
using System;
using UnityEngine;

public class SpawnConstraints : MonoBehaviour
{
    private int m_maxDuplicates = -1;
    private float m_snap;
    private float m_zDepth;
    private int m_cornerWeight = 1;
    private int m_centerWeight = 1;
    private MinMaxRange m_distLeft = new MinMaxRange(0f, 1000f);
    private MinMaxRange m_distRight = new MinMaxRange(0f, 1000f);
    private MinMaxRange m_distTop = new MinMaxRange(0f, 1000f);
    private MinMaxRange m_distBottom = new MinMaxRange(0f, 1000f);
    private float m_nonSquareMaxDist = 1000f;
    private MinMaxRange m_nonSquareAngleAllowed = new MinMaxRange(0f, 360f);
    private bool m_spawnFromTopLeft = true;
    private bool m_spawnFromTopRight = true;
    private bool m_spawnFromBottomLeft = true;
    private bool m_spawnFromBottomRight = true;
    private GameObject m_debugRoomShape;

    public int GetMaxDuplicates()
    {
        return m_maxDuplicates;
    }

    // Whether a point keeps within the distances from the room's edges.
    public bool Allows(Rect room, Vector2 point)
    {
        return Within(m_distLeft, point.x - room.xMin) && Within(m_distRight, room.xMax - point.x)
            && Within(m_distTop, room.yMax - point.y) && Within(m_distBottom, point.y - room.yMin);
    }

    private static bool Within(MinMaxRange r, float d)
    {
        return r == null || (d >= r.m_min && (!r.m_hasMax || d <= r.m_max));
    }

    public Vector2 Snap(Vector2 point)
    {
        if (m_snap <= 0f) return point;
        return new Vector2(Mathf.Round(point.x / m_snap) * m_snap, Mathf.Round(point.y / m_snap) * m_snap);
    }
}
