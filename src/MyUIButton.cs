/*
 * Makes a UI button that shifts its children and swaps sprites while pressed, firing OnClick only
 * on release. Awake records each child's starting anchored position and adds an EventTrigger with
 * pointer down, up and exit handlers. Down moves children to their negated start positions and
 * shows pressedSprite, while Up and Out restore them. Only Up after a press on an enabled button
 * calls the overridable OnClick.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class MyUIButton : MonoBehaviour {

	private ChildOffset[] children;

	private Image image;

	public Sprite normalSprite;
	public Sprite pressedSprite;

	bool pressed = false;

	private bool _disabled = false;
	/// <summary>
	/// The setter requires the first child to carry a Text component; disabling dims that text to
	/// 30% alpha, while Down and Reset check the flag to block presses.
	/// </summary>
	public bool disabled {
		get {
			return _disabled;
		}
		set {
			_disabled = value;
			Text text = transform.GetChild(0).gameObject.GetComponent<Text>();
			if (value) {
				text.color = new Color(1, 1, 1, 0.3f);
			}
			else {
				text.color = Color.white;
			}
		}
	}

	public virtual void Awake () {

		children = new ChildOffset[transform.childCount];

		int childId = 0;
		foreach (Transform child in transform) {
			children[childId++] = new ChildOffset(child);
		}

		image = GetComponent<Image>();

		EventTrigger trigger = gameObject.AddComponent<EventTrigger>();
		EventTrigger.Entry downEntry = new EventTrigger.Entry();
		downEntry.eventID = EventTriggerType.PointerDown;
		downEntry.callback.AddListener((eventData) => {Down();});
		trigger.triggers.Add(downEntry);
		EventTrigger.Entry upEntry = new EventTrigger.Entry();
		upEntry.eventID = EventTriggerType.PointerUp;
		upEntry.callback.AddListener((eventData) => {Up();});
		trigger.triggers.Add(upEntry);
		EventTrigger.Entry outEntry = new EventTrigger.Entry();
		outEntry.eventID = EventTriggerType.PointerExit;
		outEntry.callback.AddListener((eventData) => {Out();});
		trigger.triggers.Add(outEntry);

	}

	public void Down () {
		if (!disabled) {
			foreach (ChildOffset child in children) {
				// Children are mirrored through the anchor, e.g. a start of (0, 4) becomes (0,
				// -4).
				child.rect.anchoredPosition = child.startPos * -1;
			}
			image.sprite = pressedSprite;
			pressed = true;
		}
	}

	public void Up () {
		Reset(true);
	}

	public void Out () {
		Reset(false);
	}

	private void Reset (bool doAction) {
		foreach (ChildOffset child in children) {
			child.rect.anchoredPosition = child.startPos;
		}
		image.sprite = normalSprite;
		if (doAction && pressed && !disabled) {
			OnClick();
		}
		pressed = false;
	}

	public virtual void OnClick () {}

	private class ChildOffset {
		public ChildOffset (Transform child) {
			rect = child.GetComponent<RectTransform>();
			startPos = rect.anchoredPosition;
		}

		public RectTransform rect {
			get;
			private set;
		}
		public Vector2 startPos {
			get;
			private set;
		}

	}
}
