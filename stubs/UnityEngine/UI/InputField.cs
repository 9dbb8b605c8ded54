// Engine stand-in: a text field. The host types into it and fires its events, as the device's keyboard would.
using UnityEngine.Events;

namespace UnityEngine.UI {
	public class InputField : Component {
		public string text = string.Empty;
		public UnityEvent<string> onEndEdit = new UnityEvent<string>();
		public UnityEvent<string> onValueChanged = new UnityEvent<string>();
	}
}
