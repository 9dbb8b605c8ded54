/*
 * Describes the server list parsed from JSON (locations down to gamemodes, versions and lobbies)
 * plus ad settings and team servers. ServerLocation also measures latency. StartPing and
 * StartPing6 open a WebSocket to the location's IPv4 or IPv6 ping address. Ping and Ping6 are
 * polled each frame; they send a one-byte message and report when they are done. The message
 * handlers fold each reply into a running average, and failed connections are retried until one
 * family has connected or the try limit is passed.
 */
using System;
using UnityEngine;
using WebSocketSharp;

namespace galvaro.servers {
    [System.Serializable]
    public class ServersJson {
        public ServerLocation[] locations;
        public int requiredMobileVersion;
        public MobileAdData mobileAdData;
        public TeamServer[] teamServers;
    }

    [System.Serializable]
    public class ServerLocation {
        public float avgPing;
        public float avgPing6;
        public string pingIpv4;
        public string pingIpv6;
        public string loc;
        public int locId;
        public Gamemode[] gamemodes;

        /// <summary>
        /// These socket and timing fields are private, so JsonUtility does not fill them.
        /// </summary>
        WebSocket ws;
        WebSocket ws6;
        bool waitingForPing;
        bool waitingForPing6;
        DateTime lastPingTime;
        DateTime lastPingTime6;

        public bool connectedOnce;
        public bool connectedOnce6;

        /// <summary>
        /// Tries are counted per family; TestSuccessfulConnection uses these stamps to wait five
        /// seconds between tries.
        /// </summary>
        public DateTime lastConnectionTry = DateTime.Now;
        public DateTime lastConnectionTry6 = DateTime.Now;
        public int connectionTries;
        public int connectionTries6;

        public int pingTries { get; private set; }

        public int pingTries6 { get; private set; }

        public bool PingWsAlive {
            get {
                return ws != null && ws.ReadyState == WebSocketState.Open;
            }
        }
        public bool PingWsAlive6 {
            get {
                return ws6 != null && ws6.ReadyState == WebSocketState.Open;
            }
        }

        /// <summary>
        /// Restarting over an existing socket closes it and resets the average and count, so stats
        /// from the old socket are dropped.
        /// </summary>
        public void StartPing () {
            connectionTries++;
            lastConnectionTry = DateTime.Now;
            if (ws != null) {
                Debug.Log ("starting ping connection with a server that already exists, closing old socket");
                ClosePing ();
                pingTries = 0;
                avgPing = 0f;
                waitingForPing = false;
            }
            string wsTarget = "ws://" + pingIpv4 + ":7999/ping";
            ws = new WebSocket (wsTarget);
            ws.Log.Output = (data, msg) => {
                Debug.Log (data.Message);
            };
            ws.OnMessage += OnMessage;
            ws.OnError += (sender, e) => {
                Debug.Log (loc + " ping ws error: " + e.Message);
            };
            ws.OnOpen += OnOpen;
            ws.ConnectAsync ();
        }

        public void StartPing6 () {
            connectionTries6++;
            lastConnectionTry6 = DateTime.Now;
            if (ws6 != null) {
                Debug.Log ("starting ping connection with a server that already exists, closing old socket");
                ClosePing6 ();
                pingTries6 = 0;
                avgPing6 = 0f;
                waitingForPing6 = false;
            }
            string wsTarget = "ws://[" + pingIpv6 + "]:7999/ping";
            ws6 = new WebSocket (wsTarget);
            ws6.Log.Output = (data, msg) => {
                Debug.Log (data.Message);
            };
            ws6.OnMessage += OnMessage6;
            ws6.OnError += (sender, e) => {
                Debug.Log (loc + " ping ws6 error: " + e.Message);
            };
            ws6.OnOpen += OnOpen6;
            ws6.ConnectAsync ();
        }

        void OnOpen (object sender, EventArgs e) {
            connectedOnce = true;
        }
        void OnOpen6 (object sender, EventArgs e) {
            connectedOnce6 = true;
        }

        /// <summary>
        /// Counts a reply only while a ping is outstanding. The average is rebuilt from the
        /// previous count: avgPing 0.1 after one try plus a 0.04 reply gives (0.1 × 1 + 0.04) / 2 =
        /// 0.07. The socket closes after the fourth reply.
        /// </summary>
        void OnMessage (object sender, MessageEventArgs e) {
            if (waitingForPing) {
                float pingResult = (float)(DateTime.Now - lastPingTime).TotalSeconds;
                avgPing = avgPing * pingTries + pingResult;
                pingTries++;
                avgPing /= pingTries;
                lastPingTime = DateTime.Now;
                waitingForPing = false;

                if (pingTries >= 4) {
                    ws.CloseAsync ();
                }
            }
        }
        void OnMessage6 (object sender, MessageEventArgs e) {
            if (waitingForPing6) {
                float pingResult = (float)(DateTime.Now - lastPingTime6).TotalSeconds;
                avgPing6 = avgPing6 * pingTries6 + pingResult;
                pingTries6++;
                avgPing6 /= pingTries6;
                lastPingTime6 = DateTime.Now;
                waitingForPing6 = false;

                if (pingTries6 >= 4) {
                    ws6.CloseAsync ();
                }
            }
        }

        // returns true when done pinging
        public bool Ping () {
            // A ping outstanding for more than 10 seconds restarts the connection, which also
            // resets the stats; otherwise it keeps waiting.
            if (waitingForPing) {
                float seconds = (float)(DateTime.Now - lastPingTime).TotalSeconds;
                if (seconds > 10) {
                    Debug.Log ("ping took longer than 10 seconds for " + loc + "... retrying");
                    StartPing ();
                }
                return false;
            }

            // With the socket open, a new ping is sent, and done is judged from the count before
            // this ping. A socket closed after four replies falls through to
            // TestSuccessfulConnection, which reports done because the socket had connected.
            if (PingWsAlive) {
                waitingForPing = true;
                lastPingTime = DateTime.Now;
                ws.SendAsync (new byte[1], null);
                return pingTries >= 4;
            } else if (ws.ReadyState == WebSocketState.Connecting) {
                return false;
            } else {
                return TestSuccessfulConnection ();
            }
        }
        // returns true when done pinging
        public bool Ping6 () {
            // Same flow as Ping, for the IPv6 socket.
            if (waitingForPing6) {
                float seconds = (float)(DateTime.Now - lastPingTime6).TotalSeconds;
                if (seconds > 10) {
                    Debug.Log ("ping6 took longer than 10 seconds for " + loc + "... retrying");
                    StartPing6 ();
                }
                return false;
            }

            if (PingWsAlive6) {
                waitingForPing6 = true;
                lastPingTime6 = DateTime.Now;
                ws6.SendAsync (new byte[1], null);
                return pingTries6 >= 4;
            } else if (ws6.ReadyState == WebSocketState.Connecting) {
                return false;
            } else {
                return TestSuccessfulConnection6 ();
            }
        }

        /// <summary>
        /// Handlers are detached before closing, so late replies from this socket no longer change
        /// the stats.
        /// </summary>
        public void ClosePing () {
            if (ws != null) {
                ws.OnMessage -= OnMessage;
                ws.OnOpen -= OnOpen;
                ws.CloseAsync ();
                ws = null;
            }
        }
        public void ClosePing6 () {
            if (ws6 != null) {
                ws6.OnMessage -= OnMessage6;
                ws6.OnOpen -= OnOpen6;
                ws6.CloseAsync ();
                ws6 = null;
            }
        }

        /// <summary>
        /// Done when either family has connected at least once, or after more than three tries of
        /// this family. Otherwise it retries once five seconds have passed since the last try.
        /// Example: a location whose IPv4 never opens is retried until connectionTries reaches 4.
        /// </summary>
        bool TestSuccessfulConnection () {
            if (connectedOnce || connectedOnce6) {
                // successful connection! yay!!
                return true;
            } else if (connectionTries > 3) {
                return true;
            } else if ((DateTime.Now - lastConnectionTry).TotalSeconds < 5) {
                return false;
            }
            StartPing ();
            return false;
        }
        bool TestSuccessfulConnection6 () {
            if (connectedOnce || connectedOnce6) {
                // successful connection! yay!!
                return true;
            } else if (connectionTries6 > 3) {
                return true;
            } else if ((DateTime.Now - lastConnectionTry6).TotalSeconds < 5) {
                return false;
            }
            StartPing6 ();
            return false;
        }
    }

    /// <summary>
    /// Ad settings handed to Ads.ParseAdData.
    /// </summary>
    [System.Serializable]
    public class MobileAdData {
        public float videoInterstitialRate = -1f;
        public int limitFrequencySeconds = 300;
        public bool doBanner = true;
        public string disabledNetworks = string.Empty;
    }

    /// <summary>
    /// Servers.GetServerInfo matches gm against the requested gamemode and ver against
    /// Config.COMPATIBLE_CLIENT_VERSION.
    /// </summary>
    [System.Serializable]
    public class Gamemode {
        public string gm;
        public Version[] versions;
    }

    [System.Serializable]
    public class Version {
        public int ver;
        public Lobby[] lobbies;
    }

    /// <summary>
    /// hash is compared with Servers.lastSelectedAnimal when picking a lobby.
    /// </summary>
    [System.Serializable]
    public class Lobby {
        public int port;
        public string hash;
        public string ipv4;
        public string ipv6;

        public override string ToString () {
            return "<Lobby hash:" + hash + " ipv4:" + ipv4 + " ipv6:" + ipv6 + " port:" + port + ">";
        }
    }

    /// <summary>
    /// Servers copies entries with active set into activeTeamServers.
    /// </summary>
    [Serializable]
    public class TeamServer {
        public string ipv6;
        public string ipv4;
        public int port = 7999;
        public string letter;
        public bool active;
    }
}
