// Stand-in for another mod: the online-play mod's client-side index of the textures it can find by name.
using UnityEngine;

namespace CrawlOnline.Client
{
    public static class AssetIndex
    {
        /// <summary>A loaded texture of that name and size; null when there is none.</summary>
        public static Texture FindTexture(string name, int w, int h)
        {
            foreach (Texture t in Resources.FindObjectsOfTypeAll<Texture>())
                if (t.name == name && t.width == w && t.height == h)
                    return t;
            return null;
        }
    }
}
