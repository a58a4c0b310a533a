// Stand-in for another mod: the online-play mod's host-side capture of what the scene shows, for its clients.
using System.Collections.Generic;
using UnityEngine;

namespace CrawlOnline.Host
{
    public class SceneCapture
    {
        /// <summary>The ids of what has been captured.</summary>
        public HostDefs Defs = new HostDefs();

        /// <summary>Meshes changed since they were captured, to send again.</summary>
        public static readonly HashSet<Mesh> UpdatedMeshes = new HashSet<Mesh>();

        public static void OnMeshUpdated(Mesh mesh)
        {
            UpdatedMeshes.Add(mesh);
        }
    }
}
