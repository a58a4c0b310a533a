// Stand-in for another mod: the online-play mod's session on the hosting PC. It has no clients until one says
// hello (HandleHello); nothing goes over a network. Each client's input plays on the host through its pad.
using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;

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
            /// <summary>The pad the client's input plays on, attached while the client is in the session.</summary>
            public NetGamepad Pad;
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
            if (free < 0)
                return;
            Clients[free] = client;
            if (client.Pad == null)
                client.Pad = new NetGamepad(client.Name ?? "Online pad");
            InputManager.AttachDevice(client.Pad);
        }

        /// <summary>The client leaves the session; when announced, the reason goes to the log.</summary>
        public void Drop(Client client, string reason, bool announce)
        {
            int i = Array.IndexOf(Clients, client);
            if (i < 0)
                return;
            Clients[i] = null;
            if (client.Pad != null)
                InputManager.DetachDevice(client.Pad);
            if (announce)
                Log.LogInfo((client.Name ?? "a client") + " left: " + reason);
        }

        /// <summary>Each frame: every client's pad takes the presses received.</summary>
        internal void Update()
        {
            foreach (Client c in Clients)
                if (c != null && c.Pad != null)
                    c.Pad.Update((ulong)Time.frameCount, Time.deltaTime);
        }

        /// <summary>The session ends: every client leaves.</summary>
        internal void End()
        {
            foreach (Client c in Clients)
                if (c != null)
                    Drop(c, "the session ended", true);
        }
    }
}
