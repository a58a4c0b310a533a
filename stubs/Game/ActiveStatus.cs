// Stand-in for the game's ActiveStatus: a status on a body and how long it has been on.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ActiveStatus
{
    public Status m_data;
    public DamageSource m_source;
    public string m_tag;
    public float m_timeActive;
    public float m_timeSinceDamage;
    public List<GameObject> m_effects = new List<GameObject>();
}
