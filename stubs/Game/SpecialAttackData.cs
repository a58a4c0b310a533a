// Stand-in for the game's SpecialAttackData: a weapon's special attack and its effects.
using System;
using System.Collections.Generic;

[Serializable]
public class SpecialAttackData
{
    public AttackData m_attack;
    public List<DamageEffectData> m_effects = new List<DamageEffectData>();
}
