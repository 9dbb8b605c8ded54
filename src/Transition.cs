using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Covers the screen while scenes change. One instance is kept across scenes, as Servers is.
/// </summary>
public class Transition : MonoBehaviour {
	public CanvasGroup cover;
	public Text text;

	public static Transition self { get; private set; }

	enum State {
		None,
		Covering,
		ShowingText,
		Covered,
		Uncovering,
	}
	State state = State.None;
	float timer;
	bool paused;
	Action onCovered;
	Action onDone;

	void Awake() {
		// A copy made when the scene is loaded again destroys itself.
		if(self != null) {
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		self = this;
		cover.alpha = 0;
		text.text = string.Empty;
	}

	/// <summary>
	/// Covers the screen, runs onCovered, stays covered while paused, then uncovers and runs onDone.
	/// Returns false and does nothing while another transition runs or none exists.
	/// </summary>
	public static bool DoTransition(Action onCovered, Action onDone = null) {
		return DoTransition(string.Empty, onDone, onCovered);
	}

	/// <summary>
	/// As above, with onCovered run after the text has shown on the covered screen.
	/// </summary>
	public static bool DoTransition(string text, Action onDone, Action onCovered) {
		if(self == null || self.state != State.None) {
			return false;
		}
		self.paused = false;
		self.state = State.Covering;
		self.timer = 0;
		self.onCovered = onCovered;
		self.onDone = onDone;
		self.text.text = text;
		return true;
	}

	public static void Pause() {
		if(self != null) {
			self.paused = true;
		}
	}

	public static void Resume() {
		if(self != null) {
			self.paused = false;
		}
	}

	void Update() {
		timer += Time.deltaTime;
		if(state == State.Covering) {
			// The cover fades in over a quarter of a second.
			cover.alpha = Mathf.Clamp01(timer * 4);
			if(timer >= 0.25f) {
				state = text.text == string.Empty ? State.Covered : State.ShowingText;
				timer = 0;
				if(state == State.Covered) {
					Run(onCovered);
				}
			}
		}else if(state == State.ShowingText) {
			// The text shows for a second before the screen changes behind it.
			if(timer >= 1) {
				state = State.Covered;
				Run(onCovered);
			}
		}else if(state == State.Covered) {
			if(!paused) {
				state = State.Uncovering;
				timer = 0;
				text.text = string.Empty;
			}
		}else if(state == State.Uncovering) {
			cover.alpha = 1 - Mathf.Clamp01(timer * 4);
			if(timer >= 0.25f) {
				state = State.None;
				Run(onDone);
			}
		}
	}

	static void Run(Action action) {
		if(action != null) {
			action();
		}
	}
}
