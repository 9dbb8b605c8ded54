/*
 * Runs the team lobby on the login screen. It follows the team socket's connection, shows the
 * share link and the list of connected players, and enables Start only for a connected host with
 * at least one other player. Lobby state such as shareUrl, isHost and the pending link id is
 * static, so it outlives scene reloads; GamemodeSelectButton changes it too. A team link opened
 * from outside goes through JoinTeamFromUriScheme and TestLastTeamIdFromUri, which switch to Teams
 * mode so the socket connects and OnConnect asks for that team.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TeamsUI : MonoBehaviour {
    public GameObject loadingText;
    public GameObject shareTextObject;
    public GameObject urlBox;
    public Text urlText;
    public GameObject connectedUI;
    public JoinButton joinButton;
    public Text joinButtonText;
    public Text shareText;
    public InputField playerNameText;
    public Transform connectedPlayers;
    public Font arial;
    public Text teamNameText;
    public InputField teamNameInput;

    public static string connectedTeamServerLetter = string.Empty;//used to connect to the same teamserver as the patrticipants in the team
    public static string shareUrl = string.Empty;
    public static bool isHost = false;
    public static string teamName = string.Empty;
    /// <summary>
    /// Team id from a link, kept until TestLastTeamIdFromUri has switched to Teams mode with it.
    /// </summary>
    static string lastTeamIdFromUri = string.Empty;

    public static TeamsUI self { get; private set; }

    void Awake() {
        self = this;
    }

    public void SetTeamBoxLoadVisibility() {//hide the loading box, show the teambox
        bool isConnected = TeamSockets.connected;
        loadingText.SetActive(!isConnected);
        shareTextObject.SetActive(isConnected);
        urlBox.SetActive(isConnected);
        connectedUI.SetActive(isConnected);
    }

    /// <summary>
    /// isHost is reset before SetJoinButton, so Start stays disabled until BecomeHost. The saved
    /// team name is loaded before SendTeamName sends it.
    /// </summary>
    public void OnConnect() {
        SetTeamBoxLoadVisibility();
        isHost = false;
        teamNameInput.text = PlayerPrefs.GetString("teamName");
        SetJoinButton();
        SetTeamNameUI();
        // SetUrl puts the team server letter at the front of shareUrl, so the first character is
        // dropped and only the rest is sent as the team id; with an empty shareUrl the request
        // carries no id.
        if(shareUrl != string.Empty){
            string url = shareUrl.Substring(1, shareUrl.Length - 1);//strip of the for character
            TeamSockets.Send(TeamSockets.SendAction.REQUEST_TEAM_ID, new SendDataItem(url));
        }else{
            TeamSockets.Send(TeamSockets.SendAction.REQUEST_TEAM_ID);
        }
        SendPlayerName();
        SendTeamName();
        SendPingData();
        LoginScreen.SetNotification(string.Empty);
    }
    /// <summary>
    /// Re-enables the button first. Only Teams mode disables it again, unless the socket is
    /// connected, this client is host and the list holds more than one player. Example: a host
    /// alone gives childCount 1, so Start stays disabled.
    /// </summary>
    public void SetJoinButton() {
        if(joinButton != null)
            joinButton.disabled = false;
        if(connectedPlayers != null){
            bool enoughPlayers = connectedPlayers.childCount > 1;
            if(GamemodeSelectButton.selectedGamemode == GamemodeSelectButton.GameMode.Normal){
                joinButtonText.text = "Join";
            }else if(GamemodeSelectButton.selectedGamemode == GamemodeSelectButton.GameMode.Teams){
                joinButtonText.text = "Start";
                joinButton.disabled = !TeamSockets.connected || !isHost || !enoughPlayers;
            }
            shareText.text = enoughPlayers ? 
                isHost ? "Click Start to start the game." : "Waiting for host to start the game."
                : "Share this url with your\nfriends to create a team.";
            connectedUI.SetActive(enoughPlayers);
        }
        LoginScreen.RebuildLayout();
    }
    void SetTeamNameUI() {
        if(teamNameInput != null){
            teamNameInput.gameObject.SetActive(isHost);
        }
        if(teamNameText != null){
            teamNameText.gameObject.SetActive(!isHost);
        }
    }

    public void SendPlayerName() {
        if (TeamSockets.connected) {
            TeamSockets.Send(TeamSockets.SendAction.MY_USERNAME, new SendDataItem(playerNameText.text));
        }
    }
    void SendTeamName() {
        if (TeamSockets.connected) {
            TeamSockets.Send(TeamSockets.SendAction.SET_TEAM_USERNAME, new SendDataItem(teamNameInput.text));
        }
    }
    public void SendPingData() {
        if (TeamSockets.connected) {//send ping data to teamserver every time the team name or user name changes
            List<SendDataItem> sendItems = new List<SendDataItem>();
            // Three items per location: its id, then avgPing and avgPing6, each 0 when no try has
            // been made. Three locations give nine items.
            foreach (galvaro.servers.ServerLocation location in Servers.locations) {//this cannot be done better
                //because bytes-into-array needs to be the same as the one in GameServer.CheckPingsNoPlayers on the teamserver
                sendItems.Add(new SendDataItem(location.locId, 1));//loc, byte (1 or 5)
                int ping = location.pingTries > 0 ? (int)location.avgPing : 0;
                int ping6 = location.pingTries6 > 0 ? (int)location.avgPing6 : 0;
                sendItems.Add(new SendDataItem(ping, 2));//ping (avg), short
                sendItems.Add(new SendDataItem(ping6, 2));//ping6 (avg6), short
            }
            TeamSockets.Send(TeamSockets.SendAction.PING_DATA, sendItems.ToArray());
        }
    }
    /// <summary>
    /// shareUrl keeps the server letter in front of the id, and OnConnect strips it later.
    /// </summary>
    public void SetUrl(string url) {
        shareUrl = connectedTeamServerLetter + url;
        urlText.text = "blockgame.example/#team-" + shareUrl;
        LoginScreen.RebuildLayout();
    }
    public void BecomeHost() {
        isHost = true;
        SetJoinButton();
        SetTeamNameUI();
    }
    /// <summary>
    /// Reuses the child named player-id, so a repeated id only renames its entry. New entries get a
    /// centred Text in the arial font, and an empty name shows a prompt instead.
    /// </summary>
    public void AddPlayer(int id, string name) {
        string goName = "player-" + id;
        if (connectedPlayers != null) {
            Transform existingPlayer = connectedPlayers.Find(goName);
            GameObject newPlayer;
            Text myText;
            if (existingPlayer != null) {
                newPlayer = existingPlayer.gameObject;
                myText = newPlayer.GetComponent<Text>();
            }else{
                newPlayer = new GameObject(goName);
                newPlayer.transform.parent = connectedPlayers;
                newPlayer.transform.localScale = Vector3.one;
                myText = newPlayer.AddComponent<Text>();
                myText.font = arial;
                myText.fontSize = 40;
                myText.alignment = TextAnchor.MiddleCenter;
            }
            if(name == string.Empty)
                name = "Enter your name...";
            myText.text = WordFilter.Filter(name);
        }
        SetJoinButton();
    }
    public void RemovePlayer(int id) {
        string goName = "player-" + id;
        if (connectedPlayers != null) {
            Transform existingPlayer = connectedPlayers.Find(goName);
            if (existingPlayer != null) {
                // Taken out of the list first, as Destroy only happens at the end of the frame.
                existingPlayer.parent = null;
                Destroy(existingPlayer.gameObject);
            }
            SetJoinButton();
        }
    }
    /// <summary>
    /// The filtered name is saved to PlayerPrefs, where OnConnect reads it back. Only a non-host's
    /// input, which SetTeamNameUI hides, is overwritten, so the host's own typing is left alone.
    /// </summary>
    public void SetTeamName(string name) {
        name = WordFilter.Filter(name);
        teamNameText.text = name;
        PlayerPrefs.SetString("teamName", name);
        if (!isHost) {
            teamNameInput.text = name;
        }
    }
    public void OnUsernameChange(string name) {
        SendPlayerName();
    }
    public void OnTeamNameChange(string name) {
        SendTeamName();
        teamName = name;
    }
    /// <summary>
    /// Stores the id before routing by scene. From BlockSelect a transition loads Login, whose
    /// LoginScreen.Start calls TestLastTeamIdFromUri; on Login it runs at once.
    /// </summary>
    public static void JoinTeamFromUriScheme(string id) {
        string sceneName = SceneManager.GetActiveScene().name;
        lastTeamIdFromUri = id;
        if(sceneName == "Game"){
            AndroidBackButton.ShowDialogOrBackToLogin();
        }else if(sceneName == "BlockSelect"){
            Transition.DoTransition(()=>{
                Transition.Pause();
                SceneManager.LoadScene("Login");
            }, null);
        }else if(sceneName == "Login"){
            TestLastTeamIdFromUri();
        }
    }
    public static void TestLastTeamIdFromUri() {
        if (lastTeamIdFromUri != string.Empty) {
            shareUrl = lastTeamIdFromUri;
            // Already in Teams: switching to Normal closes the socket and clears shareUrl, and
            // Login is reloaded with the id still stored. The reloaded Start calls this again in
            // Normal mode. It sets shareUrl again, clears the id and switches to Teams, where
            // UpdateUI connects the socket so OnConnect can send the id.
            if (GamemodeSelectButton.selectedGamemode == GamemodeSelectButton.GameMode.Teams) {
                GamemodeSelectButton.selectedGamemode = GamemodeSelectButton.GameMode.Normal;
                GamemodeSelectButton.self.UpdateUI();
                Transition.DoTransition(()=>{
                    Transition.Pause();
                    SceneManager.LoadScene("Login");
                }, null);
            }else{
                lastTeamIdFromUri = string.Empty;
                GamemodeSelectButton.selectedGamemode = GamemodeSelectButton.GameMode.Teams;
                GamemodeSelectButton.self.UpdateUI();
            }
        }
    }
}
