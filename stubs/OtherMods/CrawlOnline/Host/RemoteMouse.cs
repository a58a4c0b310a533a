// Stand-in for another mod: the online-play mod's mouse of each remote player, carried by that player's pad.
using System.Collections.Generic;
using UnityEngine;

namespace CrawlOnline.Host
{
    public static class RemoteMouse
    {
        /// <summary>The remote pad of each player id.</summary>
        public static readonly Dictionary<int, NetGamepad> Pads = new Dictionary<int, NetGamepad>();

        public static NetGamepad ForPlayer(int playerId)
        {
            NetGamepad pad;
            return Pads.TryGetValue(playerId, out pad) ? pad : null;
        }

        public static Vector2 MenuWorldPos(NetGamepad pad)
        {
            return pad.m_mouseWorldPos;
        }
    }
}
