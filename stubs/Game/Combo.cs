// Stand-in for the game's Combo: a weapon variant (name, clips, which attacks, multipliers).
using System;
using UnityEngine;

[Serializable]
public class Combo
{
    public string m_name;
    public string m_description;
    public exSpriteAnimClip m_animationIdle;
    public exSpriteAnimClip m_animationRun;
    public int m_attacks;
    public float m_comboCooldown;
    public float m_costMultiplier = 1f;
    public float m_damageMult = 1f;
    public float m_speedMult = 1f;
    public float m_relativeDamage = 1f;
    public float m_relativeSpeed = 1f;
    public float m_relativeRange = 1f;
    public Powerup m_powerup;
    public ColorSwap[] m_playerColorSwap = new ColorSwap[0];
}
