// Stand-in for the game's MenuBossHydraParts: the hydra boss intro's extra heads, shown one after the
// other.
using UnityEngine;

public class MenuBossHydraParts : MonoBehaviour
{
    private GameObject[] m_parts = new GameObject[0];
    private float m_interval = 0.5f;
    private float m_time;

    private void Start()
    {
        m_time = 0f;
        foreach (GameObject p in m_parts) if (p != null) p.SetActive(false);
    }

    private void Update()
    {
        m_time += Time.unscaledDeltaTime;
        int shown = Mathf.Min(m_parts.Length, (int)(m_time / m_interval));
        for (int i = 0; i < shown; i++) if (m_parts[i] != null && !m_parts[i].activeSelf) m_parts[i].SetActive(true);
    }
}
