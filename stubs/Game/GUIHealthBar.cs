// Stand-in for the game's GUIHealthBar: the health bar over a character, following its Health.
using UnityEngine;

public class GUIHealthBar : MonoBehaviour
{
    private Health m_health;
    private GUIBar m_bar;

    public void SetHealth(Health health)
    {
        m_health = health;
        if (m_bar == null) m_bar = GetComponent<GUIBar>();
    }

    private void Update()
    {
        if (m_health != null && m_bar != null) m_bar.SetValue(m_health.GetHealthRatio());
    }
}
