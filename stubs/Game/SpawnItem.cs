// Stand-in for the game's SpawnItem: one entry of a spawn group and its chance.
using System;
using UnityEngine;

[Serializable]
public class SpawnItem
{
    public GameObject m_object;
    public float m_chance = 1f;
}
