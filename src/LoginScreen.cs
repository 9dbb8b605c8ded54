using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoginScreen : MonoBehaviour {
    public static LoginScreen self { get; private set; }
    public Text notifiactionText;
    public InputField nameField;
    public GameObject layoutRoot;

    public static bool serverDidSendReady = false;
    public static bool didComeFromGameScene = false;
    static bool doRebuildLayout = false;
    static bool firstStart = true;//set to false when the game gets closed for the first time, so the rest of the code
    //only gets called after exiting the game for the first time

    void Awake() {
        self = this;
    }
    void Start() {
        string savedName = PlayerPrefs.GetString("name");
        // Only a saved name that is not blank is put into the field.
        if(string.IsNullOrEmpty(savedName) || savedName.Trim().Length == 0) {
            //name is null or empty when either the player has never played on this device
            //or when the name was empty.
        }else{
            nameField.text = savedName;
        }
		Transition.Resume();

        if (didComeFromGameScene) {
			// firstStart also covers a normal app launch, because the team url scheme runs every
			// time the app opens.
			if (MyDeath.closedBecauseOfDeath || firstStart) {//the url scheme for opening a team
                //gets called everytime when you open the app normally, so the check isn't only when closedbecauseofdeath,
                //but also when firststart is true (aka when you just opened the game and not when coming out of the game view)
                firstStart = false;
				MyDeath.closedBecauseOfDeath = false;
				serverDidSendReady = false;
				notifiactionText.text = string.Empty;
                Ads.ShowAd();
            } else if (serverDidSendReady) {
                serverDidSendReady = false;
                notifiactionText.text = "The connection was lost :/";
                Ads.Nvm();
            } else {
                notifiactionText.text = "Couldn't connect to the server :/";
                Ads.Nvm();
            }
        }
        didComeFromGameScene = false;
        Ads.ShowBanner();

        // Runs after the mode reset so a team link opened from the game goes into the lobby.
        TeamsUI.TestLastTeamIdFromUri();

        RebuildLayout();
    }
    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
    }
    public static void SetNotification(string text) {
        self.notifiactionText.text = text;
    }
    public static void RebuildLayout() {
        doRebuildLayout = true;
    }
    void LateUpdate() {
        if (doRebuildLayout) {
            doRebuildLayout = false;
            // Rebuilt five times so nested layouts settle from the inside out; more than five
            // levels of nesting may not settle.
            for (int i = 0; i < 5; i++) {//max 5 layers deep
                RectTransform[] rts = layoutRoot.GetComponentsInChildren<RectTransform>();
                foreach (RectTransform rt in rts) {
                    UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
                }
            }
        }
    }
    public void OnNameChangeEnd() {
        PlayerPrefs.SetString("name", nameField.text);
    }
}
