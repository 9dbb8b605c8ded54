/*
 * Fetches the server list as JSON, keeps its locations and team servers in static fields, and
 * measures latency to each location so a lobby can be picked. Start, or a later
 * GetServersCoroutine call, launches GetServers. That coroutine replaces the list and opens ping
 * sockets on every location. Update then polls each location's pings every frame until all report
 * done, then calls OnDone; OnDone also runs directly when the fetch or parse fails, and it retries
 * connections that were waiting on the list. GetServerIp and GetServerInfo read the shared static
 * state to build a socket address.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using galvaro.servers;
using System;

public class Servers : MonoBehaviour {
    public static ServerLocation[] locations = new ServerLocation[0];
    public static bool isLatestMobileVersion = true;
    static bool isDoingServersRequest = false;
    bool donePing;
    public static bool doConnectAfterServersGet = false;

    public static Servers self { get; private set; }

    public static TeamServer[] teamServers = new TeamServer[0];
    public static List<TeamServer> activeTeamServers = new List<TeamServer>();

    public static string lastSelectedAnimal = string.Empty;
    static bool objectExists = false;
    public static string receivedTeamIp = string.Empty;

    /// <summary>
    /// Keeps a single instance alive across scene loads: a second copy destroys its own game
    /// object, so self stays on the first.
    /// </summary>
    void Awake () {
        if (objectExists) {
            GameObject.Destroy (this.gameObject);
            return;
        }
        GameObject.DontDestroyOnLoad (this.gameObject);
        objectExists = true;
        self = this;
    }

    void Start () {
        GetServersCoroutine ();
    }

    /// <summary>
    /// Refetches at most once per five seconds after a successful fetch. serversJsonGetTime starts
    /// at DateTime's minimum value, so the first call always starts the coroutine. Returns whether
    /// a fetch was started.
    /// </summary>
    public bool GetServersCoroutine () {
        TimeSpan span = DateTime.Now - serversJsonGetTime;
        if (span.TotalSeconds > 5) {
            StartCoroutine (GetServers ());
            return true;
        }
        return false;
    }
    static DateTime serversJsonGetTime;
    IEnumerator GetServers () {
        // The flag blocks overlapping fetches and is cleared only in OnDone, so a successful run
        // keeps it set until pinging finishes.
        if (!isDoingServersRequest) {
            Debug.Log ("start requesting servers.json");
            isDoingServersRequest = true;
            // Clearing donePing and emptying locations keeps Update waiting, since it treats an
            // empty list as not done.
            donePing = false;
            locations = new ServerLocation[0];
            WWW www = new WWW("http://lobby.example/json/servers.2.json");
            yield return www;
            Debug.Log ("received servers.json: " + www.text);

            ServersJson serversJson = null;
            if (!string.IsNullOrEmpty (www.error)) {
                Debug.Log ("www error: " + www.error);
            } else {
                try {
                    serversJson = JsonUtility.FromJson<ServersJson> (www.text);
                } catch (ArgumentException) {
                    serversJson = null;
                }
            }

            if (serversJson == null) {
                Debug.Log ("couldn't parse serversJson, no connection?");
                OnDone ();
                yield break;
            }
            locations = serversJson.locations;
            teamServers = serversJson.teamServers;
            activeTeamServers = new List<TeamServer>();
            foreach (TeamServer teamServer in teamServers) {
                if (teamServer.active) {
                    activeTeamServers.Add(teamServer);
                }
            }
            const int oldestMobileVersionIWillSupport19July2017 = 40;
            // True when the server's required mobile version does not exceed the local constant.
            isLatestMobileVersion = serversJson.requiredMobileVersion <= oldestMobileVersionIWillSupport19July2017;
            Ads.ParseAdData (serversJson.mobileAdData);
            Debug.Log ("serversJson parsed");

            if (locations == null) {
                Debug.Log ("json was parsed but locations is null");
                OnDone ();
                yield break;
            }

            // Opens both the IPv4 and IPv6 ping sockets; their results come back through Ping and
            // Ping6, which Update polls.
            foreach (ServerLocation location in locations) {
                location.StartPing ();
                location.StartPing6 ();
            }

            // The time is stamped only here, so a failed fetch does not start the five-second
            // wait.
            serversJsonGetTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Ends a fetch cycle: it frees the request flag, lets pending main or team connections try
    /// again, and sends ping data to the teams screen if one exists.
    /// </summary>
    void OnDone () {
        isDoingServersRequest = false;
        if (doConnectAfterServersGet) {
            doConnectAfterServersGet = false;
            Debug.Log ("Connecting to server failed previously, retrying connection to a server");
            Socket.self.DoConnect ();
        }
        if (TeamSockets.doConnectAfterServersGet) {
            TeamSockets.DoConnect ();
        }
        if (TeamsUI.self != null) {
            TeamsUI.self.SendPingData ();
        }
    }

    void Update () {
        // donePing is set first and then cleared by any location whose IPv4 or IPv6 ping is still
        // running. So the summary log and OnDone happen once, on the first frame in which every
        // location reports done.
        if (!donePing) {
            donePing = true;
            if (locations != null && locations.Length > 0) {
                foreach (ServerLocation location in locations) {
                    if (!location.Ping()) {
                        donePing = false;
                    }
                    if (!location.Ping6()) {
                        donePing = false;
                    }
                }
            } else {
                donePing = false;
            }

            if (donePing) {
                string dataText = string.Empty;
                foreach (ServerLocation location in locations) {
                    dataText += "loc:" + location.loc
                    + " avg:" + location.avgPing
                    + " avg6:" + location.avgPing6
                    + " tries:" + location.pingTries
                    + " tries6:" + location.pingTries6
                    + " connectedOnce:" + location.connectedOnce
                    + " connectedOnce6:" + location.connectedOnce6
                    + " connectionTries:" + location.connectionTries
                    + " connectionTries6:" + location.connectionTries6
                    + "\n";
                }
                Debug.Log ("all ping servers checked, status:\n\n" + dataText);
                OnDone ();
            }
        }
    }

    void OnApplicationQuit () {
        if (locations != null) {
            foreach (ServerLocation location in locations) {
                location.ClosePing ();
                location.ClosePing6 ();
            }
        }
    }

    /// <summary>
    /// Teams mode uses receivedTeamIp. Otherwise a lobby is picked, and IPv6 is used when that
    /// family has been pinged and is faster, or when IPv4 never answered. Example: avgPing 0.08,
    /// avgPing6 0.05 and pingTries6 4 give the bracketed IPv6 address. The chosen family's average
    /// goes to AvgPing. Returns null when no lobby is available.
    /// </summary>
    public static string GetServerIp () {
        if (GamemodeSelectButton.selectedGamemode == GamemodeSelectButton.GameMode.Teams) {
            return "ws://" + receivedTeamIp + "/galvaro";
        }

        ServerInfo serverInfo = GetServerInfo ();
        if (serverInfo == null) {
            return null;
        }
        if (serverInfo.serverLocation.pingTries6 > 0 && (serverInfo.serverLocation.avgPing6 < serverInfo.serverLocation.avgPing
                || serverInfo.serverLocation.pingTries <= 0)) {
            AvgPing.thisServerAvgPing = serverInfo.serverLocation.avgPing6;
            return "ws://[" + serverInfo.lobby.ipv6 + "]:" + serverInfo.lobby.port + "/galvaro";
        } else {
            AvgPing.thisServerAvgPing = serverInfo.serverLocation.avgPing;
            return "ws://" + serverInfo.lobby.ipv4 + ":" + serverInfo.lobby.port + "/galvaro";
        }
    }

    /// <summary>
    /// Returns null when there are no locations or no lobby fits. With useAnimal and a stored
    /// lastSelectedAnimal, it first searches every location for a lobby whose hash matches, for the
    /// given gamemode and Config.COMPATIBLE_CLIENT_VERSION. The break leaves only the innermost
    /// loop, so a later match replaces an earlier one.
    /// </summary>
    public static ServerInfo GetServerInfo (int forceLocation = -1, string gamemode = "default", bool useAnimal = true) {
        if (locations == null || locations.Length <= 0) {
            return null;
        }

        Lobby serverLobby = null;
        ServerLocation selectedLocation = null;
        if (useAnimal && lastSelectedAnimal != string.Empty) {
            foreach (ServerLocation location in locations) {
                foreach (Gamemode gm in location.gamemodes) {
                    if (gm.gm == gamemode) {
                        foreach (galvaro.servers.Version ver in gm.versions) {
                            if (ver.ver == Config.COMPATIBLE_CLIENT_VERSION) {
                                foreach (Lobby lobby in ver.lobbies) {
                                    if (lobby.hash == lastSelectedAnimal) {
                                        serverLobby = lobby;
                                        selectedLocation = location;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // Fallback: takes the location with the lowest average over both families, counting only
        // families with at least one ping. Reaching a location whose locId equals forceLocation
        // ends the scan with that location. Example: A at 0.09 and B at 0.04 on IPv6 picks B.
        if (serverLobby == null) {
            selectedLocation = null;
            float lowestPing = Mathf.Infinity;
            foreach (ServerLocation location in locations) {
                if (forceLocation >= 0 && location.locId == forceLocation) {
                    selectedLocation = location;
                    break;
                }
                if (location.avgPing < lowestPing && location.pingTries > 0) {
                    lowestPing = location.avgPing;
                    selectedLocation = location;
                }
                if (location.avgPing6 < lowestPing && location.pingTries6 > 0) {
                    lowestPing = location.avgPing6;
                    selectedLocation = location;
                }
            }

            // No location has a ping yet, so a random one is used.
            if (selectedLocation == null) {
                selectedLocation = Util.RandFromArray (locations);
            }

            Lobby[] lobbies = null;
            foreach (Gamemode gm in selectedLocation.gamemodes) {
                if (gm.gm == gamemode) {
                    foreach (galvaro.servers.Version ver in gm.versions) {
                        if (ver.ver == Config.COMPATIBLE_CLIENT_VERSION) {
                            lobbies = ver.lobbies;
                            break;
                        }
                    }
                }
            }
            // A random lobby comes from the matching version's list; an empty or missing list
            // gives null.
            if (lobbies == null || lobbies.Length <= 0) {
                return null;
            }
            serverLobby = Util.RandFromArray (lobbies);
        }

        return new ServerInfo (selectedLocation, serverLobby);
    }
}
public class ServerInfo {
    public ServerLocation serverLocation;
    public Lobby lobby;

    public ServerInfo (ServerLocation serverLocation, Lobby lobby) {
        this.serverLocation = serverLocation;
        this.lobby = lobby;
    }
    public override string ToString () {
        return "<ServerInfo location id:" + serverLocation.locId + " lobby:" + lobby + ">";
    }
}
