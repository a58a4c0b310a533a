// Stand-in for the game's exSpriteBase (ex2D sprite library): a plane with scale, flip and colour.
using System;
using UnityEngine;

public class exSpriteBase : exPlane
{
    public Vector2 scale = Vector2.one;
    public Color color = Color.white;
    public Vector2 ppfScale = Vector2.one;
    public bool isHFlipped;
    public bool isVFlipped;

    public void HFlip()
    {
        isHFlipped = !isHFlipped;
        updateFlags |= UpdateFlags.Vertex;
    }

    public void VFlip()
    {
        isVFlipped = !isVFlipped;
        updateFlags |= UpdateFlags.Vertex;
    }
}
