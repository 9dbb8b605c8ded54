// Engine stand-in: keys and touches, pressed by the host through Press, Release and Touch (the
// stand-in's own); a key's down or up lasts one frame, a touch list one frame.
using System.Collections.Generic;

namespace UnityEngine {
	public static class Input {
		static HashSet<KeyCode> down = new HashSet<KeyCode>();
		static HashSet<KeyCode> up = new HashSet<KeyCode>();
		static Touch[] _touches = new Touch[0];

		public static Touch[] touches {
			get { return _touches; }
		}

		public static int touchCount {
			get { return _touches.Length; }
		}

		public static bool GetKeyDown(KeyCode key) {
			return down.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key) {
			return up.Contains(key);
		}

		/// <summary>
		/// Stand-in's own: a key goes down in the next frame.
		/// </summary>
		public static void Press(KeyCode key) {
			down.Add(key);
		}

		/// <summary>
		/// Stand-in's own: a key comes up in the next frame.
		/// </summary>
		public static void Release(KeyCode key) {
			up.Add(key);
		}

		/// <summary>
		/// Stand-in's own: the fingers on the screen in the next frame.
		/// </summary>
		public static void Touch(params Touch[] fingers) {
			_touches = fingers;
		}

		internal static void EndFrame() {
			down.Clear();
			up.Clear();
			_touches = new Touch[0];
		}
	}
}
