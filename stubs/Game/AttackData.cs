// Stand-in for the game's AttackData: one attack of a body (its clip, cooldown, sound, bot ranges).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AttackData
{
    public exSpriteAnimClip m_animationFront;
    public List<AttackDataAnimAngle> m_animAngles = new List<AttackDataAnimAngle>();
    public float m_cooldown;
    public AudioCue m_sound;
    public BotAttackData m_botData = new BotAttackData();

    // The clip for an attack aimed at this angle (degrees).
    public exSpriteAnimClip GetAnimation(float angle)
    {
        if (m_animAngles != null)
            foreach (AttackDataAnimAngle a in m_animAngles)
                if (a != null && a.m_animation != null && a.m_angleRange != null
                    && angle >= a.m_angleRange.m_min && angle <= (a.m_angleRange.m_hasMax ? a.m_angleRange.m_max : a.m_angleRange.m_min))
                    return a.m_animation;
        return m_animationFront;
    }
}
