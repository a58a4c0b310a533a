// Stand-in for the game's ColorTinter: tints an object in one of the player colours.
using System;
using UnityEngine;

public class ColorTinter : ColorTinterBase
{
    private eColour m_tint = eColour.NONE;

    public void SetTint(eColour tint)
    {
        m_tint = tint;
        UpdateTint(false);
    }

    protected override Color GetTint()
    {
        switch (m_tint)
        {
            case eColour.Red: return Color.red;
            case eColour.Blue: return Color.blue;
            case eColour.Green: return Color.green;
            case eColour.Yellow: return Color.yellow;
            default: return Color.white;
        }
    }
}
