/*
 * Shows a fixed build number on this object's Text at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionText : MonoBehaviour {
	void Start() {
		Text text = GetComponent<Text>();
		text.text = "build " + 40;
	}
}
