// Stand-in for the game's Utils: shared helpers (here: the paletted clipping shader).
using System;
using UnityEngine;

public static class Utils
{
    // Puts the clipping variant of the paletted sprite shader on the target's material, with the
    // palette of the source's material.
    public static void SetPalettedClipShader(Renderer source, Renderer target)
    {
        Material m = target != null ? target.sharedMaterial : null;
        if (m == null) return;
        Shader clip = Shader.Find("ex2D/Alpha Blended (Clipping)");
        if (clip != null) m.shader = clip;
        Material from = source != null ? source.sharedMaterial : null;
        if (from != null && from.HasProperty("_PaletteTex")) m.SetTexture("_PaletteTex", from.GetTexture("_PaletteTex"));
    }
}
