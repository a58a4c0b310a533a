// Stand-in for another mod: the online-play mod's session state. Not in a session until code sets Host or IsClient.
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
    }
}
