// Stand-in for the game's GUIBar: a HUD bar (health, special charge): a front sprite scaled to the
// value over a back sprite.
using UnityEngine;

public class GUIBar : MonoBehaviour
{
    public exSprite m_front;
    private float m_value = 1f;
    private Color m_frontColor = Color.white;

    public void SetValue(float value)
    {
        m_value = Mathf.Clamp01(value);
        if (m_front != null) m_front.transform.localScale = new Vector3(m_value, 1f, 1f);
    }

    public float GetValue()
    {
        return m_value;
    }

    public void SetFrontColor(Color color)
    {
        m_frontColor = color;
        if (m_front != null) m_front.color = color;
    }

    public Color GetFrontColor()
    {
        return m_frontColor;
    }

    public static GUIBar Build(Transform parent, string name, Vector3 at)
    {
        GameObject root = SystemMenu.NewObject(parent, name);
        root.transform.localPosition = at;
        GUIBar bar = root.AddComponent<GUIBar>();
        SystemMenu.NewSprite(root.transform, "Back", "AtlasMenuMain", 0, Vector3.zero);
        bar.m_front = SystemMenu.NewSprite(root.transform, "Front", "AtlasMenuMain", 0, Vector3.zero);
        return bar;
    }
}
