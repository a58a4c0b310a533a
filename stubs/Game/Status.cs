// Stand-in for the game's Status: a timed condition (damage over time, modifiers, tint).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Status : MonoBehaviour
{
    public string m_class;
    public float m_duration = 3f;
    public bool m_stacks;
    public float m_damage;
    public float m_damageRate = 1f;
    public bool m_preventAttack;
    public bool m_preventMove;
    public List<PlayerModifier> m_modifiers = new List<PlayerModifier>();
    public Color m_tintColour = new Color(0f, 0f, 0f, 0f);
    public float m_tintFlashTime;
    public DamageEffectData[] m_effects = new DamageEffectData[0];
    public ColorSwap[] m_colorSwap = new ColorSwap[0];
}
