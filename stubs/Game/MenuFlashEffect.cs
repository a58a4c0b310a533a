// Stand-in for the game's MenuFlashEffect: flashes a menu sprite in a colour, pulsing its scale.
using UnityEngine;

public class MenuFlashEffect : MonoBehaviour
{
    private Color m_color = Color.white;
    private float m_size = 1f;
    private bool m_flashing;
    private float m_time;

    public void StartFlash(Color color, float size)
    {
        m_color = color;
        m_size = size;
        m_flashing = true;
        m_time = 0f;
    }

    public void EndFlash()
    {
        m_flashing = false;
        transform.localScale = Vector3.one;
    }

    public bool GetFlashing()
    {
        return m_flashing;
    }

    public Color GetColor()
    {
        return m_color;
    }

    private void Update()
    {
        if (!m_flashing) return;
        m_time += Time.unscaledDeltaTime;
        float s = m_size * (1f + 0.1f * Mathf.Sin(m_time * 10f));
        transform.localScale = new Vector3(s, s, 1f);
    }
}
