// Stand-in for another mod: the online-play mod's count of changes to each texture's pixels.
using System.Collections.Generic;
using UnityEngine;

namespace CrawlOnline.Host
{
    public static class TextureVersions
    {
        private static readonly Dictionary<int, int> s_versions = new Dictionary<int, int>();

        /// <summary>The texture's pixels changed: its version goes up by one.</summary>
        public static void Bump(Texture tex)
        {
            s_versions[tex.GetInstanceID()] = Get(tex) + 1;
        }

        /// <summary>The texture's version; 0 until it is first bumped.</summary>
        public static int Get(Texture tex)
        {
            int v;
            return s_versions.TryGetValue(tex.GetInstanceID(), out v) ? v : 0;
        }
    }
}
