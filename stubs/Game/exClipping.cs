// Stand-in for the game's exClipping (ex2D sprite library): clips the planes under it to its rect,
// giving each plane's texture a clipping material.
using System;
using System.Collections.Generic;
using UnityEngine;

public class exClipping : exPlane
{
    [Serializable]
    public class PlaneInfo
    {
        public exPlane plane;
        public Material material;
    }

    public List<PlaneInfo> planeInfoList = new List<PlaneInfo>();
    public List<Material> clipMaterialList = new List<Material>();
    public Dictionary<Texture2D, Material> textureToClipMaterialTable = new Dictionary<Texture2D, Material>();

    public Rect clippedRect
    {
        get { return GetRect(); }
    }

    public bool HasPlaneInfo(exPlane _plane)
    {
        return planeInfoList.Exists(p => p.plane == _plane);
    }

    public void AddPlane(exPlane _plane)
    {
        if (_plane == null || HasPlaneInfo(_plane)) return;
        Renderer r = _plane.GetComponent<Renderer>();
        planeInfoList.Add(new PlaneInfo { plane = _plane, material = r != null ? r.sharedMaterial : null });
        _plane.clippingPlane = this;
        UpdatePlane(_plane);
    }

    public void RemovePlane(exPlane _plane)
    {
        PlaneInfo info = planeInfoList.Find(p => p.plane == _plane);
        if (info == null) return;
        planeInfoList.Remove(info);
        Renderer r = _plane != null ? _plane.GetComponent<Renderer>() : null;
        if (r != null) r.sharedMaterial = info.material;
        if (_plane != null && _plane.clippingPlane == this) _plane.clippingPlane = null;
    }

    public void AddClipMaterial(Texture2D texture, Material material)
    {
        if (texture == null || material == null) return;
        textureToClipMaterialTable[texture] = material;
        if (!clipMaterialList.Contains(material)) clipMaterialList.Add(material);
    }

    // Gives the plane the clipping material of the texture it draws now.
    public void UpdatePlane(exPlane _plane)
    {
        Renderer r = _plane != null ? _plane.GetComponent<Renderer>() : null;
        if (r == null || r.sharedMaterial == null) return;
        Texture2D tex = r.sharedMaterial.mainTexture as Texture2D;
        if (tex == null) return;
        PlaneInfo info = planeInfoList.Find(p => p.plane == _plane);
        if (info != null && !clipMaterialList.Contains(r.sharedMaterial)) info.material = r.sharedMaterial;
        Material clip;
        if (!textureToClipMaterialTable.TryGetValue(tex, out clip))
        {
            clip = new Material(r.sharedMaterial);
            clip.name = r.sharedMaterial.name + " (Clipping)";
            AddClipMaterial(tex, clip);
        }
        r.sharedMaterial = clip;
    }
}
