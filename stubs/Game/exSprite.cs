// Stand-in for the game's exSprite (ex2D sprite library): a sprite showing one element of an atlas.
using System;
using UnityEngine;

public class exSprite : exSpriteBase
{
    public exAtlas atlas;
    public int index = -1;
    public bool useTextureOffset = true;

    public void SetSprite(exAtlas _atlas, int _index, bool _useTextureOffset)
    {
        bool newAtlas = atlas != _atlas;
        atlas = _atlas;
        index = _index;
        useTextureOffset = _useTextureOffset;
        exAtlas.Element el = GetElement();
        if (el != null)
        {
            width = el.trimRect.width;
            height = el.trimRect.height;
        }
        if (newAtlas && atlas != null)
        {
            Renderer r = GetComponent<Renderer>();
            if (r != null) r.sharedMaterial = atlas.material;
            if (clippingPlane != null && clippingPlane.HasPlaneInfo(this)) clippingPlane.UpdatePlane(this);
        }
        updateFlags |= UpdateFlags.Vertex | UpdateFlags.UV | UpdateFlags.Index;
    }

    public void SetSprite(exAtlas _atlas, int _index)
    {
        SetSprite(_atlas, _index, useTextureOffset);
    }

    public exAtlas.Element GetElement()
    {
        if (atlas == null || atlas.elements == null || index < 0 || index >= atlas.elements.Length) return null;
        return atlas.elements[index];
    }
}
