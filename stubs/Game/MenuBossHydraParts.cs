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

    // A head for each of the hydra's parts, drawn from that part's sprite and animation.
    public static MenuBossHydraParts Build(Transform parent, Boss boss)
    {
        GameObject root = SystemMenu.NewObject(parent, "HydraParts");
        MenuBossHydraParts hydra = root.AddComponent<MenuBossHydraParts>();
        PropTrap[] parts = boss.GetComponentsInChildren<PropTrap>(true);
        hydra.m_parts = new GameObject[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            exSprite drawn = parts[i].GetComponent<exSprite>();
            exSprite head = SystemMenu.NewSprite(root.transform, "Head" + (i + 1), null, 0, new Vector3(-20f + 20f * i, 10f, 0f));
            head.SetSprite(drawn.atlas, drawn.index, false);
            exSpriteAnimClip clip = parts[i].GetComponent<exSpriteAnimation>().defaultAnimation;
            exSpriteAnimation anim = head.gameObject.AddComponent<exSpriteAnimation>();
            anim.AddAnimation(clip);
            anim.defaultAnimation = clip;
            hydra.m_parts[i] = head.gameObject;
        }
        return hydra;
    }
}
