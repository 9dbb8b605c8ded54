/*
 * Links the device to a Patreon pledge and caches that pledge in PlayerPrefs. On Start it requests
 * pledge data with any stored device id; ActivateCode first exchanges a code for a device id,
 * stores it, then runs the same request and shows a thanks dialog once that succeeds. A missing
 * id, a request error, an empty reply or a reply without a code resets the cache to 0 and an empty
 * code. Pledged and GalvaroCode always read the cached values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Patreon : MonoBehaviour {

	public static Patreon self {
		get;
		private set;
	}

	void Awake () {
		self = this;
	}

	void Start () {
		StartCoroutine(GetPledgeData());
	}

	/// <summary>
	/// Static, so the request from ActivateCode persists until a successful pledge fetch clears it;
	/// failed fetches leave it set.
	/// </summary>
	static bool showDialogAfterPledgeData = false;

	public static void ActivateCode (string code) {
		showDialogAfterPledgeData = true;
		self.StartCoroutine(self.Login(code));
	}

	IEnumerator Login (string code) {
		Debug.Log("logging in with patreon");
		WWW www = new WWW("http://patreon.gameserver.example/login2.php?code=" + System.Uri.EscapeDataString(code ?? string.Empty));
		yield return www;
		if (www.error == string.Empty || www.error == null) {
			if (www.text != string.Empty && www.text != null) {
				PlayerPrefs.SetString("PatreonDeviceId", www.text);
				Debug.Log("received patreon device id");
				// Running GetPledgeData inside this coroutine ensures the request uses the device
				// id just stored.
				yield return GetPledgeData();
			}
			else {
				Debug.Log("patreon error: " + www.error);
			}
		}
		else {
			Debug.Log("patreon error: " + www.error);
		}
	}

	IEnumerator GetPledgeData () {
		string deviceId = PlayerPrefs.GetString("PatreonDeviceId");
		if (deviceId == string.Empty) {
			Debug.Log("no patreon device id");
			ResetPledgeData();
			yield break;
		}
		else {
			Debug.Log("requesting pledge data");
			WWW www = new WWW("http://patreon.gameserver.example/requestPledge2.php?deviceId=" + System.Uri.EscapeDataString(deviceId));
			yield return www;
			if (www.error == string.Empty || www.error == null) {
				if (www.text != string.Empty && www.text != null) {
					Debug.Log("received patreon pledge data");
					PatreonPledgeData data = null;
					try {
						data = JsonUtility.FromJson<PatreonPledgeData>(www.text);
					}
					catch (System.ArgumentException) {}
					if (data == null || data.galvaroCode == null || data.galvaroCode == string.Empty) {
						ResetPledgeData();
						yield break;
					}
					Pledged = data.pledged;
					GalvaroCode = data.galvaroCode;
					if (showDialogAfterPledgeData) {
						Dialog.ShowDialog("Successfully logged in with patreon!\nThanks for pledging :)", new string[] {"Ok"}, null);
						showDialogAfterPledgeData = false;
					}
				}
				else {
					Debug.Log("patreon pledge data error: " + www.error);
					ResetPledgeData();
				}
			}
			else {
				Debug.Log("patreon pledge data error: " + www.error);
				ResetPledgeData();
			}
		}
	}

	public static int Pledged {
		get {
			return PlayerPrefs.GetInt("patreonLastPledgedValue");
		}
		private set {
			PlayerPrefs.SetInt("patreonLastPledgedValue", value);
		}
	}
	public static string GalvaroCode {
		get {
			return PlayerPrefs.GetString("patreonLastGalvaroCode");
		}
		private set {
			PlayerPrefs.SetString("patreonLastGalvaroCode", value);
		}
	}

	static void ResetPledgeData () {
		Pledged = 0;
		GalvaroCode = string.Empty;
	}

}

[System.Serializable]
public class PatreonPledgeData {
	public int pledged;
	public string galvaroCode = string.Empty;
}
