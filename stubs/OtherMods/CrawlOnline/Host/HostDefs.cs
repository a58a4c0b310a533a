// Stand-in for another mod: the online-play mod's host-side ids for what it sends to clients.
using System.Collections.Generic;
using UnityEngine;

namespace CrawlOnline.Host
{
    public class HostDefs
    {
        /// <summary>What one client has been sent.</summary>
        public class ClientState
        {
            /// <summary>The ids sent, one set per kind of def (2: textures).</summary>
            public HashSet<int>[] Sent = new HashSet<int>[] { new HashSet<int>(), new HashSet<int>(), new HashSet<int>() };
        }

        private readonly Dictionary<int, int> m_textureIds = new Dictionary<int, int>();

        /// <summary>The texture's id, given on first sight (ids from 1).</summary>
        public int GetTextureId(Texture tex)
        {
            int id;
            if (!m_textureIds.TryGetValue(tex.GetInstanceID(), out id))
                m_textureIds[tex.GetInstanceID()] = id = m_textureIds.Count + 1;
            return id;
        }
    }
}
