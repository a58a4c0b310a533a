// Stand-in for another mod: the online-play mod's session state, as its Session Mode setting starts it. Nothing
// goes over a network: a hosted session has no clients until one says hello (HostSession.HandleHello), and a
// joined one captures the local input for a host it never reaches.
using CrawlOnline.Client;
using CrawlOnline.Host;

namespace CrawlOnline
{
    public static class Online
    {
        /// <summary>The session this PC hosts; null when it hosts none.</summary>
        public static HostSession Host { get; set; }

        public static bool IsHost { get { return Host != null; } }

        /// <summary>True while this PC plays as a client in another PC's session.</summary>
        public static bool IsClient { get; set; }

        /// <summary>Ends the session there is and starts the one mode names: Host, Join or None.</summary>
        internal static void Follow(string mode)
        {
            if (Host != null) Host.End();
            Host = mode == "Host" ? new HostSession() : null;
            IsClient = mode == "Join";
            LocalInput.Capturing = IsClient;
        }
    }
}
