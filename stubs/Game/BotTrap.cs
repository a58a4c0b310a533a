// Stand-in for the game's BotTrap: marks a trap bots know how to fire.
using System;
using UnityEngine;

public class BotTrap : MonoBehaviour
{
    public float m_range = 80f;
}
