// Stand-in for the game's ColorSwap: one palette colour replaced by another.
using System;
using UnityEngine;

[Serializable]
public class ColorSwap
{
    public Color m_from;
    public Color m_to;
}
