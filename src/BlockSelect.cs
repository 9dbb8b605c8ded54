using UnityEngine;

/// <summary>
/// The skin screen's script. The chosen skin is kept in PlayerPrefs and is 0 while none was chosen;
/// the picker itself is not part of this code.
/// </summary>
public class BlockSelect : MonoBehaviour {
	public static int skinColor {
		get { return PlayerPrefs.GetInt("skinColor"); }
	}
	public static int skinPattern {
		get { return PlayerPrefs.GetInt("skinPattern"); }
	}

	/// <summary>
	/// Keeps the name that Socket sends when a game starts.
	/// </summary>
	public static void CheckUsername(string name) {
		PlayerPrefs.SetString("name", name);
	}

	void Start() {
		Transition.Resume();
	}
}
