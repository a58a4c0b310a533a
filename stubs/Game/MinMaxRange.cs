// Stand-in for the game's MinMaxRange: a value, or a range a value is drawn from.
using System;
using UnityEngine;

[Serializable]
public class MinMaxRange
{
    public float m_min;
    public float m_max;
    public bool m_hasMax;

    public MinMaxRange()
    {
    }

    public MinMaxRange(float value)
    {
        m_min = value;
        m_max = value;
    }

    public MinMaxRange(float min, float max)
    {
        m_min = min;
        m_max = max;
        m_hasMax = true;
    }

    public MinMaxRange(MinMaxRange other)
    {
        if (other == null) return;
        m_min = other.m_min;
        m_max = other.m_max;
        m_hasMax = other.m_hasMax;
    }

    public float Min
    {
        get { return m_min; }
    }

    public float Max
    {
        get { return m_hasMax ? m_max : m_min; }
    }

    public float GetRandom()
    {
        return m_hasMax ? UnityEngine.Random.Range(m_min, m_max) : m_min;
    }
}
