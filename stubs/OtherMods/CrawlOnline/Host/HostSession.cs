// Stand-in for another mod: the online-play mod's session on the hosting PC. It has no clients until code adds
// them (HandleHello); nothing goes over a network.
using System;
using System.Collections.Generic;

namespace CrawlOnline.Host
{
    public class HostSession
    {
        public const int MaxClients = 4;

        private static readonly BepInEx.Logging.ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("Crawl Online");

        /// <summary>One connected client.</summary>
        public class Client
        {
            public string Name;
            public ulong Peer;
            public HostDefs.ClientState Defs = new HostDefs.ClientState();
            /// <summary>Texture ids to send.</summary>
            public List<int> TexRequests = new List<int>();
            /// <summary>The version of each texture id last sent.</summary>
            public Dictionary<int, int> TexSentVersion = new Dictionary<int, int>();
            /// <summary>Sequence number of the last input received; 0 before any.</summary>
            public ulong LastInputSeq;
            /// <summary>When (realtimeSinceStartup) the last input was received.</summary>
            public float LastClientTimeAt;
        }

        /// <summary>The client slots; null where there is none.</summary>
        public Client[] Clients = new Client[MaxClients];
        public SceneCapture Capture = new SceneCapture();

        /// <summary>A client said hello: it joins the session in a free slot, unless it is in already.</summary>
        public void HandleHello(ulong peer, Client client)
        {
            client.Peer = peer;
            if (Array.IndexOf(Clients, client) >= 0)
                return;
            int free = Array.IndexOf(Clients, null);
            if (free >= 0)
                Clients[free] = client;
        }

        /// <summary>The client leaves the session; when announced, the reason goes to the log.</summary>
        public void Drop(Client client, string reason, bool announce)
        {
            int i = Array.IndexOf(Clients, client);
            if (i < 0)
                return;
            Clients[i] = null;
            if (announce)
                Log.LogInfo((client.Name ?? "a client") + " left: " + reason);
        }
    }
}
