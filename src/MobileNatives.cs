/*
 * Bridges to native Android code and handles incoming custom-scheme URLs. CopyStringToClipboard
 * reaches a static Java clipboard method through the Unity player's current activity, and
 * UrlPassed strips the scheme prefix and routes the rest to team joining, code activation or the
 * last selected animal.
 */
using UnityEngine;

public class MobileNatives : MonoBehaviour {

	public static void CopyStringToClipboard(string data = "") {
		using (AndroidJavaClass unityplayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject currentactivity = unityplayer.GetStatic<AndroidJavaObject>("currentActivity")){
				using (AndroidJavaClass clipboardclass = new AndroidJavaClass("com.welmenia.splixandroidnatives.Clipboard")) {
					clipboardclass.CallStatic("CopyString", currentactivity, data);
				}
			}
		}
	}

	public void UrlPassed (string url) {
		// URLs without the prefix are ignored; 5 and 12 are the lengths of "team-" and
		// "patreoncode-", so prefix plus "team-AB12" passes "AB12" on.
		if (url.StartsWith("galvaro://")) {
			url = url.Substring("galvaro://".Length);
			if (url.StartsWith("team-")) {
				string teamCode = url.Substring(5, url.Length-5);
				TeamsUI.JoinTeamFromUriScheme(teamCode);
			}
			else if (url.StartsWith("patreoncode-")) {
				string patreonCode = url.Substring(12, url.Length-12);
				Patreon.ActivateCode(patreonCode);
			}
			else {
				Servers.lastSelectedAnimal = url;
			}
		}
	}

}
