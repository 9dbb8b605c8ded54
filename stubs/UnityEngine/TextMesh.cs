// Engine stand-in: text placed in the world.
namespace UnityEngine {
	public enum TextAnchor {
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public class TextMesh : Component {
		public string text = string.Empty;
		public Color color = Color.white;
		public float characterSize = 1;
		public TextAnchor anchor;
		public int fontSize;
		public bool richText = true;
	}
}
