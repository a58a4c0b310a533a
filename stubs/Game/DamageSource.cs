// Stand-in for the game's DamageSource: who and what a hit comes from.
using System;
using UnityEngine;

[Serializable]
public class DamageSource
{
    public GameObject m_source;
    public GameObject m_sourceOwner;
    public GameObject m_sourceOwnerPlayer;
    public PlayerData m_sourcePlayer;
    public int m_sourceAttack = -1;
    public int m_sourceAttackUId = -1;
    public ValueModifierStack m_damageMod;
    public bool m_fromStatus;

    public DamageSource()
    {
    }

    public DamageSource(GameObject source)
        : this(source, source, null)
    {
    }

    public DamageSource(GameObject source, GameObject sourceOwner, PlayerData sourcePlayer)
        : this(source, sourceOwner, sourcePlayer, -1, -1, null, false)
    {
    }

    public DamageSource(GameObject source, GameObject sourceOwner, PlayerData sourcePlayer,
        int sourceAttack, int sourceAttackUId, ValueModifierStack damageMod, bool fromStatus)
    {
        m_source = source;
        m_sourceOwner = sourceOwner;
        m_sourceOwnerPlayer = sourceOwner;
        m_sourcePlayer = sourcePlayer;
        m_sourceAttack = sourceAttack;
        m_sourceAttackUId = sourceAttackUId;
        m_damageMod = damageMod;
        m_fromStatus = fromStatus;
    }
}
