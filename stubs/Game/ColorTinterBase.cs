// Stand-in for the game's ColorTinterBase: tints an object's material through a shader property.
using System;
using UnityEngine;

public class ColorTinterBase : MonoBehaviour
{
    private Material m_materialCached;
    private bool m_hasProperty;
    protected Color m_currentTint = Color.white;

    protected virtual Color GetTint()
    {
        return m_currentTint;
    }

    private void OnEnable()
    {
        UpdateTint(true);
    }

    protected void UpdateTint(bool force)
    {
        Renderer r = GetComponent<Renderer>();
        if (r == null) return;
        if (force || m_materialCached == null)
        {
            m_materialCached = r.material;
            m_hasProperty = m_materialCached != null && m_materialCached.HasProperty("_Tint");
        }
        if (m_hasProperty) m_materialCached.SetColor("_Tint", GetTint());
    }

    public void ReapplyTint()
    {
        UpdateTint(true);
    }
}
