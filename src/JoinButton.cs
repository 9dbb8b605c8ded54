/*
 * Starts a game. In Teams mode it asks the team server to start; otherwise it checks the username
 * and app version and then loads the Game scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class JoinButton : MyUIButton {
	public override void OnClick() {
		if (GamemodeSelectButton.selectedGamemode == GamemodeSelectButton.GameMode.Teams) {
			TeamSockets.Send(TeamSockets.SendAction.START_GAME);
		}else{
			DoJoin();
		}
	}

	public static void DoJoin(bool testVersion = true) {
		BlockSelect.CheckUsername(LoginScreen.self.nameField.text);
		// Passing testVersion false skips the version check; an outdated app gets a dialog whose
		// button 0 (Yes) opens the store page.
		if (testVersion && !Servers.isLatestMobileVersion) {
			Dialog.ShowDialog("The galvaro.io app is out of date.\nYou have to download the latest\nversion in order to play the game.\nWould you like to download it now?", new string[] { "Yes", "No" }, (int pressedButtonId) => {
				if (pressedButtonId == 0) {
					string url = "https://play.google.com/store/apps/details?id=com.Welmenia.galvaro";
					Application.OpenURL(url);
				}
			});
		} else {
			Ads.HideBanner();
			Transition.DoTransition(() => {
				Transition.Pause();
				SceneManager.LoadScene("Game");
			}, null);
		}
	}
}
