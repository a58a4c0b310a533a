// Stand-in for the game's ValueModifier: one change to a value (added, or multiplied by).
using System;

[Serializable]
public class ValueModifier
{
    // Spellings the mod uses for one kind share its value.
    public enum eModifierType
    {
        Add = 0,
        Multiply = 1,
        MULTIPLY = Multiply,
        MUL = Multiply,
        Multiplier = Multiply,
        MultiplyBy = Multiply,
        COEFF = Multiply,
        Scale = Multiply,
        eMODIFY_BY_PERCENTAGE = Multiply,
    }

    public string m_source;
    public eModifierType m_type = eModifierType.Multiply;
    public float m_value = 1f;
    public float m_priority;

    public float Apply(float value)
    {
        return m_type == eModifierType.Add ? value + m_value : value * m_value;
    }
}
