/*
 * Manages the connection to a team lobby server. DoConnect picks a server and opens two TeamWs
 * candidates, one over IPv4 and one over IPv6. Update polls both until one is alive, adopts it as
 * ws and closes the other, or reports a close when both have failed. After that it polls the
 * adopted socket and treats lost liveness as a close. OnMessage decodes lobby messages by their
 * first byte, drives TeamsUI, answers REQUEST_IPS with lobby addresses, and on GAME_START picks an
 * address and joins. Close marks the next OnClose as intentional and decides whether team mode is
 * reset.
 */
using UnityEngine;
using WebSocketSharp;
using System;
using System.Text;
using galvaro.servers;

public class TeamSockets : MonoBehaviour {
    public enum ReceiveAction {
        /// <summary>
        /// As in Socket, each member's position is its byte value, so the order must stay fixed.
        /// </summary>
        NONE,
        URL,
        BECOME_HOST,
        ADD_PLAYER,
        REMOVE_PLAYER,
        REQUEST_IPS,
        GAME_START,
        TEAM_IS_FULL,
        SET_TEAM_USERNAME
    }

    public enum SendAction {
        NONE,
        REQUEST_TEAM_ID,
        MY_USERNAME,
        START_GAME,
        PING_DATA,
        SEND_IPS,
        SET_TEAM_USERNAME
    }


    private static TeamWs ws4;
    private static TeamWs ws6;
    /// <summary>
    /// Holds the adopted candidate, and stays null while the two candidates are still racing.
    /// </summary>
    private static TeamWs ws;
    public static bool connected { get {
            return ws != null && ws.isAlive;
        }
    }
    /// <summary>
    /// True while the IPv4 and IPv6 candidates are racing; cleared once one wins or both fail.
    /// </summary>
    static bool doTestFailed = false;

    public static bool doConnectAfterServersGet = false;
    /// <summary>
    /// Both flags are set by Close, read once by the next OnClose, and then reset there.
    /// </summary>
    static bool nextOnCloseWillBeIntentional = false;
    static bool nextOnCloseResetTeamData = true;

    public static void DoConnect() {
        // With no team servers known yet, the connect is deferred by setting the flag and
        // returning.
        if(Servers.teamServers.Length <= 0) {
            doConnectAfterServersGet = true;
            return;
        }
        TeamServer server = null;
        // The first character of the share url selects the server by letter. If several servers
        // match, the last one wins; with no match, a random active server is used.
        if(TeamsUI.shareUrl != string.Empty) {
            var letter = TeamsUI.shareUrl[0].ToString();
            foreach(var s in Servers.teamServers) {
                if(s.letter == letter) {
                    server = s;
                }
            }
        }
        if(server == null) {
            // pick a random server
            server = Util.RandFromArray(Servers.activeTeamServers);
        }
        doTestFailed = true;
        TeamsUI.connectedTeamServerLetter = server.letter;
        ws4 = new TeamWs("ws://" + server.ipv4 + ":" + server.port + "/teamServer");
        // The IPv6 address is placed in brackets so that the port separator can be told apart from
        // the address.
        ws6 = new TeamWs("ws://[" + server.ipv6 + "]:" + server.port + "/teamServer");

    }

    void Update() {
        if(doTestFailed) {
            ws4.Update();
            ws6.Update();
            // When both candidates are alive in the same frame, the IPv4 one is preferred.
            if(ws4.isAlive) {
                OnConnect(ws4);
                ws6.Close();
            }else if(ws6.isAlive) {
                OnConnect(ws6);
                ws4.Close();
            }else if(ws4.hasFailed && ws6.hasFailed) {
                // Here ws is still null, so OnClose shows the "couldn't connect" notification.
                OnClose();
                doTestFailed = false;
                return;
            }
        }

        if(ws != null) {
            ws.Update();
            if(!ws.isAlive) {
                // OnClose nulls ws, so this runs only once per lost connection.
                OnClose();
            }

        }
    }

    void OnApplicationQuit() {
        Close();
    }

    void OnConnect(TeamWs s) {
        ws = s;
        // Only the adopted socket gets the handler; the losing candidate is closed without one.
        ws.OnMessage = OnMessage;
        doTestFailed = false;
        TeamsUI.self.OnConnect();
    }

    void OnClose() {
        var showNotification = true;
        // An intentional close suppresses the notification just once.
        if(nextOnCloseWillBeIntentional) {
            nextOnCloseWillBeIntentional = false;
            showNotification = false;
        }
        if(showNotification) {
            if(ws != null && ws.connectionEstablishedOnce) {
                LoginScreen.SetNotification("The connection to the team server was lost :/");
            }else {
                LoginScreen.SetNotification("Couldn't connect to the team server :/");
            }
        }

        ws4 = null;
        ws6 = null;
        ws = null;
        // Team mode is reset to Normal unless the last Close was called with false, and the flag
        // then returns to its default of true.
        if(nextOnCloseResetTeamData) {
            GamemodeSelectButton.selectedGamemode = GamemodeSelectButton.GameMode.Normal;
            if(GamemodeSelectButton.self != null)
                GamemodeSelectButton.self.UpdateUI(false);
        }

        nextOnCloseResetTeamData = true;

    }

    public static void OnMessage(byte[] data) {
        if(data.Length > 0) {
            ReceiveAction action = (ReceiveAction)data[0];

            if(action == ReceiveAction.URL) {
                var url = string.Empty;
                try {
                    // The URL runs from byte 1 to the end of the message.
                    url = System.Text.Encoding.UTF8.GetString(data, 1, data.Length - 1 );
                }catch(Exception e) {
                    if(e is ArgumentException || e is System.Text.DecoderFallbackException) {
                        Debug.Log("error decoding player name " + e);
                    }else {
                        throw;
                    }
                }
                TeamsUI.self.SetUrl(url);

            }

            if(action == ReceiveAction.BECOME_HOST) {
                TeamsUI.self.BecomeHost();
            }

            if(action == ReceiveAction.ADD_PLAYER && data.Length > 1) {
                // The player id is a single byte at 1, and the name fills bytes 2 to the end.
                var playerId = Util.BytesToInt(new byte[] { data[1] });
                var name = string.Empty;
                try {
                    name = System.Text.Encoding.UTF8.GetString(data, 2, data.Length - 2 );
                }catch(Exception e) {
                    if(e is ArgumentException || e is System.Text.DecoderFallbackException) {
                        Debug.Log("error decoding player name " + e);
                    }else {
                        throw;
                    }
                }
                TeamsUI.self.AddPlayer(playerId, name);
            }

            if(action == ReceiveAction.REMOVE_PLAYER && data.Length > 1) {
                var playerId = Util.BytesToInt(new byte[] { data[1] });
                TeamsUI.self.RemovePlayer(playerId);
            }

            if(action == ReceiveAction.REQUEST_IPS && data.Length > 1) {
                int preferredServerLocationId = data[1];
                // A location id of 0 is turned into -1 before the server lookup.
                if(preferredServerLocationId == 0)
                    preferredServerLocationId = -1;
                print("receive REQUEST_IPS preferredServerId:" + preferredServerLocationId);
                ServerInfo serverInfo = Servers.GetServerInfo(preferredServerLocationId, "teams", false);
                print(serverInfo);
                if(serverInfo == null) {
                    LoginScreen.SetNotification("Couldn't find a server to connect to :/");
                    return;
                }
                preferredServerLocationId = serverInfo.serverLocation.locId; // it will might be reseted, because the server that had the best ping may vanished
                var ips4 = serverInfo.lobby.ipv4 + ":" + serverInfo.lobby.port;
                var ips6 = "[" + serverInfo.lobby.ipv6 + "]:" + serverInfo.lobby.port;
                var ips4Bytes = new SendDataItem(ips4).ToBytes();

                print("sending SEND_IPS " + preferredServerLocationId + " " + ips4 + " " + ips6);
                // Layout: the location id, the byte length of the encoded IPv4 string, those
                // bytes, then the IPv6 string. The length lets the receiver split the two
                // addresses.
                Send(SendAction.SEND_IPS,
                    new SendDataItem(preferredServerLocationId, 1),
                    new SendDataItem(ips4Bytes.Length, 2),
                    new SendDataItem(ips4Bytes),
                    new SendDataItem(ips6)
                );
            }
            if(action ==  ReceiveAction.GAME_START && data.Length > 3) {
                print("Recieved GAME_START");
                int preferredServerId = data[1];
                // Bytes 2-3 give the length of the IPv4 string that starts at byte 4; the IPv6
                // string fills the rest.
                int lengthOf4 = Util.BytesToInt(new byte[] { data[2], data[3] });
                var ipForServerPreferrence4 = "";
                var ipForServerPreferrence6 = "";
                try {
                    ipForServerPreferrence4 = System.Text.Encoding.UTF8.GetString(data, 4, lengthOf4 );
                } catch(Exception e) {
                    if(e is ArgumentException || e is System.Text.DecoderFallbackException) {
                        Debug.Log("error decoding team ip4 " + e);
                    } else {
                        throw;
                    }
                }
                try {
                    ipForServerPreferrence6 = System.Text.Encoding.UTF8.GetString(data, 4 + lengthOf4, data.Length - 4 - lengthOf4 );
                } catch(Exception e) {
                    if(e is ArgumentException || e is System.Text.DecoderFallbackException) {
                        Debug.Log("error decoding team ip6 " + e);
                    } else {
                        throw;
                    }
                }
                var ips = "";
                foreach(ServerLocation val in Servers.locations) {
                    if(val.locId == preferredServerId) {
                        var has6 = false;
                        // IPv6 is chosen when only IPv6 was pinged or its average is lower. For
                        // example, avgPing 80 and avgPing6 60 pick IPv6. If no location matches,
                        // ips stays empty.
                        if(val.pingTries6 > 0 && val.pingTries <= 0) {
                            has6 = true;
                        }else if(val.pingTries6 > 0 && val.avgPing6 < val.avgPing) {
                            has6 = true;
                        }

                        ips = has6 ? ipForServerPreferrence6 : ipForServerPreferrence4;
                        break;
                    }
                }
                print("received preferredServerId: " + preferredServerId + " ips: " + ipForServerPreferrence4 + " "  + ipForServerPreferrence6 + " " + ips);
                Servers.receivedTeamIp = ips;

                JoinButton.DoJoin(false);
                // Closing with false keeps Teams mode selected for the game that is joining.
                Close(false);
            }
            if(action == ReceiveAction.TEAM_IS_FULL) {
                LoginScreen.SetNotification("This team is full :(");
                Close();
            }
            if(action == ReceiveAction.SET_TEAM_USERNAME) {
                var username = string.Empty;
                try {
                    username = System.Text.Encoding.UTF8.GetString(data, 1, data.Length - 1 );
                }catch(Exception e) {
                    if(e is ArgumentException || e is System.Text.DecoderFallbackException) {
                        Debug.Log("error decoding team name " + e);
                    }else {
                        throw;
                    }
                }
                TeamsUI.self.SetTeamName(username);
            }
        }
    }

    /// <summary>
    /// Returns false while no candidate has been adopted, even if one is already connecting.
    /// </summary>
    public static bool Send(SendAction action, params SendDataItem[] data) {
        if(ws == null) {
            return false;
        }
        return ws.Send(action, data);
    }

    public static void Close(bool resetTeamData = true) {
        // A close counts as intentional only if some socket existed to close.
        nextOnCloseWillBeIntentional = ws != null || ws4 != null || ws6 != null;
        nextOnCloseResetTeamData = resetTeamData;
        if(ws != null) {
            ws.Close();
        }
        if(ws4 != null) {
            ws4.Close();
        }
        if(ws6 != null) {
            ws6.Close();
        }
    }

}
