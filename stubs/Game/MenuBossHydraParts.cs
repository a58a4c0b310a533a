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

    public static MenuBossHydraParts Build(Transform parent)
    {
        GameObject root = SystemMenu.NewObject(parent, "HydraParts");
        MenuBossHydraParts hydra = root.AddComponent<MenuBossHydraParts>();
        hydra.m_parts = new GameObject[3];
        for (int i = 0; i < 3; i++)
            hydra.m_parts[i] = SystemMenu.NewSprite(root.transform, "Head" + (i + 1), "AtlasMenuMain", 0, new Vector3(-20f + 20f * i, 10f, 0f)).gameObject;
        return hydra;
    }
}
