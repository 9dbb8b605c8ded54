// The Unity player's part: builds the scenes "Login", "Game" and "BlockSelect" in code, as the scene
// files would, with the scripts of src/ on their objects and their public fields wired. Art, fonts and
// materials are blank placeholders.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scenes in code. Register hands each of the three scene names to StandIn with
/// its builder method, and each builder creates GameObjects, adds the game's components and points
/// their public fields at one another. Login carries the most: the singletons first, then the login
/// canvas and team panel, and the event wiring last. Game hangs its UI on a Socket and puts the
/// play components on one object, and BlockSelect is a single object. Small helpers make a named
/// child with one component, a text label, or a button whose label is its first child.
/// </summary>
public static class Scenes {
	/// <summary>
	/// Static, so it survives every rebuild of Login within one run.
	/// </summary>
	static GameObject dialogPrefab;

	/// <summary>
	/// Program calls this before loading Login, so every name is known before it is loaded.
	/// </summary>
	public static void Register() {
		StandIn.RegisterScene("Login", BuildLogin);
		StandIn.RegisterScene("Game", BuildGame);
		StandIn.RegisterScene("BlockSelect", BuildBlockSelect);
	}

	static void BuildLogin() {
		var materials = Make<Materials>("Materials");
		// The chained assignment gives these four fields one shared material instance, and the
		// next line gives three more fields a second one.
		materials.blockMat = materials.lineMat = materials.transparentUnlit = materials.wallMat = Blank();
		materials.hitLineMat = materials.honkMat = materials.transitionTextClip = Blank();
		materials.arial = new Font();
		Make<Meshes>("Meshes");
		// Built on the first Login build only; later Login loads reuse the same prefab.
		if (dialogPrefab == null) {
			dialogPrefab = BuildDialogPrefab();
		}
		Make<Objects>("Objects").dialogPrefab = dialogPrefab;
		var transition = Make<Transition>("Transition");
		transition.cover = transition.gameObject.AddComponent<CanvasGroup>();
		transition.text = Label("TransitionText", transition.transform, string.Empty);
		// Servers keeps its object across scenes; play tracking rides on it, as its Awake expects.
		Make<Servers>("Servers").gameObject.AddComponent<MyAnalytics>();
		Make<TeamSockets>("TeamSockets");
		Make<Patreon>("Patreon");
		Make<MobileNatives>("MobileNatives");

		Transform canvas = new GameObject("Canvas").transform;
		var login = canvas.gameObject.AddComponent<LoginScreen>();
		login.layoutRoot = canvas.gameObject;
		login.notifiactionText = Label("Notification", canvas, string.Empty);
		login.nameField = Make<InputField>("NameField", canvas);
		var title = Label("Title", canvas, "galvaro.io").gameObject;
		Make<VersionText>("Version", canvas).gameObject.AddComponent<Text>();
		var stats = Make<LastGameStats>("LastGameStats", canvas);
		stats.statText = stats.gameObject.AddComponent<Text>();
		var join = Button<JoinButton>("JoinButton", canvas, "Join");

		var skin = Make<BlockSelectButton>("SkinButton", canvas);
		// The skin button has no child label, so Host's press command can find it only by its
		// object name, through this EventTrigger.
		OnUp(skin.gameObject, skin.ClickButton);
		var skinCam = Make<Camera>("SkinButtonCam", canvas).gameObject;

		var teams = Make<TeamsUI>("TeamsUI", canvas);
		GameObject panel = new GameObject("TeamsPanel");
		panel.transform.parent = canvas;
		teams.arial = materials.arial;
		teams.joinButton = join;
		// Relies on Button putting its label as child 0.
		teams.joinButtonText = join.transform.GetChild(0).GetComponent<Text>();
		// The team UI reads the same InputField the login screen types names into.
		teams.playerNameText = login.nameField;
		teams.loadingText = Label("Loading", panel.transform, "connecting...").gameObject;
		teams.shareText = Label("ShareText", panel.transform, string.Empty);
		teams.shareTextObject = teams.shareText.gameObject;
		// The URL box and the connected section sit under the panel, which the gamemode button
		// receives below as its teams element.
		teams.urlBox = new GameObject("UrlBox");
		teams.urlBox.transform.parent = panel.transform;
		teams.urlText = Label("Url", teams.urlBox.transform, "loading...");
		Button<TeamUrlCopyButton>("CopyButton", teams.urlBox.transform, "Copy");
		teams.connectedUI = new GameObject("Connected");
		teams.connectedUI.transform.parent = panel.transform;
		teams.teamNameText = Label("TeamName", teams.connectedUI.transform, string.Empty);
		teams.teamNameInput = Make<InputField>("TeamNameInput", teams.connectedUI.transform);
		teams.connectedPlayers = new GameObject("Players").transform;
		teams.connectedPlayers.parent = teams.connectedUI.transform;

		var mode = Button<GamemodeSelectButton>("GamemodeButton", canvas, "Normal");
		mode.myText = mode.transform.GetChild(0).GetComponent<Text>();
		mode.teamsUIElement = panel;
		mode.galvaroIoTitle = title;
		mode.gameOverStats = stats;
		mode.layoutRoot = (RectTransform)canvas;
		mode.urlText = teams.urlText;
		mode.connectedPlayers = teams.connectedPlayers;
		mode.skinButtonListener = skin.gameObject;
		mode.skinButtonCam = skinCam;

		// What the scene file wires: the text fields' events and the skin button.
		login.nameField.onEndEdit.AddListener(text => login.OnNameChangeEnd());
		// Host.Type fires onValueChanged before onEndEdit, so the team UI sees a new name before
		// the login screen ends the edit.
		login.nameField.onValueChanged.AddListener(teams.OnUsernameChange);
		teams.teamNameInput.onValueChanged.AddListener(teams.OnTeamNameChange);
	}

	static void BuildGame() {
		Make<CamControls>("Camera");
		Transform canvas = new GameObject("Canvas").transform;
		var game = new GameObject("Game");
		// The Socket holds every in-game UI reference made below; its widgets are children of this
		// scene's own canvas.
		var socket = game.AddComponent<Socket>();
		socket.scoreText = Make<Score>("Score", canvas);
		socket.scoreText.gameObject.AddComponent<Text>();
		socket.leaderBoardText = Make<Leaderboard>("Leaderboard", canvas);
		socket.leaderBoardText.noText = Label("No", socket.leaderBoardText.transform, string.Empty);
		socket.leaderBoardText.nameText = Label("Names", socket.leaderBoardText.transform, string.Empty);
		socket.leaderBoardText.scoreText = Label("Scores", socket.leaderBoardText.transform, string.Empty);
		socket.minimap = Make<Minimap>("Minimap", canvas);
		socket.minimap.img = socket.minimap.gameObject.AddComponent<Image>();
		socket.minimap.player = (RectTransform)new GameObject("PlayerMarker").transform;
		socket.minimap.player.parent = socket.minimap.transform;
		socket.heartsUI = Make<HeartsUI>("Hearts", canvas);
		socket.heartsUI.filledTex = new Sprite();
		socket.heartsUI.emptyTex = new Sprite();
		// A straight ramp from 0 at time 0 to 1 at time 1.
		socket.heartsUI.animatinoHeightCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		Make<AvgPing>("Ping", canvas).pingText = Label("PingText", canvas, string.Empty);
		game.AddComponent<LocalPlayerMovement>();
		game.AddComponent<TouchControls>();
		game.AddComponent<MyDeath>();
		game.AddComponent<AndroidBackButton>();
		game.AddComponent<PlayerManager>();
		game.AddComponent<BlockManager>();
		// Each scene makes its own MobileNatives, so Host's open command reaches the one in the
		// current scene.
		Make<MobileNatives>("MobileNatives");
	}

	static void BuildBlockSelect() {
		var blockSelect = Make<BlockSelect>("BlockSelect");
		blockSelect.gameObject.AddComponent<AndroidBackButton>();
		Make<MobileNatives>("MobileNatives");
	}

	/// <summary>
	/// A Dialog with its message, fade group, buttons parent and a button template with a child
	/// Text, kept out of the running scene.
	/// </summary>
	static GameObject BuildDialogPrefab() {
		var dialog = Make<Dialog>("Dialog");
		dialog.alphaGroup = dialog.gameObject.AddComponent<CanvasGroup>();
		dialog.message = Label("Message", dialog.transform, string.Empty);
		dialog.buttonsParent = new GameObject("Buttons").transform;
		dialog.buttonsParent.parent = dialog.transform;
		// The single OK button inside the buttons parent serves as the template, with its parent
		// script pointing back at the dialog.
		var button = Button<DialogButton>("DialogButton", dialog.buttonsParent, "Ok");
		button.parentScript = dialog;
		dialog.buttonTemplate = button.gameObject;
		StandIn.MakePrefab(dialog.gameObject);
		return dialog.gameObject;
	}

	/// <summary>
	/// With no parent given the object stays at the scene root.
	/// </summary>
	static T Make<T>(string name, Transform parent = null) where T : Component {
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	static Text Label(string name, Transform parent, string text) {
		Text label = Make<Text>(name, parent);
		label.text = text;
		return label;
	}

	/// <summary>
	/// The label is added before the button component, so it is always child 0, which GetChild(0)
	/// callers here and Host.Press depend on.
	/// </summary>
	static T Button<T>(string name, Transform parent, string text) where T : MyUIButton {
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.AddComponent<Image>();
		Label(name + "Label", go.transform, text);
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Each call adds a new EventTrigger with one PointerUp entry; the event data is ignored.
	/// </summary>
	static void OnUp(GameObject go, System.Action action) {
		var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
		entry.callback.AddListener(data => action());
		go.AddComponent<EventTrigger>().triggers.Add(entry);
	}

	static Material Blank() {
		return new Material(Shader.Find("Unlit"));
	}
}
