// Stand-in for the game's BotAttackData: the ranges at which a bot uses an attack.
using System;

[Serializable]
public class BotAttackData
{
    public float m_rangeInner;
    public float m_rangeOuter;
    public float m_rangeRetreat;
    public bool m_retreatWhileAttacking;
}
