// Stand-in for the game's Utils: shared helpers (here: the paletted clipping shader).
using System;
using UnityEngine;

public static class Utils
{
    // Gives the renderer the clipping variant of the paletted sprite shader, keeping the
    // palette texture of the source material.
    public static void SetPalettedClipShader(Renderer source, Renderer target)
    {
        if (source == null || target == null || source.sharedMaterial == null) return;
        Material m = new Material(source.sharedMaterial);
        Shader clip = Shader.Find("ex2D/Alpha Blended (Clipping)");
        if (clip != null) m.shader = clip;
        target.sharedMaterial = m;
    }
}
