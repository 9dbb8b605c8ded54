/*
 * Reports a game start to a stats server and keeps the id the server hands back. TrackGameStart
 * runs a coroutine on the singleton that sends any stored playId, and when none was sent it saves
 * a non-empty reply as the new playId.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MyAnalytics : MonoBehaviour {

	public static MyAnalytics self {
		get;
		private set;
	}

	void Awake () {
		if (self == null) {
			self = this;
		}
	}

	public static void TrackGameStart () {
		self.StartCoroutine(self.TrackGameStartCoroutine());
	}

	IEnumerator TrackGameStartCoroutine () {
		string idString = string.Empty;
		string playId = PlayerPrefs.GetString("playId");
		// A stored "no", in any letter case, counts as having no id.
		if (playId.ToLower() == "no") {
			playId = string.Empty;
		}
		if (playId != string.Empty) {
			idString = "&id="+playId;
		}
		string typeString = "1";
		string url = "http://stats.gameserver.example/play.php?type=" + typeString + idString;
		WWW www = new WWW(url);
		yield return www;
		if (www.error != null) {
			Debug.Log("analytics www error: " + www.error);
		}
		else {
			if (www.text != string.Empty && playId == string.Empty) {
				PlayerPrefs.SetString("playId", www.text);
			}
		}

	}

}
