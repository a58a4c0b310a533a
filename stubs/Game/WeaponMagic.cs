// Stand-in for the game's WeaponMagic: a magic a weapon may roll (a powerup and its weight).
using System;

[Serializable]
public class WeaponMagic
{
    public Powerup m_powerup;
    public float m_weight = 1f;
}
