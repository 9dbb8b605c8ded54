// The Unity player's part: what a player does on the device, as typed commands, each played over the
// next frames; and the screen's texts.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host {
	static Queue<Action> frames = new Queue<Action>();

	public const string Help = "name <text> | team <text> | press <button label or name> | key <key> | down <key> | up <key>"
		+ " | swipe <up|down|left|right> | tap | tap2 | open <galvaro://...> | size <width> <height> [dpi] | screen | quit";

	/// <summary>
	/// Runs the next frame's share of the typed commands, then the frame itself.
	/// </summary>
	public static void Step(float deltaTime) {
		if (frames.Count > 0) {
			try {
				frames.Dequeue()();
			} catch (Exception e) when (e is InvalidOperationException || e is ArgumentException) {
				Console.WriteLine("not on this screen, or no such key");
			}
		}
		StandIn.Step(deltaTime);
	}

	public static bool busy {
		get { return frames.Count > 0; }
	}

	/// <summary>
	/// Takes one typed command; false when it is not known.
	/// </summary>
	public static bool Command(string line) {
		string[] words = line.Trim().Split(new[] { ' ' }, 2);
		string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
		switch (words[0].ToLowerInvariant()) {
			case "name":
				frames.Enqueue(() => Type(FindObjects<LoginScreen>().First().nameField, arg));
				return true;
			case "team":
				frames.Enqueue(() => Type(FindObjects<TeamsUI>().First().teamNameInput, arg));
				return true;
			case "press":
				frames.Enqueue(() => Press(arg));
				return true;
			case "key":
				frames.Enqueue(() => Input.Press(Key(arg)));
				frames.Enqueue(() => Input.Release(Key(arg)));
				return true;
			case "down":
				frames.Enqueue(() => Input.Press(Key(arg)));
				return true;
			case "up":
				frames.Enqueue(() => Input.Release(Key(arg)));
				return true;
			case "swipe":
				Swipe(arg);
				return true;
			case "tap":
				Fingers(1);
				return true;
			case "tap2":
				Fingers(2);
				return true;
			case "open":
				frames.Enqueue(() => FindObjects<MobileNatives>().First().UrlPassed(arg));
				return true;
			case "size":
				int[] size = arg.Split(' ').Select(n => { int value; return int.TryParse(n, out value) ? value : 0; }).ToArray();
				if (size.Length < 2 || size.Any(n => n <= 0)) {
					return false;
				}
				Screen.width = size[0];
				Screen.height = size[1];
				Screen.dpi = size.Length > 2 ? size[2] : Screen.dpi;
				return true;
			case "screen":
				Console.WriteLine(ScreenText());
				return true;
		}
		return false;
	}

	/// <summary>
	/// Every active Text, InputField and TextMesh, whether the transition covers the screen, and
	/// the clipboard.
	/// </summary>
	public static string ScreenText() {
		var lines = new List<string> { "--- screen: " + SceneManager.GetActiveScene().name };
		foreach (Text text in FindObjects<Text>().Where(t => t.text != string.Empty)) {
			lines.Add(text.name + ": " + text.text);
		}
		foreach (InputField field in FindObjects<InputField>()) {
			lines.Add(field.name + " [" + field.text + "]");
		}
		foreach (TextMesh mesh in FindObjects<TextMesh>().Where(t => t.text != string.Empty && t.color.a > 0)) {
			lines.Add(mesh.name + " (world): " + mesh.text);
		}
		CanvasGroup cover = FindObjects<Transition>().Select(t => t.cover).FirstOrDefault();
		lines.Add("transition: " + (cover != null && cover.alpha >= 1 ? "covers the screen" : cover != null && cover.alpha > 0 ? "fading" : "clear"));
		lines.Add("clipboard: " + StandIn.clipboard);
		return string.Join("\n", lines);
	}

	static T[] FindObjects<T>() where T : Component {
		return UnityEngine.Object.FindObjectsOfType<T>();
	}

	/// <summary>
	/// Types into a field as the device's keyboard does: the text changes, then the edit ends.
	/// </summary>
	static void Type(InputField field, string text) {
		field.text = text;
		field.onValueChanged.Invoke(text);
		field.onEndEdit.Invoke(text);
	}

	/// <summary>
	/// A touch on the button whose label or name is given, through its EventTrigger.
	/// </summary>
	static void Press(string label) {
		foreach (EventTrigger trigger in FindObjects<EventTrigger>()) {
			Text text = trigger.transform.childCount > 0 ? trigger.transform.GetChild(0).GetComponent<Text>() : null;
			if (string.Equals(trigger.name, label, StringComparison.OrdinalIgnoreCase) || text != null && string.Equals(text.text, label, StringComparison.OrdinalIgnoreCase)) {
				StandIn.Click(trigger.gameObject);
				return;
			}
		}
		Console.WriteLine("no button " + label);
	}

	static KeyCode Key(string name) {
		switch (name.ToLowerInvariant()) {
			case "up": return KeyCode.UpArrow;
			case "down": return KeyCode.DownArrow;
			case "left": return KeyCode.LeftArrow;
			case "right": return KeyCode.RightArrow;
			default: return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
		}
	}

	/// <summary>
	/// One finger moving an inch across the screen over three frames.
	/// </summary>
	static void Swipe(string direction) {
		Vector2 start = new Vector2(Screen.width / 2, Screen.height / 2);
		float inch = Screen.dpi == 0 ? 96 : Screen.dpi;
		Vector2 by = direction == "up" ? Vector2.up : direction == "down" ? Vector2.up * -1 : direction == "left" ? Vector2.right * -1 : Vector2.right;
		frames.Enqueue(() => Input.Touch(Finger(0, start, TouchPhase.Began)));
		frames.Enqueue(() => Input.Touch(Finger(0, start + by * inch, TouchPhase.Moved)));
		frames.Enqueue(() => Input.Touch(Finger(0, start + by * inch, TouchPhase.Ended)));
	}

	/// <summary>
	/// A short tap of one or two fingers.
	/// </summary>
	static void Fingers(int count) {
		Vector2 at = new Vector2(Screen.width / 2, Screen.height / 2);
		frames.Enqueue(() => Input.Touch(Enumerable.Range(0, count).Select(i => Finger(i, at + Vector2.right * 50 * i, TouchPhase.Began)).ToArray()));
		frames.Enqueue(() => Input.Touch(Enumerable.Range(0, count).Select(i => Finger(i, at + Vector2.right * 50 * i, TouchPhase.Ended)).ToArray()));
	}

	static Touch Finger(int id, Vector2 position, TouchPhase phase) {
		return new Touch { fingerId = id, position = position, phase = phase };
	}
}
