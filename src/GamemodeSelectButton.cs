/*
 * Cycles a static game mode between Normal and Teams and switches the login UI to match. Teams
 * shows the team lobby, centres the layout and opens the team socket. Normal brings back the
 * title, stats and skin buttons, clears lobby state and closes the socket. The mode is static, so
 * Start redraws the UI from it each time the scene loads.
 */
using UnityEngine;

public class GamemodeSelectButton : MyUIButton {
	public static GameMode selectedGamemode = GameMode.Normal;
	public enum GameMode {
		Normal,
		Teams
	}
	public static GamemodeSelectButton self { get; private set; }

	public GameObject teamsUIElement;
	public UnityEngine.UI.Text myText;
	public GameObject galvaroIoTitle;
	public LastGameStats gameOverStats;
	public RectTransform layoutRoot;
	public UnityEngine.UI.Text urlText;
	public Transform connectedPlayers;
	public GameObject skinButtonListener;
	public GameObject skinButtonCam;

	public override void Awake() {
		base.Awake();
		self = this;
	}

	void Start() {
		UpdateUI();
	}

	public override void OnClick() {
		int id = (int)selectedGamemode;
		id++;
		// Wraps by the enum's member count: with two modes, Teams (1) becomes 2 and goes back to
		// Normal (0).
		if (id >= System.Enum.GetNames(typeof(GameMode)).Length) {
			id = 0;
		}
		selectedGamemode = (GameMode)id;
		UpdateUI();
	}
	/// <summary>
	/// With doSocketStuff false only the UI changes, and the team socket is left as it is.
	/// </summary>
	public void UpdateUI(bool doSocketStuff = true) {
		myText.text = selectedGamemode.ToString();
		bool isTeamUI = (selectedGamemode == GameMode.Teams);
		teamsUIElement.SetActive(isTeamUI);
		galvaroIoTitle.SetActive(!isTeamUI);
		gameOverStats.SetActiveIfAvailable(!isTeamUI);
		skinButtonListener.SetActive(!isTeamUI);
		skinButtonCam.SetActive(!isTeamUI);
		if (isTeamUI) {
			if (doSocketStuff)
				TeamSockets.DoConnect();
			TeamsUI.self.SetTeamBoxLoadVisibility();
			layoutRoot.anchorMin = layoutRoot.anchorMax = new Vector2(0.5f, 0.5f);
			layoutRoot.anchoredPosition = Vector2.zero;
		}else{
			layoutRoot.anchorMin = layoutRoot.anchorMax = new Vector2(0.5f, 1f);
			layoutRoot.anchoredPosition = new Vector2(0, -715);
			TeamsUI.shareUrl = string.Empty;
			urlText.text = "loading...";
			foreach (Transform child in connectedPlayers) {
				Destroy(child.gameObject);
			}
			if (doSocketStuff)
				TeamSockets.Close();
			TeamsUI.isHost = false;
		}
		if (TeamsUI.self)
			TeamsUI.self.SetJoinButton();
	}
}
