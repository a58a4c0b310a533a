// Stand-in for the game's AttackDataAnimAngle: the clip an attack plays within an angle range.
using System;

[Serializable]
public class AttackDataAnimAngle
{
    public MinMaxRange m_angleRange = new MinMaxRange();
    public exSpriteAnimClip m_animation;
}
