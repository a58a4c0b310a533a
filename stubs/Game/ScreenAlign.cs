// Stand-in for the game's ScreenAlign: pins a HUD object to a screen corner of a camera.
using System;
using UnityEngine;

public class ScreenAlign : MonoBehaviour
{
    public Camera m_camera;
    public Vector2 m_viewport;
    public Vector2 m_offset;

    private void LateUpdate()
    {
        if (m_camera == null) return;
        Vector3 at = m_camera.ViewportToWorldPoint(new Vector3(m_viewport.x, m_viewport.y, 0f));
        transform.position = new Vector3(at.x + m_offset.x, at.y + m_offset.y, transform.position.z);
    }
}
