// Engine stand-in: the keys the scripts read.
namespace UnityEngine {
	public enum KeyCode {
		None,
		Space,
		Escape,
		UpArrow,
		DownArrow,
		LeftArrow,
		RightArrow,
		W,
		A,
		S,
		D,
		P
	}
}
