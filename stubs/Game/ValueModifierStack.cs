// Stand-in for the game's ValueModifierStack: modifiers applied in priority order to a value.
using System;
using System.Collections.Generic;

[Serializable]
public class ValueModifierStack
{
    private List<ValueModifier> m_modifiers = new List<ValueModifier>();

    public void Add(ValueModifier modifier)
    {
        if (modifier == null) return;
        m_modifiers.Add(modifier);
        m_modifiers.Sort((a, b) => a.m_priority.CompareTo(b.m_priority));
    }

    public ValueModifier Add(string source, ValueModifier.eModifierType type, float value, float priority)
    {
        ValueModifier m = new ValueModifier { m_source = source, m_type = type, m_value = value, m_priority = priority };
        Add(m);
        return m;
    }

    public void Remove(string source)
    {
        m_modifiers.RemoveAll(m => m.m_source == source);
    }

    public void Remove(ValueModifier modifier)
    {
        m_modifiers.Remove(modifier);
    }

    public void Clear()
    {
        m_modifiers.Clear();
    }

    public float Modify(float value)
    {
        foreach (ValueModifier m in m_modifiers) value = m.Apply(value);
        return value;
    }
}
