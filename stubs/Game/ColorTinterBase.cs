// Stand-in for the game's ColorTinterBase: tints an object's material through a shader property.
using System;
using UnityEngine;

public class ColorTinterBase : MonoBehaviour
{
    // A flash: the tint blinks to a colour at a rate for a time.
    public class FlashTintData
    {
        public Color m_colour = Color.white;
        public float m_duration;
        public float m_rate;
    }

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
        if (m_hasProperty) m_materialCached.SetColor("_Tint", m_flashOn ? m_flash.m_colour : GetTint());
    }

    private FlashTintData m_flash;
    private float m_flashTime;
    private bool m_flashOn;

    public void StartFlash(FlashTintData flash)
    {
        m_flash = flash;
        m_flashTime = 0f;
    }

    public void StopFlash()
    {
        m_flashOn = false;
        UpdateTint(false);
        m_flash = null;
    }

    private void Update()
    {
        if (m_flash == null) return;
        m_flashTime += Time.deltaTime;
        if (m_flashTime >= m_flash.m_duration)
        {
            StopFlash();
            return;
        }
        m_flashOn = m_flash.m_rate <= 0f || ((int)(m_flashTime / m_flash.m_rate)) % 2 == 0;
        UpdateTint(false);
    }

    public void ReapplyTint()
    {
        UpdateTint(true);
    }
}
