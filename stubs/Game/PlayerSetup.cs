// Stand-in for the game's PlayerSetup: a player slot's colours, hero material and ghost/fodder prefabs.
using System;
using UnityEngine;

[Serializable]
public class PlayerSetup
{
    public Color m_colourGUI = Color.white;
    public Material m_heroMaterial;
    public GameObject m_ghost;
    public GameObject m_fodder;
    public GameObject m_fodderLarge;
}
