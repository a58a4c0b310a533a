// Stand-in for another mod: the online-play mod's pad on the host that plays a remote player's input.
using InControl;
using UnityEngine;

namespace CrawlOnline.Host
{
    public class NetGamepad : InputDevice
    {
        /// <summary>Presses per button as the remote player last sent them (wrapping counts).</summary>
        public byte[] m_counters = new byte[Client.LocalInput.ButtonCount];
        /// <summary>Presses per button already applied to this pad.</summary>
        public byte[] m_applied = new byte[Client.LocalInput.ButtonCount];
        /// <summary>The remote player's mouse, in menu world coordinates.</summary>
        public Vector2 m_mouseWorldPos;

        public NetGamepad(string name) : base(name)
        {
        }

        /// <summary>Applies the presses received since the last update.</summary>
        public void Update(ulong updateTick, float deltaTime)
        {
            System.Array.Copy(m_counters, m_applied, m_applied.Length);
        }
    }
}
