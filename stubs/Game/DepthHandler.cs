// Stand-in for the game's DepthHandler: keeps an object's z in step with its height on screen.
using System;
using UnityEngine;

public class DepthHandler : MonoBehaviour
{
    public float m_heightOffset;

    private void LateUpdate()
    {
        Vector3 p = transform.position;
        transform.position = new Vector3(p.x, p.y, (p.y + m_heightOffset) * 0.01f);
    }
}
