// Stand-in for the game's DamageInfo: one hit (amount, knockback, stun, direction, source).
using System;
using UnityEngine;

[Serializable]
public class DamageInfo
{
    public float m_amount;
    public float m_knockbackMultiplier;
    public float m_stunTime;
    public Vector2 m_direction;
    public DamageSource m_source;
    public GameObject m_victim;
    public Status m_status;
    public bool m_isDamageFromStatus;

    public DamageInfo()
    {
    }

    public DamageInfo(float amount, float knockbackMultiplier, float stunTime, Vector2 direction, DamageSource source)
    {
        m_amount = amount;
        m_knockbackMultiplier = knockbackMultiplier;
        m_stunTime = stunTime;
        m_direction = direction;
        m_source = source;
    }
}
